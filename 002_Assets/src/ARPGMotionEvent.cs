using UnityEngine;
using System.Collections.Generic;

// motion data on a model root: the weapon models it can hold, how far a skill motion carries it, how a hit shoves it
public class ARPGMotionEvent : MonoBehaviour
{
    public List<string>     m_ListAttachmentObject  = new List<string>();
    public Vector3          m_SkillMovement         = Vector3.zero;     // local displacement over one whole skill motion

    public Character01      Character { get; set; }

    // how much of the motion is done at normalized time t; curve maps 0..1 to 0..1, null means an even pace
    static float Progress(float t, AnimationCurve curve)
    {
        t = Mathf.Clamp01(t);
        return (null != curve) ? curve.Evaluate(t) : t;
    }

    // animation event of the attack and skill motions: the motion reaches its hit, and the skill it performs is cast
    void InvokeSkill()
    {
        if (null != Character)
        {   ARPGCharacterManager.InvokeSkill(Character.DB, Character, Character.SkillInMotion);   }
    }

    public Vector3 GetMovement(float t0, float t1, AnimationCurve curve)
    {
        return (Progress(t1, curve) - Progress(t0, curve)) * m_SkillMovement;
    }

    // share of the whole shove between t0 and t1; null curve: strongest at the hit, fading out (2t - t*t)
    public float GetShovingPower(float t0, float t1, AnimationCurve curve)
    {
        if (null != curve)
        {   return Progress(t1, curve) - Progress(t0, curve);   }
        float a = Mathf.Clamp01(t0);
        float b = Mathf.Clamp01(t1);
        return (2 * b - b * b) - (2 * a - a * a);
    }
}
