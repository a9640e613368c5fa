/*
 * Tracks every live character and every live skill projectile, and runs their per-frame rules.
 * Characters enter through Create, SpawnNPC or a queue of deferred minion spawns. InvokeSkill
 * builds a projectile object and registers it with AddImpact. Update spawns at most one queued
 * character, totals aura bonuses per character, resolves attack, heal and summon projectiles
 * against each character, drops finished projectiles and then updates each character, while
 * FixedUpdate pushes overlapping pairs apart. Group relations come from a 10 by 10 faction table,
 * and the host must assign callbacks such as IsOpenRoute, IsOpenPlace and AddQuake before paths
 * that call them run, since they are called without null checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ARPGCharacterManager
{
    /// <summary>
    /// Bonus totals gathered by ProcessEffect from aura projectiles that reach one character this
    /// frame. ProcessDamage adds the attack and defence bonuses to 1 and uses the result as a
    /// multiplier, so 0.5 means +50%.
    /// </summary>
    public class StatusEffect
    {
        public float attackPowerBonus = 0;
        public float defencePowerBonus = 0;
        public float attackSpeedBonus = 0;
        public float moveSpeedBonus = 0;
        public bool invincible = false;
        /// <summary>
        /// Skill ids already counted for this character, so several auras of one skill add their
        /// bonus only once.
        /// </summary>
        public List<int> effectSkillList = new List<int>();

        /// <summary>
        /// One shared instance that GetCharacterStatusEffect hands back for any character without
        /// an entry, so a change made to it shows up for every such character.
        /// </summary>
        public static StatusEffect zero = new StatusEffect();
    }

    public ARDBAccess2 DB = null;
    public ARPGProcess01 m_Process = null;

    /// <summary>
    /// IsOpenPlace picks summon spots in DoSummonSkill. IsOpenRoute is the open-path test in the
    /// nearest-target queries when bCheckOpened is set, and in ProcessDamage.
    /// </summary>
    public Func<Vector3, bool> IsOpenPlace = null;
    public Func<Vector3, Vector3, bool> IsOpenRoute = null;
    public Func<Vector3, Vector3, Vector3> GetPathNextGate = null;
    public Func<float, int> GetGridIndexX = null;
    public Func<float, int> GetGridIndexY = null;
    public Func<Vector3, Vector3, bool> IsEqualGrid = null;

    /// <summary>
    /// Called in ProcessDamage with a fixed strength of 0.22 whenever a smash attack lands.
    /// </summary>
    public Action<float> AddQuake = null;
    public Action<string, float> PlaySoundClip = null;
    public Action<string[], float> PlaySoundClipRandom = null;

    /// <summary>
    /// Used only to turn damage and heal numbers toward the viewer, by passing the negated camera
    /// forward vector.
    /// </summary>
    private Camera m_Camera = null;

    public ARPGCharacterManager(ARDBAccess2 _DB, ARPGProcess01 _process, Camera _Camera)
    {
        DB = _DB;
        m_Process = _process;
        m_Camera = _Camera;
    }

    /// <summary>
    /// Master list of characters. Update resolves projectiles against it from the last entry to the
    /// first, and FixedUpdate walks each unordered pair once in list order.
    /// </summary>
    private List<Character01> m_CharacterList = new List<Character01>();
    public List<Character01> CharacterList { get { return m_CharacterList; } }

    /// <summary>
    /// Subset of m_CharacterList holding only dropitem characters, so ContactDroppedItem need not
    /// scan everything. Create, Remove and Clear keep it in step.
    /// </summary>
    private List<Character01> m_CharacterDropItem = new List<Character01>();

    /// <summary>
    /// Flattened 10 by 10 relation table indexed as attacker group + defender group * 10, so group
    /// ids must lie in 0..9. For example, attacker 3 against defender 1 reads entry 13.
    /// </summary>
    private TestGameRuleCarrier.Faction[] m_FactionTable = new TestGameRuleCarrier.Faction[10 * 10];

    public void ResetFactionTable(TestGameRuleCarrier.Faction[] table)
    {
        // A length mismatch is only logged. Array.Copy then copies table.Length entries, so a
        // shorter table leaves the tail unchanged and a longer one makes Array.Copy throw
        // ArgumentException.
        if (table.Length != m_FactionTable.Length)
            Debug.Log("ARPGCharacterManager.ResetFactionTable : diffrent table length");

        Array.Copy(table, m_FactionTable, table.Length);
    }
    /// <summary>
    /// Sets one directed relation only. (a, d) and (d, a) are separate entries, so a two-way
    /// relation needs two calls.
    /// </summary>
    public void SetFaction(int a, int d, TestGameRuleCarrier.Faction _type)
    {
        m_FactionTable[a + d * 10] = _type;
    }
    public TestGameRuleCarrier.Faction GetFaction(int a, int d)
    {
        return m_FactionTable[a + d * 10];
    }

    /// <summary>
    /// Linear search by ID that returns null when no character matches. Most id-based methods here
    /// rely on that null.
    /// </summary>
    public Character01 GetCharacter(int id)
    {
        for (int i = 0; i < m_CharacterList.Count; i++)
        {
            if (m_CharacterList[i].ID == id)
                return m_CharacterList[i];
        }
        return null;
    }

    public Character01 Create(int classID, int groupID, float baseX, float baseY, float baseRotation)
    {
        // An unknown class yields a warning and null, which callers such as ProcSpawnBuffer and
        // DoSummonSkill test for.
        if (!DB.IsExist(classID))
        {
            Debug.LogWarning("ClassID " + classID + " dosen't exist!!!!!!!!!");
            return null;
        }

        Character01 newChar = new Character01(this, classID, groupID, baseX, baseY, baseRotation);

        if(newChar != null)
        {
            m_CharacterList.Add(newChar);

            // Dropitems are also listed separately so that ContactDroppedItem can find them.
            if (newChar.Type == Character01.CHARTYPE.dropitem)
                m_CharacterDropItem.Add(newChar);
        }

        return newChar;
    }
    public void Remove(int targetID)
    {
        // Ids that match no character are ignored.
        Character01 gim = GetCharacter(targetID);
        if (gim != null)
        {
            //발사체를 지운다.
            int index = -1;
            // Projectiles cast by the character are destroyed before it, so no buffered projectile
            // still names a removed caster. The search restarts each pass because RemoveAt shifts
            // the later indices.
            while((index = m_ImpactBuffer.FindIndex(arg => arg.CasterID == targetID)) >= 0)
            {
                GameObject.Destroy(m_ImpactBuffer[index].gameObject);
                m_ImpactBuffer.RemoveAt(index);
            }
            //캐릭터를 지운다.
            gim.Destroy();
            if (m_CharacterDropItem.Contains(gim))
                m_CharacterDropItem.Remove(gim);
            m_CharacterList.Remove(gim);
        }
    }
    /// <summary>
    /// Destroys every projectile, including those of excepted characters, then removes every
    /// non-null character not in exceptionList. A null exceptionList removes every non-null
    /// character.
    /// </summary>
    public void Clear(List<Character01> exceptionList = null)
    {
        for (int i = 0; i < m_ImpactBuffer.Count; i++)
        {
            SkillProjectile01 origin = m_ImpactBuffer[i];
            if (origin != null)
                GameObject.Destroy(origin.gameObject);
        }
        m_ImpactBuffer.Clear();

        int index = -1;
        // FindIndex is rerun after each removal because RemoveAt shifts the list. Null entries
        // never match and stay in the list.
        while((index = m_CharacterList.FindIndex(arg1 => arg1 != null && (exceptionList == null || !exceptionList.Contains(arg1)))) >= 0)
        {
            Character01 gim = m_CharacterList[index];

            if (m_CharacterDropItem.Contains(gim))
                m_CharacterDropItem.Remove(gim);

            gim.Destroy();
            m_CharacterList.RemoveAt(index);
        }
    }
    /// <summary>
    /// Counts characters of one class across all groups, alive or dead.
    /// </summary>
    public int GetCreatedClassCount(int classid)
    {
        int res = 0;
        for (int i = 0; i < m_CharacterList.Count; i++)
        {
            Character01 gim = m_CharacterList[i];
            if (gim.ClassID == classid)
                res++;
        }
        return res;
    }
    /// <summary>
    /// Returns a new list, so callers may change it without touching m_CharacterList. DoSummonSkill
    /// uses its Count as the live summon count.
    /// </summary>
    public List<Character01> GetCreatedClass(int classid)
    {
        List<Character01> res = new List<Character01>();
        for (int i = 0; i < m_CharacterList.Count; i++)
        {
            Character01 gim = m_CharacterList[i];
            if (gim.ClassID == classid)
                res.Add(gim);
        }
        return res;
    }
    /// <summary>
    /// Returns a new list of every character in the group, dead ones included.
    /// </summary>
    public List<Character01> GetCreatedGroup(int groupid)
    {
        List<Character01> res = new List<Character01>();
        for (int i = 0; i < m_CharacterList.Count; i++)
        {
            Character01 gim = m_CharacterList[i];
            if (gim.GroupID == groupid)
                res.Add(gim);
        }
        return res;
    }

    public bool IsGroupAlly(int group_attack, int group_defence)
    {
        // The same nonzero group is always allied, whatever the table says. Group 0 has no such
        // shortcut: two group-0 characters are allies only if table entry 0 holds ALLY.
        if (group_attack == group_defence && group_attack != 0)
            return true;
        return GetFaction(group_attack, group_defence) == TestGameRuleCarrier.Faction.ALLY;
    }
    public bool IsGroupEnemy(int group_attack, int group_defence)
    {
        // No same-group shortcut applies here, so the table alone decides, and an entry that is
        // neither ENEMY nor ALLY makes the pair neither.
        return GetFaction(group_attack, group_defence) == TestGameRuleCarrier.Faction.ENEMY;
    }

    public bool IsRelatedAsAlly(Character01 source, Character01 target)
    {
        if (source == null || target == null)
            return false;

        // A permanently invincible target is neither ally nor enemy of anyone, so every ally and
        // enemy query built on these two methods skips it.
        if (target.IsInvinciblePermanently())
            return false;

        return IsGroupAlly(source.GroupID, target.GroupID);
    }
    public bool IsRelatedAsEnemy(Character01 source, Character01 target)
    {
        if (source == null || target == null)
            return false;

        if (target.IsInvinciblePermanently())
            return false;

        return IsGroupEnemy(source.GroupID, target.GroupID);
    }


    /// <summary>
    /// 지정한 위치(가까운)로부터 아군을 찾는다.
    /// NPC에게 사용할 함수이다.
    /// </summary>
    /// <param name="_gim">검색주체</param>
    /// <param name="pos">지정한 위치</param>
    /// <param name="res">가장근접한 대상</param>
    /// <param name="dist">가장근접한 대상과의 거리</param>
    /// <param name="except">가끔 nearest함수에서 제외할 의도로 쓰임</param>
    /// <returns>성공</returns>
    public bool GetNearestAllyFromPoint(Character01 _gim, Vector3 pos, out Character01 res, out float dist, List<int> except = null)
    {
        res = null;
        dist = float.MaxValue;

        for (int i = 0; i < m_CharacterList.Count; i++)
        {
            Character01 gim = m_CharacterList[i];
            if (_gim == gim || gim.IsDead())
                continue;

            if (!IsRelatedAsAlly(_gim, gim))
                continue;

            if (except != null)
            {
                if (except.Contains(gim.ID))
                    continue;
            }

            Vector3 diff = pos - gim.GetPosition();
            diff.y = 0;
            float d = diff.magnitude;

            if(dist > d)
            {
                dist = d;
                res = gim;
            }
        }
        return (res != null);
    }
    /// <summary>
    /// 최소-최대 범위 내에서 가장 가까운 아군을 찾는다.
    /// NPC에게 사용할 함수이다.
    /// </summary>
    /// <param name="_gim">검색주체</param>
    /// <param name="minDist">근접거리</param>
    /// <param name="maxDist">최장거리</param>
    /// <param name="res">가장 가까운 아군 <- 결과반환</param>
    /// <param name="dist">가장 가까운 아군 거리 <- 결과반환</param>
    /// <returns>성공</returns>
    public bool GetNearestAlly(Character01 _gim, float minDist, float maxDist, out Character01 res, out float dist)
    {
        res = null;
        dist = float.MaxValue;

        for (int i = 0; i < m_CharacterList.Count; i++)
        {
            Character01 gim = m_CharacterList[i];
            if (_gim == gim || gim.IsDead())
                continue;

            if (!IsRelatedAsAlly(_gim, gim))
                continue;

            Vector3 diff = _gim.GetPosition() - gim.GetPosition();
            diff.y = 0;
            float d = diff.magnitude;

            if (dist > d && d >= minDist && d - gim.GetSizeRadius() <= maxDist)
            {
                dist = d;
                res = gim;
            }
        }

        return (res != null);
    }
    /// <summary>
    /// _gim 기준으로 기준거리 내에 있는 모든 아군 리스트를 반환
    /// </summary>
    public List<Character01> GetAllyList(int objID, float nearDist, float farDist)
    {
        Character01 obj = GetCharacter(objID);

        List<Character01> res = new List<Character01>();

        for (int i = 0; i < m_CharacterList.Count; i++)
        {
            Character01 gim = m_CharacterList[i];
            if (gim.IsDead())
                continue;

            if (!IsRelatedAsAlly(obj, gim))
                continue;

            Vector3 diff = obj.GetPosition() - gim.GetPosition();
            diff.y = 0;
            float d = diff.magnitude;

            if (farDist >= d - gim.GetSizeRadius() && d >= nearDist)
                res.Add(gim);
        }

        return res;
    }
    /// <summary>
    /// 아군 리스트 검색 pos 기준이다.
    /// </summary>
    public List<Character01> GetAllyListFromPosition(int objID, float nearDist, float farDist, Vector3 pos)
    {
        Character01 obj = GetCharacter(objID);

        List<Character01> res = new List<Character01>();

        for (int i = 0; i < m_CharacterList.Count; i++)
        {
            Character01 gim = m_CharacterList[i];
            if (obj == gim || gim.IsDead() || gim.IsInvinciblePermanently())
                continue;

            if (!IsRelatedAsAlly(obj, gim))
                continue;

            Vector3 diff = pos - gim.GetPosition();
            diff.y = 0;
            float d = diff.magnitude;

            if (farDist >= d - gim.GetSizeRadius() && d >= nearDist)
            {
                if(IsGroupAlly(gim.GroupID, obj.GroupID))
                    res.Add(gim);
            }
        }

        return res;
    }
    /// <summary>
    /// 적은 몇 명인가?
    /// </summary>
    public int GetEnemyCount(Character01 _gim)
    {
        int res = 0;

        for (int i = 0; i < CharacterList.Count; i++)
        {
            Character01 gim = CharacterList[i];
            if (_gim == gim || (gim.IsDead() && gim.TimeDead + 1.0f < Time.time))
                continue;

            if (!IsRelatedAsEnemy(_gim, gim))
                continue;

            res++;
        }

        return res;
    }
    /// <summary>
    /// 최소-최대 범위 내에서 가장 가까운 적을 찾는다.
    /// NPC에게 사용할 함수이다.
    /// </summary>
    /// <param name="_gim">검색주체</param>
    /// <param name="minDist">근접거리</param>
    /// <param name="maxDist">최장거리</param>
    /// <param name="res">가장 가까운 적 <- 결과반환</param>
    /// <param name="dist">가장 가까운 적 거리 <- 결과반환</param>
    /// <returns>성공</returns>
    public bool GetNearestEnemy(Character01 _gim, float minDist, float maxDist, bool bCheckOpened, out Character01 res, out float dist, Func<Vector3, Vector3, float> GetDistance = null)
    {
        res = null;
        dist = float.MaxValue;

        for (int i = 0; i < m_CharacterList.Count; i++)
        {
            Character01 gim = m_CharacterList[i];
            if (_gim == gim || gim.IsDead() || gim.IsInvinciblePermanently())
                continue;

            if (!IsRelatedAsEnemy(_gim, gim))
                continue;

            float d;
            if (GetDistance == null)
            {
                Vector3 diff = _gim.GetPosition() - gim.GetPosition();
                diff.y = 0;
                d = diff.magnitude;
            }
            else
                d = GetDistance(_gim.GetPosition(), gim.GetPosition());

            if (dist > d && d >= minDist && d - gim.GetSizeRadius() <= maxDist)
            {
                if (!bCheckOpened || gim.IsBuilding() || IsOpenRoute(gim.GetPosition(), _gim.GetPosition()))
                {
                    dist = d;
                    res = gim;
                }
            }
        }

        return (res != null);
    }
    /// <summary>
    /// 최소-최대 범위 내에서 가장 가까운 적을 찾는다.
    /// Hero와 같은 Player에게 사용할 함수이다.
    /// </summary>
    /// <param name="objID">검색주체</param>
    /// <param name="minDist">근접거리</param>
    /// <param name="maxDist">최장거리</param>
    /// <param name="res">가장 가까운 적 <- 결과반환</param>
    /// <param name="dist">가장 가까운 적 거리 <- 결과반환</param>
    /// <returns>성공</returns>
    public bool GetNearestEnemy(int objID, float minDist, float maxDist, bool bCheckOpened, out Character01 res, out float dist)
    {
        // An unknown objID passes null as the seeker, IsRelatedAsEnemy then rejects every
        // candidate, and the result is false.
        return GetNearestEnemy(GetCharacter(objID), minDist, maxDist, bCheckOpened, out res, out dist);
    }
    /// <summary>
    /// 최소-최대 범위 내에서 특정 각도 범위 내에서 가장 가까운 적을 찾는다.
    /// </summary>
    public bool GetNearestEnemyDirectional(Character01 _gim, float minDist, float margin_degree, float maxDist, bool bCheckOpened, out Character01 res, out float dist)
    {
        // Uses the seeker's own facing as the search direction.
        return GetNearestEnemyDirectional(_gim, _gim.GetDirection().normalized, minDist, margin_degree, maxDist, bCheckOpened, out res, out dist);
    }
    /// <summary>
    /// 최소-최대 범위 내에서 특정 각도 범위 내에서 가장 가까운 적을 찾는다.
    /// </summary>
    public bool GetNearestEnemyDirectional(Character01 _gim, Vector3 gim_direction, float minDist, float margin_degree, float maxDist, bool bCheckOpened, out Character01 res, out float dist)
    {
        res = null;
        dist = float.MaxValue;

        // A target qualifies when the cosine of its angle from the direction is strictly greater
        // than this value. A margin of 30 gives 0.866, so it must be within 30 degrees; a margin
        // of 180 gives -1, which admits everything except exactly behind.
        float cos_validmargin = Mathf.Cos(margin_degree * Mathf.Deg2Rad);
        for (int i = 0; i < m_CharacterList.Count; i++)
        {
            Character01 gim = m_CharacterList[i];
            if (_gim == gim || gim.IsDead() || gim.IsInvinciblePermanently())
                continue;

            if (!IsRelatedAsEnemy(_gim, gim))
                continue;

            Vector3 diff = _gim.GetPosition() - gim.GetPosition();
            diff.y = 0;
            float d = diff.magnitude;

            // Unlike d, this direction keeps the height difference, so a target well above or
            // below looks wider off-axis than its horizontal bearing.
            Vector3 v1 = (gim.GetPosition() - _gim.GetPosition()).normalized;

            if (dist > d && d >= minDist && d - gim.GetSizeRadius() <= maxDist)
            { 
                if (Vector3.Dot(v1, gim_direction.normalized) > cos_validmargin)
                {
                    if (!bCheckOpened || gim.IsBuilding() || IsOpenRoute(gim.GetPosition(), _gim.GetPosition()))
                    {
                        dist = d;
                        res = gim;
                    }
                }
            }
        }

        return (res != null);
    }
    /// <summary>
    /// _gim 기준으로 기준거리 내에 있는 모든 적 리스트를 반환
    /// </summary>
    public List<Character01> GetEnemyList(int objID, float nearDist, float farDist)
    {
        Character01 obj = GetCharacter(objID);

        List<Character01> res = new List<Character01>();

        for (int i = 0; i < m_CharacterList.Count; i++)
        {
            Character01 gim = m_CharacterList[i];
            if (obj == gim || gim.IsDead() || gim.IsInvinciblePermanently())
                continue;

            if (!IsRelatedAsEnemy(obj, gim))
                continue;

            Vector3 diff = obj.GetPosition() - gim.GetPosition();
            diff.y = 0;
            float d = diff.magnitude;

            if (farDist >= d - gim.GetSizeRadius() && d >= nearDist)
                res.Add(gim);
        }

        return res;
    }
    /// <summary>
    /// 적 리스트 검색 pos 기준이다.
    /// </summary>
    public List<Character01> GetEnemyListFromPosition(int objID, float nearDist, float farDist, Vector3 pos)
    {
        Character01 obj = GetCharacter(objID);

        List<Character01> res = new List<Character01>();

        for (int i = 0; i < m_CharacterList.Count; i++)
        {
            Character01 gim = m_CharacterList[i];
            if (obj == gim || gim.IsDead() || gim.IsInvinciblePermanently())
                continue;

            if (!IsRelatedAsEnemy(obj, gim))
                continue;

            Vector3 diff = pos - gim.GetPosition();
            diff.y = 0;
            float d = diff.magnitude;

            if (farDist >= d - gim.GetSizeRadius() && d >= nearDist)
                res.Add(gim);
        }
        return res;
    }

    /// <summary>
    /// 오브젝트를 찾는다.
    /// 파트에 정의된 함수라서 캐릭터 팩션은 체크하지 않는다.
    /// </summary>
    public bool GetNearestCharacter(Vector3 _pos, Character01.CHARTYPE type, float minDist, float maxDist, bool bCheckOpened, out Character01 res, out float dist)
    {
        res = null;
        dist = float.MaxValue;

        for (int i = 0; i < m_CharacterList.Count; i++)
        {
            Character01 gim = m_CharacterList[i];
            if (type != Character01.CHARTYPE.none)
            {
                if (type != gim.Type)
                    continue;
            }

            Vector3 diff = _pos - gim.GetPosition();
            diff.y = 0;
            float d = diff.magnitude;

            if (dist > d && d >= minDist && d - gim.GetSizeRadius() <= maxDist)
            {
                if (!bCheckOpened || gim.IsBuilding() || IsOpenRoute(gim.GetPosition(), _pos))
                {
                    dist = d;
                    res = gim;
                }
            }
        }

        return (res != null);
    }
    /// <summary>
    /// Matches a single class id, dead characters included, with the same range and route rules as
    /// the type overload.
    /// </summary>
    public bool GetNearestCharacter(Vector3 _pos, int classid, float minDist, float maxDist, bool bCheckOpened, out Character01 res, out float dist)
    {
        res = null;
        dist = float.MaxValue;

        for (int i = 0; i < m_CharacterList.Count; i++)
        {
            Character01 gim = m_CharacterList[i];

            if (classid != gim.ClassID)
                continue;

            Vector3 diff = _pos - gim.GetPosition();
            diff.y = 0;
            float d = diff.magnitude;

            if (dist > d && d >= minDist && d - gim.GetSizeRadius() <= maxDist)
            {
                if (!bCheckOpened || gim.IsBuilding() || IsOpenRoute(gim.GetPosition(), _pos))
                {
                    dist = d;
                    res = gim;
                }
            }
        }

        return (res != null);
    }
    /// <summary>
    /// Matches any class id in classid_list. The list is searched once per character, so a long
    /// list costs more per call.
    /// </summary>
    public bool GetNearestCharacter(Vector3 _pos, List<int> classid_list, float minDist, float maxDist, bool bCheckOpened, out Character01 res, out float dist)
    {
        res = null;
        dist = float.MaxValue;

        for (int i = 0; i < m_CharacterList.Count; i++)
        {
            Character01 gim = m_CharacterList[i];

            if (!classid_list.Contains(gim.ClassID))
                continue;

            Vector3 diff = _pos - gim.GetPosition();
            diff.y = 0;
            float d = diff.magnitude;

            if (dist > d && d >= minDist && d - gim.GetSizeRadius() <= maxDist)
            {
                if (!bCheckOpened || gim.IsBuilding() || IsOpenRoute(gim.GetPosition(), _pos))
                {
                    dist = d;
                    res = gim;
                }
            }
        }

        return (res != null);
    }
    /// <summary>
    /// Only boss characters qualify, with the same range and open-route rules as
    /// GetNearestCharacter.
    /// </summary>
    public bool GetNearestBossCharacter(Vector3 _pos, float minDist, float maxDist, bool bCheckOpened, out Character01 res, out float dist)
    {
        res = null;
        dist = float.MaxValue;

        for (int i = 0; i < m_CharacterList.Count; i++)
        {
            Character01 gim = m_CharacterList[i];
            if (gim.Type != Character01.CHARTYPE.boss)
                continue;

            Vector3 diff = _pos - gim.GetPosition();
            diff.y = 0;
            float d = diff.magnitude;

            if (dist > d && d >= minDist && d - gim.GetSizeRadius() <= maxDist)
            {
                if (!bCheckOpened || gim.IsBuilding() || IsOpenRoute(gim.GetPosition(), _pos))
                {
                    dist = d;
                    res = gim;
                }
            }
        }

        return (res != null);
    }

    /// <summary>
    /// 스킬을 쓴다.
    /// Projectile를 기본으로 한다.
    /// </summary>
    public static void InvokeSkill(ARDBAccess2 DB, Character01 Character, int skillid)
    {
        if (Character == null)
            return;

        InvokeSkill(DB, Character, skillid, Character.GetPosition());
    }
    public static void InvokeSkill(ARDBAccess2 DB, Character01 Character, int skillid, Vector3 newPos)
    {
        if (Character == null)
            return;

        string skill_projectile_name = DB.GetDBString(skillid, "projectileobject");
        SkillProjectile01.ProjectileMove skill_projectile_move = DB.GetDBEnum<SkillProjectile01.ProjectileMove>(skillid, "projectile_move");
        float startuplocation = DB.GetDBNumber(skillid, "startuplocation");
        // Melee hits start at least half the caster's size radius out. With radius 2 and a stored
        // startuplocation of 0.3, the start becomes 1.0.
        if (skill_projectile_move == SkillProjectile01.ProjectileMove.melee &&
            startuplocation < Character.GetSizeRadius() * 0.5f)
        {
            startuplocation = Character.GetSizeRadius() * 0.5f;
        }
        // Random.value * 2 - 1 spans -1..1, so the start distance varies by up to plus or minus
        // startuplocation_random. Rotation varies the same way, in degrees.
        float startuplocation_random = startuplocation + DB.GetDBNumber(skillid, "startuplocation_random") * (UnityEngine.Random.value * 2 - 1);
        float startuprotation = DB.GetDBNumber(skillid, "startuprotation") + DB.GetDBNumber(skillid, "startuprotation_random") * (UnityEngine.Random.value * 2 - 1);
        bool locateonground = DB.GetDBNumber(skillid, "locateonground") != 0;

        SkillProjectile01.TYPE skilltype = DB.GetDBEnum<SkillProjectile01.TYPE>(skillid, "skilltype");

        // 현재 사용할 수 있는 스킬인지 조사해보자.
        if (!SkillProjectile01.IsSkillAvailable(Character.Manager, skillid))
            return;

        // 기존 스킬을 먼저 지워라
        if (DB.GetDBNumber(skillid, "invoke_exclusive") != 0)
            Character.Manager.RemoveImpactByClassID(skillid);

        // 힐러 타입이면, 고려해라
        List<int> autotargetList = new List<int>();
        // Heal skills pick targets up front: allies within atkrange, sorted by rising HP ratio so
        // the most hurt come first. The count is checked after each add, so a maxhitcount of 0
        // still takes one target.
        if (skilltype == SkillProjectile01.TYPE.heal)
        {
            float atkrange = DB.GetDBNumber(skillid, "atkrange");
            int maxhitcount = (int)DB.GetDBNumber(skillid, "maxhitcount");
            List<Character01> list = Character.Manager.GetAllyList(Character.ID, 0, atkrange);
            list.Sort((Character01 a, Character01 b) => { return a.StatusHPRatio.CompareTo(b.StatusHPRatio); });
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].IsDead())
                    continue;

                autotargetList.Add(list[i].ID);
                if (autotargetList.Count >= maxhitcount)
                    break;
            }
        }

        // Start = newPos, lifted to the caster's centre height, plus the start distance along
        // forward turned by caster rotation + startuprotation. At rotation 90 and distance 2 the
        // turned forward is (1, 0, 0), so the start moves 2 along x.
        Vector3 initpos = newPos + new Vector3(0, Character.GetCenterPosition().y, 0) + startuplocation_random * (Quaternion.Euler(0, Character.GetRotation() + startuprotation, 0) * Vector3.forward);
        GameObject shot = null;
        Vector3 newPos2 = new Vector3(initpos.x, locateonground ? 0.1f : initpos.y, initpos.z);
        Quaternion newRot2 = Quaternion.Euler(0, Character.GetRotation() + startuprotation, 0);
        // 발사체 오브젝트를 만든다.
        if (string.IsNullOrEmpty(skill_projectile_name))
        {
            shot = new GameObject("projectile_object");
            shot.transform.position = new Vector3(initpos.x, locateonground ? 0.1f : initpos.y, initpos.z);
            shot.transform.rotation = Quaternion.Euler(0, Character.GetRotation() + startuprotation, 0) * shot.transform.rotation;
        }
        else
        {
            GameObject origin = ARPGObjectManager.GetManager().GetOriginalModel(skill_projectile_name);
            // The model's own rotation is composed after the skill rotation, so the prefab's
            // authored tilt is kept.
            shot = GameObject.Instantiate(origin, newPos2, newRot2 * origin.transform.rotation) as GameObject;
        }

        SkillProjectile01 script = shot.AddComponent<SkillProjectile01>();
        // The most hurt heal target, or -1 when none, is passed as both target arguments. The full
        // list goes too, or null when empty.
        int targetid = autotargetList.Count > 0 ? autotargetList[0] : -1;
        script.SetParam(Character.DB, Character, skillid, targetid, targetid, autotargetList.Count > 0 ? autotargetList : null, null, 0);

        string[] soundshotlist = DB.GetDBMultiString(skillid, "soundshot", ";");
        if (soundshotlist != null && soundshotlist.Length > 0 && SceneLobby03.OptionUseSound)
        {
            AudioSource snd = Character.GetTransform().gameObject.GetComponent<AudioSource>();
            if (snd == null)
                snd = Character.GetTransform().gameObject.AddComponent<AudioSource>();
            // Scaling by 0.99999 keeps the index below Length even when Random.value returns 1.
            // With 3 clips that gives 2.99997, so index 2.
            int index = (int)(soundshotlist.Length * 0.99999f * UnityEngine.Random.value);
            ARSound.Play(snd, soundshotlist[index], 1);
        }

        if (Character != null)
            Character.Manager.AddImpact(script);
    }

    /// <summary>
    /// Live projectiles. Removal through RemoveImpact also destroys their GameObjects, so the
    /// buffer owns them.
    /// </summary>
    private List<SkillProjectile01> m_ImpactBuffer = new List<SkillProjectile01>();

    public void AddImpact(SkillProjectile01 shot)
    {
        // A projectile whose caster is no longer listed is destroyed at once, so every buffered
        // projectile had a live caster when added.
        Character01 caster = GetCharacter(shot.CasterID);
        if (caster == null)
        {
            GameObject.Destroy(shot.gameObject);
            return;
        }

        m_ImpactBuffer.Add(shot);
    }
    private void RemoveImpact(SkillProjectile01 shot)
    {
        // Ignores projectiles not in the buffer, so a second call does not destroy the object
        // again.
        if (!m_ImpactBuffer.Contains(shot))
            return;

        m_ImpactBuffer.Remove(shot);
        GameObject.Destroy(shot.gameObject);
    }
    public void RemoveImpactByClassID(int SkillClassID)
    {
        int index = -1;
        // Matches on skill id alone, so projectiles of that skill from every caster are removed.
        // The search restarts because each removal shifts the list.
        while ((index = m_ImpactBuffer.FindIndex(arg1 => arg1.CasterSkill == SkillClassID)) >= 0)
            RemoveImpact(m_ImpactBuffer[index]);
    }

    /// <summary>
    /// Per-character aura totals, rebuilt by every Update and keyed by character ID.
    /// </summary>
    private Dictionary<int, StatusEffect> m_StatusEffectBuffer = new Dictionary<int, StatusEffect>();
    public StatusEffect GetCharacterStatusEffect(int id)
    {
        // Returns the totals from the last Update. Before the first one, or for an unknown id, it
        // returns the shared zero.
        if (m_StatusEffectBuffer.ContainsKey(id))
            return m_StatusEffectBuffer[id];
        return StatusEffect.zero;
    }
    /// <summary>
    /// Builds a fresh total each call. Only aura projectiles count, filtered by their friend or
    /// enemy target rule; any other target setting adds no group filter.
    /// </summary>
    private StatusEffect ProcessEffect(Character01 _gim)
    {
        StatusEffect acc = new StatusEffect();
        acc.effectSkillList = new List<int>();
        for (int i = 0; i < m_ImpactBuffer.Count; i++)
        {
            SkillProjectile01 imp = m_ImpactBuffer[i];
            if (imp.SkillType != SkillProjectile01.TYPE.aura)
                continue;

            if (imp.projectile_target == SkillProjectile01.ProjectileTarget.friend && !IsGroupAlly(imp.CasterGroup, _gim.GroupID))
                continue;

            if (imp.projectile_target == SkillProjectile01.ProjectileTarget.enemy && !IsGroupEnemy(imp.CasterGroup, _gim.GroupID))
                continue;

            // This dedupe runs before the range test, so an out-of-range aura does not block a
            // later in-range one of the same skill.
            if (acc.effectSkillList.Contains(imp.CasterSkill))
                continue;

            // A non-homing aura reaches characters whose centre lies within AttackRange on the
            // horizontal plane. A homing aura reaches only the character whose transform it homes
            // on.
            if (null == imp.TargetToHoming)
            {
                Vector3 diff = imp.Position - _gim.GetCenterPosition();
                diff.y = 0;
                float dist = diff.magnitude;
                if (dist > imp.AttackRange)
                    continue;
            }
            else
            {
                if (imp.TargetToHoming != _gim.GetTransform())
                    continue;
            }

            acc.effectSkillList.Add(imp.CasterSkill);
            acc.attackPowerBonus += imp.Effect_AttackBonus;
            acc.defencePowerBonus += imp.Effect_DefenceBonus;
            acc.attackSpeedBonus += imp.Effect_AttackSpeedBonus;
            acc.moveSpeedBonus += imp.Effect_MoveSpeedBonus;
            // Bonuses add up across different skills, and invincibility from any one of them sets
            // the flag.
            acc.invincible |= imp.Effect_InvincibleBonus;

        }
        return acc;
    }
    private void ProcessImpactBuffer(Character01 _gim)
    {
        // Walks projectiles from last to first. Auras are skipped here because ProcessEffect
        // already applied them as bonuses.
        for (int i = m_ImpactBuffer.Count - 1; i >= 0; i--)
        {
            switch (m_ImpactBuffer[i].SkillType)
            {
                case SkillProjectile01.TYPE.attack:
                    ProcessDamage(_gim, m_ImpactBuffer[i]);
                    break;
                case SkillProjectile01.TYPE.heal:
                    ProcessHeal(_gim, m_ImpactBuffer[i]);
                    break;
                case SkillProjectile01.TYPE.aura:
                    break;
                case SkillProjectile01.TYPE.summon:
                    ProcessSummon(_gim, m_ImpactBuffer[i]);
                    break;
            }
        }
    }
    private void ProcessDamage(Character01 _gim, SkillProjectile01 _imp)
    {
        // Never hits its own caster, invincible characters or allies of the caster's group.
        // IsHitAvailable then decides whether this projectile may still hit this character.
        if (_imp.CasterID == _gim.ID || _gim.IsInvincible() || IsGroupAlly(_imp.CasterGroup, _gim.GroupID))
            return;

        if (!_imp.IsHitAvailable(_gim.ID))
            return;

        if (null != _imp.TargetToHoming)
        {
            if (_gim.GetTransform() != _imp.TargetToHoming)
                return;
        }

        // Height counts half. For example, offset (3, 2, 4) becomes (3, 1, 4) with length about
        // 5.10.
        Vector3 diff = _imp.Position - _gim.GetCenterPosition();
        diff.y *= 0.5f;
        float distpow = diff.magnitude;

        Character01 attacker = GetCharacter(_imp.CasterID);

        bool isHighAngle = (_imp.projectile_move == SkillProjectile01.ProjectileMove.highangle);
        // A hit needs the centre within AttackRange plus the target's radius, and also a
        // high-angle shot, a building target, or an open route from the projectile's start point.
        bool isHitEnemy = distpow < (_imp.AttackRange + _gim.GetSizeRadius()) && (isHighAngle || _gim.IsBuilding() || IsOpenRoute(_imp.PositionStartup, _gim.GetPosition()));
        if (isHitEnemy)
        {
            // Hit chance is HitRate minus EvadeRate, so 0.9 and 0.2 give 70%. At or below 0 the
            // hit never lands.
            if (UnityEngine.Random.value < (_imp.HitRate - _gim.EvadeRate))
            {
                // The random term spans 0.8..1.2, and the caster's aura attack bonus is added to
                // it. A critical hit doubles the result, defence scaled by the target's defence
                // bonus is subtracted, and resist is applied with a floor of 1. For example, 100
                // attack at factor 1.0 against 30 defence with +0.5 bonus gives 100 - 45 = 55.
                float targetAttackPower = _imp.AttackPower * (0.4f * UnityEngine.Random.value - 0.2f + 1 + GetCharacterStatusEffect(_imp.CasterID).attackPowerBonus);
                bool isCriticalPowerBonus = _imp.CriticalPower > UnityEngine.Random.value;
                if (isCriticalPowerBonus)
                    targetAttackPower *= 2;
                float standbyDefensePower = _gim.DefensePower * (1 + GetCharacterStatusEffect(_gim.ID).defencePowerBonus);
                float totalDamage = targetAttackPower - standbyDefensePower;
                totalDamage = Mathf.Max(totalDamage * _imp.CalcResist(_gim), 1);
                if (attacker != null)
                    attacker.PlaySoundClipRandom(DB.GetDBMultiString(_imp.CasterSkill, "blow_sound", ";"));

                if (_imp.IsSmashAttack)
                    AddQuake(0.22f);

                // The number is shown only while the target is still alive, which keeps corpses
                // from showing numbers.
                if (!_gim.IsDead())
                {
                    ARPGTextMesh.AddTextMeshNumber(
                        (int)Mathf.Abs(totalDamage), 1.0f, 0.04f,
                        _gim.GetCenterPosition() + _gim.GetSizeRadius() * Vector3.up + new Vector3(UnityEngine.Random.value - 0.5f, 0, 0),
                       -m_Camera.transform.forward,
                       Vector3.one,
                       Color.white);
                }

                bool isAlreadyDead = _gim.IsDead();

                // Melee pushes away from the attacker's centre; other moves push away from the
                // projectile. The angle is 57.2958 * atan2(z, -x) + 90 in degrees, so (1, 0, 0)
                // gives 270 and (0, 0, 1) gives 180.
                Vector3 impulseNormalizedVector = attacker != null && _imp.projectile_move == SkillProjectile01.ProjectileMove.melee ? (_gim.GetCenterPosition() - attacker.GetCenterPosition()).normalized : (_gim.GetCenterPosition() - _imp.Position).normalized;
                _gim.Damage(totalDamage, 57.2958f * Mathf.Atan2(impulseNormalizedVector.z, -impulseNormalizedVector.x) + 90, _imp.CasterSkill);
                _imp.Hit(_gim.ID, true);

                // The kill flag is true only when this hit took the target from alive to dead.
                if (attacker != null)
                    attacker.Hit(_gim.ID, _imp.CasterSkill, !isAlreadyDead && _gim.IsDead());
            }
            else
            {
                // A miss on a dead target records nothing, so the projectile may test that
                // character again later.
                if (!_gim.IsDead())
                {
                    Vector3 impulseNormalizedVector = attacker != null && _imp.projectile_move == SkillProjectile01.ProjectileMove.melee ? (_gim.GetCenterPosition() - attacker.GetCenterPosition()).normalized : (_gim.GetCenterPosition() - _imp.Position).normalized;
                    _gim.MissDamage(57.2958f * Mathf.Atan2(impulseNormalizedVector.z, -impulseNormalizedVector.x) + 90, _imp.CasterSkill);
                    _imp.Hit(_gim.ID, false);
                }
            }
        }
    }
    private void ProcessHeal(Character01 _gim, SkillProjectile01 _imp)
    {
        // Only enemy groups are refused, so neutral characters in range can be healed.
        if (IsGroupEnemy(_imp.CasterGroup, _gim.GroupID))
            return;

        if (_gim.IsDead())
            return;

        if (!_imp.IsHitAvailable(_gim.ID))
            return;

        Vector3 diff = _imp.Position - _gim.GetCenterPosition();
        diff.y = 0;
        float distpow = diff.magnitude;

        Character01 attacker = GetCharacter(_imp.CasterID);

        // Uses strict horizontal distance to the target's centre, with no homing filter. A
        // critical roll doubles the heal.
        if (_imp.AttackRange > distpow)
        {
            float healpower = _imp.HealPower;
            bool isHealPowerBonus = _imp.CriticalPower > UnityEngine.Random.value;
            if (isHealPowerBonus)
                healpower *= 2;

            if (!_gim.IsDead())
            {
                ARPGTextMesh.AddTextMeshNumber(
                    (int)Mathf.Abs(healpower), 1.0f, 0.04f,
                    _gim.GetCenterPosition() + _gim.GetSizeRadius() * Vector3.up + new Vector3(UnityEngine.Random.value - 0.5f, 0, 0),
                    -m_Camera.transform.forward,
                    Vector3.one,
                    Color.green);
            }

            // Healing is applied only while the caster still exists, but the hit is recorded on
            // the projectile either way.
            if (attacker != null)
            {
                bool isAlreadyDead = _gim.IsDead();
            
                if (!isAlreadyDead)
                    _gim.Heal(healpower);
            }
            _imp.Hit(_gim.ID, true);
        }
    }
    private void ProcessAura(Character01 _gim, SkillProjectile01 _imp)
    {
        if (IsGroupEnemy(_imp.CasterGroup, _gim.GroupID))
            return;

        if (_gim.IsDead() || _gim.IsBuilding())
            return;

        if (!_imp.IsHitAvailable(_gim.ID))
            return;
    }
    private void ProcessSummon(Character01 _gim, SkillProjectile01 _imp)
    {
        // Runs only for the caster's own character, and the IsFinished / Finish pair limits it to
        // once per projectile, spawning summon_qty summons.
        if (_imp.CasterID != _gim.ID)
            return;

        if (!_imp.IsFinished())
        {
            int summonclassID = _gim.DB.GetDBInteger(_imp.CasterSkill, "summon_id");
            int summonqty = _gim.DB.GetDBInteger(_imp.CasterSkill, "summon_qty");
            for (int i = 0; i < summonqty; i++)
                DoSummonSkill(_gim, _imp, summonclassID);

            _imp.Finish();
        }
    }
    private Character01 DoSummonSkill(Character01 _gim, SkillProjectile01 _imp, int summonclassID)
    {
        Vector3 testpos = _imp.transform.position;
        Character01 attacker = GetCharacter(_imp.CasterID);

        // When the projectile spot is blocked, it tries points one unit away around its forward in
        // the order 0, 45, -45, 90, -90, 135, -135, 180. If all are blocked, the last point tried
        // (directly behind) is still used.
        if (!IsOpenPlace(testpos))
        {
            float[] angle_rotation_y = { 0, 45, -45, 90, -90, 135, -135, 180 };
            for (int i = 0; i < angle_rotation_y.Length; i++)
            {
                Vector3 v1 = Quaternion.Euler(0, angle_rotation_y[i], 0) * _imp.transform.forward;
                testpos = new Vector3(_imp.transform.position.x + v1.x, 0, _imp.transform.position.z + v1.z);
                if (IsOpenPlace(testpos))
                    break;
            }
        }

        int maxcount = (int)DB.GetDBNumber(_imp.CasterSkill, "summon_maxcount");
        List<Character01> summonings = GetCreatedClass(summonclassID);
        // The cap counts every existing character of the summon class in any group. A
        // summon_maxcount read as 0 allows none.
        if (summonings.Count >= maxcount)
            return null;

        // Casting to int truncates each coordinate, and a random fraction under 1 is added, so 3.7
        // becomes somewhere in 3.0..3.99999.
        Vector3 newPos = new Vector3((int)testpos.x + UnityEngine.Random.value * 0.99999f, 0, (int)testpos.z + UnityEngine.Random.value * 0.99999f);
        float rotation = attacker != null ? attacker.GetRotation() : _imp.transform.rotation.eulerAngles.y;
        Character01 partyLeader = Create(summonclassID, _gim.GroupID, newPos.x, newPos.z, rotation);
        if (partyLeader != null)
        {
            // The summon follows the summoner at order -1 and takes the summoner's level.
            partyLeader.SetBattleFormationOrder(_gim, -1);
            partyLeader.UpdateCharacterLevel(_gim.m_StatusLevel, 0, true);
        }

        // 지니는 게 있는지 살펴보자.
        int[] minion_list_and_quantity = DB.GetDBMultiInteger(summonclassID, "minion_list", ";");
        if (minion_list_and_quantity != null)
        {
            int order = 2;
            for (int i = 0; i < minion_list_and_quantity.Length; i += 2)
            {
                int minion_classid = minion_list_and_quantity[i];
                int qty = minion_list_and_quantity[i + 1];
                for (int q = 0; q < qty; q++)
                {
                    newPos = new Vector3((int)testpos.x + UnityEngine.Random.value * 0.99999f, 0, (int)testpos.z + UnityEngine.Random.value * 0.99999f);
                    SpawnBuffer buffer = new SpawnBuffer();
                    buffer.position = newPos;
                    buffer.rotation = _imp.transform.rotation.eulerAngles.y;
                    buffer.classid = minion_classid;
                    buffer.groupid = _gim.GroupID;
                    buffer.partyLeaderID = partyLeader != null ? partyLeader.ID : -1;
                    buffer.partyOrder = order;
                    buffer.level = _gim.m_StatusLevel;

                    m_ListSpawnBuffer.Add(buffer);
                    order++;
                }
            }
        }

        return partyLeader;
    }

    public Character01 SpawnNPC(int minlevel, int maxlevel, int classid, int groupid, Vector3 pos, float rotation, TestPathwayCarrier pathway = null, Character01 party_leader = null, int party_order = 0)
    {
        if (!DB.IsExist(classid))
            return null;

        Vector3 pos2 = pos;
        float rotation2 = rotation;
        // A pathway replaces pos and rotation with its start point and the heading of its tangent
        // there.
        if (pathway != null)
        {
            Vector3 tan = Vector3.forward;
            pathway.ComputePosition(0, true, out pos2, out tan);
            rotation2 = 57.2958f * Mathf.Atan2(tan.z, -tan.x) + 90;
        }

        Character01 Character = Create(classid, groupid, pos2.x, pos2.z, rotation2);

        //타입에 따라 적절하게 레벨을 정한다.
        int randomLevel = 1;
        // Bosses take maxlevel. Others get an even pick in minlevel..maxlevel: 3..5 gives 3 +
        // (int)(2.99999 * r), which is 3, 4 or 5.
        if (Character.Type == Character01.CHARTYPE.boss)
            randomLevel = maxlevel;
        else
            randomLevel = minlevel + (int)((maxlevel - minlevel + 0.99999f) * UnityEngine.Random.value);

        Character.UpdateCharacterLevel(randomLevel, 0, true);
        Character.SetAIStatus(Character01.AISTATUS.IDLE, 1.0f, null);
        if (party_leader != null)
            Character.SetBattleFormationOrder(party_leader, party_order);

        if (pathway != null)
        {
            Character.SetPathway(true, pathway, 0);
            Character.ResetPathwayProgress();
        }

        // 지니는 게 있는지 살펴보자.
        int[] minion_list_and_quantity = DB.GetDBMultiInteger(classid, "minion_list", ";");
        if (minion_list_and_quantity != null)
        {
            int order = 2;
            for (int i = 0; i < minion_list_and_quantity.Length; i += 2)
            {
                int minion_classid = minion_list_and_quantity[i];
                int qty = minion_list_and_quantity[i + 1];
                for (int q = 0; q < qty; q++)
                {
                    Vector3 newPos = new Vector3((int)pos2.x + UnityEngine.Random.value * 0.99999f, 0, (int)pos2.z + UnityEngine.Random.value * 0.99999f);
                    SpawnBuffer buffer = new SpawnBuffer();
                    buffer.position = newPos;
                    buffer.rotation = rotation2;
                    buffer.classid = minion_classid;
                    buffer.groupid = groupid;
                    buffer.partyLeaderID = Character != null ? Character.ID : -1;
                    buffer.partyOrder = order;
                    buffer.level = randomLevel;

                    m_ListSpawnBuffer.Add(buffer);
                    order++;
                }
            }
        }

        return Character;
    }

    /// <summary>
    /// Deferred spawn record, turned into a character by ProcSpawnBuffer.
    /// </summary>
    private struct SpawnBuffer
    {
        public Vector3 position;
        public float rotation;
        public int classid;
        public int groupid;
        public int partyLeaderID;
        public int partyOrder;
        public int level;
    }
    private List<SpawnBuffer> m_ListSpawnBuffer = new List<SpawnBuffer>();

    /// <summary>
    /// Spawns at most one queued entry per call, first in first out, so a large minion group
    /// appears over several frames.
    /// </summary>
    void ProcSpawnBuffer()
    {
        if (m_ListSpawnBuffer.Count > 0)
        {
            SpawnBuffer item = m_ListSpawnBuffer[0];

            Character01 gim = Create(item.classid, item.groupid, item.position.x, item.position.z, item.rotation);
            // The leader is looked up at spawn time, so a leader removed in between leaves the
            // minion without a formation.
            Character01 PartyLeader = GetCharacter(item.partyLeaderID);
            if (PartyLeader != null && gim != null)
                gim.SetBattleFormationOrder(PartyLeader, item.partyOrder);

            if (gim != null)
                gim.UpdateCharacterLevel(item.level, 0, true);
            // The entry is removed even when Create fails, so a bad class id never blocks the
            // queue.
            m_ListSpawnBuffer.RemoveAt(0);
        }
    }

    /// <summary>
    /// dropitem에 닿으면 먹품목을 호출한다.
    /// </summary>
    public bool ContactDroppedItem(Character01 _char)
    {
        List<int> remove_ids = new List<int>();
        foreach (Character01 dropitem in m_CharacterDropItem)
        {

            // A character that is itself a dropitem cannot pick itself up.
            if (dropitem == _char || dropitem.Type != Character01.CHARTYPE.dropitem)
                continue;

            // 떨어진 걸로부터 1초는 대기한다.
            if (dropitem.TimeAlive + 1.0f > Time.time)
                continue;

            // The pick-up radius is 2 plus the item's size radius, measured between full 3D
            // positions.
            float DropRadius = 2.0f + dropitem.GetSizeRadius();
            Vector3 diff = dropitem.GetPosition() - _char.GetPosition();

            if (diff.magnitude > DropRadius)
                continue;

            // 드롭아이템의 스킬을 발동한다.
            int skillid_dropitem = DB.GetDBInteger(dropitem.ClassID, "gimmick_skill");
            // The item's skill fires as if cast by the collector, placed at the item's position.
            InvokeSkill(DB, _char, skillid_dropitem, dropitem.GetPosition());
            remove_ids.Add(dropitem.ID);

            _char.PlaySoundClipRandom(DB.GetDBMultiString(dropitem.ClassID, "dead_sound", ";"));

            string deadEffect = DB.GetDBString(dropitem.ClassID, "dead_effect");
            if (!string.IsNullOrEmpty(deadEffect))
                AREffect.CreateInstance(deadEffect, dropitem.GetPosition(), dropitem.GetRotation(), 0, false);
        }

        // Removal is deferred because Remove changes m_CharacterDropItem, which the foreach above
        // is still enumerating.
        foreach (int ID in remove_ids)
            Remove(ID);

        return remove_ids.Count > 0;
    }


    public void Update()
    {
        // One queued spawn is created before aura totals are built, so it is part of this frame's
        // processing.
        ProcSpawnBuffer();

        // All aura totals are rebuilt before any damage, so damage this frame uses this frame's
        // bonuses.
        foreach (Character01 Character in CharacterList)
        {
            StatusEffect eff = ProcessEffect(Character);

            if (m_StatusEffectBuffer.ContainsKey(Character.ID))
                m_StatusEffectBuffer[Character.ID] = eff;
            else
                m_StatusEffectBuffer.Add(Character.ID, eff);
        }

        for (int i = CharacterList.Count-1; i >= 0; i--)
            ProcessImpactBuffer(CharacterList[i]);


        // 종료된 것을 지운다.
        int index;
        // Finished projectiles get OnFinishSkill before removal destroys their objects. The search
        // restarts because each removal shifts the list.
        while ((index = m_ImpactBuffer.FindIndex(arg1 => arg1.IsRemovable())) >= 0)
        {
            m_ImpactBuffer[index].OnFinishSkill();
            RemoveImpact(m_ImpactBuffer[index]);
        }

        // Characters update only after all projectile effects of the frame have been applied to
        // them.
        foreach (Character01 Character in CharacterList)
            Character.Update();
    }

    /// <summary>
    /// 서로 부딪혔을 때 밀어내는 규칙이다.
    /// </summary>
    private static bool IsCharacterRepulsive(Character01 ox, Character01 barrier_ch)
    {
        if (barrier_ch.Type == Character01.CHARTYPE.hero && ox.Type == Character01.CHARTYPE.hero)
            return false;

        if (barrier_ch.Type == Character01.CHARTYPE.hero && ox.Type == Character01.CHARTYPE.summon)
            return true;

        if (barrier_ch.Type == Character01.CHARTYPE.summon && ox.Type == Character01.CHARTYPE.hero)
            return false;

        if (barrier_ch.Type == Character01.CHARTYPE.summon && ox.Type == Character01.CHARTYPE.summon)
            return true;

        if (ox.IsRigid() != Character01.RIGIDTYPE.DAMAGED && barrier_ch.CharSize >= ox.CharSize)
            return true;

        if (barrier_ch.IsBuilding() || barrier_ch.IsInvincible())
            return true;

        if (barrier_ch.Type == Character01.CHARTYPE.boss)
            return true;

        if (barrier_ch.Type == Character01.CHARTYPE.chest)
            return true;

        if (barrier_ch.Type == Character01.CHARTYPE.npc)
            return true;

        if (barrier_ch.Type == Character01.CHARTYPE.trigger)
            return true;

        return false;
    }

    public bool GetCharacterRepulsionVector(Character01 ox, Vector3 ox_pos, Character01 barrier_ch, out Vector3 res)
    {
        res = Vector3.zero;

        if (ox.IsDead() || !ox.IsActive())
            return false;

        Vector3 v3 = barrier_ch.GetCenterPosition() - ox_pos;

        // Overlap means the centres are closer than half the summed radii, measured from ox_pos,
        // which may differ from ox's current position.
        if(v3.magnitude < (barrier_ch.GetSizeRadius() + ox.GetSizeRadius()) * 0.5f)
        {
            Vector3 diff = barrier_ch.GetCenterPosition() - ox.GetCenterPosition();
            diff.y = 0;
            if (IsCharacterRepulsive(ox, barrier_ch) && ox.IsPathwayFinished())
            {
                // q is negative while overlapping, so res points away from the barrier. With radii
                // 1 and 1 and distance 0.4, q is -0.6 before the repulsion factor is applied.
                float q = v3.magnitude - (barrier_ch.GetSizeRadius() + ox.GetSizeRadius()) * 0.5f;
                res = q * ox.GetRepulsionFactor() * diff.normalized;
                return true;
            }
        }
        return false;
    }

    public void FixedUpdate()
    {
        // Each character's own FixedUpdate runs before separation, so pushes act on the newly
        // moved positions.
        foreach (Character01 Character in CharacterList)
            Character.FixedUpdate();

        for (int i = 0; i < m_CharacterList.Count; i++)
        {
            Character01 gim = m_CharacterList[i];
            if (gim.IsDead() || !gim.IsActive())
                continue;

            // Starting at i + 1 visits each unordered pair once; each side's push is decided
            // separately.
            for (int j = i + 1; j < m_CharacterList.Count; j++)
            {
                Character01 barrier_gim = m_CharacterList[j];
                if (barrier_gim.IsDead() || !barrier_gim.IsActive())
                    continue;

                // 캐릭터 상대 거리 체크
                Vector3 pos1 = gim.GetCenterPosition() - barrier_gim.GetCenterPosition();
                float distpow = pos1.magnitude;
                if (distpow < (gim.GetSizeRadius() + barrier_gim.GetSizeRadius()) * 0.5f)
                {
                    Vector3 diff = gim.GetPosition() - barrier_gim.GetPosition();
                    diff.y = 0;
                    // Each side is pushed by the overlap plus 0.01, so they end just apart. Radii
                    // 2 and 1 give a threshold of 1.5, and at distance 1.0 the delta is 0.51.
                    float distance_delta = (gim.GetSizeRadius() + barrier_gim.GetSizeRadius()) * 0.5f - distpow + 0.01f;
                    // diff points from barrier_gim to gim, so gim moves along it and barrier_gim
                    // against it. A character still on its pathway is never pushed.
                    if (IsCharacterRepulsive(gim, barrier_gim) && gim.IsPathwayFinished())
                    {
                        gim.ModifyPosition(distance_delta * gim.GetRepulsionFactor() * diff.normalized);
                        // The collision hint is sent only when the push is not zeroed by a
                        // repulsion factor of 0.
                        if (gim.GetRepulsionFactor() != 0)
                            gim.HintCharacterCollided(diff);
                    }

                    if (IsCharacterRepulsive(barrier_gim, gim) && barrier_gim.IsPathwayFinished())
                    {
                        barrier_gim.ModifyPosition(-distance_delta * barrier_gim.GetRepulsionFactor() * diff.normalized);
                        if (barrier_gim.GetRepulsionFactor() != 0)
                            barrier_gim.HintCharacterCollided(-diff);
                    }
                }
            }
        }
    }
}
