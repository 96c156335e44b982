/*
 * Asset holding one skybox material, a second skybox material and a reflection cubemap.
 */
using UnityEngine;

public class SkySetupData : ScriptableObject {
    public Material SkyboxMat;
    public Material SwitchSkyboxMat;
    public Cubemap ReflectionCubemap;
}
