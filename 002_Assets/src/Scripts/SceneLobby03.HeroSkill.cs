/*
 * Drives three lobby windows (equipment info, hero skill and credits) and a few shared helpers for
 * popups, the waiting indicator and tutorials. Each TouchWindow handler reads the name of
 * m_ButtonInputLatest and runs the matching block. Server changes are sent through ARPGNetwork,
 * and the coroutine polls IsNetworkBusy once per frame behind the waiting panel before rebuilding
 * the window. Item sells and passive skill upgrades are only buffered while a window is open, and
 * its HideWindow handler sends them. State shared across calls includes m_EquipLatest (0 means no
 * item selected), m_SkillChanged, m_TutorialHelpCount and m_WindowPresent.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public partial class SceneLobby03 : MonoBehaviour {
	#region LOBBY_WINDOW_UI
	/// <summary>
	/// Handles one click on the equipment window. The tab and close buttons leave at once; every
	/// later block is a separate if, keyed on the button name. Item actions are gated on
	/// !IsNetworkBusy, so they are ignored while a request is in flight, but close-popup, help,
	/// options, social and quit still respond.
	/// </summary>
	IEnumerator TouchWindow_equip_info_ui()
	{
		// #select click handling by tab
		if( !ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_to_item" ) {
			ChangeUIScene("Item_Info_UI", false, true);
			yield break;
		}
		
		if( !ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_to_skill" ) {
			ChangeUIScene("Hero_Skill_UI", false, true);
			yield break;
		}
		
		if( m_ButtonInputLatest.name == "btn_close2" ) {
			m_Process01.ResumeGame();
			yield break;
		}
		
		// The hero's class id is looked up from the party slot index m_SelectedHero and keys every
		// equipment query below.
		int hero_classid =ARPGNetwork.GetPartyHero(m_SelectedHero);
		// Keeping the old selection lets the window be rebuilt only when a view or slot click
		// actually changed it.
		int prev_equip_selected = m_EquipLatest;
		if( !ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_view" ) {
			// The parent object of a view button is named with the item's class id, so its name is
			// parsed back to an int.
			m_EquipLatest = System.Convert.ToInt32(m_ButtonInputLatest.parent.name);
		}
		// #select click handling by charactor slot
		if( !ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "slot_ring") {
			// Clicking a body slot selects whatever item the hero currently wears in that slot.
			m_EquipLatest = ARPGNetwork.GetCharacterEquip(hero_classid, ARPGNetwork.EQUIPMENT.RING);
		}
		if( !ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "slot_belt") {
			m_EquipLatest = ARPGNetwork.GetCharacterEquip(hero_classid, ARPGNetwork.EQUIPMENT.BELT);
		}
		if( !ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "slot_pants") {
			m_EquipLatest = ARPGNetwork.GetCharacterEquip(hero_classid, ARPGNetwork.EQUIPMENT.PANTS);
		}
		if( !ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "slot_armor") {
			m_EquipLatest = ARPGNetwork.GetCharacterEquip(hero_classid, ARPGNetwork.EQUIPMENT.ARMOR);
		}
		if( !ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "slot_shield") {
			m_EquipLatest = ARPGNetwork.GetCharacterEquip(hero_classid, ARPGNetwork.EQUIPMENT.SHEILD);
		}
		if( !ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "slot_weapon" ) {
			m_EquipLatest = ARPGNetwork.GetCharacterEquip(hero_classid, ARPGNetwork.EQUIPMENT.WEAPON);
		}
		if( m_EquipLatest != prev_equip_selected ) {
			ReassembleHeroEquipUI();
		}
		// Both take-off and put-on feed the selected id into the same ChangeEquip request below; a
		// value of 0 means no request is made.
		int equip_classid = 0;
		if( !ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_takeoff") {
			equip_classid = m_EquipLatest;
		}
		// #select click handling by placing item
		if( !ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_puton") {
			equip_classid = m_EquipLatest;
		}
		// #select click handling to do putting on the selected item
		if( !ARPGNetwork.IsNetworkBusy &&  equip_classid > 0 ) {
			// The item's equip_class column is a semicolon-separated list of hero class ids; the
			// request is sent only if this hero is in it, and otherwise the click does nothing.
			int[] equippable_class_list = DB.GetDBMultiInteger( equip_classid, "equip_class", ";" );
			if( Contains(equippable_class_list, hero_classid ) ) {
				List<int> equiplist = new List<int>();
				equiplist.Add(equip_classid);
				ARPGNetwork.SendPacket_ChangeEquip(hero_classid, equiplist);
				ShowWaitingPanel(true);
				// Polls every frame until the server reply clears the busy flag, with the waiting
				// panel covering the wait.
				while( ARPGNetwork.IsNetworkBusy ) {
					yield return null;
				}
				ShowWaitingPanel(false);
				
				// The selection is cleared after the change, so the rebuilt window has no item
				// selected.
				m_EquipLatest = 0;
				ReassembleHeroEquipUI();
			}
		}
		
		// #select automatically putting on the best items
		if( !ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_wearbest") {
			List<int> equiplist = new List<int>();
			// Iterates enum values 0 to 5 cast to EQUIPMENT, one for each slot handled above.
			for( int it = 0; it < 6; it ++ ) {
				// Only slots where FindBetterEquipment returns a positive id are queued, and the
				// queued items all go to the server in one packet.
				int best_equip = FindBetterEquipment(hero_classid, (ARPGNetwork.EQUIPMENT)it);
				// #select add automatically putting on the best items list in the queue to send
				if( best_equip > 0 ) {
					equiplist.Add(best_equip);
				}
			}
			
			// #select send queue
			if( equiplist.Count > 0 ) {
				ARPGNetwork.SendPacket_ChangeEquip(hero_classid, equiplist);
				ShowWaitingPanel(true);
				while( ARPGNetwork.IsNetworkBusy ) {
					yield return null;
				}
				ShowWaitingPanel(false);
				
				ReassembleHeroEquipUI();
			}
		}
		// #select automatically changing off the putting on equipment
		if( !ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_wearoff") {
			// Collects every item the hero currently wears and sends them in a single ChangeEquip
			// request, the same packet type used for wearing.
			List<int> equiplist = new List<int>();
			for( int it = 0; it < 6; it ++ ) {
				// #select add automatically changing off the putting on equipment in the queue to send
				int equipnow = ARPGNetwork.GetCharacterEquip(hero_classid, (ARPGNetwork.EQUIPMENT)it);
				if( equipnow > 0 ) {
					equiplist.Add( equipnow );
				}
			}
			// #select send queue
			if( equiplist.Count > 0 ) {
				ARPGNetwork.SendPacket_ChangeEquip(hero_classid, equiplist);
				ShowWaitingPanel(true);
				while( ARPGNetwork.IsNetworkBusy ) {
					yield return null;
				}
				ShowWaitingPanel(false);
				
				ReassembleHeroEquipUI();
			}
		}
		
		// #select click handling to do selling item
		if( !ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_sell" ) {
			// #select detecting the last item warning
			if( GetItemCount_InPartType(m_EquipLatest) > 1 ) {
				AddItemSell_ForUI( m_EquipLatest );
				// #select immediate removing after selecting sell
				if( GetItemCount_ForUI(m_EquipLatest) <= 0 ) {
					m_EquipLatest = 0;
				}
				ReassembleHeroEquipUI();
			} else {
				ChangeUIScene("warning_lastitem_UI", true, false);
			}
		}
		
		// #select click handling to do upgrading item
		if( !ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_upgrade" ) {
			// An upgrade needs a selected item, at least one copy in the inventory and a positive
			// upgrade_value. m_ForgeClassID holds the item for the forge confirmation popup.
			if( m_EquipLatest > 0 && ARPGNetwork.GetInventoryItemCount(m_EquipLatest) > 0 && DB.GetDBInteger( m_EquipLatest, "upgrade_value" ) > 0 ) {
				m_ForgeClassID = m_EquipLatest;
				ChangeUIScene("warning_forgeitem_UI", true, false);
			} else {
				ChangeUIScene("warning_unequip_toupgrade_UI", true, false);
			}
		}
		// #select click handling to do upgrading item (already equipped)
		if( !ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_upgrade_equipped" ) {
			ChangeUIScene("warning_unequip_toupgrade_UI", true, false);
		}

		// #select close selection popup
		if( m_ButtonInputLatest.name == "btn_close_popup" ) {
			m_EquipLatest = 0;
			ReassembleHeroEquipUI();
		}
		
		// #select manages tutorial router
		if( m_ButtonInputLatest.name == "btn_help" ) {
			int [] list_tutorials =  { (int)ARPGNetwork.TUTORIAL.EQUIP_DETAIL };
			// The counter cycles through the list. For example, the first press raises the count
			// from 0 to 1, giving index 0; with one entry the index is always 0.
			int index = ( ++ m_TutorialHelpCount - 1 ) % list_tutorials.Length ;
			int [] selected_list_tutorials =  { list_tutorials[ index ] };
			if( m_WindowPresent != null && m_WindowPresent.name == "Equip_Info_UI" ) {
				ShowLobbyTutorial( selected_list_tutorials, true );
			}
		}
		

		
		// #select click handling by selecting view button to change option scene setting to preference
		if( m_ButtonInputLatest.name == "btn_options" ) {
			ChangeUIScene("options_UI", true, true);
		}

		// #select click handling by selecting gamecenter
		if( m_ButtonInputLatest.name == "btn_gamecenter" ) {
			// The first press initializes the social service, and only a later press opens the
			// achievements view.
			if( !ARPGSocial.IsInitialized ) {
				ARPGSocial.Initialize();
			} else {
				ARPGSocial.OpenAchievement();
			}
		}

		// #select kill app
		if( m_ButtonInputLatest.name == "btn_quit" ) {
			ChangeUIScene("warning_quit_UI", true, false);
		}
	}
	
	/// <summary>
	/// On closing the equipment window, destroys the cloned list slots, turns off the 3D camera and
	/// waits one frame. It then flushes the sell buffer: it waits for the network to go idle, sends
	/// one SellItem packet and waits for the reply. The buffer is reset even when it was empty.
	/// </summary>
	IEnumerator HideWindow_equip_info_ui()
	{
		RectTransform scroll = FindWidget<RectTransform>("equip_list_scroll/ScrollView");

		if ( scroll ) {
			// slot_template is kept because it is the object the list rows are cloned from.
			List<GameObject> toRemove = new List<GameObject>();
			for ( int it = 0; it < scroll.childCount; it ++ ) {
				if ( scroll.GetChild ( it ).name != "slot_template" ) {
					toRemove.Add ( scroll.GetChild ( it ).gameObject );
				}
			}

			foreach ( GameObject obj in toRemove ) {
				Destroy ( obj );
			}
		}
		
		m_UI3DCamera.gameObject.SetActive ( false );
		yield return null;
	
		if ( GetItemSellBuffer_ForUI().Count > 0 ) {
			while( ARPGNetwork.IsNetworkBusy ) {
				yield return null;
			}
			ARPGNetwork.SendPacket_SellItem ( GetItemSellBuffer_ForUI() );
			while( ARPGNetwork.IsNetworkBusy ) {
				yield return null;
			}
			yield return null;
		}
		ResetItemSellBuffer_ForUI();
	}
	
	/// <summary>
	/// Rebuilds the hero skill window. It lists active skills, then passive skills, whose
	/// level_restriction is at or below the hero's level. It clones one row per skill from
	/// slot_template, then fills in the status panel, the equipment slots, the occupied skill slots
	/// and the remaining silver.
	/// </summary>
	private
	void ReassembleHeroSkillUI()
	{
		bool val_true = true;
		int hero_classid = ARPGNetwork.GetPartyHero(m_SelectedHero);
		ReassembleCharacterStatGauge(hero_classid, FindTransform(m_WindowPresent, "panel_status") as RectTransform);
		int[] active_skill_list = DB.GetDBMultiInteger( hero_classid, "special_skill", ";" );
		int[] passive_skill_list = DB.GetDBMultiInteger( hero_classid, "passive_skill", ";" );
		
		List<int> skill_list = new List<int>();
		for( int i = 0; i < active_skill_list.Length; ++i ) {
			// When the character is missing, every skill is skipped and the list stays empty.
			if( ARPGNetwork.GetCharacter(hero_classid) == null ) {
				continue;
			}
			int level_restriction = DB.GetDBInteger( active_skill_list[ i ], "level_restriction" );
			if( level_restriction <= ARPGNetwork.GetCharacter(hero_classid).level ) {
				skill_list.Add( active_skill_list[ i ] );
			}
		}
		for( int i = 0; i < passive_skill_list.Length; ++i ) {
			if( ARPGNetwork.GetCharacter(hero_classid) == null ) {
				continue;
			}
			int level_restriction = DB.GetDBInteger( passive_skill_list[ i ], "level_restriction" );
			if( level_restriction <= ARPGNetwork.GetCharacter(hero_classid).level ) {
				skill_list.Add( passive_skill_list[ i ] );
			}
		}
		
		RectTransform skillListRectTransform = FindWidget<RectTransform>("skill_list_scroll");
		RectTransform rectSlotTemplate = FindWidget<RectTransform>("skill_list_scroll/ScrollView/slot_template");
		RectTransform scrollViewRectTransform = FindWidget<RectTransform>("skill_list_scroll/ScrollView");
		
		// #select delete all skill slot
		List<GameObject> toRemove = new List<GameObject>();
		for( int it = 0; it < scrollViewRectTransform.childCount; it ++ ) {
			if( scrollViewRectTransform.GetChild(it).name != "slot_template" ) {
				toRemove.Add(scrollViewRectTransform.GetChild(it).gameObject);
			}
		}
		foreach( GameObject obj in toRemove ) {
			Destroy(obj);
		}

		// #select adjust height of the background image
		{
			// Each row is 98 units tall, and the content is never shorter than the viewport. For
			// example, 5 skills give 490; with a viewport of 400 the height becomes 490.
			float totalHeight = 0 + 98f * skill_list.Count;
			scrollViewRectTransform.sizeDelta = new Vector2( skillListRectTransform.sizeDelta.x, Mathf.Max( skillListRectTransform.sizeDelta.y, totalHeight ) );
		}

		// #select scroll ui
		rectSlotTemplate.localScale = Vector3.one;
		for( int i = 0; i < skill_list.Count; ++i ) {
			GameObject skillObj = GameObject.Instantiate<GameObject>(rectSlotTemplate.gameObject);
			// Each row is named with the skill's class id, which the touch handler parses back
			// from the button's parent.
			skillObj.name = "" + skill_list[ i ];
			skillObj.transform.SetParent( rectSlotTemplate.transform.parent );
			// Rows are stacked down from the top edge, each centred in its 98-unit band. For
			// example, with a height of 490, row 0 sits at 245-49=196 and row 1 at 245-147=98.
			skillObj.transform.localPosition = new Vector3( 0f, 0.5f*scrollViewRectTransform.sizeDelta.y - 98f*(0.5f+i), 0f );
			skillObj.transform.localScale = Vector3.one;
			
			SkillProjectile01.TYPE skill_type = DB.GetDBEnum<SkillProjectile01.TYPE>( skill_list[ i ], "skilltype" );
			// #select attach button show and hide
			{
				Transform tr =  FindWidget<Transform>( skillObj.transform, "btn_skill_up" );
				// Only passive skills show the upgrade button.
				tr.localScale = ( skill_type == SkillProjectile01.TYPE.passive ) ? Vector3.one : Vector3.zero;
			}
			// #select attach status image - equipped state
			{
				RawImage rimage =  skillObj.transform.GetComponent<RawImage>();
				Transform tr_check_equipped =  FindWidget<Transform>( skillObj.transform, "check_equipped" );
				// The tint tells active-list skills (blue) from passive ones (amber), while the
				// check mark shows only for skills in the character's current skill set.
				bool equipped = ( Contains(active_skill_list, skill_list[ i ] ) == val_true );
				rimage.color = ( equipped ) ? 
					new Color(0.2f, 0.507f, 0.707f, 0.3137255f) : new Color(0.707f, 0.507f, 0.2f, 0.3137255f);
				bool selected = ( Contains(ARPGNetwork.GetCharacterSkill(hero_classid), skill_list[ i ] ) == val_true );
				tr_check_equipped.localScale = ( selected ) ? Vector3.one : Vector3.zero;
			}
			// #select attach icon image
			{
				Transform tr_icon =  FindWidget<Transform>( skillObj.transform, "icon" );
				ChangeIconImage( tr_icon, skill_list[ i ] );
			}
			// #select attach text
			{
				// Active skills show "A". Passive skills show their pending level, or "MAX" once
				// that level reaches max_level.
				string text_level = "A";
				if( skill_type == SkillProjectile01.TYPE.passive ) {
					int slevel = GetPassiveSkillLevel_ForUI(hero_classid, skill_list[ i ]);
					int smax_level = DB.GetDBInteger( skill_list[ i ], "max_level" );
					text_level = ( slevel < smax_level ) ? GetPassiveSkillLevel_ForUI(hero_classid, skill_list[ i ]).ToString() : "MAX";
				}
				string text_panel = "skill_level_text";
				Transform widget = FindWidget<Transform>( skillObj.transform, text_panel );
				ChangeWidgetText(widget, text_level);
			}
			// #select attach name text
			{
				string text_panel = "skill_name_text";
				Transform widget = FindWidget<Transform>( skillObj.transform, text_panel );
				ChangeWidgetDBText(widget, skill_list[i], "name" + OptionLanguageSurfix);
			}
			// #select attach desc text
			{
				string text_panel = "skill_desc_text";
				Transform widget = FindWidget<Transform>( skillObj.transform, text_panel );
				ChangeWidgetDBText(widget, skill_list[i], "description" + OptionLanguageSurfix);
			}
		}
		rectSlotTemplate.localScale = Vector3.zero;
			
		// #select attach status
		this.ChangeWidgetText("panel_status/name_text", DB.GetDBString(hero_classid, "name" + OptionLanguageSurfix));
		this.ChangeWidgetText("panel_status/level_text", "Level " + ARPGNetwork.GetCharacter(hero_classid).level + " / " + ARPGNetwork.GetCharacter(hero_classid).level_max);
		this.ChangeWidgetText("panel_status/job_text", DB.GetDBString(hero_classid, "job_text"));
		// #select attach qip icon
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
		// #select attach icon skill
		{
			int[] skill_list_occupied = ARPGNetwork.GetCharacterSkill(hero_classid);
			// The status panel has three skill slots; a slot past the end of the occupied list
			// gets icon id 0 and an empty name.
			this.ChangeIconImage("status_skill1/icon", skill_list_occupied.Length > 0 ? skill_list_occupied[0] : 0);
		this.ChangeWidgetText("status_skill1/name_text", skill_list_occupied.Length > 0 ? DB.GetDBString(skill_list_occupied[0], "name" + OptionLanguageSurfix) : "" );
			this.ChangeIconImage("status_skill2/icon", skill_list_occupied.Length > 1 ? skill_list_occupied[1] : 0);
		this.ChangeWidgetText("status_skill2/name_text", skill_list_occupied.Length > 1 ? DB.GetDBString(skill_list_occupied[1], "name" + OptionLanguageSurfix) : "" );
			this.ChangeIconImage("status_skill3/icon", skill_list_occupied.Length > 2 ? skill_list_occupied[2] : 0);
		this.ChangeWidgetText("status_skill3/name_text", skill_list_occupied.Length > 2 ? DB.GetDBString(skill_list_occupied[2], "name" + OptionLanguageSurfix) : "" );
		}
		
		// The money shown subtracts the silver already committed to pending passive upgrades that
		// have not been sent yet.
		this.ChangeWidgetText("money_text", ""+( ARPGNetwork.MoneySilver - GetSpentMoneyToUpgradePassiveSkill_ForUI(hero_classid) )+"");
	}
	
	/// <summary>
	/// Hides the social button, builds the skill window and aims the 3D camera at the 3d_cha area.
	/// It then places the window's direct children with ShiftWidgetPosition at time 100 and ratio
	/// 1. That gives (100-1)/1, clamped to 1, so progress is 1 and every widget sits at its
	/// recorded position. The skill tutorial runs only if it has not been seen yet.
	/// </summary>
	IEnumerator ShowWindow_hero_skill_ui()
	{
		RectTransform gamecenter = FindWidget<RectTransform>( "btn_gamecenter" );
		gamecenter.localScale = Vector3.zero;
		ReassembleHeroSkillUI();
		
		m_UI3DCamera.gameObject.SetActive ( true );
		if ( m_WindowPresent != null ) {
			UpdateUI3DCameraView ( FindTransform ( m_WindowPresent.transform, "3d_cha" ) as RectTransform );
		}
	
		List<WidgetPosition> listWidget = new List<WidgetPosition>();
		if ( m_WindowPresent != null ) {
			FindWidgetTransformList ( m_WindowPresent.transform, 1, ref listWidget );
		}
		ShiftWidgetPosition ( listWidget, 100, 1);
	
		int [] list_tutorials =  { 30037 };
		if( m_WindowPresent != null && m_WindowPresent.name == "Hero_Skill_UI" ) {
			ShowLobbyTutorial( list_tutorials );
		}
		
		yield return(null);
	}
	
	/// <summary>
	/// Handles one click on the skill window. Any body slot, like the equipment tab, switches to
	/// the equipment window. Skill changes are only recorded here and flagged in m_SkillChanged;
	/// HideWindow_hero_skill_ui sends them.
	/// </summary>
	IEnumerator TouchWindow_hero_skill_ui()
	{
		// #select click handling by tab - item
		if( !ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_to_item" ) {
			ChangeUIScene("Item_Info_UI", false, true);
			yield break;
		}
		
		// #select click handling by tab - equipment
		if( !ARPGNetwork.IsNetworkBusy && 
			(m_ButtonInputLatest.name == "btn_to_equipment"
		  || m_ButtonInputLatest.name == "slot_ring"
		  || m_ButtonInputLatest.name == "slot_belt"
		  || m_ButtonInputLatest.name == "slot_pants"
		  || m_ButtonInputLatest.name == "slot_armor"
		  || m_ButtonInputLatest.name == "slot_shield"
		  || m_ButtonInputLatest.name == "slot_weapon"
		   ) ) {
			ChangeUIScene("Equip_Info_UI", false, true);
			yield break;
		}

		if( m_ButtonInputLatest.name == "btn_close2" ) {
			m_Process01.ResumeGame();
			yield break;
		}
		
		int hero_classid =ARPGNetwork.GetPartyHero(m_SelectedHero);
		int[] active_skill_list = DB.GetDBMultiInteger( hero_classid, "special_skill", ";" );
		int[] passive_skill_list = DB.GetDBMultiInteger( hero_classid, "passive_skill", ";" );
		
		// #select click handling by selecting skill
		if( m_ButtonInputLatest.name == "btn_view") {
			// Viewing a skill that is in the active list swaps it into the character's skill set
			// locally.
			int selected_skill_classid = System.Convert.ToInt32(m_ButtonInputLatest.parent.name);
			if( Contains(active_skill_list, selected_skill_classid ) ) {
				ARPGNetwork.SwapCharacterSkill(hero_classid, selected_skill_classid);
				m_SkillChanged = true;
			}
		}
		
		// An upgrade click on a passive skill is added to the pending upgrade buffer, with a sound
		// cue.
		if( m_ButtonInputLatest.name == "btn_skill_up" ) {
			int selected_skill_classid = System.Convert.ToInt32(m_ButtonInputLatest.parent.name);
			if( Contains(passive_skill_list, selected_skill_classid ) ) {
				PlaySoundClip("CashIncrease", 1);
				AddPassiveSkillUpgrade_ForUI(hero_classid, selected_skill_classid);
				m_SkillChanged = true;
			}
		}
		if( m_ButtonInputLatest.name == "btn_skill_down" ) {
			int selected_skill_classid = System.Convert.ToInt32(m_ButtonInputLatest.parent.name);
			if( Contains(passive_skill_list, selected_skill_classid ) ) {
				PlaySoundClip("CashIncrease", 1);
			}
		}

		// The window is rebuilt after every click, whatever the button, so check marks, levels and
		// money reflect the pending changes.
		ReassembleHeroSkillUI();
		
		// #select manages tutorial router
		if( m_ButtonInputLatest.name == "btn_help" ) {
			int [] list_tutorials =  { 30037 };
			int index = ( ++ m_TutorialHelpCount - 1 ) % list_tutorials.Length ;
			int [] selected_list_tutorials =  { list_tutorials[ index ] };
			if( m_WindowPresent != null && m_WindowPresent.name == "Hero_Skill_UI" ) {
				ShowLobbyTutorial( selected_list_tutorials, true );
			}
		}
		
		// #select click handling by selecting view button to change option scene setting to preference
		if( m_ButtonInputLatest.name == "btn_options" ) {
			ChangeUIScene("options_UI", true, true);
		}
		// #select click handling by selecting gamecenter
		if( m_ButtonInputLatest.name == "btn_gamecenter" ) {
			if( !ARPGSocial.IsInitialized ) {
				ARPGSocial.Initialize();
			} else {
				ARPGSocial.OpenAchievement();
			}
		}

		// #select kill app
		if( m_ButtonInputLatest.name == "btn_quit" ) {
			ChangeUIScene("warning_quit_UI", true, false);
		}
		
		yield return null;
	}
	
	IEnumerator HideWindow_hero_skill_ui()
	{
		if ( m_SkillChanged ) {
			// The flag is cleared before sending so the pending changes go out only once.
			m_SkillChanged = false;
			int hero_classid =ARPGNetwork.GetPartyHero(m_SelectedHero);
			// The pending passive upgrades are sent together in one ChangeSkill packet, and the
			// local buffer is reset while the reply is awaited.
			ARPGNetwork.SendPacket_ChangeSkill(hero_classid, GetPassiveSkillDictionary_ForUI());
			ResetPassiveSkillUpgrade_ForUI();
			while( ARPGNetwork.IsNetworkBusy ) {
				yield return null;
			}
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Animates the credits for as long as credits_UI is the current window. Images and texts are
	/// sorted by object name, so that order sets the fade sequence. Both loops recompute alpha
	/// every frame from the seconds elapsed since start.
	/// </summary>
	IEnumerator ShowWindow_credits_ui()
	{
		if(m_WindowPresent == null || m_WindowPresent.name != "credits_UI" ) 
			yield break;
		
		float timeStart = ARUtil.Seconds;
		List <Image> listImage = new List <Image> ( m_WindowPresent.transform.GetComponentsInChildren <Image> () );
		listImage.Sort (
			delegate (Image a, Image b) {
				return (a.name.CompareTo(b.name));
			}
		);
		List <Text> listText = new List <Text> ( m_WindowPresent.transform.GetComponentsInChildren <Text> () );
		listText.Sort (
			delegate (Text a, Text b) {
				return (a.name.CompareTo(b.name));
			}
		);
		
		while( m_WindowPresent != null && m_WindowPresent.name == "credits_UI" ) {
			for ( int it = 0; it < listImage.Count - 1; it ++ ) {
				// Alpha is clamp01(4*(2 - clamp(t*0.15 - it, 0, 4))), so each image stays opaque
				// until t*0.15 - it passes 1.75. For example, image 0 fades out between about 11.7
				// and 13.3 seconds, and each later image fades about 6.7 seconds after the one
				// before. The last image is left out of the loop and keeps its colour.
				float fac1 = 2f - Mathf.Clamp ( ( ARUtil.Seconds - timeStart ) * 0.15f - it, 0, 4 );
				listImage[it].color = new Color ( 0.6f, 0.6f, 0.6f, Mathf.Clamp01 ( fac1 * 4 ) );
			}
			// Texts fade in one after another at half a unit of alpha per second. For example,
			// text 0 is fully shown at 2 seconds and text 1 fades in from 2 to 4 seconds.
			float fac2 = ( ARUtil.Seconds - timeStart ) * 0.5f;
			for ( int it = 0; it < listText.Count; it ++ ) {
				listText[it].color = new Color ( 1, 1, 1, Mathf.Clamp01 ( fac2 - it ) );
			}

			yield return null;
		}
		yield break;
	}
	
	/// <summary>
	/// Records each child's current screen position, its depth and whether it sits left of the
	/// screen centre. Recursion stops at depth 2, so a call with depth 1 collects only the direct
	/// children of the given transform.
	/// </summary>
	void FindWidgetTransformList(Transform tr, int depth, ref List<WidgetPosition> listWidget)
	{
		if ( depth >= 2 )
			return;
	
		for ( int it = 0; it < tr.childCount; it ++ ) {
			Transform child = tr.GetChild ( it );
			WidgetPosition wp = new WidgetPosition ();
			wp.widgetTransform = child.GetComponent <RectTransform> ();
			wp.depth = depth;
			wp.position = wp.widgetTransform.position;
			wp.isLeft = wp.widgetTransform.position.x - 0.5f * Screen.width < 0;
			listWidget.Add ( wp );
			FindWidgetTransformList ( child, depth + 1, ref listWidget );
		}
	}
	
	/// <summary>
	/// Slides widgets in from their nearer screen side. Progress is ((_time - ratio*depth)/ratio)
	/// clamped to 0..1 and raised to 0.125, and the offset is (1 - progress) screen widths. For
	/// example, _time 1.5, ratio 1 and depth 1 give 0.5^0.125, about 0.917, so the offset is about
	/// 0.083 of the width. Widgets 1000 or more wide are put straight back in place.
	/// </summary>
	void ShiftWidgetPosition(List<WidgetPosition> listWidget, float _time, float ratio)
	{
		foreach ( WidgetPosition it in listWidget ) {
			float progress = Mathf.Pow  ( Mathf.Clamp01 ( ( _time - ratio * it.depth ) / ratio ), 0.125f );
			RectTransform widget = it.widgetTransform;
			if ( widget.sizeDelta.x < 1000 ) {
				widget.position = it.position + new Vector3( ( 1 - progress ) * ( it.isLeft ? -1 : 1 ) * Screen.width, 0, 0 );
			}
			else {
				widget.position = it.position;
			}
		}
	}

	#endregion //LOBBY_WINDOW_UI
	
	
	#region PRIVATE_WARNING_POPUP
	/// <summary>
	/// Hides the waiting panel first, then stores the text and the optional OK callback for the
	/// one-button warning popup to use.
	/// </summary>
	public void ShowPopupWarnOK(string text, System.Action okdel = null)
	{
		ShowWaitingPanel(false);
		m_PopupText = text;
		m_PopUpOKDel = okdel;
		ChangeUIScene("warning_1btn", true, true);
		Debug.Log(text);
	}
	#endregion //PRIVATE_WARNING_POPUP

#region PUBLIC_HELPFUL
	/// <summary>
	/// Pairs the platform activity indicator with the waiting_bg overlay, which is shown or hidden
	/// by scaling it to one or zero.
	/// </summary>
	public
	void ShowWaitingPanel(bool bShow)
	{
		if( bShow ) {
			Handheld.StartActivityIndicator();
		} else {
			Handheld.StopActivityIndicator();
		}
		
		// #select show background image
		RawImage raw_image = this.FindWidget <RawImage> ( m_Canvas.transform, "waiting_bg" );
		if ( raw_image != null ) {
			raw_image.rectTransform.localScale = ( bShow ) ? Vector3.one : Vector3.zero;
		}
	}
#endregion //PUBLIC_HELPFUL

#region PUBLIC_TUTORIAL
	/// <summary>
	/// Deletes the stored "tutorial" + id flags so those tutorials can show again; a null or empty
	/// list does nothing.
	/// </summary>
	public
	void ResetTutorials( int [] list_classid )
	{
		if ( list_classid == null || list_classid.Length <= 0 ) 
			return;
		
		for( int it = 0; it < list_classid.Length; it ++ ) {
			string tutorialkey = "tutorial"+list_classid[it];
			if( PlayerPrefs.HasKey( tutorialkey ) ) {
				PlayerPrefs.DeleteKey( tutorialkey );
			}
		}
	}

	/// <summary>
	/// A null list hides the talk box and returns true. Otherwise it shows the first tutorial whose
	/// flag is missing or zero, stores the flag as 1 and returns true. Only one tutorial is shown
	/// per call, and false means every listed tutorial was already seen.
	/// </summary>
	public
	bool ShowLobbyTutorial( int [] list_classid = null, bool bReset = false )
	{
		if ( list_classid == null ) {
			ShowTalkBox ( false, 0, "null", 100000, false );
			return ( true );
		}
		
		for( int it = 0; it < list_classid.Length; it ++ ) {
			string tutorialkey = "tutorial"+list_classid[it];
			if( bReset ) {
				// With bReset the flag is deleted, so the first listed tutorial is always shown
				// again.
				PlayerPrefs.DeleteKey( tutorialkey );
			}
			else if( PlayerPrefs.HasKey( tutorialkey ) ) {
				if( PlayerPrefs.GetInt( tutorialkey ) != 0 ) {
					continue;
				}
			}
			PlayerPrefs.SetInt( tutorialkey, 1 );
			ShowTalkBox( true, list_classid[it], "null", 100000, true );
			return ( true );
		}
		return ( false );
	}
#endregion //PUBLIC_TUTORIAL
}
