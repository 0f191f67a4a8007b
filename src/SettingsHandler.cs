/*
 * Draws two IMGUI sliders for sound and music volume beside scene button objects. It moves those
 * buttons and stretches their fill bars to match, and pushes the volumes onto tagged audio
 * objects. Start measures the slider width in screen pixels, then loads saved volumes through
 * SetUpVolumeSettings. While show is true, every OnGUI call reads both sliders, repositions the
 * buttons, saves both volumes in BookStorePrefs and reapplies them.
 */
using UnityEngine;
using System.Collections.Generic;

public class SettingsHandler : MonoBehaviour
{
	public GUISkin soundSkin; 
	public GUISkin musicSkin;  
	public bool show;
	public Camera rayCamera; 
	[HideInInspector]
	public GameObject[] musicList;
	[HideInInspector]
	public GameObject[] soundList;
	public GKObject musicButton;
	public GKObject mpercent;
	public GKObject soundButton;
	public GKObject spercent;
	[HideInInspector]
	public Vector3 music_button_position;
	[HideInInspector]
	public Vector3 sound_button_position;
	public float button_end_x;
	public float button_start_x = -4.6f;
	float button_length;
	float scrollSize;
	float sound_button_x;
	float music_button_x;
	float sound_button_y;
	float music_button_y;
	bool musicOff;
	public float music = 0.5f;
	public float sound = 1.0f;
	int scrollHieght = 125;
	List<GameObject> soundList1 = new List<GameObject>();
	void Start ()
	{
		music_button_position = musicButton.transform.localPosition;
		sound_button_position = soundButton.transform.localPosition;
		// Local x span that volumes from 0 to 1 are mapped across; button positions and fill
		// scales are proportional to it.
		button_length = button_end_x - button_start_x;

		// The music button is parked just past each end of the track to read both ends' screen x,
		// then put back; the extra 50 pixels pad the slider rect.
		musicButton.transform.localPosition = new Vector3(button_start_x-0.1f, 0, 0);
		float scrollRootPos = rayCamera.WorldToScreenPoint(musicButton.transform.position).x;
		musicButton.transform.localPosition = new Vector3(button_end_x + 0.2f, 0, 0);
		float scrollRootEnd = rayCamera.WorldToScreenPoint(musicButton.transform.position).x;
		scrollSize = scrollRootEnd - scrollRootPos + 50;
		musicButton.transform.localPosition = music_button_position;

		
		// Slider x is fixed here, this many pixels left of each button's screen x, so later
		// horizontal button moves are not followed.
		sound_button_x = rayCamera.WorldToScreenPoint(soundButton.transform.position).x - (scrollSize - 35);
		music_button_x = rayCamera.WorldToScreenPoint(musicButton.transform.position).x - (scrollSize - 35);
		// Buttons are placed from the field defaults here; saved volumes loaded next reach them on
		// the following UpdateButtons, which OnGUI makes while show is true.
		UpdateButtons();
		SetUpVolumeSettings();
		
	}
	
	void OnGUI()
	{
		if(show)
		{
			sound_button_y = rayCamera.WorldToScreenPoint(-1*soundButton.transform.position).y;
			music_button_y = rayCamera.WorldToScreenPoint(-1*musicButton.transform.position).y;
			
			GUI.skin = soundSkin;
			sound = GUI.HorizontalSlider(new Rect(sound_button_x, sound_button_y - 50, scrollSize, scrollHieght - 40), sound, 0, 0.99f);		
			GUI.skin = musicSkin;
			music = GUI.HorizontalSlider(new Rect(music_button_x, music_button_y - 50, scrollSize, scrollHieght - 40), music, 0, 0.99f);
			// Hysteresis: musicOff turns on below 0.1 and off only above 0.2, so values in between
			// keep the previous state.
			if(music < 0.1 && !musicOff)
			{
				musicOff = true;
			}
			else if(music > 0.2)
			{
				musicOff = false;
			}
			UpdateButtons();
			// Both volumes are written and saved on every OnGUI call while shown, not only when a
			// slider moves.
			Singleton<BookStorePrefs>.instance.SetFloat("SoundVolume", sound);
			Singleton<BookStorePrefs>.instance.SetFloat("MusicVolume", music);
			Singleton<BookStorePrefs>.instance.Save();
			VolumeSetUp();
		}
		
	}
	
	public void UpdateButtons()
	{
		
		
		// E.g. with button_end_x 4.6 the length is 9.2, so sound 0.5 puts the button at x 0 and
		// sound 0.99 at about 4.51.
		sound_button_position.x = button_start_x + button_length * sound;
		music_button_position.x = button_start_x + button_length * music;
		
		
		
		
		musicButton.transform.localPosition = music_button_position;
		soundButton.transform.localPosition = sound_button_position;
		
		mpercent.transform.localScale = new Vector3(button_length * music * 54, 1, 1);
		spercent.transform.localScale = new Vector3(button_length * sound * 54, 1, 1);
	}
	
	public void VolumeSetUp()
	{
		foreach(GameObject g in musicList)
		{
			if(g.GetComponent<AudioSource>() != null)
				g.GetComponent<AudioSource>().volume = music;
			GKMusic gm = g.GetComponent<GKMusic>();
			if(gm != null)
				gm.volume = music;
		}
		foreach(GameObject g in soundList1)
		{
			if(g.GetComponent<GKMusic>() != null)
				g.GetComponent<GKMusic>().volume = sound;
			if(g.GetComponent<AudioSource>() != null)
				g.GetComponent<AudioSource>().volume = sound;
		}
		Singleton<BookStorePrefs>.instance.SetFloat("SoundForEvents", sound);
		Singleton<BookStorePrefs>.instance.Save();
	}
	
	public void GetSoundObjects()
	{
		// Only active objects are found; Contains keeps repeated calls from adding duplicates, and
		// BookObject-tagged objects count only with an AudioSource.
		GameObject[] arr = GameObject.FindGameObjectsWithTag("sound");
		foreach(GameObject o in arr)
		{
			if(!soundList1.Contains(o))
				soundList1.Add(o);
		}
		arr = GameObject.FindGameObjectsWithTag("BookObject");
		foreach(GameObject o in arr)
		{
			if(o.GetComponent<AudioSource>() != null && !soundList1.Contains(o))
			soundList1.Add(o);
		}
		VolumeSetUp();
	}
	
	public void SetUpVolumeSettings()
	{
		musicList = GameObject.FindGameObjectsWithTag("music");
		GetSoundObjects();
        
        // Saved values are used only when both keys exist; otherwise music falls back to 0.5 and
        // sound to 1.0.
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
		VolumeSetUp();
	}
}
