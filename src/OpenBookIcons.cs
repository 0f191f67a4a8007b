/*
 * Holds texture slots for book icons, assigned in the inspector.
 */
using UnityEngine;

public class OpenBookIcons : MonoBehaviour
{
    public UITexture[] bookIcons;
}
