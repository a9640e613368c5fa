/*
 * Holds one conversation loaded from the database: its speaker, its quest conditions and a list of
 * lines, each with a speaker class ID and a text. Create reads the fields, then calls Reset, which
 * parses the localized text column and rewinds progress. Callers check IsSuitable, read the
 * current line with GetConversation and advance with SetNextConversation.
 */
using UnityEngine;
using System.Collections.Generic;

public class ARPGConversationData
{
    /// <summary>
    /// One line of dialogue, pairing the speaker's class ID with what is said.
    /// </summary>
    public class ConversationItem
    {
        public int CharacterClassID;
        public string Text;
    }
    public int m_ConversationClassID;
    public int m_CharacterClassID;
    public bool m_NonSkippable;
    private int[] m_QuestRequire;
    private int[] m_QuestExclude;

    List<ConversationItem> m_ConvDetail = new List<ConversationItem>();
    private int m_ConversationProgress;
    private bool m_ErrorOnData;

    public ARPGConversationData()
    {
    }

    public static ARPGConversationData Create(ARDBAccess2 DB, int conv_classid)
    {
        ARPGConversationData cd = new ARPGConversationData();
        cd.m_ConversationClassID = conv_classid;
        cd.m_CharacterClassID = DB.GetDBInteger(conv_classid, "character");
        cd.m_QuestRequire = DB.GetDBMultiInteger(conv_classid, "quest_require", ";");
        cd.m_QuestExclude = DB.GetDBMultiInteger(conv_classid, "quest_exclude", ";");
        cd.m_NonSkippable = false;

        cd.Reset(DB);

        return cd;
    }

    public void Reset(ARDBAccess2 DB)
    {
        m_ConversationProgress = 0;
        m_ConvDetail.Clear();

        // The column name is "text" plus the language suffix from the lobby options. Its
        // ';'-separated value alternates speaker ID and text, so "30001;Hello;30002;Hi" yields two
        // items.
        string[] convtext = DB.GetDBMultiString(m_ConversationClassID, "text" + SceneLobby03.OptionLanguageSurfix, ";");
        // Fewer than two parts cannot form a speaker/text pair. A single placeholder item with
        // speaker 30001 is used instead, and the data is flagged as an error.
        if (convtext == null || convtext.Length <= 1)
        {
            ConversationItem cii = new ConversationItem();
            cii.CharacterClassID = 30001;
            cii.Text = "no text or missing - " + DB.GetDBString(m_ConversationClassID, "text" + SceneLobby03.OptionLanguageSurfix);
            m_ConvDetail.Add(cii);
            Debug.LogWarning("ConversationData : not exist - " + m_ConversationClassID);
            // This flag makes IsSuitable reject the conversation, even though GetConversation
            // still returns the placeholder.
            m_ErrorOnData = true;
            return;
        }

        for (int i = 0; i < convtext.Length; i += 2)
        {
            ConversationItem ci = new ConversationItem();
            // Convert.ToInt32 throws a FormatException when an even-indexed part is not a number.
            ci.CharacterClassID = System.Convert.ToInt32(convtext[i]);
            ci.Text = convtext[i + 1];
            m_ConvDetail.Add(ci);
        }
        m_ErrorOnData = false;
    }

    /// <summary>
    /// The proc argument is not read. Every required quest must be completed and no excluded quest
    /// may be, and a null list skips its check.
    /// </summary>
    public bool IsSuitable(ARPGProcess01 proc)
    {
        if (m_ErrorOnData)
        {
            return false;
        }

        if (m_QuestRequire != null)
        {
            foreach (int qid in m_QuestRequire)
            {
                if (!ARPGNetwork.IsQuestCompleted(qid))
                {
                    return false;
                }
            }
        }

        if (m_QuestExclude != null)
        {
            foreach (int qid in m_QuestExclude)
            {
                if (ARPGNetwork.IsQuestCompleted(qid))
                {
                    return false;
                }
            }
        }

        return true;
    }

    public ConversationItem GetConversation()
    {
        if (m_ConvDetail == null || m_ConvDetail.Count <= 0)
        {
            return null;
        }
        // Once progress passes the last item this returns null, so it is safe to call after
        // SetNextConversation has returned false.
        if (m_ConversationProgress < m_ConvDetail.Count)
        {
            return m_ConvDetail[m_ConversationProgress];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Always advances, then reports whether a line remains at the new position. For example, with
    /// 3 items, progress 2 becomes 3 and false is returned.
    /// </summary>
    public bool SetNextConversation()
    {
        this.m_ConversationProgress++;
        return m_ConversationProgress < m_ConvDetail.Count;
    }
}
