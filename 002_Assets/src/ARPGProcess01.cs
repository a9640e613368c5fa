/*
 * Runs one game stage as a per-frame state machine. Initialize runs once: it registers the RPC_
 * methods by reflection, loads the database and GUI textures, and finds the camera. Restart then
 * resets objectives and stacks, builds a new character manager, loads the avatars and starts the
 * game UI, so it must run before Update can use m_CM. Each Update reads input and advances the
 * characters. It then settles characters that died more than 2.5 seconds ago, checks win and
 * defeat, spawns drops, and works through the trigger, event, talk and conversation stacks before
 * placing the camera. PauseGame and ResumeGame switch time pause, stage visibility and UI scenes
 * between play and menus.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

public partial class ARPGProcess01 : MonoBehaviour
{
	private GameObject m_ImageCarrier;

	public float m_ToWinHoleOut;

	public int[] m_ToWinKillClassIDs;

	public int m_ToWinKillCount;

	public int[] m_ToWinTalkClassIDs;

	public float m_ToDefeatTimeOut;

	public int[] m_ToDefeatProtectClassIDs;

	private bool m_UIConversationVisible;

	private int m_UIConversationCount;

	private int m_UIConversationIconBelongClassID;

	private float m_UIConversationIconLatest;

	private bool m_UITalkBoxVisible;

	private float m_UITalkBoxLatest;

	private bool m_UIEventPathwayVisible;

	private int m_EventPathwayCount;

	private float m_NextStageSequenceStarted;

	public int m_NextStageClassID;

	public int m_PrevStageClassID;

	public int m_StartupStageIndex;

	public bool m_OptionAIAvatar;

	public bool m_OptionGamePaused;

	public float m_OptionGamePausedTime;

	private float m_TimeStageStarted;

	private float m_RealTimeStageStarted;

	private float m_TimeStageDuration;

	private float m_TimeStageFinished;

	private bool m_StageFinishedWinGame;

	private int m_StageAchievePercent;

	public SceneLobby03 m_SceneLobby;

	public AudioSource m_JukeBox;

	public GameObject m_CameraObject;

	private Camera m_Camera;

	public Vector3 m_CameraLookAt;

	private float m_fQuakeFactor;

	public float m_CameraLookAtYaw;

	private Texture2D m_GUITexturePressingAttack1;

	private Texture2D m_GUITextureGauge;

	private bool m_UIButtonPressing;

	private bool m_UIButtonAttackReserved;

	private bool m_UIButtonAttackPreviously;

	private bool m_GUIPositionInitialized;

	private float m_GUIPositionStick;

	private float m_GUIPositionAttack;

	private float m_GUIPositionSkillA;

	private float m_GUIPositionSkillB;

	private float m_GUIPositionSkillC;

	private float m_GUIPositionHealing;

	private int m_StageClassID;

	private bool m_StageIsSkippable;

	private string m_StagePrefabName;

	private string m_StageGamerulePrefabName;

	private string m_StageDisplayName;

	private List<int> m_ListQuest;

	private List<int> m_ListReachableStage;

	private GameObject m_Stage;

	private Light[] m_ListStageLight;

	private Vector3 m_PositionLightUpdated;

	private TestStageInfo m_StageInfo;

	private TestGameRuleCarrier m_GameRule;

	private int m_PortalStageIDAtJustFinish;

	private bool m_PortalActivated;

	private ARPGCharacterManager m_CM;

	private int m_AvatarSelected;

	private int m_AvatarSelectedPrev;

	private float m_AvatarSelectionChanged;

	public Character01 m_AvatarContact;

	private int m_KillMonsterCount;

	private int m_KillBossCount;

	private int m_MaxItemGradeAchieved;

	private int m_MaxRelicCountAchieved;

	private int m_RewardLevel;

	private long m_RewardScore;

	private long m_RewardGold;

	private string m_TimeAttackLeaderBoardName;

	private float m_TimeAttackLeaderBoardRecord;

	private Canvas m_Canvas;

	private EventSystem m_EventSystem;

	private RectTransform m_WidgetCurrent;

	private string m_WidgetCurrentPath;

	private bool m_GameFinishSequenceStarted;

	public ARPGProcess01()
	{
	}

	/// <summary>
	/// FindObjectOfType searches the loaded scene on every call and returns null when no active
	/// ARPGProcess01 exists, so callers in hot paths should cache the result.
	/// </summary>
	public static ARPGProcess01 Get()
	{
		return Object.FindObjectOfType<ARPGProcess01>();
	}

	/// <summary>
	/// Guarded by IsInitialized, so Restart can call it on every restart and the reflection scan,
	/// database load and texture loading happen only once.
	/// </summary>
	private void Initialize()
	{
		if (IsInitialized)
		{
			return;
		}
		IsInitialized = true;
		// DeclaredOnly with NonPublic picks private and protected instance methods of this class
		// alone. Each name containing "RPC_" is stored under that exact name, so lookups must use
		// the full method name.
		MethodInfo[] methods = typeof(ARPGProcess01).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
		string rpcMethodNames = string.Empty;
		foreach (MethodInfo methodInfo in methods)
		{
			if (methodInfo.Name.Contains("RPC_"))
			{
				m_HashRPCMethod.Add(methodInfo.Name, new RPCItem(this, methodInfo));
				rpcMethodNames = rpcMethodNames + " " + methodInfo.Name;
			}
		}
		Debug.Log("RPC method from ARPGProcess01 :" + rpcMethodNames);
		DB = ARDBAccess2.CreateDB();
		// A database saved under the GAMEDB key replaces the freshly created one: the new database
		// is cleared and then rebuilt from that stored string.
		if (PlayerPrefs.HasKey("GAMEDB"))
		{
			DB.Clear();
			DB.AddDBFromServer(PlayerPrefs.GetString("GAMEDB"));
		}
		ARUtil.GetManager();
		ARPGObjectManager.GetManager();
		ARGUIUtil.LoadGUIPSD(m_GUITexture, "GUI/_ui/", "pro_UI", 1164f, 640f);
		m_GUITexturePressingAttack1 = ARResource.Load("GUI/big2", typeof(Texture2D)) as Texture2D;
		m_GUITextureGauge = ARResource.Load("GUI/gauge_hp_yellow", typeof(Texture2D)) as Texture2D;
		// m_CameraObject must carry a Camera component. The Camera found here is handed to each
		// character manager that Restart creates.
		m_Camera = m_CameraObject.GetComponent<Camera>();
		m_CameraLookAt = Vector3.zero;
	}

	/// <summary>
	/// Restarts the current stage from scratch. Objectives, event stacks and dead-character records
	/// are cleared, and the new character manager gets delegates back into this class for grid,
	/// path, quake and sound queries.
	/// </summary>
	public void Restart()
	{
		Initialize();
		m_ToWinHoleOut = 0f;
		m_ToWinKillClassIDs = null;
		m_ToWinKillCount = 0;
		m_ToWinTalkClassIDs = null;
		m_ToDefeatTimeOut = 0f;
		m_ToDefeatProtectClassIDs = null;
		m_ListTrigger.Clear();
		m_ListEventStacked.Clear();
		m_ListUIConversationStacked.Clear();
		m_ListUITalkBoxStacked.Clear();
		m_ListDeadCharInFrame.Clear();
		m_ListDeadCharInStage.Clear();
		m_ListTalkCharInStage.Clear();
		m_CM = new ARPGCharacterManager(DB, this, m_Camera);
		m_CM.IsOpenPlace = IsOpenPlace;
		m_CM.IsOpenRoute = IsOpenRoute;
		m_CM.GetPathNextGate = GetPathNextGate;
		m_CM.GetGridIndexX = GetGridIndexX;
		m_CM.GetGridIndexY = GetGridIndexY;
		m_CM.IsEqualGrid = IsEqualGrid;
		m_CM.AddQuake = AddQuake;
		m_CM.PlaySoundClip = PlaySoundClip;
		m_CM.PlaySoundClipRandom = PlaySoundClipRandom;
		m_NextStageSequenceStarted = 0f;
		m_NextStageClassID = 0;
		// GetInt returns 0 when StageIndex has never been saved, so a fresh install starts with
		// stage class ID 0.
		m_StartupStageIndex = PlayerPrefs.GetInt("StageIndex");
		m_StageClassID = m_StartupStageIndex;
		m_StageIsSkippable = IsStageSkippable(DB, m_StageClassID);
		m_StageMusicName = string.Empty;
		Debug.Log("Start Stage Index : " + m_StartupStageIndex);
		m_ListAvatarDesc.Clear();
		// Slots 0 to 4 are tried. Slots whose Create returns null are skipped, so the list can
		// hold fewer than five entries and a list index need not match its slot number.
		for (int i = 0; i < 5; i++)
		{
			ARPGAvatarInfo avatarInfo = ARPGAvatarInfo.Create(i, DB);
			if (avatarInfo != null)
			{
				m_ListAvatarDesc.Add(avatarInfo);
			}
		}
		m_ListAvatar.Clear();
		// talk_indicating is opened only while OnGUIGameUIStart runs and is hidden again straight
		// after it.
		m_SceneLobby.PopupUIScene("game_UI", true);
		m_SceneLobby.PopupUIScene("talk_indicating", true);
		OnGUIGameUIStart();
		m_SceneLobby.PopupUIScene("talk_indicating", false);
		SetAIPlay(m_OptionAIAvatar);
		// The joystick's screen-space rest point comes from move_bar. Update places btn_move at
		// this point plus m_UIJoystickDelta, and the delta starts at zero so the knob begins
		// centred.
		RectTransform moveBar = FindRectTransform(m_Canvas.transform, "move_bar");
		m_UIJoystickImgCenter = RectTransformUtility.WorldToScreenPoint(m_Canvas.worldCamera, moveBar.position);
		m_UIJoystickCenter = moveBar.rect.center;
		m_UIJoystickDelta = Vector2.zero;
		// Reset runs before SetFocusAvatar(0), so focus is set on the state Reset leaves behind.
		Reset();
		SetFocusAvatar(0);
		m_GameBackup.CreateNewImport();
	}

	public void SetAIPlay(bool val)
	{
		m_OptionAIAvatar = val;
	}

	/// <summary>
	/// When the relic has a gimmick skill, that skill's cooldown starts now. A freshly equipped
	/// relic therefore cannot fire until its full skillcooldown has passed. Every avatar then
	/// recomputes its equipment stats.
	/// </summary>
	public void ChangeRelic(int relic_classid)
	{
		int skillClassID = DB.GetDBInteger(relic_classid, "gimmick_skill");
		if (skillClassID > 0)
		{
			float skillCooldown = DB.GetDBNumber(skillClassID, "skillcooldown");
			CoolDown.SetCoolDown(skillClassID, Time.time, skillCooldown);
		}
		foreach (Character01 avatar in m_ListAvatar)
		{
			avatar.UpdateCharacterEquipmentStat();
		}
	}

	/// <summary>
	/// Returns false without side effects when the relic's skill is missing or still cooling down.
	/// Otherwise it restarts the cooldown first and casts the skill from the focused Avatar.
	/// </summary>
	public bool UseRelic(int relic_classid)
	{
		int skillClassID = DB.GetDBInteger(relic_classid, "gimmick_skill");
		if (DB.IsExist(skillClassID) && CoolDown.CheckCoolDown(skillClassID))
		{
			float skillCooldown = DB.GetDBNumber(skillClassID, "skillcooldown");
			CoolDown.SetCoolDown(skillClassID, Time.time, skillCooldown);
			ARPGCharacterManager.InvokeSkill(DB, Avatar, skillClassID);
			return true;
		}
		return false;
	}

	public void PauseGame(string windowname_to_open = "Equip_Info_UI", bool bShowStage = false)
	{
		// Pausing is ignored while a conversation or event pathway is on screen, so those
		// sequences cannot be interrupted by a menu.
		if (!m_UIConversationVisible && !m_UIEventPathwayVisible)
		{
			m_SceneLobby.PopupUIScene("talk_indicating", false);
			// Clears all five portal indicator slots so none stay drawn over the menu.
			for (int i = 0; i < 5; i++)
			{
				GUIPortalIndicator(i, false, false, false, Vector3.zero, 0f, 0f);
			}
			m_OptionGamePaused = true;
			m_OptionGamePausedTime = ARUtil.Seconds;
			// Time stops only when the stage is still running. After a win or defeat the finish
			// sequence keeps its time scale.
			ARPGTimeScaleManager.SetTimePause(m_OptionGamePaused && !StageGameFinished);
			ARPGTextMesh.ShowImages = false;
			RenderSettings.ambientLight = Color.white;
			m_SceneLobby.ResetUIScene(windowname_to_open);
			// The stage hierarchy is hidden unless the caller asks to keep it visible behind the
			// window.
			m_Stage.SetActive(bShowStage);
		}
	}

	/// <summary>
	/// Applies no guard and always returns to play. Skills, level, experience and equipment visuals
	/// are reloaded from ARPGNetwork for each avatar, and the avatar descriptions are rebuilt,
	/// because the paused menus can change them.
	/// </summary>
	public void ResumeGame()
	{
		m_SceneLobby.ShowLobbyTutorial(null, false);
		m_OptionGamePaused = false;
		ARPGTimeScaleManager.SetTimePause(m_OptionGamePaused);
		ARPGTextMesh.ShowImages = true;
		m_Stage.SetActive(true);
		// Restores the stage's own lighting, which PauseGame had replaced with a white ambient
		// light.
		m_StageInfo.m_RenderSetting.ApplyEnvironmentToUnity();
		m_SceneLobby.CloseUIScene();
		m_SceneLobby.PopupUIScene("game_UI", true);
		m_SceneLobby.PopupUIScene("talk_indicating", false);
		for (int i = 0; i < m_ListAvatar.Count; i++)
		{
			int[] characterSkill = ARPGNetwork.GetCharacterSkill(m_ListAvatar[i].ClassID);
			m_ListAvatar[i].SetCharacterSpecialSkill(characterSkill);
			ARPGNetwork.CCharacterData characterData = ARPGNetwork.GetCharacter(m_ListAvatar[i].ClassID);
			if (characterData != null)
			{
				m_ListAvatar[i].UpdateCharacterLevel(characterData.level, characterData.experience, false);
			}
			m_ListAvatar[i].UpdateCharacterEquipVisual();
		}
		m_ListAvatarDesc.Clear();
		for (int j = 0; j < 5; j++)
		{
			ARPGAvatarInfo avatarInfo = ARPGAvatarInfo.Create(j, DB);
			if (avatarInfo != null)
			{
				m_ListAvatarDesc.Add(avatarInfo);
			}
		}
		UpdateGUIPosition();
		UpdateGameIcon();
	}

	/// <summary>
	/// Quitting through this path while the stage is still running is recorded as a defeat with the
	/// value 100.
	/// </summary>
	public void FinishGame()
	{
		ResumeGame();
		if (!StageGameFinished)
		{
			SetGameWinOrDefeat(Time.time, false, 100);
		}
	}

	private void OnDestroy()
	{
		m_CM.Clear(null);
		m_GUITexture.Clear();
	}

	private void Update()
	{
		if (!m_OptionGamePaused && !m_UIConversationVisible)
		{
			// The quake offset changes sign each unpaused frame, so the camera jitters around its
			// rest position. For example, a factor of 0.4 moves the camera up 0.4 on one frame and
			// down 0.4 on the next, with x and z moving by ±0.2. When paused, the last offset is
			// held.
			m_fQuakeFactor = -1f * m_fQuakeFactor;
		}
		// Escape first advances a queued conversation. With no conversation it pauses the game,
		// and if already paused it opens the quit warning.
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			if (GetUIConversationQueuedCount() > 0)
			{
				ProcUIConversationStack(false, true);
			}
			else if (!m_OptionGamePaused)
			{
				PauseGame();
			}
			else
			{
				m_SceneLobby.ChangeUIScene("warning_quit_UI", true, false);
			}
		}
		UpdateStageRenderOption();
		m_CM.Update();
		if (!StageGameFinished)
		{
			UpdateGameruleSpawn();
		}
		RectTransform moveButton = GetGUIHash("btn_move");
		Vector3 position;
		// Converts the joystick screen point onto btn_move's plane so the knob follows the thumb
		// under any canvas camera.
		RectTransformUtility.ScreenPointToWorldPointInRectangle(moveButton, m_UIJoystickDelta + m_UIJoystickImgCenter, m_Canvas.worldCamera, out position);
		moveButton.transform.position = position;
		List<int> deadCharacterIDs = new List<int>();
		m_ListDeadCharInFrame.Clear();
		foreach (Character01 character in m_CM.CharacterList)
		{
			// A death is processed only 2.5 seconds after it happens and only while the character
			// is still active, which leaves time for the death animation. Non-avatars are removed
			// further down, so each is counted once.
			if (character.IsDead() && character.TimeDead + 2.5f < Time.time && character.IsActive())
			{
				if (!IsAvatar(character))
				{
					if (character.Type == Character01.CHARTYPE.monster)
					{
						m_KillMonsterCount++;
					}
					else if (character.Type == Character01.CHARTYPE.boss)
					{
						m_KillBossCount++;
					}
					deadCharacterIDs.Add(character.ID);
					// m_ListDeadCharInFrame only records which class IDs died this frame, and its
					// values are never read here. m_ListDeadCharInStage counts kills per class for
					// the whole stage: two kills of class 7 give {7: 2}.
					if (!m_ListDeadCharInFrame.ContainsKey(character.ClassID))
					{
						m_ListDeadCharInFrame.Add(character.ClassID, 0);
					}
					if (!m_ListDeadCharInStage.ContainsKey(character.ClassID))
					{
						m_ListDeadCharInStage.Add(character.ClassID, 1);
					}
					else
					{
						m_ListDeadCharInStage[character.ClassID]++;
					}
				}
				else if (IsFocusAvatar(character))
				{
					SwapFocusAvatar();
				}
				if (IsAvatar(character))
				{
					character.SetActive(false); // a dead avatar stays in the party, its body goes once, as a monster's does
				}
				string deadEffect = DB.GetDBString(character.ClassID, "dead_effect");
				if (!string.IsNullOrEmpty(deadEffect))
				{
					AREffect.CreateInstance(deadEffect, character.GetPosition(), character.GetRotation(), 0f, false, null, null, null);
				}
			}
		}
		// Win is tested before defeat. If both hold in the same frame, both calls are made, with
		// the defeat call coming second.
		if (!StageGameFinished)
		{
			if (CheckWin())
			{
				SetGameWinOrDefeat(Time.time, true, 100);
			}
			if (CheckDefeat())
			{
				SetGameWinOrDefeat(Time.time, false, 100);
			}
		}
		UpdateGUIStageObjectives();
		foreach (int deadCharacterID in deadCharacterIDs)
		{
			Character01 deadCharacter = m_CM.GetCharacter(deadCharacterID);
			if (!(deadCharacter == null))
			{
				int[] dropItems = DB.GetDBMultiInteger(deadCharacter.ClassID, "drop_item", ";");
				if (dropItems != null)
				{
					// drop_item is read as pairs of item class ID and percentage chance. The first
					// pair whose chance is at least Random.value × 100 spawns its item, and the
					// loop stops there. For "501;30;502;100", item 501 drops 30% of the time and
					// 502 otherwise.
					for (int j = 0; j < dropItems.Length; j += 2)
					{
						if (!(dropItems[j + 1] < Random.value * 100f))
						{
							Character01 droppedItem = m_CM.Create(dropItems[j], 1, deadCharacter.GetPosition().x, deadCharacter.GetPosition().z, 0f);
							droppedItem.SetBattleFormationOrder(Avatar, -1);
							break;
						}
					}
				}
				// Removal comes after the drop roll because the dead character's position is still
				// needed for the spawn point.
				m_CM.Remove(deadCharacterID);
			}
		}
		ProcTriggerEvaluation();
		ProcContactEvaluation();
		ProcEventStack();
		ProcUITalkStack();
		// A visible conversation advances only on the frame the action key fires. Otherwise the
		// stack may open its next entry, but not while an event pathway is showing.
		if (m_UIConversationVisible && IsActionKeyJustTrigged)
		{
			ProcUIConversationStack(true, false);
		}
		else if (!m_UIEventPathwayVisible)
		{
			ProcUIConversationStack(false, false);
		}
		ProcEventPathway();
		ProcRewardItem();
		ProcPortal();
		ProcAvatarStance();
		foreach (Character01 avatar in m_ListAvatar)
		{
			if (!avatar.IsDead())
			{
				m_CM.ContactDroppedItem(avatar);
			}
		}
		// t rises from 0 to 1 over half a second after a focus change and blends the camera target
		// from the previous avatar to the new one. Example: 0.25 s after the switch, t = 0.5,
		// which is the midpoint.
		float t = Mathf.Clamp01((Time.time - m_AvatarSelectionChanged) * 2f);
		Vector3 avatarPosition = Avatar.GetPosition();
		if (t < 1f && AvatarSided != null)
		{
			avatarPosition = Vector3.Lerp(AvatarSided.GetPosition(), Avatar.GetPosition(), t);
		}
		Vector3 lookAt;
		// The camera follows the avatar when no pathway is running or the pathway asks for
		// FIX_AVATAR. Otherwise it frames the pathway's own camera position.
		if (m_CurrentEventPathway.IsFinished || m_CurrentEventPathway.m_CameraAction == TestGameRuleCarrier.EventPathway.CameraAction.FIX_AVATAR)
		{
			lookAt = avatarPosition + new Vector3(0f, m_CameraLookAtHeight, 0f);
		}
		else
		{
			lookAt = m_CurrentEventPathway.m_CameraPosition + new Vector3(0f, m_CameraLookAtHeight, 0f);
		}
		m_CameraLookAt = lookAt;
		// Applies pitch first, then yaw turned by 180°. With the defaults (yaw 0, pitch 45,
		// distance 19), the camera sits about 13.4 units above and 13.4 units toward −z from the
		// raised look-at point.
		Quaternion cameraRotation = Quaternion.Euler(0f, -180f + m_CameraLookAtYaw, 0f) * Quaternion.Euler(0f - m_CameraLookAtPitch, 0f, 0f);
		Vector3 lookAtToCamera = cameraRotation * Vector3.forward;
		Vector3 cameraPosition = lookAt + m_CameraLookAtDistance * lookAtToCamera;
		Vector3 viewDirection = lookAt - cameraPosition;
		viewDirection.y = 0f;
		Vector3 quakedCameraPosition = new Vector3(cameraPosition.x, cameraPosition.y, cameraPosition.z);
		quakedCameraPosition.x += m_fQuakeFactor * 0.5f;
		quakedCameraPosition.y += m_fQuakeFactor;
		quakedCameraPosition.z += m_fQuakeFactor * 0.5f;
		m_CameraObject.transform.position = quakedCameraPosition;
		// The aim point is 0.8 above the look-at point and gets the same quake offset as the
		// camera, so the whole view shakes rather than just tilting.
		Vector3 worldPosition = lookAt + new Vector3(0f + m_fQuakeFactor * 0.5f, 0.8f + m_fQuakeFactor, 0f + m_fQuakeFactor * 0.5f);
		m_CameraObject.transform.LookAt(worldPosition);
		ProcCameraWork();
		// Cleared at the end of the frame, so an action press is seen by exactly one Update.
		IsActionKeyJustTrigged = false;
	}

	public bool IsInitialized { get; private set; }

	public ARDBAccess2 DB { get; private set; }

	/// <summary>
	/// A finish time of zero means the stage is still running, so any positive stamp marks it
	/// finished.
	/// </summary>
	public bool StageGameFinished
	{
		get
		{
			return m_TimeStageFinished > 0f;
		}
	}

	public float TimeElapsedStageStart
	{
		get
		{
			return Time.time - m_TimeStageStarted;
		}
	}

	public bool StageGameFinishedWin
	{
		get
		{
			return StageGameFinished && m_StageFinishedWinGame;
		}
	}

	public int StageClassID
	{
		get
		{
			return m_StageClassID;
		}
	}

	public List<int> ListQuest
	{
		get
		{
			return m_ListQuest;
		}
	}

	public List<int> ListReachableStage
	{
		get
		{
			return m_ListReachableStage;
		}
	}

	public ARPGAvatarInfo AvatarDesc
	{
		get
		{
			// Returns null until the avatar descriptions are loaded. Otherwise it indexes by the
			// current selection, the same index Avatar uses.
			return (m_ListAvatarDesc.Count <= 0) ? null : m_ListAvatarDesc[m_AvatarSelected];
		}
	}

	public Character01 Avatar
	{
		get
		{
			return (m_ListAvatar.Count <= 0) ? null : m_ListAvatar[m_AvatarSelected];
		}
	}

	/// <summary>
	/// The previously focused avatar. Update blends the camera from it toward Avatar for half a
	/// second after a switch.
	/// </summary>
	public Character01 AvatarSided
	{
		get
		{
			return (m_ListAvatar.Count <= 0) ? null : m_ListAvatar[m_AvatarSelectedPrev];
		}
	}

	public Vector3 AvatarStartupPosition { get; private set; }

	public float AvatarStartupRotation { get; private set; }

	private bool AvatarHasBeenDeadPreviously { get; set; }

	public ARPGCoolDownStatus CoolDown
	{
		get
		{
			return m_CoolDown;
		}
	}

	public bool IsActionKeyJustTrigged { get; private set; }

	/// <summary>
	/// True once any character of the class has been settled as dead during this stage, because
	/// m_ListDeadCharInStage is only cleared by Restart.
	/// </summary>
	public bool IsDeadClassID(int classid)
	{
		return m_ListDeadCharInStage.ContainsKey(classid);
	}

	public List<TestTriggerCarrier> m_ListTrigger = new List<TestTriggerCarrier>();

	private List<ARPGEventItem> m_ListEventStacked = new List<ARPGEventItem>();

	private List<ARPGConversationData> m_ListUIConversationStacked = new List<ARPGConversationData>();

	private List<ARPGTalkBoxData> m_ListUITalkBoxStacked = new List<ARPGTalkBoxData>();

	private List<ARPGConversationData> m_ListConversation = new List<ARPGConversationData>();

	private List<ARPGTalkBoxData> m_ListTalkBox = new List<ARPGTalkBoxData>();

	private List<TestGameRuleCarrier.EventPathway> m_ListEventPathway = new List<TestGameRuleCarrier.EventPathway>();

	private ARPGEventPathway m_CurrentEventPathway = new ARPGEventPathway();

	private Dictionary<string, RPCItem> m_HashRPCMethod = new Dictionary<string, RPCItem>();

	public float m_CameraLookAtHeight = 5f;

	public float m_CameraLookAtPitch = 45f;

	public float m_CameraLookAtDistance = 19f;

	private List<ARPGCameraWorkItem> m_listCameraWorkItem = new List<ARPGCameraWorkItem>();

	private Dictionary<string, RectTransform> m_HashGUI = new Dictionary<string, RectTransform>();

	private Dictionary<string, ARGUITexture> m_GUITexture = new Dictionary<string, ARGUITexture>();

	private float[] m_GUILatestTimePressingButton = new float[5];

	public int m_UIJoystickFingerID = -1;

	public Vector2 m_UIJoystickCenter = new Vector2(0f, 0f);

	public Vector2 m_UIJoystickImgCenter = new Vector2(0f, 0f);

	public Vector2 m_UIJoystickDelta = new Vector2(0f, 0f);

	private string m_StageMusicName = string.Empty;

	private ARPGBackupGameData m_GameBackup = new ARPGBackupGameData();

	private List<ARPGAvatarInfo> m_ListAvatarDesc = new List<ARPGAvatarInfo>();

	private List<Character01> m_ListAvatar = new List<Character01>();

	private List<Light> m_ListLightAvatar = new List<Light>();

	private List<TestPathwayCarrier> m_ListPathway = new List<TestPathwayCarrier>();

	private List<ARPGStagePortalInfo> m_ListPortal = new List<ARPGStagePortalInfo>();

	private List<int> m_ListPortalVisible = new List<int>();

	private ARPGCoolDownStatus m_CoolDown = new ARPGCoolDownStatus();

	private GatePathFinding m_PathFinding = new GatePathFinding();

	private Dictionary<int, int> m_ListDeadCharInFrame = new Dictionary<int, int>();

	private Dictionary<int, int> m_ListDeadCharInStage = new Dictionary<int, int>();

	private List<int> m_ListTalkCharInStage = new List<int>();

	private List<string> m_ListAchievementsCompleted = new List<string>();

	private List<ARPGDropItem> m_ListRewardItemsDropped = new List<ARPGDropItem>();

	private List<int> m_ListRewardRelic = new List<int>();

	private List<int> m_ListRewardSkills = new List<int>();

	private float m_LatestTimeRewardItemNotificated = -100f;

	private float m_VisibleDistance = 38f;

	private float m_VisibleDistanceMax = 38f;

	private float m_VisibleDistanceMin = 20f;

	private int m_VisibleCharactersLimitation = 15;
}
