using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class ARPGProcess01 : MonoBehaviour
{
    /// <summary>
    /// Scans portals 1 to 5 of each reachable stage, comparing only even entries of each list with
    /// quest_id. Returns the first stage whose portal lists it, or quest_id itself when none does.
    /// </summary>
    public int FindQuestGateStage( int quest_id, List<int> listreachablestage )
	{
        for( int i = 0; i < listreachablestage.Count; i++ )
		{
            int stage_id = listreachablestage[i];
			for( int iPortal = 0; iPortal < 5; iPortal++ )
			{
                int[] path = DB.GetDBMultiInteger( stage_id, "portal" + (iPortal+1), ";" );
				for( int j = 0; path != null && j < path.Length; j += 2 )
				{
					if( path[j] != quest_id )
						continue;
					return stage_id;
				}
			}
		}
		return quest_id;
	}

	
    /// <summary>
    /// Falls back to the maximum monster level + 11 when guidance_level is unset. Example: maximum
    /// 30 gives 41, so a party minimum of 45 counts as low level. Only non-siege dungeons can
    /// qualify.
    /// </summary>
    public bool IsQuestLowLevel( int party_min_level, int quest_id )
	{
        if( !DB.IsExist(quest_id) )
            return false;

        int stage_level_normal = DB.GetDBInteger( quest_id, "guidance_level" );
        if( stage_level_normal <= 0 )
            stage_level_normal = GetStageMonsterLevelMaximum( quest_id ) + 11;

        bool bquest_siege = ( DB.GetDBInteger( quest_id, "siege" ) != 0 );
        bool bquest_dungeon = ( DB.GetDBInteger( quest_id, "dungeon" ) != 0 );

        return bquest_dungeon && !bquest_siege && ( stage_level_normal <= party_min_level );
	}
	
	/// <summary>
	/// Depth-first search over portal links. The visited list cuts cycles and is shared across
	/// branches, so a stage already explored is never searched again. Ids of 0 or below, and
	/// missing rows, are dead ends.
	/// </summary>
	private bool TracePortalLinkedStage( int stage_classid, int target_stage_classid, ref List<int> stage_proceeded_list )
	{
		if( stage_classid <= 0 || !DB.IsExist( stage_classid ) )
			return false;
		
		if( stage_proceeded_list.Contains( stage_classid ) )
			return false;
		
		if( stage_classid == target_stage_classid )
			return true;

		stage_proceeded_list.Add( stage_classid );
		
		for( int i = 0; i < 5; i++ )
		{
			int[] path = DB.GetDBMultiInteger( stage_classid, "portal" + (i+1), ";" );
			for( int j = 0; path != null && j < path.Length; j += 2 )
			{
				if( TracePortalLinkedStage( path[j], target_stage_classid, ref stage_proceeded_list ) )
					return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns the 0-based portal slot whose chain reaches the target. The start stage is
	/// pre-marked visited so routes looping back through it are cut. "No link" also returns 0, the
	/// same as slot 0.
	/// </summary>
	private int GetPortalIndexLinkedStage( int stage_classid, int target_stage_classid )
	{
		List<int> stage_proceeded_list = new List<int>();
		stage_proceeded_list.Add( stage_classid );

		for( int index = 0; index < 5; index++ )
		{
			int[] path = DB.GetDBMultiInteger( stage_classid, "portal" + (index+1), ";" );
			for( int j = 0; path != null && j < path.Length; j += 2 )
			{
				if( TracePortalLinkedStage( path[j], target_stage_classid, ref stage_proceeded_list ) )
					return index;
			}
		}
		
		return 0;
	}
	
	/// <summary>
	/// A value of 0 or less derives from the avatar level, and a negative entry raises the result.
	/// Example: level 50 with -3 gives (int)(46 + 3) = 49, and 0 gives 46. Without an avatar the
	/// raw value is returned.
	/// </summary>
	public int GetStageMonsterLevelMinimum( int stage_classid )
	{
		int level_min = DB.GetDBInteger( stage_classid, "monsterlevel_min" );
		if( level_min <= 0 && Avatar != null )
			level_min = (int)(Avatar.m_StatusLevel * 0.92f - level_min);
		return level_min;
	}
	
	/// <summary>
	/// Same rule with 0.94. Example: level 50 with 0 gives 47.
	/// </summary>
	public int GetStageMonsterLevelMaximum( int stage_classid )
	{
        int level_max = DB.GetDBInteger( stage_classid, "monsterlevel_max" );
        if( level_max <= 0 && Avatar != null )
            level_max = (int)(Avatar.m_StatusLevel * 0.94f - level_max);
        return level_max;
	}

	/// <summary>
	/// Returns true only after the stage is finished and the portal leads to an entry stage. An
	/// index out of range returns false with rotation 0.
	/// </summary>
	public bool GetPortalDirection( int index, out float rotation )
	{
		bool entryStage = true;
		rotation = 0.0f;
		if( m_ListPortal.Count <= index )
			return false;
			
		if( StageGameFinished )
		{
			bool is_entry_stage = ( m_ListPortal[index].IsEntryStage( DB ) == entryStage );
			rotation = 180.0f-m_ListPortal[index].Trigger.transform.rotation.eulerAngles.y+m_Camera.transform.rotation.eulerAngles.y;
			return is_entry_stage;
		}
		else
		{
			rotation = 0.0f;
			return false;
		}
	}
	
	/// <summary>
	/// Stops at the first entry portal whose trigger fires. Later portals' triggers are not updated
	/// on that call.
	/// </summary>
	private int GetPortalAvatarOn()
	{
		for( int i = 0; i < m_ListPortal.Count; i++ )
		{
			if( !m_ListPortal[i].IsEntryStage( DB ) )
				continue;
			if( !m_ListPortal[i].Trigger.UpdateTrigger( this ) )
				continue;
			return i;
		}
		return -1;
	}
	
	/// <summary>
	/// Skippable means no valid stage-finish portal, no quest or a completed one, and neither
	/// dungeon nor siege.
	/// </summary>
	private static bool IsStageSkippable( ARDBAccess2 DB, int stage_classid )
	{
		int quest_completed = DB.GetDBInteger( stage_classid, "quest_completed" );
		int portal_link = DB.GetDBInteger( stage_classid, "portal_stagefinish" );
		return ( ( portal_link <= 0 || !DB.IsExist(portal_link) ) &&
		         ( quest_completed == 0 || ARPGNetwork.IsQuestCompleted( quest_completed )) &&
				 DB.GetDBInteger( stage_classid, "dungeon" ) == 0 && DB.GetDBInteger( stage_classid, "siege" ) == 0 );
	}
	
	/// <summary>
	/// Acts only when the stage is skippable or won, and no finish sequence, conversation or pause
	/// is active.
	/// </summary>
	private void ProcPortal()
	{
		if( ( !m_StageIsSkippable && !StageGameFinishedWin ) || m_GameFinishSequenceStarted || m_UIConversationVisible || m_OptionGamePaused )
			return;
		
        if( m_PortalStageIDAtJustFinish > 0 && DB.IsExist(m_PortalStageIDAtJustFinish) && m_NextStageSequenceStarted == 0.0f )
		{
            // Advances automatically 3.5 s after finishing, when a stage-finish portal is defined.
            if( Time.time > m_TimeStageFinished+3.5f )
            {
                m_NextStageSequenceStarted = Time.time;
                m_NextStageClassID = m_PortalStageIDAtJustFinish;
            }
		}
		//	PORTAL ON PROCESSING
		else if( m_PortalActivated )
		{
            for( int index = 0; index < m_ListPortal.Count; index++ )
            {
                if( !m_ListPortal[index].IsEntryStage( DB ) )
                    continue;
                // Each portal's effect is spawned once per stage, tracked by index.
                if( m_ListPortalVisible.Contains( index ) )
                    continue;

                m_ListPortalVisible.Add( index );

                // 포탈 이펙트 보여주기
                Vector3 position = m_ListPortal[index].Trigger.transform.position+0.2f*Vector3.up;
                float rotation_y = m_ListPortal[index].Trigger.transform.rotation.eulerAngles.y;
                string prefab_name = m_ListPortal[index].Trigger.m_TriggerData.m_PortalData.m_PortalEffect;
                if( prefab_name == null || prefab_name.Length <= 0 )
                    prefab_name = "Effects/imp/gateflow";
                AREffect.CreateInstance( prefab_name, position, rotation_y, 1000000.0f, false, null, null, null );
            }
            for( int index = 0; index < m_ListPortal.Count; index++ )
            {
                Vector3 ppos = m_ListPortal[index].Trigger.transform.position;
                // Tests a point 4.5 units above the portal against the camera's forward direction.
                // A dot product of 0 or less is behind the camera, which hides the screen
                // indicator.
                bool behind = Vector3.Dot( (ppos+4.5f*Vector3.up-m_Camera.transform.position).normalized, m_Camera.transform.forward ) <= 0.0f;
                bool entryStage = ( m_ListPortal[index].IsEntryStage( DB ) == true );
                GUIPortalIndicator( index, ( GetUIConversationQueuedCount() <= 0 && entryStage ), ( 0 < DB.GetDBInteger( m_ListPortal[index].Connected_StageID, "dungeon" ) ),
                    !behind, ppos, m_ListPortal[index].Trigger.transform.rotation.eulerAngles.y, m_Camera.transform.rotation.eulerAngles.y );
            }
            int entry_index = GetPortalAvatarOn();
			if( entry_index >= 0 && m_NextStageSequenceStarted == 0.0f )
			{
				// Five matches the indicator_portal1 to 5 widgets.
				for( int i = 0; i < 5; i++ )
					GUIPortalIndicator( i, false, false, false, Vector3.zero, 0.0f, 0.0f );
				
				m_NextStageSequenceStarted = Time.time;
				m_NextStageClassID = m_ListPortal[entry_index].Connected_StageID;
                // Leaving by a portal before the stage finishes still goes through
                // SetGameWinOrDefeat.
                if( !StageGameFinished )
                    SetGameWinOrDefeat( Time.time, true, 5 );
			}
		}
        else
        {
            // Portals activate only once the avatar is standing on none of them, so arriving on a
            // portal does not trigger it at once.
            if( GetPortalAvatarOn() < 0 )
                m_PortalActivated = true;
        }
		
		// The transition happens 0.3 s after the sequence starts. Per-stage lists are cleared
		// before Reset. Portal state is cleared afterwards, so the new stage must again wait for
		// the avatar to step off.
		if( m_NextStageSequenceStarted > 0.0f && m_NextStageSequenceStarted+0.3f < Time.time )
		{
			Debug.Log( "Continue to stage "+m_NextStageClassID );
			m_PrevStageClassID = m_StageClassID;
			m_StageClassID = m_NextStageClassID;
			m_StageIsSkippable = IsStageSkippable( DB, m_StageClassID );
			m_ListDeadCharInFrame.Clear();
			m_ListDeadCharInStage.Clear();
			m_ListTalkCharInStage.Clear();
			Reset();

			m_NextStageSequenceStarted = 0.0f;
			m_NextStageClassID = 0;
			m_PortalActivated = false;
			m_ListPortalVisible.Clear();
		}
	}
	
	/// <summary>
	/// Two seconds after the last stance change, avatars leave battle stance once the stage is won.
	/// </summary>
	private void ProcAvatarStance()
	{
		for( int i = 0; i < m_ListAvatar.Count; i++ )
		{
			if( m_ListAvatar[i].BattleStanceChangedLatest+2.0f < Time.time )
			{
                if( m_StageFinishedWinGame && m_ListAvatar[i].BattleStance )
					m_ListAvatar[i].SetCharacterBattleStance( false );
			}
		}
	}
	
	/// <summary>
	/// Grants skills whose level restriction falls in (level_prev, level_new]. Example: 9 to 11
	/// grants restrictions 10 and 11 but not 9. Passive-type skills are excluded, and null lists
	/// count as empty. A skill is auto-equipped only with fewer than 3 slots or an empty (0) slot.
	/// Equipped skills are re-read each time, so each swap sees the previous one. Returns true if
	/// any swap happened.
	/// </summary>
	private bool UpdateNewSkills( int classid, int level_prev, int level_new, out List<int> reward_skills )
	{
		bool berase_skills = false;
		reward_skills = new List<int>();

		List<int> spskill_list = new List<int>();
		spskill_list.AddRange( DB.GetDBMultiInteger( classid, "special_skill", ";" ) ?? new int[0] );
		spskill_list.AddRange( DB.GetDBMultiInteger( classid, "passive_skill", ";" ) ?? new int[0] );
		foreach( int spskill_id in spskill_list )
        {
            int level_restriction = DB.GetDBInteger( spskill_id, "level_restriction" );
            if( level_prev < level_restriction && level_restriction <= level_new && DB.GetDBEnum<SkillProjectile01.TYPE>( spskill_id, "skilltype" ) != SkillProjectile01.TYPE.passive )
			{
				reward_skills.Add( spskill_id );
				int[] equipped_skills = ARPGNetwork.GetCharacterSkill( classid );
				if( equipped_skills.Length < 3 || equipped_skills.Contains( 0 ) )
				{
					ARPGNetwork.SwapCharacterSkill( classid, spskill_id );
					berase_skills = true;
				}
			}
		}
		return berase_skills;
	}
	
	/// <summary>
	/// Fills only empty (0) relic slots. Slots are re-read per item, so the first matching
	/// inventory item of each type wins.
	/// </summary>
	private bool UpdateNewRelic( int classid )
	{
		bool brelicset = false;
		foreach( int itemid in ARPGNetwork.InventoryItemList )
		{
			if( ARPGNetwork.GetCharacterRelic( classid, ARPGNetwork.RELIC.POTION ) == 0 &&
				Character01.GetCharType(DB, itemid) == Character01.CHARTYPE.relic_potion )
			{
				ARPGNetwork.SetCharacterRelic( classid, ARPGNetwork.RELIC.POTION, itemid );
				brelicset = true;
			}
			if( ARPGNetwork.GetCharacterRelic( classid, ARPGNetwork.RELIC.TALISMAN ) == 0 &&
				Character01.GetCharType(DB, itemid) == Character01.CHARTYPE.relic_talisman )
			{
				ARPGNetwork.SetCharacterRelic( classid, ARPGNetwork.RELIC.TALISMAN, itemid );
				brelicset = true;
			}
			if( ARPGNetwork.GetCharacterRelic( classid, ARPGNetwork.RELIC.FAMILIAR ) == 0 &&
				Character01.GetCharType(DB, itemid) == Character01.CHARTYPE.relic_familiar )
			{
				ARPGNetwork.SetCharacterRelic( classid, ARPGNetwork.RELIC.FAMILIAR, itemid );
				brelicset = true;
			}
		}
		return brelicset;
	}
	
	/// <summary>
	/// Awards only thresholds crossed since the stored high-water mark, which never decreases.
	/// Example: previous 5 and now 10 awards relic2 and relic3. Skipped when there are no latest
	/// reward items.
	/// </summary>
	public void ReportItemAchievement()
	{
		if( ARPGNetwork.LatestRewardItem == null || ARPGNetwork.LatestRewardItem.Count <= 0 )
			return;
		
		int pieceCount = 0;
		for( int i = 0; i < ARPGNetwork.InventoryItemList.Count; i++ )
		{
			int itemid = ARPGNetwork.InventoryItemList[i];
			if( ARPGNetwork.IsRelicType( DB, itemid ) )
				pieceCount++;
		}
		if( pieceCount >= 3 && m_MaxRelicCountAchieved < 3 ) AddAchievementCompleted( "bs2.item.relic1", 100.0f );
		if( pieceCount >= 6 && m_MaxRelicCountAchieved < 6 ) AddAchievementCompleted( "bs2.item.relic2", 100.0f );
		if( pieceCount >= 9 && m_MaxRelicCountAchieved < 9 ) AddAchievementCompleted( "bs2.item.relic3", 100.0f );
		if( pieceCount >= 12 && m_MaxRelicCountAchieved < 12 ) AddAchievementCompleted( "bs2.item.relic4", 100.0f );
		m_MaxRelicCountAchieved = Mathf.Max( m_MaxRelicCountAchieved, pieceCount );

		int maxItemGrade = 0;
		for( int i = 0; i < ARPGNetwork.InventoryItemList.Count; i++ )
		{
			int itemid = ARPGNetwork.InventoryItemList[i];
			int itemGrade = DB.GetDBInteger( itemid, "grade" );
			maxItemGrade = Mathf.Max( maxItemGrade, itemGrade );
		}
		if( maxItemGrade >= 3 && m_MaxItemGradeAchieved < 3 ) AddAchievementCompleted( "bs2.item.level1", 100.0f );
		if( maxItemGrade >= 7 && m_MaxItemGradeAchieved < 7 ) AddAchievementCompleted( "bs2.item.level2", 100.0f );
		if( maxItemGrade >= 10 && m_MaxItemGradeAchieved < 10 ) AddAchievementCompleted( "bs2.item.level3", 100.0f );
		if( maxItemGrade >= 13 && m_MaxItemGradeAchieved < 13 ) AddAchievementCompleted( "bs2.item.level4", 100.0f );
		if( maxItemGrade >= 16 && m_MaxItemGradeAchieved < 16 ) AddAchievementCompleted( "bs2.item.level5", 100.0f );
		m_MaxItemGradeAchieved = Mathf.Max( m_MaxItemGradeAchieved, maxItemGrade );
	}
	
	private void ReportSocialProcessing( bool leaderboard_available, string text_leaderboard, long score_timeattack, long money_current, long money_prev )
	{
		string[] achievement_list = DB.GetDBMultiString( m_StageClassID, "achievement", ";" );
		if( achievement_list != null )
		{
			foreach( string achievement_name in achievement_list )
				AddAchievementCompleted( achievement_name, 100.0f );
		}
		
		ReportItemAchievement();

		// leaderboard on finishing stage
		if( leaderboard_available )
		{
			ARPGSocial.ReportScore( text_leaderboard, score_timeattack, true );
			PauseGame( "warning_leaderboard_UI", true );
		}
		else if( money_current != money_prev )
		{
			// Integer division. Example: 12345 reports 12.
			ARPGSocial.ReportScore( "bs2.gather.gems01", money_current/1000, false );			
		}
	}
	
	private IEnumerator SubSequenceGame_ContinueStage()
	{
		// Nested conditions: runs only when the stage is finished and no finish sequence is
		// running. The flag blocks re-entry while the coroutine yields.
		if( !m_GameFinishSequenceStarted )
		if( StageGameFinished )
		{
			m_GameFinishSequenceStarted = true;

			// Snapshot taken before the packet, so the reward shown later is the difference.
			long money_current = ARPGNetwork.MoneySilver;
			
			int level_max = ( ARPGNetwork.GetCharacter( Avatar.ClassID ) != null )? ARPGNetwork.GetCharacter( Avatar.ClassID ).level_max : 0;
			int level_prev = ( ARPGNetwork.GetCharacter( Avatar.ClassID ) != null )? ARPGNetwork.GetCharacter( Avatar.ClassID ).level : 0;
			string text_leaderboard_start = DB.GetDBString( m_StageClassID, "leaderboard_timeattack_start" );
			// Time attack accumulates from the stage holding the start name. The finish only
			// counts when its name equals the stored run name.
			if( !string.IsNullOrEmpty( text_leaderboard_start ) )
			{
				m_TimeAttackLeaderBoardName = string.Copy( text_leaderboard_start );
				m_TimeAttackLeaderBoardRecord = TimeElapsedStageStart;
			}
			else
			{
				m_TimeAttackLeaderBoardRecord += TimeElapsedStageStart;
			}
			string text_leaderboard = DB.GetDBString( m_StageClassID, "leaderboard_timeattack_finish" );
			bool leaderboard_available = ( !string.IsNullOrEmpty( text_leaderboard ) && string.Compare( text_leaderboard, m_TimeAttackLeaderBoardName ) == 0 );
			float rate_leaderboard = 1.0f+DB.GetDBNumber( m_StageClassID, "leaderboard_timeattack_rate" )*0.01f;
			// Example: record 100 s with rate 10 gives 1.1. When level equals maximum the factor
			// is 0.5, giving 55000. At half the maximum the factor is 1.
			long score_timeattack = (long)(m_TimeAttackLeaderBoardRecord*1000.0f*rate_leaderboard*(1.0f-((0.5f*(level_prev*2.0f-level_max))/level_max)));
			if( !leaderboard_available )
				score_timeattack = 99999999;
			
			ARPGNetwork.SendPacket_DefeatStage( m_StageFinishedWinGame, m_StageClassID, score_timeattack, m_StageAchievePercent );
			m_GameBackup.listRewardItem.AddRange( ARPGNetwork.LatestRewardItem );
			
			yield return null;

			while( GetUIConversationQueuedCount() > 0 || ARPGNetwork.IsNetworkBusy )
				yield return null;

			// A failed packet drops the run name, so a later finish cannot match it.
			if( !ARPGNetwork.LatestPacketIsSucceeded )
				m_TimeAttackLeaderBoardName = string.Empty;
			
			if( !string.IsNullOrEmpty( DB.GetDBString( m_StageClassID, "epilogue" ) ) )
			{
				m_StageMusicName = string.Empty;
				m_JukeBox.Stop();
				m_UIConversationVisible = true;
				m_SceneLobby.PopupUIScene( "game_UI", false );
				m_SceneLobby.PopupUIScene( "epilogue_cutscene_UI", true );
				float timeStart = ARUtil.Seconds;
				m_UIConversationVisible = true;
				while( ARUtil.Seconds-timeStart < 14.0f )
					yield return null;
				m_UIConversationVisible = false;
			}
			
			// Read after the server reply, so a level-up from this stage is included.
			int level_new = ( ARPGNetwork.GetCharacter( Avatar.ClassID ) != null )? ARPGNetwork.GetCharacter( Avatar.ClassID ).level : 0;
			List<int> reward_skills;
			bool active_skill_updated = UpdateNewSkills( Avatar.ClassID, level_prev, level_new, out reward_skills );
			bool relic_updated = UpdateNewRelic( Avatar.ClassID );
			AddRewardItemToShow( level_prev != level_new ? level_new : 0, leaderboard_available ? score_timeattack : 0, ARPGNetwork.MoneySilver-money_current, ARPGNetwork.LatestRewardItem, reward_skills );
			ARPGLocalNotification.GetManager().SetStageNotification( DB, m_StageClassID, ARPGNetwork.StageLatestTown );
			ReportSocialProcessing( leaderboard_available, text_leaderboard, score_timeattack, ARPGNetwork.MoneySilver, money_current );

            // Skill or relic changes are sent first. The local descriptions, avatars and icons are
            // refreshed only after the network goes idle.
            if( active_skill_updated || relic_updated )
            {
                ARPGNetwork.SendPacket_ChangeSkill( Avatar.ClassID, new Dictionary<int, int>() );
                while( ARPGNetwork.IsNetworkBusy )
                    yield return null;

                for( int i = 0; i < m_ListAvatarDesc.Count; i++ )
                {
                    m_ListAvatarDesc[i].Update( DB );
                    m_ListAvatar[i].SetCharacterSpecialSkill( ARPGNetwork.GetCharacterSkill(m_ListAvatar[i].ClassID) );
                }
                UpdateGameIcon();
            }
			
            // Reachable stages and quests are recomputed after completion, before listing all
            // missions.
            FindQuest( out m_ListReachableStage, out m_ListQuest );

			UpdateGUIMissionObjectives( true, false );
			
			if( (!AvatarHasBeenDeadPreviously && m_SceneLobby.CheckRequestReviewAvailable( m_StageClassID )) )
			{
				m_SceneLobby.ChangeUIScene( "warning_ratequest_UI", true, false );
			}
			else if( m_SceneLobby.CheckNewNicknameRequire( m_StageClassID ) )
			{
				PauseGame( "warning_request_nickname_UI", true );
			}									

			// Ends the game entirely. The two frames after Grab let the fade capture before
			// teardown.
			if( DB.GetDBInteger( m_StageClassID, "finish_game" ) != 0 )
			{
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
				
				ARFadeScreen.Grab( m_CameraObject );
				yield return null;
				yield return null;
				m_SceneLobby.ShowWaitingPanel( false );
				GUIPopupConversation( null, 0 );
				m_JukeBox.Stop();
				m_JukeBox.clip = null;
				m_SceneLobby.PopupUIScene( "epilogue_cutscene_UI", false );
				ClearAll( true );
				ClearGUIHash();
				m_SceneLobby.ResetUIScene( "splash2" );
				ARFadeScreen.SetFadeTime( Time.time, 1.0f );
				Handheld.StopActivityIndicator();
                this.gameObject.SetActive( false );
            }

			AvatarHasBeenDeadPreviously = false;
			m_GameFinishSequenceStarted = false;
		}
	}
	
	/// <summary>
	/// Exit path: a fixed score and 100 are sent regardless of outcome. The epilogue plays only on
	/// a win. Setting AvatarHasBeenDeadPreviously suppresses the review prompt on the next finish.
	/// </summary>
	private IEnumerator SubSequenceGame_FinishAndReward()
	{
		if( !m_GameFinishSequenceStarted )
		if( StageGameFinished )
		{
			m_GameFinishSequenceStarted = true;

			yield return null;
			yield return null;
			
			while( GetUIConversationQueuedCount() > 0 )
				yield return null;
			
			m_SceneLobby.PopupUIScene( "game_UI", false );
			m_SceneLobby.PopupUIScene( "talk_indicating", false );
			
			if( StageGameFinishedWin && !string.IsNullOrEmpty( DB.GetDBString( m_StageClassID, "epilogue" ) ) )
			{
				float timeStart = ARUtil.Seconds;
				m_SceneLobby.PopupUIScene( "epilogue_cutscene_UI", true );
				m_UIConversationVisible = true;
				while( ARUtil.Seconds-timeStart < 13.0f )
					yield return null;
				m_UIConversationVisible = false;
			}
			m_SceneLobby.PopupUIScene( "epilogue_cutscene_UI", false );
			
			ARPGNetwork.SendPacket_DefeatStage( m_StageFinishedWinGame, m_StageClassID, 99999999, 100 );
			m_SceneLobby.ShowWaitingPanel( true );
			while( ARPGNetwork.IsNetworkBusy )
				yield return null;
			
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			
			ARFadeScreen.Grab( m_CameraObject );
			yield return null;
			yield return null;
			m_SceneLobby.ShowWaitingPanel( false );
			GUIPopupConversation( null, 0 );
			m_JukeBox.Stop();
			m_JukeBox.clip = null;
			float waitTimeStart = Time.time;
			while( Time.time-waitTimeStart < 3.5f )
				yield return null;

			ClearAll( true );
			ClearGUIHash();
			m_SceneLobby.ResetUIScene( "splash2" );
			ARFadeScreen.SetFadeTime( Time.time, 1.0f );
			Handheld.StopActivityIndicator();
            this.gameObject.SetActive( false );
            AvatarHasBeenDeadPreviously = true;
			m_GameFinishSequenceStarted = false;
		}
	}
	
	/// <summary>
	/// Avatars get AI except the selected one, unless bAvatarAI is set; the selected avatar's AI is
	/// reset every frame. NPCs use their pathway method until the pathway finishes, then their
	/// normal method.
	/// </summary>
	private void AIUpdate( bool bAvatarAI )
	{
		for( int i = 0; i < m_ListAvatar.Count; i++ )
		{
			if( bAvatarAI || i != m_AvatarSelected )
			{
				if( m_ListAvatar[i].IsAIFinished() )
				{
					RPC_AIAvatar( m_ListAvatar[i].ID );
				}
			}
			else
				m_ListAvatar[i].ResetAIStatus();
		}
		
		foreach( Character01 npc in m_CM.CharacterList )
		{
			if( npc == Avatar || npc.IsDead() || !npc.IsActive() || !npc.IsAIFinished() )
				continue;
			string rpcfunc_pathway = DB.GetDBString( npc.ClassID, "ai_pathwaytype" );
			string rpcfunc_normal = DB.GetDBString( npc.ClassID, "ai_normaltype" );
			if( !npc.IsPathwayFinished() && m_HashRPCMethod.ContainsKey( rpcfunc_pathway ) )
				m_HashRPCMethod[rpcfunc_pathway].action( npc.ID );
			else if( npc.IsPathwayFinished() && rpcfunc_normal != null && m_HashRPCMethod.ContainsKey( rpcfunc_normal ) )
				m_HashRPCMethod[rpcfunc_normal].action( npc.ID );
			else if( rpcfunc_normal != null )
				Debug.Log( "AI RPC - no method : " + rpcfunc_pathway + " or " + rpcfunc_normal );
		}
	}
	
	private void AIUpdateGameFinished()
	{
		foreach( Character01 npc in m_CM.CharacterList )
		{
			npc.ResetAIStatus();
		}
	}

	// 몹 메소드
	private bool RPC_AIPathway( int chID )
	{
		Character01 ch = m_CM.GetCharacter( chID );
		if( ch.CanAttackOnPathway() )
		{
			Character01 opponent;
			float dist;
			if( m_CM.GetNearestEnemy( ch, 0, ch.GetSizeRadius()+ch.AIDistanceNear, true, out opponent, out dist, null ) )
			{
				if( opponent.IsBuilding() || IsOpenRoute( ch, opponent ) )
				{
					ch.SetAIStatus( Character01.AISTATUS.ATTACK, 0.5f, opponent );
					return true;
				}
			}
		}
		
		ch.SetAIStatus( Character01.AISTATUS.APPROACH, 0.25f, null );
		return true;
	}

	/// <summary>
	/// Targets only enemies between the near and far distances.
	/// </summary>
	private bool RPC_AITower( int chID )
	{
		Character01 ch = m_CM.GetCharacter( chID );
		Character01 opponent = null;
		float dist = 0.0f;
		if( m_CM.GetNearestEnemy( ch, ch.AIDistanceNear, ch.AIDistanceFar, false, out opponent, out dist, null ) )
		{
			ch.SetAIStatus( Character01.AISTATUS.ATTACK, 0.5f, opponent );
		}
		return true;
	}

	private bool RPC_AITowerSummon( int chID )
	{
		Character01 ch = m_CM.GetCharacter( chID );
		Character01 opponent = null;
		float dist = 0.0f;
		if( m_CM.GetNearestEnemy( ch, 0.0f, float.MaxValue, false, out opponent, out dist, null ) )
		{
			ch.SetAIStatus( Character01.AISTATUS.ATTACK, 0.5f, opponent );
		}
		return true;
	}

	/// <summary>
	/// Attacks with no opponent set.
	/// </summary>
	private bool RPC_AIFortress( int chID )
	{
		Character01 ch = m_CM.GetCharacter( chID );
		Character01 opponent = null;
		ch.SetAIStatus( Character01.AISTATUS.ATTACK, 0.5f, opponent );
		return true;
	}
	
	private bool RPC_AIIdler( int chID )
	{
		Character01 ch = m_CM.GetCharacter( chID );
		// Scaling by 0.99999 keeps a random value of 1.0 from producing 20, so rval stays 0 to 19.
		// Five of twenty values idle, 25%.
		int rval = (int)( UnityEngine.Random.value * 20.0f*0.99999f );
		switch( rval )
		{
		case 0:
		case 1:
		case 2:
		case 3:
		case 4:
		default:
			ch.SetAIStatus( Character01.AISTATUS.IDLE, 0.25f, null );
			break;
		case 5:
		case 6:
		case 7:
		case 8:
		case 9:
		case 10:
		case 11:
		case 12:
		case 13:
		case 14:
		case 15:
		case 16:
		case 17:
		case 18:
		case 19:
			Character01 opponent;
			float dist;
			// The fallback search repeats with the fourth argument flipped to false when
			// AITraceRoute is set.
			if( m_CM.GetNearestEnemy( ch, 0, float.MaxValue, true, out opponent, out dist, null ) ||
			    ( ch.AITraceRoute && m_CM.GetNearestEnemy( ch, 0, float.MaxValue, !ch.AITraceRoute, out opponent, out dist, null ) ) )
			{
				// Attack range is the near distance plus both radii. A ready skill is used half
				// the time.
				if( dist < ch.AIDistanceNear+ch.GetSizeRadius()+opponent.GetSizeRadius() )
				{
					if( opponent.IsBuilding() || IsOpenRoute( ch, opponent ) )
					{
						if( ch.CheckCoolDownSkillFromDB() && UnityEngine.Random.value > 0.5f )
							ch.SetAIStatus( Character01.AISTATUS.ATTACKSKILL, 0.25f, opponent );
						else
							ch.SetAIStatus( Character01.AISTATUS.ATTACK, 0.25f, opponent );
						return true;
					}
				}
				ch.SetAIStatus( Character01.AISTATUS.APPROACH, 0.20f+UnityEngine.Random.value*0.10f, opponent );
			}
			break;
		}
		return true;
	}
	
	private bool RPC_AIRush( int chID )
	{
		Character01 ch = m_CM.GetCharacter( chID );
		// Only value 0 idles, 5%. Approach also requires an attack to be available.
		int rval = (int)( UnityEngine.Random.value * 20.0f*0.99999f );
		switch( rval )
		{
		case 0:
			ch.SetAIStatus( Character01.AISTATUS.IDLE, 0.25f, null );
			break;
		default:
			Character01 opponent;
			float dist;
			if( m_CM.GetNearestEnemy( ch, 0, float.MaxValue, true, out opponent, out dist, null ) ||
			    ( ch.AITraceRoute && m_CM.GetNearestEnemy( ch, 0, float.MaxValue, !ch.AITraceRoute, out opponent, out dist, null ) ) )
			{
				if( ch.IsAttackAvailable() && dist < ch.AIDistanceNear+ch.GetSizeRadius()+opponent.GetSizeRadius() )
				{
					if( opponent.IsBuilding() || IsOpenRoute( ch, opponent ) )
					{
						ch.SetAIStatus( Character01.AISTATUS.ATTACK, 0.25f, opponent );
						return true;
					}
				}
				
				if( ch.IsAttackAvailable() )
					ch.SetAIStatus( Character01.AISTATUS.APPROACH, 0.20f+UnityEngine.Random.value*0.10f, opponent );
			}
			break;
		}
		return true;
	}

	private bool RPC_AIRushWithSkill( int chID )
	{
		Character01 ch = m_CM.GetCharacter( chID );
		int rval = (int)( UnityEngine.Random.value * 20.0f*0.99999f );
		switch( rval )
		{
		case 0:
			ch.SetAIStatus( Character01.AISTATUS.IDLE, 0.25f, null );
			break;
		default:
			Character01 opponent;
			float dist;
			if( m_CM.GetNearestEnemy( ch, 0, float.MaxValue, true, out opponent, out dist, null ) ||
			    ( ch.AITraceRoute && m_CM.GetNearestEnemy( ch, 0, float.MaxValue, !ch.AITraceRoute, out opponent, out dist, null ) ) )
			{
				// The skill is used whenever it is off cooldown, regardless of distance.
				if( ch.CheckCoolDownSkillFromDB() )
				{
					ch.SetAIStatus( Character01.AISTATUS.ATTACKSKILL, 0.25f, opponent );
				}
				else
				{
					if( ch.IsAttackAvailable() && dist < ch.AIDistanceNear+ch.GetSizeRadius()+opponent.GetSizeRadius() )
					{
						if( opponent.IsBuilding() || IsOpenRoute( ch, opponent ) )
						{
							ch.SetAIStatus( Character01.AISTATUS.ATTACK, 0.25f, opponent );
							return true;
						}
					}
					
					if( ch.IsAttackAvailable() )
						ch.SetAIStatus( Character01.AISTATUS.APPROACH, 0.20f+UnityEngine.Random.value*0.10f, opponent );
				}
			}
			break;
		}
		return true;
	}
}
