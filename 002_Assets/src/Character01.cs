/*
 * Models one battle character (hero, monster, summon and so on) whose stats, skills, sizes and
 * animation names come from database rows keyed by its class id, plus the cloned scene model,
 * shadow and bones it owns. Public calls such as Move, Jump, Attack and SkillFromSelection only
 * record a request in the m_Try* fields, and FixedUpdate, which an outside caller drives, consumes
 * them in a fixed order (AI, pathway, movement, animation resume, lifetime, attack), then writes
 * the model transform and clears the requests. A time-stamped rigidity lock, typed SKILL or
 * DAMAGED, is the state most steps check before acting. Damage and Hit feed the knockback, combo
 * and death state, while equipment and level figures come from ARPGNetwork.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Character01
{
    //------------------ static functions ------------------
    static int IDCreation = 0;

    /// <summary>
    /// Size class read from the "char_size" column in the constructor.
    /// </summary>
    public enum CHARSIZE { none, small, medium, big }
    /// <summary>
    /// Covers both actors and items: IsEquipment accepts the six slot types weapon to belt,
    /// IsEquipmentRelic the three relic_* types, and the two sets never overlap.
    /// </summary>
    public enum CHARTYPE { none, hero, monster, boss, summon, npc, chest, dropitem, trigger,
                           weapon, shield, armor, pants, ring, belt,
                           relic_potion, relic_talisman, relic_familiar
                         }
    /// <summary>
    /// Set once in the constructor from "char_type"; Damage compares it with hero to decide whether
    /// an already fallen character goes through the death handling again.
    /// </summary>
    public CHARTYPE Type
    {
        get;
        private set;
    }

    /// <summary>
    /// True only for weapon, shield, armor, pants, ring and belt; relics and every actor type give
    /// false.
    /// </summary>
    public static bool IsEquipment(CHARTYPE type)
    {
        switch (type)
        {
            case CHARTYPE.weapon:
            case CHARTYPE.shield:
            case CHARTYPE.armor:
            case CHARTYPE.pants:
            case CHARTYPE.ring:
            case CHARTYPE.belt:
                return true;
            default:
                break;
        }
        return false;
    }
    /// <summary>
    /// Reads the type straight from the database, so the static overloads below can classify any
    /// class id without building a character.
    /// </summary>
    public static CHARTYPE GetCharType(ARDBAccess2 DB, int classid)
    {
        return DB.GetDBEnum<CHARTYPE>(classid, "char_type");
    }
    public static bool IsEquipment(ARDBAccess2 DB, int classid)
    {
        return Character01.IsEquipment(Character01.GetCharType(DB, classid));
    }

    /// <summary>
    /// True only for the three relic types, which GetEquipType maps to MAXCOUNT just like
    /// non-equipment.
    /// </summary>
    public static bool IsEquipmentRelic(CHARTYPE type)
    {
        switch (type)
        {
            case CHARTYPE.relic_potion:
            case CHARTYPE.relic_talisman:
            case CHARTYPE.relic_familiar:
                return true;
            default:
                break;
        }
        return false;
    }
    public static bool IsEquipmentRelic(ARDBAccess2 DB, int classid)
    {
        return Character01.IsEquipmentRelic(Character01.GetCharType(DB, classid));
    }

    /// <summary>
    /// Pairs each equipment slot with its matching type; (ring, RING) gives true, (ring, BELT)
    /// false, and any slot outside the six, MAXCOUNT included, gives false.
    /// </summary>
    public static bool IsEqualType(CHARTYPE chType, ARPGNetwork.EQUIPMENT equipType)
    {
        switch(equipType)
        {
            case ARPGNetwork.EQUIPMENT.WEAPON:
                return (chType == CHARTYPE.weapon);
            case ARPGNetwork.EQUIPMENT.SHEILD:
                return (chType == CHARTYPE.shield);
            case ARPGNetwork.EQUIPMENT.ARMOR:
                return (chType == CHARTYPE.armor);
            case ARPGNetwork.EQUIPMENT.PANTS:
                return (chType == CHARTYPE.pants);
            case ARPGNetwork.EQUIPMENT.BELT:
                return (chType == CHARTYPE.belt);
            case ARPGNetwork.EQUIPMENT.RING:
                return (chType == CHARTYPE.ring);
            default:
                return false;
        }
    }

    /// <summary>
    /// Inverse of IsEqualType; MAXCOUNT is returned for every non-slot type and serves as the "not
    /// slot equipment" answer that IsBetterEquipment tests.
    /// </summary>
    public static ARPGNetwork.EQUIPMENT GetEquipType(ARDBAccess2 DB, int equip_classid)
    {
        CHARTYPE chType = Character01.GetCharType(DB, equip_classid);
        switch(chType)
        {
            case CHARTYPE.weapon:  return ARPGNetwork.EQUIPMENT.WEAPON;
            case CHARTYPE.shield:  return ARPGNetwork.EQUIPMENT.SHEILD;
            case CHARTYPE.armor:   return ARPGNetwork.EQUIPMENT.ARMOR;
            case CHARTYPE.pants:   return ARPGNetwork.EQUIPMENT.PANTS;
            case CHARTYPE.belt:    return ARPGNetwork.EQUIPMENT.BELT;
            case CHARTYPE.ring:    return ARPGNetwork.EQUIPMENT.RING;
            default:               return ARPGNetwork.EQUIPMENT.MAXCOUNT;
        }
    }
    /// <summary>
    /// A null or empty array gives false; items are compared with Equals, so for int arrays this is
    /// a value comparison.
    /// </summary>
    private static bool Contains<T>(T[] list, T item)
    {
        if(null == list || list.Length <= 0)
        { return false; }

        foreach(T el in list)
        {
            if(el.Equals(item))
            { return true; }
        }
        return false;
    }
    /// <summary>
    /// Passes three checks in turn: the item must map to a slot, this character's ClassID must be
    /// in the item's semicolon-separated "equip_class" list, and the item's class id must be
    /// numerically higher than the one now equipped. Example: equipped 2003, candidate 2005, class
    /// listed gives true; an empty "equip_class" list gives false.
    /// </summary>
    public bool IsBetterEquipment(int equip_classid)
    {
        ARPGNetwork.EQUIPMENT equip_type = Character01.GetEquipType(DB, equip_classid);
        if(ARPGNetwork.EQUIPMENT.MAXCOUNT == equip_type)
        { return false; }

        int[] acceptable_classes = DB.GetDBMultiInteger(equip_classid, "equip_class", ";");
        if(!Character01.Contains(acceptable_classes, ClassID))
        {  return false; }

        int current_classid = ARPGNetwork.GetCharacterEquip(ClassID, equip_type);
        return (current_classid < equip_classid);
    }

    //---------------------- variables ---------------------
    //common variables
    public CHARSIZE CharSize
    {
        get;
        private set;
    }
    /// <summary>
    /// Read from "battle_formation"; only the head's value matters, since GetPartyPosition and
    /// GetPartyInterval read it from the party head.
    /// </summary>
    public enum PARTYFORMATION { none, speculation, lifeguard, triangle, spear, keeprank, maximum }
    public PARTYFORMATION PartyType { get; set; }
    /// <summary>
    /// Null for a leader or an unassigned character; SetBattleFormationOrder turns a self-reference
    /// into null.
    /// </summary>
    public Character01 PartyHead  { get; private set; }
    /// <summary>
    /// Starts at -1; any order below 1 makes the formation code keep the follower on its current
    /// bearing from the head.
    /// </summary>
    public int PartyOrder { get; private set; }

    /// <summary>
    /// Unique per constructed character, taken from the shared static counter;
    /// Manager.GetCharacterStatusEffect looks up buffs by it.
    /// </summary>
    public int ID {
        get;
        private set;
    }
    public int ClassID {
        get;
        private set;
    }
    public int GroupID {
        get;
        private set;
    }
    public ARPGCharacterManager Manager {
        get;
        private set;
    }

    /// <summary>
    /// A separate instance is created per character by ARDBAccess2.CreateDB in the constructor.
    /// </summary>
    public ARDBAccess2 DB;

    //battle variables
    bool            m_MainModelActive;
    /// <summary>
    /// The material-swap component on the cloned model; m_MainModel is its GameObject, and
    /// SwapMaterial on it flashes the body on spawn and on damage.
    /// </summary>
    ARMaterialSwap  m_MainModelChar;
    GameObject      m_MainModel;
    GameObject      m_MainModelShadow;
    Animation       m_MainModelAnimation;
    Transform       m_MainModelTransformCenter; //character's 'Middle' or 'Center' Bone of its skeleton
    Transform       m_MainModelTransformHead;   //character's 'Head' or 'HeadNub' Bone of its skeleton
    /// <summary>
    /// Cached in Reset and used for every per-tick position, rotation and scale write.
    /// </summary>
    Transform       m_MainModelTransform;
    ARPGMotionEvent m_MainModelMotionEvent;
    /// <summary>
    /// "scale_base" divided by 100 and rewritten to localScale each tick, so 120 gives 1.2; the
    /// shadow scale is this times "scale_shadow"/100.
    /// </summary>
    float           m_BaseScale;
    float           m_BaseScaleShadow;
    /// <summary>
    /// World radius from "scale_radius" used for spacing, approach distances, pathway lane offsets
    /// and formation intervals.
    /// </summary>
    float           m_SizeRadius;
    /// <summary>
    /// Chooses the run animation and weapon visual; Attack and SkillFromSelection switch it on
    /// before acting.
    /// </summary>
    bool            m_BattleStance;
    /// <summary>
    /// Stamped on every stance change and on each Attack or SkillFromSelection call, even when the
    /// request is refused.
    /// </summary>
    float           m_BattleStanceChangedLatest;

    //movement related variables
    float           m_AnimationMovingSpeed;
    /// <summary>
    /// These names are filled by SetCharacterBattleStance and read by movement, resume and death
    /// code.
    /// </summary>
    string          m_AnimationMovingName;
    string          m_AnimationIdleName;
    string          m_AnimationDieName;

    //character states
    public bool     BattleStance {  get  { return m_BattleStance;  }    }
    /// <summary>
    /// Exposes the last stance-change or attack-attempt time for outside timers.
    /// </summary>
    public float    BattleStanceChangedLatest {  get  { return m_BattleStanceChangedLatest;  }    }

    /// <summary>
    /// Multiplier built from "animation_move_speed" as a percent offset, so 20 gives 1.2.
    /// </summary>
    public float    AnimationMovingSpeed {  get  { return m_AnimationMovingSpeed;  }    }
    public string   AnimationMovingName  {  get  { return m_AnimationMovingName;  }    }
    public string   AnimationIdleName    {  get  { return m_AnimationIdleName;    }    }
    public string   AnimationDieName     {  get  { return m_AnimationDieName;     }    }

    //battle, status and physics related variables
    Vector3         m_Position;
    /// <summary>
    /// Facing vector stored only when FixedUpdate accepts the new position, or taken from the path
    /// normal; returned by GetDirection.
    /// </summary>
    Vector3         m_PositionNormal;
    /// <summary>
    /// Time of the last collision hint; IsCharacterCollided treats it as live for 0.3 s, and Move
    /// sidesteps using the paired vector.
    /// </summary>
    float           m_HintLatestCharacterCollided;
    Vector3         m_HintLatestCharacterCollidedVector;
    /// <summary>
    /// Shake amplitude: Damage sets 0.045 and a finish time half a second ahead, FixedUpdate
    /// multiplies it by 0.9 and Update flips its sign, so the model jitters while shrinking.
    /// </summary>
    float           m_ImpactFactor;
    float           m_ImpactFinish;
    /// <summary>
    /// Per-tick request flags set by the public input methods, read by the Proc steps and cleared
    /// at the end of FixedUpdate.
    /// </summary>
    bool            m_TryMove;
    /// <summary>
    /// Requested yaw in degrees, in the same convention as m_rotation.
    /// </summary>
    float           m_TryMoveDir;
    /// <summary>
    /// When set, ProcMotionMovement snaps onto m_TryMoveTargetPosition once a step would overshoot
    /// it.
    /// </summary>
    bool            m_TryMoveHasHintTargetPosition;
    Vector3         m_TryMoveTargetPosition;
    /// <summary>
    /// Cached waypoint from Manager.GetPathNextGate; m_PathNextPrevPosition is where the character
    /// stood when it was fetched, and Move uses both to notice a gate that was passed.
    /// </summary>
    Vector3         m_PathNextGate;
    Vector3         m_PathNextPrevPosition;
    /// <summary>
    /// Cleared by jumps, attacks, skills, damage, teleports and most AI changes so the next Move
    /// asks the manager for a fresh gate.
    /// </summary>
    bool            m_PathNextGateAvailable;
    bool            m_TryJump;
    bool            m_TryAttack;
    /// <summary>
    /// -1 means no skill request this tick; m_PreviousSkillCID keeps the last started skill or
    /// default attack id for cancel rules and SkillInMotion.
    /// </summary>
    int             m_TrySkillCID       = -1;
    int             m_PreviousSkillCID  = -1;
    float           m_TryAttackDir;
    float           m_TrySkillDir;
    /// <summary>
    /// With m_MoveToPathway on, ProcPathwayTracing places the character on m_PathwaySelected at
    /// m_PathwayProgress; m_PathwayDrifted is set when a hit knocks it off, and the character walks
    /// back to the path before progress resumes.
    /// </summary>
    bool            m_MoveToPathway      = false;
    TestPathwayCarrier m_PathwaySelected = null;
    /// <summary>
    /// Lateral lane offset picked in SetPathway and scaled by the size radius, so units on the same
    /// path spread apart.
    /// </summary>
    Vector3         m_PathwayOffset      = Vector3.zero;
    bool            m_PathwayDrifted     = false;
    float           m_PathwayProgress    = 0;

    /// <summary>
    /// Permanent flag from the database; m_invicible_by_skill is an absolute time until which
    /// IsInvincible also answers true.
    /// </summary>
    bool            m_invincible;
    float           m_invicible_by_skill;    //invincibility if this character is the target of skill
    /// <summary>
    /// Lifetime in seconds from "aliving_duration"; when positive, ProcLiveOrDead kills the
    /// character that long after TimeAlive, and zero or less means no limit.
    /// </summary>
    float           m_alivingduration;
    bool            m_isbuilding;
    bool            m_attackonpathway;
    float           m_repulsionfactor;

    /// <summary>
    /// Ground speed as distance per tick, scaled later by MovingSpeedBonus; m_gravity is subtracted
    /// from m_height each tick, so a negative value lifts the character.
    /// </summary>
    float           m_speed;
    float           m_gravity;
    /// <summary>
    /// Yaw in degrees; a yaw r corresponds to the forward vector Quaternion.Euler(0, r, 0) *
    /// Vector3.forward.
    /// </summary>
    float           m_rotation;
    /// <summary>
    /// Alternates which side the wall slide in ProcMotionMovement tries, so repeated blocking does
    /// not always turn the same way.
    /// </summary>
    bool            m_RotationFlipOnWall;
    float           m_height;
    /// <summary>
    /// Airborne flag; m_floatingJumpCount holds the air jumps left and is refilled from
    /// m_MaxJumpCountOnFloating on landing.
    /// </summary>
    bool            m_floating;
    int             m_floatingJumpCount     = 0;
    int             m_MaxJumpCountOnFloating;
    /// <summary>
    /// Tracing-wall helper: Move sets it toward the destination and the many Off calls stop it
    /// whenever the path is interrupted.
    /// </summary>
    GridTracingWall m_TW = new GridTracingWall();

    /// <summary>
    /// Defaults of 1 are overwritten in the constructor with the database percent values divided by
    /// 100; Damage multiplies each with the matching skill factor.
    /// </summary>
    float           m_beshovingfactor = 1.0f;
    float           m_getfloatingfactor = 1.0f;
    float           m_baserigidfactor = 1.0f;

    /// <summary>
    /// Rigidity end time as an absolute Time.time; start and length let the motion-event curves be
    /// sampled by normalized progress through the lock.
    /// </summary>
    float           m_TimeToRigid       = 0;
    float           m_TimeToRigidStart;
    float           m_TimeToRigidLengthLatest;
    /// <summary>
    /// SKILL marks a lock from the character's own attack or skill, DAMAGED one from being hit or
    /// dying; IsRigid reports NONE once the end time passes.
    /// </summary>
    public enum RIGIDTYPE { NONE, SKILL, DAMAGED }
    /// <summary>
    /// Knockback distance per tick and its yaw; ProcMotionMovement subtracts the resulting vector,
    /// so the push goes opposite to the direction passed to Damage.
    /// </summary>
    float           m_RigidSpeed        = 0;
    float           m_RigidRotation;
    RIGIDTYPE       m_RigidType         = RIGIDTYPE.NONE;

    /// <summary>
    /// Smoothed facing, blended 15 percent toward the current yaw each tick and used to turn the
    /// model.
    /// </summary>
    Vector3         m_direction         = Vector3.forward;

    //battle & status variables
    public int      m_StatusLevel;
    public int      m_StatusExp;
    /// <summary>
    /// Current hit points; IsDead is simply this at or below zero, so every HP write decides life
    /// and death.
    /// </summary>
    public float    m_StatusHP;
    /// <summary>
    /// Starts at 1 so MaxHitPoint stays positive before UpdateCharacterLevel runs.
    /// </summary>
    float           m_StatusHPMax       = 1;
    /// <summary>
    /// Equipment bonuses refreshed by UpdateCharacterEquipmentStat; the rate and speed ones arrive
    /// as percents and are scaled by 0.01.
    /// </summary>
    float           m_EquipHP;
    float           m_StatusAtt;
    float           m_StatusHitRate;
    float           m_StatusCriticalRate;
    float           m_StatusDef;
    float           m_StatusEvadeRate;

    float           m_EquipAtt;
    float           m_EquipAttackSpeed;
    float           m_EquipCriticalRate;
    float           m_EquipHitRate;
    float           m_EquipEvadeRate;
    float           m_EquipDef;
    float           m_EquipMovingSpeed;

    /// <summary>
    /// Base multipliers set from "move_speed" and "atk_speed" as percent, so 120 gives 1.2;
    /// IsMovable checks that the move value is above zero.
    /// </summary>
    float           m_basemovespeed         = 1;
    float           m_baseattackspeed       = 1;

    /// <summary>
    /// Auto-target range and cone; the cone is raised to at least AutotargetMinDegree (20) in the
    /// constructor.
    /// </summary>
    float           m_AutotargetDistance;
    float           m_AutotargetDegree;
    /// <summary>
    /// Each stays true unless some entry of the matching skill list is positive and exists in the
    /// database; the AI and ProcAttack refuse that kind of action while it is true.
    /// </summary>
    bool            m_NoSkillDefault;
    bool            m_NoSkillSpecial;
    bool            m_NoSkillPassive;
    /// <summary>
    /// Initial sizes are replaced in the constructor by arrays sized to the database lists; after
    /// construction SkillSpecialDB and SkillSpecialSelection share one array until
    /// SetCharacterSpecialSkill gives the selection a new one.
    /// </summary>
    public int[]    SkillDefault            = new int[3];
    public int[]    SkillSpecialDB          = new int[3]; //initial skill, default skill setting for character
    public int[]    SkillSpecialSelection   = new int[3]; //current skill, random values from monster which alters the machinery
    public int[]    SkillPassive            = new int[3];
    /// <summary>
    /// Skill id to trigger chance in 0..1; a skill fires when Random.value does not exceed its
    /// chance. All four are replaced wholesale by UpdateCharacterEquipmentStat.
    /// </summary>
    public Dictionary<int, float> m_SkillAttackInvoke = new Dictionary<int, float>();
    public Dictionary<int, float> m_SkillDefenseInvoke = new Dictionary<int, float>();
    public Dictionary<int, float> m_SkillKillInvoke = new Dictionary<int, float>();
    public Dictionary<int, float> m_SkillDeadInvoke = new Dictionary<int, float>();

    //default skill variables
    int             m_SkillDefaultMotionCountMax     = 3;
    /// <summary>
    /// Index of the last default attack in the chain, -1 when no chain is running; it wraps modulo
    /// m_SkillDefaultMotionCountMax.
    /// </summary>
    int             m_SkillDefaultMotionCount        = -1;
    bool            m_SkillDefaultMotionDelayingNow;            //this is true when there is only one attack motion available
    /// <summary>
    /// Time of the last accepted default attack; once more than m_SkillDefaultCurrentMaxDelay has
    /// passed, Attack and the availability checks reset the chain to -1.
    /// </summary>
    float           m_SkillDefaultInputLatest;
    float           m_SkillDefaultCurrentMaxDelay;
    /// <summary>
    /// Per-skill cooldowns; every started skill, default attack or invoked skill records its
    /// "skillcooldown" here.
    /// </summary>
    ARPGCoolDownStatus m_CoolDown = new ARPGCoolDownStatus();

    /// <summary>
    /// True while the next default attack could be queued: not damage-locked, a chain started,
    /// another step left and still inside the chain window. Example: max 3, count 1, last input at
    /// 10.0, window 1.1, asked at 10.8 gives true; at count 2 there is no next step.
    /// </summary>
    public bool IsSkillDefaultChainReservable
    {
        get
        {
            bool rigidok    = (RIGIDTYPE.SKILL == IsRigid() || RIGIDTYPE.NONE == IsRigid());
            bool inchain    = (m_SkillDefaultMotionCount >= 0);
            bool hasnext    = (m_SkillDefaultMotionCount + 1 < m_SkillDefaultMotionCountMax);
            bool intime     = (Time.time - m_SkillDefaultInputLatest <= m_SkillDefaultCurrentMaxDelay);
            return rigidok && inchain && hasnext && intime;
        }
    }
    public ARPGCoolDownStatus CoolDown
    {   get { return m_CoolDown; }  }
    /// <summary>
    /// The id most recently started by ProcAttack, which keeps it after the motion ends.
    /// </summary>
    public int SkillInMotion
    {   get { return m_PreviousSkillCID; }  }
    /// <summary>
    /// Skips ids below 10000 and returns true as soon as one selected special skill passes
    /// CoolDown.CheckCoolDown, the same test SkillFromSelection needs before accepting a skill.
    /// </summary>
    public bool CheckCoolDownSkillFromDB()
    {
        for (int i = 0; i < SkillSpecialSelection.Length; i++)
        {
            int skillid = SkillSpecialSelection[i];
            if (skillid < 10000)
            {   continue;   }
            if (CoolDown.CheckCoolDown(skillid))
            {   return true;    }
        }
        return false;
    }

    //hit related variables
    public float    HitComboLatest { get; private set; }
    /// <summary>
    /// Stamped only when the combo count reaches exactly 3, so it marks the start of a long combo.
    /// </summary>
    public float    HitComboStarted { get; private set; }
    /// <summary>
    /// Raw count; read it through HitComboCount, which reports 0 once a second has passed since the
    /// last hit.
    /// </summary>
    int             m_HitComboCount;
    float           m_HitAerialLatest;
    float           m_HitFinishLatest;
    float           m_HitChainSkillLatest;
    float           m_HitEffectLatest;

    /// <summary>
    /// Each flag below stays on for two seconds after its stamp; Hit clears all of them when more
    /// than a second separates two hits.
    /// </summary>
    public int      HitComboCount           { get { return (HitComboLatest + 1 > Time.time ? m_HitComboCount : 0); } }
    public bool     HitAerialActivated      { get { return (m_HitAerialLatest + 2 > Time.time); } }
    public bool     HitFinishActivated      { get { return (m_HitFinishLatest + 2 > Time.time); } }
    public bool     HitChainSkillActivated  { get { return (m_HitChainSkillLatest + 2 > Time.time); } }
    public bool     HitEffectActivated      { get { return (m_HitEffectLatest + 2 > Time.time); } }

    //AI variables
    float           m_AIDistanceNear        = 4;
    float           m_AIDistanceFar         = 8;
    /// <summary>
    /// Set from outside through SetAIStatus and carried out by ProcAIStatus; NONE and IDLE make it
    /// do nothing.
    /// </summary>
    public enum AISTATUS { NONE, IDLE, APPROACH, MOVETO, RETURN, JUMP, ATTACK, ATTACKSKILL, FOLLOW, INTERVAL, ESCORT }
    /// <summary>
    /// Set from "ai_tracer" and only exposed here for other code to read.
    /// </summary>
    bool            m_AITraceRoute          = false;
    AISTATUS        m_AIStatus              = AISTATUS.NONE;
    Character01     m_AITarget;
    /// <summary>
    /// Absolute end time of the current AI status; SetAIStatus refuses changes while it lies ahead,
    /// ResetAIStatus sets it to now and Damage sets it to 0 so a new order is accepted at once.
    /// </summary>
    float           m_AIFinish;
    /// <summary>
    /// Home point used by APPROACH without a target and by RETURN; it is moved to the path end when
    /// a pathway finishes.
    /// </summary>
    Vector3         m_AIBasePosition;

    public Vector3 AIBasePosition
    {
        get { return m_AIBasePosition; }
        // Drops the height, so the home point always sits at y 0.
        set { m_AIBasePosition = new Vector3(value.x, 0, value.z); }
    }
    /// <summary>
    /// Stored for outside callers; nothing in this class reads it.
    /// </summary>
    public int AIPhaseParameter { get; set; }
    public AISTATUS AIStatus { get { return m_AIStatus; } }
    public Character01 AITarget
    {
        get { return m_AITarget; }
        set { m_AITarget = value; }
    }
    public float AIDistanceNear { get { return m_AIDistanceNear; } }
    public float AIDistanceFar { get { return m_AIDistanceFar; } }
    public bool AITraceRoute { get { return m_AITraceRoute; } }


    //----------------------- functions --------------------

    //for transform

    public static ARMaterialSwap CreateCharacter(GameObject original, string name)
    {
        // Clones the template, names the clone, and makes sure it has an ARMaterialSwap and an
        // AudioSource; spatialBlend 0 makes its sounds 2D regardless of distance.
        GameObject clone = GameObject.Instantiate(original);
        clone.name = name;
        ARMaterialSwap matswap = clone.GetComponent<ARMaterialSwap>();
        if(null == matswap)
        {
            matswap = clone.AddComponent<ARMaterialSwap>();
        }
        AudioSource audio = clone.GetComponent<AudioSource>();
        if(null == audio)
        {
            audio = clone.AddComponent<AudioSource>();
        }
        audio.spatialBlend = 0;
        return matswap;
    }

    /// <summary>
    /// Destroys the model and shadow; bone helpers created under the model by GetCenterTransform
    /// and GetHeadTransform are its children and go with it.
    /// </summary>
    public void Destroy()
    {
        UnityEngine.Object.Destroy(m_MainModel);
        UnityEngine.Object.Destroy(m_MainModelShadow);
    }

    public bool IsActive()
    {
        return m_MainModelActive;
    }
    /// <summary>
    /// Returns early when nothing changes, and toggles the shadow only when one exists.
    /// </summary>
    public void SetActive(bool val)
    {
        if (m_MainModelActive == val)
        { return; }

        m_MainModelActive = val;
        if(null != m_MainModel)
        {
            m_MainModel.SetActive(val);
        }
        if(null != m_MainModelShadow)
        {
            m_MainModelShadow.SetActive(val);
        }
    }

    /// <summary>
    /// Order matters: the database handle and ClassID must exist before any column is read, the
    /// model must be cloned before Reset, since Reset reads its transform and bones, and the weapon
    /// visual is applied again once the transform exists.
    /// </summary>
    public Character01(ARPGCharacterManager mgr, int classID, int groupID, float baseX, float baseY, float baseRotation)
    {
        Manager     = mgr;
        DB          = ARDBAccess2.CreateDB();
        // Post-increment on the shared static counter, so the first character gets 0, the next 1,
        // across every instance.
        ID          = IDCreation++;
        ClassID     = classID;
        GroupID     = groupID;
        PartyOrder  = -1;
        Type = Character01.GetCharType(DB, classID);
        CharSize = DB.GetDBEnum<CHARSIZE>(ClassID, "char_size");
        PartyType = DB.GetDBEnum<PARTYFORMATION>(ClassID, "battle_formation");

        // The loop parses each semicolon-separated id and clears m_NoSkillDefault at the first one
        // that is positive and exists; "0;101" gives false, "0" or an empty column leaves it true.
        m_NoSkillDefault = true;
        string[] temp_defaultarr = DB.GetDBMultiString(ClassID, "base_skill", ";");
        SkillDefault             = new int[temp_defaultarr != null ? temp_defaultarr.Length : 0];
        if (null != temp_defaultarr && temp_defaultarr.Length > 0)
        {
            for (int i = 0; i < temp_defaultarr.Length; i++)
            {
                SkillDefault[i] = Convert.ToInt32(temp_defaultarr[i]);
                if (m_NoSkillDefault)
                {
                    m_NoSkillDefault = (SkillDefault[i] <= 0 || !DB.IsExist(SkillDefault[i]));
                }
            }
        }
        else
        {
            // A null list lands here and keeps a zero-length array.
            SkillDefault = new int[SkillDefault.Length];
        }
        // One chain step per listed default skill, so three ids give attack01 to attack03 in
        // ProcAttack.
        m_SkillDefaultMotionCountMax = SkillDefault.Length; //different values only after reading DB

        m_NoSkillSpecial                = true;
        // Parsed the same way as the default list, with the same first-valid rule for
        // m_NoSkillSpecial.
        string[] temp_specialselectarr  = DB.GetDBMultiString(ClassID, "special_skill", ";");
        SkillSpecialSelection           = new int[temp_specialselectarr != null ? temp_specialselectarr.Length : 0];
        if(null != temp_specialselectarr && null != temp_specialselectarr)
        {
            for (int i = 0; i < temp_specialselectarr.Length; i++)
            {
                SkillSpecialSelection[i] = Convert.ToInt32(temp_specialselectarr[i]);
                if(m_NoSkillSpecial)
                {
                    m_NoSkillSpecial = (SkillSpecialSelection[i] <= 0 || !DB.IsExist(SkillSpecialSelection[i]));
                }
            }
        }
        else
        {
            SkillSpecialSelection = new int[SkillSpecialSelection.Length];
        }
        // Assigns the same array, not a copy; SetCharacterSpecialSkill later replaces the
        // selection, leaving this one on the database values.
        SkillSpecialDB = SkillSpecialSelection; //reset values read from somewhere else than DB

        m_NoSkillPassive                = true;
        // Passive skill ids are parsed the same way, with m_NoSkillPassive cleared at the first
        // valid entry.
        string[] temp_passiveselectarr  = DB.GetDBMultiString(ClassID, "passive_skill", ";");
        SkillPassive                    = new int[temp_passiveselectarr != null ? temp_passiveselectarr.Length : 0];
        if(null != temp_passiveselectarr && null != temp_passiveselectarr)
        {
            for (int i = 0; i < temp_passiveselectarr.Length; i++)
            {
                SkillPassive[i] = Convert.ToInt32(temp_passiveselectarr[i]);
                if(m_NoSkillPassive)
                {
                    m_NoSkillPassive = (SkillPassive[i] <= 0 || !DB.IsExist(SkillPassive[i]));
                }
            }
        }
        else
        {
            SkillPassive = new int[SkillPassive.Length];
        }

        //computing default speed of attack and movement
        m_baseattackspeed = DB.GetDBNumber(ClassID, "atk_speed") * 0.01f;
        // Any nonzero database value turns these boolean flags on.
        m_invincible = (DB.GetDBNumber(classID, "invincible") != 0);
        m_alivingduration = DB.GetDBNumber(classID, "aliving_duration");
        m_isbuilding = (DB.GetDBNumber(classID, "building") != 0);
        m_attackonpathway = (DB.GetDBNumber(classID, "atkonpathway") != 0);
        // Percent values become multipliers here: move_speed 80 gives 0.8, and 0 makes IsMovable
        // false.
        m_basemovespeed = (DB.GetDBNumber(ClassID, "move_speed") / 100.0f);
        m_beshovingfactor = (DB.GetDBNumber(ClassID, "beshoving") / 100.0f);
        m_getfloatingfactor = (DB.GetDBNumber(ClassID, "getfloating") / 100.0f);
        m_baserigidfactor = (DB.GetDBNumber(ClassID, "baserigid") / 100.0f);

        //load settings from database for scale and center and head positions
        m_BaseScale             = DB.GetDBNumber(ClassID, "scale_base") / 100.0f;
        // Example: scale_base 150 and scale_shadow 80 give a model scale of 1.5 and a shadow scale
        // of 1.5 * 80 / 100 = 1.2.
        m_BaseScaleShadow       = m_BaseScale * DB.GetDBNumber(ClassID, "scale_shadow") / 100.0f;
        m_SizeRadius            = DB.GetDBNumber(ClassID, "scale_radius");
        SetCharacterBattleStance(true); //BattleStance is true by default when instantiated
        m_AutotargetDistance    = DB.GetDBNumber(ClassID, "autotarget_distance");
        // The cone never goes below 20 degrees even if the database asks for less.
        m_AutotargetDegree      = Mathf.Max(AutotargetMinDegree, DB.GetDBNumber(ClassID, "autotarget_degree"));
        m_repulsionfactor       = DB.GetDBNumber(ClassID, "repulsionfactor") / 100.0f;

        //load AI settings from database
        m_AIDistanceNear        = DB.GetDBNumber(ClassID, "ai_near");
        // Near and far distances are read straight from the database; ProcAIStatus blends them to
        // set the INTERVAL spacing.
        m_AIDistanceFar         = DB.GetDBNumber(ClassID, "ai_far");
        m_AITraceRoute          = (0 != DB.GetDBInteger(ClassID, "ai_tracer"));

        //create main model and transform
        m_MainModelActive   = true;
        // A missing model id falls back to a fixed default model path so construction can go on.
        GameObject originalMainModel = ARPGObjectManager.GetManager().GetOriginalModel(DB.GetDBString(ClassID, "model_id"));
        if(null == originalMainModel)
        {
            originalMainModel = ARPGObjectManager.GetManager().GetOriginalModel("models/main01/ned01");
        }
        m_MainModelChar     = CreateCharacter(originalMainModel, "MainModel00");
        m_MainModel         = m_MainModelChar.gameObject;
        // A shadow is made only when "shadow_id" is non-empty; otherwise it stays null and every
        // shadow use checks for that.
        string shadow_id    = (string)DB.GetDBValue(ClassID, "shadow_id");
        if(null != shadow_id && shadow_id.Length > 0)
        {
            m_MainModelShadow = GameObject.Instantiate(ARPGObjectManager.GetManager().GetOriginalModel(shadow_id));
        }
        else
        {   m_MainModelShadow = null;   }

        // Adds the motion-event component if the template lacks one and links it back to this
        // character; ProcMotionMovement samples its movement and shoving curves.
        m_MainModelMotionEvent  = m_MainModel.GetComponent<ARPGMotionEvent>();
        if(null == m_MainModelMotionEvent)
        {   m_MainModelMotionEvent = m_MainModel.AddComponent<ARPGMotionEvent>();  }
        m_MainModelMotionEvent  .Character = this;

        //misc settings after creating character
        Reset(baseX, baseY, baseRotation);
        UpdateCharacterEquipVisual(); // the weapon, now that the model and its transform exist
        // Flashes the freshly spawned model through the material-swap component.
        m_MainModelChar.SwapMaterial(0.9f, Color.white, ARMaterialSwap.TYPE.CE, 0.7f);
    }

    /// <summary>
    /// Passing a negative baseX or baseY keeps position, rotation, tracing and gate state, and only
    /// resets motion, stats, timers and bones.
    /// </summary>
    public void Reset(float baseX, float baseY, float baseRotation)
    {
        m_speed         = 0;
        m_gravity       = 0;
        m_height        = 0;

        if(0 <= baseX && 0 <= baseY)
        {
            m_Position          = new Vector3(baseX, 0, baseY);
            AIBasePosition      = new Vector3(baseX, 0, baseY);
            m_rotation          = baseRotation;
            m_direction         = Quaternion.Euler(0, m_rotation, 0) * Vector3.forward;
            m_MainModel.transform.position = m_Position;
            m_MainModel.transform.rotation = Quaternion.Euler(0, m_rotation, 0);
            m_TW.Off(true);
            m_PathNextGateAvailable = false;
        }

        // A character known to the network layer gets its saved level, experience and hit points
        // (full HP first, then the saved value); otherwise it starts at level 1 with full HP.
        if(null != ARPGNetwork.GetCharacter(ClassID))
        {
            UpdateCharacterLevel(ARPGNetwork.GetCharacter(ClassID).level, ARPGNetwork.GetCharacter(ClassID).experience, true);
            m_StatusHP = ARPGNetwork.GetCharacter(ClassID).hitpoint;
        }
        else
        {
            UpdateCharacterLevel(1, 0, true);
        }

        TimeAlive           = Time.time;
        // Setting the last damage ten seconds back keeps "recently hit" checks false after a
        // reset, and TimeDead 0 lets the death code stamp a fresh time.
        TimeDamagedLatest   = Time.time - 10;
        TimeDead            = 0;
        m_AIFinish          = 0;
        SetActive(true);    // a revived avatar's body shows again

        // Bones are looked up again on each reset: the database names first, then built-in
        // candidates, then generated helpers at heights 1 and 2.
        m_MainModelTransform        = m_MainModel.transform;
        Transform[] all_transforms  = m_MainModelTransform.GetComponentsInChildren<Transform>();
        m_MainModelTransformCenter  = Character01.GetCenterTransform(m_MainModelTransform, all_transforms, DB.GetDBString(ClassID, "bone_center"), 1.0f);
        m_MainModelTransformHead    = Character01.GetHeadTransform(m_MainModelTransform, all_transforms, DB.GetDBString(ClassID, "bone_head"), 2.0f);
        m_MainModelAnimation        = m_MainModel.GetComponent<Animation>();
        m_MainModelTransform.localScale = new Vector3(m_BaseScale, m_BaseScale, m_BaseScale);
    }
    /// <summary>
    /// Takes the equipped weapon class from the network layer and lets the object manager swap the
    /// weapon model, passing the stance so it can place it differently.
    /// </summary>
    public void UpdateCharacterEquipVisual()
    {
        int current_weapon_classid = ARPGNetwork.GetCharacterEquip(ClassID, ARPGNetwork.EQUIPMENT.WEAPON);
        ARPGObjectManager.GetManager().SwapWeapon(this.GetTransform(), DB, current_weapon_classid, m_BattleStance);
    }
    /// <summary>
    /// Refreshes the weapon and animation names for the given stance; an "animation_idle" value
    /// from the database wins in either stance, and "die01" is used when "animation_die" is empty.
    /// </summary>
    public void SetCharacterBattleStance(bool val)
    {
        m_BattleStance              = val;
        m_BattleStanceChangedLatest = Time.time;
        UpdateCharacterEquipVisual();
        m_AnimationMovingSpeed      = (100 + DB.GetDBNumber(ClassID, "animation_move_speed")) * 0.01f;
        m_AnimationMovingName       = (val ? "run01" : "run00");
        string idle_anim            = DB.GetDBString(ClassID, "animation_idle");
        m_AnimationIdleName         = (!string.IsNullOrEmpty(idle_anim) ? idle_anim : val ? "idle01" : "idle00");
        string die_anim             = DB.GetDBString(ClassID, "animation_die");
        m_AnimationDieName          = (!string.IsNullOrEmpty(die_anim) ?  die_anim : "die01");
    }

    //character's level, hp, attack, defense
    public static float GetLevelStatusMultiplier(int level)
    {
        // Grows by 16.6 percent per level: level 1 gives 1, level 2 gives 1.166, level 3 about
        // 1.3596.
        return Mathf.Pow(1.166f, level - 1);
    }
    /// <summary>
    /// Base plus multiplier times the per-level value, so even level 1 adds the per-level value
    /// once. Example: base_hp 100, level_hp 50, level 3 gives 100 + 1.3596 * 50, about 167.98.
    /// </summary>
    public static float GetLevelStatus(ARDBAccess2 DB, int classid, int level, string basefield, string perlevelfield)
    {
        float multiplier = Character01.GetLevelStatusMultiplier(level);

        return DB.GetDBNumber(classid, basefield) + multiplier * DB.GetDBNumber(classid, perlevelfield);
    }
    /// <summary>
    /// Clamped to 0..1, and the divisor is never below 1 because MaxHitPoint floors it.
    /// </summary>
    public float StatusHPRatio
    {  get  {  return Mathf.Clamp01(m_StatusHP / this.MaxHitPoint);  }  }
    public float MaxHitPoint
    {   get { return (Mathf.Max(1,(m_StatusHPMax + m_EquipHP))); }       }
    public float TimeDamagedLatest { get; private set; }
    public float TimeAlive { get; private set; }
    public float TimeDead { get; private set; }
    public float AttackPower { get { return m_StatusAtt + m_EquipAtt; } }
    public float HitRate { get { return m_StatusHitRate + m_EquipHitRate; } }
    public float CriticalPower { get { return m_StatusCriticalRate + m_EquipCriticalRate; } }
    public float DefensePower { get { return m_StatusDef + m_EquipDef; } }
    public float EvadeRate { get { return m_StatusEvadeRate + m_EquipEvadeRate; } }
    /// <summary>
    /// Base times one plus equipment plus status-effect bonus, floored at 0.05. Example: base 1.0,
    /// equipment 0.1, effect -0.5 gives 0.6.
    /// </summary>
    public float AttackSpeedBonus { get { return Mathf.Max(0.05f, m_baseattackspeed * (1.0f + m_EquipAttackSpeed + Manager.GetCharacterStatusEffect(ID).attackSpeedBonus));  } }
    public float MovingSpeedBonus { get { return Mathf.Max(0.05f, m_basemovespeed * (1.0f + m_EquipMovingSpeed + Manager.GetCharacterStatusEffect(ID).moveSpeedBonus)); } }
    public float AutotargetDistance { get { return m_AutotargetDistance; } }
    /// <summary>
    /// Fixed floor the constructor applies to the auto-target cone.
    /// </summary>
    public float AutotargetMinDegree { get { return 20.0f; } }
    public float AutotargetDegree { get { return m_AutotargetDegree; } }
    /// <summary>
    /// Equipment is refreshed first so that, when _resetHP is set, MaxHitPoint already includes
    /// equipment HP. The level is clamped to 1..max_level; HP and attack are truncated to whole
    /// numbers, while defense is not.
    /// </summary>
    public void UpdateCharacterLevel(int _level, int _exp, bool _resetHP = false)
    {
        this.UpdateCharacterEquipmentStat();

        m_StatusLevel               = Mathf.Clamp(_level, 1, DB.GetDBInteger(ClassID, "max_level"));
        m_StatusExp                 = _exp;

        m_StatusHPMax               = (int)Character01.GetLevelStatus(DB, ClassID, m_StatusLevel, "base_hp",        "level_hp");
        if (_resetHP)
        {
            m_StatusHP = MaxHitPoint;
        }
        m_StatusAtt                 = (int)Character01.GetLevelStatus(DB, ClassID, m_StatusLevel, "base_attack",    "level_attack");
        m_StatusHitRate             = DB.GetDBNumber(ClassID, "hit_rate") * 0.01f;
        m_StatusCriticalRate        = DB.GetDBNumber(ClassID, "critical") * 0.01f;
        m_StatusDef                 = Character01.GetLevelStatus(DB, ClassID, m_StatusLevel, "base_defense",   "level_defense");
        m_StatusEvadeRate           = DB.GetDBNumber(ClassID, "evade_rate") * 0.01f;
    }
    /// <summary>
    /// Reads every equipment total from the network layer and replaces the four invoke
    /// dictionaries, so callers should run it after any equipment change.
    /// </summary>
    public void UpdateCharacterEquipmentStat()
    {
        m_EquipHP               = ARPGNetwork.GetCharacterEquipHitpoint(DB, ClassID);
        m_EquipAtt              = ARPGNetwork.GetCharacterEquipAttackPower(DB, ClassID);
        m_EquipAttackSpeed      = ARPGNetwork.GetCharacterEquipAttackSpeed(DB, ClassID) * 0.01f;
        m_EquipCriticalRate     = ARPGNetwork.GetCharacterEquipCriticalRate(DB, ClassID) * 0.01f;
        m_EquipHitRate          = ARPGNetwork.GetCharacterEquipHitRate(DB, ClassID) * 0.01f;
        m_EquipEvadeRate        = ARPGNetwork.GetCharacterEquipEvadeRate(DB, ClassID) * 0.01f;
        m_EquipDef              = ARPGNetwork.GetCharacterEquipDefensePower(DB, ClassID);
        m_EquipMovingSpeed      = ARPGNetwork.GetCharacterEquipMovingSpeed(DB, ClassID) * 0.01f;

        m_SkillAttackInvoke     = ARPGNetwork.GetCharacterSkillAttackInvoke(DB, ClassID);
        m_SkillDefenseInvoke    = ARPGNetwork.GetCharacterSkillDefenseInvoke(DB, ClassID);
        m_SkillKillInvoke       = ARPGNetwork.GetCharacterSkillKillInvoke(DB, ClassID);
        m_SkillDeadInvoke       = ARPGNetwork.GetCharacterSkillDeadInvoke(DB, ClassID);
    }

    //character's special skill
    public void SetCharacterSpecialSkill(int[] skilllist)
    {
        // Copies into a new array, so later changes to the caller's array do not reach the
        // character and SkillSpecialDB keeps the database list.
        SkillSpecialSelection = new int[skilllist.Length];
        Array.Copy(skilllist, SkillSpecialSelection, skilllist.Length);
    }

    /// <summary>
    /// Flips the shake offset sign once per call; with FixedUpdate shrinking it, the model vibrates
    /// around its position.
    /// </summary>
    public void Update()
    {
        m_ImpactFactor      = -m_ImpactFactor;
    }

    /// <summary>
    /// The Proc steps run in this order on purpose: AI issues requests, the pathway may override
    /// position, movement applies it, resume picks animations, lifetime may kill, and the attack
    /// step starts motions using the requests still set.
    /// </summary>
    public void FixedUpdate()
    {
        m_ImpactFactor      = 0.9f * m_ImpactFactor;

        float terrainHeight = 0;
        Vector3 direction   = Quaternion.Euler(0, m_rotation, 0) * Vector3.forward;

        ProcAIStatus();
        ProcPathwayTracing();
        ProcMotionMovement();
        ProcMotionResuming();
        ProcLiveOrDead();
        ProcAttack();

        // The terrain is treated as flat at height 0; x and z were already moved by the Proc
        // steps, and the new height and facing are stored only when that spot is open.
        Vector3 posUpdated = new Vector3(m_Position.x, terrainHeight+m_height, m_Position.z);
        if(Manager.IsOpenPlace(posUpdated))
        {
            m_Position          = posUpdated;
            m_PositionNormal    = direction;
        }
        // The shake adds the same value to x, y and z until m_ImpactFinish passes.
        m_MainModelTransform.position    = m_Position
            + (m_ImpactFinish > Time.time ? new Vector3(m_ImpactFactor, m_ImpactFactor, m_ImpactFactor) : Vector3.zero);

        // Turning the model is skipped while damage-locked, airborne or dead, so knockback and
        // death poses keep their facing.
        m_direction = 0.85f * m_direction + 0.15f * (Quaternion.Euler(0, m_rotation, 0) * Vector3.forward);
        if(RIGIDTYPE.DAMAGED != IsRigid() && !m_floating && !IsDead())
        {   m_MainModelTransform.LookAt(m_direction + posUpdated);   }

        // The shadow follows the center bone on the ground plane, slightly above y 0.
        m_MainModelTransform.localScale = new Vector3(m_BaseScale, m_BaseScale, m_BaseScale);
        if(null != m_MainModelShadow)
        {
            Vector3 centerpos = this.GetCenterPosition();
            m_MainModelShadow.transform.position    = new Vector3(centerpos.x, 0.02f    , centerpos.z);
            m_MainModelShadow.transform.localScale  = m_BaseScaleShadow * Vector3.one;
        }

        // Requests last one tick only; AI and input must issue them again every tick.
        m_TryMove           = false;
        m_TryJump           = false;
        m_TryAttack         = false;
        m_TrySkillCID       = -1;
    }

    /// <summary>
    /// At most one movement branch runs per tick, then the action states (JUMP, ATTACK,
    /// ATTACKSKILL) are handled, and a dead target resets the AI last.
    /// </summary>
    private void ProcAIStatus()
    {
        if(AISTATUS.NONE != m_AIStatus && AISTATUS.IDLE != m_AIStatus)
        {
            if (AISTATUS.INTERVAL == m_AIStatus && null != m_AITarget && IsTargetEnemy(m_AITarget))
            {
                // Keeps a spacing midway between the near and far distances plus the target
                // radius, at least 1; near 4, far 8, radius 1 gives 7. The sidestep angle falls
                // from 80 degrees at contact to 20 at that spacing, turned away from the enemy's
                // side; at distance 3.5 it is 50.
                float minDistance           = Mathf.Max(1.0f, 0.5f * this.AIDistanceFar + 0.5f * this.AIDistanceNear + m_AITarget.GetSizeRadius());
                Vector3 toTarget            = m_AITarget.GetPosition() - this.GetPosition();
                float dist                  = toTarget.magnitude;
                float angle                 = 80 - 60 * Mathf.Clamp01(dist / minDistance);
                bool rightEnemy             = Vector3.Dot(m_AITarget.m_MainModelTransform.right, toTarget) > 0;
                Vector3 hintTargetPosition  = Quaternion.Euler(0, (rightEnemy ? -angle : angle), 0) * toTarget;

                if (minDistance > dist)
                {
                    Vector3 vMoveToDirection = GetPosition() - minDistance * (hintTargetPosition).normalized;

                    Move(vMoveToDirection, false);
                }
            }
            else if (AISTATUS.INTERVAL == m_AIStatus && (null == m_AITarget || !IsTargetEnemy(m_AITarget)))
            {
                // INTERVAL without an enemy target only logs and leaves the status as it is.
                Debug.LogWarning("CLASSID " + this.ClassID + " : AISTATUS.INTERVAL with no enemy target");
            }
            else if(AISTATUS.ESCORT == m_AIStatus && null != PartyHead)
            {
                MoveToPartyPosition();
            }
            else if(AISTATUS.ESCORT == m_AIStatus && null == PartyHead)
            {
                // An escort with no head falls back to IDLE.
                ResetAIStatus();
            }
            else if(AISTATUS.APPROACH == m_AIStatus && null != m_AITarget)
            {
                Vector3 direction   = m_AITarget.GetPosition() - GetPosition();
                // Distance is the gap beyond attack reach (auto-target range or combined radii,
                // whichever is larger). With no open route the character is sent toward the target
                // so pathfinding takes over; otherwise it steps to a point 0.25 past reach when
                // that spot is open. Example: distance 5, reach 2 gives a step of 3.25.
                float distance      = direction.magnitude - Mathf.Max(this.AutotargetDistance, (this.GetSizeRadius() + m_AITarget.GetSizeRadius()));

                if (!Manager.IsOpenRoute(this.GetPosition(), m_AITarget.GetPosition()))
                {   Move(m_AITarget.GetPosition(), false);    }
                else if((distance+0.25f) > 0.1f)
                {
                    Vector3 hintTargetPosition = GetPosition() + (distance + 0.25f) * direction.normalized;
                    if(Manager.IsOpenPlace(hintTargetPosition))
                    {
                        Move(GetPosition() + (distance + 0.25f) * direction.normalized, false);
                    }
                    else
                    {   Move(m_AITarget.GetPosition(), false);    }
                }
            }
            else if (AISTATUS.MOVETO == m_AIStatus && null != m_AITarget)
            {
                // MOVETO heads straight for the target's position through Move's pathfinding.
                Move(m_AITarget.GetPosition(), false);
            }
            else if (AISTATUS.APPROACH == m_AIStatus && (AIBasePosition - GetPosition()).magnitude > 1.0f)
            {   Move(AIBasePosition, false);  }
            else if (AISTATUS.RETURN == m_AIStatus && (AIBasePosition - GetPosition()).magnitude  >  1.0f)
            {   Move(AIBasePosition, false);  }

            // JUMP is one-shot: it falls back to IDLE even when the jump request is refused.
            if (AISTATUS.JUMP == m_AIStatus)
            {
                Jump();
                m_AIStatus      = AISTATUS.IDLE;
            }
            else if (AISTATUS.ATTACK == m_AIStatus)
            {
                // An attack may start with no target, when either side is a building, or with an
                // open route; the status is cleared only once Attack accepts, so a refused attempt
                // is retried next tick.
                bool bAvailableToAttack =
                    (null == m_AITarget || m_AITarget.IsBuilding() || IsBuilding()
                     || Manager.IsOpenRoute(GetPosition(), m_AITarget.GetPosition()) );
                if (bAvailableToAttack && !m_NoSkillDefault)
                {
                    if (RIGIDTYPE.NONE == IsRigid() && null != m_AITarget && !IsBuilding())
                    {
                        LookAt(m_AITarget.GetPosition());
                    }
                    if (Attack())
                    {
                        ResetAIStatus();
                    }
                }
            }
            else if (AISTATUS.ATTACKSKILL == m_AIStatus)
            {
                bool bAvailableToAttack =
                    (null == m_AITarget || m_AITarget.IsBuilding() || IsBuilding()
                     || Manager.IsOpenRoute(GetPosition(), m_AITarget.GetPosition()));
                if (bAvailableToAttack && !m_NoSkillSpecial)
                {
                    if (RIGIDTYPE.NONE == IsRigid() && null != m_AITarget && !IsBuilding())
                    {
                        LookAt(m_AITarget.GetPosition());
                    }
                    // Slots are tried in order and the first accepted one ends the attempt;
                    // indexes beyond the selection length return false.
                    if (SkillSpecialFromDB(0) || SkillSpecialFromDB(1) || SkillSpecialFromDB(2) || SkillSpecialFromDB(3))
                    {
                        ResetAIStatus();
                    }
                }
            }
            // Any order against a dead target is dropped, whatever the state.
            if(null != m_AITarget && m_AITarget.IsDead())
            {
                ResetAIStatus();
            }
        }
    }
    /// <summary>
    /// Runs only while a pathway is active and the character is not rigid. The path point gets the
    /// lane offset turned to the path's heading; a drifted character walks back until within one
    /// step and then snaps on, otherwise it is pinned to the path and progress advances by speed
    /// times MovingSpeedBonus.
    /// </summary>
    private void ProcPathwayTracing()
    {
        if (!IsPathwayFinished() && RIGIDTYPE.NONE == IsRigid())
        {
            Vector3 pos, normal;
            m_PathwaySelected.ComputePosition(m_PathwayProgress, true, out pos, out normal);
            // atan2(z, -x) in degrees minus 90 is the yaw of a vector; plus 90 here gives that yaw
            // turned 180 degrees, the frame the lane offset is applied in.
            float angle     = (180.0f/Mathf.PI)*Mathf.Atan2(normal.z, -normal.x) + 90.0f;
            pos             = pos + (Quaternion.Euler(0, angle, 0) * m_PathwayOffset) * this.GetSizeRadius();
            if (m_PathwayDrifted)
            {
                Vector3 vec = pos - m_Position;
                float dist  = vec.magnitude;
                vec.Normalize();
                if(dist < m_speed)
                {
                    m_PathwayDrifted    = false;
                    m_Position          = pos;
                }
                else
                {
                    m_TryMove                       = true;
                    m_TryMoveHasHintTargetPosition  = false;
                    m_TryMoveDir                    = (180.0f / Mathf.PI) * Mathf.Atan2(vec.z, -vec.x) - 90.0f;
                }
            }
            else
            {
                // Clamping keeps progress within the path so ComputePosition never gets a value
                // past the end.
                m_Position              = pos;
                m_PositionNormal        = normal;
                m_PathwayProgress       = m_PathwayProgress + m_speed * MovingSpeedBonus;
                m_PathwayProgress       = Mathf.Clamp(m_PathwayProgress, 0, m_PathwaySelected.GetLastProgress());
                m_TryMove               = true;
                m_TryMoveHasHintTargetPosition = false;
                m_TryMoveDir            = (180.0f / Mathf.PI) * Mathf.Atan2(normal.z, -normal.x) - 90.0f;
            }
            // Once finished, the path end becomes the AI home point for RETURN and APPROACH.
            if(IsPathwayFinished())
            {
                AIBasePosition      = new Vector3(m_Position.x, 0, m_Position.z);
            }
        }
    }

    /// <summary>
    /// Applies, in order, free ground movement with wall sliding, skill root motion, damage
    /// knockback, a blocked-spot revert, and vertical motion with landing, jumps and air jumps.
    /// </summary>
    private void ProcMotionMovement()
    {
        float deltaTime     = Time.deltaTime;
        float terrainHeight = 0;
        Vector3 direction   = Quaternion.Euler(0, m_rotation, 0) * Vector3.forward;
        Vector3 oldpos      = m_Position;

        //movement by speed and rotation
        if (!IsDead() && 0 != m_speed && RIGIDTYPE.NONE == IsRigid())
        {
            // Only when off the pathway or drifted; on a pathway ProcPathwayTracing sets the
            // position.
            if(m_PathwayDrifted || (IsPathwayFinished()))
            {
                m_Position  = oldpos + m_speed * MovingSpeedBonus * (Quaternion.Euler(0, m_rotation, 0) * Vector3.forward);

                if ((IsPathwayFinished() || (RIGIDTYPE.NONE != IsRigid())) && !Manager.IsOpenPlace(m_Position))
                {
                    float oldrotation = m_rotation;
                    // Snaps the yaw to the nearest multiple of 90 to slide along the wall: 100
                    // gives 90; adding 3600 before the modulo keeps negative yaws positive.
                    m_rotation = (((int)(oldrotation/90.0f+0.5f))*90 + 3600)%360;

                    m_Position = oldpos + m_speed * MovingSpeedBonus * (Quaternion.Euler(0, m_rotation, 0) * Vector3.forward);

                    if (IsPathwayFinished() || (RIGIDTYPE.NONE != IsRigid()))
                    {
                        if (!Manager.IsOpenPlace(m_Position))
                        {
                            // Second try turns one quadrant from the rounded-down yaw, the side
                            // chosen by the flip flag: from 100 with the flag off this gives 0.
                            m_rotation = (((int)(oldrotation / 90.0f) + (m_RotationFlipOnWall ? 1 : -1)) * 90 + 3600) % 360;
                            m_Position = oldpos + m_speed * MovingSpeedBonus * (Quaternion.Euler(0, m_rotation, 0) * Vector3.forward);

                            if (IsPathwayFinished() || (RIGIDTYPE.NONE != IsRigid()))
                            {
                                if (!Manager.IsOpenPlace(m_Position))
                                {
                                    // Third try flips the flag and turns the other way, from 100
                                    // giving 180, and the flag stays flipped for the next block.
                                    m_RotationFlipOnWall = !m_RotationFlipOnWall;
                                    m_rotation = (((int)(oldrotation / 90.0f) - (m_RotationFlipOnWall ? 1 : -1)) * 90 + 3600) % 360;
                                    m_Position = oldpos + m_speed * MovingSpeedBonus * (Quaternion.Euler(0, m_rotation, 0) * Vector3.forward);
                                }
                            }
                        }
                    }
                }

                // A non-positive dot product means the old and new positions lie on opposite sides
                // of the waypoint, so the step would overshoot and the character is placed on it.
                if (m_TryMoveHasHintTargetPosition && Vector3.Dot(oldpos - m_TryMoveTargetPosition, m_Position - m_TryMoveTargetPosition) <= 0.0f)
                {
                    m_Position = m_TryMoveTargetPosition;
                }
            }
        }

        //skill default rigid motion does not contain 'movement'. It does only state rigidity
        if(!IsDead() && RIGIDTYPE.SKILL == IsRigid()) //auto movement when skill is used
        {
            // True when the skill lacks "nomove_nearbytarget" or there is no AI target; with the
            // flag and a target it becomes true only while farther than the combined radii plus
            // 0.25. While true, the skill's root motion below is applied, so flagged skills stop
            // advancing at contact range.
            bool cannotmove_nearbytarget = (0 == this.DB.GetDBInteger(m_PreviousSkillCID, "nomove_nearbytarget") || null == this.AITarget);
            if(!cannotmove_nearbytarget)
            {
                float distance_besentence = (GetCenterPosition() - AITarget.GetCenterPosition()).magnitude;
                if(GetSizeRadius() + AITarget.GetSizeRadius() + 0.25f < distance_besentence)
                {
                    cannotmove_nearbytarget = true;
                }
            }
            if (cannotmove_nearbytarget)
            {
                // Samples the curve between the previous and current normalized progress: length
                // 0.5 s, 0.1 s in, step 0.02 s samples 0.16 to 0.2, then turns the result by the
                // yaw.
                Vector3 movingspeed = m_MainModelMotionEvent.GetMovement((Time.time - deltaTime - m_TimeToRigidStart) / m_TimeToRigidLengthLatest,
                                                                         (Time.time - m_TimeToRigidStart) / m_TimeToRigidLengthLatest, null);
                m_Position += Quaternion.Euler(0, m_rotation, 0) * movingspeed;
            }
        }
        else if(RIGIDTYPE.DAMAGED == IsRigid())
        {
            // Grounded knockback follows the shoving curve times the remaining lock time; airborne
            // knockback uses the full m_RigidSpeed each tick.
            float shovingfactor = 1.0f;
            if(!m_floating)
            {
                shovingfactor = m_MainModelMotionEvent.GetShovingPower((Time.time - deltaTime - m_TimeToRigidStart) / m_TimeToRigidLengthLatest,
                                                                       (Time.time - m_TimeToRigidStart) / m_TimeToRigidLengthLatest, null);
                shovingfactor*= GetRigidDuration(); //IF MULTIPLIER = 1 shoving distance should be : distance = m_RigidSpeed * seconds
            }
            if(m_floating || shovingfactor > 0)
            {
                m_Position -= shovingfactor * m_RigidSpeed * (Quaternion.Euler(0, m_RigidRotation, 0) * Vector3.forward);
                if(m_floating && !Manager.IsOpenPlace(m_Position))
                {
                    if (this.IsDead() || IsPathwayFinished() || (RIGIDTYPE.NONE != IsRigid()))
                    {
                        if(!Manager.IsOpenPlace(m_Position))
                        {
                            // Airborne knockback into a wall bounces: each axis whose grid cell
                            // changed is mirrored, both yaws take the new heading, and the step is
                            // redone from the old position.
                            Vector3 moveable = Quaternion.AngleAxis(m_rotation, Vector3.up) * Vector3.forward;
                            if(Manager.GetGridIndexX(m_Position.x) != Manager.GetGridIndexX(oldpos.x))
                            {   moveable.x = -moveable.x;   }
                            if (Manager.GetGridIndexY(m_Position.z) != Manager.GetGridIndexY(oldpos.z))
                            {   moveable.z = -moveable.z;   }
                            m_rotation = (180.0f/Mathf.PI)*Mathf.Atan2(moveable.z, -moveable.x) -90;
                            m_RigidRotation = m_rotation;
                        }
                    }
                    m_Position = oldpos - shovingfactor * m_RigidSpeed * (Quaternion.Euler(0, m_RigidRotation, 0) * Vector3.forward);
                }
            }
        }

        //collision between an character and a place which is close to it
        if(IsPathwayFinished() || RIGIDTYPE.NONE != IsRigid())
        {
            // Off the pathway or while rigid, a step into a blocked spot is undone completely.
            if(!Manager.IsOpenPlace(m_Position))
            {   m_Position = oldpos;    }
        }

        //up/down movement
        m_height -= m_gravity;
        // Landing: an airborne body bounces back up at half its falling speed (falling 0.3
        // rebounds as -0.15) and settles once not rigid or once the bounce drops under 0.1.
        if(m_height <= terrainHeight+0.01f)
        {
            if(m_floating)
            { m_gravity = -0.5f * m_gravity;    }
            else
            {
                if(-direction.y*m_speed*MovingSpeedBonus*0.75f <= m_gravity)
                {
                    if(direction.y < 0)
                    {   m_gravity = -direction.y*m_speed*MovingSpeedBonus*0.75f;    }
                    else
                    {   m_gravity = -direction.y*m_speed*MovingSpeedBonus*0.75f;    }
                }
            }

            if(RIGIDTYPE.NONE == IsRigid() || Mathf.Abs(m_gravity) < 0.1f)
            {
                m_gravity               = 0;
                m_floating              = false;
                m_floatingJumpCount     = m_MaxJumpCountOnFloating;
            }
            m_height    = terrainHeight;

            // A fresh ground move sets a fixed 0.25 per tick and the requested yaw, with the run
            // animation speed at (0.7 + bonus * 0.7) times the animation multiplier: bonus 1 and
            // multiplier 1 give 1.4. Without a move request, speed, tracing and the gate are
            // cleared.
            if(!IsDead() && RIGIDTYPE.NONE == IsRigid() && m_TryMove)
            {
                m_speed             = 0.25f;
                if(null != m_MainModelAnimation[m_AnimationMovingName])
                {   m_MainModelAnimation[m_AnimationMovingName].speed = (0.7f + MovingSpeedBonus * 0.7f) * AnimationMovingSpeed;   }
                m_rotation          = m_TryMoveDir;
            }
            else
            {
                m_TW.Off(true);
                m_PathNextGateAvailable = false;
                m_speed             = 0;
            }

            // A ground jump is only taken when alive, free to act and not already airborne.
            if(!IsDead() && RIGIDTYPE.NONE == IsRigid() && m_TryJump && !m_floating)
            {
                m_floating          = true;
                m_gravity           = -0.4725f;   //jump height
                m_speed             = m_speed + 0.05f * direction.y;
                this.PlaySoundClip("Sweep01");
            }

            float upHillLimiter = direction.y;
            m_speed             = (1-0.03f*upHillLimiter) * m_speed;
        }
        else
        {
            // In the air the downward speed grows by deltaTime per tick; with a 0.02 s step a jump
            // starting at -0.4725 rises for about 24 ticks.
            m_floating          = true;
            m_gravity           = m_gravity + deltaTime * 1.0f;
            m_speed             = m_speed + deltaTime * 0.01f;

            // An air jump spends one count and caps the downward value at the shown amount, which
            // never weakens a stronger upward one.
            if(RIGIDTYPE.NONE == IsRigid() && m_TryJump && m_floatingJumpCount > 0)
            {
                m_floatingJumpCount--;
                m_gravity       = m_gravity > -0.16899998f ? -0.16899998f : m_gravity; //jump height
                this.PlaySoundClip("Sweep01");
            }
        }
    }

    /// <summary>
    /// When free and alive, first resumes a skill animation that Damage paused, giving it the
    /// remaining time as SKILL rigidity and restoring its yaw; otherwise chooses float, run (also
    /// while recently bumped) or idle, and idle also zeroes speed.
    /// </summary>
    private void ProcMotionResuming()
    {
        if (RIGIDTYPE.NONE == IsRigid() && !IsDead())
        {
            float rigid_duration = m_AnimResume.Resume(m_MainModelAnimation);
            if (rigid_duration > 0)
            {
                ResetRigidDuration(rigid_duration, RIGIDTYPE.SKILL);
                m_rotation = m_AnimResume.rotation;
            }
            else if (m_floating)
            {
                string motionString = "float00";
                if (null != m_MainModelAnimation[motionString] && !m_MainModelAnimation.IsPlaying(motionString))
                {
                    m_MainModelAnimation.CrossFade(motionString, 0.2f);
                }
            }
            else if (m_TryMove || IsCharacterCollided())
            {
                if (null != m_MainModelAnimation[m_AnimationMovingName] && !m_MainModelAnimation.IsPlaying(m_AnimationMovingName))
                {
                    m_MainModelAnimation.CrossFade(m_AnimationMovingName, 0.25f);
                }
            }
            else if (!m_TryMove)
            {
                m_speed = 0;
                if (null != m_MainModelAnimation[m_AnimationIdleName] && !m_MainModelAnimation.IsPlaying(m_AnimationIdleName))
                {
                    m_MainModelAnimation.CrossFade(m_AnimationIdleName, 0.25f);
                }
            }
        }
    }

    /// <summary>
    /// Handles only timed expiry; permanent characters and the already dead skip it.
    /// </summary>
    private void ProcLiveOrDead()
    {
        if (m_alivingduration <= 0 || IsDead())
        {   return; }

        if (TimeAlive + m_alivingduration < Time.time)
        {
            m_StatusHP = 0;
            // TimeDead is stamped once per life, since after a reset TimeAlive is newer than it.
            if (TimeDead <= TimeAlive)
            {
                TimeDead = Time.time;
            }

            PlaySoundClipRandom(DB.GetDBMultiString(ClassID, "dead_sound", ";"));
            m_AnimResume.Cancel();
            AddRigidDuration(2.1f, RIGIDTYPE.DAMAGED);
            string motionString = m_AnimationDieName;
            if (null != m_MainModelAnimation[motionString])
            {
                if (false == m_MainModelAnimation.IsPlaying(motionString))
                {
                    m_MainModelAnimation.Rewind(motionString);
                    m_MainModelAnimation.Play(motionString);
                }
            }
            else
            {
                m_MainModelAnimation.Stop();
            }
            m_RigidSpeed = 0;

            // Each dead-invoke skill fires independently by its chance; since the character is
            // then dead, the early return keeps this from running twice.
            foreach(int key in m_SkillDeadInvoke.Keys)
            {
                if(m_SkillDeadInvoke[key] < UnityEngine.Random.value) { continue; }
                ARPGCharacterManager.InvokeSkill(DB, this, key);
            }
        }
    }

    /// <summary>
    /// Three parts: start the recovery ("_delay") animation at the end of a chain step, start the
    /// next default attack when one was requested, then start a requested special skill.
    /// </summary>
    private void ProcAttack()
    {
        //  1-1. in default attack mode
        bool motiondelaystarted = false;
        // The recovery starts either when a chain is running and no new attack was requested, or
        // when the chain is on its last step. Example: max 3 and count 2 selects attack03_delay.
        if ( (0 <= m_SkillDefaultMotionCount && !m_TryAttack) ||
             (m_SkillDefaultMotionCountMax > 1
              && (m_SkillDefaultMotionCountMax - 1) == (m_SkillDefaultMotionCount%m_SkillDefaultMotionCountMax)) ) // is last attacking motion in sequence
        {
            // m_SkillDefaultMotionDelayingNow keeps the recovery from restarting every tick and
            // lets a new attack interrupt it while still SKILL-rigid.
            if (RIGIDTYPE.NONE == IsRigid() && !m_SkillDefaultMotionDelayingNow && !IsDead())
            {
                string motionstring  = "attack0" + (1 + m_SkillDefaultMotionCount%m_SkillDefaultMotionCountMax) + "_delay";
                if (null != m_MainModelAnimation[motionstring])
                {
                    m_MainModelAnimation[motionstring].speed = this.AttackSpeedBonus;
                    ResetRigidDuration(m_MainModelAnimation[motionstring].length / m_MainModelAnimation[motionstring].speed, RIGIDTYPE.SKILL);
                }

                m_MainModelAnimation.CrossFade(m_MainModelAnimation[motionstring] != null ? motionstring : m_AnimationIdleName, 0.25f);
                m_SkillDefaultMotionDelayingNow = true;
                motiondelaystarted = true;
            }
        }
        // A new default attack is allowed when fully free or while only the recovery animation
        // holds the lock.
        if (!motiondelaystarted && m_TryAttack && (RIGIDTYPE.NONE == IsRigid() || (m_SkillDefaultMotionDelayingNow && RIGIDTYPE.SKILL == IsRigid())))
        {
            if(!IsDead() && !m_NoSkillDefault)
            {
                // At most one attack-invoke skill fires per attack: the first key passing both
                // chance and cooldown, thanks to the break.
                foreach(int key in m_SkillAttackInvoke.Keys)
                {
                    if (m_SkillAttackInvoke[key] < UnityEngine.Random.value || !CoolDown.CheckCoolDown(key))
                        continue;
                    ARPGCharacterManager.InvokeSkill(DB, this, key);
                    float coolTime = DB.GetDBNumber(key, "skillcooldown");
                    CoolDown.SetCoolDown(key, Time.time, coolTime);
                    break;
                }

                // Advances the chain with wraparound: -1 becomes 0 and, with three steps, 2
                // becomes 0 again.
                m_SkillDefaultMotionCount           = (m_SkillDefaultMotionCount + 1) % m_SkillDefaultMotionCountMax;
                m_SkillDefaultMotionDelayingNow     = false;
                m_SkillDefaultInputLatest   = Time.time;
                PlaySoundClipRandom(DB.GetDBMultiString(ClassID, "attack_sound", ";"));

                string motionstring  = "attack0" + (1 + m_SkillDefaultMotionCount%m_SkillDefaultMotionCountMax);
                // The database delay stretches the animation to fit. Length 0.8 and delay 0.4 give
                // a ratio of 2, so speed 2 times AttackSpeedBonus and, at bonus 1, a 0.4 s lock;
                // without the animation the lock is the delay, or 10 s with no delay.
                float delay = DB.GetDBNumber(SkillDefault[m_SkillDefaultMotionCount], "skilldelay");
                float duration = (delay > 0 ? delay : 10.0f);
                if (m_MainModelAnimation[motionstring])
                {
                    float motionratio = (delay > 0 ? m_MainModelAnimation[motionstring].length / delay : 1.0f);
                    m_MainModelAnimation[motionstring].speed = motionratio * this.AttackSpeedBonus;
                    duration = m_MainModelAnimation[motionstring].length / m_MainModelAnimation[motionstring].speed;
                }
                ResetRigidDuration(duration, RIGIDTYPE.SKILL);

                if (0 != DB.GetDBInteger(SkillDefault[m_SkillDefaultMotionCount], "caster_invincible"))
                {   m_invicible_by_skill = Time.time + duration;    }

                m_SkillDefaultCurrentMaxDelay  = Mathf.Max(0.8f, duration+0.3f); //max time to reset attacking animation

                float cooltime = DB.GetDBNumber(SkillDefault[m_SkillDefaultMotionCount], "skillcooldown");
                CoolDown.SetCoolDown(SkillDefault[m_SkillDefaultMotionCount], Time.time, cooltime);

                // When the step has no recovery animation, idle is queued right after the attack.
                if (m_MainModelAnimation[motionstring])
                {
                    m_MainModelAnimation.Rewind(motionstring);
                    m_MainModelAnimation.CrossFade(motionstring, 0.1f);
                    string motionstring_delay = "attack0" + (1 + m_SkillDefaultMotionCount%m_SkillDefaultMotionCountMax) + "_delay";
                    if(null == m_MainModelAnimation[motionstring_delay])
                    {   m_MainModelAnimation.CrossFadeQueued(m_AnimationIdleName, 0.1f);    }
                }
                m_rotation = m_TryAttackDir;
                m_PreviousSkillCID = this.SkillDefault[m_SkillDefaultMotionCount];
            }
        }

        //  2-1. if character is in skill mode
        bool cancancelprevskill = (RIGIDTYPE.SKILL == IsRigid() && 0 != DB.GetDBInteger(m_TrySkillCID, "cancel_skill") && 0 != DB.GetDBInteger(m_PreviousSkillCID, "cancel_by_skill"));
        // A new skill may cut a running one only during SKILL rigidity, when the new skill has
        // "cancel_skill" and the previous one "cancel_by_skill".
        bool canuseskill = (RIGIDTYPE.NONE == IsRigid() || cancancelprevskill);

        if (canuseskill && !IsDead() && 
            m_TrySkillCID != -1 && !m_NoSkillSpecial)
        {
            // A skill the projectile system reports unavailable still gets its cooldown started,
            // but no animation or lock.
            if(!SkillProjectile01.IsSkillAvailable(this.Manager, m_TrySkillCID))
            {
                float cooltime = DB.GetDBNumber(m_TrySkillCID, "skillcooldown");
                CoolDown.SetCoolDown(m_TrySkillCID, Time.time, cooltime);
            }
            else
            {
                // Cutting one skill with another stamps the chain-skill time that
                // HitChainSkillActivated reports for two seconds.
                if(cancancelprevskill)
                {
                    m_HitChainSkillLatest = Time.time;
                }

                // A missing animation name logs a warning and falls back to "skill01".
                string animationstring = DB.GetDBString(m_TrySkillCID, "skillanimation");
                if (string.IsNullOrEmpty(animationstring))
                {
                    Debug.LogWarning("Skill ID " + m_TrySkillCID + " : wrong animation name field - " + animationstring);
                    animationstring = "skill01";
                }

                // Duration is worked out exactly as for default attacks, and idle is queued after
                // the skill animation.
                float delay = DB.GetDBNumber(m_TrySkillCID, "skilldelay");
                float duration = (delay > 0 ? delay : 10.0f);
                if (m_MainModelAnimation[animationstring])
                {
                    float motionratio = (delay > 0 ? m_MainModelAnimation[animationstring].length / delay : 1.0f);
                    m_MainModelAnimation[animationstring].speed = motionratio * this.AttackSpeedBonus;
                    duration = m_MainModelAnimation[animationstring].length / m_MainModelAnimation[animationstring].speed;
                }
                ResetRigidDuration(duration, RIGIDTYPE.SKILL);

                if (0 != DB.GetDBInteger(m_TrySkillCID, "caster_invincible"))
                {   m_invicible_by_skill = Time.time + duration;    }

                float cooltime = DB.GetDBNumber(m_TrySkillCID, "skillcooldown");
                CoolDown.SetCoolDown(m_TrySkillCID, Time.time, cooltime);

                if (m_MainModelAnimation[animationstring])
                {
                    m_MainModelAnimation.Rewind(animationstring);
                    m_MainModelAnimation.CrossFade(animationstring, 0.1f);
                    m_MainModelAnimation.CrossFadeQueued(m_AnimationIdleName, 0.08f);
                }
                m_rotation          = m_TrySkillDir;
                m_PreviousSkillCID  = m_TrySkillCID;
                m_SkillDefaultMotionCount       = -1; //skill made default skill's attack sequence to  be invalidated. initialize default attack sequeunce
                m_SkillDefaultMotionDelayingNow = false;
            }
        }
    }

    //-------------------- battle -------------------------
    bool IsCharacterCollided(float duration = 0.3f)
    {   return (m_HintLatestCharacterCollided + duration >= Time.time); }

    /// <summary>
    /// Hints within 0.25 s of the last one are ignored, so the stored side vector stays steady
    /// while bumping.
    /// </summary>
    public void HintCharacterCollided(Vector3 vec)
    {
        if(IsCharacterCollided(0.25f))
        { return; }
        m_HintLatestCharacterCollided        = Time.time;
        m_HintLatestCharacterCollidedVector  = vec;
    }
    /// <summary>
    /// Steers by raw yaw with no pathfinding; ignored while dead or rigid.
    /// </summary>
    public void Move(float dir)
    {
        if(!IsDead() && RIGIDTYPE.NONE == IsRigid())
        {   m_TryMove = true; m_TryMoveHasHintTargetPosition = false; m_TryMoveDir = dir;
            m_TW.Off(false);
            m_PathNextGateAvailable = false;
        }
    }
    /// <summary>
    /// When bDoNotMoveToCannotReachable is set, a blocked destination is refused. Returns true
    /// whenever the request is accepted, even on a pathway where the direction is left to
    /// ProcPathwayTracing.
    /// </summary>
    public bool Move(Vector3 pos, bool bDoNotMoveToCannotReachable=false)
    {
        if(!IsDead() && RIGIDTYPE.NONE == IsRigid() && (!bDoNotMoveToCannotReachable || Manager.IsOpenPlace(pos)))
        {
            m_TryMoveHasHintTargetPosition = false;
            if (IsPathwayFinished()  || RIGIDTYPE.NONE != IsRigid())
            {
                // if next gate is near and already to go-through section but not used due to bug of NavMesh Pathfinding
                // THEN cancel using next path gate and find another way - it prevents to be stopped at the middle of road
                if (m_PathNextGateAvailable && !Manager.IsEqualGrid(m_PathNextGate, pos)
                    && m_PathNextPrevPosition != GetPosition()
                    && Vector3.Dot(m_PathNextPrevPosition - m_PathNextGate, GetPosition()- m_PathNextGate) <= 0.0f)
                 {
                     m_PathNextGateAvailable = false;
                 }

                // Standing in the gate's grid cell counts as reached and drops it.
                if(m_PathNextGateAvailable && Manager.IsEqualGrid(m_PathNextGate, GetPosition()))
                {
                    m_PathNextGateAvailable = false;
                }
                Vector3 newDirection;
                if (!m_PathNextGateAvailable)
                {
                    // A zero vector from the manager means no gate is needed, and the character
                    // heads straight for the destination.
                    Vector3 nextGate = Manager.GetPathNextGate(this.GetPosition(), pos);
                    if (nextGate.sqrMagnitude > 0)
                    {
                        m_PathNextGateAvailable = true;
                        m_PathNextGate          = nextGate;
                        m_PathNextPrevPosition  = GetPosition();
                        newDirection = (m_PathNextGate - GetPosition()).normalized;
                    }
                    else
                    {
                        newDirection = (pos - GetPosition()).normalized;
                    }
                }
                else
                {
                    newDirection = (m_PathNextGate - GetPosition()).normalized;
                }
                // With a gate, movement snaps onto it instead of overshooting.
                if (m_PathNextGateAvailable)
                {
                    m_TryMoveHasHintTargetPosition = true;
                    m_TryMoveTargetPosition = m_PathNextGate;
                }
                if(!IsCharacterCollided())
                {   m_TryMoveDir = (180.0f / Mathf.PI) * Mathf.Atan2(newDirection.z, -newDirection.x) - 90.0f; }
                else
                {
                    // After a recent bump the heading is turned 45 degrees toward the side the
                    // bump came from: right when its vector points along the right-hand
                    // perpendicular of the heading, left otherwise.
                    Vector3 collisdiretion      = new Vector3(newDirection.z, 0, -newDirection.x);
                    bool tryNearGoInTheRight    = Vector3.Dot(collisdiretion, m_HintLatestCharacterCollidedVector.normalized) > 0;
                    m_TryMoveDir = (180.0f / Mathf.PI) * Mathf.Atan2(newDirection.z, -newDirection.x) - 90.0f
                        + (tryNearGoInTheRight ? 45 : -45);
                }

                m_TW.Set(pos, m_TryMoveDir);
            }

            m_TryMove = true; return true;
        }
        return false;
    }
    /// <summary>
    /// Order below 1 gives twice the combined radii; the four named formations use 1.1 times; all
    /// other values spread by order. Example: order 2, radii 1 and 0.5 gives (2 + 1.1) * 1.5 =
    /// 4.65.
    /// </summary>
    public static float GetPartyInterval(float head_sizeradius, float summon_sizeradius, PARTYFORMATION form, int form_order)
    {
        float interval;
        if (form_order < 1)
        {
            interval = 2 * (head_sizeradius + summon_sizeradius);
        }
        else if (form == PARTYFORMATION.speculation)
        {
            interval = 1.1f * (head_sizeradius + summon_sizeradius);
        }
        else if (form == PARTYFORMATION.lifeguard)
        {
            interval = 1.1f * (head_sizeradius + summon_sizeradius);
        }
        else if (form == PARTYFORMATION.triangle)
        {
            interval = 1.1f * (head_sizeradius + summon_sizeradius);
        }
        else if (form == PARTYFORMATION.spear)
        {
            interval = 1.1f * (head_sizeradius + summon_sizeradius);
        }
        else
        {
            interval = (form_order * 1.0f + 1.1f) * (head_sizeradius + summon_sizeradius);
        }
        return interval;
    }
    /// <summary>
    /// Slots are placed at the interval around the head by formation. order % 3 - 1 picks the side:
    /// orders 1, 2 and 3 give 0, +1 and -1, so speculation puts followers behind at 180, 110 and
    /// 250 degrees from the head's yaw, lifeguard the same offsets in front; triangle and spear use
    /// 120-degree steps.
    /// </summary>
    public static Vector3 GetPartyPosition(Character01 head, float summon_sizeradius, Vector3 summon_position, int form_order)
    {
        PARTYFORMATION form = head.PartyType;
        float interval = GetPartyInterval(head.GetSizeRadius(), summon_sizeradius, form, form_order);
        Vector3 targetpos;

        // Order below 1 keeps the follower's current bearing from the head and only fixes the
        // distance.
        if (form_order < 1)
        {
            Vector3 vec = interval * (summon_position - head.GetPosition()).normalized;
            targetpos = head.GetPosition() + vec;
        }
        else if (form == PARTYFORMATION.speculation)
        {
            float angle = head.GetRotation() + 180.0f - (form_order % 3 + 1 - 2) * 70;
            Vector3 vec = Quaternion.Euler(0, angle, 0) * (interval * Vector3.forward);
            targetpos = head.GetPosition() + vec;
        }
        else if (form == PARTYFORMATION.lifeguard)
        {
            float angle = head.GetRotation() + (form_order % 3 + 1 - 2) * 70;    // +- 70 degree each
            Vector3 vec = Quaternion.Euler(0, angle, 0) * (interval * Vector3.forward);
            targetpos = head.GetPosition() + vec;
        }
        else if (form == PARTYFORMATION.triangle)
        {
            float angle = head.GetRotation() + 180.0f - (form_order % 3 + 1 - 2) * 120;
            Vector3 vec = Quaternion.Euler(0, angle, 0) * (interval * Vector3.forward);
            targetpos = head.GetPosition() + vec;
        }
        else if (form == PARTYFORMATION.spear)
        {
            float angle = head.GetRotation() + (form_order % 3 + 1 - 2) * 120;   // +- 120 degree each
            Vector3 vec = Quaternion.Euler(0, angle, 0) * (interval * Vector3.forward);
            targetpos = head.GetPosition() + vec;
        }
        else
        {
            // Any other formation lines followers up straight behind the head, farther for higher
            // orders.
            float angle = head.GetRotation() + 180.0f;
            Vector3 vec = Quaternion.Euler(0, angle, 0) * (interval * Vector3.forward);
            targetpos = head.GetPosition() + vec;
        }
        return targetpos;
    }
    /// <summary>
    /// Moves only when more than 0.5 from its slot. If the follower is over 120 degrees around the
    /// head from its slot, it detours past the head, turning the slot vector -70 or +50 degrees by
    /// which side of the head the slot is on.
    /// </summary>
    public void MoveToPartyPosition()
    {
        PARTYFORMATION form = this.PartyHead.PartyType;
        float interval = GetPartyInterval(PartyHead.GetSizeRadius(), GetSizeRadius(), form, PartyOrder);
        Vector3 targetpos = GetPartyPosition(PartyHead, this.GetSizeRadius(), this.GetPosition(), this.PartyOrder);

        if((GetPosition() - targetpos).magnitude > 0.5f)
        {
            Vector3 targetvec = targetpos - PartyHead.GetPosition();
            Vector3 curvec = GetPosition() - PartyHead.GetPosition();
            bool hintcanmove = false;
            if (Vector3.Dot(curvec.normalized, targetvec.normalized) < -0.5f)
            {
                if (Vector3.Dot(targetvec.normalized, PartyHead.GetTransform().right) < 0.0f)
                {
                    hintcanmove = this.Move(PartyHead.GetPosition() + Quaternion.Euler(0, -70, 0) * targetvec, true);
                }
                else
                {
                    hintcanmove = this.Move(PartyHead.GetPosition() + Quaternion.Euler(0, 50, 0) * targetvec, true);
                }
            }
            else
            {
                hintcanmove = this.Move(targetpos, true);
            }

            // When the slot cannot be reached, the follower heads for its AI target instead, but
            // only when farther than 1.5 intervals from it.
            if(!hintcanmove)
            {
                targetpos = m_AITarget.GetPosition();
                if ((GetPosition() - targetpos).magnitude > interval * 1.5f)
                {
                    this.Move(targetpos, true);
                }
            }
        }
    }
    /// <summary>
    /// Passing the character itself clears the head, making it a leader.
    /// </summary>
    public void SetBattleFormationOrder(Character01 follow_target, int formOrder)
    {
        this.PartyHead  = (follow_target != this ? follow_target : null);
        this.PartyOrder = formOrder;
    }
    /// <summary>
    /// The lane offset comes from the path's UnitIncrementalIndex modulo 5, giving side offsets 0,
    /// -0.5, 0.25, -0.25 and 0.5 radii. A negative progress keeps the current progress.
    /// </summary>
    public void SetPathway(bool bUsePathway, TestPathwayCarrier path=null, float progress=-1)
    {
        m_MoveToPathway         = bUsePathway;
        m_PathwaySelected       = path;
        if(null != m_PathwaySelected)
        {
            int dx = m_PathwaySelected.UnitIncrementalIndex;
            switch (dx%5)
            {
                default:
                case 0:     m_PathwayOffset = new Vector3( 0.0f, 0.0f, 0); break;
                case 1:     m_PathwayOffset = new Vector3(-0.5f, 0.0f, 0); break;
                case 2:     m_PathwayOffset = new Vector3( 0.25f, 0.0f, 0); break;
                case 3:     m_PathwayOffset = new Vector3(-0.25f, 0.0f, 0); break;
                case 4:     m_PathwayOffset = new Vector3( 0.5f, 0.0f, 0); break;
            }
        }
        else
        {   m_PathwayOffset = Vector3.zero; }
        if(progress >= 0)
        {m_PathwayProgress        = progress;}
    }

    /// <summary>
    /// Needs a pathway set; snaps position, facing and transforms at once to the current progress
    /// without waiting for FixedUpdate.
    /// </summary>
    public void ResetPathwayProgress()
    {
        Vector3 endpos, enddirection;
        m_PathwaySelected.ComputePosition(m_PathwayProgress, true, out endpos, out enddirection);
        m_direction         = enddirection;
        m_PositionNormal    = enddirection;
        m_rotation = (180.0f / Mathf.PI) * Mathf.Atan2(enddirection.z, -enddirection.x) - 90.0f;
        m_Position          = endpos
            + (Quaternion.Euler(0, m_rotation, 0) * (m_PathwayOffset) ) * this.GetSizeRadius();

        m_MainModelTransform.position   = m_Position;
        m_MainModelTransform.rotation   = Quaternion.Euler(0, m_rotation, 0);
        if(null != m_MainModelShadow)
        {   m_MainModelShadow.transform.position = m_Position;  }
    }

    /// <summary>
    /// No active pathway counts as finished; otherwise 99 percent of the last progress does, so a
    /// path ending at 200 finishes at 198.
    /// </summary>
    public bool IsPathwayFinished()
    {
        return (!m_MoveToPathway || m_PathwayProgress >= (m_PathwaySelected.GetLastProgress() * 0.99f));
    }

    public bool IsUsingPathway()
    {   return m_MoveToPathway; }

    /// <summary>
    /// Airborne jumps are accepted only while air jumps remain; the request is taken up in
    /// ProcMotionMovement.
    /// </summary>
    public bool Jump()
    {
        if(!IsDead() && RIGIDTYPE.NONE == IsRigid() && (!m_floating || m_floatingJumpCount > 0))
        {   m_TryJump = true;
            m_TW.Off(false);
            m_PathNextGateAvailable = false;
            return true;
        }
        return false;
    }

    public bool IsAttackAvailable()
    {
        // Besides answering, this resets an expired chain, so the next step checked is the first
        // one.
        if (Time.time - m_SkillDefaultInputLatest > m_SkillDefaultCurrentMaxDelay)
        {   m_SkillDefaultMotionCount = -1; }

        // Checks the cooldown of the next chain step, clamped to the last entry: at count 2 of 3
        // it checks entry 2.
        if (!IsDead() && CoolDown.CheckCoolDown(SkillDefault[Mathf.Clamp(m_SkillDefaultMotionCount+1, 0, m_SkillDefaultMotionCountMax-1)])) { return true; }
        return false;
    }
    /// <summary>
    /// Same expiry rule and clamped index as IsAttackAvailable, returning the id instead of the
    /// cooldown answer.
    /// </summary>
    public int GetNextAttackSkillID()
    {
        if (Time.time - m_SkillDefaultInputLatest > m_SkillDefaultCurrentMaxDelay)
        {   m_SkillDefaultMotionCount = -1; }

        return SkillDefault[Mathf.Clamp(m_SkillDefaultMotionCount+1, 0, m_SkillDefaultMotionCountMax-1)];
    }

    public bool Attack()
    {   return Attack(m_rotation);  }

    /// <summary>
    /// Refuses while dead, damage-locked, during a skill other than the recovery animation, or when
    /// the next step is cooling down. A yaw of -100000 or lower means "keep the current facing",
    /// which the default -999999 used by the skill calls relies on.
    /// </summary>
    public bool Attack(float rotation)
    {
        if (!BattleStance)
        {
            SetCharacterBattleStance(true);
        }
        m_BattleStanceChangedLatest = Time.time;

        if (Time.time - m_SkillDefaultInputLatest > m_SkillDefaultCurrentMaxDelay)
        {   m_SkillDefaultMotionCount = -1; }

        if(!IsDead())
        {
            if(RIGIDTYPE.NONE == IsRigid() || (RIGIDTYPE.SKILL == IsRigid() && m_SkillDefaultMotionDelayingNow))
            {
                if (CoolDown.CheckCoolDown(SkillDefault[Mathf.Clamp(m_SkillDefaultMotionCount + 1, 0, m_SkillDefaultMotionCountMax - 1)]))
                {
                    m_TryAttack = true;
                    if(rotation <= -100000)
                    { m_TryAttackDir = m_rotation;  }
                    else
                    { m_TryAttackDir = rotation; }

                    //skill effect for caster
                    string casteffectstring = (this.SkillDefault.Length > m_SkillDefaultMotionCount + 1 ? DB.GetDBString(this.SkillDefault[m_SkillDefaultMotionCount + 1], "casteffect") : string.Empty);
                    if (null != casteffectstring && casteffectstring.Length > 0)
                    {
                        AREffect.CreateInstance(casteffectstring, GetCenterPosition(), m_TryAttackDir);
                    }

                    //tracing destroy
                    m_TW.Off(true);
                    m_PathNextGateAvailable = false;

                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// An index beyond the selection returns false instead of throwing.
    /// </summary>
    public bool SkillSpecialFromDB(int skillidx, float rotation = -999999)
    {
        if (skillidx >= SkillSpecialSelection.Length)
        {   return false;   }

        int skillid = SkillSpecialSelection[skillidx];
        return (SkillFromSelection(skillid, rotation));
    }

    /// <summary>
    /// Normally requires no rigidity; if this skill has "cancel_skill" and the last one
    /// "cancel_by_skill", SKILL rigidity is allowed too, though damage still blocks. Only records
    /// the request; ProcAttack starts it next and checks the cancel rule again.
    /// </summary>
    public bool SkillFromSelection(int skillid, float rotation=-999999)
    {
        if (!BattleStance)
        {
            SetCharacterBattleStance(true);
        }
        m_BattleStanceChangedLatest = Time.time;

        int hintSkillCID        = skillid;
        bool cannotusermnow     = (RIGIDTYPE.NONE != IsRigid());

        bool cancancelprevskill = (0 != DB.GetDBInteger(hintSkillCID, "cancel_skill") && 0 != DB.GetDBInteger(m_PreviousSkillCID, "cancel_by_skill"));
        if(cancancelprevskill)
        {
            cannotusermnow      = !(RIGIDTYPE.SKILL == IsRigid() || RIGIDTYPE.NONE == IsRigid());
        }

        if (!IsDead() && !cannotusermnow && CoolDown.CheckCoolDown(hintSkillCID) && 0 < hintSkillCID)
        {
            m_TrySkillCID    = hintSkillCID;
            if (rotation <= -100000)
            {   m_TrySkillDir = m_rotation;   }
            else
            {   m_TrySkillDir = rotation;   }

            //skill effect
            string casteffectstring = DB.GetDBString(hintSkillCID, "casteffect");
            if (null != casteffectstring && casteffectstring.Length > 0)
            {
                AREffect.CreateInstance(casteffectstring, GetCenterPosition(), m_TrySkillDir);
            }

            //tracing destroy
            m_TW.Off(true);
            m_PathNextGateAvailable = false;

            return true;
        }
        return false;
    }

    //animation -- double attack and so on
    public bool DoAnimation(string motion, float duration=0, bool bRigid=true, bool bForce=true)
    {
        m_AnimResume.Cancel();
        float rigidDuration = 0;
        if (null != m_MainModelAnimation[motion] && bForce)
        {   m_MainModelAnimation.Stop();
            m_MainModelAnimation.Rewind(motion);
            rigidDuration = m_MainModelAnimation[motion].length/m_MainModelAnimation[motion].speed;
        }
        if (null != m_MainModelAnimation[motion])
        {
            m_MainModelAnimation.Play(motion);
        }

        if (bRigid)
        {   ResetRigidDuration((duration > 0 ? duration : rigidDuration), RIGIDTYPE.DAMAGED);   }
        return true;
    }

    /// <summary>
    /// Kill-invoke skills fire independently by their chances; then the combo grows, resetting
    /// first when more than a second passed since the last hit.
    /// </summary>
    public void Hit(int TargetID, int SkillClassID, bool isTargetDeadByCurrentAttack)
    {
        //invoke
        if(isTargetDeadByCurrentAttack)
        {
            foreach(int key in m_SkillKillInvoke.Keys)
            {
                if(m_SkillKillInvoke[key] < UnityEngine.Random.value) { continue; }
                ARPGCharacterManager.InvokeSkill(DB, this, key);
            }
        }

        //reset combo count if chain / combo is interrupted
        if(this.HitComboLatest + 1 < Time.time)
        {
            m_HitComboCount     = 0;
            m_HitAerialLatest   = 0;
            m_HitFinishLatest   = 0;
            m_HitChainSkillLatest   = 0;
            m_HitEffectLatest   = 0;
        }

        //increase combo count by 1
        m_HitComboCount     += 1;
        HitComboLatest      = Time.time;
        if (m_HitComboCount == 3)
        {
            HitComboStarted = Time.time;
        }

        //special combo appearance when target is airborne or is dead
        Character01 c       = Manager.GetCharacter(TargetID);
        // The target's state at hit time sets the aerial and finishing stamps.
        if(null != c && c.m_floating)
        {   m_HitAerialLatest       = Time.time;    }
        if(null != c && c.IsDead())
        {   m_HitFinishLatest       = Time.time;    }
    }

    /// <summary>
    /// Only stamps the time HitEffectActivated reports for two seconds.
    /// </summary>
    public void HitChainedSkill(int SkillClassID)
    {
        m_HitEffectLatest           = Time.time;
    }

    /// <summary>
    /// Shows the "avoid" text panel two units above the character.
    /// </summary>
    public void MissDamage(float dir, int DamageSkillID)
    {
        ARPGTextMesh.AddTextPanelEffect("avoid", Time.time, 0.6f, new Vector3(0.0f, 2.0f, 0.0f), this.GetTransform());
    }

    /// <summary>
    /// Each skill factor is a percent scaled by the character's own factor: baserigid 100 (1.0)
    /// with rigidfactor 50 gives 0.5. When airborne, the stronger of the two aerial factors
    /// applies.
    /// </summary>
    public void Damage(float point, float dir, int DamageSkillID) // successed to damage
    {
        bool bPowerATK              = (0 != DB.GetDBNumber(DamageSkillID, "ispoweratk"));
        float rigid_factor          = m_baserigidfactor   * DB.GetDBNumber(DamageSkillID, "rigidfactor") / 100.0f;
        float shoving_factor        = m_beshovingfactor   * DB.GetDBNumber(DamageSkillID, "shovingfactor") / 100.0f;
        float aerial_factor         = m_getfloatingfactor * DB.GetDBNumber(DamageSkillID, "aerialfactor") / 100.0f;
        float add_aerial_factor     = m_getfloatingfactor * DB.GetDBNumber(DamageSkillID, "additional_aerialfactor") / 100.0f;

        if(m_floating)
        {   aerial_factor = Mathf.Max(aerial_factor, add_aerial_factor);    }

        float oldHitPoint   = m_StatusHP;
        m_StatusHP          -= point;
        // True only when this hit takes HP from positive to zero or below, so later hits on a dead
        // body are not counted as kills.
        bool bIsDeadByHit   = (oldHitPoint > 0 && m_StatusHP <= 0);
        TimeDamagedLatest   = Time.time;
        m_TW.Off(true);
        m_PathNextGateAvailable = false;

        if(m_StatusHP > 0)
        {
            m_MainModelChar.SwapMaterial(0.2f, Color.white, ARMaterialSwap.TYPE.CE, 0.7f);
            PlaySoundClipRandom(DB.GetDBMultiString(ClassID, "blow_sound", ";"));

            // Interrupting a skill in motion shows "black_out" over the head when the hit is a
            // power attack or the skill is not a default attack.
            if(0 < rigid_factor && RIGIDTYPE.SKILL == IsRigid())
            {
                if(bPowerATK || !Contains(SkillDefault, m_PreviousSkillCID))
                {
                    ARPGTextMesh.AddTextPanelEffect("black_out", Time.time, 0.6f, new Vector3(0.0f, 0.0f, 0.0f), this.GetHeadTransform());
                }
            }

            // A normal hit, or any hit on a building: the running skill animation is paused for
            // later resumption, then damage02 plays when launched and available, else damage01.
            if(!bPowerATK || m_isbuilding)
            {
                string motionString = "damage02";
                if((!m_floating && aerial_factor <= 0) || null == m_MainModelAnimation[motionString])
                {   motionString = "damage01";  }
                if(0 < rigid_factor)
                {
                    if (RIGIDTYPE.SKILL == IsRigid())
                    {   m_AnimResume.Pause(m_MainModelAnimation, GetRigidDuration());   }
                    if (null != m_MainModelAnimation[motionString])
                    {
                        m_MainModelAnimation.Rewind(motionString);
                        m_MainModelAnimation.Play(motionString);
                    }
                    else
                    {   m_MainModelAnimation.Stop();    }
                    // The lock adds 0.25 when a skill was interrupted: factor 1 in a skill gives
                    // 1.05 s, and since the type changes from SKILL it replaces the old lock.
                    AddRigidDuration((0.8f + (RIGIDTYPE.SKILL == IsRigid() ? 0.25f : 0.0f)) * rigid_factor, RIGIDTYPE.DAMAGED);
                }

                // Any effect marks the character as knocked off its path; shove speed is 0.04 per
                // unit of factor per tick, and a positive aerial factor launches upward by 0.2 per
                // unit.
                if(0 < rigid_factor || 0 != shoving_factor || 0 < aerial_factor)
                {
                    m_PathwayDrifted    = true;
                    m_RigidSpeed        = 0.04f * shoving_factor;
                    if (0 < aerial_factor)
                    {   m_gravity           = -0.2f * aerial_factor;    }
                }

                // A standing target turns to the hit direction; the shove uses it only when
                // shoving is nonzero, and buildings ignore both.
                if( (0 < rigid_factor) && (0 != shoving_factor) && (false == m_isbuilding) )
                {
                    if(0 == m_speed)
                    {   m_rotation = dir;    }
                    if(0 != shoving_factor)
                    {   m_RigidRotation = dir;   }
                }

            }
            else
            {
                //  - pending current sequence motion
                m_SkillDefaultMotionCount       = -1; //hit during skill motion - skill attack motion must be interrupted

                // A power attack cancels the chain and does not pause the skill, so the
                // interrupted skill is not resumed; its lock is longer, factor plus 0.4 s if a
                // skill was interrupted.
                string motionString = "damage02";
                if (null == m_MainModelAnimation[motionString])
                {   motionString = "damage01";  }
                if(0 < rigid_factor)
                {
                    if (null != m_MainModelAnimation[motionString])
                    {   m_MainModelAnimation.Rewind(motionString);
                        m_MainModelAnimation.Play(motionString);    }
                    else if(RIGIDTYPE.DAMAGED != IsRigid())
                    {   m_MainModelAnimation.Stop();    }
                    AddRigidDuration(1.0f * rigid_factor + (RIGIDTYPE.SKILL == IsRigid() ? 0.4f : 0.0f), RIGIDTYPE.DAMAGED);
                }

                if(0 < rigid_factor || 0 != shoving_factor || 0 < aerial_factor)
                {
                    m_PathwayDrifted    = true;
                    m_RigidSpeed        = 0.04f * shoving_factor;
                    if (0 < aerial_factor)
                    {   m_gravity           = -0.2f * aerial_factor;    }
                }

                // Unlike the normal branch, a power attack turns even a building toward the hit.
                if(0 < rigid_factor || (0 != shoving_factor) || (0 < aerial_factor) || bPowerATK)
                {
                    if (0 == m_speed)
                    {   m_rotation = dir;    }
                    if(0 != shoving_factor)
                    {   m_RigidRotation = dir;   }
                }
            }

            // Every defense-invoke skill passing chance and cooldown fires, with no limit of one
            // as in attacks.
            foreach(int key in m_SkillDefenseInvoke.Keys)
            {
                if (m_SkillDefenseInvoke[key] < UnityEngine.Random.value || !CoolDown.CheckCoolDown(key))
                    continue;
                ARPGCharacterManager.InvokeSkill(DB, this, key);
                float coolTime = DB.GetDBNumber(key, "skillcooldown");
                CoolDown.SetCoolDown(key, Time.time, coolTime);
            }

            //AI gives up - needs something to do again
            m_AIStatus      = AISTATUS.NONE;
            m_AIFinish      = 0;
        }
        else if(bIsDeadByHit || Type != CHARTYPE.hero)
        {
            // Reached when this hit killed, or when a non-hero already at zero is hit again; a
            // downed hero only has HP held at zero.
            m_StatusHP                                                      = 0;
            if(TimeDead <= TimeAlive)
            {
                TimeDead = Time.time;
            }

            //dead motion
            m_MainModelChar.SwapMaterial(0.4f, Color.white, ARMaterialSwap.TYPE.CE, 0.7f);
            // The death sound and death animation restart only for the killing hit; the die
            // animation falls back to damage02.
            if(bIsDeadByHit)
            {   PlaySoundClipRandom(DB.GetDBMultiString(ClassID, "dead_sound", ";"));    }
            m_AnimResume.Cancel();
            if (!bPowerATK || m_isbuilding)
            {
                AddRigidDuration(2.1f, RIGIDTYPE.DAMAGED);
                string motionString = m_AnimationDieName;
                if (null == m_MainModelAnimation[motionString])
                {   motionString = "damage02";   }
                if (null != m_MainModelAnimation[motionString])
                {
                    if(!m_MainModelAnimation.IsPlaying(motionString) && bIsDeadByHit)
                    {
                        m_MainModelAnimation.Rewind(motionString);
                        m_MainModelAnimation.Play(motionString);
                    }
                }
                else
                {   m_MainModelAnimation.Stop();    }

                m_PathwayDrifted    = true;
                m_RigidSpeed        = 0.04f * shoving_factor;
                if(0 < rigid_factor && 0 != shoving_factor)
                {   m_RigidRotation = dir;   }
                if (0 < aerial_factor)
                {   m_gravity           = -0.2f * aerial_factor;    }
            }
            else
            {
                // Power-attack deaths are pushed at 0.05 per unit of shove instead of 0.04.
                AddRigidDuration(2.1f, RIGIDTYPE.DAMAGED);
                string motionString = m_AnimationDieName;
                if (null == m_MainModelAnimation[motionString])
                {   motionString = "damage02";   }
                if (null != m_MainModelAnimation[motionString])
                {
                    if(!m_MainModelAnimation.IsPlaying(motionString) && bIsDeadByHit)
                    {
                        m_MainModelAnimation.Rewind(motionString);
                        m_MainModelAnimation.Play(motionString);
                    }
                }
                else
                {   m_MainModelAnimation.Stop();    }

                m_PathwayDrifted    = true;
                m_RigidSpeed        = 0.05f * shoving_factor;
                if(0 < rigid_factor && 0 != shoving_factor)
                {   m_RigidRotation = dir;   }
                if (0 < aerial_factor)
                {   m_gravity           = -0.2f * aerial_factor;    }
            }
            if(bIsDeadByHit)
            {
                foreach(int key in m_SkillDeadInvoke.Keys)
                {
                    if(m_SkillDeadInvoke[key] < UnityEngine.Random.value) { continue; }
                    ARPGCharacterManager.InvokeSkill(DB, this, key);
                }
            }
        }
        else
        {
            m_StatusHP = 0;
        }

        // Every hit, fatal or not, starts the half-second shake.
        m_ImpactFactor      = 0.045f;
        m_ImpactFinish      = Time.time+0.5f;
    }

    /// <summary>
    /// Dead characters cannot be healed; HP is clamped to 0..MaxHitPoint.
    /// </summary>
    public bool Heal(float point)
    {
        if(IsDead())
        {   return false;    }
        m_StatusHP  = Mathf.Clamp(m_StatusHP + point, 0, MaxHitPoint);
        return true;
    }

    /// <summary>
    /// Sets the finish time to now so SetAIStatus accepts the next order immediately.
    /// </summary>
    public void ResetAIStatus()
    {
        m_AIStatus                      = AISTATUS.IDLE;
        m_AIFinish                      = Time.time;
        m_AITarget                      = null;
        m_PathNextGateAvailable         = false;
    }
    /// <summary>
    /// Ignored while dead or while the current order still runs. The cached gate survives only for
    /// APPROACH and MOVETO, which reuse it.
    /// </summary>
    public void SetAIStatus(AISTATUS status, float duration, Character01 target)
    {
        if(IsDead() || m_AIFinish > Time.time)
        {   return; }
        if(AISTATUS.APPROACH != status && AISTATUS.MOVETO != status)
        {   m_PathNextGateAvailable = false;    }

        m_AIStatus                      = status;
        m_AIFinish                      = Time.time+duration;
        m_AITarget                      = target;
    }
    /// <summary>
    /// True once the order's time is up or there is no order.
    /// </summary>
    public bool IsAIFinished()
    {   return (Time.time > m_AIFinish || AISTATUS.NONE == m_AIStatus); }

    //utilitiies
    public float GetSizeRadius()
    {
        return m_SizeRadius;
    }

    public bool IsInvinciblePermanently()
    {   return m_invincible;    }

    /// <summary>
    /// Any of permanent invincibility, a status effect or a casting skill's window makes the
    /// character invincible.
    /// </summary>
    public bool IsInvincible()
    {   return (m_invincible || Manager.GetCharacterStatusEffect(ID).invincible || m_invicible_by_skill > Time.time);    }

    public bool IsBuilding()
    {   return m_isbuilding;    }

    public bool CanAttackOnPathway()
    {   return m_attackonpathway;   }

    public bool IsMovable()
    {   return m_basemovespeed > 0; }

    public float GetBaseSpeed()
    {   return m_basemovespeed; }
    
    public float GetRepulsionFactor()
    {   return m_repulsionfactor;}

    public bool IsTargetAlly(Character01 target)
    {   return Manager.IsRelatedAsAlly(this, target);   }
    public bool IsTargetEnemy(Character01 target)
    {   return Manager.IsRelatedAsEnemy(this, target);  }

    //for information
    public Transform GetTransform()
    {
        return m_MainModelTransform;
    }
    public Transform GetCenterTransform()
    {
        return m_MainModelTransformCenter;
    }
    public Transform GetHeadTransform()
    {
        return m_MainModelTransformHead;
    }
    /// <summary>
    /// Moves only the logical position; the model follows at the next FixedUpdate, and tracing and
    /// the gate are dropped.
    /// </summary>
    public void ResetPosition(Vector3 pos)
    {
        m_Position = pos;
        m_TW.Off(false);
        m_PathNextGateAvailable = false;
    }
    /// <summary>
    /// Shifts by vec only when the result is an open place; returns whether it moved.
    /// </summary>
    public bool ModifyPosition(Vector3 vec)
    {
        if(Manager.IsOpenPlace(m_Position+vec))
        {   ResetPosition(m_Position+vec); return true;   }
        return false;
    }
    public void LookAt(Vector3 pos)
    {
        Vector3 lookvec = (m_Position - pos).normalized;
        // The vector points from pos to the character, and +90 yields its yaw turned 180 degrees,
        // which is the yaw facing pos.
        SetRotation((180.0f/Mathf.PI)*Mathf.Atan2(lookvec.z, -lookvec.x) + 90.0f);
    }
    public void SetRotation(float rot)
    {
        m_rotation = rot;
    }
    public Vector3 GetDirection()
    {
        return m_PositionNormal;
    }
    public Vector3 GetPosition()
    {
        return m_Position;
    }
    public Vector3 GetCenterPosition()
    {
        return m_MainModelTransformCenter.position;
    }
    public float GetSpeed()
    {
        return m_speed;
    }
    /// <summary>
    /// Airborne always counts as moving; on the ground, speed under 0.01 counts as standing.
    /// </summary>
    public bool IsMoving()
    {   return (!(Mathf.Abs(m_speed) < 0.01f && !m_floating)); }
    public bool IsUsingTracingWall()
    {   return (m_TW.IsWorking());  }

    public RIGIDTYPE IsRigid()
    {
        return (m_TimeToRigid > Time.time ? m_RigidType : RIGIDTYPE.NONE);
    }
    public float GetRigidDuration()
    {
        return m_TimeToRigid - Time.time;
    }

    /// <summary>
    /// Overwrites type and timing; with the defaults it ends rigidity at once.
    /// </summary>
    public void ResetRigidDuration(float duration = 0, RIGIDTYPE type = RIGIDTYPE.NONE)
    {
        m_RigidType         = type;
        m_TimeToRigid       = Time.time + duration;
        m_TimeToRigidStart  = Time.time;
        m_TimeToRigidLengthLatest = duration;
    }
    /// <summary>
    /// The same type keeps the later end: DAMAGED ending at 5.0, adding 0.3 at 4.5 stays 5.0,
    /// adding 1.0 gives 5.5. A different type replaces the lock. Start and length always reset, so
    /// the knockback curve restarts.
    /// </summary>
    public void AddRigidDuration(float duration, RIGIDTYPE type)
    {
        if(m_RigidType == type)
        {   m_TimeToRigid   = Mathf.Max(m_TimeToRigid, Time.time + duration);   }
        else
        {   m_TimeToRigid   = Time.time + duration; }
        m_RigidType         = type;

        m_TimeToRigidStart  = Time.time;
        m_TimeToRigidLengthLatest = duration;
    }

    //status
    public bool IsDead() {  return (m_StatusHP <= 0);   }
    public float GetScale() {   return m_BaseScale;   }
    public float GetRotation() {   return m_rotation;   }

    //sound playing
    public void PlaySoundClip(string str)
    {
        // Skipped for empty names, when the global sound option is off, or while the model is
        // hidden; plays on the model's AudioSource added in CreateCharacter.
        if(null == str || str.Length <= 0 || !SceneLobby03.OptionUseSound)
        { return; }
        if(!m_MainModelActive)
        {   return; }
        ARSound.Play(m_MainModel.GetComponent<AudioSource>(), str, 1.0f);
    }
    public void PlaySoundClipRandom(string[] soundList)
    {
        if(null == soundList || soundList.Length <= 0)
        { return; }

        // Scaling by 0.99999 keeps the index below the length even when Random.value is 1.0: three
        // entries give at most 2.
        int idx = (int)(UnityEngine.Random.value * soundList.Length * 0.99999f);
        if (null != soundList[idx] && soundList[idx].Length > 0)
        {   PlaySoundClip(soundList[idx]); }
        else
        {   Debug.Log(idx);    }
    }

    //character transform finder
    public static Transform FindTransform(Transform[] tr_list, string name)
    {
        // Returns the first transform whose name compares equal by string.Compare, case-sensitive.
        if (null == name)
        { return null; }

        for (int i = 0; i < tr_list.Length; i++)
        {
            if (0 == string.Compare(tr_list[i].name, name))
            {
                return tr_list[i];
            }
        }
        return null;
    }
    public static Transform FindTransform(Transform p, string name)
    {
        if (null == name)
        { return null; }

        // GetComponentsInChildren includes the parent itself, so the root name can match too.
        Transform[] tr_list = p.GetComponentsInChildren<Transform>();
        return Character01.FindTransform(tr_list, name);
    }
    /// <summary>
    /// Transforms are the outer loop, so the earliest transform in hierarchy order that matches any
    /// name wins, not the first name in the list.
    /// </summary>
    public static Transform FindTransform(Transform[] tr_list, string[] name_list)
    {
        for (int i = 0; i < tr_list.Length; i++)
        {
            string check = tr_list[i].name;
            for (int j = 0; j < name_list.Length; j++)
            {
                if (null != name_list[j] && 0 == string.Compare(check, name_list[j]))
                {
                    return tr_list[i];
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Names are the outer loop here, so the first name in the list that is found wins.
    /// </summary>
    public static Transform FindTransform(Transform p, string[] name_list)
    {
        Transform[] tr_list = p.GetComponentsInChildren<Transform>();

        for (int i = 0; i < name_list.Length; i++)
        {
            if (null == name_list[i]) { continue; }

            Transform ret_val = Character01.FindTransform(tr_list, name_list[i]);
            if (null != ret_val)
            { return ret_val; }
        }
        return null;
    }

    /// <summary>
    /// Tries the database bone name, then the built-in candidates, and otherwise creates a helper
    /// child "alternative_center" at the given local height, so callers always get a transform.
    /// </summary>
    public static Transform GetCenterTransform(Transform MainModelTransform, Transform[] AllChildTransform=null, string bone_center = null, float alter_center_height = 1)
    {
        string[] bone_center_candidates     = {"Bip01 Spine1", "Bip01 Spine", "Bip001 Spine1", "Bip001 Spine",
                                               "Character1_Spine1", "Character1_Spine", "Bone01", "Dummy01", "Object01"};
        Transform[] allTransform            = AllChildTransform != null ? AllChildTransform : MainModelTransform.GetComponentsInChildren<Transform>();
        Transform centerBoneTransform       = null;
        if (bone_center != null)
        {   centerBoneTransform = Character01.FindTransform(allTransform, bone_center);   }
        if(null == centerBoneTransform)
        {   centerBoneTransform = Character01.FindTransform(allTransform, bone_center_candidates);  }
        if(null == centerBoneTransform)
        {   centerBoneTransform = new GameObject("alternative_center").transform;
            centerBoneTransform.parent      = MainModelTransform;
            centerBoneTransform.localScale  = Vector3.one;
            centerBoneTransform.localRotation   = Quaternion.identity;
            centerBoneTransform.localPosition   = new Vector3(0, alter_center_height, 0);
        }
        return centerBoneTransform;
    }
    /// <summary>
    /// Same lookup order as the center, with head candidates and a fallback child
    /// "alternative_head".
    /// </summary>
    public static Transform GetHeadTransform(Transform MainModelTransform, Transform[] AllChildTransform=null, string bone_head = null, float alter_head_height = 2)
    {
        string[] bone_head_candidates       = {"Bip001 HeadNub", "Character1_Head"};
        Transform[] allTransform            = AllChildTransform != null ? AllChildTransform : MainModelTransform.GetComponentsInChildren<Transform>();
        Transform headBoneTransform         = null;
        if (bone_head != null)
        {   headBoneTransform = Character01.FindTransform(allTransform, bone_head);   }
        if(null == headBoneTransform)
        {   headBoneTransform = Character01.FindTransform(allTransform, bone_head_candidates);  }
        if(null == headBoneTransform)
        {   headBoneTransform = new GameObject("alternative_head").transform;
            headBoneTransform.parent            = MainModelTransform;
            headBoneTransform.localScale        = Vector3.one;
            headBoneTransform.localRotation     = Quaternion.identity;
            headBoneTransform.localPosition     = new Vector3(0, alter_head_height, 0);
        }
        return headBoneTransform;
    }

    /// <summary>
    /// Holds a skill animation paused by Damage so ProcMotionResuming can continue it; DoAnimation
    /// and death cancel it.
    /// </summary>
    ARAnimationResumeHelper m_AnimResume = new ARAnimationResumeHelper();
}
