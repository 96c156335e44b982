/*
 * Asset holding a list of serializable entries that pair course and hole names with skybox
 * materials and a reflection cubemap; a private helper sorts the entries by hole name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SkyData : ScriptableObject {
    public List<SkyDataEntry> Entries = new List<SkyDataEntry>();

    private void SortList() {
        Entries.Sort((left, right) => {
            // String.CompareTo orders by culture-aware text comparison, so a hole named 10 sorts
            // before one named 2.
            return left.Hole.CompareTo(right.Hole);
        });
    }
}

[Serializable]
public class SkyDataEntry {
    public string Course;
    public string Hole;
    public Material SkyboxMat;
    public Material SwitchSkyboxMat;
    public Cubemap ReflectionCubemap;
    public string Id;
}
