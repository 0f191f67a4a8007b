/*
 * Runs the animated title and settings menu, including two draggable volume sliders. Show and hide
 * steps play the root's "up" clip, then use Invoke with the clip's length to switch which objects
 * are active before playing "down". Update handles input only once a delayed show has set state to
 * Title or SettingsMenu. It raycasts clicks to fire onBookPressed or to start a slider drag.
 * Slider x positions from −1.1 to 0 map to volumes from 1 to 0. They are pushed to
 * EuroMenuSoundSettings and saved to BookStorePrefs on release.
 */
using UnityEngine;

public class EuroMenuSettings : MonoBehaviour {
	
	public Camera rayCamera;
	public BookShelf shelf;
	
	float distance;
	
	public GameObject title;
	public GameObject chain;
	public GameObject mount;
	public GameObject mainMount;
	public GKObject backButton;
	public GameObject soundSlider;
	public GameObject musicSlider;
	public GameObject soundSliderBG;
	public GameObject musicSliderBG;
	public GameObject root;
	
	ReadMode mode;
	SettingsMenuState state;
	
	float time;
	
	public System.Action onBackPressed;
	public System.Action onBookPressed;
	
	GameObject pressedObject;

	Vector3 dragndrop_position;
	Vector3 dragndrop_mouse_position;
	float dragndrop_distance;
	
	float sound=1.0f;
	float music=1.0f;
				
	// Use this for initialization
	void Start () {
		state = SettingsMenuState.None;
		mode = ReadMode.readToMe;
		
		hideAll ();
		root.animation.enabled = true;
		CustomFunctions.SetActiveRecursively(title, true);
		
		
		// showTitle delays showTitleMenu by the "up" clip length, so state stays None and Update
		// ignores input until then.
		showTitle ();
		
		SetUpVolumeSettings();
	}
	
	void OnEnable() {
		(backButton as GKBase).onTap += OnButtonTap;
	}

	void OnDisable() {
		(backButton as GKBase).onTap -= OnButtonTap;
	}

	void OnDestroy() {
		(backButton as GKBase).onTap -= OnButtonTap;
	}

	// Update is called once per frame
	void Update () {
		
		if(state!= SettingsMenuState.Title && state!= SettingsMenuState.SettingsMenu)
			return;
		
		Ray mRay = rayCamera.ScreenPointToRay(Input.mousePosition);
		
		if(Input.GetMouseButtonDown(0)){
			// Every hit is checked, so onBookPressed fires once for each matching collider under
			// the pointer, and only the first slider hit is grabbed.
			RaycastHit[] hits = Physics.RaycastAll(mRay, 2000.0f);
			foreach (RaycastHit hit in hits)
			{
				if(hit.collider.name == "Shadow" || hit.collider.name == "front")
				{
					if(onBookPressed!=null)
					     onBookPressed();
				}else
			 	if (hit.collider.name == "polzunok1" || hit.collider.name == "polzunok2")
				{
					if(pressedObject==null)
					{
						pressedObject = hit.collider.gameObject;
						dragndrop_position = pressedObject.transform.localPosition;
						dragndrop_mouse_position = hit.point;
						dragndrop_distance = hit.distance;
					}
				}
				
			}
		}
		if (pressedObject!=null)
		{
			// The offset is measured from the first hit point along the current ray, at the grab
			// distance, and divided by a fixed factor to get local slider units.
			Vector3 dmp = (mRay.origin + mRay.direction*dragndrop_distance - dragndrop_mouse_position)/14.497283f;
			Vector3 new_pos = dragndrop_position + new Vector3(-dmp.x,0,0);
			// Worked example: a slider at x = −0.55 gives a volume of −0.55 / −1.1 = 0.5. x = 0
			// means silent and −1.1 means full.
			new_pos.x = Mathf.Clamp(new_pos.x, -1.1f,0);
			pressedObject.transform.localPosition = new_pos;
			if(pressedObject.name=="polzunok1")
				EuroMenuSoundSettings.setSoundVolume(new_pos.x/-1.1f);
			else
			if(pressedObject.name=="polzunok2")
				EuroMenuSoundSettings.setMusicVolume(new_pos.x/-1.1f);
		}
	
		// While dragging, volumes change live. Prefs are written only here, on release, with both
		// values read back from the slider positions.
		if(Input.GetMouseButtonUp(0) && pressedObject)
		{
			pressedObject=null;
			sound = soundSlider.transform.localPosition.x/-1.1f;
			music = musicSlider.transform.localPosition.x/-1.1f;
			
			EuroMenuSoundSettings.setMusicVolume(music);
			EuroMenuSoundSettings.setSoundVolume(sound);
			Singleton<BookStorePrefs>.instance.SetFloat("SoundVolume", sound);
			Singleton<BookStorePrefs>.instance.SetFloat("MusicVolume", music);
			Singleton<BookStorePrefs>.instance.Save();

		}
	}
	
