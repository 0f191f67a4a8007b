/*
 * Connects two SoundMusicSlider tracks to the sound and music volumes. Init loads saved volumes,
 * records button positions and track length, collects tagged audio objects, places the buttons and
 * then initialises the sliders. Each slider change flows through OnMusicChanged or OnSoundChanged.
 * These update the field, reposition the button and fill bar, save both volumes in BookStorePrefs
 * and apply them to every collected music and sound object.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundSettingsHandler : MonoBehaviour
{
    public GameObject[] musicList;
    public GameObject[] soundList;

    public GKObject musicButton;
    public GKObject mpercent;
    public GKObject soundButton;
    public GKObject spercent;

    private Vector3 music_button_position;
    private Vector3 sound_button_position;

    public float button_start_x = -4.6f;
    public float button_end_x;
    private float button_length;

    public SoundMusicSlider soundSlider;
    public SoundMusicSlider musicSlider;

    public float music = 0.5f;
    public float sound = 1.0f;

    List<GameObject> soundList1 = new List<GameObject>();

    /// <summary>
    /// musicSlider and soundSlider must have run Awake first; otherwise their widjet is still null
    /// and their Init only logs an error.
    /// </summary>
    public void Init()
    {
        Singleton<iOSBinding>.instance.Log("SoundSettingsHandler Init()");

        if(Singleton<BookStorePrefs>.instance.HasKey("SoundVolume") && Singleton<BookStorePrefs>.instance.HasKey("MusicVolume"))
        {
            music = Singleton<BookStorePrefs>.instance.GetFloat("MusicVolume");
            sound = Singleton<BookStorePrefs>.instance.GetFloat("SoundVolume");
        }
        else
        {
            music = 0.5f;
            sound = 1.0f;

        }

        music_button_position = musicButton.transform.localPosition;
        sound_button_position = soundButton.transform.localPosition;

        button_length = button_end_x - button_start_x;

        SetUpVolumeSettings();
        // UpdateButtons also writes and saves both volumes, so Init stores the defaults when no
        // keys were saved yet.
        UpdateButtons(sound, music);

        musicSlider.Init();
        soundSlider.Init();

    }

    void OnEnable()
    {
        // Subscribed in OnEnable, so both slider references must be assigned before this component
        // is enabled.
        musicSlider.onValueChanged += OnMusicChanged;
        soundSlider.onValueChanged += OnSoundChanged;
    }

    void OnDisable()
    {
        musicSlider.onValueChanged -= OnMusicChanged;
        soundSlider.onValueChanged -= OnSoundChanged;
    }

    void OnMusicChanged(float newValue)
    {
        music = newValue;
        // UpdateButtons stores and saves both volumes before VolumeSetUp pushes them onto the
        // audio objects.
        UpdateButtons(sound, music);        
        Singleton<BookStorePrefs>.instance.SetFloat("MusicVolume", newValue);
        VolumeSetUp();
    }

    void OnSoundChanged(float newValue)
    {
        sound = newValue;
        UpdateButtons(sound, music);
        Singleton<BookStorePrefs>.instance.SetFloat("SoundVolume", newValue);
        VolumeSetUp();
    }

    /// <summary>
    /// Parameters shadow the same-named fields, and callers pass those fields. E.g. with
    /// button_end_x 4.6 a value of 0.25 puts the button at -4.6 + 9.2 × 0.25 = -2.3.
    /// </summary>
    public void UpdateButtons(float sound, float music)
    {
        sound_button_position.x = button_start_x + button_length * sound;
        music_button_position.x = button_start_x + button_length * music;

        musicButton.transform.localPosition = music_button_position;
        soundButton.transform.localPosition = sound_button_position;

        // Fill bars are optional; either may be left unassigned.
        if(mpercent != null)
            mpercent.transform.localScale = new Vector3(button_length * music * 54, 1, 1);
        if(spercent != null)
            spercent.transform.localScale = new Vector3(button_length * sound * 54, 1, 1);

        Singleton<BookStorePrefs>.instance.SetFloat("SoundVolume", sound);
        Singleton<BookStorePrefs>.instance.SetFloat("MusicVolume", music);
        Singleton<BookStorePrefs>.instance.Save();

    }

    public void VolumeSetUp()
    {
        foreach (GameObject g in musicList)
        {
            if (g.GetComponent<AudioSource>() != null)
                g.GetComponent<AudioSource>().volume = music;
            GKMusic gm = g.GetComponent<GKMusic>();
            if (gm != null)
                gm.volume = music;
        }
        
        foreach(GameObject g in soundList1)
        {
            if(g.GetComponent<GKMusic>() != null)
                g.GetComponent<GKMusic>().volume = sound;
            if(g.GetComponent<AudioSource>() != null)
                g.GetComponent<AudioSource>().volume = sound;
        }

        // SoundForEvents is not saved here; it reaches disk on the next Save, which UpdateButtons
        // makes.
        Singleton<BookStorePrefs>.instance.SetFloat("SoundForEvents", sound);
    }

    public void GetSoundObjects()
    {
        // Only active objects are found; Contains stops repeated calls from adding duplicates, and
        // BookObject-tagged objects join only when they carry an AudioSource. Volumes are not
        // applied here; SetUpVolumeSettings does that afterwards.
        GameObject[] arr = GameObject.FindGameObjectsWithTag("sound");

        foreach (GameObject o in arr)
        {
            if (!soundList1.Contains(o))
                soundList1.Add(o);
        }

        arr = GameObject.FindGameObjectsWithTag("BookObject");

        foreach (GameObject o in arr)
        {
            if (o.GetComponent<AudioSource>() != null && !soundList1.Contains(o))
                soundList1.Add(o);
        }
    }

    public void SetUpVolumeSettings()
    {
        musicList = GameObject.FindGameObjectsWithTag("music");
        GetSoundObjects();

        // Both keys must exist for saved values to be used; otherwise music is 0.5 and sound 1.0.
        if (Singleton<BookStorePrefs>.instance.HasKey("SoundVolume") && Singleton<BookStorePrefs>.instance.HasKey("MusicVolume"))
        {
            music = Singleton<BookStorePrefs>.instance.GetFloat("MusicVolume");
            sound = Singleton<BookStorePrefs>.instance.GetFloat("SoundVolume");
        }
        else
        {
            music = 0.5f;
            sound = 1.0f;

        }
        VolumeSetUp();
    }
}
