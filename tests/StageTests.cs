using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// Stage play behind the licence check: the scene of Player.BuildScene0, a login, then what SceneLobby03.LoadGameScene does after the check.
[Collection("engine")]
public class StageTests : IClassFixture<GameServerFixture>
{
	public StageTests(GameServerFixture server)
	{
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", server.Persistent);
		Environment.SetEnvironmentVariable("http_proxy", server.Url);
		EngineLoop.Reset();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.SetString("##test13_uuid", Guid.NewGuid().ToString());
	}

	static void Flush()
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (ARPGNetwork.IsNetworkBusy && watch.Elapsed.TotalSeconds < 20)
		{
			EngineLoop.Frame(Player.FrameTime);
			Thread.Sleep(1);
		}
		Assert.False(ARPGNetwork.IsNetworkBusy, "the packet never finished");
	}

	// the lobby's part up to the licence check (login, game rules, the new-stage packet), then LoadGameScene's part after it
	static ARPGProcess01 Play(int stage)
	{
		Player.BuildScene0();
		EngineLoop.Frame(Player.FrameTime);
		ARPGNetwork.SendPacket_GameServerURL();
		Flush();
		ARPGNetwork.SendPacket_ResetGame();
		Flush();
		ARPGNetwork.SendPacket_Login("tester", "none", null, null);
		Flush();
		WWW www = new WWW(ARPGNetwork.ServerURL + "json/_gamerule.bin.txt");
		SpinWait.SpinUntil(() => www.isDone, 20000);
		PlayerPrefs.SetString("PACKET_GAMERULE", Encoding.ASCII.GetString(ARCompression.Decompress(www.bytes)));
		ARPGNetwork.SendPacket_NewStage(stage);
		Flush();
		PlayerPrefs.SetInt("StageIndex", stage);
		PlayerPrefs.SetInt("Hero1ClassID", ARPGNetwork.GetPartyHero(0));
		PlayerPrefs.SetInt("Hero2ClassID", ARPGNetwork.GetPartyHero(1));
		ARPGProcess01 process = UnityEngine.Object.FindObjectOfType<SceneLobby03>().m_Process01;
		process.gameObject.SetActive(true);
		process.Restart();
		EngineLoop.Frame(Player.FrameTime);
		return process;
	}

	static string Run(string commands)
	{
		StringWriter output = new StringWriter();
		Player.Run(new StringReader(commands), output);
		return output.ToString();
	}

	static T Get<T>(object target, string field)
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
		string screen = Run("wait 0.1\nscreen\nquit");
		Assert.Contains("[game_UI]", screen);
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
