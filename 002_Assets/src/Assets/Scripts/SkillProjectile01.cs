/*
 * A skill projectile or area effect spawned for a character. SetParam must run right after the
 * component is added and before Unity calls Start, because it supplies the database, caster and
 * skill ID that Start and Update read. SetParam copies caster stats and reads the skill's row.
 * Update then moves the object along a yawed, optionally arcing path, steering toward a homing
 * target or riding a stuck-to transform. IsHitAvailable gates hits; Hit records them and spawns
 * chain-lightning hops and chained skills, OnFinishSkill spawns follow-up skills, and every
 * spawned projectile goes to the character manager through AddImpact.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SkillProjectile01 : MonoBehaviour {
	
	/// <summary>
	/// IDs excluded from the start; each reset period, Update copies them back into
	/// ExceptionIDList.
	/// </summary>
	public List<int> ExceptionIDList_Startup = new List<int>();
	/// <summary>
	/// IDs that cannot be hit again; Hit adds each newly struck ID.
	/// </summary>
	public List<int> ExceptionIDList = new List<int>();
	/// <summary>
	/// When non-empty, only IDs in this list can be hit.
	/// </summary>
	public List<int> TargetList = new List<int>();
	
	public enum ProjectileTarget 
	{
	    none = 0,
	    enemy,
	    friend,
	    all,
	}
	private ARDBAccess2 DB;
	
	public enum ProjectileMove 
	{
	    none = 0,
	    melee,
	    highangle,
	    direct,
	}
	public enum ProjectileStuck
	{
	    none = 0,
	    self,
	    hittarget,
	}
	public enum ProjectileHoming
	{
	    none = 0,
	    hittarget,
	}
	
	private Character01 CasterCharacter { get{ return this.m_CasterCharacter; } }
	/// <summary>
	/// Reads through m_CasterCharacter, so it can only be used after SetParam.
	/// </summary>
	private ARPGCharacterManager CharacterManager { get{ return m_CasterCharacter.Manager; } }
	
	public int CasterID {get;private set;}
    public int CasterClass {get;private set;}
    public int CasterGroup {get;private set;}
    public int CasterSkill {get;private set;}
	
	/// <summary>
	/// Start time for the Duration check; Finish moves it back to end the projectile at once.
	/// </summary>
	private float m_TimeStarted = 0;

    private Vector3 m_Position = Vector3.zero;
    private Vector3 m_PositionStartup = Vector3.zero;
	private float m_Rotation = 0;
    private Transform m_Transform;
    
    private Character01 m_CasterCharacter = null;
    
    public Vector3 Position { get{return m_Position;} }
    public Vector3 PositionStartup { get{return m_PositionStartup;} }
	
	/// <summary>
	/// When the period is positive, the exclusion list and hit count are restored once per period,
	/// so a lingering effect can hit the same targets again.
	/// </summary>
	private float m_ResetExceptionList_Latest;
	private float m_ResetExceptionList_Period;
	
	private float m_Speed = 0;
    private float m_ShotAngle = 0;
    private float m_Gravity = 0;
    /// <summary>
    /// Vertical part of the move direction per unit of forward travel; it starts at shotangle and
    /// drops by gravity each second.
    /// </summary>
    private float m_Height = 0;
    
	public ProjectileMove projectile_move  = ProjectileMove.none;
	public ProjectileTarget projectile_target  = ProjectileTarget.none;
	public ProjectileStuck projectile_stuck = ProjectileStuck.none;
	public ProjectileHoming projectile_homing = ProjectileHoming.none;
	private float projectile_homing_distance;
	
	
	public float HitRate {get;private set;}
	public float EvadeRate {get;private set;}
    public float AttackPower{get;private set;}
    public float CriticalPower {get;private set;}
	public float DefencePower {get;private set;}
	public float HealPower { get;private set; }
	
	public float AttackRange {get;private set;}
	public float MinAttackRange {get;private set;}
    public float Duration { get;private set; }
    public int HitCount { get;private set; }
    public int MaxHitCount { get; private set; }
	public bool IsSmashAttack {get;private set;}

    public float RigidFactor { get;private set; }
    public float ShovingFactor { get;private set; }
    public float AerialFactor { get;private set; }
    
	
	/// <summary>
	/// Skill's atk_base value as a fraction; 150 becomes 1.5.
	/// </summary>
	private float m_AttackPowerMultiplier = 1;
     
    public float CalcResist(Character01 _gim)
    {
        // Returns 1 for any target.
        return 1;
    }
    
	private Transform TargetToStuck = null;
	public Transform TargetToHoming = null;
    
    
    public float Effect_AttackBonus {get;private set;}
    public float Effect_DefenceBonus {get;private set;}
    public float Effect_AttackSpeedBonus {get;private set;}
    public float Effect_MoveSpeedBonus {get;private set;}
    public bool Effect_InvincibleBonus {get;private set;}
	
	
    public enum TYPE
    {
    	none = 0,
    	attack,
    	heal,
    	summon,
    	aura,
    	passive,
    }
    public TYPE SkillType = TYPE.none;
    
    /// <summary>
    /// Both map a skill ID to a spawn chance from 0 to 1.
    /// </summary>
    private Dictionary<int, float> m_ChainSkill = new Dictionary<int, float>();
    private Dictionary<int, float> m_ContinueSkill = new Dictionary<int, float>();
    
    public bool m_IsChainLightningSkill = false;
    private int m_ChainLightningCountMax = 0;
    private int m_ChainLightningCountCurrent = 0;
	
	// Use this for initialization
	void Start () 
    {
		m_Transform = this.transform;
		m_Position = m_Transform.position;
		m_PositionStartup = m_Position;
		Vector3 forward = m_Transform.forward;			forward.y = 0;	forward.Normalize();
		
		// Yaw in degrees that matches Quaternion.Euler(0, yaw, 0) * Vector3.forward; forward
		// (0,0,1) gives Atan2(1,0) = 90 minus 90 = 0, and (1,0,0) gives 180 minus 90 = 90.
		m_Rotation = Mathf.Atan2(forward.z, -forward.x)*Mathf.Rad2Deg - 90;
		m_TimeStarted = Time.time;
		
		string effect = DB.GetDBString(this.CasterSkill, "skilleffect");
        if(effect != null && effect.Length > 0)
			AREffect.CreateInstance( effect, m_Position, m_Rotation, 0, false, null, null, null);
    }
	
	// Update is called once per frame
	void Update () 
    {
		// handling for complicated collider
		if(IsFinished() == false && m_ResetExceptionList_Period > 0 &&  m_ResetExceptionList_Latest + m_ResetExceptionList_Period < Time.time)
		{
			// Advances by one period instead of jumping to now, so the schedule stays fixed; if
			// several periods were missed it catches up one per frame.
			m_ResetExceptionList_Latest = m_ResetExceptionList_Latest + m_ResetExceptionList_Period;
			ExceptionIDList.Clear();
			ExceptionIDList.AddRange(this.ExceptionIDList_Startup);
			HitCount = 0;
		}
		
		// handling for stuck type.
		if(null != this.TargetToStuck)	
		{
			// A stuck projectile follows its transform and skips all movement below.
			m_Position = this.TargetToStuck.position;
		}
		// move the projectile
		else if(m_Speed > 0 && IsFinished() == false)
		{
			// homing the target.
			if(this.projectile_homing == ProjectileHoming.hittarget && this.TargetToHoming == null)
			{
				// Searches only while no homing target is set, which Hit clears; the first listed
				// character not yet excluded becomes the target, and any target type other than
				// enemy uses the ally list.
				List<Character01> _list;
				if(this.projectile_target == ProjectileTarget.enemy)
					_list = CharacterManager.GetEnemyListFromPosition(this.CasterCharacter.ID, 0, this.projectile_homing_distance, this.transform.position);
				else
					_list = CharacterManager.GetAllyListFromPosition(this.CasterCharacter.ID, 0, this.projectile_homing_distance, this.transform.position);
				
				for(int i=0;i<_list.Count;i++)
				{
					if(this.ExceptionIDList.Contains(_list[i].ID) == true)
						continue;
					
					this.TargetToHoming = _list[i].GetTransform();
					break;
				}

			}
			if(null != this.TargetToHoming)
			{
				Vector3 m_forward = Quaternion.Euler(0, this.m_Rotation, 0) * Vector3.forward;
				
				Vector3 dir = this.TargetToHoming.position - this.transform.position;	dir.y = 0;
				// The 0.8 weight keeps 80% of the current heading and turns 20% toward the target
				// each frame, regardless of frame time.
				Vector3 newdir = (Vector3.Lerp(dir.normalized, m_forward , 0.8f));	newdir.y = 0;		newdir.Normalize();
				
				this.m_Rotation = Mathf.Atan2(newdir.z, -newdir.x) * 180.0f/Mathf.PI - 90;
			}
			
			Quaternion localRot = Quaternion.Euler(0, m_Rotation, 0);
			// Per second the object moves m_Speed forward and m_Speed * m_Height up; speed 10 with
			// height 0.5 gives 10 forward and 5 up, and height then falls by gravity each second,
			// bending the path into an arc.
			m_Position = m_Position + m_Speed * Time.deltaTime * (localRot * new Vector3(0, m_Height, 1));
			m_Height = m_Height - m_Gravity * Time.deltaTime;
			
			// Pitch follows the slope: height 0 gives Atan2(1,0) + 90 = 180, height 1 gives 45 +
			// 90 = 135; without gravity pitch stays 0.
			float rot = (m_Gravity != 0) ? Mathf.Atan2( 1, m_Height )*Mathf.Rad2Deg + 90 : 0;
			this.transform.rotation = Quaternion.Euler(0, m_Rotation, 0) * Quaternion.Euler(rot, 0, 0);
		}
		
		// Written every frame, including after the projectile stops or while stuck.
		m_Transform.position = m_Position;
	}
    
    public void SetParam(ARDBAccess2 _db, Character01 parent, int SkillID, int homing_target_id = -1, int stuck_target_id = -1, List<int> _TargetIDList = null, List<int> _ExceptionIDList = null, int current_chaincount = 0)
    {
		this.DB = _db;
		this.m_TimeStarted = Time.time;
		this.m_CasterCharacter = parent;
        this.CasterID = parent.ID;
        this.CasterClass = parent.ClassID;
        this.CasterGroup = parent.GroupID;
        this.CasterSkill = SkillID;
		if(_TargetIDList != null)
			TargetList.AddRange(_TargetIDList);
		if(_ExceptionIDList != null){
			ExceptionIDList.AddRange(_ExceptionIDList);
			ExceptionIDList_Startup.AddRange(_ExceptionIDList);}
        
		// With atk_base 150 and caster attack 100, AttackPower and HealPower both become 150.
		this.m_AttackPowerMultiplier = DB.GetDBNumber(SkillID, "atk_base") * 0.01f;
        
        this.HitRate = CasterCharacter.HitRate;
        this.EvadeRate = CasterCharacter.EvadeRate;
        this.AttackPower = CasterCharacter.AttackPower * this.m_AttackPowerMultiplier;
        this.CriticalPower = CasterCharacter.CriticalPower;
        this.HealPower = CasterCharacter.AttackPower * this.m_AttackPowerMultiplier;
        this.AttackRange = DB.GetDBNumber(SkillID, "atkrange");
		this.MinAttackRange = DB.GetDBNumber(SkillID, "minatkrange");
		this.Duration = DB.GetDBNumber(SkillID, "duration");
        this.HitCount = 0;
        this.MaxHitCount = (int)DB.GetDBNumber(SkillID, "maxhitcount");
        this.IsSmashAttack = DB.GetDBNumber(SkillID, "ispoweratk") != 0;
        // Percent values become fractions, so 50 is stored as 0.5.
        this.RigidFactor = DB.GetDBNumber(SkillID, "rigidfactor")/100f;
		this.ShovingFactor = DB.GetDBNumber(SkillID, "shovingfactor")/100f;
        this.AerialFactor = DB.GetDBNumber(SkillID, "aerialfactor")/100f;
        
        this.Effect_AttackBonus = DB.GetDBNumber(this.CasterSkill, "effect_attackbonus")*0.01f;
        this.Effect_DefenceBonus =	DB.GetDBNumber(this.CasterSkill, "effect_defencebonus")*0.01f;
        this.Effect_AttackSpeedBonus =	DB.GetDBNumber(this.CasterSkill, "effect_attackspeedbonus")*0.01f;
        this.Effect_MoveSpeedBonus =	DB.GetDBNumber(this.CasterSkill, "effect_movespeedbonus")*0.01f;
        this.Effect_InvincibleBonus =	DB.GetDBNumber(this.CasterSkill, "effect_invincible")!=0;
        
        // Each bonus that applies queues a 2-second text panel, and each start time is 2 seconds
        // after the previous one, so they play one after another.
        float time_add = Time.time;
        
		if(this.Effect_AttackBonus > 0)	// power up!
		{
			ARPGTextMesh.AddTextPanelEffect("stpower_up", time_add, 2.0f, this.transform);
			time_add += 2.0f;
		}
		if(this.Effect_AttackSpeedBonus > 0)	// power up!
		{
			ARPGTextMesh.AddTextPanelEffect("attack_speed_up", time_add, 2.0f, this.transform);
			time_add += 2.0f;
		}
		if(this.Effect_AttackSpeedBonus < 0)
		{
			ARPGTextMesh.AddTextPanelEffect("attack_speed_down", time_add, 2.0f, this.transform);
			time_add += 2.0f;
		}
		if(this.Effect_DefenceBonus > 0)	// power up!
		{
			ARPGTextMesh.AddTextPanelEffect("defensive_up", time_add, 2.0f, this.transform);
			time_add += 2.0f;
		}
		if(this.Effect_MoveSpeedBonus < 0)
		{
			ARPGTextMesh.AddTextPanelEffect("move_speed_down", time_add, 2.0f, this.transform);
			time_add += 2.0f;
		}
		if(this.Effect_AttackBonus > 0)	// power up!
		{
			ARPGTextMesh.AddTextPanelEffect("attack_speed_up", time_add, 2.0f, this.transform);
			time_add += 2.0f;
		}
		if(this.Effect_AttackBonus > 0)	// power up!
		{
			ARPGTextMesh.AddTextPanelEffect("attack_speed_up", time_add, 2.0f, this.transform);
			time_add += 2.0f;
		}
		
		
		m_ResetExceptionList_Latest = Time.time;
		m_ResetExceptionList_Period = DB.GetDBNumber(SkillID, "reset_period");
		
        this.m_Speed = DB.GetDBNumber(SkillID, "speed");
        this.m_ShotAngle = DB.GetDBNumber(SkillID, "shotangle");
        this.m_Gravity = DB.GetDBNumber(SkillID, "gravity");
        
        this.SkillType = DB.GetDBEnum<TYPE>(SkillID, "skilltype");
        
        this.m_IsChainLightningSkill = (DB.GetDBNumber(SkillID, "chain_lightning") != 0);
        this.m_ChainLightningCountCurrent = current_chaincount;
		this.m_ChainLightningCountMax = DB.GetDBInteger(SkillID, "chain_lightning_count");
        
        this.projectile_move = DB.GetDBEnum<ProjectileMove>(SkillID, "projectile_move");
		this.projectile_target = DB.GetDBEnum<ProjectileTarget>(SkillID, "projectile_target");
        this.projectile_stuck = DB.GetDBEnum<ProjectileStuck>(SkillID, "projectile_stuck");
        this.projectile_homing = DB.GetDBEnum<ProjectileHoming>(SkillID, "projectile_homing");
        
        // Read as ID;percent pairs: "12;30;15;100" gives skill 12 a 0.3 chance and skill 15 a 1.0
        // chance; a repeated ID makes Dictionary.Add throw.
        int[] chainskillarray = DB.GetDBMultiInteger(SkillID, "chain_skill", ";");
        if(chainskillarray != null && chainskillarray.Length>1)
		{
			for(int i=0;i<chainskillarray.Length;i+=2)
			{	m_ChainSkill.Add(chainskillarray[i], chainskillarray[i+1]*0.01f);	}// in case of percentage
		}
		
		
        // Follow-up skills use the same ID;percent pair format and are rolled in OnFinishSkill.
        int[] afterskillarray = DB.GetDBMultiInteger(SkillID, "continue_skill", ";");
        if(afterskillarray != null && afterskillarray.Length>1)
		{
			for(int i=0;i<afterskillarray.Length;i+=2)
			{	m_ContinueSkill.Add(afterskillarray[i], afterskillarray[i+1]*0.01f);	}// in case of percentage
		}
		
		// The shot slope is the initial vertical factor that Update lowers by gravity.
		m_Height = m_ShotAngle;
		// Chain lightning also homes. A given homing ID wins; otherwise the nearest friend or
		// enemy within projectile_homing_distance is used, depending on projectile_target.
		if(this.projectile_homing == ProjectileHoming.hittarget || m_IsChainLightningSkill)
		{
			this.projectile_homing_distance = DB.GetDBNumber(SkillID, "projectile_homing_distance");
			Character01 t2h = CharacterManager.GetCharacter(homing_target_id);
			if(t2h != null)
				this.TargetToHoming = t2h.GetTransform();
			else
			{
				Character01 _gim;
				float _dist;
				if((this.projectile_target == ProjectileTarget.friend ? CharacterManager.GetNearestAlly(this.CasterCharacter, 0, this.projectile_homing_distance, out _gim, out _dist ) : CharacterManager.GetNearestEnemy(this.CasterCharacter.ID, 0, this.projectile_homing_distance, true, out _gim, out _dist )) == true)
					this.TargetToHoming = _gim.GetTransform();
			}
		}
		
		
		// Self rides the caster's center; hittarget is used only when a stuck ID of 0 or more is
		// passed and that character exists.
		if(this.projectile_stuck == ProjectileStuck.self)
			this.TargetToStuck = this.CasterCharacter.GetCenterTransform();
		else if(this.projectile_stuck == ProjectileStuck.hittarget && stuck_target_id >= 0)
		{
			Character01 _gim = CharacterManager.GetCharacter(stuck_target_id);
			if(_gim != null)	this.TargetToStuck = _gim.GetCenterTransform();
		}
    }
    
    public bool IsFinished()
    {
		// Ends when the duration runs out, or when the hit budget is spent and no reset period is
		// set; with a positive period, only the duration ends it.
		return ( this.Duration + this.m_TimeStarted < Time.time || 
		(this.HitCount >= this.MaxHitCount && this.m_ResetExceptionList_Period <= 0) );
    }
    public bool IsRemovable()
    {
		// Chain lightning stays removable-blocked for one extra second after its duration.
		if(this.m_IsChainLightningSkill)
			return this.Duration + this.m_TimeStarted + 1 < Time.time;
		
        return IsFinished();
    }
		
	public	void	Finish()
	{
		// Sets both end conditions, so IsFinished becomes true this frame.
		m_TimeStarted = Time.time - Duration;
		HitCount = MaxHitCount;
	}
	
    public void OnFinishSkill()
    {
		// Each follow-up skill spawns when its chance is not below Random.value, so 1.0 always
		// spawns; an empty prefab name gives a bare GameObject.
		foreach(int skillid in m_ContinueSkill.Keys)
		{
			if(DB.IsExist(skillid) == false || m_ContinueSkill[skillid] < UnityEngine.Random.value)	continue;
			
			string sobj = DB.GetDBString(skillid, "projectileobject");
			GameObject skillobj;
			if(string.IsNullOrEmpty(sobj))	skillobj = new GameObject("projectileobject");
			else	skillobj = GameObject.Instantiate(ARPGObjectManager.GetManager().GetOriginalModel(sobj));
			
			skillobj.transform.position = this.transform.position;
			skillobj.transform.rotation = this.transform.rotation;
			
			SkillProjectile01 sp = skillobj.AddComponent<SkillProjectile01>();
			sp.SetParam(CasterCharacter.DB, CasterCharacter, skillid);
			CharacterManager.AddImpact(sp);
		}
    }
    
    public bool IsHitAvailable(int id)
    {
        // A target is hittable only while the projectile runs, it is in TargetList when that list
        // is non-empty, hits remain and it is not excluded.
        if(IsFinished())
            return false;
		
		if(TargetList.Count > 0 && !TargetList.Contains(id) )
			return false;
		
		return (HitCount < MaxHitCount) && (ExceptionIDList.Contains(id) == false);
    }
    public void Hit(int id, bool isHitted)
    {
        // Counts every call, even for an ID already excluded.
        HitCount++;
		// The first hit on an ID plays the blow effect, excludes that ID and clears the homing
		// target so Update picks a new one.
		if(ExceptionIDList.Contains(id) == false)
		{
			string bloweffect = DB.GetDBString(this.CasterSkill, "bloweffect");
			
			Character01 target = CharacterManager.GetCharacter(id);
			
			if(!string.IsNullOrEmpty(bloweffect))
			{
				AREffect.CreateInstance( bloweffect, target.GetCenterPosition() + target.GetDirection(), 0, 0, false, null, null, null);
				if(this.m_IsChainLightningSkill)
				{
					AREffect.CreateInstance( bloweffect, this.transform.position, 0, 0, false, null, null, null);
				}
			}
			
			ExceptionIDList.Add(id);
			this.TargetToHoming = null;
		}
		
		
		if(isHitted && this.m_IsChainLightningSkill)
		{
			// A struck chain lightning slows to 20% speed, and it spawns the next hop only while
			// its hop count is below the maximum.
			this.m_Speed *= 0.2f;
			if(m_ChainLightningCountCurrent < m_ChainLightningCountMax)
			{
				Character01 target = CharacterManager.GetCharacter(id);
				Vector3 pos = new Vector3(target.GetPosition().x, this.transform.position.y, target.GetPosition().z);
				Transform t = null;
				int chainid = -1;
				
				float current_chain_lightning_near = DB.GetDBNumber(this.CasterSkill, "chain_lightning_near");
				float current_chain_lightning_far = DB.GetDBNumber(this.CasterSkill, "chain_lightning_far");
				
				List<Character01> list = new List<Character01>();
				if(this.projectile_target == ProjectileTarget.enemy)
					list = CharacterManager.GetEnemyListFromPosition(this.CasterID, current_chain_lightning_near, current_chain_lightning_far, pos );
				else if(this.projectile_target == ProjectileTarget.friend)
					list = CharacterManager.GetAllyListFromPosition(this.CasterID, current_chain_lightning_near, current_chain_lightning_far, pos );
				
				// Random start index for the scan; with 4 characters and Random.value 0.6 it is
				// (int)2.399 = 2, so indices 2, 3, 0, 1 are tried. The 0.99999 factor keeps it
				// below Count when Random.value is 1, and with an empty list the loop does not
				// run.
				int set = (int)(UnityEngine.Random.value*list.Count*0.99999f);
				
				for(int _i=set;_i<set+list.Count;_i++)
				{
					int i = _i%list.Count;
					// Skips the character just struck and needs an open route from the current
					// position.
					if(list[i].ID != id && CharacterManager.IsOpenRoute(this.transform.position, list[i].GetPosition()))
					{
						t = list[i].GetTransform();
						chainid = list[i].ID;
						break;
					}
				}
				if(null != t)
				{
					Vector3 dir = (t.position - this.transform.position).normalized;
					Quaternion rotation = Quaternion.Euler(0, Mathf.Atan2(dir.z, -dir.x)*Mathf.Rad2Deg - 90, 0);
					GameObject projectileobj = (GameObject)GameObject.Instantiate(ARPGObjectManager.GetManager().GetOriginalModel(DB.GetDBString(this.CasterSkill, "projectileobject")), pos, rotation);
					SkillProjectile01 sp = projectileobj.AddComponent<SkillProjectile01>();
					
					// The next hop may only hit the chosen character, excludes the current one and
					// carries the hop count plus one.
					List<int> _l0 = new List<int>();		_l0.Add(chainid);	// <-- and add new target!!
					List<int> _l1 = new List<int>();		_l1.Add(id);
					sp.SetParam(CasterCharacter.DB, CasterCharacter, this.CasterSkill, chainid, chainid, _l0, _l1 , m_ChainLightningCountCurrent+1);
					CharacterManager.AddImpact(sp);
				}
				else	// find the target direction randomly!
				{
					// With no reachable target the hop goes in a random direction and still
					// excludes the current ID.
					Quaternion rotation = Quaternion.Euler(0, UnityEngine.Random.value*360, 0);
					GameObject projectileobj = (GameObject)GameObject.Instantiate(ARPGObjectManager.GetManager().GetOriginalModel(DB.GetDBString(this.CasterSkill, "projectileobject")), pos, rotation);
					SkillProjectile01 sp = projectileobj.AddComponent<SkillProjectile01>();
					
					List<int> _l1 = new List<int>();		_l1.Add(id);
					sp.SetParam(CasterCharacter.DB, CasterCharacter, this.CasterSkill, -1, -1, null, _l1, m_ChainLightningCountCurrent+1);
					CharacterManager.AddImpact(sp);
				}
			}
		}
		
		
		foreach(int skillid in m_ChainSkill.Keys)
		{
			// Chained skills roll only on a real hit and are spawned homing on and stuck to the
			// struck ID.
			if(isHitted == false || DB.IsExist(skillid) == false || m_ChainSkill[skillid] < UnityEngine.Random.value)	continue;
			
			string sobj = DB.GetDBString(skillid, "projectileobject");
			GameObject skillobj;
			if(string.IsNullOrEmpty(sobj))	skillobj = new GameObject("projectileobject");
			else	skillobj = GameObject.Instantiate(ARPGObjectManager.GetManager().GetOriginalModel(sobj));
			
			CasterCharacter.HitChainedSkill(skillid);
			
			skillobj.transform.position = this.transform.position;
			skillobj.transform.rotation = this.transform.rotation;
			
			SkillProjectile01 sp = skillobj.AddComponent<SkillProjectile01>();
			sp.SetParam(CasterCharacter.DB, CasterCharacter, skillid, id, id);
			CharacterManager.AddImpact(sp);
		}
    }
    
    public static bool IsSkillAvailable(ARPGCharacterManager manager, int skillid)
    {
		SkillProjectile01.TYPE skilltype = manager.DB.GetDBEnum<SkillProjectile01.TYPE>(skillid, "skilltype");
        // Summon skills are refused once the count of characters of summon_id reaches
        // summon_maxcount; all other types are always available.
        if(skilltype == TYPE.summon)
        {
			int sumid = manager.DB.GetDBInteger(skillid, "summon_id");
			int summaxcount = (int)manager.DB.GetDBNumber(skillid, "summon_maxcount");
			
			List<Character01> list = manager.GetCreatedClass(sumid);
			if(list.Count >= summaxcount)
				return false;
		}
		return true;
	}
}
