/*
 * Runs each frame of the action stage and builds each stage in turn. FixedUpdate turns touch,
 * keyboard, gamepad and mouse input into a heading and a set of button flags. It sends them to the
 * avatar with healing first, then skills, then the basic attack, and afterwards runs AI and steps
 * the character manager m_CM. Reset clears the previous stage through ClearAll and loads the new
 * one through ResetStageObject. It then places or creates the party at the portal linked to the
 * previous stage, and sets up pathfinding, timers, stage duration and music. CheckWin and
 * CheckDefeat test the stage-property conditions that ResetStageObject loaded against kill and
 * talk records and the stage clock. OnGUI draws the HUD, slow-motion darkening and stage fades,
 * with helpers that turn RectTransforms into top-left GUI rectangles for hit tests and widget
 * updates.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.IO;


public partial class ARPGProcess01 : MonoBehaviour {
    /// <summary>
    /// Runs once per physics step. Input is gathered fresh each step into local flags. Only
    /// m_UIButtonAttackReserved, the joystick fields and the "previously pressed" fields carry over
    /// to the next step. Touch input takes precedence: keyboard, axes and mouse are read only when
    /// no finger is on the screen.
    /// </summary>
    private void FixedUpdate() {
        // Screen shake decays by 10% per fixed step; a factor of 1.0 falls to about 0.35 after ten
        // steps (0.9^10).
        m_fQuakeFactor = 0.9f * m_fQuakeFactor;
        //-----------------------------------------------------------------------

        bool bInput = false;
        // A world yaw in degrees; it is only meaningful when bInput is true, and the skill and
        // attack branches fall back to the avatar's rotation otherwise.
        float fTargetDegree = 0f;

        bool bButtonAttack = false;
        bool bButtonSkillA = false;
        bool bButtonSkillB = false;
        bool bButtonSkillC = false;
        bool bButtonHealing = false;
        bool bButtonEmotion = false;

        // Buttons are looked up by name every step; a missing entry comes back null, and IsInside
        // then returns false, so that button can never register.
        RectTransform rtBtnAttack = GetGUIHash("btn_attack");
        RectTransform rtBtnSkillA = GetGUIHash("btn_skillA");
        RectTransform rtBtnSkillB = GetGUIHash("btn_skillB");
        RectTransform rtBtnSkillC = GetGUIHash("btn_skillC");
        RectTransform rtBtnHealing = GetGUIHash("btn_healing");

        // Flags are ORed across all touches, so one finger can press a button and drive the
        // joystick, and two fingers on the same button count once.
        foreach (Touch t in Input.touches) {
            // A lifted or cancelled finger presses nothing, and it releases the joystick only if
            // it is the finger that owns it.
            if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
                if (t.fingerId == m_UIJoystickFingerID) {
                    m_UIJoystickFingerID = -1;
                    m_UIJoystickDelta = Vector2.zero;
                }

                continue;
            }
        
            if (IsInside(rtBtnAttack, t.position)) {
                bButtonAttack = true;
                // Reserve an attack only on the press edge: m_UIButtonAttackPreviously holds last
                // step's state, so holding the button reserves once, and the reservation lasts
                // until an attack is accepted or chaining becomes impossible.
                if (!m_UIButtonAttackPreviously) {
                    m_UIButtonAttackReserved = true;
                }

                // Slot order for m_GUILatestTimePressingButton is 0 attack, 1 to 3 skills A to C,
                // 4 healing; the keyboard branch uses the same slots.
                m_GUILatestTimePressingButton[0] = Time.time;
            }
            if (IsInside(rtBtnSkillA, t.position)) {
                bButtonSkillA = true;
                m_GUILatestTimePressingButton[1] = Time.time;
            }
            if (IsInside(rtBtnSkillB, t.position)) {
                bButtonSkillB = true;
                m_GUILatestTimePressingButton[2] = Time.time;
            }
            if (IsInside(rtBtnSkillC, t.position)) {
                bButtonSkillC = true;
                m_GUILatestTimePressingButton[3] = Time.time;
            }
            if (IsInside(rtBtnHealing, t.position)) {
                bButtonHealing = true;
                m_GUILatestTimePressingButton[4] = Time.time;
            }

            // A finger claims the free joystick only if it lands in the left 40% of the screen and
            // within a quarter of the screen height of the joystick image centre; on 1920x1080
            // that is x below 768 and within 270 px.
            if (t.position.x < Screen.width * 0.4f && m_UIJoystickFingerID < 0) {
                if ((t.position - m_UIJoystickImgCenter).magnitude < Screen.height * 0.25f) {
                    m_UIJoystickFingerID = t.fingerId;
                    // The joystick re-centres on the touch-down point, not on the image centre, so
                    // the first delta is always zero.
                    m_UIJoystickCenter = t.position;
                    m_UIJoystickDelta = Vector2.zero;
                }
            }
            if (m_UIJoystickFingerID == t.fingerId) {
                // The delta is recomputed only when the finger moved this step; a resting finger
                // keeps its last delta and keeps steering.
                if (t.deltaPosition.x != 0f || t.deltaPosition.y != 0f) {
                    m_UIJoystickDelta = t.position - m_UIJoystickCenter;
                    // Clamp the stored delta to 10% of screen height, 108 px at 1080 tall; the
                    // heading depends only on its direction.
                    if (m_UIJoystickDelta.magnitude > Screen.height * 0.1f) {
                        m_UIJoystickDelta = m_UIJoystickDelta.normalized * Screen.height * 0.1f;
                    }
                }

                if (m_UIJoystickDelta.magnitude != 0f) {
                    bInput = true;
                    // 57.29578 converts radians to degrees, and y is negated because screen y
                    // grows upward. A drag straight up gives atan2(-1, 0) = -90, plus 90 = 0, so
                    // up means camera forward once m_CameraLookAtYaw is added; a drag right gives
                    // 90.
                    fTargetDegree = 57.29578f * Mathf.Atan2(-m_UIJoystickDelta.y, m_UIJoystickDelta.x) + 90f + m_CameraLookAtYaw;
                }
            }
        }

        // With no touches the joystick is released every step, and the desktop and gamepad inputs
        // below are read instead.
        if (Input.touchCount <= 0) {
            m_UIJoystickFingerID = -1;
            m_UIJoystickDelta = Vector2.zero;

            if (Input.GetKey(KeyCode.B)) {
                bButtonEmotion = true;
            }

            // Dead zone: the sum of the absolute axis values must exceed 0.15 before the axes
            // count as steering.
            if (Mathf.Abs(Input.GetAxis("Horizontal")) + Mathf.Abs(Input.GetAxis("Vertical")) > 0.15f) {
                bInput = true;
                Vector2 input_normal = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical")).normalized;
                // Same heading formula as the touch joystick, using the normalized axes: (0, 1)
                // gives 0 degrees plus the camera yaw.
                fTargetDegree = 57.29578f * Mathf.Atan2(-input_normal.y, input_normal.x) + 90f + m_CameraLookAtYaw;
                // Mirror the axis direction into the joystick delta at a fixed length of 7% of
                // screen height, about 75.6 px at 1080, so the delta is non-zero while the
                // keyboard or gamepad steers.
                m_UIJoystickDelta = Screen.height * 0.07f * input_normal;
            }
            // IsMouseClicked is true while the left button is held over the widget, so holding the
            // mouse acts like holding a touch; the reservation is still edge-triggered.
            if(Input.GetKey(KeyCode.V) || IsMouseClicked(rtBtnAttack) || Input.GetButton("Fire1")) {
                bButtonAttack = true;
                if (!m_UIButtonAttackPreviously) {
                    m_UIButtonAttackReserved = true;
                }

                m_GUILatestTimePressingButton[0] = Time.time;
            }
            if (Input.GetKey(KeyCode.C) || IsMouseClicked(rtBtnSkillA) || Input.GetButton("Fire2")) {
                bButtonSkillA = true;
                m_GUILatestTimePressingButton[1] = Time.time;
            }
            if (Input.GetKey(KeyCode.X) || IsMouseClicked(rtBtnSkillB) || Input.GetButton("Fire3")) {
                bButtonSkillB = true;
                m_GUILatestTimePressingButton[2] = Time.time;
            }
            if (Input.GetKey(KeyCode.Z) || IsMouseClicked(rtBtnSkillC) || Input.GetButton("Fire3")) {
                bButtonSkillC = true;
                m_GUILatestTimePressingButton[3] = Time.time;
            }
            if (Input.GetKey(KeyCode.A) || IsMouseClicked(rtBtnHealing) || Input.GetButton("Fire4")) {
                bButtonHealing = true;
                m_GUILatestTimePressingButton[4] = Time.time;
            }
        }

        // Drop a pending reservation whenever the avatar cannot chain its default skill right now,
        // so an old press does not fire later.
        if (!Avatar.IsSkillDefaultChainReservable) {
            m_UIButtonAttackReserved = false;
        }

        // Movement stops while paused, while a conversation is open, or once the next-stage
        // sequence has a start time above zero.
        if (!m_OptionGamePaused && !m_UIConversationVisible && m_NextStageSequenceStarted <= 0f && bInput) {
            Avatar.Move(fTargetDegree);
        }

        // Only one action runs per step: healing beats skills and skills beat attack. Healing is
        // the only one not blocked by an open conversation.
        if (!m_OptionGamePaused && bButtonHealing) {
            UseRelic(ARPGNetwork.GetCharacterRelic(Avatar.ClassID, ARPGNetwork.RELIC.POTION));
        }
        else if (!m_OptionGamePaused && !m_UIConversationVisible && (bButtonSkillA || bButtonSkillB || bButtonSkillC)) {
            // If several skill buttons are held, A wins over B and B wins over C.
            int skill_id = bButtonSkillA ? AvatarDesc.SkillClassID[0] : (bButtonSkillB ? AvatarDesc.SkillClassID[1] : AvatarDesc.SkillClassID[2]);

            Character01 target_char = null;
            float target_distance = 0f;
            // A "lockontarget" value of 0 for the skill sets the search range to 0, which turns
            // auto-targeting off.
            float autotarget_distance = (DB.GetDBInteger(skill_id, "lockontarget") == 0) ? 0f : Avatar.AutotargetDistance;

            // Without stick input the skill keeps the avatar's current facing.
            float target_degree = bInput ? fTargetDegree : Avatar.GetRotation();
            if (autotarget_distance > 0f) {
                // First search a narrow cone (AutotargetMinDegree) around the facing. If that
                // finds nothing, take the nearest enemy in any direction within range.
                if(!m_CM.GetNearestEnemyDirectional(Avatar, Avatar.GetDirection().normalized, 0f, Avatar.AutotargetMinDegree, autotarget_distance, true, out target_char, out target_distance)) {
                    m_CM.GetNearestEnemy(Avatar, 0f, autotarget_distance, true, out target_char, out target_distance);
                }

                if (target_char != null) {
                    Vector3 target_direction = (Avatar.GetPosition() - target_char.GetPosition()).normalized;
                    // The direction runs from the target to the avatar, and atan2(z, -x) + 90
                    // turns it into a yaw facing the target. A target due +x gives (-1, 0, 0),
                    // atan2(0, 1) = 0, so the yaw is 90, which is +x.
                    target_degree = 57.29578f * Mathf.Atan2(target_direction.z, -target_direction.x) + 90f;
                }
            }

            // AITarget is recorded only when the skill actually started; it may be null when
            // nothing was found.
            if (Avatar.SkillFromSelection(skill_id, target_degree)) {
                Avatar.AITarget = target_char;
            }
        }
        else if (!m_OptionGamePaused && (m_UIButtonAttackReserved || bButtonAttack)) {
            // Runs for a press this step or for a reservation left by an earlier press that could
            // not attack yet.
            Character01 nearest_enemy = null;
            float nearest_distance = 0f;
            float autotarget_distance = (DB.GetDBInteger(Avatar.GetNextAttackSkillID(), "lockontarget") == 0) ? 0f : Avatar.AutotargetDistance;

            float target_degree = bInput ? fTargetDegree : Avatar.GetRotation();

            // The target search follows the stick when it is held, otherwise the avatar's facing.
            Vector3 dir2target = bInput ? Quaternion.Euler(0f, fTargetDegree, 0f) * Vector3.forward : Avatar.GetDirection().normalized;
            bool hasEnemy = true;
            if (autotarget_distance > 0f) {
                // Try the narrow cone first, then the wider AutotargetDegree cone. Unlike skills
                // there is no all-around fallback, so hasEnemy is false when both cones are empty.
                if (!m_CM.GetNearestEnemyDirectional(Avatar, dir2target, 0f, Avatar.AutotargetMinDegree, autotarget_distance, true, out nearest_enemy, out nearest_distance)) {
                    if (!m_CM.GetNearestEnemyDirectional(Avatar, dir2target, 0f, Avatar.AutotargetDegree, autotarget_distance, true, out nearest_enemy, out nearest_distance)) {
                        hasEnemy = false;
                    }
                }

                if (nearest_enemy != null) {
                    Vector3 target_direction = (Avatar.GetPosition() - nearest_enemy.GetPosition()).normalized;
                    target_degree = 57.29578f * Mathf.Atan2(target_direction.z, -target_direction.x) + 90f;
                }
            }
            else if (m_AvatarContact != null && m_CM.IsGroupAlly(Avatar.GroupID, m_AvatarContact.GroupID)) {
                // When auto-targeting is off and the avatar is touching an ally, look for enemies
                // within 1.5 times the contact distance; with none, hasEnemy becomes false.
                float distance_contactable = GetContactableDistance(Avatar, m_AvatarContact);
                if (!m_CM.GetNearestEnemyDirectional(Avatar, 0f, 180f, distance_contactable * 1.5f /* include attack-range */, true, out nearest_enemy, out nearest_distance)) {
                    hasEnemy = false;
                }
            }

            // The swing is skipped only when the avatar touches an ally and no enemy is near, so
            // pressing attack beside an ally does not strike. In every other case it attacks, and
            // the reservation clears only if the attack is accepted.
            if (hasEnemy || m_AvatarContact == null || !m_CM.IsGroupAlly(Avatar.GroupID, m_AvatarContact.GroupID)) {
                if (!m_UIConversationVisible && Avatar.Attack(target_degree)) {
                    Avatar.AITarget = nearest_enemy;
                    m_UIButtonAttackReserved = false;
                }
            }

            // The flag is set only on a fresh press while the avatar is not rigid; this method
            // never clears it.
            if (Avatar.IsRigid() == Character01.RIGIDTYPE.NONE && !m_UIButtonAttackPreviously) {
                IsActionKeyJustTrigged = true;
            }
        }

        // The emotion key plays "event01" on every avatar and falls back to "win01" when that
        // animation does not start. It is ignored if skill A or B was held on the previous step.
        if (!m_UIButtonPressing && bButtonEmotion) {
            for (int i = 0; i < m_ListAvatar.Count; i++) {
                if (!m_ListAvatar[i].DoAnimation("event01", 0f, true, true)) {
                    m_ListAvatar[i].DoAnimation("win01", 0f, true, true);
                }
            }
        }
        
        if (!StageGameFinished) {
            // AI drives the avatar only when the AI option is on and the player is not steering,
            // so stick input overrides auto-play for that step.
            AIUpdate(m_OptionAIAvatar && !bInput);
        }
        else {
            AIUpdateGameFinished();
        }

        // Characters are stepped after all of this step's commands are issued.
        m_CM.FixedUpdate();

        // These must stay last, since they hold this step's state for next step's edge checks;
        // m_UIButtonPressing tracks only skills A and B.
        m_UIButtonPressing = bButtonSkillA || bButtonSkillB;
        m_UIButtonAttackPreviously = bButtonAttack;
    }

    private void OnDrawGizmos() {
    }

    private void OnDrawGizmosSelected() {
    }

    /// <summary>
    /// Unity can call this several times per frame, once per GUI event, so the drawing calls check
    /// the event type where needed.
    /// </summary>
    void OnGUI() {
        // Button font size is 4% of screen height, truncated; 1080 px tall gives 43.
        GUI.skin.button.fontSize = (int)(Screen.height * 0.04f);

        if (!m_OptionGamePaused && !m_UIConversationVisible) {
            ProcUIHPBar();
        }
        ProcUIBase();
        // Text-mesh images are hidden while conversations are queued or the game is paused.
        ARPGTextMesh.ShowImages = !(GetUIConversationQueuedCount() > 0 || m_OptionGamePaused) ? true : false;
        // With no avatar both values are zero, and ProcUIStatusDamaged then hides the indicator
        // because it needs hp_ratio above zero.
        ProcUIStatusDamaged((Avatar != null) ? Avatar.StatusHPRatio : 0f, (Avatar != null) ? Avatar.TimeDamagedLatest : 0f);

        float fTimeScaleCurrent, fTimeScaleTarget;
        ARPGTimeScaleManager.GetLatestTimeScale(out fTimeScaleCurrent, out fTimeScaleTarget);
        ProcUIScreenEffect(fTimeScaleCurrent, fTimeScaleTarget);

        // Flush image draws only during Repaint, the GUI event in which drawing takes effect.
        if (Event.current.type.Equals(EventType.Repaint)) {
            AREffect.FlushImages();
            ARUtil.FlushImages(false);
        }

        // Fade in from black over 0.5 s: alpha is 1 - 2t, so 0.5 at t = 0.25 s and 0 at 0.5 s.
        if (m_TimeStageStarted + 0.5f > Time.time) {
            ARUtil.DrawImage(
                Rect.MinMaxRect(0f, 0f, Screen.width, Screen.height),
                null,
                new Color(0f, 0f, 0f, 1f - (Time.time - m_TimeStageStarted) * 2f)
            );
        }

        // Fade toward black for 0.4 s after the next-stage sequence starts: alpha is 0.5 * t *
        // 3.333, which is about t / 0.6, so 0.333 at 0.2 s and about 0.667 at 0.4 s.
        if (m_NextStageSequenceStarted > 0f && m_NextStageSequenceStarted + 0.4f > Time.time) {
            ARUtil.DrawImage(
                Rect.MinMaxRect(0f, 0f, Screen.width, Screen.height),
                null,
                new Color(0f, 0f, 0f, 0.5f * (Time.time - m_NextStageSequenceStarted) * 3.333333f)
            );
        }
    }

    /// <summary>
    /// Tears down objects that belong to one stage. With the default false the party, its
    /// descriptors, the character manager and the avatar lights survive, which is how Reset carries
    /// the party into the next stage. True removes those as well.
    /// </summary>
    private void ClearAll(bool remove_all_characters = false) {
        // 포탈 초기화
        for (int i = 0; i < 5; i++) {
            // All five portal indicators are switched off.
            GUIPortalIndicator(i, false, false, false, Vector3.zero);
        }

        // Dropped rewards are destroyed one by one before the list is emptied.
        for (int i = 0; i < m_ListRewardItemsDropped.Count; i++) {
            m_ListRewardItemsDropped[i].Destroy();
        }
        m_ListRewardItemsDropped.Clear();
        
        SetUITalkBox(null);
        m_ListEventStacked.Clear();
        m_ListUITalkBoxStacked.Clear();

        m_PathFinding.Clear();
        
        if (remove_all_characters) {
            m_ListAvatar.Clear();
            m_ListAvatarDesc.Clear();
            m_CM.Clear();
        }
        
        m_ListPathway.Clear();
        AREffect.ClearInstances();
        
        // The game rule object is destroyed and the reference nulled so ResetStageObject can build
        // a fresh one.
        if (m_GameRule != null) {
            UnityEngine.Object.Destroy(m_GameRule.gameObject);
        }
        m_GameRule = null;

        // The background is unloaded only when a stage was loaded.
        if (m_Stage != null) {
            ARPGObjectManager.GetManager().UnloadBGObject();
        }

        m_Stage = null;

        if (remove_all_characters) {
            if (m_CM != null) {
                m_CM.Clear();
            }

            m_ListAvatar.Clear();
            // Avatar lights are separate GameObjects attached under avatar heads by Reset, so they
            // are destroyed explicitly.
            for (int i = 0; i < m_ListLightAvatar.Count; i++) {
                UnityEngine.Object.Destroy(m_ListLightAvatar[i].gameObject);
            }
            m_ListLightAvatar.Clear();
        }

        if (m_ImageCarrier != null) {
            UnityEngine.Object.Destroy(m_ImageCarrier);
        }
        m_ImageCarrier = null;

        // Runs last, after every stage reference above has been released.
        ARPGObjectManager.GetManager().CollectGarbageOriginalModels();
    }

    /// <summary>
    /// Builds the current stage. The order matters: ClearAll, avatar descriptors, ResetStageObject
    /// (which fills the portals and the game rule), start position, character-manager trim, create
    /// or reposition avatars, lights, pathfinding, timers, duration, music and achievements.
    /// </summary>
    private void Reset() {
        // If the stage just left has a non-empty "epilogue" entry, the epilogue cutscene UI is
        // popped up, then the game UI.
        if (DB.IsExist(m_PrevStageClassID) && !string.IsNullOrEmpty(DB.GetDBString(m_PrevStageClassID, "epilogue"))) {
            m_SceneLobby.PopupUIScene("epilogue_cutscene_UI", false);
            m_SceneLobby.PopupUIScene("game_UI", true);
        }

        ClearAll();
        Debug.Log("startup : clean previous objects");
        
        #region [CHARACTER CREATION]
        // 캐릭터 생성
        m_ListAvatarDesc.Clear();
        // Descriptors are requested for slots 0 to 4; slots that return null are skipped, so the
        // list can be shorter or empty.
        for (int i = 0; i < 5; i++) {
            ARPGAvatarInfo desc = ARPGAvatarInfo.Create(i, DB);
            if (desc != null) {
                m_ListAvatarDesc.Add(desc);
            }
        }
        // Only the first descriptor is kept, so m_ListAvatarDesc ends with at most one entry.
        if (m_ListAvatarDesc.Count > 0) {
            // 싱글플레이어 모드에서는 첫번째 캐릭터만을 사용
            m_ListAvatarDesc.RemoveRange(1, m_ListAvatarDesc.Count - 1);
        }
        
        // Must run before the portal lookup below, since it fills m_ListPortal and m_GameRule.
        ResetStageObject();

        // 스테이지 시작 위치 초기화
        if (m_ListPortal.Count > 0) {
            // Start at the portal linked to the previous stage. The first portal is the default
            // when none matches, and if several match, the last one wins.
            int portal_index = GetPortalIndexLinkedStage(m_StageClassID, m_PrevStageClassID);

            // character startup position
            AvatarStartupPosition = m_ListPortal[0].Trigger.transform.position;
            AvatarStartupRotation = m_ListPortal[0].Trigger.transform.rotation.eulerAngles.y;

            for (int i = 0; i < m_ListPortal.Count; i++) {
                if (m_ListPortal[i].PortalIndex != portal_index) {
                    continue;
                }

                AvatarStartupPosition = m_ListPortal[i].Trigger.transform.position;
                AvatarStartupRotation = m_ListPortal[i].Trigger.transform.rotation.eulerAngles.y;
            }
        }

        // A new party clears the character manager completely. A continuing party passes the
        // avatars found in the avatar's group to m_CM.Clear as the list to keep.
        if (m_ListAvatar.Count <= 0) {
            m_CM.Clear();
            m_ListAvatar.Clear();
        }
        else {
            List<Character01> list_members = m_CM.GetCreatedGroup(Avatar.GroupID);
            List<Character01> list_keep = new List<Character01>();
            foreach (Character01 c in list_members) {
                if (m_ListAvatar.Contains(c)) {
                    list_keep.Add(c);
                }
            }

            m_CM.Clear(list_keep);
        }

        // Overwritten only in the no-portal case below, by the "group" property of the
        // player_startup object.
        int AVATAR_GROUP_ID = 1; // 잘못된 포탈정보로 시작한 경우 평화로운 그룹상태로 시작하므로 1로 사용한다.
        if (m_ListPortal.Count <= 0) {
            Debug.LogError("No portal information!!!!!!!!!");

            // Without portals the start is (20, 0, 3) facing 0, unless the game rule has a
            // "player_startup" transform anywhere beneath it.
            AvatarStartupPosition = new Vector3(20, 0f, 3);
            AvatarStartupRotation = 0;

            Transform startup_pos = FindTransform(m_GameRule.transform, "player_startup");
            if (startup_pos != null) {
                AvatarStartupPosition = startup_pos.position;
                AvatarStartupRotation = startup_pos.rotation.eulerAngles.y;
            }

            // 이목적은 GROUP-ID 찾아 내는 것. 낮은 효율이라도 관대하게 봐줄 수 있음
            if (startup_pos != null) {
                TestPropertyCarrier tpc = startup_pos.gameObject.GetComponent<TestPropertyCarrier>();
                // A group of zero or less is only warned about; the value is still used.
                AVATAR_GROUP_ID = (int)tpc.Get("group");
                if (AVATAR_GROUP_ID <= 0) {
                    Debug.LogWarning("error : group in player_startup is 0(always neutral)");
                }
            }
        }

        // New party: each avatar is created at the start point in AVATAR_GROUP_ID, takes its skill
        // set, and gets formation order 1 behind m_ListAvatar[0]. For the first avatar that is
        // itself.
        if (m_ListAvatar.Count <= 0) {
            m_ListAvatar.Clear();
            for (int i = 0; i < m_ListAvatarDesc.Count; i++) {
                Character01 c = m_CM.Create(m_ListAvatarDesc[i].ClassID, AVATAR_GROUP_ID, AvatarStartupPosition.x, AvatarStartupPosition.z, AvatarStartupRotation);
                m_ListAvatar.Add(c);

                int[] skill_id = m_ListAvatarDesc[i].SkillClassID;
                c.SetCharacterSpecialSkill(skill_id);
                c.SetBattleFormationOrder(m_ListAvatar[0], 1);
                c.SetCharacterBattleStance(false);
            }

            Debug.Log("startup : setup new stage");
        }
        else {
            // Continuing party: dead avatars are revived, moved to the start point and rotated.
            // Allies that are not avatars are force-warped to their party head, and every
            // character's AI status is reset.
            for (int i = 0; i < m_ListAvatar.Count; i++) {
                if (m_ListAvatar[i].IsDead()) {
                    m_ListAvatar[i].Reset(-1f, -1f, 0f);
                }

                m_ListAvatar[i].ResetPosition(AvatarStartupPosition);
                m_ListAvatar[i].SetRotation(AvatarStartupRotation);

                foreach (Character01 c in m_CM.CharacterList) {
                    c.ResetAIStatus();

                    if (m_ListAvatar[i].IsTargetAlly(c) && !IsAvatar(c)) {
                        SummonWarpToFollower(c, true);
                    }
                }
            }
            
            Debug.Log("startup : setup continued stage");
            // Re-applies the stored selection so formation and icons match the new stage.
            SetFocusAvatar(m_AvatarSelected);
            Avatar.SetCharacterBattleStance(false);
        }

        // Old lights are destroyed first so repeated resets do not stack lights.
        for (int i = 0; i < m_ListLightAvatar.Count; i++) {
            UnityEngine.Object.Destroy(m_ListLightAvatar[i].gameObject);
        }
        m_ListLightAvatar.Clear();

        bool scene_as_night = m_StageInfo.m_RenderSetting.m_SceneAsNight;
        // Night scenes get a point light above each avatar head: range 5, intensity 3, warm colour
        // (1, about 0.663, about 0.404). Avatars without a head transform get none.
        if (scene_as_night) {
            for (int i = 0; i < m_ListAvatar.Count; i++) {
                Transform tf_head = m_ListAvatar[i].GetHeadTransform();
                if (tf_head == null) {
                    continue;
                }

                GameObject obj_light = new GameObject();
                Light light = obj_light.AddComponent<Light>();
                light.transform.parent = tf_head;
                light.transform.localPosition = new Vector3(-0.6f, 1.5f, 0f);
                light.transform.localRotation = Quaternion.identity;
                light.transform.localScale = Vector3.one;
                light.type = LightType.Point;
                light.range = 5f;
                light.color = new Color(1f, 169f / 255f, 103f / 255f, 1f);
                light.intensity = 3f;
                m_ListLightAvatar.Add(light);
            }
        }
        #endregion

        Debug.Log("*avatar & beforehand completed");

        // The grid comes from the stage info. ExportedGateInfo is nulled after the hand-off, so it
        // is passed only once per load.
        m_PathFinding.SetGridInfo(m_StageInfo.GridSizeX, m_StageInfo.GridSizeZ, m_StageInfo.Grid, m_StageInfo.ExportedGateInfo);
        m_StageInfo.ExportedGateInfo = null;
        m_PathFinding.SetStartPosition(AvatarStartupPosition);
        m_PathFinding.SetFinishPosition(AvatarStartupPosition);

        // m_TimeStageStarted drives the fade in OnGUI and the time limits in CheckWin and
        // CheckDefeat.
        m_TimeStageStarted = Time.time;
        m_RealTimeStageStarted = ARUtil.Seconds;
        m_TimeStageFinished = 0f;

        #region [STAGE DURATION TIME]
        // 스테이지의 완료시간 계산
        m_TimeStageDuration = 0f;
        // The duration is the latest spawn end time, plus 2 s after the loop. Spawns at 10 s for
        // 20 s and at 25 s for 10 s give 35, then 37.
        foreach (TestGameRuleCarrier.SpawnInfo info in m_GameRule.m_ListSpawn) {
            if (info.TimeToStart + info.Duration > m_TimeStageDuration) {
                m_TimeStageDuration = info.TimeToStart + info.Duration;
            }
        }

        // 떠돌발생 스폰웨이브를 생각해 두 시간이 추가되어야 한다.
        m_TimeStageDuration = m_TimeStageDuration + 2.0f;
        #endregion

        // The win flag and kill counters start from zero for every stage, including a continued
        // one.
        m_StageFinishedWinGame = false;
        m_KillMonsterCount = 0;
        m_KillBossCount = 0;

        string music_name = DB.GetDBString(m_StageClassID, "music");
        // Music changes only when the name differs, so the same track keeps playing across stages
        // without restarting. A missing clip stops playback, and a null name stops it and clears
        // the stored name.
        if (m_JukeBox != null && music_name != null && m_StageMusicName.CompareTo(music_name) != 0) {
            m_StageMusicName = music_name;

            AudioClip clip = ARSound.Get("bgm/" + m_StageMusicName);
            if (clip != null) {
                m_JukeBox.clip = clip;
                m_JukeBox.loop = true;
                m_JukeBox.Play();
            }
            else {
                m_JukeBox.Stop();
            }
        }
        else if (m_JukeBox != null && music_name == null) {
            m_StageMusicName = string.Empty;
            m_JukeBox.Stop();
        }

        #region [SETUP : ACHIEVEMENTS]
        // Achievement, Welcome to challenge ==>> 컨텐츠의 시작
        UpdateAchievementCompleted();
        #endregion

        // Event and talk-box stacks are cleared again at the end, and any avatar contact is
        // forgotten.
        m_ListEventStacked.Clear();
        m_ListUITalkBoxStacked.Clear();
        m_AvatarContact = null;

        Debug.Log("castle & avatar & *beforehand completed");
    }

    /// <summary>
    /// Parses the game-rule JSON stored under ARPGNetwork.KEY_PACKET_GAMERULE in PlayerPrefs and
    /// takes the entry named by the stage's "gamerule" field. It builds that entry through
    /// TestGameRuleCarrier.Deserialize, then loads the background named by the rule and applies its
    /// render settings. If the name is not in the dictionary, the indexer throws
    /// KeyNotFoundException.
    /// </summary>
    private void ResetStageObject() {
        // 스테이지의 게임룰 : PACKET_GAMERULE 에서 게임룰 이름으로 찾는다
        m_StageGamerulePrefabName = DB.GetDBString(m_StageClassID, "gamerule");
        Dictionary<string, object> gamerules = MiniJSON.Json.Deserialize(PlayerPrefs.GetString(ARPGNetwork.KEY_PACKET_GAMERULE)) as Dictionary<string, object>;
        m_GameRule = TestGameRuleCarrier.Deserialize((Dictionary<string, object>)gamerules[m_StageGamerulePrefabName]).GetComponent<TestGameRuleCarrier>();
        m_GameRule.Reset();

        // 스테이지 배경 (BGPrefab/)
        m_StagePrefabName = m_GameRule.IntegratedStageName;
        m_Stage = ARPGObjectManager.GetManager().GetBGObject(m_StagePrefabName);
        m_StageInfo = m_Stage.GetComponent<TestStageInfo>();
        m_StageInfo.m_RenderSetting.ApplyEnvironmentToUnity();

        // The display name is read from "name" plus the current language suffix.
        m_StageDisplayName = DB.GetDBString(m_StageClassID, "name" + SceneLobby03.OptionLanguageSurfix);
        m_PortalStageIDAtJustFinish = DB.GetDBInteger(m_StageClassID, "portal_stagefinish");

        // 트리거, 포탈, 패스웨이
        m_ListTrigger.Clear();
        // Only direct children of the game rule are scanned, and one child can be a trigger, a
        // pathway and a property carrier at once.
        m_ListPortal.Clear();
        m_ListPathway.Clear();
        for (int i = 0; i < m_GameRule.transform.childCount; i++) {
            Transform child = m_GameRule.transform.GetChild(i);

            TestTriggerCarrier trigger = child.GetComponent<TestTriggerCarrier>();
            if (trigger != null) {
                m_ListTrigger.Add(trigger);
                // Portals are also kept in m_ListTrigger, so they form a subset of the triggers.
                if (trigger.m_TriggerProcess == TestTriggerCarrier.TriggerProcess.Portal) {
                    m_ListPortal.Add(ARPGStagePortalInfo.Create(DB, m_StageClassID, trigger));
                }
            }

            TestPathwayCarrier pathway = child.GetComponent<TestPathwayCarrier>();
            if (pathway != null) {
                m_ListPathway.Add(pathway);
            }

            // 승리, 패배 조건 : STAGE 프로퍼티 (클래스 아이디 목록은 ; 문자열)
            TestPropertyCarrier property = child.GetComponent<TestPropertyCarrier>();
            // Only STAGE-subject properties set the win and defeat conditions; if several exist,
            // the last child wins. Convert.ToSingle and ToInt32 turn a missing (null) value into
            // 0, which CheckWin and CheckDefeat treat as "not set".
            if (property != null && property.m_Subject == TestPropertyCarrier.SUBJECT.STAGE) {
                m_ToWinHoleOut = System.Convert.ToSingle(property.Get("ToWinHoleOut"));
                m_ToWinKillClassIDs = GetStageClassIDs(property, "ToWinKillClassIDs");
                m_ToWinKillCount = System.Convert.ToInt32(property.Get("ToWinKillCount"));
                m_ToWinTalkClassIDs = GetStageClassIDs(property, "ToWinTalkClassIDs");
                m_ToDefeatTimeOut = System.Convert.ToSingle(property.Get("ToDefeatTimeOut"));
                m_ToDefeatProtectClassIDs = GetStageClassIDs(property, "ToDefeatProtectClassIDs");
            }
        }

        // 대화, 토크박스, 이벤트 패스웨이
        m_ListConversation.Clear();
        // Conversations and talk boxes are rebuilt from class IDs listed in the game rule.
        foreach (int classid in m_GameRule.m_ListConversation) {
            m_ListConversation.Add(ARPGConversationData.Create(DB, classid));
        }
        m_ListTalkBox.Clear();
        foreach (int classid in m_GameRule.m_ListTalkBox) {
            m_ListTalkBox.Add(ARPGTalkBoxData.Create(DB, classid));
        }
        m_ListEventPathway.Clear();
        m_ListEventPathway.AddRange(m_GameRule.m_ListEventPathway);
        // The initial pathway count is stored separately from the list.
        m_EventPathwayCount = m_ListEventPathway.Count;

        // 그룹간 관계
        m_CM.ResetFactionTable(m_GameRule.FactionTable);

        // 갈 수 있는 스테이지와 퀘스트, 미션 텍스트
        FindQuest(out m_ListReachableStage, out m_ListQuest);
        // The first flag is true only when the stage is neither a dungeon nor a siege; the second
        // is true while the stage's quest is not completed.
        UpdateGUIMissionObjectives(DB.GetDBInteger(m_StageClassID, "dungeon") == 0 && DB.GetDBInteger(m_StageClassID, "siege") == 0, !ARPGNetwork.IsQuestCompleted(m_StageClassID));
    }

    /// <summary>
    /// Returns null when the property is missing or not a string. Otherwise each part from
    /// ParseMultiString goes through int.Parse, which throws FormatException on a non-numeric part.
    /// </summary>
    private static int[] GetStageClassIDs(TestPropertyCarrier property, string name) {
        string ids = property.Get(name) as string;
        return ids == null ? null : System.Array.ConvertAll(ARDBAccess2.ParseMultiString(ids), int.Parse);
    }

    private void UpdateGameruleSpawn() {
        // Fetches spawns whose times fall in the window from the previous step's time to now.
        List<TestGameRuleCarrier.SpawnItem> list_spawn_items = m_GameRule.GetSpawn(Time.time - Time.deltaTime, Time.time);

        foreach (TestGameRuleCarrier.SpawnItem spawn_item in list_spawn_items) {
            for (int i = 0; i < spawn_item.count; i++) {
                // The index check sits inside the count loop, so a bad pathway index logs once per
                // requested count.
                if (m_ListPathway.Count <= spawn_item.pathway) {
                    Debug.LogError("The pathway of spawn is wrong index : " + spawn_item.pathway);
                    continue;
                }

                // A PATH pathway spawns count NPCs at the origin with rotation 0 and hands them
                // the pathway. A POINT pathway spawns one NPC per stored point with a random yaw
                // in [0, 360), so it makes count times points NPCs.
                if (m_ListPathway[spawn_item.pathway].m_Type == TestPathwayCarrier.TYPE.PATH) {
                    m_CM.SpawnNPC(GetStageMonsterLevelMinimum(m_StageClassID), GetStageMonsterLevelMaximum(m_StageClassID),
                            spawn_item.classid, spawn_item.groupid, Vector3.zero, 0f, m_ListPathway[spawn_item.pathway], null);
                }
                else if (m_ListPathway[spawn_item.pathway].m_Type == TestPathwayCarrier.TYPE.POINT) {
                    // 떠돌발생 - 1회성 스폰에 사용할 수 없는 좌표보유 스폰방식임. path 타입으로 대응해야 한다.
                    for (int j = 0; j < m_ListPathway[spawn_item.pathway].m_ListPath.Count; j++) {
                        Vector3 pos = m_ListPathway[spawn_item.pathway].m_ListPath[j];
                        m_CM.SpawnNPC(GetStageMonsterLevelMinimum(m_StageClassID), GetStageMonsterLevelMaximum(m_StageClassID),
                                spawn_item.classid, spawn_item.groupid, pos, UnityEngine.Random.value * 360.0f, null, null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Advances the selection by one, wrapping by the descriptor count; with one descriptor it
    /// stays at 0. Nothing happens when every avatar is dead.
    /// </summary>
    public void SwapFocusAvatar() {
        if (IsAllAvatarDead()) {
            return;
        }

        SetFocusAvatar((m_AvatarSelected + 1) % m_ListAvatarDesc.Count);
    }

    /// <summary>
    /// The index is not range-checked against m_ListAvatar. Nothing happens when every avatar is
    /// dead.
    /// </summary>
    public void SetFocusAvatar(int index) {
        if (IsAllAvatarDead()) {
            return;
        }

        int prev = m_AvatarSelected;
        int select = index;

        // Formation changes only when there is more than one avatar and the new one is alive.
        // Otherwise only the selection indices are updated.
        if (m_ListAvatar.Count > 1 && !m_ListAvatar[select].IsDead()) {
            // 전투대형 처리
            m_AvatarSelectionChanged = Time.time;
            m_AvatarSelectedPrev = prev;
            m_AvatarSelected = select;

            // Every avatar turns to the old leader's facing. The new leader gets the offense icon
            // and the others the defense icon. The others follow the new leader at order 1, and
            // the leader follows no one.
            float rotation_prev = m_ListAvatar[m_AvatarSelectedPrev].GetRotation();
            for (int i = 0; i < m_ListAvatar.Count; i++) {
                m_ListAvatar[i].SetRotation(rotation_prev);
                AREffect.CreateInstance((m_AvatarSelected == i) ? "Effects/mh2statusicon/icon_offense01" : "Effects/mh2statusicon/icon_defense01", m_ListAvatar[i].GetHeadTransform(), Vector3.up, 0f);

                if (m_AvatarSelected != i) {
                    m_ListAvatar[i].SetBattleFormationOrder(m_ListAvatar[m_AvatarSelected], 1);
                }
            }
            m_ListAvatar[m_AvatarSelected].SetBattleFormationOrder(null, 1);
        }
        else {
            m_AvatarSelectedPrev = prev;
            m_AvatarSelected = select;
        }
        
        // The game icon is refreshed in both branches.
        UpdateGameIcon();
    }

    /// <summary>
    /// Linear search comparing with ==; it is true only for members of m_ListAvatar.
    /// </summary>
    public bool IsAvatar(Character01 c) {
        foreach (Character01 a in m_ListAvatar) {
            if (a == c) {
                return true;
            }
        }

        return false;
    }

    public bool IsFocusAvatar(Character01 c) {
        // Throws if m_AvatarSelected is outside m_ListAvatar.
        return (m_ListAvatar[m_AvatarSelected] == c) ? true : false;
    }

    public int GetFocusedAvatarIndex() {
        return m_AvatarSelected;
    }

    public int GetNonfocusedAvatarIndex() {
        // With more than one descriptor it returns the other of slots 0 and 1 (selected 1 gives 0,
        // any other gives 1); otherwise it returns -1.
        return m_ListAvatarDesc.Count > 1 ? (m_AvatarSelected == 0 ? 1 : 0) : -1;
    }

    /// <summary>
    /// Returns true for an empty avatar list.
    /// </summary>
    public bool IsAllAvatarDead() {
        foreach (Character01 c in m_ListAvatar) {
            if (!c.IsDead()) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Moves c next to its party head and plays a burst effect there; it does nothing without a
    /// head. Both paths return true. bForce uses ResetPosition, and the default shifts the
    /// character with ModifyPosition.
    /// </summary>
    private bool SummonWarpToFollower(Character01 c, bool bForce = false) {
        Character01 follow_target = c.PartyHead;
        if (follow_target == null) {
            return true;
        }

        // head_to_tail points from c to the head, and the transformed vector has the head's size
        // radius. c + head_to_tail - rotated offset lands on a circle of that radius around the
        // head. i = 0 is the point facing c, and each further try turns 60 degrees, for six tries
        // in all. The first open point wins; if none is open, the head's own position is used.
        Vector3 head_to_tail = follow_target.GetPosition() - c.GetPosition();
        Vector3 head_to_tail_transformed = follow_target.GetSizeRadius() * head_to_tail.normalized;
        Vector3 warp_destination = follow_target.GetPosition();
        for (int i = 0; i < 6; i++) {
            Vector3 dest = head_to_tail - Quaternion.Euler(0f, i * 60f, 0f) * head_to_tail_transformed;
            if (IsOpenPlace(c.GetPosition() + dest)) {
                warp_destination = c.GetPosition() + dest;
                break;
            }
        }

        float target_radius = DB.GetDBNumber(c.ClassID, "scale_radius");
        // The character's own formation slot is preferred when it is open; the ring point found
        // above is only the fallback.
        Vector3 desired = Character01.GetPartyPosition(follow_target, target_radius, c.GetPosition(), c.PartyOrder);
        if (IsOpenPlace(desired)) {
            if (bForce) {
                c.ResetPosition(desired);
            }
            else {
                c.ModifyPosition(desired - c.GetPosition());
            }

            AREffect.CreateInstance("Effects/imp/fire burst", desired, 0f);
        }
        else {
            // 몬스터 또는 해당캐릭터의 워프 처리
            if (bForce) {
                c.ResetPosition(warp_destination);
            }
            else {
                c.ModifyPosition(warp_destination - c.GetPosition());
            }

            AREffect.CreateInstance("Effects/imp/fire burst", warp_destination, 0f);
        }

        return true;
    }

    /// <summary>
    /// Every configured condition must hold at once. Unset conditions (zero or null) do not block a
    /// win, except that with no hole-out, kill count or kill list, clearing all enemies becomes the
    /// rule.
    /// </summary>
    private bool CheckWin() {
        bool check_win = true;

        // With m_ToWinHoleOut = 60, winning is blocked until more than 60 s after the stage start;
        // exactly 60 s still blocks.
        if (m_ToWinHoleOut > 0f && m_TimeStageStarted + m_ToWinHoleOut >= Time.time) {
            check_win = false;
        }

        // Every listed class ID must appear among the dead recorded for this stage.
        if (m_ToWinKillClassIDs != null && m_ToWinKillClassIDs.Length > 0) {
            for (int i = 0; i < m_ToWinKillClassIDs.Length; i++) {
                if (!m_ListDeadCharInStage.ContainsKey(m_ToWinKillClassIDs[i])) {
                    check_win = false;
                }
            }
        }

        // Boss and monster kills are summed; a target of 10 needs at least 10 combined.
        if (m_ToWinKillCount > 0 && m_ToWinKillCount > m_KillBossCount + m_KillMonsterCount) {
            check_win = false;
        }

        // With no explicit target, no enemy of the avatar may remain and the elapsed time must
        // exceed m_TimeStageDuration. The talk condition below still applies.
        if (m_ToWinHoleOut <= 0f && m_ToWinKillCount <= 0 && (m_ToWinKillClassIDs == null || m_ToWinKillClassIDs.Length <= 0)) {
            // NO Target is specified : MONSTER KILL ALL
            if (m_CM.GetEnemyCount(Avatar) > 0 || TimeElapsedStageStart <= m_TimeStageDuration) {
                check_win = false;
            }
        }

        // Talk targets count only while the stage's quest is not completed; each listed class must
        // have been talked to.
        if (m_ToWinTalkClassIDs != null && m_ToWinTalkClassIDs.Length > 0 && !ARPGNetwork.IsQuestCompleted(m_StageClassID)) {
            for (int i = 0; i < m_ToWinTalkClassIDs.Length; i++) {
                if (!m_ListTalkCharInStage.Contains(m_ToWinTalkClassIDs[i])) {
                    check_win = false;
                }
            }
        }

        return check_win;
    }

    /// <summary>
    /// Any one configured condition is enough for defeat. If neither a timeout nor protected IDs
    /// are set, defeat falls back to the whole party being dead.
    /// </summary>
    private bool CheckDefeat() {
        bool bDefeat = false;

        // The timeout is strict: with 120 s, defeat starts once more than 120 s have passed.
        if (m_ToDefeatTimeOut > 0f && m_TimeStageStarted + m_ToDefeatTimeOut < Time.time) {
            bDefeat = true;
        }

        if (m_ToDefeatProtectClassIDs != null && m_ToDefeatProtectClassIDs.Length > 0) {
            for (int i = 0; i < m_ToDefeatProtectClassIDs.Length; i++) {
                // The death of any protected class ID loses the stage.
                if (m_ListDeadCharInStage.ContainsKey(m_ToDefeatProtectClassIDs[i])) {
                    bDefeat = true;
                    break;
                }
            }
        }

        if (m_ToDefeatTimeOut <= 0f &&(m_ToDefeatProtectClassIDs == null || m_ToDefeatProtectClassIDs.Length <= 0)) {
            // 아무것도 기재되지 않은 경우 기본값을 사용한다
            bDefeat = IsAllAvatarDead();
        }

        return bDefeat;
    }

    /// <summary>
    /// Handles a click on the currently selected UI object. It records the widget and a slash path
    /// built from its name up through each RectTransform ancestor, such as
    /// "Canvas/panel/btn_stop/", whose trailing slash comes from the empty start. Then it acts by
    /// widget name.
    /// </summary>
    public void OnButtonClick() {
        if (m_EventSystem == null) {
            Debug.Log("ARPGProcess01.OnButtonClick : m_EventSystem is null");
            return;
        }

        GameObject selected = m_EventSystem.currentSelectedGameObject;
        RectTransform select_rect = selected.GetComponent<RectTransform>();

        string path = string.Empty;
        do {
            path = select_rect.name + "/" + path;
            select_rect = select_rect.parent as RectTransform;
        } while (select_rect != null && select_rect.GetComponent<RectTransform>() != null);
        m_WidgetCurrent = selected.GetComponent<RectTransform>();
        m_WidgetCurrentPath = path;
        
        Debug.Log("Touched : " + m_WidgetCurrent.name + " (" + m_WidgetCurrentPath + ")");

        // The minimap pauses the game only outside dungeons.
        if (!m_OptionGamePaused && m_WidgetCurrent.name == "btn_minimap" && DB.GetDBInteger(m_StageClassID, "dungeon") == 0) {
            PauseGame("Minimap_UI");
            PlaySoundClip("Touch");
        }

        if (!m_OptionGamePaused && m_WidgetCurrent.name == "btn_stop") {
            PauseGame("Equip_Info_UI");
            PlaySoundClip("Touch");
        }

        // While a conversation is shown, the talk box and the skip button call the conversation
        // stack with opposite flags.
        if (m_UIConversationVisible && m_WidgetCurrent.name == "btn_talkbox") {
            ProcUIConversationStack(true, false);
        }

        if (m_UIConversationVisible && m_WidgetCurrent.name == "btn_talk_skip") {
            ProcUIConversationStack(false, true);
        }
    }

    public TestPathwayCarrier GetPathway(int index) {
        // Returns null for any index outside the pathway list.
        return (index >= 0 && index < m_ListPathway.Count) ? m_ListPathway[index] : null;
    }

    #region [GRID]
    /// <summary>
    /// The grid helpers below only forward to m_PathFinding or to the stage info.
    /// </summary>
    private bool IsOpenPlace(Vector3 pos) {
        return m_PathFinding.IsOpenPlace(pos);
    }

    private bool IsOpenRoute(Vector3 from, Vector3 to) {
        return m_PathFinding.IsOpenRoute(from, to);
    }

    private bool IsOpenRoute(Character01 from, Character01 to) {
        return IsOpenRoute(from.GetPosition(), to.GetPosition());
    }

    private bool IsEqualGrid(Vector3 p1, Vector3 p2) {
        return m_PathFinding.IsEqualGrid(p1, p2);
    }

    private int GetGridIndexX(float x) {
        return m_StageInfo.GetGridIndexX(x);
    }

    private int GetGridIndexY(float y) {
        return m_StageInfo.GetGridIndexY(y);
    }
    #endregion

    #region [SOUND]
    /// <summary>
    /// Silent when the name is empty, sound is turned off, or there is no camera object; otherwise
    /// it plays through the camera's AudioSource.
    /// </summary>
    private void PlaySoundClip(string name, float vol = 1f) {
        if (string.IsNullOrEmpty(name) || !SceneLobby03.OptionUseSound || m_CameraObject == null) {
            return;
        }

        ARSound.Play(m_CameraObject.GetComponent<AudioSource>(), name, vol);
    }

    private void PlaySoundClipRandom(string[] names, float vol) {
        if (names == null || names.Length <= 0) {
            return;
        }

        // The 0.99999 factor keeps the index below the length even when Random.value returns 1.0;
        // with 3 names, 1.0 gives 2.99997, which becomes 2.
        PlaySoundClip(names[(int)(UnityEngine.Random.value * names.Length * 0.99999f)], vol);
    }
    #endregion

    #region [WIDGET]
    /// <summary>
    /// Searches p and all its descendants, including inactive ones, and returns the first whose
    /// name matches; p itself can match.
    /// </summary>
    private static Transform FindTransform(Transform p, string name) {
        if (p == null) {
            return null;
        }

        foreach (Transform child in p.GetComponentsInChildren<Transform>(true)) {
            if (child.name == name) {
                return child;
            }
        }
        return null;
    }

    // "a/b" 경로 : 첫 이름은 p 자신이어도 된다
    private static RectTransform FindRectTransform(Transform p, string path) {
        // Each path segment is searched at any depth under the previous match. Once a segment
        // fails, every later one returns null. The result is null when the final match is not a
        // RectTransform.
        Transform found = p;
        foreach (string name in path.Split('/')) {
            found = FindTransform(found, name);
        }
        return found as RectTransform;
    }

    // GUI 좌표 (좌상단 원점)
    private Rect GetRectTransformRect(RectTransform rt) {
        // Returns a rectangle with a top-left origin, matching the y-down GUI coordinates used by
        // IsInside. A pivot at screen (100, 200) with a centred 50x20 rect, scale 1 and a 1080 px
        // screen gives Rect(75, 870, 50, 20).
        Vector2 pivot = RectTransformUtility.WorldToScreenPoint(m_Canvas.worldCamera, rt.position);
        // rect.center is an offset from the pivot in canvas units, so it and the size are
        // multiplied by the canvas scale factor.
        Vector2 center = pivot + rt.rect.center * m_Canvas.scaleFactor;
        float width = rt.rect.width * m_Canvas.scaleFactor;
        float height = rt.rect.height * m_Canvas.scaleFactor;
        return new Rect(center.x - width * 0.5f, Screen.height - center.y - height * 0.5f, width, height);
    }

    private bool IsInside(RectTransform rt, Vector2 screen_pos) {
        if (rt == null) {
            return false;
        }

        // Input positions have a bottom-left origin, so y is flipped before testing against the
        // top-left rectangle.
        return GetRectTransformRect(rt).Contains(new Vector2(screen_pos.x, Screen.height - screen_pos.y));
    }

    private bool IsMouseClicked(RectTransform rt) {
        return Input.GetMouseButton(0) && IsInside(rt, Input.mousePosition);
    }

    /// <summary>
    /// Tries path first, then alter_path. If neither loads, the texture is null and the tint is
    /// fully transparent, so the widget disappears instead of showing a blank white box.
    /// </summary>
    private void SetWidgetImage(RectTransform rt, string path, string alter_path = null) {
        if (rt == null) {
            return;
        }
        RawImage ui = rt.GetComponent<RawImage>();
        if (ui == null) {
            return;
        }

        Texture2D image = ARResource.Load(path, typeof(Texture2D)) as Texture2D;
        if (image == null && !string.IsNullOrEmpty(alter_path)) {
            image = ARResource.Load(alter_path, typeof(Texture2D)) as Texture2D;
        }
        ui.texture = image;
        ui.color = image != null ? Color.white : new Color(0f, 0f, 0f, 0f);
    }

    /// <summary>
    /// Does nothing without a Text component on the widget.
    /// </summary>
    private void SetWidgetText(RectTransform rt, string text) {
        if (rt == null) {
            return;
        }
        Text ui = rt.GetComponent<Text>();
        if (ui != null) {
            ui.text = text;
        }
    }

    // 아이템은 icon_id, 스킬은 game_icon_id
    private void SetWidgetIcon(RectTransform rt, int classid) {
        // The pro_UI icon path is tried first, with the "_icon" folder as the fallback for the
        // same icon id.
        string icon_id = DB.GetDBString(classid, "icon_id");
        if (string.IsNullOrEmpty(icon_id)) {
            icon_id = DB.GetDBString(classid, "game_icon_id");
        }
        SetWidgetImage(rt, "gui/_ui/pro_UI/OBJ_icon__" + icon_id, "gui/_icon/" + icon_id);
    }

    private void SetWidgetDBText(RectTransform rt, int classid, string db_field) {
        SetWidgetText(rt, DB.GetDBString(classid, db_field));
    }
    #endregion

    #region [SCREEN EFFECT]
    // 피격 직후 0.5초 동안, 또는 체력이 30% 미만이면 피격 표시
    private void ProcUIStatusDamaged(float hp_ratio, float time_damaged_latest) {
        // Shown or hidden by scaling the indicator to one or zero. It is hidden while paused or at
        // zero health. At 25% health it always shows; at 80% it shows only within 0.5 s of the
        // latest hit.
        RectTransform damage_indicator = GetGUIHash("damage_indicator");
        if (damage_indicator == null) {
            return;
        }

        bool show = !m_OptionGamePaused && hp_ratio > 0f && (time_damaged_latest + 0.5f > Time.time || hp_ratio < 0.3f);
        damage_indicator.localScale = show ? Vector3.one : Vector3.zero;
    }

    // 시간이 느려진 만큼 화면을 어둡게 한다
    private void ProcUIScreenEffect(float time_scale_current, float time_scale_target) {
        // Alpha is 0.5 times 1 minus the smaller of the current and target time scales, clamped to
        // 0 to 1. Scales of 0.4 and 1 give 0.6 and alpha 0.3, and any scale of 1 or more draws
        // nothing. It draws only on Repaint, and not while paused or in conversation.
        if (!Event.current.type.Equals(EventType.Repaint) || m_OptionGamePaused || m_UIConversationVisible) {
            return;
        }

        float ax = Mathf.Clamp01(1f - Mathf.Min(time_scale_current, time_scale_target));
        if (ax > 0f) {
            ARUtil.DrawImage(Rect.MinMaxRect(0f, 0f, Screen.width, Screen.height), null, new Color(0f, 0f, 0f, 0.5f * ax));
        }
    }

    // 스테이지 렌더 설정의 카메라 방향을 따른다
    private void UpdateStageRenderOption() {
        // FixedUpdate adds this yaw to every stick heading, so screen-up movement follows the
        // stage camera.
        m_CameraLookAtYaw = m_StageInfo.m_RenderSetting.m_CameraLookAtYaw;
    }
    #endregion
}
