using UnityEngine;
using System.IO;

/// <summary>
/// Persists the scene name for the next book to open in a text file under the persistent data
/// folder, so it survives between scene loads.
/// </summary>
public class BookSwitch : MonoBehaviour {

	private static BookSwitch sharedObj;

	private string filePath;

	void Awake(){
		filePath = Application.persistentDataPath + "/SceneToLoad.txt";
	}

	/// <summary>
	/// Lazily creates a host GameObject on first access; the instance is not marked to survive
	/// scene loads, so a later access after unload builds a new one.
	/// </summary>
	public static BookSwitch SharedObject{
		get{
			if (sharedObj == null) {
				GameObject newObj = new GameObject ();
				sharedObj = newObj.AddComponent<BookSwitch> ();
			}
			return sharedObj;
		}
	}

	public void SaveSceneToLoad(string sceneName){
		using (StreamWriter sw = new StreamWriter (filePath, false)) {
			sw.Write (sceneName);
			sw.Flush ();
			sw.Close ();
		}
	}

	/// <summary>
	/// Returns only the first line of the file; a file with no lines gives null rather than an
	/// empty string.
	/// </summary>
	public string GetSceneToLoad(){
		string sceneName = "";
		using (StreamReader sr = new StreamReader (filePath, false)) {
			sceneName = sr.ReadLine ();
			sr.Close ();
		}
		return sceneName;
	}
}
