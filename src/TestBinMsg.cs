/*
 * At start, runs one hashtable through BinMsg encoding and back, printing the byte count and
 * logging each decoded entry's fields.
 */
using UnityEngine;
using System.Collections;

public class TestBinMsg : MonoBehaviour 
{
	void Start () 
	{

		ArrayList list = new ArrayList();
		
		Hashtable entry = new Hashtable();
		entry["app_index"] = 123;
		entry["app_name"] = "Applicaition name";
		
		list.Add(entry);
		
		byte[] buffer = BinMsg.Encode(list);
		print(buffer.Length);
		// The as cast yields null if the decoded value is not an ArrayList.
		ArrayList newList = BinMsg.Decode(buffer) as ArrayList;
		foreach(Hashtable val in newList)
		{
			// Entries that decode to null are skipped.
			if(val == null) continue;
			
			int app_index = HashtableExtensions.Get<int>(val, "app_index", -1);
			string app_name = HashtableExtensions.Get<string>(val, "app_name", null);
			
			Debug.Log(app_index + " " + app_name);
		}
	}
}
