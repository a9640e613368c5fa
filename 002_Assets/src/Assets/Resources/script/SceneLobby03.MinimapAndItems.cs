/*
 * Drives two lobby windows: the minimap and the hero item and relic screen. ShowWindow_minimap_ui
 * first centers the map on the current stage's spot and redraws route lines between reachable
 * stages from the DB portal columns. It then loops once per frame while the window named
 * "Minimap_UI" stays open, labeling the spot nearest the screen center with its quests and
 * animating quest and siege markers. ShowWindow_item_info_ui snapshots the hero's three relics
 * into m_RelicBuffer and clears m_EquipLatest and m_RelicChanged. It then calls
 * ReassembleHeroItemUI, which rebuilds the stat gauge, the three relic panels, the equipment and
 * skill slots and the status texts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public partial class SceneLobby03 : MonoBehaviour
{
	/// <summary>
	/// Coroutine with one-time setup (map centering and route building) followed by a per-frame
	/// loop that ends only when m_WindowPresent is destroyed or replaced by a window with another
	/// name.
	/// </summary>
	IEnumerator ShowWindow_minimap_ui ()
	{
		RectTransform minimap_panel = FindTransform (m_WindowPresent, "minimap_panel") as RectTransform;
		RectTransform viewport_panel = FindTransform (m_WindowPresent, "Viewport") as RectTransform;
		RectTransform stage_spot_pointer = FindTransform (m_WindowPresent, "spot" + m_Process01.StageClassID) as RectTransform;
		if (minimap_panel != null && stage_spot_pointer != null) {
			// Moving the panel by the negated spot position brings that spot to the viewport
			// center; the clamp stops the panel edge from entering the viewport. Example: panel
			// width 2000 and viewport 800 give a range of ±600, so a spot at x=900 yields -900
			// clamped to -600.
			float x = Mathf.Clamp (-stage_spot_pointer.anchoredPosition.x, -minimap_panel.rect.width * 0.5f + viewport_panel.rect.width * 0.5f, minimap_panel.rect.width * 0.5f - viewport_panel.rect.width * 0.5f);
			float y = Mathf.Clamp (-stage_spot_pointer.anchoredPosition.y, -minimap_panel.rect.height * 0.5f + viewport_panel.rect.height * 0.5f, minimap_panel.rect.height * 0.5f - viewport_panel.rect.height * 0.5f);
			minimap_panel.anchoredPosition = new Vector2 (x, y);
		} else if (minimap_panel != null) {
			// With no spot for the current stage, the map is simply centered.
			minimap_panel.anchoredPosition = Vector2.zero;
		}

		// The template is made visible only while routes are built from it and is hidden again
		// after the route loop.
		RectTransform route_template = FindTransform (m_WindowPresent, "route_template") as RectTransform;
		route_template.localScale = Vector3.one;
		// Route lines left from an earlier opening are destroyed, keeping the template, so routes
		// do not stack on each other.
		UIDrawCurvedLine[] routelist_prev = m_WindowPresent.GetComponentsInChildren<UIDrawCurvedLine> ();
		for (int it = 0; it < routelist_prev.Length; it ++) {
			if (route_template.gameObject != routelist_prev [it].gameObject) {
				Object.Destroy (routelist_prev [it].gameObject);
			}
		}
		// Every RectTransform under the window is scanned; entries whose GetMapSpotStageID is zero
		// or negative are not map spots and are skipped.
		RectTransform[] spotlist = m_WindowPresent.GetComponentsInChildren<RectTransform> ();
		List<string> route_maden = new List<string> ();
		for (int it = 0; it < spotlist.Length; it ++) {
			int stage_index = GetMapSpotStageID (spotlist [it]);
			if (stage_index <= 0) continue;
			// Unreachable stages are hidden by zero scale and never get routes.
			spotlist [it].localScale = m_Process01.ListReachableStage.Contains (stage_index) ? Vector3.one : Vector3.zero;
			if (! m_Process01.ListReachableStage.Contains (stage_index)) continue;
			// destination spot for the portal
			for (int spotit = 0; spotit < 5; spotit ++) {
				// A stage has up to five portal columns, portal1 to portal5, each a ";"-separated
				// integer list read in pairs; only the first value of each pair is used, as the
				// destination stage ID.
				int[] stage_list = DB.GetDBMultiInteger (stage_index, "portal" + (spotit + 1), ";");
				for (int listit = 0; stage_list != null && listit < stage_list.Length; listit += 2) {
					if (! m_Process01.ListReachableStage.Contains (stage_list [listit])) continue;
					RectTransform linked_spot = FindMapSpot (spotlist, stage_list [listit]);
					if (linked_spot == null) continue;
					// Both directions are keyed so that a link A→B and its reverse B→A draw a
					// single line; stages 12 and 35 give "12_35" and "35_12".
					string hash_indexer1 = "" + stage_index + "_" + stage_list [listit];
					string hash_indexer2 = "" + stage_list [listit] + "_" + stage_index;
					if (route_maden.Contains (hash_indexer1) || route_maden.Contains (hash_indexer2)) continue;
					GameObject route = CreateNewRoute (
						                   route_template,
						                   spotlist [it],
						                   linked_spot);
					UIDrawCurvedLine route_line = route.GetComponent<UIDrawCurvedLine> ();
					// The curve style is the larger tens digit of the two stage IDs; 123 and 145
					// give 2 and 4, so 4.
					route_line.curveSelected = Mathf.Max (
						stage_index / 10 % 10,
						stage_list [listit] / 10 % 10);
					route_maden.Add (hash_indexer1);
				}
			}
		}
		route_template.localScale = Vector3.zero;

		// Start time that sets the phase of the quest-arrow animation below.
		float time_start = ARUtil.Seconds;
		int party_min_level = ARPGNetwork.GetPartyMinLevel ();
		RectTransform quest_text = FindTransform (m_WindowPresent, "mission_text") as RectTransform;

		// Pixel center of the canvas, used to pick the quest spot closest to the middle of the
		// screen.
		Vector3 screen_center = new Vector3 (m_Canvas.pixelRect.center.x, m_Canvas.pixelRect.center.y, 0);
		int spot_highlighten = -1;
		while (m_WindowPresent != null && m_WindowPresent.name == "Minimap_UI") {
			// The child list is fetched again each frame rather than reusing the setup list.
			spotlist = m_WindowPresent.GetComponentsInChildren<RectTransform> ();

			// Quest name display
			float dist = 9999999;
			int spot_index = -1;
			for (int it = 0; it < spotlist.Length; it ++) {
				// Only objects named "spot…" count, and the text after "spot" must parse as the
				// stage ID.
				if (spotlist [it].name.Substring (0, 4) != "spot") continue;
				float spot_dist = (spotlist [it].position - screen_center).magnitude;
				int spot_stageid;
				if (! int.TryParse (spotlist [it].name.Substring (4), out spot_stageid)) continue;
				List<int> listQuestAvailable = m_Process01.FindAvailableLinkedMissionInStage (spot_stageid);
				// A candidate needs at least one available linked mission, must be active and
				// nearer than the best so far, and must not be hidden by zero scale (a scale of
				// one has sqrMagnitude 3, zero has 0).
				if (listQuestAvailable.Count > 0 && spot_dist < dist && spotlist [it].gameObject.activeSelf) {
					if (spotlist [it].localScale.sqrMagnitude > 0.1f) {
						dist = spot_dist;
						spot_index = it;
					}
				}
			}
			// The label is hidden every frame and shown again only when a candidate spot was
			// found.
			quest_text.localScale = Vector3.zero;
			if (spot_index >= 0) {
				int spot_stageid = 0;
				if (int.TryParse (spotlist [spot_index].name.Substring (4), out spot_stageid)) {
					// Placed below the spot by 13% of the canvas pixel width.
					quest_text.position = spotlist [spot_index].position 
						- m_Canvas.pixelRect.width * 0.13f * Vector3.up;
					List<int> listQuestAvailable = m_Process01.FindAvailableLinkedMissionInStage (spot_stageid);
					// The label text is rebuilt only when the chosen spot index changes, not every
					// frame.
					if (spot_highlighten != spot_index) {
						spot_highlighten = spot_index;
						Text quest_text_com = quest_text.GetComponent<Text> ();
						quest_text_com.text = string.Empty;
						for(int j=0;j<listQuestAvailable.Count;j++) {
							string quest_name = DB.GetDBString (listQuestAvailable [j], "name"+OptionLanguageSurfix);
							// A quest is skipped when FindFirstQuestIndexByName reports an earlier
							// index for the same name, so repeated names are listed once.
							if (ARPGProcess01.FindFirstQuestIndexByName(DB, listQuestAvailable, quest_name) < j) continue;
							quest_text_com.text += quest_name + "\n";
						}
					}
					quest_text.localScale = Vector3.one;
				}
			}


			// Quest marker
			List<int> listquest = m_Process01.ListQuest;
			// There are fifteen marker slots, siege1–15 and quest1–15. Each frame every slot is
			// hidden first, so slots beyond the quest count stay hidden and quests past the
			// fifteenth get no marker.
			for (int it = 0; it < 15; it ++) {
				RectTransform siege_indicator = FindTransform (m_WindowPresent, "siege" + (it + 1)) as RectTransform;
				if (siege_indicator != null) siege_indicator.localScale = Vector3.zero;
				RectTransform quest_indicator = FindTransform (m_WindowPresent, "quest" + (it + 1)) as RectTransform;
				if (quest_indicator != null) quest_indicator.localScale = Vector3.zero;
				if (it >= listquest.Count) continue;
				bool is_dungeon = DB.GetDBInteger (listquest [it], "dungeon") != 0;
				bool is_siege = DB.GetDBInteger (listquest [it], "siege") != 0;
				int quest_req_level = DB.GetDBInteger (listquest [it], "condition_level");
				bool level_completed = party_min_level >= quest_req_level;
				RectTransform quest_spot = FindTransform (m_WindowPresent, "spot" + listquest [it]) as RectTransform;
				// When the quest's own stage has no spot, a dungeon quest falls back to the spot
				// of its gate stage among the reachable stages; other quests get no marker.
				if (quest_spot == null) { // Dungeon marker instead of the quest marker
					if (! is_dungeon) continue;
					int gate_stageid = m_Process01.FindQuestGateStage (listquest [it], m_Process01.ListReachableStage);
					quest_spot = FindTransform (m_WindowPresent, "spot" + gate_stageid) as RectTransform;
					if (quest_spot == null) continue;
				}
				if (siege_indicator != null) {
					if (quest_spot != null) {
						siege_indicator.anchoredPosition = quest_spot.anchoredPosition;
					}
					// Wobble of 7° ± 15°; sin(t·π) repeats every 2 seconds.
					siege_indicator.localRotation = Quaternion.Euler (0, 0, 15 * Mathf.Sin (Time.time * Mathf.PI) + 7);
					// Siege markers show only for siege quests whose level requirement the party's
					// lowest level meets.
					siege_indicator.localScale = is_siege && level_completed ? Vector3.one : Vector3.zero;
				}
				// No arrow is drawn for siege quests, the current stage's quest, low-level quests,
				// or dungeons above the party's level; the quest slot stays at the zero scale set
				// above.
				if (is_siege 
					|| listquest [it] == m_Process01.StageClassID 
					|| m_Process01.IsQuestLowLevel (party_min_level, listquest [it])
					|| (is_dungeon && !level_completed)) continue;
				if (stage_spot_pointer != null && quest_indicator != null) {
					Vector2 spot_vector = quest_spot.anchoredPosition - stage_spot_pointer.anchoredPosition;
					float distance = spot_vector.magnitude;
					// fac is the phase in [0,1) of a cycle lasting max(1, distance/600) seconds.
					// Example: distance 1200 gives a 2-second cycle, so 0.5 s after start fac is
					// 0.25.
					float fac = ((ARUtil.Seconds - time_start) / Mathf.Max (1, distance / 600)) % 1;
					// The arrow moves from the current stage toward the quest spot during the
					// first half of the cycle and holds at the midpoint during the second.
					Vector2 pos = Vector2.Lerp (stage_spot_pointer.anchoredPosition, quest_spot.anchoredPosition, Mathf.Min (0.5f, fac));
					// scale grows from 0 to 0.5 over the first half and stays at 0.5 after it; fac
					// 0.25 gives 0.25, so the arrow length 2·scale·(distance−64) grows to
					// distance−64.
					float scale = 0.5f - Mathf.Abs (0.5f - Mathf.Min (0.5f, fac));
					// Arrows 64 units long or shorter stay hidden.
					quest_indicator.localScale = (2 * scale * (distance - 64) > 64) ? Vector3.one : Vector3.zero;
					// The width is fixed at 80; the arrow's length is carried in sizeDelta.y.
					quest_indicator.sizeDelta = new Vector2 (80, 2 * scale * (distance - 64));
					quest_indicator.anchoredPosition = pos;
					// The angle of spot_vector minus 90° turns the arrow's local up axis, along
					// which its length runs, toward the quest spot.
					quest_indicator.rotation = Quaternion.Euler (0, 0, Mathf.Rad2Deg * Mathf.Atan2 (spot_vector.y, spot_vector.x) - 90);
					// Alpha holds at 0.7 for the first half and fades linearly to 0 in the second;
					// fac 0.75 gives 0.35.
					quest_indicator.GetComponent<Image> ().color = new Color (1, 1, 1, 0.7f * (fac > 0.5f ? (1 - (fac - 0.5f) * 2) : 1));
				} else if (quest_indicator != null) {
					quest_indicator.localScale = Vector3.zero;
				}
			}
			yield return null;
		}
		yield break;
	}
	/// <summary>
	/// Only the btn_close2 button is handled here, and it resumes the game.
	/// </summary>
	IEnumerator TouchWindow_minimap_ui ()
	{
		if (m_ButtonInputLatest.name == "btn_close2") {
			m_Process01.ResumeGame ();
			yield break;
		}
		yield return null;
	}
	/// <summary>
	/// Nothing to undo on hide beyond waiting one frame.
	/// </summary>
	IEnumerator HideWindow_minimap_ui ()
	{
		yield return null;
	}

	/// <summary>
	/// Base attack, defense and HP come from level scaling and the DB, and equipment bonuses come
	/// from ARPGNetwork with the UI passive-skill dictionary. Percent stats are kept as fractions
	/// (×0.01) and shown as (base+bonus)×100. Example: hit_rate 85 plus an equipment bonus of 10
	/// shows "95%". The level falls back to 1 when no character record exists.
	/// </summary>
	void ReassembleCharacterStatGauge(int char_classid, RectTransform status_widget) {
		int char_level = ARPGNetwork.GetCharacter (char_classid) != null ? ARPGNetwork.GetCharacter (char_classid).level : 1;
		float stat_att = Character01.GetLevelStatus (DB, char_classid, char_level, "base_attack", "level_attack");
		float stat_acc = DB.GetDBNumber (char_classid, "hit_rate") * 0.01f;
		float stat_crit = DB.GetDBNumber (char_classid, "critical") * 0.01f;
		float stat_def = Character01.GetLevelStatus (DB, char_classid, char_level, "base_defense", "level_defense");
		float stat_eva = DB.GetDBNumber (char_classid, "evade_rate") * 0.01f;
		float stat_attp = ARPGNetwork.GetCharacterEquipAttackPower (DB, char_classid, GetPassiveSkillDictionary_ForUI());
		float stat_critp = ARPGNetwork.GetCharacterEquipCriticalRate (DB, char_classid, GetPassiveSkillDictionary_ForUI()) * 0.01f;
		float stat_accp = ARPGNetwork.GetCharacterEquipHitRate (DB, char_classid, GetPassiveSkillDictionary_ForUI()) * 0.01f;
		float stat_evap = ARPGNetwork.GetCharacterEquipEvadeRate (DB, char_classid, GetPassiveSkillDictionary_ForUI()) * 0.01f;
		float stat_defp = ARPGNetwork.GetCharacterEquipDefensePower (DB, char_classid, GetPassiveSkillDictionary_ForUI());
		float stat_aspdp = ARPGNetwork.GetCharacterEquipAttackSpeed (DB, char_classid, GetPassiveSkillDictionary_ForUI()) * 0.01f;
		float stat_mvspp = ARPGNetwork.GetCharacterEquipMovingSpeed (DB, char_classid, GetPassiveSkillDictionary_ForUI()) * 0.01f;
		// HP is truncated to a whole number before the equipment bonus is added.
		float stat_hp = (int)Character01.GetLevelStatus (DB, char_classid, char_level, "base_hp", "level_hp");
		float stat_hpp = ARPGNetwork.GetCharacterEquipHitpoint (DB, char_classid, GetPassiveSkillDictionary_ForUI());
		
		// Stat : text value
		FindWidget<Text> (status_widget, "attack_text").text = ((int)(stat_att + stat_attp)).ToString();
		FindWidget<Text> (status_widget, "hitrate_text").text = (int)(stat_acc * 100 + stat_accp * 100) + "%";
		FindWidget<Text> (status_widget, "critical_text").text = (int)(stat_crit * 100 + stat_critp * 100) + "%";
		// Speeds have no base value: 100% plus the bonus, so 0.15 shows "115%".
		FindWidget<Text> (status_widget, "speed_text").text = (int)((1 + stat_aspdp) * 100) + "%";
		FindWidget<Text> (status_widget, "defense_text").text = ((int)(stat_def + stat_defp)).ToString();
		FindWidget<Text> (status_widget, "evaderate_text").text = (int)(stat_eva * 100 + stat_evap * 100) + "%";
		FindWidget<Text> (status_widget, "mvspeed_text").text = (int)((1 + stat_mvspp) * 100) + "%";
		FindWidget<Text> (status_widget, "hitpoint_text").text = ((int)(stat_hp + stat_hpp)).ToString();
		// Experience silder
		ARPGNetwork.CCharacterData character = ARPGNetwork.GetCharacter (char_classid);
		// Progress within the current level, with the divisor kept at 1 or more. Example:
		// experience 150, current-level threshold 100 and next 300 give 50/200 = 0.25.
		float experience_bar = (character.experience - character.exp_present_level) 
			/ Mathf.Max(1, (float)(character.exp_next_level - character.exp_present_level));
		Slider experience_slider = FindWidget<Slider> (status_widget, "exp_slider");
		if (experience_slider != null) experience_slider.value = experience_bar;
	}
	/// <summary>
	/// Fills a popup slot's icon, name and description from one item class ID.
	/// </summary>
	void ReassembleArtifactPopup (GameObject slot, int item_classid)
	{
		ChangeIconImage (FindWidget<Transform> (slot.transform, "icon"), item_classid);
		ChangeWidgetDBText (FindWidget<Transform> (slot.transform, "name_text"), item_classid, "name"+OptionLanguageSurfix);
		ChangeWidgetDBText (FindWidget<Transform> (slot.transform, "desc_text"), item_classid, "description"+OptionLanguageSurfix);
	}
	/// <summary>
	/// Rebuilds one relic panel: removes the earlier clones, then lays out one template clone per
	/// item in a 4-column grid.
	/// </summary>
	void ReassembleItemListPanel (RectTransform slot_window, List<int> item_list) {
		int hero_classid = ARPGNetwork.GetPartyHero(m_SelectedHero);
		RectTransform slot_template = FindWidget<RectTransform> (slot_window, "slot_template");
		RectTransform scroll_viewport = FindWidget<RectTransform> (slot_window, "item_list");

		List<GameObject> scroll_remove = new List<GameObject>();
		// Every child except the template is collected, then destroyed in a second loop.
		for (int it = 0; it < scroll_viewport.childCount; it ++) {
			if (scroll_viewport.GetChild (it).name == "slot_template") {
				continue;
			}
			scroll_remove.Add(scroll_viewport.GetChild(it).gameObject);
		}
		foreach (GameObject it in scroll_remove) {
			Destroy (it);
		}
		// The template is visible only while it is being cloned and is hidden again at the end.
		slot_template.localScale = Vector3.one;
		for (int it = 0; it < item_list.Count; it ++) {
			// Column and row within the 4-wide grid.
			int itemx = it % 4;
			int itemy = it / 4;
			GameObject item_slot = Object.Instantiate (slot_template.gameObject);
			item_slot.name = "" + item_list [it];
			item_slot.transform.SetParent (slot_template.transform.parent);
			// Columns start 66 units right of the panel's left edge and are 120 apart; rows step
			// down 112. Item 5 sits at column 1, row 1, so x = −width/2 + 186 and y = −112.
			item_slot.transform.localPosition = new Vector3 (
				-0.5f * slot_window.sizeDelta.x + 66 + 120 * itemx,
				-112 * itemy,
				0);
			item_slot.transform.localScale = Vector3.one;

			Image item_slot_color = item_slot.transform.GetComponent<Image> ();
			// Slot tint whose alpha is 0x50/255, about 0.31.
			item_slot_color.color = new Color(0.2f, 0.507f, 0.707f, 0x50/255.0f);

			RectTransform item_equipped = FindWidget<RectTransform> (item_slot.transform, "check_equipped");
			if (item_equipped != null) {
				// The equipped check shows when the item matches any of the hero's potion,
				// talisman or familiar relic slots.
				if (ARPGNetwork.GetCharacterRelic (hero_classid, ARPGNetwork.RELIC.POTION) == item_list [it] 
				||  ARPGNetwork.GetCharacterRelic (hero_classid, ARPGNetwork.RELIC.TALISMAN) == item_list [it] 
				||  ARPGNetwork.GetCharacterRelic (hero_classid, ARPGNetwork.RELIC.FAMILIAR) == item_list [it])
					item_equipped.localScale = Vector3.one;
				else
					item_equipped.localScale = Vector3.zero;
			}

			ChangeIconImage (FindWidget<Transform> (item_slot.transform, "icon"), item_list [it]);
			ChangeWidgetDBText (FindWidget<Transform> (item_slot.transform, "name_text"), item_list [it], "name" + OptionLanguageSurfix);
			// Shows the item's inventory count.
			ChangeWidgetText (FindWidget<Transform> (item_slot.transform, "item_count_text"), "" + ARPGNetwork.GetInventoryItemCount (item_list [it]));
		}
		slot_template.localScale = Vector3.zero;
	}
	/// <summary>
	/// Builds each relic list from the hero's equipped relic, when the DB has it, plus every
	/// inventory item of that relic type. Contains checks keep each ID once, and the final sort
	/// orders by class ID, so the equipped relic is not kept first.
	/// </summary>
	void ReassembleHeroItemUI() {
		// Item - Collect unique classid
		List<int> listPotion = new List<int> ();
		List<int> listTalisman = new List<int> ();
		List<int> listFamiliar = new List<int> ();
		int hero_classid = ARPGNetwork.GetPartyHero (m_SelectedHero);
		//-- Potion
		if (DB.IsExist (ARPGNetwork.GetCharacterRelic (hero_classid, ARPGNetwork.RELIC.POTION)))
			listPotion.Add (ARPGNetwork.GetCharacterRelic (hero_classid, ARPGNetwork.RELIC.POTION));
		foreach (int it in ARPGNetwork.InventoryItemList) {
			if (!listPotion.Contains (it) && Character01.GetCharType (DB, it) == Character01.CHARTYPE.relic_potion)
				listPotion.Add (it);
		}
		listPotion.Sort ();
		//-- Talisman
		if (DB.IsExist (ARPGNetwork.GetCharacterRelic (hero_classid, ARPGNetwork.RELIC.TALISMAN)))
			listTalisman.Add (ARPGNetwork.GetCharacterRelic (hero_classid, ARPGNetwork.RELIC.TALISMAN));
		foreach (int it in ARPGNetwork.InventoryItemList) {
			if (!listTalisman.Contains (it) && Character01.GetCharType (DB, it) == Character01.CHARTYPE.relic_talisman)
				listTalisman.Add (it);
		}
		listTalisman.Sort ();
		//-- Familiar
		if (DB.IsExist (ARPGNetwork.GetCharacterRelic (hero_classid, ARPGNetwork.RELIC.FAMILIAR)))
			listFamiliar.Add (ARPGNetwork.GetCharacterRelic (hero_classid, ARPGNetwork.RELIC.FAMILIAR));
		foreach (int it in ARPGNetwork.InventoryItemList) {
			if (!listFamiliar.Contains (it) && Character01.GetCharType (DB, it) == Character01.CHARTYPE.relic_familiar)
				listFamiliar.Add (it);
		}
		listFamiliar.Sort ();
		//-- UI chara model
		UI3DCameraModifyCharacter("character", hero_classid, ARPGNetwork.GetCharacterEquip(hero_classid, ARPGNetwork.EQUIPMENT.WEAPON), true);

		// The stat gauge and the three panels are filled in potion, talisman, familiar order.
		RectTransform char_status_panel = FindTransform(m_WindowPresent, "panel_status") as RectTransform;
		ReassembleCharacterStatGauge (hero_classid, char_status_panel);
		RectTransform panel1 = FindWidget<RectTransform> (m_WindowPresent, "panel1");
		ReassembleItemListPanel (panel1, listPotion);
		RectTransform panel2 = FindWidget<RectTransform> (m_WindowPresent, "panel2");
		ReassembleItemListPanel (panel2, listTalisman);
		RectTransform panel3 = FindWidget<RectTransform> (m_WindowPresent, "panel3");
		ReassembleItemListPanel (panel3, listFamiliar);

		//<Btn>	Deselect notification gameobject	: btn_close_popup
		//<Btn>	Selection button for equip			: item_left
		RectTransform btn_close_popup_ui = FindWidget<RectTransform> ("btn_close_popup");
		RectTransform btn_item_equip_ui = FindWidget<RectTransform> ("item_left");
		// The close-popup and equip buttons show only while m_EquipLatest holds a positive item
		// ID.
		btn_close_popup_ui.localScale = m_EquipLatest > 0 ? Vector3.one : Vector3.zero;
		btn_item_equip_ui.localScale = m_EquipLatest > 0 ? Vector3.one : Vector3.zero;
		// The equip button's popup is filled with the m_EquipLatest item.
		ReassembleArtifactPopup (btn_item_equip_ui.gameObject, m_EquipLatest);

		// Detail(equipment)		: Text
		ChangeIconImage ("slot_ring/icon", ARPGNetwork.GetCharacterEquip (hero_classid, ARPGNetwork.EQUIPMENT.RING));
		ChangeWidgetDBText ("slot_ring/name_text", ARPGNetwork.GetCharacterEquip (hero_classid, ARPGNetwork.EQUIPMENT.RING), "name"+OptionLanguageSurfix);

		ChangeIconImage ("slot_pants/icon", ARPGNetwork.GetCharacterEquip (hero_classid, ARPGNetwork.EQUIPMENT.PANTS));
		ChangeWidgetDBText ("slot_pants/name_text", ARPGNetwork.GetCharacterEquip (hero_classid, ARPGNetwork.EQUIPMENT.PANTS), "name"+OptionLanguageSurfix);

		ChangeIconImage ("slot_belt/icon", ARPGNetwork.GetCharacterEquip (hero_classid, ARPGNetwork.EQUIPMENT.BELT));
		ChangeWidgetDBText ("slot_belt/name_text", ARPGNetwork.GetCharacterEquip (hero_classid, ARPGNetwork.EQUIPMENT.BELT), "name"+OptionLanguageSurfix);

		ChangeIconImage ("slot_armor/icon", ARPGNetwork.GetCharacterEquip (hero_classid, ARPGNetwork.EQUIPMENT.ARMOR));
		ChangeWidgetDBText ("slot_armor/name_text", ARPGNetwork.GetCharacterEquip (hero_classid, ARPGNetwork.EQUIPMENT.ARMOR), "name"+OptionLanguageSurfix);

		ChangeIconImage ("slot_shield/icon", ARPGNetwork.GetCharacterEquip (hero_classid, ARPGNetwork.EQUIPMENT.SHEILD));
		ChangeWidgetDBText ("slot_shield/name_text", ARPGNetwork.GetCharacterEquip (hero_classid, ARPGNetwork.EQUIPMENT.SHEILD), "name"+OptionLanguageSurfix);

		ChangeIconImage ("slot_weapon/icon", ARPGNetwork.GetCharacterEquip (hero_classid, ARPGNetwork.EQUIPMENT.WEAPON));
		ChangeWidgetDBText ("slot_weapon/name_text", ARPGNetwork.GetCharacterEquip (hero_classid, ARPGNetwork.EQUIPMENT.WEAPON), "name"+OptionLanguageSurfix);

		// A missing skill slot gets icon ID 0 and an empty name.
		int[] skill_list = ARPGNetwork.GetCharacterSkill (hero_classid);
		ChangeIconImage ("status_skill1/icon", skill_list.Length > 0 ? skill_list [0] : 0);
		ChangeWidgetText ("status_skill1/name_text", skill_list.Length > 0 ? DB.GetDBString (skill_list [0], "name"+OptionLanguageSurfix) : string.Empty);
		ChangeIconImage ("status_skill2/icon", skill_list.Length > 1 ? skill_list [1] : 0);
		ChangeWidgetText ("status_skill2/name_text", skill_list.Length > 1 ? DB.GetDBString (skill_list [1], "name"+OptionLanguageSurfix) : string.Empty);
		ChangeIconImage ("status_skill3/icon", skill_list.Length > 2 ? skill_list [2] : 0);
		ChangeWidgetText ("status_skill3/name_text", skill_list.Length > 2 ? DB.GetDBString (skill_list [2], "name"+OptionLanguageSurfix) : string.Empty);

		ChangeWidgetText ("panel_status/name_text", DB.GetDBString (hero_classid, "name"+OptionLanguageSurfix));
		ChangeWidgetText ("panel_status/level_text", string.Format (
			"Level {0} / {1}",
			ARPGNetwork.GetCharacter (hero_classid).level,
			ARPGNetwork.GetCharacter (hero_classid).level_max));
		ChangeWidgetText ("panel_status/job_text", DB.GetDBString (hero_classid, "job_text"));
		// Silver amount placed between two dollar symbols.
		ChangeWidgetText ("panel_status/money_text", string.Format ("{0}{1}{2}", Symbols.DOLLAR, ARPGNetwork.MoneySilver, Symbols.DOLLAR));
	}
	/// <summary>
	/// Opening the item window. The relic snapshot and the reset of m_EquipLatest must happen
	/// before ReassembleHeroItemUI, which reads m_EquipLatest to show or hide the equip popup.
	/// </summary>
	IEnumerator ShowWindow_item_info_ui ()
	{
		RectTransform gamecenter = FindWidget<RectTransform> ("btn_gamecenter");
		// The game-center button is hidden while this window is open.
		gamecenter.localScale = Vector3.zero;

		// Widget Data
		int hero_classid = ARPGNetwork.GetPartyHero (m_SelectedHero);
		m_EquipLatest = 0;
		m_RelicChanged = false;
		// The buffer is cleared before the three Add calls; Dictionary.Add throws on a key that
		// already exists.
		m_RelicBuffer.Clear ();
		m_RelicBuffer.Add (ARPGNetwork.RELIC.POTION, ARPGNetwork.GetCharacterRelic (hero_classid, ARPGNetwork.RELIC.POTION));
		m_RelicBuffer.Add (ARPGNetwork.RELIC.TALISMAN, ARPGNetwork.GetCharacterRelic (hero_classid, ARPGNetwork.RELIC.TALISMAN));
		m_RelicBuffer.Add (ARPGNetwork.RELIC.FAMILIAR, ARPGNetwork.GetCharacterRelic (hero_classid, ARPGNetwork.RELIC.FAMILIAR));

		ReassembleHeroItemUI();

		// The 3D character camera is switched on and fitted to the "3d_cha" area.
		m_UI3DCamera.gameObject.SetActive (true);
		if (m_WindowPresent != null)
			UpdateUI3DCameraView (FindTransform (m_WindowPresent.transform, "3d_cha") as RectTransform);

		// Widget Animation
		List<WidgetPosition> listWidget = new List<WidgetPosition>();
		// Widgets one level below the window are gathered and passed to ShiftWidgetPosition with
		// 100 and 1.0.
		if (m_WindowPresent != null)
			FindWidgetTransformList (m_WindowPresent.transform, 1, ref listWidget);
		ShiftWidgetPosition (listWidget, 100.0f, 1.0f);
		// Ui minimal control for tutorial
		int[] list_tutorials = new int[]{(int)ARPGNetwork.TUTORIAL.EQUIPMENT};
		// The equipment tutorial is offered only if this window is still the present one.
		if (m_WindowPresent != null && m_WindowPresent.name == "Item_Info_UI")
			ShowLobbyTutorial (list_tutorials, false);
		yield return null;
	}
}
