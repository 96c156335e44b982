// Stand-in for NGUI's Localization (global namespace): a key -> text table per language read from a CSV TextAsset, written from the game's callers.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// The table comes from the TextAsset "Localization" (Resources), or from loadFunction, or from LoadCSV/Set:
// a CSV (comma or tab separated, quoted fields allowed) whose first row is "KEY,Language1,Language2,...".
// A language missing from it may come from a TextAsset named after it with "key = value" lines.
// Get returns the key itself when it has no entry, null for an empty key; an empty entry falls back to the
// first language. Setting language to a known language selects it, saves it to PlayerPrefs "Language" and
// fires onLocalize.
public static class Localization
{
    public delegate byte[] LoadFunction(string path);
    public delegate void OnLocalizeNotification();

    public static LoadFunction loadFunction;
    public static OnLocalizeNotification onLocalize;
    public static bool localizationHasBeenSet = false;

    static string[] mLanguages = null;
    static Dictionary<string, string> mOldDictionary = new Dictionary<string, string>();
    static Dictionary<string, string[]> mDictionary = new Dictionary<string, string[]>();
    static int mLanguageIndex = -1;
    static string mLanguage;
    static bool mTriedDefaultLoad;

    public static string[] knownLanguages
    {
        get { EnsureLoaded(); return mLanguages ?? Array.Empty<string>(); }
    }

    public static string language
    {
        get
        {
            if (string.IsNullOrEmpty(mLanguage))
            {
                EnsureLoaded();
                string fallback = mLanguages != null && mLanguages.Length > 0 ? mLanguages[0] : "English";
                mLanguage = PlayerPrefs.GetString("Language", fallback);
                LoadAndSelect(mLanguage, false);
            }
            return mLanguage;
        }
        set
        {
            if (mLanguage != value) LoadAndSelect(value, true);
        }
    }

    // The device language as a language name ("English", "French", "ChineseSimplified", ...).
    public static string GetDeviceLocale()
    {
        string s = Application.systemLanguage.ToString();
        return string.IsNullOrEmpty(s) || s == "Unknown" ? "English" : s;
    }

    static void EnsureLoaded()
    {
        if (localizationHasBeenSet || mTriedDefaultLoad) return;
        mTriedDefaultLoad = true;
        byte[] bytes = LoadAsset("Localization");
        if (bytes != null) LoadCSV(bytes, false);
    }

    static byte[] LoadAsset(string path)
    {
        if (loadFunction != null)
        {
            byte[] b = loadFunction(path);
            if (b != null) return b;
        }
        TextAsset asset = Resources.Load<TextAsset>(path);
        return asset != null ? Encoding.UTF8.GetBytes(asset.text ?? string.Empty) : null;
    }

    static bool LoadAndSelect(string value, bool notify)
    {
        if (string.IsNullOrEmpty(value)) return false;
        EnsureLoaded();
        if (SelectLanguage(value, notify)) return true;
        // A language of its own file ("key = value" lines).
        byte[] bytes = LoadAsset(value);
        if (bytes != null)
        {
            Set(value, ReadDictionary(Encoding.UTF8.GetString(bytes)));
            if (notify) Notify();
            return true;
        }
        // Without any table every language is accepted (keys then read as themselves).
        if ((mLanguages == null || mLanguages.Length == 0) && mOldDictionary.Count == 0)
        {
            mLanguage = value;
            mLanguageIndex = -1;
            if (notify) { PlayerPrefs.SetString("Language", value); Notify(); }
            return true;
        }
        return false;
    }

    static bool SelectLanguage(string language, bool notify)
    {
        if (mLanguages == null) return false;
        int index = Array.IndexOf(mLanguages, language);
        if (index < 0) return false;
        mOldDictionary.Clear();
        mLanguageIndex = index;
        mLanguage = language;
        localizationHasBeenSet = true;
        if (notify)
        {
            PlayerPrefs.SetString("Language", mLanguage);
            Notify();
        }
        return true;
    }

    /// <summary>
    /// Only the onLocalize delegate is raised here, unlike NGUI, which also broadcasts an
    /// OnLocalize message through UIRoot so that its localized components refresh.
    /// </summary>
    static void Notify() { onLocalize?.Invoke(); }

    public static void Load(TextAsset asset)
    {
        if (asset == null) return;
        Set(asset.name, ReadDictionary(asset.text));
    }

    public static void Set(string languageName, Dictionary<string, string> dictionary)
    {
        mLanguage = languageName;
        PlayerPrefs.SetString("Language", mLanguage);
        mOldDictionary = dictionary ?? new Dictionary<string, string>();
        localizationHasBeenSet = true;
        mLanguageIndex = -1;
        mLanguages = new[] { languageName };
        Notify();
    }
    public static bool LoadCSV(byte[] bytes, bool merge = false) => bytes != null && LoadCSVText(Encoding.UTF8.GetString(bytes), merge);

