/*
 * Wraps an AudioSource on a GameObject chosen by Load or LoadStreaming. Load adds the component
 * when missing, resolves the clip, retags the object and applies the saved volume; Play, Stop,
 * Pause and Unload then act on that source. Before a load, go is null, so the properties return 0
 * or false and the controls do nothing. Several instances given the same GameObject share its
 * single AudioSource.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CoreAudio
{
	private GameObject go;
	protected string filePath;
	
	protected bool isMusic;

	protected bool mute;
	protected AudioClip audio;
	protected bool isAudioLoaded;
	
	public string FilePath
	{
		get
		{
			return filePath;
		}
	}

	public bool IsAudioLoaded
	{
		get
		{
			return isAudioLoaded;
		}
	}
	
	public float Volume
	{
		get
		{
			if(go != null && go.audio != null)
			{
				return go.audio.volume;
			}
			return 0;
		}
		set
		{
			if(go != null && go.audio != null)
			{
				go.audio.volume = value;
			}
		}
	}
	
	public float AudioLength
	{
		get
		{
			if(audio != null)
			{
				return audio.length;
			}
			return 0;
		}
	}
	
	public bool AudioLoop
	{
		get
		{
			if(go != null && go.audio != null)
			{
				return go.audio.loop;
			}
			return false;
		}
		set
		{
			if(go != null && go.audio != null)
			{
				go.audio.loop = value;
			}
		}
	}
	
	public bool Mute
	{
		get
		{
			return mute;
		}
		set
		{
			mute = value;
		}
	}
	
	public CoreAudio(bool isMusic)
	{
		this.isMusic = isMusic;
	}
	
	public CoreAudio()
	{
		this.isMusic = false;
	}
	
	/// <summary>
	/// Page audio comes from Resources under the current language while inProgress is set, and from
	/// the asset bundle manager otherwise; other paths load from Resources. Returns whether a clip
	/// was found; on failure the source keeps its previous clip.
	/// </summary>
	public bool Load(string filePath, GameObject go, bool isPage = false)
	{
		this.go = go;

		if(this.go.GetComponent<AudioSource>() == null)
		{
			this.go.AddComponent<AudioSource>();
		}
		this.filePath = filePath;
		
		if(isPage)
		{
            if (Singleton<BooksManager>.instance.inProgress)
            {
                audio = Resources.Load(LanguagesManager.sharedObject().currentLanguage + "/" + filePath) as AudioClip;
            }
            else
            {
                audio = Singleton<AssetBundleManager2>.instance.GetResource(this.filePath) as AudioClip;
            }
		}
		else
		{
			audio = Resources.Load(this.filePath) as AudioClip;
		}
		
		
		if(audio != null)
		{
			this.go.audio.playOnAwake = false;
			this.go.audio.clip = audio;
			
			float vol = 1f;
						
			// Objects tagged BookObject keep their tag; others are retagged music or sound
			// according to isMusic.
			if(go.tag!="BookObject")
			{
				if(isMusic)
				{
					this.go.tag = "music";
				}
				else
				{
					this.go.tag = "sound";
				}
			}

			// Volume defaults to 1 and is replaced by the saved SoundVolume or MusicVolume when
			// that key exists.
			if(!isMusic && Singleton<BookStorePrefs>.instance.HasKey("SoundVolume"))
			{
				vol = Singleton<BookStorePrefs>.instance.GetFloat("SoundVolume", 1f);
			}
			
			if(isMusic && Singleton<BookStorePrefs>.instance.HasKey("MusicVolume"))
			{
				vol = Singleton<BookStorePrefs>.instance.GetFloat("MusicVolume", 0.5f);
			}
			
			this.go.audio.volume = vol;
			isAudioLoaded = true;
		}
		else
		{
			isAudioLoaded = false;
		}
		
		return isAudioLoaded;
	}
	
	public void Play()
	{
		if(audio == null)
		{
			return;
		}
		
		if(go != null)
		{
			// Play does nothing while the source is already playing or while the clip is not
			// ready, so it does not restart or queue a clip.
			if(!go.audio.isPlaying && audio.isReadyToPlay)
			{
				go.audio.mute = Mute;
				go.audio.volume = Volume;
				go.audio.Play();
			}
		}
	}
	
	public bool isPlaying
	{
		get
		{
			if(audio == null || go == null)
				return false;
			
			return go.audio.isPlaying;
		}
	}
	
	public void Stop()
	{
		if(go != null && go.audio != null)
		{
			go.audio.Stop();
		}
	}
	
	public void Pause()
	{
		if(go != null && go.audio != null)
		{
			go.audio.Pause();
		}
	}
	
	/// <summary>
	/// Stops and clears the clip and optionally destroys the AudioSource. It marks the audio
	/// unloaded even when no source exists.
	/// </summary>
	public void Unload(bool isDestroy = false)
	{
		if(go != null && go.audio != null)
		{
			go.audio.Stop();
			go.audio.clip = null;
			
			if(isDestroy)
			{
				GameObject.DestroyObject(go.audio);
			}
			Singleton<AssetBundleManager2>.instance.unloadAsset(audio);
		}
		isAudioLoaded = false;
	}
	
	
	
	public IEnumerator LoadStreaming(string filePath, GameObject go)
	{
		this.go = go;
		string fpath = string.Empty;
		
        // Builds a file URL to the streaming assets folder for the running platform and appends
        // filePath. A download error is logged, but the clip is still read. Unlike Load, this adds
        // no AudioSource, so go must already have one, and isAudioLoaded is left unchanged.
        if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			fpath = "file:///" + Application.dataPath + "/Raw/";
		}
		else if(Application.platform == RuntimePlatform.OSXPlayer)
		{
	        fpath = "file:///" + Application.dataPath + "/Data/StreamingAssets/";
		}
		else
		{
	        fpath = "file:///" + Application.dataPath + "/StreamingAssets/";
		}
		fpath += filePath;
		
        WWW www = new WWW(fpath);
		yield return www;

		if (www.error != null)
		{
			Singleton<iOSBinding>.instance.Log(www.error);
		}
		audio = www.GetAudioClip(false, true);
		
		if(audio != null)
		{
			this.go.audio.playOnAwake = false;
			this.go.audio.clip = audio;
		}
		
		yield return null;
	}
}
