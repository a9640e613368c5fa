/*
 * Keeps one persistent "SystemResourceUtil" object that downloads registered asset bundles on iOS
 * and Android and serves assets from them. AddAB registers a bundle URL and version and clears the
 * ready flag. Update then fetches the pending bundles one at a time until all are loaded.
 * GetDownloadProgress reports how far this has got. Load looks in an optional image carrier first,
 * then in the bundles once every one is ready, and otherwise in Resources.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System;
using Object = UnityEngine.Object;

public class ARResource : MonoBehaviour
{
    public static ARResource GetManager()
    {
        // Looks the manager up by object name on every call. If the object exists without the
        // component, it is destroyed and rebuilt, and the new one is kept across scene loads.
        GameObject systemResUtilGameObject = GameObject.Find("SystemResourceUtil");
        ARResource systemResUtil = null;
        if (systemResUtilGameObject != null)
        {
            systemResUtil = systemResUtilGameObject.GetComponent<ARResource>();
        }
        if (systemResUtilGameObject != null && systemResUtil != null)
        {
            return systemResUtil;
        }
        else
        {
            if (systemResUtilGameObject != null)
            {
                Object.Destroy(systemResUtilGameObject);
            }
            systemResUtilGameObject = new GameObject("SystemResourceUtil");
            systemResUtilGameObject.AddComponent<ARResource>();
            Object.DontDestroyOnLoad(systemResUtilGameObject);
            systemResUtil = systemResUtilGameObject.GetComponent<ARResource>();
            return systemResUtil;
        }
    }

    private class AssetBundleItem
    {
        public string url;
        public int version;
        public bool initialized;
        public AssetBundle AB;
    }

    /// <summary>
    /// Adds the platform suffix that Update also uses, so cache checks and downloads hit the same
    /// URL.
    /// </summary>
    private static string GetFullURL(string url)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return url + "_iOS.unity3d";
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            return url + "_Android.unity3d";
        }
        else
        {
            return url;
        }
    }

    public static bool IsCachedAB(string url, int version)
    {
        bool isCached = true;

        // On other platforms no bundles are used, so the bundle is reported as already cached.
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            isCached = Caching.IsVersionCached(GetFullURL(url), version);
        }

        return isCached;
    }

    public static void AddAB(string url, int version)
    {
        ARResource systemResUtil = GetManager();

        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            // Registering the same URL with the same version does nothing, so repeated calls do
            // not trigger a download again.
            if (systemResUtil.m_AssetBundleHash.ContainsKey(url) && systemResUtil.m_AssetBundleHash[url].version == version)
            {
                return;
            }

            if (systemResUtil.m_AssetBundleHash.ContainsKey(url) && systemResUtil.m_AssetBundleHash[url].AB != null)
            {
                // Unload(true) also frees the objects already loaded from the old bundle before
                // the new version replaces it.
                systemResUtil.m_AssetBundleHash[url].AB.Unload(true);
                systemResUtil.m_AssetBundleHash[url].AB = null;
            }

            systemResUtil.m_AssetBundleHash.Remove(url);
            System.GC.Collect();

            AssetBundleItem temp = new AssetBundleItem();
            temp.url = url;
            temp.version = version;
            systemResUtil.m_AssetBundleHash.Add(url, temp);
            // Clearing the flag wakes Update, which starts fetching the new entry; Load falls back
            // to Resources until every bundle is ready again.
            systemResUtil.m_Initialized = false;

            Debug.Log("add patch : " + url);
        }
    }

    #region AB 캐시 미리 로딩

    private bool m_Initialized = false;
    private string m_wwwURL = null;
    private WWW m_www = null;
    /// <summary>
    /// Keyed by the bare URL without the platform suffix.
    /// </summary>
    private Dictionary<string, AssetBundleItem> m_AssetBundleHash = new Dictionary<string, AssetBundleItem>();
    private float m_DownloadProgress = 0.0f;

    void Awake()
    {
        m_Initialized = false;
    }

    void Update()
    {
        if (m_Initialized == true || m_AssetBundleHash.Count <= 0)
        {
            return;
        }

        // Only one request runs at a time, and m_wwwURL records which entry it belongs to. A
        // failed download leaves that entry uninitialized, so the loop below starts it again.
        if (m_www != null && m_www.isDone == true)
        {
            if (m_www.error == null || m_www.error.Length == 0)
            {
                AssetBundleItem item = m_AssetBundleHash[m_wwwURL];
                item.AB = AssetBundle.Instantiate(m_www.assetBundle) as AssetBundle;
                item.initialized = true;

                Debug.Log("success on downloading : " + m_www.url);
            }
            else
            {
                Debug.Log("error on downloading : " + m_www.url + "(" + m_www.error + ")");
            }
            m_www.Dispose();
            m_www = null;
            System.GC.Collect();
        }

        int currentDone = 0;
        int currentRunning = 0;

        foreach (AssetBundleItem iter in m_AssetBundleHash.Values)
        {
            if (iter.initialized == true)
            {
                ++currentDone;
            }
            else
            {
                ++currentRunning;

                // The first unfinished entry in dictionary order gets the next request.
                if (m_www == null)
                {
                    m_wwwURL = iter.url;

                    if (Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        m_www = WWW.LoadFromCacheOrDownload(m_wwwURL + "_iOS.unity3d", iter.version);
                    }
                    else if (Application.platform == RuntimePlatform.Android)
                    {
                        m_www = WWW.LoadFromCacheOrDownload(m_wwwURL + "_Android.unity3d", iter.version);
                    }
                }
            }
        }

        // Done bundles plus the fraction of the running one, divided by the total. For example, 1
        // done of 4 with the current request at 0.5 gives (1 + 0.5) / 4 = 0.375.
        m_DownloadProgress = (currentDone + (m_www != null ? m_www.progress : 0.0f)) / m_AssetBundleHash.Count;
        if (currentDone >= m_AssetBundleHash.Count)
        {
            m_Initialized = true;
        }
    }

    public static float GetDownloadProgress()
    {
        ARResource systemResUtil = GetManager();
        if (systemResUtil.m_Initialized == true || systemResUtil.m_AssetBundleHash.Count <= 0)
        {
            return 1.0f;
        }
        // Scaled so the value stays below 1 until every bundle is loaded: 0.375 becomes 0.37125.
        return systemResUtil.m_DownloadProgress * 0.99f;
    }

    ARImageCarrier m_ImageCarrier = null;

    public static void SetImageCarrier(ARImageCarrier imgc)
    {
        ARResource systemResUtil = GetManager();
        systemResUtil.m_ImageCarrier = imgc;

    }

    public static Object Load(string name, Type type)
    {
        ARResource systemResUtil = GetManager();

        Object obj = null;

        if (systemResUtil.m_ImageCarrier != null)
        {
            // The carrier is only asked for texture types. Other types, or a null from the
            // carrier, go on to the bundle and Resources lookup.
            if (type == typeof(Texture) || type == typeof(Texture2D))
            {
                obj = systemResUtil.m_ImageCarrier.Get(name);
            }

        }

        if (obj != null)
        {
            return obj;
        }

        if (systemResUtil.m_AssetBundleHash.Count <= 0 || systemResUtil.m_Initialized == false)
        {
            obj = Resources.Load(name, type);
        }
        else
        {
            foreach (AssetBundleItem item in systemResUtil.m_AssetBundleHash.Values)
            {
                // Bundle asset names are looked up in lower case, and the first bundle that has
                // the name wins.
                obj = item.AB.LoadAsset(name.ToLower(), type);
                if (obj != null) break;
            }

            if (obj == null)
            {
                obj = Resources.Load(name, type);
            }
        }

        return obj;
    }

    public static void Unload(Type type)
    {
        // Unloads every loaded asset of the given type, whichever path it came from.
        Object[] objs = Resources.FindObjectsOfTypeAll(type);
        foreach (Object obj in objs)
        {
            Resources.UnloadAsset(obj);
        }
    }
    #endregion
}
