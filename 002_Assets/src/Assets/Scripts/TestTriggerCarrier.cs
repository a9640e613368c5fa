/*
 * Fires a stage action while the avatar of the given ARPGProcess01 stands inside this object's
 * box. UpdateTrigger answers at each call whether it fires, by the chosen condition, and
 * GetTriggerData then gives the data filled in for the chosen action.
 */
using UnityEngine;
using System;

public class TestTriggerCarrier : MonoBehaviour {

    public enum TriggerProcess { InvokeFunction, Create, DeleteObject, Portal, TalkBox, Conversation };
    public enum TriggerCondition { Contact, ContactOnce };

    [Serializable]
    public class PortalData
    {
        public int m_PortalIndex;
        public string m_PortalEffect;
    }

    [Serializable]
    public class CreateData
    {
        public int m_ClassID;
        public int m_Group;
        public Vector3 m_Position;
        public Quaternion m_Rotation = Quaternion.identity;
        public int m_Pathway = -1;
        public bool m_IsCameraWalk;
    }

    [Serializable]
    public class DeleteData
    {
        public int m_ClassID;
        public int m_GroupID;
    }

    [Serializable]
    public class ConversationData
    {
        public int m_ConversationClassID;
    }

    [Serializable]
    public class TriggerData
    {
        public PortalData m_PortalData = new PortalData();
        public CreateData m_CreateData = new CreateData();
        public DeleteData m_DeleteData = new DeleteData();
        public ConversationData m_ConversationData = new ConversationData();
    }

    public TriggerProcess m_TriggerProcess;
    public TriggerCondition m_TriggerCondition;
    public TriggerData m_TriggerData = new TriggerData();

    /// <summary>
    /// Set by the first call that finds the avatar in the box and never cleared in this class, so a
    /// ContactOnce trigger fires at most once for this component.
    /// </summary>
    bool m_Triggered;

    /// <summary>
    /// The result is typed object and must be cast according to m_TriggerProcess; InvokeFunction
    /// and TalkBox have no data class and give null.
    /// </summary>
    public object GetTriggerData()
    {
        switch (m_TriggerProcess)
        {
            case TriggerProcess.Create: return m_TriggerData.m_CreateData;
            case TriggerProcess.DeleteObject: return m_TriggerData.m_DeleteData;
            case TriggerProcess.Portal: return m_TriggerData.m_PortalData;
            case TriggerProcess.Conversation: return m_TriggerData.m_ConversationData;
        }
        return null;
    }

    // the trigger's area is its box: localScale wide on x and z, turned by its yaw
    bool IsAvatarOn(ARPGProcess01 proc)
    {
        Character01 avatar = proc.Avatar;
        if (avatar == null) return false;

        // Turns the offset from the trigger's centre by minus its yaw, into the box's own axes;
        // pitch, roll and height are ignored. E.g. yaw 90 and the avatar 1 unit along world x
        // gives (0,0,1), checked against z, so localScale.z of 2 puts it on the edge, still
        // inside.
        Vector3 diff = Quaternion.Euler(0, -transform.rotation.eulerAngles.y, 0) * (avatar.GetPosition() - transform.position);
        // localScale, not lossyScale, so a parent's scale does not widen the area.
        Vector3 size = transform.localScale;
        return Mathf.Abs(diff.x) <= 0.5f * size.x && Mathf.Abs(diff.z) <= 0.5f * size.z;
    }

    // Contact: true while the avatar stands on it. ContactOnce: true the first time only.
    public bool UpdateTrigger(ARPGProcess01 proc)
    {
        if (m_TriggerCondition == TriggerCondition.ContactOnce && m_Triggered) return false;
        if (!IsAvatarOn(proc)) return false;

        m_Triggered = true;
        return true;
    }
}
