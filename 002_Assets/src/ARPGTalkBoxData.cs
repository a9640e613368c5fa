/*
 * Loads a talk box's speaker and its required quest IDs from the database by class ID. IsSuitable
 * is true only when every required quest is completed, or when none are listed.
 */
using UnityEngine;

public class ARPGTalkBoxData
{
    public int m_TalkBoxClassID;
    private int[] m_QuestRequirements;
    public int m_CharacterClassID;

    public ARPGTalkBoxData()
    {
    }
    public static ARPGTalkBoxData Create(ARDBAccess2 DB, int talkbox_classid)
    {
        ARPGTalkBoxData td = new ARPGTalkBoxData();
        td.m_TalkBoxClassID = talkbox_classid;
        td.m_CharacterClassID = DB.GetDBInteger(talkbox_classid, "character");
        td.m_QuestRequirements = DB.GetDBMultiInteger(talkbox_classid, "quest_require", ";");

        return td;
    }

    /// <summary>
    /// The proc argument is not read, and a null requirement list passes.
    /// </summary>
    public bool IsSuitable(ARPGProcess01 proc)
    {
        if (m_QuestRequirements != null)
        {
            foreach (int qid in m_QuestRequirements)
            {
                if (!ARPGNetwork.IsQuestCompleted(qid))
                {
                    return false;
                }
            }
        }

        return true;
    }
}