    static bool LoadCSVText(string text, bool merge)
    {
        if (string.IsNullOrEmpty(text)) return false;
        if (text[0] == '\uFEFF') text = text.Substring(1);
        List<List<string>> rows = ReadCSV(text);
        if (rows.Count == 0 || rows[0].Count < 2) return false;
        List<string> header = rows[0];
        string[] langs = new string[header.Count - 1];
        for (int i = 1; i < header.Count; i++) langs[i - 1] = header[i].Trim();
        if (!merge || mLanguages == null)
        {
            mDictionary = new Dictionary<string, string[]>();
            mLanguages = langs;
        }
        else
        {
            var merged = new List<string>(mLanguages);
            foreach (string l in langs) if (!merged.Contains(l)) merged.Add(l);
            if (merged.Count != mLanguages.Length)
            {
                var resized = new Dictionary<string, string[]>();
                foreach (var kv in mDictionary) { string[] v = new string[merged.Count]; Array.Copy(kv.Value, v, Math.Min(kv.Value.Length, v.Length)); resized[kv.Key] = v; }
                mDictionary = resized;
                mLanguages = merged.ToArray();
            }
        }
        for (int r = 1; r < rows.Count; r++)
        {
            List<string> row = rows[r];
            if (row.Count == 0) continue;
            string key = row[0].Trim();
            if (key.Length == 0) continue;
            if (!mDictionary.TryGetValue(key, out string[] vals)) { vals = new string[mLanguages.Length]; mDictionary[key] = vals; }
            for (int i = 1; i < row.Count && i <= langs.Length; i++)
            {
                int index = Array.IndexOf(mLanguages, langs[i - 1]);
                if (index >= 0 && index < vals.Length) vals[index] = Unescape(row[i]);
            }
        }
        localizationHasBeenSet = true;
        if (!string.IsNullOrEmpty(mLanguage)) { int idx = Array.IndexOf(mLanguages, mLanguage); if (idx >= 0) mLanguageIndex = idx; }
        return true;
    }

    static string Unescape(string s) => s.Replace("\\n", "\n").Replace("\\\"", "\"");

    // CSV rows: fields split by the header's separator (tab if the header has a tab and no comma);
    // quoted fields may hold separators, line breaks and doubled quotes.
    static List<List<string>> ReadCSV(string text)
    {
        var rows = new List<List<string>>();
        int firstBreak = text.IndexOf('\n');
        string head = firstBreak >= 0 ? text.Substring(0, firstBreak) : text;
        char sep = head.IndexOf('\t') >= 0 && head.IndexOf(',') < 0 ? '\t' : ',';
        var row = new List<string>();
        var field = new StringBuilder();
        bool quoted = false, fieldStarted = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                if (c == '"')
                {
                    if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else quoted = false;
                }
                else field.Append(c);
                continue;
            }
            if (c == '"' && !fieldStarted) { quoted = true; fieldStarted = true; continue; }
            if (c == sep) { row.Add(field.ToString()); field.Clear(); fieldStarted = false; continue; }
            if (c == '\r') continue;
            if (c == '\n')
            {
                row.Add(field.ToString()); field.Clear(); fieldStarted = false;
                if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
                row = new List<string>();
                continue;
            }
            field.Append(c); fieldStarted = true;
        }
        if (field.Length > 0 || row.Count > 0) { row.Add(field.ToString()); if (row.Count > 1 || row[0].Length > 0) rows.Add(row); }
        return rows;
    }

    // "key = value" lines; '//' comments and blank lines are skipped.
    static Dictionary<string, string> ReadDictionary(string text)
    {
        var dict = new Dictionary<string, string>();
        if (string.IsNullOrEmpty(text)) return dict;
        foreach (string raw in text.Replace("\r", "").Split('\n'))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("//")) continue;
            int eq = line.IndexOf('=');
            if (eq <= 0) continue;
            dict[line.Substring(0, eq).Trim()] = Unescape(line.Substring(eq + 1).Trim());
        }
        return dict;
    }

    /// <summary>
    /// warnIfMissing is ignored in this stub, so a missing key is returned without any log, unlike
    /// NGUI, which logs a warning for a missing key in the editor.
    /// </summary>
    public static string Get(string key, bool warnIfMissing = true)
    {
        if (string.IsNullOrEmpty(key)) return null;
        string lang = language;
        if (mOldDictionary.TryGetValue(key, out string val)) return val;
        if (mLanguages != null && mLanguageIndex < 0 && mLanguages.Length > 0 && mOldDictionary.Count == 0)
        {
            mLanguageIndex = Array.IndexOf(mLanguages, lang);
            if (mLanguageIndex < 0) mLanguageIndex = 0;
        }
        if (mLanguageIndex >= 0 && mDictionary.TryGetValue(key, out string[] vals))
        {
            if (mLanguageIndex < vals.Length)
            {
                string s = vals[mLanguageIndex];
                if (string.IsNullOrEmpty(s)) s = vals[0];
                return s ?? key;
            }
            return vals.Length > 0 && vals[0] != null ? vals[0] : key;
        }
        return key;
    }
}

// NGUI's real-time clock, unaffected by Time.timeScale.
public static class RealTime
{
    public static float time => Time.realtimeSinceStartup;
    public static float deltaTime => Time.unscaledDeltaTime;
}
