/*
 * Wires the two menu buttons, which differ only in the difficulty they store. Each tap sets the
 * difficulty, moves the saved CurrentPicture counter forward, saves the prefs and loads the
 * StarDust scene.
 */
using UnityEngine;

public class Menu : MonoBehaviour {

	 public GKObject Easy;
	 public GKObject Hard;

	// Use this for initialization
	private void Awake ()
	{
			Easy.onTap += (GKBase a, int b)=> {
			
			AssemblyCSharp.LevelManager.manager.level = AssemblyCSharp.Level.Easy;
				
			// The counter wraps: a missing key or a value of 27 becomes 1, and any other value
			// goes up by one, so 5 becomes 6.
			if(Singleton<BookStorePrefs>.instance.GetInt("CurrentPicture") == 27 || !Singleton<BookStorePrefs>.instance.HasKey("CurrentPicture") ){
						Singleton<BookStorePrefs>.instance.SetInt("CurrentPicture", (int)1);
			}else{
						Singleton<BookStorePrefs>.instance.SetInt("CurrentPicture", Singleton<BookStorePrefs>.instance.GetInt("CurrentPicture")+1);
			}
			// Saving before the scene load means the new counter is already stored when StarDust
			// starts.
			Singleton<BookStorePrefs>.instance.Save();
			
			Application.LoadLevel("StarDust");
			
					
			};
			
			Hard.onTap += (GKBase a, int b)=> {
				
			AssemblyCSharp.LevelManager.manager.level = AssemblyCSharp.Level.Normal;
				
			if(Singleton<BookStorePrefs>.instance.GetInt("CurrentPicture") == 27 || !Singleton<BookStorePrefs>.instance.HasKey("CurrentPicture") ){
						Singleton<BookStorePrefs>.instance.SetInt("CurrentPicture", (int)1);
			}else{
						Singleton<BookStorePrefs>.instance.SetInt("CurrentPicture", Singleton<BookStorePrefs>.instance.GetInt("CurrentPicture")+1);
			}
			Singleton<BookStorePrefs>.instance.Save();
			
			Application.LoadLevel("StarDust");
			};		
	}
}
