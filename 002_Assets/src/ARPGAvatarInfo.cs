/*
 * Reads a hero slot's saved class ID from PlayerPrefs under the key "Hero" + index + "ClassID",
 * treating a missing key as 0 and any value below 10000 as an empty slot. Create returns null for
 * an empty slot, while the constructor still builds one with default skill IDs and null paths. A
 * filled slot goes straight on to Update, which takes skill IDs from ARPGNetwork and icon paths
 * from the DB.
 */
using UnityEngine;

public class ARPGAvatarInfo
{
    public const int MAX_COUNT = 5;

    public int AvatarIndex = -1;  //指定的序號 (通常是 0 ~ MAX_COUNT-1)
    public int ClassID;
    public string IconPath;
    public int[] SkillClassID = new int[3];
    public string[] SkillIconPath = new string[3];

    public ARPGAvatarInfo(int avatarIndex, ARDBAccess2 DB)
    {
        AvatarIndex = avatarIndex;

        ClassID = PlayerPrefs.HasKey("Hero" + avatarIndex + "ClassID") ? PlayerPrefs.GetInt("Hero" + avatarIndex + "ClassID") : 0;
        if (ClassID < 10000) { return; }

        Update(DB);
    }

    public static ARPGAvatarInfo Create(int avatarIndex, ARDBAccess2 DB)
    {
        int classID = PlayerPrefs.HasKey("Hero" + avatarIndex + "ClassID") ? PlayerPrefs.GetInt("Hero" + avatarIndex + "ClassID") : 0;
        if (classID < 10000) { return null; }

        return new ARPGAvatarInfo(avatarIndex, DB);
    }

    public void Update(ARDBAccess2 DB)
    {
        int[] skills = ARPGNetwork.GetCharacterSkill(ClassID);
        // Missing or short skill lists fill the remaining slots with 0; for example, a two-skill
        // array gives {a, b, 0}, and a null array gives {0, 0, 0}.
        SkillClassID[0] = (skills != null && skills.Length > 0) ? skills[0] : 0;
        SkillClassID[1] = (skills != null && skills.Length > 1) ? skills[1] : 0;
        SkillClassID[2] = (skills != null && skills.Length > 2) ? skills[2] : 0;

        Debug.Log("SelectedHero" + AvatarIndex + " - [" + ClassID + "], SkillClassID[0] : " + SkillClassID[0] + ", SkillClassID[1] : " + SkillClassID[1]);

        IconPath = DB.GetDBString(ClassID, "icon_id");
        SkillIconPath[0] = DB.GetDBString(SkillClassID[0], "game_icon_id");
        SkillIconPath[1] = DB.GetDBString(SkillClassID[1], "game_icon_id");
        SkillIconPath[2] = DB.GetDBString(SkillClassID[2], "game_icon_id");
    }
}
