/*
 * Attaches a music track to a game object, loading its clip in Awake and fading it in or out
 * through a tween library. Each instance adds itself to a static list in Awake and removes itself
 * in OnDestroy, so the static globalMute setter can reach every live track. Play, Stop, Mute and
 * UnMute all work through FadeIn or FadeOut, and both of those first stop any tween running on
 * this component. Awake must run before the other members, because it sets the private audio
 * source.
 */
using System.Collections;
using UnityEngine;
#pragma warning disable
public class CoreMusic : MonoBehaviour
{
    private AudioSource music;
    public bool loop = true;
    public float volume = 1f;
    public string fileName;
    public static bool _globalMute = false;
    static ArrayList musics = new ArrayList();
    private bool _mute;
    public bool playOnAwake;

    private void Awake()
    {
        if (gameObject.GetComponent<AudioSource>() == null)
        {
            gameObject.AddComponent<AudioSource>();
        }
        AudioSource audioSource = gameObject.GetComponent<AudioSource>();

        // The inProgress flag picks the loader: the Resources path starts with the current
        // language folder, while the asset bundle path uses only the book and file name.
        if (Singleton<BooksManager>.instance.inProgress == true)
        {
            audioSource.clip = Resources.Load(LanguagesManager.sharedObject().currentLanguage + "/" + Singleton<BooksManager>.instance.currentBook + "_music/" + fileName) as AudioClip;
        }
        else
        {
            audioSource.clip = Singleton<AssetBundleManager2>.instance.GetResource(Singleton<BooksManager>.instance.currentBook + "_music/" + fileName) as AudioClip;
        }

        audioSource.loop = loop;
        audioSource.playOnAwake = playOnAwake;
        // A track created while music is globally muted starts muted.
        _mute = _globalMute;
        audioSource.mute = _globalMute;
        music = audioSource;

        musics.Add(this);
        // The stored preference replaces the inspector volume, and this value becomes the target
        // of every fade-in.
        volume = Singleton<BookStorePrefs>.instance.GetFloat("MusicVolume", 1f);
    }

    public void FadeIn(TweenCallback onComplete)
    {
        // Stopping first lets a fade interrupt another one and start from the current volume.
        Tween.Stop(this);
        var onUpdate = new TweenFloatValue(delegate (float f)
        {
            music.volume = f;
        });
        Tween.ValueTo(new object[]
        {
            this,
            "from",
            music.volume,
            "to",
            volume,
            "onupdate",
            onUpdate,
            "oncomplete",
            onComplete
        });
    }

    public void FadeOut(TweenCallback onComplete, float time = 0.75f)
    {
        Tween.Stop(this);
        var onUpdate = new TweenFloatValue(delegate (float f)
        {
            music.volume = f;
        });
        Tween.ValueTo(new object[] { this, "from", music.volume, "to", 0, "time", time, "onupdate", onUpdate, "oncomplete", onComplete });
    }

    public void Mute(TweenCallback onComplete)
    {
        // If the track is silent or already muted, onComplete is never called.
        if (!music.isPlaying || music.mute)
        {
            return;
        }
        FadeOut(delegate
        {
            music.mute = true;
            if (onComplete != null)
            {
                onComplete();
            }
        }, 0.75f);
    }

    private void OnDestroy()
    {
        musics.Remove(this);
    }

    public void Play(TweenCallback onComplete)
    {
        if (music.isPlaying)
        {
            return;
        }
        // Starting at zero makes FadeIn ramp from silence up to volume. A muted track still fades,
        // so unmuting later keeps the ramped level.
        music.volume = 0f;
        music.Play();
        if (_mute)
        {
            music.mute = true;
        }
        FadeIn(onComplete);
    }

    public void Play()
    {
        Play(null);
    }

    public void Stop(float time = 0.75f)
    {
        Stop(null, time);
    }

    public void Stop(TweenCallback onComplete, float time = 0.75f)
    {
        // When nothing is playing, the callback runs at once and no fade starts.
        if (!music.isPlaying)
        {
            if (onComplete != null)
            {
                onComplete();
            }
            return;
        }
        FadeOut(delegate
        {
            music.Stop();
            if (onComplete != null)
            {
                onComplete();
            }
        }, time);
    }

    public void UnMute(TweenCallback onComplete)
    {
        // After Mute the volume is zero, so unmuting fades back in from silence.
        music.mute = false;
        FadeIn(onComplete);
    }

    public static bool globalMute
    {
        get => _globalMute;
        set
        {
            _globalMute = value;
            foreach (CoreMusic music in musics)
            {
                // This test skips instances whose audio source has been destroyed.
                if (music.music)
                {
                    // This goes through the instance property, so each track fades out or in
                    // rather than switching abruptly.
                    music.mute = value;
                }
            }
        }
    }

    public bool mute
    {
        get => _mute;
        set
        {
            _mute = value;
            if (_mute)
            {
                Mute(null);
            }
            else
            {
                UnMute(null);
            }
        }
    }
}
