/*
 * Drives a scripted event in which a character walks along a pathway. Reset finds the pathway by
 * index from the process and the first created character of the event's class, starts the walk,
 * and picks a camera point at the start or near the end of the path. Update must be called each
 * frame to stamp the moment the walk ends. IsFinished becomes true 0.8 seconds after that stamp,
 * or at once if any target is missing.
 */
using UnityEngine;

public class ARPGEventPathway
{
    public TestGameRuleCarrier.EventPathway m_EventPathway;
    public TestPathwayCarrier m_TargetPathway;
    public Character01 m_TargetCharacter;
    public TestGameRuleCarrier.EventPathway.CameraAction m_CameraAction;
    public Vector3 m_CameraPosition;
    private float m_TimeFinished = -1.0f;

    public ARPGEventPathway()
    {
    }

    public void Clear()
    {
        m_EventPathway = null;
        m_TargetCharacter = null;
        m_TargetPathway = null;
    }
    /// <summary>
    /// Returns false only for a null event. A missing pathway or character still returns true,
    /// leaves the camera fields unchanged and makes IsFinished true.
    /// </summary>
    public bool Reset(TestGameRuleCarrier.EventPathway ep, ARPGProcess01 proc, ARPGCharacterManager cm)
    {
        this.m_EventPathway = ep;
        if (this.m_EventPathway == null)
        {
            return false;
        }
        this.m_TargetPathway = proc.GetPathway(this.m_EventPathway.PathwayIndex);

        System.Collections.Generic.List<Character01> createdlist = cm.GetCreatedClass(this.m_EventPathway.ClassID);
        this.m_TargetCharacter = (createdlist.Count > 0) ? createdlist[0] : null;

        if (this.m_TargetCharacter != null && this.m_TargetPathway != null)
        {
            this.m_TargetCharacter.SetPathway(true, this.m_TargetPathway, 0.0f);

            this.m_CameraAction = this.m_EventPathway.CameraPosition;
            float pwprogress = 0.0f;
            if (this.m_EventPathway.CameraPosition == TestGameRuleCarrier.EventPathway.CameraAction.FIX_FINISH)
            {
                // Taking 0.99 of the last progress puts the camera just short of the pathway end,
                // so a last progress of 100 gives 99.
                pwprogress = this.m_TargetPathway.GetLastProgress() * 0.99f;
            }
            Vector3 pos, dir;
            this.m_TargetPathway.ComputePosition(pwprogress, true, out pos, out dir);
            this.m_CameraPosition = pos;
        }
        // Clears the finish stamp so a reused instance waits for the new walk.
        m_TimeFinished = -1.0f;

        return true;
    }

    public void Update()
    {
        bool fin = (this.m_EventPathway == null || this.m_TargetCharacter == null || this.m_TargetPathway == null || this.m_TargetCharacter.IsPathwayFinished());

        // Only the first frame that sees the end is recorded.
        if (fin && this.m_TimeFinished < 0.0f)
        {
            this.m_TimeFinished = Time.time;
        }
    }

    public bool IsFinished
    {
        get
        {
            return ((this.m_EventPathway == null || this.m_TargetCharacter == null || this.m_TargetPathway == null)
                || (this.m_TimeFinished >= 0.0f && (this.m_TimeFinished + 0.8f < Time.time)));
        }
    }
}
