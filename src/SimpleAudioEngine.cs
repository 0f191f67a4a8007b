using UnityEngine;

/// <summary>
/// Класс для запуска аудиофайлов
/// </summary>
public class SimpleAudioEngine : MonoBehaviour
{
	/// <summary>
	/// Shared by every engine. Each engine adds its own AudioSource to this object.
	/// </summary>
	static GameObject audiosourcesGo;
	
	WWW www;
	AudioClip audioClip;
	AudioSource audioSource;
	private ResourceLoader loader;
	
	void Awake()
	{
		// Every instance gets its own AudioSource when it wakes; the scene cannot be used from a constructor.
		audioSource = NewAudioSource();
	}	
	
	AudioSource NewAudioSource()
	{
		//определяем источник звука
		if (audiosourcesGo == null)
		{
			audiosourcesGo = new GameObject("audiosources");
			GameObject gk = GameObject.Find("Music");
			// The object is parented under "Music" when that exists at first use, or else under a
			// new "GameKit" object. Later engines reuse this parent.
			if (gk == null)
			{
					gk = new GameObject("GameKit");
			}
			audiosourcesGo.transform.parent = gk.transform;
		}
		
		return audiosourcesGo.AddComponent<AudioSource>();
	}
	
	/// <summary> Проигрывается ли звук
	/// Getter: Проверяет проигрывается ли звук
	/// </summary>
	public bool isPlaying 
	{
		// Only isPlaying tolerates a missing AudioSource; the other members throw.
		get { return audioSource != null && audioSource.isPlaying; }
	}
	
	/// <summary> Громкость проигрывания файла
	/// Getter/Setter: Установка громкости
	/// Getter: возвращает уровень громкости
	/// </summary>
	public float volume
	{
		get { return audioSource.volume ; }
		set { audioSource.volume = value; }
	}
	
	/// <summary> Задает зацикленное проигрывание 
	/// Getter/Setter : Установка зацикленного проигрывания
	/// Getter: возвращает установку зацикленного проигрывания
	/// </summary>
	public bool loop
	{
		get { return audioSource.loop; }
		set { audioSource.loop = value; }
	}
	
	/// <summary> Отключает вывод звука 
	/// Getter/Setter : Отключает вывод звука
	/// Getter: возвращает состояние mute
	/// </summary>
	public bool mute
	{
		get { return audioSource.mute; }
		set { audioSource.mute = value; }
	}
	
	public bool isLoaded
	{
		// Unload only clears the clip. isLoaded then turns false while the AudioSource stays on
		// the shared object.
		get { return audioSource.clip != null; }
	}
	
	public void Load(string path, System.Action onLoad)
	{
	}
	
	
	/// <summary>
	/// Выгружает файл
	/// </summary>
	public void Unload()
	{		
		audioSource.clip = null;
	}
	
	/// <summary>
	/// Проигрывает файл
	/// </summary>
	public void Play()
	{
		audioSource.Play();
	}
	
	/// <summary>
	/// Останавливает проигрывание файла
	/// </summary>
	public void Stop()
	{
		audioSource.Stop();
	}
	
	/// <summary>
	/// Ставит на паузу проигрывание файла
	/// </summary>
	public void Pause()
	{
		audioSource.Pause();
	}
}