	private void SetUpVolumeSettings()
	{
		EuroMenuSoundSettings.SetUpVolumeSettings();
		// Saved values are used only if both keys exist; otherwise the defaults of 1.0 place both
		// sliders at −1.1.
		if(Singleton<BookStorePrefs>.instance.HasKey("SoundVolume") && Singleton<BookStorePrefs>.instance.HasKey("MusicVolume"))
		{
			sound = Singleton<BookStorePrefs>.instance.GetFloat("SoundVolume");
			music  = Singleton<BookStorePrefs>.instance.GetFloat("MusicVolume");
		}
		
		Vector3 soundSliderPos = new Vector3(-sound*1.1f,soundSlider.transform.localPosition.y, soundSlider.transform.localPosition.z);
		Vector3 musicSliderPos = new Vector3(-music*1.1f,musicSlider.transform.localPosition.y, musicSlider.transform.localPosition.z);
		
		soundSlider.transform.localPosition = soundSliderPos;
		musicSlider.transform.localPosition = musicSliderPos;
		
		EuroMenuSoundSettings.setMusicVolume(music);
		EuroMenuSoundSettings.setSoundVolume(sound);
	}
	
	/// <summary>
	/// Rescans for sound objects, such as those created after setup, and reapplies the current
	/// volumes to them.
	/// </summary>
	public void GetSoundObjects()
	{
		EuroMenuSoundSettings.GetSoundObjects();
		EuroMenuSoundSettings.setMusicVolume(music);
		EuroMenuSoundSettings.setSoundVolume(sound);
	}
	
	void hideAll()
	{
		CustomFunctions.SetActiveRecursively(mainMount, true);
		
		CustomFunctions.SetActiveRecursively(soundSlider, false);
		CustomFunctions.SetActiveRecursively(musicSlider, false);
		
		CustomFunctions.SetActiveRecursively(soundSliderBG, false);
		CustomFunctions.SetActiveRecursively(musicSliderBG, false);
		
		
		CustomFunctions.SetActiveRecursively(backButton.gameObject, false);
		CustomFunctions.SetActiveRecursively(title, false);
	}
	
	public void hideMenu()
	{
		// hideAll runs once the "up" clip has finished, so objects are switched off only after the
		// menu has slid away.
		root.animation.Play("up");
		this.Invoke("hideAll", root.animation.GetClip("up").length);
	}
	
	public void showTitle()
	{
		hideMenu();
		this.Invoke("showTitleMenu", root.animation.GetClip("up").length );
		
	}
	
	public void hideTitle()
	{
		// Waits one second, then runs the same up-and-hide sequence and finally deactivates
		// mainMount.
		this.Invoke("hideTitle1", 1);
		
	}
	
	void hideTitle1()
	{
		hideMenu();
		this.Invoke("hideTitleMenu", root.animation.GetClip("up").length );
	}
	
	void hideTitleMenu()
	{
		CustomFunctions.SetActiveRecursively(mainMount, false);
	}
	
	void showTitleMenu()
	{
		// Setting state here is what enables input in Update, and only after the menu has been
		// swapped in.
		state = SettingsMenuState.Title;
		CustomFunctions.SetActiveRecursively(title, true);
		CustomFunctions.SetActiveRecursively(soundSlider, false);
		CustomFunctions.SetActiveRecursively(musicSlider, false);
		
		CustomFunctions.SetActiveRecursively(soundSliderBG, false);
		CustomFunctions.SetActiveRecursively(musicSliderBG, false);
		
		CustomFunctions.SetActiveRecursively(chain, false);
		CustomFunctions.SetActiveRecursively(mount, false);
		
		root.animation.Play("down");
	}
	
	public void showSettings()
	{
		mode = ReadMode.None;
		hideMenu();
		this.Invoke("showSettingsMenu", root.animation.GetClip("up").length );
	}
	
	void showSettingsMenu()
	{
		state = SettingsMenuState.SettingsMenu;
		CustomFunctions.SetActiveRecursively(chain, true);
		CustomFunctions.SetActiveRecursively(mount, true);
		CustomFunctions.SetActiveRecursively(musicSlider, true);
		CustomFunctions.SetActiveRecursively(soundSlider, true);
		
		CustomFunctions.SetActiveRecursively(musicSliderBG, true);
		CustomFunctions.SetActiveRecursively(soundSliderBG, true);
		
		root.animation.Play("down");
	}

	void OnButtonTap(GKBase self, int count) {
		// The menu returns to the title only when a handler is attached to onBackPressed;
		// otherwise the tap does nothing.
		if(self == backButton)
			if(onBackPressed != null) {
				showTitle();
				onBackPressed();
			}
	}

}
