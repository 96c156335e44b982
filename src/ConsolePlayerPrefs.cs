/*
 * Stores string, int and float preferences in three in-memory dictionaries and persists them as
 * one JSON file at Application.persistentDataPath combined with the path given to the constructor.
 * Every getter and HasKey first calls Load, which reads the file only once per instance. Setters
 * and deletes change memory only, so nothing reaches disk until Save is called. Setters do not
 * call Load, so values set before the first read are merged with the file's entries, and a file
 * entry of the same type and key replaces them.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class ConsolePlayerPrefs
{
    /// <summary>
    /// Set to true after the first Load whether or not a file existed or held data, so later Load
    /// calls never reread the file; Save does not reset it.
    /// </summary>
    private bool isLoaded = false;
    private string _path;
    private string _shortFileName;
    /// <summary>
    /// Each setter removes its key from the other two dictionaries, so a key set through the
    /// setters lives in at most one of them.
    /// </summary>
    private Dictionary<string, string> stringDict = new Dictionary<string, string>();
    private Dictionary<string, int> intDict = new Dictionary<string, int>();
    private Dictionary<string, float> floatDict = new Dictionary<string, float>();
    public ConsolePlayerPrefs(string path, string shortFileName)
    {
        _path = path;
        _shortFileName = shortFileName;
    }

    internal void DeleteKey(string key)
    {
        stringDict.Remove(key);
        intDict.Remove(key);
        floatDict.Remove(key);
    }

    /// <summary>
    /// Example: after SetInt("a", 1), SetString("a", "x") removes the int, so GetInt("a", 5) then
    /// returns 5.
    /// </summary>
    internal void SetString(string key, string value)
    {
        stringDict[key] = value;
        intDict.Remove(key);
        floatDict.Remove(key);
    }

    /// <summary>
    /// A key stored under another type counts as missing here and yields _default, which is null
    /// when not given.
    /// </summary>
    internal string GetString(string key, string _default = null)
    {
        Load();

        string value = null;
        if (stringDict.TryGetValue(key, out value))
        {
            return value;
        }
        return _default;
    }

    internal void SetFloat(string key, float value)
    {
        floatDict[key] = value;
        intDict.Remove(key);
        stringDict.Remove(key);
    }

    internal float GetFloat(string key, float _default)
    {
        Load();

        float value = 0;
        if (floatDict.TryGetValue(key, out value))
        {
            return value;
        }
        return _default;
    }

    internal void SetInt(string key, int value)
    {
        intDict[key] = value;
        floatDict.Remove(key);
        stringDict.Remove(key);
    }

    internal int GetInt(string key, int _default)
    {
        Load();

        int value = 0;
        if (intDict.TryGetValue(key, out value))
        {
            return value;
        }
        return _default;
    }

    /// <summary>
    /// True if the key exists under any of the three types, including entries loaded from the file.
    /// </summary>
    internal bool HasKey(string key)
    {
        Load();

        if (stringDict.ContainsKey(key))
        {
            return true;
        }
        if (intDict.ContainsKey(key))
        {
            return true;
        }
        if (floatDict.ContainsKey(key))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clears memory only; the file keeps its old contents until Save overwrites it.
    /// </summary>
    internal void DeleteAll()
    {
        stringDict.Clear();
        intDict.Clear();
        floatDict.Clear();
    }

    /// <summary>
    /// Dictionaries are flattened into parallel key and value arrays for JsonUtility, with keys[i]
    /// paired to values[i].
    /// </summary>
    [System.Serializable]
    private class SaveData {
        public string[] stringKeys;
        public string[] stringValues;
        public string[] intKeys;
        public int[] intValues;
        public string[] floatKeys;
        public float[] floatValues;
    }

    public void Load()
    {
        if (!this.isLoaded)
        {
            string path = Path.Combine(Application.persistentDataPath, this._path);
            string dataString = null;
            if (File.Exists(path))
            {
                dataString = File.ReadAllText(path);
            }
            if (!string.IsNullOrEmpty(dataString))
            {
                SaveData saveData = JsonUtility.FromJson<SaveData>(dataString);
                // Stops at the shorter array, so a key without a value, or a value without a key,
                // is dropped.
                for (int i = 0; i < saveData.stringKeys.Length && i < saveData.stringValues.Length; ++i)
                {
                    stringDict[saveData.stringKeys[i]] = saveData.stringValues[i];
                }
                for (int i = 0; i < saveData.intKeys.Length && i < saveData.intValues.Length; ++i)
                {
                    intDict[saveData.intKeys[i]] = saveData.intValues[i];
                }
                for (int i = 0; i < saveData.floatKeys.Length && i < saveData.floatValues.Length; ++i)
                {
                    floatDict[saveData.floatKeys[i]] = saveData.floatValues[i];
                }
            }
        }
        // Set outside the check so a missing or empty file still counts as loaded.
        this.isLoaded = true;
    }

    public void Save()
    {
        List<string> stringKeys = new List<string>();
        List<string> stringValues = new List<string>();
        List<string> intKeys = new List<string>();
        List<int> intValues = new List<int>();
        List<string> floatKeys = new List<string>();
        List<float> floatValues = new List<float>();
        foreach (KeyValuePair<string, string> kvp in stringDict)
        {
            stringKeys.Add(kvp.Key);
            stringValues.Add(kvp.Value);
        }
        foreach (KeyValuePair<string, int> kvp in intDict)
        {
            intKeys.Add(kvp.Key);
            intValues.Add(kvp.Value);
        }
        foreach (KeyValuePair<string, float> kvp in floatDict)
        {
            floatKeys.Add(kvp.Key);
            floatValues.Add(kvp.Value);
        }
        SaveData saveData = new SaveData();
        saveData.stringKeys = stringKeys.ToArray();
        saveData.stringValues = stringValues.ToArray();
        saveData.intKeys = intKeys.ToArray();
        saveData.intValues = intValues.ToArray();
        saveData.floatKeys = floatKeys.ToArray();
        saveData.floatValues = floatValues.ToArray();

        // false writes compact JSON with no indentation.
        string dataString = JsonUtility.ToJson(saveData, false);
        string path = Path.Combine(Application.persistentDataPath, this._path);
        // The parent folder of the combined path is created first so that WriteAllText has a
        // directory to write into.
        string dirPath = Path.GetDirectoryName(path);
        if (!Directory.Exists(dirPath))
        {
            Directory.CreateDirectory(dirPath);
        }
        File.WriteAllText(path, dataString);
    }
}
