/*
 * Draws sound and music volume sliders with immediate-mode GUI while show is set. It moves two
 * knob objects to match, applies the volumes to tagged scene objects and stores them in
 * preferences. SetUpVolumeSettings collects objects tagged music, sound and BookObject, then loads
 * saved volumes or defaults. Start sizes and places the sliders by screen width. Every GUI pass
 * while shown schedules VolumeSetUp and writes both values, and the preferences are saved to disk
 * when the component is disabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class SettingsHandlerRu : MonoBehaviour
{
  public GUISkin soundSkin;
  public GUISkin musicSkin;

  public bool show;
  public Camera rayCamera;
  public GameObject[] musicList;
  public GameObject[] soundList;
  public GKObject musicButton;
  public GKObject soundButton;
  public Vector3 music_button_position;
  public Vector3 sound_button_position;
  public float music = 1;
  public float sound = 1;
  public float start_volume_sound = 1;
  public float start_volume_music = 1;

  private float button_length;
  /// <summary>
  /// The knob travels from -3.4 to 3.2 in local x, so button_length is 3.4 + 3.2 = 6.6.
  /// </summary>
  private float button_start_x = -3.4f;
  private float button_end_x = 3.2f;

  private float scrollSize;
  private float scrollPos;
  private int scrollHieght;
  private bool musicOff = false;
  private List<GameObject> soundList1 = new List<GameObject>();

  private bool firstTime = true;



  void Start()
  {
    rayCamera = gameObject.camera;

    scrollSize = (float)(Screen.width / 3.9);
    scrollPos = (float)(Screen.width * 0.36);

    scrollHieght = 50;
    music_button_position = musicButton.transform.localPosition;
    sound_button_position = soundButton.transform.localPosition;
    // The sum of absolute values equals the span only because the start is negative and the end is
    // positive.
    button_length = Mathf.Abs(button_start_x) + Mathf.Abs(button_end_x);

    // Order matters here. 1136 is tested before the wider-than-1024 case, so it gets a row height
    // of 100 instead of 150. Narrower screens keep 50, and exactly 1024 gets fixed sizes. For 2048
    // pixels, scrollSize is 2048 / 1.98 ≈ 1034.3 and scrollPos is 2048 × 0.22 ≈ 450.6.
    if (Screen.width == 1136)
    {
      scrollSize = (float)(Screen.width / 1.98);
      scrollPos = (float)(Screen.width * 0.22);
      scrollHieght = 100;
    }
    else
      if (Screen.width > 1024) // iPad mini retina
    {
      scrollSize = (float)(Screen.width / 1.98);
      scrollPos = (float)(Screen.width * 0.22);
      scrollHieght = 150;
    }
    else if (Screen.width < 1024)
    {
      scrollSize = (float)(Screen.width / 1.98);
      scrollPos = (float)(Screen.width * 0.22);
    }
    else // iPad 1, iPad 2
    {
      scrollSize = 517.1717f;
      scrollPos = 225.28f;
    }

    UpdateButtons();
  }

  void OnGUI()
  {
    if (show)
    {
      // The first frame draws from the start volumes with a minimum of 0; later frames use the
      // current values with a minimum of 0.
      if (firstTime)
      {
        GUI.skin = soundSkin;
        // This first pass uses a fixed row height of 40; later passes use the per-screen
        // scrollHieght.
        sound = GUI.HorizontalSlider(new Rect(scrollPos, Screen.height / 3 - 30, scrollSize, 40), start_volume_sound, .0f, .99f);

        GUI.skin = musicSkin;
        music = GUI.HorizontalSlider(new Rect(scrollPos, Screen.height / 2 - 30, scrollSize, 40), start_volume_music, .0f, .99f);
        firstTime = false;
      }
      else
      {
        GUI.skin = soundSkin;
        sound = GUI.HorizontalSlider(new Rect(scrollPos, Screen.height / 3 - 30, scrollSize, scrollHieght), sound, .0f, .99f);

        GUI.skin = musicSkin;
        music = GUI.HorizontalSlider(new Rect(scrollPos, Screen.height / 2 - 30, scrollSize, scrollHieght), music, .0f, .99f);
      }

      // Hysteresis: musicOff turns on below 0.1 and clears only above 0.2, so values in between
      // leave it as it was. For example, dropping to 0.05 and then rising to 0.15 keeps it set.
      if (music < .1 && !musicOff)
      {
        musicOff = true;
      }
      else if (music > .2)
      {
        musicOff = false;
      }

      UpdateButtons();
      // The volumes are applied by a delayed invoke rather than inside the GUI pass.
      Invoke("VolumeSetUp", 0.01f);
      BookStorePrefs.instance.SetFloat("SoundVolume", sound);
      BookStorePrefs.instance.SetFloat("MusicVolume", music);
    }
  }

  void OnDisable()
  {
    BookStorePrefs.instance.Save();
  }

  public void UpdateButtons()
  {
    // Maps a volume onto the knob track. For sound 0.5, x = -3.4 + 6.6 × 0.5 = -0.1.
    sound_button_position.x = button_start_x + button_length * sound;
    music_button_position.x = button_start_x + button_length * music;
    musicButton.transform.localPosition = music_button_position;
    soundButton.transform.localPosition = sound_button_position;
  }

  public void VolumeSetUp()
  {
    foreach (GameObject music in musicList)
    {
      // Every music object is expected to carry both an AudioSource and a GKMusic. The sound
      // objects below are checked for each component separately.
      music.GetComponent<AudioSource>().volume = this.music;
      music.GetComponent<GKMusic>().volume = this.music;
    }

    foreach (GameObject sound in soundList1)
    {
      if (sound.GetComponent<GKMusic>() != null)
      {
        GKMusic g = sound.GetComponent<GKMusic>();
        g.volume = this.sound;
      }
      if (sound.GetComponent<AudioSource>() != null)
        sound.GetComponent<AudioSource>().volume = this.sound;
    }
  }

  public void GetSoundObjects()
  {
    GameObject[] soundList = GameObject.FindGameObjectsWithTag("sound");
    foreach (GameObject sound in soundList)
    {
      // The Contains checks keep repeated calls from adding an object twice. BookObject entries
      // are kept only if they carry an AudioSource.
      if (!soundList1.Contains(sound)) soundList1.Add(sound);
    }

    soundList = GameObject.FindGameObjectsWithTag("BookObject");
    foreach (GameObject sound in soundList)
    {
      if (sound.GetComponent<AudioSource>() != null && !soundList1.Contains(sound)) soundList1.Add(sound);
    }
    VolumeSetUp();
  }

  public void SetUpVolumeSettings()
  {
    musicList = GameObject.FindGameObjectsWithTag("music");
    GetSoundObjects();

    if (BookStorePrefs.instance.HasKey("SoundVolume") && BookStorePrefs.instance.HasKey("MusicVolume"))
    {
      start_volume_sound = BookStorePrefs.instance.GetFloat("SoundVolume");
      start_volume_music = BookStorePrefs.instance.GetFloat("MusicVolume");
      music = start_volume_music;
      sound = start_volume_sound;
      VolumeSetUp();
    }
    else
    {
      start_volume_music = 0.99f;
      // With no saved values, the live volumes start at 1 while the sliders' start values are
      // 0.99, the slider maximum.
      music = 1;
      sound = 1;
      start_volume_sound = 0.99f;
      VolumeSetUp();
    }
  }
}
