/*
 * Unity component holding two loader-count constants and an enum of five resource kinds.
 */
using UnityEngine;

public class ResourceLoader : MonoBehaviour {
    private const int MAX_IMAGE_LOADERS = 2;
    private const int MAX_AUDIO_LOADERS = 2;

    public enum Type {
        Image,
        Audio,
        Binary,
        Text,
        Zip
    }
}
