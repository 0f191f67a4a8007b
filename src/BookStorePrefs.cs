/*
 * Routes preference reads and writes either straight to Unity's PlayerPrefs or to an in-memory
 * dictionary. The PlayerPrefs path is used on Android and iOS players. On every other platform the
 * dictionary is used, seeded from a CustomPlayerPrefs asset loaded from Resources. Init must run
 * before any getter or setter, because the dictionary is only built there. Save copies the
 * dictionary back into the asset's list and raises onSave. Each PlayerPrefsRecord carries one key
 * with separate int, float and string slots plus a type tag.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class BookStorePrefs : Singleton<BookStorePrefs> {
	private CustomPlayerPrefs prefs;
	private Dictionary<string,PlayerPrefsRecord> records;
	/// <summary>
	/// Starts true and is cleared only for Android and iPhone players, so every other platform uses
	/// the dictionary path.
	/// </summary>
	private bool isEditMode = true;
	/// <summary>
	/// Raised only by the dictionary-path Save, after the asset list has been rebuilt.
	/// </summary>
	public static Action onSave = null;
	
	public override void Init ()
	{
		base.Init ();
		
		if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
			isEditMode = false;
		
		if(isEditMode)
		{
			//gather all records from ScriptableObject
			if(prefs == null)
				prefs = Resources.Load("PlayerPrefs",typeof(CustomPlayerPrefs)) as CustomPlayerPrefs;
			
			if(prefs == null)
				Singleton<iOSBinding>.instance.LogError("CustomPlayerPrefs not found");
			
			// The dictionary is created only here, so with no asset it stays null.
			if(prefs != null)
			{
				//create prefs records dictionary
				records = new Dictionary<string, PlayerPrefsRecord>();
				foreach(PlayerPrefsRecord ppr in prefs.records)
				{
					// Dictionary.Add throws on a key that appears twice in the asset's list.
					records.Add(ppr.key,ppr);
				}
			}
		}
	}
	public void DeleteAll()
	{
		if(isEditMode)
		{
			// Only the dictionary is cleared; the asset keeps its entries until Save rebuilds its
			// list.
			records.Clear();
		}else{
			PlayerPrefs.DeleteAll();
		}
	}
	public void DeleteKey(string key)
	{
		if(isEditMode)
		{
			records.Remove(key);
		}else{
			PlayerPrefs.DeleteKey(key);
		}
	}
	public float GetFloat(string key, float defaultValue)
	{
		if(isEditMode)
		{
			// Any existing key returns its float slot, even if the record was made by SetInt:
			// SetInt("a",5) then GetFloat("a",2f) returns 0, not 2.
			if(records.ContainsKey(key))
			{
				return records[key].floatRecord;
			}else{
				return defaultValue;
			}
		}else{
			return PlayerPrefs.GetFloat(key,defaultValue);
		}
	}
	public float GetFloat(string key)
	{
		if(isEditMode)
		{
			float f = 0;
			// Without a default, the dictionary path falls back to 0, matching the zero-value
			// behaviour of the PlayerPrefs overload.
			return GetFloat(key,f);
		}else{
			return PlayerPrefs.GetFloat(key);
		}
	}
	public int GetInt(string key, int defaultValue)
	{
		if(isEditMode)
		{
			if(records.ContainsKey(key))
			{
				return records[key].intRecord;
			}else{
				return defaultValue;
			}
		}else{
			return PlayerPrefs.GetInt(key,defaultValue);
		}
	}
	public int GetInt(string key)
	{
		if(isEditMode)
		{
			int i = 0;
			return GetInt(key,i);
		}else{
			return PlayerPrefs.GetInt(key);
		}
	}
	public string GetString(string key, string defaultValue)
	{
		if(isEditMode)
		{
			if(records.ContainsKey(key))
			{
				return records[key].stringRecord;
			}else{
				return defaultValue;
			}
		}else{
			return PlayerPrefs.GetString(key,defaultValue);
		}
	}
	public string GetString(string key)
	{
		if(isEditMode)
		{
			string s = string.Empty;
			return GetString(key,s);
		}else{
			return PlayerPrefs.GetString(key);
		}
	}
	public bool HasKey(string key)
	{
		if(isEditMode)
		{
			return records.ContainsKey(key);
		}else{
			return PlayerPrefs.HasKey(key);
		}
	}
	public void Save()
	{
		if(isEditMode)
		{
			// The list is emptied and refilled from the dictionary, so deletions also reach the
			// asset. Each key is rewritten to keep record and dictionary key in step. The same
			// record objects are shared by both.
			prefs.records.Clear();
			foreach(string key in records.Keys)
			{
				records[key].key = key;
				prefs.records.Add(records[key]);
			}
			if(onSave != null)
				onSave();
		}else{
			PlayerPrefs.Save();
		}
	}
	public void SetFloat(string key, float value)
	{
		if(isEditMode)
		{
			// Only the float slot of an existing record changes and its type tag stays as first
			// set, so SetInt then SetFloat leaves an INT-tagged record holding both values.
			if(records.ContainsKey(key))
			{
				records[key].floatRecord = value;
			}else{
				records.Add(key,new PlayerPrefsRecord(key,value));
			}
		}else{
			PlayerPrefs.SetFloat(key,value);
		}
	}
	public void SetInt(string key, int value)
	{
		if(isEditMode)
		{
			if(records.ContainsKey(key))
			{
				records[key].intRecord = value;
			}else{
				records.Add(key,new PlayerPrefsRecord(key,value));
			}
		}else{
			PlayerPrefs.SetInt(key,value);
		}
	}
	public void SetString(string key, string value)
	{
		if(isEditMode)
		{
			if(records.ContainsKey(key))
			{
				records[key].stringRecord = value;
			}else{
				records.Add(key,new PlayerPrefsRecord(key,value));
			}
		}else{
			PlayerPrefs.SetString(key,value);
		}
	}
}
/// <summary>
/// One preference entry. The constructor used sets the type tag and fills only its own slot; the
/// other slots keep their defaults.
/// </summary>
[Serializable]
public class PlayerPrefsRecord
{
	[SerializeField]
	public string key;
	[SerializeField]
	public PrefType type;
	[SerializeField]
	public int intRecord;
	[SerializeField]
	public float floatRecord;
	[SerializeField]
	public string stringRecord;
	
	public PlayerPrefsRecord(string key,float record)
	{
		this.key = key;
		this.type = PrefType.FLOAT;
		this.floatRecord = record;
	}
	public PlayerPrefsRecord(string key,int record)
	{
		this.key = key;
		this.type = PrefType.INT;
		this.intRecord = record;
	}
	public PlayerPrefsRecord(string key,string record)
	{
		this.key = key;
		this.type = PrefType.STRING;
		this.stringRecord = record;
	}
}
[Serializable]
public class CustomPlayerPrefs : ScriptableObject
{
	[SerializeField]
	public List<PlayerPrefsRecord> records;
}
