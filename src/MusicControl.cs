/*
 * Keeps a set of music sources running and toggles one of them each play between muted and the
 * stored event sound volume. The source is picked by the sender's position in senders, and an
 * unlisted sender selects the first source. Enabling activates and starts every source, muted when
 * muteOnStart is set.
 */
using UnityEngine;

public class MusicControl : EventBase {
    public AudioSource[] musics;
    public EventBase[] senders;
    public bool muteOnStart = true;

    protected override void OnPlay() {
        int sendersIndex = 0;
        for (int i = 0; i < senders.Length; i++) {
            if (senders[i] == sender) {
                sendersIndex = i;
                break;
            }
        }
        if (musics.Length > sendersIndex && musics[sendersIndex] != null) {
            AudioSource src = musics[sendersIndex];
            if (!src.isPlaying) {
                src.Play();
            }
            if (src.volume == 0) {
                src.volume = Singleton<BookStorePrefs>.instance.GetFloat("SoundForEvents");
            } else {
                src.volume = 0;
            }
        }
    }

    protected override void OnEnable() {
        base.OnEnable();
        foreach (AudioSource a in musics) {
            a.gameObject.SetActive(true);
            a.Play();
            if (muteOnStart) {
                a.volume = 0;
            }
        }
    }
    protected override void OnDisable() {
        base.OnDisable();
    }
}
