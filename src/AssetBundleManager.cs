/*
 * Caches loaded AssetBundles in a static dictionary shared by every instance. DownloadAssetBundle
 * fetches through Unity's WWW cache and stores each bundle under url plus version, the same key
 * GetAssetBundle looks up. LoadScriptableObjectBundleAsync instead keys bundles by bare name,
 * loading them from StreamingAssets when absent, then loads one asset and publishes it in
 * LastAssetBundleObject. Unload removes an entry by its exact dictionary key, so a downloaded
 * bundle must be unloaded with the joined url-and-version key.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class AssetBundleManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later instances leave it unchanged.
    /// </summary>
    public static AssetBundleManager Instance
    {
        get; private set;
    }

    void Awake()
    {
        if (Instance == null)
            Instance = this;
    }

    void OnDestroy()
    {
        // Clears the instance only if this object is the one registered.
        if (Instance == this)
            Instance = null;
    }

    class AssetBundleRef
    {
        public AssetBundle assetBundle;
        public int version;
        public string url;
        public AssetBundleRef(string strUrlIn, int intVersionIn)
        {
            url = strUrlIn;
            version = intVersionIn;
        }
    };

    static Dictionary<string, AssetBundleRef> dictAssetBundleRefs;

    static AssetBundleManager()
    {
        dictAssetBundleRefs = new Dictionary<string, AssetBundleRef>();
    }

    public AssetBundle GetAssetBundle(string url, int version)
    {
        // Url and version are joined with no separator, e.g. "a.unity3d" and 3 give "a.unity3d3".
        string keyName = url + version.ToString();
        AssetBundleRef abRef;
        if (dictAssetBundleRefs.TryGetValue(keyName, out abRef))
            return abRef.assetBundle;
        else
            return null;
    }

    public IEnumerator DownloadAssetBundle(string url, int version)
    {
        string keyName = url + version.ToString();
        // Already cached: yields one frame and ends without downloading again.
        if (dictAssetBundleRefs.ContainsKey(keyName))
        {
            yield return null;
            yield break;
        }
        while (!Caching.ready)
            yield return null;

        using (WWW www = WWW.LoadFromCacheOrDownload(url, version))
        {
            yield return www;
            if (www.error != null)
            {
                Debug.LogError("WWW download error:" + www.error);
                yield break;
            }
            AssetBundleRef abRef = new AssetBundleRef(url, version);
            abRef.assetBundle = www.assetBundle;
            dictAssetBundleRefs.Add(keyName, abRef);
        }
    }

    public static Object LastAssetBundleObject { get; private set; }

    public IEnumerator LoadScriptableObjectBundleAsync(string bundleName, string assetName, string assetPath)
    {
        // Reset first so that a failed load leaves null for callers reading it afterwards.
        LastAssetBundleObject = null;
        AssetBundle targetAssetBundle;
        if (dictAssetBundleRefs.ContainsKey(bundleName))
            targetAssetBundle = dictAssetBundleRefs[bundleName].assetBundle;
        else
        {
            AssetBundleCreateRequest bundleLoadRequest =
              AssetBundle.LoadFromFileAsync(Path.Combine(Application.streamingAssetsPath, bundleName));
            while (bundleLoadRequest == null)
                yield break;

            // Reads assetBundle without waiting on the request, which makes Unity finish the load
            // synchronously.
            targetAssetBundle = bundleLoadRequest.assetBundle;

            if (targetAssetBundle == null)
            {
                Debug.Log("Failed to load AssetBundle!");
                yield break;
            }
            // Stored under the bare bundle name, the key later calls here and Unload look it up
            // by.
            AssetBundleRef abRef = new AssetBundleRef(bundleName, 1);
            abRef.assetBundle = targetAssetBundle;
            dictAssetBundleRefs.Add(bundleName, abRef);
        }

        // Adds the extension when absent, e.g. "Song" becomes "Song.asset".
        if (!assetName.Contains(".asset"))
            assetName += ".asset";

        AssetBundleRequest assetLoadRequest = targetAssetBundle.LoadAssetAsync(assetName);

        while (assetLoadRequest == null)
            yield return null;

        while (!assetLoadRequest.isDone)
            yield return null;

        LastAssetBundleObject = assetLoadRequest.asset;
        // Also yields the asset, so a caller stepping the enumerator sees it as Current.
        yield return LastAssetBundleObject;
    }

    public void Unload(string path, bool DestroyAllObjects)
    {
        string nameVar     = path;
        AssetBundleRef abRef;
        if (dictAssetBundleRefs.TryGetValue(nameVar, out abRef))
        {
            abRef.assetBundle.Unload(DestroyAllObjects);
            abRef.assetBundle = null;
            dictAssetBundleRefs.Remove(nameVar);
        }
    }
}
