using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Winning, losing and moving on: a stage's win or defeat condition, the reward, the portals to the next stage, the epilogue and the title.
[Collection("engine")]
public class WinTests : IClassFixture<GameServerFixture>
{
	public WinTests(GameServerFixture server)
	{
		server.Begin();
	}

	/// <summary>
	/// Calls a private parameterless method of ARPGProcess01 and returns its bool. An unknown name
	/// makes GetMethod return null, and the call then throws.
	/// </summary>
	static bool Call(ARPGProcess01 process, string method)
	{
		return (bool)typeof(ARPGProcess01).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(process, null);
	}

	/// <summary>
	/// Sets a private field of ARPGProcess01 by name.
	/// </summary>
	static void Set(ARPGProcess01 process, string field, object value)
	{
		typeof(ARPGProcess01).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(process, value);
	}

	// the game's frames, a second at a time, until the stage is over and the game object has gone back to the title
	static void WaitForTitle(ARPGProcess01 process, int seconds)
	{
		// Stops early once the game object is inactive, so at most `seconds` waits run.
		for (int it = 0; it < seconds && process.gameObject.activeSelf; it++)
			StageTests.Run("wait 1\nquit");
	}

	[Fact]
	public void WinningTheForestRewardsThePartyAndItsPortalLeadsToTheVillage()
	{
		ARPGProcess01 process = StageTests.Play(111510);
		Character01 avatar = process.Avatar;
		ARPGCharacterManager cm = StageTests.Get<ARPGCharacterManager>(process, "m_CM");
		// the boss and three monsters to kill: each one that comes is struck down
		for (int it = 0; it < 20 && !process.StageGameFinished; it++) {
			StageTests.Run("wait 1\nquit");
			// The loop runs over a copy, because a list changed during foreach makes the
			// enumeration throw.
			foreach (Character01 c in cm.CharacterList.ToArray())
				if ((c.Type == Character01.CHARTYPE.monster || c.Type == Character01.CHARTYPE.boss) && !c.IsDead())
					c.Damage(100000, 0, 51001);
		}
		Assert.True(process.StageGameFinishedWin);

		// 1.5 s lets the reward panels come up.
		string screen = StageTests.Run("wait 1.5\nscreen\nquit");
		Assert.True(ARPGNetwork.IsQuestCompleted(111510));
		Assert.Equal(3, ARPGNetwork.GetCharacter(30001).level);
		Assert.Contains("name: 3 Level", screen);
		Assert.Contains(50002, ARPGNetwork.GetCharacterSkill(30001));
		Assert.Equal(60103, ARPGNetwork.GetCharacterRelic(30001, ARPGNetwork.RELIC.FAMILIAR));
		Assert.Contains("[panel_achievement]\n  name: Forest guardian\n  description: You saved the forest.", screen.Replace("\r", ""));
		// a class with no special or passive skills learns none when it levels up
		object[] args = { 31001, 1, 3, null };
		typeof(ARPGProcess01).GetMethod("UpdateNewSkills", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(process, args);
		Assert.Empty((List<int>)args[3]);

		// off the portal the avatar stands on, then back on it
		StageTests.Run("axis 0 1 0.6\nquit");
		Assert.Contains(0, StageTests.Get<List<int>>(process, "m_ListPortalVisible"));
		StageTests.Run("axis 0 -1 0.6\nwait 0.5\nquit");
		Assert.Equal(111500, process.StageClassID);
		Assert.Equal(111510, process.m_PrevStageClassID);
		Assert.Equal("town", StageTests.Get<TestGameRuleCarrier>(process, "m_GameRule").GameRuleName);
		// The same avatar object carries over into the town.
		Assert.Same(avatar, process.Avatar);
		Assert.Equal(new Vector3(10, 0, 17), avatar.GetPosition());
		Assert.False(process.StageGameFinished);
	}

	[Fact]
	public void HoldingOutInTheCaveFinishesTheGameWithItsEpilogueAndReturnsToTheTitle()
	{
		ARPGProcess01 process = StageTests.Play(111520);
		string screen = StageTests.Run("wait 9\nscreen\nquit");
		Assert.True(process.StageGameFinishedWin);
		Assert.Contains("[epilogue_cutscene_UI]", screen);
		Assert.Contains("text2: Now the legend begins.", screen);

		// Allows up to 25 seconds for the epilogue to play out.
		WaitForTitle(process, 25);
		Assert.False(process.gameObject.activeSelf);
		Assert.True(ARPGNetwork.IsQuestCompleted(111520));
		screen = StageTests.Run("screen\nquit");
		Assert.Contains("[splash2]", screen);
		Assert.DoesNotContain("[epilogue_cutscene_UI]", screen);
	}

	[Fact]
	public void LosingTheWholePartyInTheVillageEndsOnTheTitle()
	{
		ARPGProcess01 process = StageTests.Play(111500);
		// This holds the stage being played; after the loss it is 0.
		Assert.Equal(111500, ARPGNetwork.StageToContinueClassID);
		process.Avatar.Damage(100000, 0, 51001);
		StageTests.Run("wait 0.5\nquit");
		Assert.True(process.StageGameFinished);
		Assert.False(process.StageGameFinishedWin);
		// 2.5 s after its death the dead avatar's body goes, once
		StageTests.Run("wait 2.5\nquit");
		Assert.False(process.Avatar.IsActive());

		WaitForTitle(process, 10);
		Assert.False(process.gameObject.activeSelf);
		Assert.Equal(0, ARPGNetwork.StageToContinueClassID);
		Assert.False(ARPGNetwork.IsQuestCompleted(111500));
		Assert.Contains("[splash2]", StageTests.Run("screen\nquit"));
	}

	// CheckWin on the village (no spawns, talk to the elder), its conditions set one kind at a time
	[Fact]
	public void AStageIsWonOnlyOnceEveryConditionItSetsIsMet()
	{
		ARPGProcess01 process = StageTests.Play(111500);
		List<int> talked = StageTests.Get<List<int>>(process, "m_ListTalkCharInStage");
		Dictionary<int, int> dead = StageTests.Get<Dictionary<int, int>>(process, "m_ListDeadCharInStage");

		// talk to the elder, and no enemy left once the spawns are over
		Assert.Equal(new[] { 33001 }, process.m_ToWinTalkClassIDs);
		// The stage started 3 s ago, so the spawns count as over. With 1 s ago (below) they do
		// not, and CheckWin fails again.
		Set(process, "m_TimeStageStarted", Time.time - 3);
		Assert.False(Call(process, "CheckWin"));
		talked.Add(33001);
		Assert.True(Call(process, "CheckWin"));
		ARPGCharacterManager cm = StageTests.Get<ARPGCharacterManager>(process, "m_CM");
		// A living 31001 is an enemy left, so the stage is not won until it is removed.
		Character01 goblin = cm.Create(31001, 2, 5, 5, 0);
		Assert.False(Call(process, "CheckWin"));
		cm.Remove(goblin.ID);
		Assert.True(Call(process, "CheckWin"));
		Set(process, "m_TimeStageStarted", Time.time - 1);
		Assert.False(Call(process, "CheckWin"));
		// null drops the talk condition.
		process.m_ToWinTalkClassIDs = null;

		// hold out
		process.m_ToWinHoleOut = 8;
		Assert.False(Call(process, "CheckWin"));
		Set(process, "m_TimeStageStarted", Time.time - 9);
		Assert.True(Call(process, "CheckWin"));
		// 0 drops the hold-out condition.
		process.m_ToWinHoleOut = 0;

		// the boss to kill
		process.m_ToWinKillClassIDs = new[] { 32001 };
		Assert.False(Call(process, "CheckWin"));
		// The dictionary counts deaths per class ID.
		dead[32001] = 1;
		Assert.True(Call(process, "CheckWin"));

		// and three kills, monsters and bosses alike
		process.m_ToWinKillCount = 3;
		Set(process, "m_KillBossCount", 1);
		Set(process, "m_KillMonsterCount", 1);
		Assert.False(Call(process, "CheckWin"));
		Set(process, "m_KillMonsterCount", 2);
		Assert.True(Call(process, "CheckWin"));
	}

	// CheckDefeat on the cave (protect the merchant), its conditions set one kind at a time
	[Fact]
	public void AStageIsLostByItsTimeLimitOrItsProtectedClassAndByTheDeadPartyOnlyWhereItSetsNeither()
	{
		ARPGProcess01 process = StageTests.Play(111520);
		Dictionary<int, int> dead = StageTests.Get<Dictionary<int, int>>(process, "m_ListDeadCharInStage");

		Assert.Equal(new[] { 33002 }, process.m_ToDefeatProtectClassIDs);
		Assert.False(Call(process, "CheckDefeat"));
		dead[33002] = 1;
		Assert.True(Call(process, "CheckDefeat"));
		dead.Clear();

		process.Avatar.Damage(100000, 0, 51001);
		// While a protected class is set, the dead avatar alone is no defeat.
		Assert.False(Call(process, "CheckDefeat"));
		process.m_ToDefeatProtectClassIDs = null;
		Assert.True(Call(process, "CheckDefeat"));

		process.m_ToDefeatTimeOut = 300;
		// Once a time limit is set, the dead party is ignored again. Only 301 s against a 300 s
		// limit loses.
		Assert.False(Call(process, "CheckDefeat"));
		Set(process, "m_TimeStageStarted", Time.time - 301);
		Assert.True(Call(process, "CheckDefeat"));
	}

	// the forest's portal 2 leads to the cave: quest 111510 solved and level 4 asked
	[Fact]
	public void APortalStaysClosedWhileItsStageQuestOrLevelConditionIsUnmet()
	{
		ARPGProcess01 process = StageTests.Play(111510);
		ARPGStagePortalInfo cave = StageTests.Get<List<ARPGStagePortalInfo>>(process, "m_ListPortal").Single(p => p.PortalIndex == 1);
		Assert.Equal(111520, cave.Connected_StageID);
		// Before the forest is won, the cave's quest requirement is unmet.
		Assert.False(ARPGStagePortalInfo.IsStageEntryWithQuest(process.DB, 111520));
		Assert.False(cave.IsEntryStage(process.DB));

		// won by holding out: the quest is solved and the knight reaches level 3
		process.m_ToWinKillClassIDs = null;
		process.m_ToWinKillCount = 0;
		// Holding out for 0.1 s wins almost at once. The walk that follows takes the avatar off
		// portal 0.
		process.m_ToWinHoleOut = 0.1f;
		StageTests.Run("wait 1.5\naxis 0 1 0.6\nwait 0.3\nquit");
		Assert.True(process.StageGameFinishedWin);
		Assert.True(ARPGStagePortalInfo.IsStageEntryWithQuest(process.DB, 111520));
		int level;
		// The out value is the level asked, 4, and the knight at level 3 falls short.
		Assert.False(ARPGStagePortalInfo.IsStageEntryWithLevel(process.DB, 111520, out level));
		Assert.Equal(4, level);
		// Only the town portal, index 0, is open.
		Assert.Equal(new List<int> { 0 }, StageTests.Get<List<int>>(process, "m_ListPortalVisible"));

		// on the closed portal: nothing happens
		process.Avatar.ResetPosition(new Vector3(10, 0, 17));
		StageTests.Run("wait 0.5\nquit");
		Assert.Equal(111510, process.StageClassID);
	}
}
