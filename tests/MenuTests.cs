using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The in-game menus (the lobby's windows during a stage), each run from StageTests.Play with Player's commands, the server stand-in in-process.
[Collection("engine")]
public class MenuTests : IClassFixture<GameServerFixture>
{
	/// <summary>
	/// Every test begins from a fresh engine, an empty PlayerPrefs and a new account on the server,
	/// so no test depends on the order tests run in.
	/// </summary>
	public MenuTests(GameServerFixture server)
	{
		server.Begin();
	}

	// Stages won on the server before the stage starts, as by a player who played them.
	internal static void Win(params int[] stages)
	{
		// Stage packets need a logged-in account, so the login is flushed before any stage is
		// sent.
		ARPGNetwork.SendPacket_Login("tester", "none", null, null);
		NetworkTests.Flush();
		// Each stage is started and then won. A stage listed twice counts as two wins: Win(111520,
		// 111520, 111520) brings the knight to level 5 and the money from 500 to 1400, which is
		// 300 a win.
		foreach (int stage in stages)
		{
			ARPGNetwork.SendPacket_NewStage(stage);
			ARPGNetwork.SendPacket_DefeatStage(true, stage);
		}
		NetworkTests.Flush();
	}

	/// <summary>
	/// GameObject.Find sees only active objects, so a path under a hidden window gives null and
	/// this throws.
	/// </summary>
	static string TextOf(string path)
	{
		return GameObject.Find(path).GetComponent<Text>().text;
	}

	/// <summary>
	/// Searches inactive children too and returns the first match by name, or null. The window
	/// itself must be active for GameObject.Find to reach it.
	/// </summary>
	static T Widget<T>(string window, string name) where T : Component
	{
		foreach (T widget in GameObject.Find(window).GetComponentsInChildren<T>(true))
			if (widget.name == name)
				return widget;
		return null;
	}

	[Fact]
	public void StopAndEscapePauseTheStageInTheEquipmentEscapeAgainAsksToQuitAndResumeGoesOnWhereItStopped()
	{
		ARPGProcess01 process = StageTests.Play(111510);
		SceneLobby03 lobby = process.m_SceneLobby;
		// The position is read only after the stop, so every later comparison measures against the
		// paused spot.
		StageTests.Run("axis 0 1 0.3\nclick btn_stop\nquit");
		Vector3 stopped = process.Avatar.GetPosition();
		Assert.True(process.m_OptionGamePaused);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal("Equip_Info_UI", lobby.WindowPresent.name);

		// Escape raises the quit warning on top of the equipment window, which stays underneath,
		// as the second Contains shows.
		string screen = StageTests.Run("wait 0.3\nkey Escape\nscreen\nquit");
		Assert.Contains("[warning_quit_UI]\n  description: Quit the game?\n  label: Quit\n  label: Cancel\n", screen);
		Assert.Contains("[Equip_Info_UI]", screen);
		StageTests.Run("click btn_cancel\nquit");
		Assert.Equal("Equip_Info_UI", lobby.WindowPresent.name);
		Assert.True(process.m_OptionGamePaused);

		StageTests.Run("click btn_close2\nquit");
		Assert.False(process.m_OptionGamePaused);
		Assert.Equal(1f, Time.timeScale);
		Assert.Null(lobby.WindowPresent);
		// The avatar kept its spot through the pause and only moves again once the stage runs on.
		Assert.Equal(stopped, process.Avatar.GetPosition());
		StageTests.Run("axis 0 1 0.3\nquit");
		Assert.True(process.Avatar.GetPosition().z > stopped.z);

		// With no window open, the first Escape opens the equipment and pauses; only the second
		// one asks to quit.
		StageTests.Run("key Escape\nquit");
		Assert.Equal("Equip_Info_UI", lobby.WindowPresent.name);
		StageTests.Run("key Escape\nclick warning_quit_UI/btn_quit\nquit");
		Assert.True(Application.quitRequested);
	}

	[Fact]
	public void TheEquipmentShowsTheHeroEquipsUpgradesAndSellsAndLeavingSendsTheSale()
	{
		ARPGProcess01 process = StageTests.Play(111510);
		float defense = process.Avatar.DefensePower;
		float attack = process.Avatar.AttackPower;
		string screen = StageTests.Run("click btn_stop\nclick btn_talkbox_lobby\nscreen\nquit");
		Assert.Contains("[Equip_Info_UI]\n  name_text: Knight\n  level_text: Level 1 / 20\n  job_text: Warrior\n  money_text: 500\n"
			+ "  attack_text: 45\n  hitrate_text: 90%\n  critical_text: 9%\n  speed_text: 100%\n  defense_text: 12\n", screen);
		// the weapon slot, the first skill, then the owned equipment with their counts
		Assert.Contains("  name_text: Bronze Sword\n  name_text: Slash\n  name_text: Bronze Sword\n  item_count_text: 0\n"
			+ "  name_text: Leather Armor\n  item_count_text: 2\n  name_text: Short Bow\n  item_count_text: 1\n", screen);

		// the compare popup: nothing worn of that part on the left, the armor on the right; put it on
		StageTests.Run("click 60011/btn_view\nquit");
		// A zero scale is how these windows hide a widget. Here the left side is empty because no
		// armor is worn.
		Assert.Equal(Vector3.zero, Widget<RectTransform>("Equip_Info_UI", "item_left").localScale);
		Assert.Equal("Leather Armor", TextOf("Equip_Info_UI/item_right/name_text"));
		Assert.Equal("Defense", TextOf("Equip_Info_UI/item_right/stat1_label"));
		StageTests.Run("click item_right/btn_puton\nwait 1\nquit");
		Assert.Equal(60011, ARPGNetwork.GetCharacterEquip(30001, ARPGNetwork.EQUIPMENT.ARMOR));
		// The Leather Armor's 5 defense on top of the level-1 knight's 12 gives 17.
		Assert.Equal("17", TextOf("Equip_Info_UI/panel_status/defense_text"));

		// the bronze sword, taken off, becomes a steel sword for its price
		StageTests.Run("click slot_weapon\nclick item_left/btn_takeoff\nwait 1\nclick 60001/btn_view\nclick item_right/btn_upgrade\nwait 1\nquit");
		// The sword taken off goes back to the bag, so its count is 1 before it is upgraded.
		Assert.Equal(1, ARPGNetwork.GetInventoryItemCount(60001));
		Assert.Equal("Bronze Sword", TextOf("warning_forgeitem_UI/name_text"));
		screen = StageTests.Run("click btn_forge\nwait 1\nscreen\nclick btn_cancel\nscreen\nquit");
		Assert.Contains("[warning_forgeitem_UI]\n  description: Upgrade this item? It costs the price of the upgraded item.\n  name_text: Steel Sword\n", screen);
		// The upgrade costs the Steel Sword's price, 160, and it is charged on the server at once.
		Assert.Equal(500 - 160, ARPGNetwork.MoneySilver);
		Assert.Equal(1, ARPGNetwork.GetInventoryItemCount(60002));
		Assert.Equal(0, ARPGNetwork.GetInventoryItemCount(60001));
		// LastIndexOf reads the equipment dump taken after the popup closed, not the one taken
		// before it.
		Assert.Contains("  name_text: Steel Sword\n  item_count_text: 1\n", screen.Substring(screen.LastIndexOf("[Equip_Info_UI]")));

		// the steel sword put on, the bow is the last weapon in the bag: the sale asks first, and the server hears of it on leaving
		StageTests.Run("click 60002/btn_view\nclick item_right/btn_puton\nwait 1\nclick 60021/btn_view\nquit");
		Assert.Equal("Steel Sword", TextOf("Equip_Info_UI/item_left/name_text"));
		Assert.Equal("Short Bow", TextOf("Equip_Info_UI/item_right/name_text"));
		screen = StageTests.Run("click item_right/btn_sell\nscreen\nclick btn_extract\nquit");
		Assert.Contains("[warning_lastitem_UI]\n  description: This is the last item of its kind. Sell it anyway?\n", screen);
		// The window counts the sale straight away: 340 plus the bow's 45 gives 385. The server
		// still holds 340 until the window is left.
		Assert.Equal("385", TextOf("Equip_Info_UI/panel_status/money_text"));
		Assert.Equal(340, ARPGNetwork.MoneySilver);

		StageTests.Run("click btn_close2\nwait 1\nquit");
		Assert.Equal(385, ARPGNetwork.MoneySilver);
		Assert.Equal(0, ARPGNetwork.GetInventoryItemCount(60021));
		// The armor's 5 defense, and 8 more attack from the Steel Sword than from the Bronze
		// Sword, reach the avatar only after leaving.
		Assert.Equal(defense + 5, process.Avatar.DefensePower);
		Assert.Equal(attack + 8, process.Avatar.AttackPower);
	}

	[Fact]
	public void TheRelicsChangeTheStagesRelicAndLeavingSendsThem()
	{
		ARPGProcess01 process = StageTests.Play(111510);
		float critical = process.Avatar.CriticalPower;
		string screen = StageTests.Run("click btn_stop\nclick btn_to_item\nclick btn_talkbox_lobby\nclick 60101/btn_view\nscreen\nquit");
		Assert.Contains("  money_text: $500$\n", screen);
		Assert.Equal("Potion", TextOf("panel1/item_list/60101/name_text"));
		Assert.Equal("Talisman", TextOf("panel2/item_list/60102/name_text"));
		Assert.Null(GameObject.Find("panel3/item_list/60103"));
		Assert.Equal("Potion", TextOf("Item_Info_UI/item_left/name_text"));
		Assert.NotNull(Widget<RawImage>("item_left", "icon").texture);

		StageTests.Run("click btn_selectartifact\nclick 60102/btn_view\nclick btn_selectartifact\nquit");
		// Choosing the Talisman enters 50003 in the stage's cooldowns.
		Assert.NotNull(process.CoolDown.GetCoolDown(50003));
		// The Talisman's 5 critical reaches the avatar as 0.05, compared to 4 decimals because it
		// is a float.
		Assert.Equal(critical + 0.05f, process.Avatar.CriticalPower, 4);
		// A check mark at full scale marks the relic in use.
		Assert.Equal(Vector3.one, Widget<RectTransform>("panel2", "60102").Find("check_equipped").localScale);

		StageTests.Run("click btn_close2\nwait 1\nquit");
		// Logging in again reloads the account from the server, which proves the relics were sent
		// when the window closed.
		ARPGNetwork.SendPacket_Login("tester", "none", null, null);
		NetworkTests.Flush();
		Assert.Equal(60101, ARPGNetwork.GetCharacterRelic(30001, ARPGNetwork.RELIC.POTION));
		Assert.Equal(60102, ARPGNetwork.GetCharacterRelic(30001, ARPGNetwork.RELIC.TALISMAN));
	}

	[Fact]
	public void TheSkillsChooseActiveSkillsBuyPassiveLevelsAndTheStageFollows()
	{
		ARPGProcess01 process = StageTests.Play(111510);
		string screen = StageTests.Run("click btn_stop\nclick btn_to_skill\nclick btn_talkbox_lobby\nscreen\nquit");
		// level 1: Whirlwind and Heal are not open yet
		Assert.Equal("Thrust", TextOf("50005/skill_name_text"));
		// An active skill shows "A" where a passive one shows its level.
		Assert.Equal("A", TextOf("50005/skill_level_text"));
		Assert.Equal("0", TextOf("50101/skill_level_text"));
		Assert.DoesNotContain("Whirlwind", screen);

		// Three Might levels cost 0+100+200 = 300, so 200 is shown. The server keeps 500 until the
		// window is left.
		screen = StageTests.Run("click 50005/btn_view\nclick 50101/btn_skill_up\nclick 50101/btn_skill_up\nclick 50101/btn_skill_up\nscreen\nquit");
		Assert.Contains("  money_text: 200\n", screen);
		Assert.Contains("  name_text: Slash\n  name_text: Thrust\n", screen);
		Assert.Equal("3", TextOf("50101/skill_level_text"));
		Assert.Equal(500, ARPGNetwork.MoneySilver);

		StageTests.Run("click btn_close2\nwait 1\nquit");
		Assert.Equal(200, ARPGNetwork.MoneySilver);
		Assert.Equal(3, ARPGNetwork.GetCharacterPassiveSkillLevel(30001, 50101));
		// Thrust took the last slot and the middle slot stays 0. The stage's avatar gets the same
		// selection as the server.
		Assert.Equal(new[] { 50001, 0, 50005 }, ARPGNetwork.GetCharacterSkill(30001));
		Assert.Equal(new[] { 50001, 0, 50005 }, process.Avatar.SkillSpecialSelection);
	}

	[Fact]
	public void TheMinimapCentresTheStageWithItsRoutesQuestArrowAndMissionsButNotInADungeon()
	{
		// The village must be won first: the minimap centres on it and draws the route to the
		// forest.
		Win(111500);
		ARPGProcess01 process = StageTests.Play(111500);
		string screen = StageTests.Run("click btn_minimap\nwait 0.5\nscreen\nquit");
		Assert.Contains("[Minimap_UI]\n  mission_text: Forest\n", screen);
		Assert.True(process.m_OptionGamePaused);
		Transform window = GameObject.Find("Minimap_UI").transform;
		// The village spot sits within 0.01 of the viewport centre.
		Assert.True((window.Find("Viewport").position - window.Find("Viewport/minimap_panel/spot111500").position).magnitude < 0.01f);
		Assert.Equal(Vector3.one, window.Find("Viewport/minimap_panel/spot111510").localScale);
		// A spot not yet reachable is hidden with a zero scale, and no route is drawn to it.
		Assert.Equal(Vector3.zero, window.Find("Viewport/minimap_panel/spot111520").localScale);
		Transform route = window.Find("Viewport/minimap_panel/route_111500_111510");
		Assert.Equal(1, route.GetComponent<UIDrawCurvedLine>().curveSelected);
		Assert.Null(window.Find("Viewport/minimap_panel/route_111510_111520"));
		// the quest arrow runs from the town towards the forest
		RectTransform arrow = window.Find("Viewport/minimap_panel/quest1") as RectTransform;
		Assert.Equal(80f, arrow.sizeDelta.x);
		// The arrow runs 400 across and 250 up: atan2(250, 400) is about 32.0°, and 360 + 32.0 −
		// 90 gives about 302.0°.
		Assert.Equal(360f + Mathf.Atan2(250f, 400f) * Mathf.Rad2Deg - 90f, arrow.rotation.eulerAngles.z, 2);
		StageTests.Run("click btn_close2\nquit");
		Assert.False(process.m_OptionGamePaused);

		// A fresh engine is needed before a second stage is played in the same test.
		EngineLoop.Reset();
		process = StageTests.Play(111520);
		StageTests.Run("click btn_minimap\nwait 0.2\nquit");
		// In this dungeon the minimap button opens nothing and does not pause.
		Assert.False(process.m_OptionGamePaused);
		Assert.Null(process.m_SceneLobby.WindowPresent);
	}

	[Fact]
	public void EachWindowShowsItsTutorialOnceAndHelpShowsItAgain()
	{
		StageTests.Play(111510);
		StageTests.Run("click btn_stop\nquit");
		Transform talk = GameObject.Find("talk_waiting").transform;
		Assert.Equal(Vector3.one, talk.Find("image_30036").localScale);
		Assert.Equal(Vector3.zero, talk.Find("image_30035").localScale);
		// The flag in PlayerPrefs is what keeps this tutorial from showing a second time.
		Assert.Equal(1, PlayerPrefs.GetInt("tutorial30036"));

		StageTests.Run("click btn_talkbox_lobby\nquit");
		Assert.False(talk.gameObject.activeSelf);
		StageTests.Run("click btn_to_item\nquit");
		Assert.Equal(Vector3.one, talk.Find("image_30035").localScale);
		StageTests.Run("click btn_talkbox_lobby\nclick btn_to_skill\nquit");
		Assert.Equal(Vector3.one, talk.Find("image_30037").localScale);
		// The equipment tutorial was already seen when the stop opened it, so coming back shows no
		// talk box.
		StageTests.Run("click btn_talkbox_lobby\nclick btn_to_equipment\nquit");
		Assert.False(talk.gameObject.activeSelf);

		// Help shows the window's tutorial again even though its flag is set.
		StageTests.Run("click btn_help\nquit");
		Assert.True(talk.gameObject.activeSelf);
		Assert.Equal(Vector3.one, talk.Find("image_30036").localScale);
		Assert.Equal(Vector3.one, talk.Find("btn_talkbox_lobby").localScale);
	}

	[Fact]
	public void TheOptionsSetMusicSoundLanguageAndTheHudButtonsAndOpenTheCreditsAndTheReview()
	{
		// The nickname is set before the stage so that the options window can show it.
		ARPGNetwork.SendPacket_Login("tester", "none", null, null);
		ARPGNetwork.SendPacket_Nickname("Aria");
		NetworkTests.Flush();
		ARPGProcess01 process = StageTests.Play(111510);
		SceneLobby03 lobby = process.m_SceneLobby;
		// The HUD positions are read before the sliders move, so their offsets can be checked
		// after.
		float stick = GameObject.Find("move_bar").transform.position.x;
		float attack = GameObject.Find("btn_attack").transform.position.x;
		string screen = StageTests.Run("click btn_stop\nclick btn_talkbox_lobby\nclick btn_options\nscreen\nquit");
		Assert.Contains("[options_UI]\n  revision_text: Rev. 641?\n  nickname_text: Aria\n  label: Music\n", screen);
		Assert.True(Widget<Toggle>("options_UI", "toggle_music").isOn);
		Assert.True(Widget<Toggle>("options_UI", "toggle_english").isOn);

		StageTests.Run("click toggle_music\nclick toggle_sound\nclick toggle_japanese\nset slider_joystick 50\nset slider_attackbutton -30\nquit");
		Assert.Equal(0f, lobby.m_JukeBox.volume);
		Assert.False(SceneLobby03.OptionUseMusic);
		Assert.False(SceneLobby03.OptionUseSound);
		// The language has not changed yet while the options window stays open. It reads Japanese
		// only after the credits have been opened and closed.
		Assert.Equal(SystemLanguage.English, SceneLobby03.OptionLanguage);

		screen = StageTests.Run("click btn_credits\nscreen\nclick btn_close\nscreen\nquit");
		Assert.Contains("[credits_UI]\n  text1: Game design and programming\n", screen);
		Assert.Equal(SystemLanguage.Japanese, SceneLobby03.OptionLanguage);
		// Searching past the start of the credits dump shows that closing the credits returns to
		// the options.
		Assert.Contains("[options_UI]", screen.Substring(screen.IndexOf("[credits_UI]") + 1));

		// OpenURL is seen here only as a line on the console. Console.Out is captured and restored
		// in finally, so a failure does not leave later output going to this writer.
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			screen = StageTests.Run("click btn_gotoreview\nscreen\nclick btn_rate\nquit");
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.Contains("[warning_ratequest_UI]\n  description: ゲームはお楽しみいただけていますか？ストアで評価してください。\n  label: 評価する\n", screen);
		Assert.Contains("OpenURL market://details?id=com.example.lobbygame", log.ToString());
		// The rate popup closes back into the options window.
		Assert.Equal("options_UI", lobby.WindowPresent.name);

		screen = StageTests.Run("click btn_close\nscreen\nclick btn_close2\nquit");
		// The equipment now reads in Japanese, and the slider offsets moved the stick and the
		// attack button.
		Assert.Contains("[Equip_Info_UI]\n  name_text: 騎士\n", screen);
		Assert.Equal(50f, PlayerPrefs.GetFloat("GUIPOSITION_STICK"));
		Assert.Equal(stick + 50f, GameObject.Find("move_bar").transform.position.x);
		Assert.Equal(attack - 30f, GameObject.Find("btn_attack").transform.position.x);
	}

	[Fact]
	public void ResetGameResetsTheAccountAndReloadsSceneZeroBackAtTheStart()
	{
		// Scene 0 must be registered for the reset to have a scene to reload.
		SceneManager.RegisterScene(0, Player.BuildScene0);
		Win(111500);
		StageTests.Play(111510);
		// One won village brings the money from 500 to 600.
		Assert.Equal(600, ARPGNetwork.MoneySilver);
		string screen = StageTests.Run("click btn_stop\nclick btn_talkbox_lobby\nclick btn_options\nclick btn_resetgame\nscreen\nclick btn_cancel\nquit");
		Assert.Contains("[warning_resetgame_UI]\n  description: Reset the game? Your heroes, items and quests start again from the beginning.\n", screen);
		// Cancel keeps the account as it was.
		Assert.True(ARPGNetwork.IsQuestCompleted(111500));

		// The reset reloads scene 0, which starts with the splash. The stage's process is gone,
		// and the account is back at 500 with no quests.
		screen = StageTests.Run("click btn_resetgame\nclick warning_resetgame_UI/btn_resetgame\nwait 3\nscreen\nquit");
		Assert.StartsWith("[splash2]", screen);
		Assert.False(UnityEngine.Object.FindObjectOfType(typeof(ARPGProcess01)));
		Assert.Equal(500, ARPGNetwork.MoneySilver);
		Assert.False(ARPGNetwork.IsQuestCompleted(111500));
		Assert.StartsWith("[opening_cutscene_UI]", StageTests.Run("click btn_continue\nscreen\nquit"));
	}

	// Rules the jobs rest on.

	[Fact]
	public void AFourthActiveSkillTakesThePlaceOfTheFirstChosen()
	{
		// Three wins bring the knight to level 5, where enough active skills are open to pick a
		// fourth.
		Win(111520, 111520, 111520);
		StageTests.Play(111510);
		Assert.Equal(5, ARPGNetwork.GetCharacter(30001).level);
		StageTests.Run("click btn_stop\nclick btn_to_skill\nclick btn_talkbox_lobby\nclick 50002/btn_view\nclick 50003/btn_view\nquit");
		Assert.Equal(new[] { 50001, 50002, 50003 }, ARPGNetwork.GetCharacterSkill(30001));
		StageTests.Run("click 50005/btn_view\nquit");
		// The first skill chosen, 50001, is the one dropped; the rest shift forward.
		Assert.Equal(new[] { 50002, 50003, 50005 }, ARPGNetwork.GetCharacterSkill(30001));
		// a chosen skill, clicked again, is let go
		StageTests.Run("click 50003/btn_view\nclick btn_close2\nwait 1\nquit");
		// Letting a skill go closes the gap and leaves a 0 at the end.
		Assert.Equal(new[] { 50002, 50005, 0 }, ARPGNetwork.GetCharacterSkill(30001));
	}

	[Fact]
	public void APassiveLevelStopsAtMaxLevelAndAtTheMoney()
	{
		Win(111520, 111520, 111520);
		StageTests.Play(111510);
		// 500 plus 300 for each of three wins.
		Assert.Equal(1400, ARPGNetwork.MoneySilver);
		string up = "click 50101/btn_skill_up\n";
		StageTests.Run("click btn_stop\nclick btn_to_skill\nclick btn_talkbox_lobby\n" + up + up + up + up + up + up + "quit");
		// Might: 0+100+200+300+400 for five levels, its max_level; the sixth is refused
		Assert.Equal("MAX", TextOf("50101/skill_level_text"));
		Assert.Equal("400", TextOf("Hero_Skill_UI/panel_status/money_text"));
		up = "click 50102/btn_skill_up\n";
		StageTests.Run(up + up + up + up + "quit");
		// Guard: 0+80+160, then 240 is more than the 160 left
		Assert.Equal("3", TextOf("50102/skill_level_text"));
		Assert.Equal("160", TextOf("Hero_Skill_UI/panel_status/money_text"));

		StageTests.Run("click btn_close2\nwait 1\nquit");
		Assert.Equal(160, ARPGNetwork.MoneySilver);
		Assert.Equal(5, ARPGNetwork.GetCharacterPassiveSkillLevel(30001, 50101));
		Assert.Equal(3, ARPGNetwork.GetCharacterPassiveSkillLevel(30001, 50102));
	}

	/// <summary>
	/// One of two armors sold gives 40, so 540. Only the last one of the part asks first.
	/// </summary>
	[Fact]
	public void SellingTheLastItemOfAPartAsksFirstAndCancelKeepsIt()
	{
		StageTests.Play(111510);
		string screen = StageTests.Run("click btn_stop\nclick btn_talkbox_lobby\nclick 60011/btn_view\nclick btn_sell\nscreen\nquit");
		Assert.Contains("  money_text: 540\n", screen);
		Assert.Contains("  name_text: Leather Armor\n  item_count_text: 1\n", screen);

		screen = StageTests.Run("click btn_sell\nscreen\nclick btn_cancel\nscreen\nquit");
		Assert.Contains("[warning_lastitem_UI]", screen);
		// After Cancel the money shown is still 540, so the second armor was not sold.
		Assert.Contains("  money_text: 540\n", screen.Substring(screen.LastIndexOf("[Equip_Info_UI]")));
		StageTests.Run("click btn_close2\nwait 1\nquit");
		Assert.Equal(540, ARPGNetwork.MoneySilver);
		Assert.Equal(1, ARPGNetwork.GetInventoryItemCount(60011));
	}

	[Fact]
	public void AWornItemOrOneWithoutUpgradeCannotBeUpgraded()
	{
		SceneLobby03 lobby = StageTests.Play(111510).m_SceneLobby;
		string screen = StageTests.Run("click btn_stop\nclick btn_talkbox_lobby\nclick slot_weapon\nclick item_left/btn_upgrade\nscreen\nclick btn_close\nquit");
		Assert.Contains("[warning_unequip_toupgrade_UI]\n  description: Take the item off before you upgrade it.\n  label: OK\n", screen);
		Assert.Equal("Equip_Info_UI", lobby.WindowPresent.name);
		Assert.Contains("[warning_unequip_toupgrade_UI]", StageTests.Run("click slot_weapon\nclick item_left/btn_upgrade_equipped\nscreen\nclick btn_close\nquit"));
		// Leather Armor has no upgrade, so its upgrade button is hidden and the run reports it
		// cannot click it.
		Assert.Equal("no button or toggle shown: btn_upgrade\n", StageTests.Run("click 60011/btn_view\nclick btn_upgrade\nquit"));
		Assert.Equal(60001, ARPGNetwork.GetCharacterEquip(30001, ARPGNetwork.EQUIPMENT.WEAPON));
	}

	[Fact]
	public void TheOptionsAreKeptInPlayerPrefsAcrossARestart()
	{
		StageTests.Play(111510);
		StageTests.Run("click btn_stop\nclick btn_talkbox_lobby\nclick btn_options\nclick toggle_music\nclick toggle_sound\nclick toggle_korean\n"
			+ "set slider_joystick 60\nset slider_attackbutton -40\nclick btn_close\nquit");

		// The engine is rebuilt at scene 0 without clearing PlayerPrefs, as a restart of the game
		// would be.
		EngineLoop.Reset();
		Player.BuildScene0();
		string screen = StageTests.Run("wait 3\nscreen\nquit");
		// The continue label is in Korean.
		Assert.Contains("  label: 계속하기\n", screen);
		Assert.Equal(SystemLanguage.Korean, SceneLobby03.OptionLanguage);
		Assert.False(SceneLobby03.OptionUseMusic);
		Assert.False(SceneLobby03.OptionUseSound);
		Assert.Equal(0f, UnityEngine.Object.FindObjectOfType<SceneLobby03>().m_JukeBox.volume);
		Assert.Equal(60f, PlayerPrefs.GetFloat("GUIPOSITION_STICK"));
		Assert.Equal(-40f, PlayerPrefs.GetFloat("GUIPOSITION_BUTTON"));
	}
}
