/*
 * Links a stage trigger to the stage it leads to. The current stage's database entry has a
 * "portalN" column, where N is the trigger's portal index plus one, listing ';'-separated pairs of
 * stage ID and threshold. Create picks one eligible target using a random roll, and the static
 * checks test party level and quest conditions for a stage. IsEntryStage applies those checks
 * again to the chosen stage, and a connected stage ID of 0 means no target.
 */
using UnityEngine;

public class ARPGStagePortalInfo
{
    public const int MAX_COUNT = 5;
    public TestTriggerCarrier Trigger;
    public int PortalIndex;
    public int Connected_StageID;

    public ARPGStagePortalInfo()
    {
    }

    public static ARPGStagePortalInfo Create(ARDBAccess2 DB, int _stageid, TestTriggerCarrier tc)
    {
        int portal_index = tc.m_TriggerData.m_PortalData.m_PortalIndex;
        int[] multi_id = DB.GetDBMultiInteger(_stageid, "portal" + (portal_index + 1), ";");
        // No entry gives target 0. One pair, or a single value, uses its first ID without checking
        // any conditions.
        if (multi_id == null || multi_id.Length <= 0)
        {
            return ARPGStagePortalInfo.Create(tc, portal_index, 0);
        }
        else if (multi_id.Length <= 2)
        {
            return ARPGStagePortalInfo.Create(tc, portal_index, multi_id[0]);
        }
        else
        {
            int answer = 0;
            // Random.value lies in [0, 1], so random ranges from 0 to 100 inclusive.
            int random = (int)(Random.value * 100.0f);
            // Walks the pairs and takes the first stage that passes the level and quest checks.
            // Each later passing stage replaces it when the roll exceeds that stage's threshold.
            // For "201;0;202;50;203;80" with all stages passing and a roll of 60, the result is
            // 202. If no stage passes, the target stays 0.
            for (int i = 0; i < multi_id.Length; i += 2)
            {
                int req_level;
                if (IsStageEntryWithLevel(DB, multi_id[i], out req_level) && IsStageEntryWithQuest(DB, multi_id[i]))
                {
                    if (answer == 0 || random > multi_id[i + 1])
                    {
                        answer = multi_id[i];
                    }
                }
            }
            return ARPGStagePortalInfo.Create(tc, portal_index, answer);
        }
    }

    public static ARPGStagePortalInfo Create(TestTriggerCarrier tc, int _portalIndex, int stageid_to_continue)
    {
        ARPGStagePortalInfo spi = new ARPGStagePortalInfo();
        spi.Trigger = tc;
        spi.PortalIndex = _portalIndex;
        spi.Connected_StageID = stageid_to_continue;
        return spi;
    }

    /// <summary>
    /// req_level is int.MaxValue when the stage is absent, otherwise its condition_level. Every
    /// party member must exist in ARPGNetwork and be at least that level, and a null party list
    /// passes.
    /// </summary>
    public static bool IsStageEntryWithLevel(ARDBAccess2 DB, int stage_id, out int req_level)
    {
        req_level = int.MaxValue;
        if (!DB.IsExist(stage_id))
        {
            return false;
        }

        int req_level_tr = DB.GetDBInteger(stage_id, "condition_level");
        req_level = req_level_tr;

        int[] partylist = ARPGNetwork.GetPartyList();
        if (partylist != null)
        {
            foreach (int _ci in partylist)
            {
                ARPGNetwork.CCharacterData cd = ARPGNetwork.GetCharacter(_ci);
                if (cd == null || cd.level < req_level_tr)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// A missing stage fails. Every quest in condition_quest_solved must be completed and none in
    /// condition_quest_unsolved may be.
    /// </summary>
    public static bool IsStageEntryWithQuest(ARDBAccess2 DB, int stage_id)
    {
        if (!DB.IsExist(stage_id))
        {
            return false;
        }

        int[] solvet = DB.GetDBMultiInteger(stage_id, "condition_quest_solved", ";");
        int[] unsovlet = DB.GetDBMultiInteger(stage_id, "condition_quest_unsolved", ";");

        if (solvet != null)
        {
            foreach (int qid in solvet)
            {
                if (!ARPGNetwork.IsQuestCompleted(qid))
                {
                    return false;
                }
            }
        }
        if (unsovlet != null)
        {
            foreach (int qid in unsovlet)
            {
                if (ARPGNetwork.IsQuestCompleted(qid))
                {
                    return false;
                }
            }
        }

        return true;
    }

    public bool IsEntryStage(ARDBAccess2 DB)
    {
        int rl;
        return IsStageEntryWithLevel(DB, this.Connected_StageID, out rl)
            && IsStageEntryWithQuest(DB, this.Connected_StageID);
    }
}
