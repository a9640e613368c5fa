using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

// The game's server stand-in, started in-process on a free loopback port; PlayerPrefs go to a folder of this run.
public sealed class GameServerFixture : IDisposable
{
	/// <summary>
	/// Port 0 lets the system pick a free port, and Url reads the address it bound.
	/// </summary>
	public readonly WebApplication App = GameServerApp.Start("--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning");
	public readonly string Persistent = Path.Combine(Path.GetTempPath(), "network-tests-" + Guid.NewGuid());
	/// <summary>
	/// The outer http_proxy is kept so Dispose can put it back.
	/// </summary>
	readonly string m_Proxy = Environment.GetEnvironmentVariable("http_proxy");
	public string Url { get { return App.Urls.First(); } }

	// Each test starts afresh: the engine, PlayerPrefs in this run's folder with a new device id, the game reaching this server,
	// and the client emptied of what an earlier test left (a device logs in, then resets its account).
	public void Begin()
	{
		// Both variables are set before the engine is reset and before PlayerPrefs are touched.
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Persistent);
		Environment.SetEnvironmentVariable("http_proxy", Url);
		EngineLoop.Reset();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.SetString("##test13_uuid", Guid.NewGuid().ToString());
		// A login followed by a reset empties the client. PlayerPrefs are wiped a second time
		// because that login wrote to them, and a new device id is set so the test gets a fresh
		// account.
		ARPGNetwork.SendPacket_Login("tester", "none", null, null);
		ARPGNetwork.SendPacket_ResetGame();
		NetworkTests.Flush();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.SetString("##test13_uuid", Guid.NewGuid().ToString());
	}

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("http_proxy", m_Proxy);
		App.StopAsync().Wait();
		// The folder is created only if something was written, so it is checked before deleting it
		// recursively.
		if (Directory.Exists(Persistent))
			Directory.Delete(Persistent, true);
	}
}

// Every job goes through ARPGNetwork's own calls; the game reaches the server through http_proxy, as it does when run.
[Collection("engine")]
public class NetworkTests : IClassFixture<GameServerFixture>
{
	public NetworkTests(GameServerFixture server)
	{
		server.Begin();
	}

