/*
 * Saves a snapshot of player state into plain fields so it can be read back later. CreateNewImport
 * copies silver and gold from ARPGNetwork and clears the reward list. It then records experience
 * and level for the class IDs of the first two avatar slots that load from the database. The
 * per-class dictionaries are filled through PushCharacterData and read with GetCharacterExp and
 * GetCharacterLevel.
 */
using UnityEngine;
using System.Collections.Generic;

public class ARPGBackupGameData
{
    public long gold = 0;
    public long silver = 0;
    public Dictionary<int, int> hashClassExp = new Dictionary<int, int>();
    public Dictionary<int, int> hashClassLevel = new Dictionary<int, int>();
    public List<int> listRewardItem = new List<int>();

    public ARPGBackupGameData()
    {
    }
    /// <summary>
    /// Stores the current experience and level of a class, and records nothing when ARPGNetwork has
    /// no character for that ID. An earlier entry for the same ID is removed first, so a second
    /// call overwrites instead of throwing on a duplicate Add.
    /// </summary>
    public void PushCharacterData(int char_classid)
    {
        if (ARPGNetwork.GetCharacter(char_classid) != null)
        {
            if (hashClassExp.ContainsKey(char_classid))
            {
                hashClassExp.Remove(char_classid);
                hashClassLevel.Remove(char_classid);
            }
            hashClassExp.Add(char_classid, ARPGNetwork.GetCharacter(char_classid).experience);
            hashClassLevel.Add(char_classid, ARPGNetwork.GetCharacter(char_classid).level);
        }
    }

    public int GetCharacterExp(int char_classid)
    {
        if (hashClassExp.ContainsKey(char_classid))
        {
            return hashClassExp[char_classid];
        }
        // -1 marks a class ID that has no snapshot. GetCharacterLevel uses the same convention.
        return -1;
    }

    public int GetCharacterLevel(int char_classid)
    {
        if (hashClassLevel.ContainsKey(char_classid))
        {
            return hashClassLevel[char_classid];
        }
        return -1;
    }

    public void CreateNewImport()
    {
        silver = ARPGNetwork.MoneySilver;
        gold = ARPGNetwork.MoneyGold;
        listRewardItem.Clear();

        ARDBAccess2 DB = ARDBAccess2.CreateDB();
        List<ARPGAvatarInfo> allcharacter = new List<ARPGAvatarInfo>();
        // Probes avatar slots 0 to 4 and skips slots whose Create returns null, so allcharacter
        // holds the loaded avatars in slot order with no gaps.
        for (int i = 0; i < 5; i++)
        {
            ARPGAvatarInfo ai = ARPGAvatarInfo.Create(i, DB);
            if (ai != null)
            {
                allcharacter.Add(ai);
            }
        }
        int hash_slot1 = 0;
        int hash_slot2 = 0;

        // With fewer than two loaded avatars, the missing slot falls back to class ID 0. That ID
        // is still passed to PushCharacterData, which stores it only if ARPGNetwork has a
        // character for it.
        hash_slot1 = allcharacter.Count > 0 ? allcharacter[0].ClassID : 0;

        hash_slot2 = allcharacter.Count > 1 ? allcharacter[1].ClassID : 0;

        PushCharacterData(hash_slot1);
        PushCharacterData(hash_slot2);
    }
}
