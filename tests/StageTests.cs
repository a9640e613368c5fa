using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// Stage play behind the licence check: the scene of Player.BuildScene0, a login, then what SceneLobby03.LoadGameScene does after the check.
[Collection("engine")]
public class StageTests : IClassFixture<GameServerFixture>
{
	public StageTests(GameServerFixture server)
	{
		server.Begin();
	}

	// the lobby's part up to the licence check (a next start: the download, then the new-stage packet), then LoadGameScene's part after it
	internal static ARPGProcess01 Play(int stage)
	{
		LobbyTests.NextStart();
		Player.BuildScene0();
		Run("wait 2");
		ARPGNetwork.SendPacket_NewStage(stage);
		// Delivers the server's answer to the new-stage packet, so the party heroes read below are
		// the ones it set.
		NetworkTests.Flush();
		SceneLobby03 lobby = UnityEngine.Object.FindObjectOfType<SceneLobby03>();
		// The stage and both heroes go into PlayerPrefs the way LoadGameScene sets them, and they
		// must be in place before Restart.
		PlayerPrefs.SetInt("StageIndex", stage);
		PlayerPrefs.SetInt("Hero1ClassID", ARPGNetwork.GetPartyHero(0));
		PlayerPrefs.SetInt("Hero2ClassID", ARPGNetwork.GetPartyHero(1));
		lobby.CloseUIScene();
		lobby.m_Process01.gameObject.SetActive(true);
		lobby.m_Process01.Restart();
		return lobby.m_Process01;
	}

	/// <summary>
	/// Feeds the commands to Player one per line and returns everything they printed, such as a
	/// "screen" dump.
	/// </summary>
	internal static string Run(string commands)
	{
		StringWriter output = new StringWriter();
		Player.Run(new StringReader(commands), output);
		return output.ToString();
	}

	/// <summary>
	/// Reads an instance field by name, whatever its access. A misspelt name makes GetField return
	/// null, and the call then throws NullReferenceException.
	/// </summary>
	internal static T Get<T>(object target, string field)
	{
		return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
	}

	[Fact]
	public void TheStageLoadsItsRuleGridPartyFactionsMusicAndHud()
	{
		ARPGProcess01 process = Play(111510);
		Assert.Equal("forest", Get<TestGameRuleCarrier>(process, "m_GameRule").GameRuleName);
		Assert.Equal(20, Get<TestStageInfo>(process, "m_StageInfo").GridSizeX);
		Assert.Equal(2, Get<System.Collections.Generic.List<ARPGStagePortalInfo>>(process, "m_ListPortal").Count);
		Assert.Equal(new Vector3(10, 0, 2), process.Avatar.GetPosition());
		Assert.Equal(30001, process.Avatar.ClassID);
		Assert.Equal(TestGameRuleCarrier.Faction.ALLY, Get<ARPGCharacterManager>(process, "m_CM").GetFaction(1, 4));
		Assert.Equal(300f, process.m_ToDefeatTimeOut);
		Assert.Equal(new[] { 32001 }, process.m_ToWinKillClassIDs);
		Assert.Equal("field", process.m_JukeBox.clip.name);
		// the HUD: the stage name on the minimap button and, from the second second, on the banner; the mission; the time limit
		string screen = Run("wait 2.5\nscreen\nquit");
		Assert.StartsWith("[game_UI]\n  minimap_text: Forest\n  text: Forest\n  quest_panel: <color=lightblue>Mission Objectives</color>\n<color=orange>  Forest</color>\n", screen);
		Assert.Contains("  title_text: Time limit\n", screen);
	}

	[Fact]
	public void AGameRuleChildWithNoCarrierAndAPropWithNoMeshDoNotStopTheLoad()
	{
		// a last child that held no carrier: Serialize counts it and stores nothing for it
		var rules = (Dictionary<string, object>)MiniJSON.Json.Deserialize(Resources.Load<TextAsset>("textasset/_gamerule").text);
		var forest = (Dictionary<string, object>)rules["forest"];
		long count = (long)forest["trigger_count"];
		forest["trigger_count"] = count + 1;
		// The extra count adds no child, so childCount stays at the stored number.
		Assert.Equal(count, TestGameRuleCarrier.Deserialize(forest).transform.childCount);

		GameObject stage = new GameObject("stage");
		TestStageInfo info = stage.AddComponent<TestStageInfo>();
		info.GridSizeX = info.GridSizeZ = 3;
		GameObject sign = new GameObject("sign");
		sign.AddComponent<TestPropertyCarrier>().m_Subject = TestPropertyCarrier.SUBJECT.PROP;
		sign.transform.parent = stage.transform;
		// Reset runs after the sign is parented, so the grid is built with the sign as a child.
		info.Reset();
		// Cell 4 of the 3 by 3 grid is its centre (1 * 3 + 1). The meshless prop leaves it
		// movable.
		Assert.True(info.Grid[4].m_Movable);
	}

	[Fact]
	public void TheAvatarMovesOnOpenCellsAndAWallBlocksIt()
	{
		ARPGProcess01 process = Play(111520);
		Character01 avatar = process.Avatar;
		Assert.Equal(new Vector3(10, 0, 3), avatar.GetPosition());
		Run("axis 0 1 0.5\nquit");
		Assert.True(avatar.GetPosition().z > 4f);
		// the wall at z = 9, x = 2..7
		avatar.ResetPosition(new Vector3(4.5f, 0, 7.5f));
		Run("axis 0 1 0.5\nquit");
		Assert.True(avatar.GetPosition().z < 9f);

	}
}
