/*
 * Keeps the active quality profile and maps high-quality prefabs to lower-quality ones. SetQuality
 * stores the name, looks up the matching QualityInfo with UpdateQualityInfo, then notifies
 * OnSettingChanged listeners. GetQualityReplacement uses the current profile's
 * PrefabQualitySetting to choose a prefab from the QualityItem list.
 */
using UnityEngine;
using System;

public class QualitySettingData : ScriptableObject
{
    /// <summary>
    /// Static event raised by SetQuality with the new name and the freshly resolved QualityInfo.
    /// </summary>
    public static OnSettingChangedDelegate OnSettingChanged;

    public enum Setting { Low, Medium, High, Max }
    public delegate void OnSettingChangedDelegate(string newSetting, QualityInfo info);

    /// <summary>
    /// Prefab replacements for certain Quality Settings
    /// </summary>
    [Serializable]
    public struct ObjectSetting
    {
        public ResourceRefObject HighQualityPrefab;
        public ResourceRefObject MediumQualityPrefab;
        public ResourceRefObject LowQualityPrefab;
    }

    public QualityItem[] Objects = new QualityItem[0];

    public static string QualitySetting;
    private static QualityInfo _currentInfo;
    public static QualityInfo CurrentQuality => _currentInfo;

    [Serializable]
    public struct QualityInfo
    {
        public string QualityName;
        public string LocName;
        public bool EnableShadowProjector;
        public bool EnableArcShadow;
        public bool EnableBallShadow;
        public bool EnableGrass;
        public bool EnableDepthOfField;
        public bool EnableSSAO;
        public bool EnableMotionBlur;
        public Setting PrefabQualitySetting;
    }

    public QualityInfo[] Settings;

    public string DefaultQualityLevel => StandaloneQualityLevel;
    public string StandaloneQualityLevel = "Fantastic";
    public string SwitchQualityLevel = "Switch";

    public static void SetQuality(string NewSetting)
    {
        QualitySetting = NewSetting;
        // The info is resolved before the event fires, so listeners that read CurrentQuality see
        // the new profile.
        UpdateQualityInfo();

        OnSettingChanged?.Invoke(NewSetting, CurrentQuality);
    }

    public static UnityEngine.Object GetQualityReplacement(UnityEngine.Object HighQualityPrefab)
    {
        QualitySettingData data = GameData.Instance.Quality;

        // At High the prefab is returned unchanged. At Max, or when no entry matches, the loop
        // below also returns the original prefab.
        if (CurrentQuality.PrefabQualitySetting == Setting.High)
        {
            return HighQualityPrefab;
        }
        else
        {
            UnityEngine.Object newPrefab = HighQualityPrefab;

            for (int i = 0; i < data.Objects.Length; ++i)
            {
                // An entry matches when its high-quality reference resolves to the same object as
                // the prefab passed in.
                if (data.Objects[i].HighQualityPrefab.GetData() == HighQualityPrefab)
                {
                    if (CurrentQuality.PrefabQualitySetting == Setting.Medium)
                    {
                        newPrefab = data.Objects[i].MediumQualityPrefab.GetData();
                        break;
                    }
                    else if (CurrentQuality.PrefabQualitySetting == Setting.Low)
                    {
                        newPrefab = data.Objects[i].LowQualityPrefab.GetData();
                        break;
                    }
                }
                data.Objects[i].HighQualityPrefab.Clear();
                data.Objects[i].MediumQualityPrefab.Clear();
                data.Objects[i].LowQualityPrefab.Clear();
            }

            return newPrefab;
        }
    }

    public static void UpdateQualityInfo()
    {
        QualitySettingData data = GameScene.Instance.GameData.Quality;

        for (int i = 0; i < data.Settings.Length; ++i)
        {
            // The first entry whose QualityName equals QualitySetting wins. If none match,
            // Settings[0] is used, so Settings must not be empty.
            if (data.Settings[i].QualityName == QualitySetting)
            {
                _currentInfo = data.Settings[i];
                return;
            }
        }
        //fall back to default setting
        _currentInfo = data.Settings[0];
    }
}
