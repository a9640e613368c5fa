/*
 * Plays each listed sound on this object's AudioSource at its delay after Start, adding an
 * AudioSource if none exists.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AREffectSoundGuide : MonoBehaviour
{
    [System.Serializable]
    public class SoundClip {
        public float delay;
        public string assetname;
    }
    public SoundClip[] m_SoundsToPlay;
    /// <summary>
    /// A sorted copy, so the inspector array keeps its own order.
    /// </summary>
    private SoundClip[] m_CopySoundsToPlay;

    IEnumerator Start()
    {
        m_CopySoundsToPlay = new SoundClip[m_SoundsToPlay.Length];
        System.Array.Copy(m_SoundsToPlay, m_CopySoundsToPlay, m_SoundsToPlay.Length);
        System.Array.Sort(m_CopySoundsToPlay, (a, b) => a.delay.CompareTo(b.delay));
        var asource = this.gameObject.GetComponent<AudioSource>();
        if(asource == null) asource = this.gameObject.AddComponent<AudioSource>();

        float prev_played = 0;
        for(int it = 0; it < m_CopySoundsToPlay.Length; it++) {
            // Waits only the gap since the previous sound, so delays count from Start; for
            // example, delays 0.5 and 1.2 wait 0.5 s and then 0.7 s, and equal delays play in the
            // same frame.
            if(m_CopySoundsToPlay[it].delay - prev_played > 0.0f) {
                yield return new WaitForSeconds(m_CopySoundsToPlay[it].delay - prev_played);
            }
            ARSound.Play(this.gameObject.GetComponent<AudioSource>(), m_CopySoundsToPlay[it].assetname, 1.0f);
            prev_played = m_CopySoundsToPlay[it].delay;
        }
    }
}