	/// <summary>
	/// Steps 30 frames a second until no packet is pending, for at most 20 seconds. The short sleep
	/// gives the request time between frames. A timeout fails the test.
	/// </summary>
	internal static void Flush()
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (ARPGNetwork.IsNetworkBusy && watch.Elapsed.TotalSeconds < 20)
		{
			EngineLoop.Frame(1f / 30f);
			Thread.Sleep(1);
		}
		Assert.False(ARPGNetwork.IsNetworkBusy, "the packet never finished");
	}

	static void Login(string password = "none")
	{
		ARPGNetwork.SendPacket_Login("tester", password, null, null);
		Flush();
	}

	static WWW Download(string url)
	{
		WWW www = new WWW(url);
		// Waits up to 20 seconds.
		SpinWait.SpinUntil(() => www.isDone, 20000);
		Assert.Null(www.error);
		return www;
	}

	[Fact]
	public void ServerAddressPingNoticeAndGameRulesComeFromTheServer()
	{
		ARPGNetwork.SendPacket_GameServerURL();
		Flush();
		Assert.True(ARPGNetwork.LatestPacketIsSucceeded);
		Assert.Equal("http://game-server.example/app/test13u15/core/", ARPGNetwork.ServerURL);
		Assert.Equal("http://game-server.example/app/test13u15/patch/", ARPGNetwork.ServerPatchURL);

		ARPGNetwork.SendPacket_TestPing();
		Flush();
		Assert.True(ARPGNetwork.LatestPacketIsSucceeded);
		Assert.Equal("", ARPGNetwork.LatestPacketMessage);

		// What the lobby fetches with the same addresses (SceneLobby03.DownloadCustomPacket).
		Assert.StartsWith("Welcome back", Download(ARPGNetwork.GDHostingURL + "test13_notice.txt").text);
		// The rules file arrives compressed; once decompressed it must match the bundled text byte
		// for byte.
		byte[] rules = ARCompression.Decompress(Download(ARPGNetwork.ServerURL + "json/_gamerule.bin.txt").bytes);
		Assert.Equal(Resources.Load<TextAsset>("textasset/_gamerule").text, System.Text.Encoding.ASCII.GetString(rules));
	}

	[Fact]
	public void ALostConnectionIsTriedOnceMoreThenReported()
	{
		// Every connection is accepted and closed at once, so each try fails. Stopping the
		// listener makes the pending accept throw, which ends the loop.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int connections = 0;
		Task.Run(async () =>
		{
			while (true)
			{
				using (TcpClient client = await listener.AcceptTcpClientAsync())
					Interlocked.Increment(ref connections);
			}
		});
		Environment.SetEnvironmentVariable("http_proxy", "http://" + listener.LocalEndpoint);

		ARPGNetwork.SendPacket_TestPing();
		Flush();
		listener.Stop();
		// Two connections mean one try and one retry before the error is reported.
		Assert.Equal(2, connections);
		Assert.False(ARPGNetwork.LatestPacketIsSucceeded);
		Assert.Equal("Network connection error!!! [Requires internet accessibility]", ARPGNetwork.LatestPacketMessage);
	}

	[Fact]
	public void LoginBringsTheAccountAndThePartyIsKeptInPlayerPrefs()
	{
		Login();
		Assert.True(ARPGNetwork.LatestPacketIsSucceeded);
		Assert.Equal(1, ARPGNetwork.ServerGameDBVersion);
		Assert.Equal(new[] { 30001, 30002 }, ARPGNetwork.GetHeroCharacterList());
		ARPGNetwork.CCharacterData knight = ARPGNetwork.GetCharacter(30001);
		Assert.Equal(1, knight.level);
		Assert.Equal(220, knight.hitpoint);
		Assert.Equal(100, knight.exp_next_level);
		Assert.Equal(60001, ARPGNetwork.GetCharacterEquip(30001, ARPGNetwork.EQUIPMENT.WEAPON));
		Assert.Equal(new[] { 60011, 60021, 60101, 60102 }, ARPGNetwork.InventoryItemList);
		Assert.Equal(2, ARPGNetwork.GetInventoryItemCount(60011));
		Assert.Equal(500, ARPGNetwork.MoneySilver);
		Assert.Equal(10, ARPGNetwork.MoneyGold);
		Assert.Empty(ARPGNetwork.QuestCompletedList);

		// With no party saved, every hero is taken and the party cut to one.
		Assert.Equal(new[] { 30001 }, ARPGNetwork.GetPartyList());
		ARPGNetwork.SwapPartyHero(30001);
		Assert.Empty(ARPGNetwork.GetPartyList());
		// An empty party reports int.MaxValue as its lowest level and 0 as its highest.
		Assert.Equal(int.MaxValue, ARPGNetwork.GetPartyMinLevel());
		Assert.Equal(0, ARPGNetwork.GetPartyMaxLevel());
		ARPGNetwork.SwapPartyHero(30002);
		Assert.Equal(30002, ARPGNetwork.GetPartyHero(0));
		Assert.Equal(1, ARPGNetwork.GetPartyMaxLevel());
		// The party chosen on the client survives a new login through PlayerPrefs.
		Login();
		Assert.Equal(new[] { 30002 }, ARPGNetwork.GetPartyList());
	}

	[Fact]
	public void AnOlderDBIsReplacedByTheServersAndKeptInGameDB()
	{
		ARDBAccess2 DB = ARDBAccess2.CreateDB();
		DB.Clear();
		// Version 0 is older than the server's 1, so the whole DB is replaced.
		DB.AddDB("{\"version\":0}");
		ARPGNetwork.SendPacket_DownloadDB();
		Flush();
		Assert.True(ARPGNetwork.LatestPacketIsSucceeded);
		Assert.Equal(1, DB.Version);
		Assert.Equal("Village", DB.GetDBString(111500, "name_en"));
		Assert.Contains("\"gamedb\"", PlayerPrefs.GetString(ARPGNetwork.KEY_GAMEDB));

		// A DB of the server's version is not sent again.
		PlayerPrefs.DeleteKey(ARPGNetwork.KEY_GAMEDB);
		DB.Clear();
		DB.AddDB("{\"version\":1}");
		ARPGNetwork.SendPacket_DownloadDB();
		Flush();
		Assert.True(ARPGNetwork.LatestPacketIsSucceeded);
		Assert.False(DB.IsExist(111500));
		Assert.False(PlayerPrefs.HasKey(ARPGNetwork.KEY_GAMEDB));
	}

	[Fact]
	public void AWonStageCompletesItsQuestAndGrantsTheRowsRewards()
	{
		Login();
		ARPGNetwork.SendPacket_NewStage(111500);
		Flush();
		Assert.Equal(111500, ARPGNetwork.StageLatestTown);
		ARPGNetwork.SendPacket_DefeatStage(true, 111500);
		Flush();
		Assert.True(ARPGNetwork.IsQuestCompleted(111500));
		Assert.True(ARPGNetwork.IsQuestJustCompleted(111500));
		Assert.Equal(new[] { 60101 }, ARPGNetwork.LatestRewardItem);
		Assert.Equal(2, ARPGNetwork.GetInventoryItemCount(60101));
		Assert.Equal(600, ARPGNetwork.MoneySilver);
		// Only the party, which holds the knight alone, gets the experience.
		Assert.Equal(50, ARPGNetwork.GetCharacter(30001).experience);
		Assert.Equal(0, ARPGNetwork.GetCharacter(30002).experience);

		// 300 experience is level 3, and a new level brings its hit points in full.
		ARPGNetwork.GetCharacter(30001).hitpoint = 100;
		ARPGNetwork.SendPacket_DefeatStage(true, 111510);
		Flush();
		ARPGNetwork.CCharacterData knight = ARPGNetwork.GetCharacter(30001);
		Assert.Equal(3, knight.level);
		Assert.Equal(227, knight.hitpoint_max);
		Assert.Equal(227, knight.hitpoint);
		Assert.Equal(3, ARPGNetwork.GetPartyMinLevel());
		// Only the stage won last counts as just completed.
		Assert.False(ARPGNetwork.IsQuestJustCompleted(111500));
		Assert.Equal(new[] { 111500, 111510 }, ARPGNetwork.QuestCompletedList);
	}

	[Fact]
	public void ALostStageGrantsNothingAndKeepsTheHitPointsLeft()
	{
		Login();
		ARPGNetwork.SendPacket_NewStage(111520);
		Flush();
		// 111520 is not a town, so the latest town is 0.
		Assert.Equal(0, ARPGNetwork.StageLatestTown);
		ARPGNetwork.GetCharacter(30001).hitpoint = 40;
		ARPGNetwork.SendPacket_DefeatStage(false, 111520);
		Flush();
		Assert.True(ARPGNetwork.LatestPacketIsSucceeded);
		Assert.Empty(ARPGNetwork.LatestRewardItem);
		Assert.Empty(ARPGNetwork.QuestCompletedList);
		Assert.Equal(500, ARPGNetwork.MoneySilver);
		// A fresh login shows the 40 hit points were kept on the server.
		Login();
		Assert.Equal(40, ARPGNetwork.GetCharacter(30001).hitpoint);
	}

	[Fact]
	public void SkillsRelicsAndEquipmentAreStoredAndCountInTheStats()
	{
		Login();
		ARDBAccess2 DB = ARDBAccess2.CreateDB();
		ARPGNetwork.SwapCharacterSkill(30001, 50002);
		Assert.Equal(new[] { 50001, 0, 50002 }, ARPGNetwork.GetCharacterSkill(30001));
		// The selection changes locally before sending. At level 1 the server refuses 50002 and
		// the packet is dropped.
		ARPGNetwork.SendPacket_ChangeSkill(30001, new Dictionary<int, int>());
		Flush();
		Assert.Equal("skill 50002 is not available", ARPGNetwork.LatestPacketMessage);

		// Swapping 50002 again takes it back out before the valid change is sent.
		ARPGNetwork.SwapCharacterSkill(30001, 50002);
		ARPGNetwork.SetCharacterRelic(30001, ARPGNetwork.RELIC.TALISMAN, 60102);
		// Three Might levels cost 300 of the 500.
		ARPGNetwork.SendPacket_ChangeSkill(30001, new Dictionary<int, int> { { 50101, 3 } });
		Flush();
		Assert.True(ARPGNetwork.LatestPacketIsSucceeded);
		Assert.Equal(3, ARPGNetwork.GetCharacterPassiveSkillLevel(30001, 50101));
		Assert.Equal(200, ARPGNetwork.MoneySilver);
		Assert.Equal(60102, ARPGNetwork.GetCharacterRelic(30001, ARPGNetwork.RELIC.TALISMAN));
		// Bronze Sword 10 attack with Might at level 3 (+30 %); the Talisman's 5 critical.
		Assert.Equal(13f, ARPGNetwork.GetCharacterEquipAttackPower(DB, 30001), 3);
		Assert.Equal(5f, ARPGNetwork.GetCharacterEquipCriticalRate(DB, 30001));

		// One of the two armors leaves the bag when it is worn.
		ARPGNetwork.SendPacket_ChangeEquip(30001, new List<int> { 60011 });
		Flush();
		Assert.Equal(60011, ARPGNetwork.GetCharacterEquip(30001, ARPGNetwork.EQUIPMENT.ARMOR));
		Assert.Equal(1, ARPGNetwork.GetInventoryItemCount(60011));
		Assert.Equal(5f, ARPGNetwork.GetCharacterEquipDefensePower(DB, 30001));
		// Leather Armor's 20 hit points and the Potion's 10, the relic a new account starts with.
		Assert.Equal(30f, ARPGNetwork.GetCharacterEquipHitpoint(DB, 30001));
		ARPGNetwork.SendPacket_ChangeEquip(30001, new List<int> { 60021 });
		Flush();
		Assert.Equal("the hero cannot wear the item 60021", ARPGNetwork.LatestPacketMessage);
		// Listing items already worn takes them off, so the weapon slot becomes 0 and the sword
		// returns to the bag.
		ARPGNetwork.SendPacket_ChangeEquip(30001, new List<int> { 60001, 60011 });
		Flush();
		Assert.Equal(0, ARPGNetwork.GetCharacterEquip(30001, ARPGNetwork.EQUIPMENT.WEAPON));
		Assert.Equal(new[] { 60001, 60011, 60021, 60101, 60102 }, ARPGNetwork.InventoryItemList);
		Assert.Equal(0f, ARPGNetwork.GetCharacterEquipAttackPower(DB, 30001));
	}

	[Fact]
	public void SellingUpgradingAndInstantItemsChangeTheInventoryAndMoney()
	{
		Login();
		ARPGNetwork.SendPacket_SellItem(new Dictionary<int, int> { { 60011, 2 } });
		Flush();
		// Two armors at 40 each.
		Assert.Equal(580, ARPGNetwork.MoneySilver);
		Assert.DoesNotContain(60011, ARPGNetwork.InventoryItemList);

		ARPGNetwork.SendPacket_ChangeEquip(30001, new List<int> { 60001 });
		// Both packets go in one Flush. The sword must be off before it can be upgraded, and the
		// upgrade costs 160.
		ARPGNetwork.SendPacket_UpgradeItem(60001);
		Flush();
		Assert.Equal(420, ARPGNetwork.MoneySilver);
		Assert.Equal(0, ARPGNetwork.GetInventoryItemCount(60001));
		Assert.Equal(1, ARPGNetwork.GetInventoryItemCount(60002));
		ARPGNetwork.SendPacket_UpgradeItem(60002);
		Flush();
		Assert.Equal("the item 60002 cannot be upgraded", ARPGNetwork.LatestPacketMessage);

		// The lost stage stores 1 hit point. The Potion, found by its bag index, heals back to the
		// full 220.
		ARPGNetwork.GetCharacter(30001).hitpoint = 1;
		ARPGNetwork.SendPacket_DefeatStage(false, 111500);
		ARPGNetwork.SendPacket_UseInstantItem(ARPGNetwork.InventoryItemList.IndexOf(60101));
		Flush();
		Assert.Equal(220, ARPGNetwork.GetCharacter(30001).hitpoint);
		Assert.DoesNotContain(60101, ARPGNetwork.InventoryItemList);
		// A sword is not an instant item, so using it fails.
		ARPGNetwork.SendPacket_UseInstantItem(ARPGNetwork.InventoryItemList.IndexOf(60002));
		Flush();
		Assert.False(ARPGNetwork.LatestPacketIsSucceeded);
	}

	[Fact]
	public void TheNicknameIsStoredAndAnEmptyOneIsNotSent()
	{
		Login();
		ARPGNetwork.SendPacket_Nickname("Hero");
		Flush();
		Assert.Equal("Hero", ARPGNetwork.Nickname);
		Assert.Equal("Hero", PlayerPrefs.GetString("NICKNAME_STRING"));
		ARPGNetwork.SendPacket_Nickname("");
		// An empty nickname is never sent, so nothing is pending right after the call.
		Assert.False(ARPGNetwork.IsNetworkBusy);
		Login();
		Assert.Equal("Hero", ARPGNetwork.Nickname);
	}

	[Fact]
	public void ResetGameEmptiesTheClientAndTheAccountStartsAfresh()
	{
		Login();
		ARPGNetwork.SendPacket_DefeatStage(true, 111500);
		ARPGNetwork.SendPacket_ResetGame();
		Flush();
		Assert.Empty(ARPGNetwork.GetCharacterList());
		Assert.Empty(ARPGNetwork.InventoryItemList);
		Assert.Empty(ARPGNetwork.QuestCompletedList);
		Login();
		Assert.Empty(ARPGNetwork.QuestCompletedList);
		Assert.Equal(500, ARPGNetwork.MoneySilver);
		// A fresh account starts with one Potion.
		Assert.Equal(1, ARPGNetwork.GetInventoryItemCount(60101));
	}

	[Fact]
	public void ARefusedPacketIsDroppedAndShowsTheServersMessage()
	{
		Login();
		ARPGNetwork.SendPacket_SellItem(new Dictionary<int, int> { { 60002, 1 } });
		Flush();
		Assert.False(ARPGNetwork.LatestPacketIsSucceeded);
		Assert.Equal("you do not have 1 of the item 60002", ARPGNetwork.LatestPacketMessage);
		Assert.Equal(500, ARPGNetwork.MoneySilver);

		ARPGNetwork.SendPacket_Login("tester", "secret", null, null);
		Flush();
		Assert.Equal("wrong password", ARPGNetwork.LatestPacketMessage);
		// After a refused login, the next packet fails with the same message.
		ARPGNetwork.SendPacket_NewStage(111500);
		Flush();
		Assert.False(ARPGNetwork.LatestPacketIsSucceeded);
		Assert.Equal("wrong password", ARPGNetwork.LatestPacketMessage);

		// a reply with no result fails its packet, and the next packet is still sent
		string url = Environment.GetEnvironmentVariable("http_proxy");
		// This server answers every post with a message but no result, and only for this one
		// login.
		WebApplication other = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
		other.MapPost("{**path}", () => "{\"message\":\"maintenance\"}");
		other.StartAsync().Wait();
		Environment.SetEnvironmentVariable("http_proxy", other.Urls.First());
		Login();
		other.StopAsync().Wait();
		Assert.False(ARPGNetwork.LatestPacketIsSucceeded);
		Assert.Equal("maintenance", ARPGNetwork.LatestPacketMessage);
		Environment.SetEnvironmentVariable("http_proxy", url);
		// The failed reply does not block the queue; the next login goes through.
		Login();
		Assert.True(ARPGNetwork.LatestPacketIsSucceeded);
	}
}
