/*
 * Keeps named tuning values as strings, cached in a binary file in the caches directory and
 * refreshed from the Parse backend. Init loads the file and then starts a coroutine that queries
 * the Constants class and overwrites local values with the backend's. The getters return a stored
 * value. For an unknown key they store the caller's default, save the file and return that
 * default, so the file holds every key asked for.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

public class ParseConstants : Singleton<ParseConstants>
{
    /// <summary>
    /// Written first in the file; a file that starts with any other tag is ignored on load.
    /// </summary>
    private const string FileFormatTag = "ParseConstants.v2";

    private string filePath = string.Empty;

    private bool isReceiving = false;

    /// <summary>
    /// A value can be null when the file stored an entry without one.
    /// </summary>
    private Dictionary<string, string> constants = new Dictionary<string, string>();

    public override void Init()
    {
        base.Init();

        filePath = iOSBinding.instance.GetCachesDirectory() + "/Parse.constants";

        try
        {
            Load();
        }
        catch (EndOfStreamException)
        {
            // A cut-off file keeps the constants as they are; the backend refresh still runs.
        }

        StartCoroutine(ReceiveConstantsFromParse());
    }

    public float GetFloat(string key, float defaultValue)
    {
        if (constants.ContainsKey(key))
        {
            float result;
            if (float.TryParse(constants[key], NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return float.Parse(constants[key]);
        }

        // Text is read as dot-decimal first, then in the current culture; defaults are stored dot-decimal.
        constants.Add(key, defaultValue.ToString(CultureInfo.InvariantCulture));

        Save();
            
        return defaultValue;
    }

    public int GetInt(string key, int defaultValue)
    {
        if (constants.ContainsKey(key))
        {
            // Parsed in the current culture; text that is not an integer throws FormatException.
            return int.Parse(constants[key]);
        }

        constants.Add(key, defaultValue.ToString());

        Save();

        return defaultValue;
    }

    public string GetString(string key, string defaultValue)
    {
        if (constants.ContainsKey(key))
        {
            // Can return null for a cached entry that had no value.
            return constants[key];
        }

        constants.Add(key, defaultValue.ToString());

        Save();

        return defaultValue;
    }

    #region work with bytes

    /// <summary>
    /// Layout: the tag, an Int32 count, then for each entry the key, a bool telling whether a value
    /// follows, and the value. BinaryWriter writes strings length-prefixed in UTF-8, and the whole
    /// file is rewritten on each save.
    /// </summary>
    private void Save()
    {
        using (FileStream stream = File.Create(filePath))
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
            writer.Write(FileFormatTag);
            writer.Write(constants.Count);

            foreach (KeyValuePair<string, string> pair in constants)
            {
                writer.Write(pair.Key);
                writer.Write(pair.Value != null);
                if (pair.Value != null)
                {
                    writer.Write(pair.Value);
                }
            }
        }
    }

    private void Load()
    {
        if (!File.Exists(filePath))
        {
            return;
        }

        using (FileStream stream = File.OpenRead(filePath))
        using (BinaryReader reader = new BinaryReader(stream))
        {
            // The length check keeps ReadString from throwing on an empty file; a mismatched tag
            // leaves the current constants untouched.
            if (stream.Length == 0 || reader.ReadString() != FileFormatTag)
            {
                return;
            }

            int count = reader.ReadInt32();
            // Entries go into a separate dictionary that replaces constants only after all are
            // read, so a file cut off mid-entry throws before anything changes. A repeated key
            // keeps its last value.
            Dictionary<string, string> loaded = new Dictionary<string, string>();

            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                string value = reader.ReadBoolean() ? reader.ReadString() : null;
                loaded[key] = value;
            }

            constants = loaded;
        }
    }

    #endregion

    /// <summary>
    /// Only one refresh runs at a time. The query task is polled once per frame, and a cancelled or
    /// faulted task ends the coroutine without touching constants.
    /// </summary>
    private IEnumerator ReceiveConstantsFromParse()
    {
        if (isReceiving)
        {
            yield break;
        }

        isReceiving = true;

        bool connectionState = iOSBinding.instance.hasInternetConnection();

            
        if (!connectionState)
        {
            yield return null;
        }

        var query = Parse.ParseObject.GetQuery("Constants");
        var queryTask = query.FindAsync();
        while (!queryTask.IsCompleted)
        {
            yield return null;
        }

        if (queryTask.IsCanceled || queryTask.IsFaulted)
        {
            yield break;
        }

        var constantsList = queryTask.Result;
        foreach (var constant in constantsList)
        {
            string name = constant.Get<string>("name");
            string value = constant.Get<string>("value");

            // Backend values replace both cached values and defaults stored by the getters.
            if (constants.ContainsKey(name))
            {
                constants[name] = value;
            }
            else
            {
                constants.Add(name, value);
            }
        }

        // Saved once, after the whole merge.
        Save();
            
        isReceiving = false;
    }
}
