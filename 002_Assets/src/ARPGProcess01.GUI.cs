/*
 * Runs the in-game overlay of an action RPG stage, working on UnityEngine.UI widgets under the
 * scene's Canvas. OnGUIGameUIStart sets things up in order: it records the original x positions of
 * the stick and action buttons, shifts them by offsets saved in PlayerPrefs, then fills m_HashGUI
 * with RectTransforms keyed by their path names and sets the skill icons. The other methods read
 * widgets back through GetGUIHash, which returns null for names that were never registered, so the
 * cache must be filled before they run. ProcUIBase and ProcUIHPBar act only on Repaint events, so
 * they belong in an immediate-mode GUI pass. Elsewhere, widgets are shown and hidden by setting
 * their scale to one or zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public partial class ARPGProcess01 : MonoBehaviour
{
  /// <summary>
  /// Records the world-space x of the stick and of the five action buttons as baselines. The flag
  /// lets this happen only once, so UpdateGUIPosition always adds its offsets to the first layout
  /// and repeated calls do not stack.
  /// </summary>
  private void InitializeGUIPosition()
  {
    if(m_GUIPositionInitialized == true) {
      return;
    }
    m_GUIPositionInitialized = true;

    // Takes whichever active Canvas and EventSystem Unity returns first. If the scene has no
    // Canvas, m_Canvas is null and the lookup on the next line throws.
    m_Canvas = Object.FindObjectOfType<Canvas>();
    m_EventSystem = Object.FindObjectOfType<EventSystem>();

    Transform tr = FindTransform(m_Canvas.transform, "game_UI");
    RectTransform rt = null;

    rt = FindRectTransform(tr, "move_bar");
    // Only x is kept, so the saved offsets move widgets horizontally while y and z stay as laid
    // out.
    m_GUIPositionStick = rt.position.x;

    rt = FindRectTransform(tr, "btn_attack");
    m_GUIPositionAttack = rt.position.x;

    rt = FindRectTransform(tr, "btn_skillA");
    m_GUIPositionSkillA = rt.position.x;

    rt = FindRectTransform(tr, "btn_skillB");
    m_GUIPositionSkillB = rt.position.x;

    rt = FindRectTransform(tr, "btn_skillC");
    m_GUIPositionSkillC = rt.position.x;

    rt = FindRectTransform(tr, "btn_healing");
    m_GUIPositionHealing = rt.position.x;
  }

  /// <summary>
  /// Places each widget at baseline x plus a saved offset. The stick uses "GUIPOSITION_STICK" and
  /// all five action buttons share "GUIPOSITION_BUTTON". GetFloat gives 0 when a key is absent,
  /// which leaves the default layout. Example: attack baseline 900 and button offset -50 give x =
  /// 850. Because x is set absolutely from the baseline, calling this again with the same prefs
  /// gives the same layout.
  /// </summary>
  private void UpdateGUIPosition()
  {
    float stick_button_offset = PlayerPrefs.GetFloat("GUIPOSITION_STICK");
    float action_button_offset = PlayerPrefs.GetFloat("GUIPOSITION_BUTTON");

    Transform tr = FindTransform(m_Canvas.transform, "game_UI");
    RectTransform rt = null;
    Vector3 v3 = Vector3.zero;

    rt = FindRectTransform(tr, "move_bar");
    v3 = rt.position;
    v3.x = m_GUIPositionStick + stick_button_offset;
    rt.position = v3;

    rt = FindRectTransform(tr, "btn_attack");
    v3 = rt.position;
    v3.x = m_GUIPositionAttack + action_button_offset;
    rt.position = v3;

    rt = FindRectTransform(tr, "btn_skillA");
    v3 = rt.position;
    v3.x = m_GUIPositionSkillA + action_button_offset;
    rt.position = v3;

    rt = FindRectTransform(tr, "btn_skillB");
    v3 = rt.position;
    v3.x = m_GUIPositionSkillB + action_button_offset;
    rt.position = v3;

    rt = FindRectTransform(tr, "btn_skillC");
    v3 = rt.position;
    v3.x = m_GUIPositionSkillC + action_button_offset;
    rt.position = v3;

    rt = FindRectTransform(tr, "btn_healing");
    v3 = rt.position;
    v3.x = m_GUIPositionHealing + action_button_offset;
    rt.position = v3;

    // After the stick has moved, its center is recomputed in screen pixels through the canvas's
    // world camera, so joystick input is measured against the shifted position. The drag delta is
    // reset to zero.
    rt = FindRectTransform(m_Canvas.transform, "move_bar");
    m_UIJoystickImgCenter = RectTransformUtility.WorldToScreenPoint(m_Canvas.worldCamera, rt.position);
    m_UIJoystickCenter = rt.rect.center;
    m_UIJoystickDelta = Vector2.zero;
  }

  private void ClearGUIHash()
  {
    m_HashGUI.Clear();
  }
  /// <summary>
  /// Resolves name under tr and stores it under that same string. Any existing entry is removed
  /// first, so registering a name twice keeps only the newest lookup and never makes Add throw on a
  /// duplicate key.
  /// </summary>
  private RectTransform AddGUIHash(Transform tr, string name)
  {
    if(m_HashGUI.ContainsKey(name) == true) {
      m_HashGUI.Remove(name);
    }

    RectTransform rt = FindRectTransform(tr, name);

    m_HashGUI.Add(name, rt);

    return rt;
  }
  /// <summary>
  /// Returns null for unregistered names, so callers that dereference the result directly rely on
  /// the names registered in OnGUIGameUIStart.
  /// </summary>
  private RectTransform GetGUIHash(string name)
  {
    return m_HashGUI.ContainsKey(name) == true ? m_HashGUI[name] : null;
  }
  /// <summary>
  /// Positions are set before the cache is rebuilt. Keys are paths such as "btn_skillA/icon",
  /// resolved relative to the parent passed in: game_UI for most widgets and the canvas root for
  /// the rest.
  /// </summary>
  private void OnGUIGameUIStart()
  {
    InitializeGUIPosition();
    UpdateGUIPosition();

    ClearGUIHash();

    Transform gameui_tr = FindTransform(m_Canvas.transform, "game_UI");
    AddGUIHash(m_Canvas.transform, "game_UI");
    AddGUIHash(gameui_tr, "move_bar");
    AddGUIHash(gameui_tr, "btn_move");
    AddGUIHash(gameui_tr, "btn_attack");
    AddGUIHash(gameui_tr, "btn_skillA");
    AddGUIHash(gameui_tr, "btn_skillA/icon");
    AddGUIHash(gameui_tr, "btn_skillA/cover_guide");
    AddGUIHash(gameui_tr, "btn_skillA/cooldown");
    AddGUIHash(gameui_tr, "btn_skillB");
    AddGUIHash(gameui_tr, "btn_skillB/icon");
    AddGUIHash(gameui_tr, "btn_skillB/cover_guide");
    AddGUIHash(gameui_tr, "btn_skillB/cooldown");
    AddGUIHash(gameui_tr, "btn_skillC");
    AddGUIHash(gameui_tr, "btn_skillC/icon");
    AddGUIHash(gameui_tr, "btn_skillC/cover_guide");
    AddGUIHash(gameui_tr, "btn_skillC/cooldown");
    AddGUIHash(gameui_tr, "btn_healing");
    AddGUIHash(gameui_tr, "btn_healing/icon");
    AddGUIHash(gameui_tr, "btn_healing/cover_guide");
    AddGUIHash(gameui_tr, "btn_healing/cooldown");
    AddGUIHash(gameui_tr, "btn_minimap");
    AddGUIHash(gameui_tr, "btn_minimap/minimap_text");
    AddGUIHash(gameui_tr, "minimap/board");
    AddGUIHash(gameui_tr, "minimap/route1");
    // The second registration of this name replaces the first entry, so the cache still holds one
    // route1.
    AddGUIHash(gameui_tr, "minimap/route1");
    AddGUIHash(gameui_tr, "minimap/route2");
    AddGUIHash(gameui_tr, "minimap/route3");
    AddGUIHash(gameui_tr, "minimap/route4");
    AddGUIHash(gameui_tr, "minimap/route5");
    AddGUIHash(gameui_tr, "minimap/spot1");
    AddGUIHash(gameui_tr, "minimap/spot2");
    AddGUIHash(gameui_tr, "minimap/spot3");
    AddGUIHash(gameui_tr, "minimap/spot4");
    AddGUIHash(gameui_tr, "minimap/spot5");
    AddGUIHash(gameui_tr, "minimap/avatar_icon");
    AddGUIHash(gameui_tr, "displayname_panel");
    AddGUIHash(gameui_tr, "displayname_panel/text");
    AddGUIHash(gameui_tr, "displayname_panel/reward");
    AddGUIHash(gameui_tr, "hitcombo_indicator");
    AddGUIHash(gameui_tr, "hitstatus_indicator");
    AddGUIHash(gameui_tr, "quest_panel");
    AddGUIHash(gameui_tr, "dungeon_indicator");
    AddGUIHash(gameui_tr, "damage_indicator");
    AddGUIHash(gameui_tr, "skill_effect1");
    AddGUIHash(gameui_tr, "skill_effect2");
    AddGUIHash(gameui_tr, "panel_condition");
    AddGUIHash(gameui_tr, "panel_condition/value_text");
    AddGUIHash(gameui_tr, "panel_condition/title_text");
    AddGUIHash(gameui_tr, "drop_item");
    AddGUIHash(gameui_tr, "drop_item/template");
    // Scaling the template to zero hides it while keeping it in the hierarchy.
    GetGUIHash("drop_item/template").localScale = Vector3.zero;
    AddGUIHash(gameui_tr, "indicator_portal1");
    AddGUIHash(gameui_tr, "indicator_portal1/image");
    AddGUIHash(gameui_tr, "indicator_portal2");
    AddGUIHash(gameui_tr, "indicator_portal2/image");
    AddGUIHash(gameui_tr, "indicator_portal3");
    AddGUIHash(gameui_tr, "indicator_portal3/image");
    AddGUIHash(gameui_tr, "indicator_portal4");
    AddGUIHash(gameui_tr, "indicator_portal4/image");
    AddGUIHash(gameui_tr, "indicator_portal5");
    AddGUIHash(gameui_tr, "indicator_portal5/image");

    AddGUIHash(gameui_tr, "talk_icon");

    // These widgets are looked up from the canvas root rather than from game_UI; the child text is
    // resolved under talk_indicating.
    Transform talk_indicating_tr = FindTransform(m_Canvas.transform, "talk_indicating");
    AddGUIHash(m_Canvas.transform, "talk_indicating");
    AddGUIHash(talk_indicating_tr, "talk_indicating/text_talk");

    AddGUIHash(m_Canvas.transform, "panel_rewarditem");
    AddGUIHash(m_Canvas.transform, "panel_rewarditem/icon");
    AddGUIHash(m_Canvas.transform, "panel_rewarditem/name");

    AddGUIHash(m_Canvas.transform, "panel_minimap");

    // This runs last because UpdateGameIcon reads the icon widgets through the cache built above.
    UpdateGameIcon();
  }

  /// <summary>
  /// Maps the focused avatar's first three skill class IDs onto buttons A, B and C in that order. A
  /// missing skill gives an empty asset name, so both paths end with their bare prefix. The healing
  /// icon changes only when Avatar exists and its potion relic ID is positive; otherwise it keeps
  /// its current image.
  /// </summary>
  private void UpdateGameIcon()
  {
    // Skipped when the focused index is out of range. For example, with two descriptors an index
    // of 2 updates nothing.
    if(m_ListAvatarDesc.Count > GetFocusedAvatarIndex()) {
      int[] skill_class_ids = ARPGNetwork.GetCharacterSkill(m_ListAvatarDesc[GetFocusedAvatarIndex()].ClassID);
      string asset_name;

      asset_name = skill_class_ids.Length > 0 ? DB.GetDBString(skill_class_ids[0], "game_icon_id") : string.Empty;
      SetWidgetImage(GetGUIHash("btn_skillA/icon"), "gui/_ui/pro_UI/OBJ_icon__" + asset_name, "gui/_icon/" + asset_name);

      asset_name = skill_class_ids.Length > 1? DB.GetDBString(skill_class_ids[1], "game_icon_id") : string.Empty;
      SetWidgetImage(GetGUIHash("btn_skillB/icon"), "gui/_ui/pro_UI/OBJ_icon__" + asset_name, "gui/_icon/" + asset_name);

      asset_name = skill_class_ids.Length > 2 ? DB.GetDBString(skill_class_ids[2], "game_icon_id") : string.Empty;
      SetWidgetImage(GetGUIHash("btn_skillC/icon"), "gui/_ui/pro_UI/OBJ_icon__" + asset_name, "gui/_icon/" + asset_name);

      if(Avatar != null) {
        int potion_class_id = ARPGNetwork.GetCharacterRelic(Avatar.ClassID, ARPGNetwork.RELIC.POTION);
        if(potion_class_id > 0) {
          asset_name = DB.GetDBString(potion_class_id, "icon_id");
          SetWidgetImage(GetGUIHash("btn_healing/icon"), "gui/_ui/pro_UI/OBJ_icon__" + asset_name, "gui/_icon/" + asset_name);
        }
      }
    }
  }

  /// <summary>
  /// Shows one stage condition, checked in priority order: survive timer, then time limit, then
  /// kill target; the first positive one wins. Remaining seconds = limit + start time - now,
  /// truncated by the int cast. Example: start 10, limit 60, now 25.7 gives 44.3, shown as "44s".
  /// The panel is hidden once the stage has finished or when no condition is set.
  /// </summary>
  private void UpdateGUIStageObjectives()
  {
    if(StageGameFinished == false) {
      if(m_ToWinHoleOut > 0.0f) {
        GetGUIHash("panel_condition").localScale = Vector3.one;
        GetGUIHash("panel_condition/value_text").GetComponent<Text>().text = "" + (int)((m_ToWinHoleOut + m_TimeStageStarted) - Time.time) + "s";
        GetGUIHash("panel_condition/title_text").GetComponent<Text>().text = "Survive for";
      }
      else if(m_ToDefeatTimeOut > 0.0f) {
        GetGUIHash("panel_condition").localScale = Vector3.one;
        GetGUIHash("panel_condition/value_text").GetComponent<Text>().text = "" + (int)((m_ToDefeatTimeOut + m_TimeStageStarted) - Time.time) + "s";
        GetGUIHash("panel_condition/title_text").GetComponent<Text>().text = "Time limit";
      }
      else if(m_ToWinKillCount > 0) {
        GetGUIHash("panel_condition").localScale = Vector3.one;
        // Monsters left = target minus bosses and monsters killed, e.g. 20 - 1 - 7 shows "12".
        GetGUIHash("panel_condition/value_text").GetComponent<Text>().text = "" + (m_ToWinKillCount - m_KillBossCount - m_KillMonsterCount);
        GetGUIHash("panel_condition/title_text").GetComponent<Text>().text = "Monsters";
      }
      else {
        GetGUIHash("panel_condition").localScale = Vector3.zero;
      }
    }
    else {
      GetGUIHash("panel_condition").localScale = Vector3.zero;
    }
  }

  /// <summary>
  /// Scans the list in order and returns the index of the first quest whose localized name matches
  /// quest_name under string.Compare, which is culture-sensitive and case-sensitive. Returns -1
  /// when none matches or the list is empty.
  /// </summary>
  public static int FindFirstQuestIndexByName(ARDBAccess2 DB, List<int> listQuest, string quest_name)
  {
    for(int i = 0; i < listQuest.Count; i++) {
      string item_name = DB.GetDBString(listQuest[i], "name" + SceneLobby03.OptionLanguageSurfix);
      if(string.Compare(quest_name, item_name) != 0) {
        continue;
      }

      return i;
    }
    return -1;
  }

  /// <summary>
  /// Builds one rich-text block for the quest panel: a header, an optional NPC-talk line, then one
  /// colored line per quest. The stage name also goes onto the minimap button when it is set.
  /// </summary>
  private void UpdateGUIMissionObjectives(bool show_all_missions, bool show_npc_talk_missions)
  {
    if(string.IsNullOrEmpty(m_StageDisplayName) == false) {
      GetGUIHash("btn_minimap/minimap_text").GetComponent<Text>().text = m_StageDisplayName;
    }

    bool is_siege_battle     = DB.GetDBInteger(m_StageClassID, "dungeon") != 0 || DB.GetDBInteger(m_StageClassID, "siege") != 0;
    // Dungeon or siege stages, or a call with show_all_missions false, list only the current
    // stage; otherwise the full quest list is used.
    List<int> quest_indices  = is_siege_battle == true || show_all_missions == false ? (new List<int>(){ m_StageClassID }) : m_ListQuest;
    RectTransform quest_panel = GetGUIHash("quest_panel");

    Text quest_text = quest_panel != null ? quest_panel.GetComponent<Text>() : null;
    if(quest_text != null && quest_indices != null && quest_indices.Count > 0) {
      int party_min_level  = ARPGNetwork.GetPartyMinLevel();
      string suggest_level = DB.GetDBString(300011, "text" + SceneLobby03.OptionLanguageSurfix);
      string listText      = "<color=lightblue>Mission Objectives</color>\n";
      // Lists the required talk targets not yet found in m_ListTalkCharInStage, separated by
      // commas and wrapped in the before and after texts. The line is added only when at least one
      // target remains. Example: targets {A, B, C} with B already talked to gives "A, C".
      if(show_npc_talk_missions == true && m_ToWinTalkClassIDs != null && m_ToWinTalkClassIDs.Length > 0) {
        string before_text  = DB.GetDBString(300021, "text" + SceneLobby03.OptionLanguageSurfix);
        string after_text   = DB.GetDBString(300022, "text" + SceneLobby03.OptionLanguageSurfix);
        string talk_text    = "<color=yellow>  ";
        int find_count      = 0;
        if(string.IsNullOrEmpty(before_text) == false) {
          talk_text += before_text;
        }
        for(int i = 0; i < m_ToWinTalkClassIDs.Length; i++) {
          if(m_ListTalkCharInStage.Contains(m_ToWinTalkClassIDs[i]) == true) {
            continue;
          }
          if(find_count > 0) {
            talk_text += ", ";
          }
          string item_name = DB.GetDBString(m_ToWinTalkClassIDs[i], "name" + SceneLobby03.OptionLanguageSurfix);
          talk_text += item_name;
          find_count++;
        }
        if(string.IsNullOrEmpty(after_text) == false) {
          talk_text += after_text;
        }
        talk_text += "</color>\n";
        if(find_count > 0) {
          listText += talk_text;
        }
      }
      for(int i = 0; i < quest_indices.Count; i++) {
        int quest_class_id = quest_indices[i];
        string item_name = DB.GetDBString(quest_class_id, "name" + SceneLobby03.OptionLanguageSurfix);
        // Drops repeated names: when an earlier index has the same name, this entry is a
        // duplicate. Names [X, Y, X] keep indices 0 and 1.
        if(ARPGProcess01.FindFirstQuestIndexByName(DB, quest_indices, item_name) < i) {
          continue;
        }

        int condition_level     = DB.GetDBInteger(quest_class_id, "condition_level");
        int condition_monster   = GetStageMonsterLevelMaximum(quest_class_id);
        bool condition_check    = party_min_level >= condition_level;
        bool is_completed_quest = ARPGNetwork.IsQuestCompleted(quest_class_id);
        int[] unsolved_quest    = DB.GetDBMultiInteger(quest_class_id, "condition_quest_unsolved", ";");
        // True when no unsolved prerequisite is listed: null, empty, or a single entry of zero or
        // less.
        bool condition_quest    = unsolved_quest == null || unsolved_quest.Length <= 0 || (unsolved_quest.Length == 1 && unsolved_quest[0] <= 0);
        bool is_siege_quest     = DB.GetDBInteger(quest_class_id, "siege") != 0;

        // Siege quests are hidden when the party's lowest level is below the requirement or the
        // quest is already completed.
        if((condition_check == false || is_completed_quest == true) && is_siege_quest == true) {
          continue;
        }

        bool is_dungeon_portal  = DB.GetDBInteger(quest_class_id, "dungeon") != 0;
        bool is_low_level       = IsQuestLowLevel(party_min_level, quest_class_id);
        // Low-level dungeon portals are dropped only when the list has more than one entry, so a
        // lone entry is still shown.
        if(is_dungeon_portal == true && is_siege_quest == false && is_low_level == true && quest_indices.Count > 1) {
          continue;
        }

        // The color is picked by the first matching case: siege, low-level dungeon, dungeon, level
        // met, and silver when the level requirement is not met.
        if(condition_check && is_siege_quest) {
          listText += "<color=#EA6A50FF>  ";
        }
        else if(condition_check && is_dungeon_portal && is_low_level) {
          listText += "<color=#508A5ACC>  ";
        }
        else if(condition_check && is_dungeon_portal) {
          listText += "<color=#20EA2AFF>  ";
        }
        else if(condition_check) {
          listText += "<color=orange>  ";
        }
        else {
          listText += "<color=silver>  ";
        }

        listText += item_name;

        if(condition_quest && is_dungeon_portal && is_siege_battle == false && is_siege_quest == false) {
          listText += suggest_level;
        }
        // The required level is appended when the party falls short, and the stage's highest
        // monster level is appended when the quest counts as low level.
        if(condition_check == false) {
          listText += " [Level " + condition_level + "]";
        }
        if(is_low_level == true) {
          listText += " [Level " + condition_monster + "]";
        }

        listText += "</color>\n";
      }
      quest_text.text = listText;
    }
    else {
      // Clears the panel when there is no text component target or nothing to list.
      if(quest_text != null) {
        quest_text.text = string.Empty;
      }
    }
  }

  /// <summary>
  /// A null item hides the talk box. Otherwise it shows the speaker's class ID and text, and
  /// text_count is passed through.
  /// </summary>
  private void GUIPopupConversation(ARPGConversationData.ConversationItem detail, int text_count = 0)
  {
    if(detail == null) {
      m_SceneLobby.ShowTalkBox(false, 0, string.Empty, 100000, false);
    }
    else {
      m_SceneLobby.ShowTalkBox(true, detail.CharacterClassID, detail.Text, text_count, false);
    }
  }

  /// <summary>
  /// Shows a window of the shared minimap texture centered on the avatar. Window size = 55 / grid
  /// size, and offset = position / grid size minus half the window. Example: GridSizeX 200 and x
  /// 100 give width 0.275 and tx 0.3625, which spans 0.3625 to 0.6375 around 0.5. The board rotates
  /// by the stage's configured camera yaw, and the avatar icon stays pinned at the center.
  /// </summary>
  private void GUIHeroIndicator(float camera_dir)
  {
    RectTransform board = GetGUIHash("minimap/board");
    if(board != null) {
      float grid = 55.0f / m_StageInfo.GridSizeX;
      float gridz= 55.0f / m_StageInfo.GridSizeZ;
      float tx = (Avatar.GetPosition().x / m_StageInfo.GridSizeX) - 0.5f * grid;
      float ty = (Avatar.GetPosition().z / m_StageInfo.GridSizeZ) - 0.5f * gridz;

      board.localRotation = Quaternion.Euler(0.0f, 0.0f, m_StageInfo.m_RenderSetting.m_CameraLookAtYaw);

      RawImage raw = board.GetComponent<RawImage>();
      if(raw != null) {
        raw.texture = ARPGMinimapRenderer.MinimapTexture;
        raw.uvRect = new Rect(tx, ty, grid, gridz);
      }
    }
    RectTransform avatar_icon = GetGUIHash("minimap/avatar_icon");
    if(avatar_icon != null && Avatar != null) {
      avatar_icon.localPosition = Vector3.zero;
    }
  }

  /// <summary>
  /// index is zero-based while widget names are one-based, so index 0 uses "indicator_portal1",
  /// "minimap/route1" and "minimap/spot1". Returns early when that indicator was never cached.
  /// </summary>
  private void GUIPortalIndicator(int index, bool bShow, bool isDungeon, bool isOverCameraNear, Vector3 head_pos, float head_dir = 0, float camera_dir = 0)
  {
    RectTransform portal_indicator = GetGUIHash("indicator_portal" + (index + 1));
    if(portal_indicator == null) {
      return;
    }

    RectTransform route_icon = GetGUIHash("minimap/route" + (index + 1));
    RectTransform spot_icon = GetGUIHash("minimap/spot" + (index + 1));

    // Dungeons use the spot icon and other portals use the route icon; the one not used is hidden.
    if(isDungeon == true) {
      route_icon.localScale = Vector3.zero;
    }
    else {
      spot_icon.localScale = Vector3.zero;
    }

    RectTransform minimap_icon = isDungeon == true ? spot_icon : route_icon;
    bool portal_indicator_show = false;
    bool minimap_icon_show = false;
    if(bShow == true) {
      float indicator_angle = 180.0f;
      float margin = 0.0f;
      // Alpha pulses between 0 and 1 over time.
      float ax = Mathf.Sin(TimeElapsedStageStart * 5.0f) * 0.5f + 0.5f;
      Vector3 screen_pos = m_Camera.WorldToScreenPoint(head_pos + 1.0f * Vector3.up);
      // Clamps the marker inside the screen, inset by 0.9 of its scaled height and 0.8 of its
      // scaled width. Each clamp marks the arrow visible and sets its angle; later checks override
      // earlier ones, so at a corner the horizontal angle wins. Example: height 100 at scale 1
      // with y 40 gives y 90 and 180 degrees.
      if(screen_pos.y - portal_indicator.sizeDelta.y * m_Canvas.scaleFactor * 0.9f < 0.0f) {
        screen_pos.y = (portal_indicator.sizeDelta.y * m_Canvas.scaleFactor) * 0.9f - margin;
        indicator_angle = 180.0f;
        portal_indicator_show = true;
      }
      if(screen_pos.y + portal_indicator.sizeDelta.y * m_Canvas.scaleFactor * 0.9f > m_Canvas.pixelRect.height) {
        screen_pos.y = m_Canvas.pixelRect.height - (portal_indicator.sizeDelta.y * m_Canvas.scaleFactor) * 0.9f + margin;
        indicator_angle = 0.0f;
        portal_indicator_show = true;
      }
      if(screen_pos.x - portal_indicator.sizeDelta.x * m_Canvas.scaleFactor * 0.8f < 0.0f) {
        screen_pos.x = (portal_indicator.sizeDelta.x * m_Canvas.scaleFactor) * 0.8f - margin;
        indicator_angle = 90.0f;
        portal_indicator_show = true;
      }
      if(screen_pos.x + portal_indicator.sizeDelta.x * m_Canvas.scaleFactor * 0.8f > m_Canvas.pixelRect.width) {
        screen_pos.x = m_Canvas.pixelRect.width - (portal_indicator.sizeDelta.x * m_Canvas.scaleFactor) * 0.8f + margin;
        indicator_angle = -90.0f;
        portal_indicator_show = true;
      }
      portal_indicator.position = screen_pos;
      portal_indicator.localRotation = Quaternion.Euler(0.0f, 0.0f, indicator_angle);

      {
        RectTransform img_tr = GetGUIHash("indicator_portal" + (index + 1) + "/image");
        if(img_tr != null) {
          RawImage img = img_tr.GetComponent<RawImage>();
          img.color = new Color(1,1,1,ax);
        }
      }

      // Position relative to the avatar, or the absolute position when there is no avatar.
      Vector3 portal_rel_pos = Avatar != null ? head_pos - Avatar.GetPosition() : head_pos;
      {
        if(minimap_icon != null) {
          minimap_icon_show = true;
          const float m_MiniMapSize     = 55.0f;
          const float m_MiniMapRadius   = 94.0f;
          // Offset / 55 × 2 is rotated by camera_dir and scaled by 94. Example: relative x 27.5, z
          // 0 and camera 0 give localPosition (94, 0). Nothing clamps the result, so distant
          // portals land beyond that radius.
          float tx = (portal_rel_pos.x / m_MiniMapSize) * 2.0f;
          float ty = (portal_rel_pos.z / m_MiniMapSize) * 2.0f;
          float radian = camera_dir * Mathf.Deg2Rad;
          float ax2 = tx * Mathf.Cos(radian) - ty * Mathf.Sin(radian);
          float ay2 = tx * Mathf.Sin(radian) + ty * Mathf.Cos(radian);
          minimap_icon.localPosition = new Vector3(m_MiniMapRadius * ax2, m_MiniMapRadius * ay2, 0.0f);
          // Route icons turn with the portal heading and the camera; dungeon spots stay upright.
          minimap_icon.rotation = Quaternion.Euler(0.0f, 0.0f, isDungeon == true ? 0.0f : (-head_dir + 180.0f) + camera_dir);
          Image img_course = minimap_icon.GetComponent<Image>();
          float cx2 = Mathf.Sin(TimeElapsedStageStart * 4.0f) * 0.5f + 0.5f;
          img_course.color = new Color(1,1,1,cx2);
        }
      }
    }
    // The edge arrow shows only when the target was clamped and isOverCameraNear is set. The
    // minimap icon shows whenever bShow ran.
    portal_indicator.transform.localScale = (portal_indicator_show == true && isOverCameraNear == true) ? Vector3.one : Vector3.zero;
    if(minimap_icon != null) {
      minimap_icon.localScale = minimap_icon_show == true ? Vector3.one : Vector3.zero;
    }
  }

  /// <summary>
  /// Acts only on Repaint events while not paused. It updates the minimap, button press flashes,
  /// cooldown fills and the stage name banner.
  /// </summary>
  public void ProcUIBase()
  {
    if(Event.current.type.Equals(EventType.Repaint) == true && m_OptionGamePaused == false) {
      GUIHeroIndicator(m_Camera.transform.rotation.eulerAngles.y);

      string[] button_ids = { "btn_attack", "btn_skillA", "btn_skillB", "btn_skillC", "btn_healing" };
      for(int i = 0; i < button_ids.Length; i++) {
        // m_GUILatestTimePressingButton is indexed in step with button_ids. The flash fades over
        // one second: alpha = press time + 1 - now, so a press 0.25 s ago draws at 0.75.
        if(m_OptionGamePaused == false && m_GUILatestTimePressingButton[i] + 1.0f > Time.time) {
          Rect spot = GetRectTransformRect(GetGUIHash(button_ids[i]));
          float ax = (m_GUILatestTimePressingButton[i] + 1.0f - Time.time);
          ARUtil.DrawImage(spot, m_GUITexturePressingAttack1, new Color(1,1,1, 1.0f * ax));
        }
      }

      // Cooldown fills are left untouched while a conversation or event pathway is shown. Fill = 1
      // - ratio, or 0 when the skill has no cooldown entry.
      if(m_UIConversationVisible == false && m_UIEventPathwayVisible == false) {
        string[] icon_cooldown_ids = { "btn_skillA/cooldown", "btn_skillB/cooldown", "btn_skillC/cooldown" };
        for(int i = 0; i < AvatarDesc.SkillClassID.Length; i++) {
          RectTransform rt = GetGUIHash(icon_cooldown_ids[i]);
          if(rt != null) {
            Image image = rt.GetComponent<Image>();
            ARPGCoolDownItem item = Avatar.CoolDown.GetCoolDown(AvatarDesc.SkillClassID[i]);
            image.fillAmount = item != null ? (1.0f - item.ratio) : 0.0f;
          }
        }
        {
          // The healing cooldown is read from this object's CoolDown using the potion's gimmick
          // skill, not from the avatar's.
          int potion_class_id = ARPGNetwork.GetCharacterRelic(Avatar.ClassID, ARPGNetwork.RELIC.POTION);
          int gimmick_skill = DB.GetDBInteger(potion_class_id, "gimmick_skill");

          RectTransform rt = GetGUIHash("btn_healing/cooldown");
          if(rt != null) {
            Image image = rt.GetComponent<Image>();
            ARPGCoolDownItem item = this.CoolDown.GetCoolDown(gimmick_skill);
            image.fillAmount = item != null ? (1.0f - item.ratio) : 0.0f;
          }
        }
      }

      // The stage name banner shows between 2 and 6 real seconds after the stage starts. ax = 0.5
      // × (4 - elapsed) runs from 1 to -1, and ax to the eighth power × 2272 slides it in from the
      // right, holds near the center, then slides out left. Example: at 3 s, ax = 0.5 gives an x
      // of about 8.9.
      if(m_EventPathwayCount <= 0 && string.IsNullOrEmpty(m_StageDisplayName) == false && ARUtil.Seconds > m_RealTimeStageStarted + 2.0f && ARUtil.Seconds < m_RealTimeStageStarted + 6.0f) {
        GetGUIHash("displayname_panel").localScale = Vector3.one;
        float ax = 0.5f * (2.0f - ARUtil.Seconds + (m_RealTimeStageStarted + 2.0f));
        GetGUIHash("displayname_panel").localPosition = new Vector3(0.0f + Mathf.Sign(ax) * Mathf.Pow(ax * ax, 4.0f) * 2272.0f, 30.0f, 0.0f);
        GetGUIHash("displayname_panel/text").GetComponent<Text>().text = m_StageDisplayName;

        int reward_grade = DB.GetDBInteger(m_StageClassID, "rewarditem_grade");
        GetGUIHash("displayname_panel/reward").GetComponent<Text>().text = reward_grade > 0 ? "Reward Level " + reward_grade : string.Empty;
      }
      else {
        GetGUIHash("displayname_panel").localScale = Vector3.zero;
      }
    }
  }

  /// <summary>
  /// Draws HP gauges with Graphics.DrawTexture in GUI coordinates, so y is flipped as Screen.height
  /// minus screen y. Drop items are skipped.
  /// </summary>
  public void ProcUIHPBar()
  {
    if(Event.current.type.Equals(EventType.Repaint) == false) {
      return;
    }

    Camera camera = m_Camera;
    for(int i = 0; i < m_CM.CharacterList.Count; i++) {
      Character01 character = m_CM.CharacterList[i];
      if(character.Type == Character01.CHARTYPE.dropitem) {
        continue;
      }
      ARPGCharacterManager.StatusEffect status_effect = character.Manager.GetCharacterStatusEffect(character.ID);

      // Other characters get a gauge only when damaged or under a status effect. Width = 0.02 ×
      // radius × screen width, so radius 1 on a 1920-wide screen gives 38.4 px, centered. A
      // reddish background is drawn under a fill of width × HP ratio, blended from yellow to
      // green.
      if(IsAvatar(character) == false && (character.StatusHPRatio < 1.0f || status_effect.effectSkillList.Count > 0)) {
        Vector3 character_head_pos = character.GetCenterPosition() + (1.0f * character.GetSizeRadius()) * Vector3.up;
        Vector3 screen_pos = camera.WorldToScreenPoint(character_head_pos);

        float ax = character.StatusHPRatio;

        float tx = 0.5f * character.GetSizeRadius();
        {
          Rect bgArea = new Rect(screen_pos.x - tx * Screen.width * 0.02f, Screen.height - screen_pos.y, tx * Screen.width * 0.04f, Mathf.Max(2.0f, Screen.height * 0.005f));
          Graphics.DrawTexture(bgArea, m_GUITextureGauge, new Rect(0, 0, 1.0f, 1.0f), 2, 2, 1, 1, new Color(1.0f, 0.3f, 0.3f));
        }
        {
          Rect hpArea = new Rect(screen_pos.x - tx * Screen.width * 0.02f, Screen.height - screen_pos.y, tx * Screen.width * 0.04f * ax, Mathf.Max(2.0f, Screen.height * 0.005f));
          if(ax > 0.0f) {
            Graphics.DrawTexture(hpArea, m_GUITextureGauge, new Rect(0, 0, 1.0f, 1.0f), 2, 2, 1, 1, Color.Lerp(Color.yellow, Color.green, ax));
          }
        }
      }
      else if(IsAvatar(character) == true) {
        Vector3 character_head_pos = character.GetCenterPosition() + (3.0f * character.GetSizeRadius()) * Vector3.up;
        Vector3 screen_pos = camera.WorldToScreenPoint(character_head_pos);
        float ax = character.StatusHPRatio;
        float tx = 1.0f * character.GetSizeRadius();
        {
          Rect bgArea = new Rect(screen_pos.x - tx * Screen.width * 0.03f, Screen.height - screen_pos.y, tx * Screen.width * 0.06f, Mathf.Max(4.0f, Screen.height * 0.01f));
          Graphics.DrawTexture(bgArea, m_GUITextureGauge, new Rect(0, 0, 1.0f, 1.0f), 2, 2, 1, 1, new Color(1.0f, 0.3f, 0.3f));
        }
        {
          Rect hpArea = new Rect(screen_pos.x - tx * Screen.width * 0.03f, Screen.height - screen_pos.y, tx * Screen.width * 0.06f * ax, Mathf.Max(4.0f, Screen.height * 0.01f));
          if(ax > 0.0f) {
            Graphics.DrawTexture(hpArea, m_GUITextureGauge, new Rect(0, 0, 1.0f, 1.0f), 2, 2, 1, 1, Color.Lerp(Color.yellow, Color.green, ax));
          }
        }
      }
    }
  }
}
