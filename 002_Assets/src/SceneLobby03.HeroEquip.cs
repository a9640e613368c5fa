/*
 * Drives the hero equipment screens of the lobby. It routes button presses from the item info
 * window, builds a grid of equipment with side-by-side comparison popups, and commits relic
 * changes when the window hides. TouchWindow_item_info_ui reads m_ButtonInputLatest and then does
 * one of three things: switches UI scenes, stores a selected item in m_EquipLatest, or applies a
 * relic choice, which it also records in m_RelicBuffer and flags with m_RelicChanged.
 * HideWindow_item_info_ui destroys cloned list slots, reapplies the buffered relics, sends a
 * packet and waits for the network to go idle. ReassembleHeroEquipUI rebuilds the grid and fills
 * both popups through ReassembleEquipPopup, while FindBetterEquipment picks the highest usable
 * class id for one slot type.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class SceneLobby03 : MonoBehaviour {
	#region stat window
	/// <summary>
	/// Coroutine that handles the latest button press in one pass. Navigation branches end it with
	/// yield break, so the checks below them never run for those buttons. Only the navigation, view
	/// and relic actions wait for the network to be idle; btn_close2, btn_close_popup, help,
	/// options, game center and quit react even while a request is pending.
	/// </summary>
	private IEnumerator TouchWindow_item_info_ui() {
		if (!ARPGNetwork.IsNetworkBusy) {
			// The equipment button and each of the six slot buttons all open the same
			// Equip_Info_UI scene.
			if (m_ButtonInputLatest.name == "btn_to_equipment"
				|| m_ButtonInputLatest.name == "slot_ring"
				|| m_ButtonInputLatest.name == "slot_belt"
				|| m_ButtonInputLatest.name == "slot_pants"
				|| m_ButtonInputLatest.name == "slot_armor"
				|| m_ButtonInputLatest.name == "slot_shield"
				|| m_ButtonInputLatest.name == "slot_weapon") {
				ChangeUIScene("Equip_Info_UI", false, true);										yield break;
			}
		}
		if (!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_to_skill") {
			ChangeUIScene("Hero_Skill_UI", false, true);											yield break;
		}
		
		// Resumes the game whatever the network state is.
		if (m_ButtonInputLatest.name == "btn_close2") {
			m_Process01.ResumeGame();															yield break;
		}

		// equipment action - ex. btn_view, btn_selectartifact
		int prev_equip_selected = m_EquipLatest;
		// The button's parent must be named with an integer class id, because Convert.ToInt32
		// throws a FormatException for any other name.
		if (!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_view") {
			m_EquipLatest = System.Convert.ToInt32(m_ButtonInputLatest.parent.name);
		}
		// Rebuilds only when the selection changed, so pressing view again on the same item does
		// no work.
		if (m_EquipLatest != prev_equip_selected) {
			ReassembleHeroItemUI();
		}

		// Stays 0 unless btn_selectartifact was pressed, which keeps the relic block below from
		// running for any other button or when nothing is selected.
		int equip_classid = 0;
		if (!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_selectartifact") {
			equip_classid = m_EquipLatest;
		}
		if (!ARPGNetwork.IsNetworkBusy && equip_classid > 0) {
			int hero_classid = ARPGNetwork.GetPartyHero(m_SelectedHero);
			ARPGNetwork.RELIC relic_type = ARPGNetwork.GetRelicType(DB, equip_classid);
			// Records a change only when the choice differs from the current relic. The buffer
			// keeps one class id per relic type, so a later pick of the same type overwrites the
			// earlier one.
			if (ARPGNetwork.GetCharacterRelic(hero_classid, relic_type) != equip_classid) {
				m_RelicChanged = true;
				if (m_RelicBuffer.ContainsKey(relic_type)) {
					m_RelicBuffer[relic_type] = equip_classid;
				} else {
					m_RelicBuffer.Add(relic_type, equip_classid);
				}
			}
			// The relic is applied locally right away, whether or not it changed. The selection is
			// then cleared so the rebuilt UI shows no comparison popup.
			ARPGNetwork.SetCharacterRelic(hero_classid, ARPGNetwork.GetRelicType(DB, equip_classid), equip_classid);
			m_Process01.ChangeRelic(equip_classid);
			m_EquipLatest		= 0;
			ReassembleHeroItemUI();
		}
		if (m_ButtonInputLatest.name == "btn_close_popup") {
			m_EquipLatest		= 0;
			ReassembleHeroItemUI();
		}
		if (m_ButtonInputLatest.name == "btn_help") {
			int[] list_tutorials		= {(int)ARPGNetwork.TUTORIAL.EQUIPMENT};
			// The counter grows on every press and the modulo cycles through the list; with a
			// single entry the index is always 0.
			int index					= m_TutorialHelpCount++ % list_tutorials.Length;
			int[] selected_list_tutorials		= {list_tutorials[index]};
			// The tutorial only appears while Item_Info_UI is the current window.
			if (m_WindowPresent != null && m_WindowPresent.name == "Item_Info_UI") {
				ShowLobbyTutorial(selected_list_tutorials, true);
			}
		}
		
		if (m_ButtonInputLatest.name == "btn_options") {
			ChangeUIScene("options_UI", true, true);
		}
		if (m_ButtonInputLatest.name == "btn_gamecenter") {
			// The first press only initializes the social service; presses after initialization
			// open the achievements view.
			if (!ARPGSocial.IsInitialized) {
				ARPGSocial.Initialize();
			} else {
				ARPGSocial.OpenAchievement();
			}
		}
		if (m_ButtonInputLatest.name == "btn_quit") {
			ChangeUIScene("warning_quit_UI", true, false);
		}

		// A single frame yield, so the coroutine finishes one frame after the press.
		yield return null;
	}
	
	/// <summary>
	/// Cleanup coroutine for the item info window. It clears the grid, switches off the 3D preview
	/// and, if relics changed, sends them and waits for the reply.
	/// </summary>
	private IEnumerator HideWindow_item_info_ui() {
		RectTransform scroll = this.FindWidget <RectTransform>("equip_list_scroll/ScrollView");
		if (scroll != null) {
			// Clones are collected first and destroyed afterwards, so the index loop over the
			// children never depends on the destruction. Only slot_template survives, to be cloned
			// again next time.
			List <GameObject>		toRemove	= new List <GameObject>();
			for (int i = 0; i < scroll.childCount; ++i) {
				if (scroll.GetChild(i).name != "slot_template") {
					toRemove.Add(scroll.GetChild(i).gameObject);
				}
			}
			foreach (var obj in toRemove) {
				Destroy(obj);
			}
		}
		
		m_UI3DCamera.gameObject.SetActive(false);
		
		// The flag is cleared first, then every buffered relic is set per type. The skill packet
		// is sent with an empty dictionary.
		if (m_RelicChanged == true) {
			m_RelicChanged						= false;
			int hero_classid					= ARPGNetwork.GetPartyHero(m_SelectedHero);
			foreach (var type in m_RelicBuffer.Keys) {
				ARPGNetwork.SetCharacterRelic(hero_classid, type, m_RelicBuffer[type]);
			}
			ARPGNetwork.SendPacket_ChangeSkill(hero_classid, new Dictionary <int, int>());
			// Holds the coroutine until IsNetworkBusy clears, so the hide does not finish while
			// the request is in flight.
			while (ARPGNetwork.IsNetworkBusy) {
				yield return null;
			}
		}

		yield return null;
	}

	#endregion

	#region stat helper
	/// <summary>
	/// Fills one comparison popup for item_classid. Buttons are shown or hidden by scaling to one
	/// or zero. Stats are packed into eight rows: non-zero numeric stats first, then skill
	/// triggers, and any rows left over are blanked. Example: base_attack 12, critical 5 and
	/// attackinvoke_skill "s;20" give row 1 = text of 300101 with "12" plus the suffix from 300201,
	/// row 2 = critical, row 3 = the skill name with "(20%)", and rows 4–8 empty.
	/// </summary>
	private void ReassembleEquipPopup(GameObject slot, int item_classid) {
		int hero_classid		= ARPGNetwork.GetPartyHero(m_SelectedHero);
		int[] list_selected		= ARPGNetwork.GetCharacter(hero_classid).equip_selected.ToArray();
		// stat_label_ids and stat_value_ids are index-aligned with stat_names. A value id supplies
		// the optional suffix text appended after the number.
		string[] stat_names		= {"base_attack", "base_defense", "base_hp", "atk_speed", "move_speed", "critical", "hit_rate", "evade_rate"};
		int[] stat_label_ids	= {300101, 300102, 300103, 300104, 300105, 300106, 300107, 300108};
		int[] stat_value_ids	= {300201, 300202, 300203, 300204, 300205, 300206, 300207, 300208};
		string[] stat_skills	= {"attackinvoke_skill", "defenseinvoke_skill", "killinvoke_skill", "deadinvoke_skill"};
		int[] stat_skill_ids	= {300111, 300112, 300113, 300114};
		
		int[] equip_class		= DB.GetDBMultiInteger(item_classid, "equip_class", ";");
		// The hero may equip the item only if its class id appears in the item's
		// semicolon-separated equip_class list.
		bool canbe_equipped		= Contains(equip_class, hero_classid);
		
		Transform status_equipped	= this.FindWidget <Transform>(slot.transform, "check_equipped");
		Transform btn_takeoff		= this.FindWidget <Transform>(slot.transform, "btn_takeoff");
		Transform btn_puton			= this.FindWidget <Transform>(slot.transform, "btn_puton");
		Transform btn_sell			= this.FindWidget <Transform>(slot.transform, "btn_sell");
		Transform btn_upgrade		= this.FindWidget <Transform>(slot.transform, "btn_upgrade");
		Transform btn_upgrade2		= this.FindWidget <Transform>(slot.transform, "btn_upgrade_equipped");
		
		// When the item is equipped, take-off is shown and put-on and sell are hidden. Otherwise
		// put-on depends on canbe_equipped and sell is shown. Both branches show the upgrade
		// buttons only when upgrade_value > 0. check_equipped is not null-checked, so every popup
		// must contain it.
		if (Contains(list_selected, item_classid)) {
			status_equipped.localScale	= Vector3.one;
			if (btn_takeoff			!= null)	btn_takeoff.localScale		= Vector3.one;
			if (btn_puton			!= null)	btn_puton.localScale		= Vector3.zero;
			if (btn_sell			!= null)	btn_sell.localScale			= Vector3.zero;
			
			int upgrade_value		= DB.GetDBInteger(item_classid, "upgrade_value");
			if (btn_upgrade			!= null)	btn_upgrade.localScale		= upgrade_value > 0 ? Vector3.one : Vector3.zero;
			if (btn_upgrade2		!= null)	btn_upgrade2.localScale		= upgrade_value > 0 ? Vector3.one : Vector3.zero;
		} else {
			status_equipped.localScale	= Vector3.zero;
			if (btn_takeoff			!= null)	btn_takeoff.localScale		= Vector3.zero;
			if (btn_puton			!= null)	btn_puton.localScale		= canbe_equipped ? Vector3.one : Vector3.zero;
			if (btn_sell			!= null)	btn_sell.localScale			= Vector3.one;
			
			int upgrade_value		= DB.GetDBInteger(item_classid, "upgrade_value");
			if (btn_upgrade			!= null)	btn_upgrade.localScale		= upgrade_value > 0 ? Vector3.one : Vector3.zero;
			if (btn_upgrade2		!= null)	btn_upgrade2.localScale		= upgrade_value > 0 ? Vector3.one : Vector3.zero;
		}
		this.ChangeIconImage(this.FindWidget <Transform>(slot.transform, "icon"), item_classid);
		ChangeIconBG(this.FindWidget <Transform>(slot.transform, "icon_bg"), item_classid);
		ChangeWidgetDBText(this.FindWidget <Transform>(slot.transform, "name_text"), item_classid, "name" + OptionLanguageSurfix);
		int slot_count	= 0;
		for (int add_column = 0; add_column < stat_names.Length; ++add_column) {
			int id		= stat_label_ids[add_column];
			int v_id	= stat_value_ids[add_column];
			// Stats that are missing or equal to zero take no row, so the rows that remain are
			// packed with no gaps.
			if (!DB.IsExist(item_classid) || DB.GetDBNumber(item_classid, stat_names[add_column]) == 0) continue;
			ChangeWidgetText(this.FindWidget <Transform>(slot.transform, "stat" + (slot_count + 1) + "_label"), DB.GetDBString(id, "text" + OptionLanguageSurfix));
			// The cast truncates toward zero, so 1.5 displays as "1".
			string value_text	= "" + (int)DB.GetDBNumber(item_classid, stat_names[add_column]);
			string value_text2	= DB.GetDBString(v_id, "text" + OptionLanguageSurfix);
			ChangeWidgetText(this.FindWidget <Transform>(slot.transform, "stat" + (slot_count + 1) + "_text"), value_text + (string.IsNullOrEmpty(value_text2) ? string.Empty : value_text2));
			if (++slot_count >= 8)			break;
		}
		for (int add_column = 0; add_column < stat_skills.Length; ++add_column) {
			int id		= stat_skill_ids[add_column];
			// A trigger exists when the lookup returns non-null. Its first integer is a skill
			// class id and its second is a percentage, so "s;15" reads as the name of s followed
			// by "(15%)".
			if (!DB.IsExist(item_classid) || DB.GetDBMultiInteger(item_classid, stat_skills[add_column], ";") == null) continue;
			ChangeWidgetText(this.FindWidget <Transform>(slot.transform, "stat" + (slot_count + 1) + "_label"), DB.GetDBString(id, "text" + OptionLanguageSurfix));
			int[] skill_value		= DB.GetDBMultiInteger(item_classid, stat_skills[add_column], ";");
			string value_text		= DB.GetDBString(skill_value[0], "name" + OptionLanguageSurfix) + "(" + skill_value[1] + "%)";
			ChangeWidgetText(this.FindWidget <Transform>(slot.transform, "stat" + (slot_count + 1) + "_text"), value_text);
			if (++slot_count >= 8)			break;
		}
		// Blanks every remaining row so the stats of a previously shown item do not linger in the
		// reused popup.
		for (; slot_count < 8; ++slot_count) {
			ChangeWidgetText(this.FindWidget <Transform>(slot.transform, "stat" + (slot_count + 1) + "_label"), string.Empty);
			ChangeWidgetText(this.FindWidget <Transform>(slot.transform, "stat" + (slot_count + 1) + "_text"), string.Empty);
		}
	}
	#endregion

	#region stat UI
	/// <summary>
	/// Rebuilds the whole equipment window: the 3D model, the gauge, the grid of owned equipment,
	/// both popups, the six slots, three skills and the status text.
	/// </summary>
	private void ReassembleHeroEquipUI() {
		bool checkEqual					= true;
		// equipment and stat
		int hero_classid		= ARPGNetwork.GetPartyHero(m_SelectedHero);
		int[] list_selected		= ARPGNetwork.GetCharacter(hero_classid).equip_selected.ToArray();
		
		UI3DCameraModifyCharacter("character", hero_classid, ARPGNetwork.GetCharacterEquip(hero_classid, ARPGNetwork.EQUIPMENT.WEAPON), true);
		ReassembleCharacterStatGauge(hero_classid, FindTransform(m_WindowPresent, "panel_status") as RectTransform);
		
		
		
		// Equipped ids that are positive and real equipment come first, then any inventory
		// equipment with a UI count above zero, with duplicates removed. Sort then orders
		// everything by ascending class id, so equipped items are not grouped at the front.
		List <int>		listEquip	= new List<int>();
		foreach (int c in list_selected) {
			if (c > 0 && !listEquip.Contains(c) && Character01.IsEquipment(DB, c)) listEquip.Add(c);
		}
		foreach (int c in ARPGNetwork.InventoryItemList) {
			if (!listEquip.Contains(c) && GetItemCount_ForUI(c) > 0 && Character01.IsEquipment(DB, c)) listEquip.Add(c);
		}
		listEquip.Sort();
		
		// equipment scroll
		RectTransform scroll_widget		= this.FindWidget <RectTransform>("equip_list_scroll");
		RectTransform slot_template		= this.FindWidget <RectTransform>("equip_list_scroll/ScrollView/slot_template");
		RectTransform scroll_view		= this.FindWidget <RectTransform>("equip_list_scroll/ScrollView");
		List <GameObject>		toRemove	= new List <GameObject>();
		for (int i = 0; i < scroll_view.childCount; ++i) {
			if (scroll_view.GetChild(i).name != "slot_template") {
				toRemove.Add(scroll_view.GetChild(i).gameObject);
			}
		}
		foreach (var obj in toRemove) {
			Destroy(obj);
		}
		
		const int COLUMN		= 4;
		// Adds one spare 112-pixel row to the rounded-up number of rows, where + 0.99999 acts as a
		// ceiling. Example: 9 items gives 2.25 + 0.99999 → 3 rows, so the height is 112 + 336 =
		// 448. The view is never shorter than the widget.
		float content_height	= 112 + 112 * (int)(listEquip.Count / 4f + 0.99999f);
		scroll_view.sizeDelta	= new Vector2(scroll_widget.sizeDelta.x, Mathf.Max(scroll_widget.sizeDelta.y, content_height));
		// The template is made visible while it is cloned and hidden again once the loop ends.
		slot_template.localScale	= Vector3.one;
		for (int i = 0; i < listEquip.Count; ++i) {
			int column				= i % COLUMN;
			int row					= i / COLUMN;
			GameObject slot_clone		= Instantiate(slot_template.gameObject);
			slot_clone.name				= "" + listEquip[i];
			slot_clone.transform.SetParent(slot_template.transform.parent);
			// Each slot sits 64.96 inside the top-left corner and steps 112 per column and per
			// row. Example: i = 5 is column 1, row 1, which is 112 right of and 112 below the
			// first slot.
			slot_clone.transform.localPosition	= new Vector3(-0.5f * scroll_widget.sizeDelta.x + 64.96f + 112 * column, +0.5f * scroll_view.sizeDelta.y - 64.96f - 112 * row, 0);
			slot_clone.transform.localScale		= Vector3.one;
			Image slot_icon							= slot_clone.transform.GetComponent <Image> ();
			Transform status_equipped				= this.FindWidget <Transform>(slot_clone.transform, "check_equipped");
			// With checkEqual true, equipped items get a blue tint and the check mark; all others
			// are grey. Both tints use alpha 80/255.
			bool btn_toggle							= Contains(list_selected, listEquip[i]) == checkEqual;
			slot_icon.color							= btn_toggle ? new Color(0.2f, 0.507f, 0.707f, 80f / 255f) : new Color(0.5f, 0.5f, 0.5f, 80f / 255f);
			status_equipped.localScale				= btn_toggle ? Vector3.one : Vector3.zero;
			this.ChangeIconImage(this.FindWidget <Transform>(slot_clone.transform, "icon"), listEquip[i]);
			ChangeIconBG(this.FindWidget <Transform>(slot_clone.transform, "icon_bg"), listEquip[i]);
			ChangeWidgetDBText(this.FindWidget <Transform>(slot_clone.transform, "name_text"), listEquip[i], "name" + OptionLanguageSurfix);
			ChangeWidgetText(this.FindWidget <Transform>(slot_clone.transform, "item_count_text"), "" + GetItemCount_ForUI(listEquip[i]));
		}
		
		slot_template.localScale			= Vector3.zero;
		
		
		// left, right item
		ARPGNetwork.EQUIPMENT equip_type	= Character01.GetEquipType(DB, m_EquipLatest);
		// The left popup shows what the hero currently wears in the selected item's slot type. The
		// right popup shows the selection, but only when it differs from what is worn. Both are
		// filled even when scaled to zero.
		int prev_equip_classid				= ARPGNetwork.GetCharacterEquip(hero_classid, equip_type);
		RectTransform close_popup			= this.FindWidget <RectTransform>("btn_close_popup");
		RectTransform item_left				= this.FindWidget <RectTransform>("item_left");
		RectTransform item_right			= this.FindWidget <RectTransform>("item_right");
		close_popup.localScale				= m_EquipLatest <= 0 ? Vector3.zero : Vector3.one;
		item_left.localScale				= m_EquipLatest > 0 && prev_equip_classid > 0 ? Vector3.one : Vector3.zero;
		item_right.localScale				= m_EquipLatest > 0 && m_EquipLatest != prev_equip_classid ? Vector3.one : Vector3.zero;
		ReassembleEquipPopup(item_left.gameObject, prev_equip_classid);
		ReassembleEquipPopup(item_right.gameObject, m_EquipLatest);
		
		
		
		// The six slot widgets show the icon and localized name of whatever is equipped in each
		// type.
		this.ChangeIconImage("slot_ring/icon", ARPGNetwork.GetCharacterEquip(hero_classid, ARPGNetwork.EQUIPMENT.RING));
		ChangeWidgetDBText("slot_ring/name_text", ARPGNetwork.GetCharacterEquip(hero_classid, ARPGNetwork.EQUIPMENT.RING), "name" + OptionLanguageSurfix);
		
		this.ChangeIconImage("slot_pants/icon", ARPGNetwork.GetCharacterEquip(hero_classid, ARPGNetwork.EQUIPMENT.PANTS));
		ChangeWidgetDBText("slot_pants/name_text", ARPGNetwork.GetCharacterEquip(hero_classid, ARPGNetwork.EQUIPMENT.PANTS), "name" + OptionLanguageSurfix);
		
		this.ChangeIconImage("slot_belt/icon", ARPGNetwork.GetCharacterEquip(hero_classid, ARPGNetwork.EQUIPMENT.BELT));
		ChangeWidgetDBText("slot_belt/name_text", ARPGNetwork.GetCharacterEquip(hero_classid, ARPGNetwork.EQUIPMENT.BELT), "name" + OptionLanguageSurfix);
		
		this.ChangeIconImage("slot_armor/icon", ARPGNetwork.GetCharacterEquip(hero_classid, ARPGNetwork.EQUIPMENT.ARMOR));
		ChangeWidgetDBText("slot_armor/name_text", ARPGNetwork.GetCharacterEquip(hero_classid, ARPGNetwork.EQUIPMENT.ARMOR), "name" + OptionLanguageSurfix);
		
		this.ChangeIconImage("slot_shield/icon", ARPGNetwork.GetCharacterEquip(hero_classid, ARPGNetwork.EQUIPMENT.SHEILD));
		ChangeWidgetDBText("slot_shield/name_text", ARPGNetwork.GetCharacterEquip(hero_classid, ARPGNetwork.EQUIPMENT.SHEILD), "name" + OptionLanguageSurfix);
		
		this.ChangeIconImage("slot_weapon/icon", ARPGNetwork.GetCharacterEquip(hero_classid, ARPGNetwork.EQUIPMENT.WEAPON));
		ChangeWidgetDBText("slot_weapon/name_text", ARPGNetwork.GetCharacterEquip(hero_classid, ARPGNetwork.EQUIPMENT.WEAPON), "name" + OptionLanguageSurfix);
		
		
		
		// skill
		int[] arraySkill		= ARPGNetwork.GetCharacterSkill(hero_classid);
		// Up to three skills are shown; a missing one gets icon 0 and an empty name.
		this.ChangeIconImage("status_skill1/icon", arraySkill.Length > 0 ? arraySkill[0] : 0);
		this.ChangeWidgetText("status_skill1/name_text", arraySkill.Length > 0 ? DB.GetDBString(arraySkill[0], "name" + OptionLanguageSurfix) : string.Empty);
		this.ChangeIconImage("status_skill2/icon", arraySkill.Length > 1 ? arraySkill[1] : 0);
		this.ChangeWidgetText("status_skill2/name_text", arraySkill.Length > 1 ? DB.GetDBString(arraySkill[1], "name" + OptionLanguageSurfix) : string.Empty);
		this.ChangeIconImage("status_skill3/icon", arraySkill.Length > 2 ? arraySkill[2] : 0);
		this.ChangeWidgetText("status_skill3/name_text", arraySkill.Length > 2 ? DB.GetDBString(arraySkill[2], "name" + OptionLanguageSurfix) : string.Empty);
		
		
		
		// stat gauge
		this.ChangeWidgetText("panel_status/name_text", DB.GetDBString(hero_classid, "name" + OptionLanguageSurfix));
		this.ChangeWidgetText("panel_status/level_text", "Level " + ARPGNetwork.GetCharacter(hero_classid).level + " / " + ARPGNetwork.GetCharacter(hero_classid).level_max);
		this.ChangeWidgetText("panel_status/job_text", DB.GetDBString(hero_classid, "job_text"));
		// The money shown is the silver balance plus the value returned by GetItemSellMoney_ForUI.
		this.ChangeWidgetText("panel_status/money_text", "" + (ARPGNetwork.MoneySilver + GetItemSellMoney_ForUI()) + "");
	}
	
	/// <summary>
	/// Setup coroutine for Equip_Info_UI. The selection is cleared before the rebuild, so the
	/// popups and the close button start hidden. The 3D camera is then enabled and aligned to the
	/// 3d_cha rect, and the first-level widgets are shifted.
	/// </summary>
	private IEnumerator ShowWindow_equip_info_ui() {
		RectTransform gamecenter			= this.FindWidget <RectTransform>("btn_gamecenter");
		gamecenter.localScale				= Vector3.zero;

		m_EquipLatest		= 0;
		ReassembleHeroEquipUI();
		
		m_UI3DCamera.gameObject.SetActive(true);
		if (m_WindowPresent != null) {
			UpdateUI3DCameraView(FindTransform(m_WindowPresent.transform, "3d_cha") as RectTransform);
		}
		
		List <WidgetPosition>	listWidget		= new List <WidgetPosition>();
		if (m_WindowPresent != null) {
			FindWidgetTransformList(m_WindowPresent.transform, 1, ref listWidget);
		}
		
		ShiftWidgetPosition(listWidget, 100.0f, 1.0f);

		int[] list_tutorials		= {(int)ARPGNetwork.TUTORIAL.EQUIP_DETAIL};
		// Shows the equip-detail tutorial only while Equip_Info_UI is the current window.
		if (m_WindowPresent != null && m_WindowPresent.name == "Equip_Info_UI") {
			ShowLobbyTutorial(list_tutorials, false);
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Treats a higher class id as better equipment. The scan starts from the currently worn id and
	/// keeps the largest id among inventory items that have a count, match the slot type and list
	/// the hero in equip_class. It returns 0 when nothing beats the current one. Example: wearing
	/// 1203 with usable 1201 and 1207 returns 1207; with only 1201 usable it returns 0.
	/// </summary>
	private int FindBetterEquipment(int hero_classid, ARPGNetwork.EQUIPMENT equip_type) {
		int prev_classid	= ARPGNetwork.GetCharacterEquip(hero_classid, equip_type);
		int item_classid	= prev_classid;
		foreach (var id in ARPGNetwork.InventoryItemList) {
			if (GetItemCount_ForUI(id) <= 0)	continue;
			Character01.CHARTYPE type		= DB.GetDBEnum <Character01.CHARTYPE>(id, "char_type");
			bool found_equip_type			= Character01.IsEqualType(type, equip_type);
			if (!found_equip_type)				continue;
			int[] equip_class				= DB.GetDBMultiInteger(id, "equip_class", ";");
			if (!Contains(equip_class, hero_classid))
												continue;
			item_classid					= id > item_classid ? id : item_classid;
		}
		return prev_classid != item_classid ? item_classid : 0;
	}
	#endregion
}
