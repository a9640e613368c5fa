/*
 * Caches audio clips by name on a "SystemSoundClipManager" object and plays them as one-shots. Get
 * loads a missing clip through ARResource.Load under "SoundClip/" and stores it. Clear and
 * OnDestroy empty the cache.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

public class ARSound : MonoBehaviour
{
    private static ARSound Instance = null;
    private static ARSound GetSoundManager()
    {
        // Instance is set only when this method creates the object. An object found by name is
        // returned without being stored, so later calls search again.
        if (Instance != null)
            return Instance;

        GameObject systemSoundClipManagerGameObject = GameObject.Find("SystemSoundClipManager");
        ARSound systemSoundClipManager = null;
        if (systemSoundClipManagerGameObject != null)
        {
            systemSoundClipManager = systemSoundClipManagerGameObject.GetComponent<ARSound>();
        }
        if (systemSoundClipManagerGameObject != null && systemSoundClipManager != null)
        {
            return systemSoundClipManager;

        }
        else
        {
            if (systemSoundClipManagerGameObject != null)
            {
                Destroy(systemSoundClipManagerGameObject);
            }
            systemSoundClipManagerGameObject = new GameObject("SystemSoundClipManager");
            systemSoundClipManagerGameObject.AddComponent<ARSound>();
            systemSoundClipManager = systemSoundClipManagerGameObject.GetComponent<ARSound>();
            Instance = systemSoundClipManager;

            return systemSoundClipManager;
        }
    }

    public Dictionary<string, AudioClip> m_Clips = new Dictionary<string, AudioClip>();

    public static AudioClip Get(string _name)
    {
        ARSound systemSoundClipManager = GetSoundManager();

        // A name that failed to load is not cached, so each later call tries ARResource.Load
        // again.
        if (systemSoundClipManager.m_Clips.ContainsKey(_name))
        {
            return systemSoundClipManager.m_Clips[_name];
        }

        AudioClip ac = ARResource.Load("SoundClip/" + _name, typeof(AudioClip)) as AudioClip;
        if (ac != null)
        {
            systemSoundClipManager.m_Clips.Add(_name, ac);

            return ac;
        }
        return null;
    }

    public static void Play(AudioSource _source, string _name, float vol = 1.0f)
    {
        // The name is lower-cased here but not in Get, so clips cached through Play are keyed in
        // lower case.
        AudioClip ac = Get(_name.ToLower());
        if (ac == null)
            return;

        _source.PlayOneShot(ac, vol);
    }

    public static void Clear()
    {
        ARSound systemSoundClipManager = GetSoundManager();

        foreach (AudioClip clip in systemSoundClipManager.m_Clips.Values)
        {
            Resources.UnloadAsset(clip);
        }
        systemSoundClipManager.m_Clips.Clear();
    }

    private void OnDestroy()
    {
        m_Clips.Clear();
        // Clearing the static reference makes the next call find or create a fresh manager.
        Instance = null;
    }
}
