/*
 * Holds volume state for the whole scene in static fields. SetUpVolumeSettings must run first: it
 * caches objects tagged "music" and collects sound objects. After that, the setters write the
 * volume to every cached object. GetSoundObjects can be called again to pick up new objects
 * without adding duplicates.
 */
using UnityEngine;
using System.Collections.Generic;

public class EuroMenuSoundSettings : MonoBehaviour
{
	static GameObject[] musicList;
	static float _musicVol = 1.0f;
	static float _soundVol = 1.0f;
	static List<GameObject> soundList = new List<GameObject>();
	
	static public void GetSoundObjects()
	{
		// Destroyed objects compare equal to null in Unity, so this drops entries that no longer
		// exist before rescanning.
		soundList.RemoveAll(g => g == null);
		GameObject[] snd = GameObject.FindGameObjectsWithTag("sound");
		foreach(GameObject g in snd){
			if(!soundList.Contains(g))
				soundList.Add(g);
		}
		
		snd = GameObject.FindGameObjectsWithTag("BookObject");
		
		foreach(GameObject g in snd){
			// Objects tagged "BookObject" count as sound sources only if they carry an
			// AudioSource.
			if(g.GetComponent<AudioSource>()!=null)
				if(!soundList.Contains(g))
					soundList.Add(g);
		}
	}
	
	static public void SetUpVolumeSettings()
	{
		musicList = GameObject.FindGameObjectsWithTag("music");
		GetSoundObjects();
	}
	
	static public void setMusicVolume(float vol)
	{
		_musicVol = vol;
		// musicList stays null until SetUpVolumeSettings runs. Each music object needs both an
		// AudioSource and a GKMusic, because neither is checked for null.
		for(int i=0; i< musicList.Length; i++)
		{
			musicList[i].GetComponent<AudioSource>().volume = _musicVol;
            musicList[i].GetComponent<GKMusic>().volume = _musicVol;
		}
		
	}
	static public void setSoundVolume(float vol)
	{
		_soundVol = vol;
		// Unlike the music setter, this checks each component, so an object may have either one,
		// both or neither.
		foreach (GameObject g in soundList) {
            if (g.GetComponent<GKMusic>() != null) {
                g.GetComponent<GKMusic>().volume = _soundVol;
            }

            if (g.GetComponent<AudioSource>() != null) {
                g.GetComponent<AudioSource>().volume = _soundVol;
            }
		}
	}
}
