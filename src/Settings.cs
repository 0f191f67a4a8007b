/*
 * Applies saved music and sound volumes to objects found in the scene. SetUpVolumeSettings loads
 * both levels from the prefs, or sets both to 1 if either key is missing. It then finds the
 * objects tagged music, adds sound objects to a list and sets each volume.
 */
using UnityEngine;
using System.Collections.Generic;


public class Settings {

	public GameObject[] musicList;
		
	public float music = 1;
	public float sound = 1;
	
	/// <summary>
	/// The list lasts across calls, so objects found by an earlier setup stay in it.
	/// </summary>
	private List<GameObject> soundList = new List<GameObject> ();
 
 
   	private void VolumeSetUp() {
         //Set the background music volume and fx volume
		foreach(GameObject music in musicList)
		{
        	music.GetComponent<AudioSource>().volume = this.music;
			music.GetComponent<CoreMusic>().volume = this.music;
		}
		
		 foreach(GameObject fx in soundList)
        {
			if(fx.GetComponent<GKMusic>() != null)
			{
				fx.GetComponent<GKMusic>().volume = this.sound;
			}
			if(fx.GetComponent<AudioSource>() != null){
		  		fx.GetComponent<AudioSource>().volume = this.sound;
			}
        }
		
   }	
   
   private void GetSoundObjects()
   {
   		//Drawings audio
		GameObject[] fx = GameObject.FindGameObjectsWithTag ("sound");
		
		foreach(GameObject sound in fx)
		{
			// The Contains check stops a second setup from adding the same object twice.
			if(!soundList.Contains(sound))
			{	
				soundList.Add(sound);
			}
		}
	   	
		//Books audio
		fx = GameObject.FindGameObjectsWithTag ("BookObject");
		
		foreach(GameObject sound in fx)
		{
			// Objects tagged BookObject are added only when they have an AudioSource.
			if(sound.GetComponent<AudioSource>() != null && !soundList.Contains(sound))
			soundList.Add(sound);
		}
   }
   
   
   public void SetUpVolumeSettings(){
  		
		// Both keys must exist; if only one is saved, both volumes fall back to 1.
		if(Singleton<BookStorePrefs>.instance.HasKey("SoundVolume") && Singleton<BookStorePrefs>.instance.HasKey("MusicVolume")){
			music = Singleton<BookStorePrefs>.instance.GetFloat("MusicVolume");
			sound = Singleton<BookStorePrefs>.instance.GetFloat("SoundVolume");
		}
		else {
			music = 1;
			sound = 1;
		}
		
		musicList = GameObject.FindGameObjectsWithTag ("music");
		GetSoundObjects ();
		
		VolumeSetUp();  
   }
}
