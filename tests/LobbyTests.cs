using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The lobby's jobs, each run from the start: Player's scene builder and command loop, with the server stand-in in-process.
[Collection("engine")]
public class LobbyTests : IClassFixture<GameServerFixture>
{
	readonly GameServerFixture m_Server;

	public LobbyTests(GameServerFixture server)
	{
		m_Server = server;
		server.Begin();
		// Registering the builder lets LoadScene(0) rebuild the lobby.
		SceneManager.RegisterScene(0, Player.BuildScene0);
	}

	static string Play(string commands)
	{
		// Commands here are written with "; ", and the runner takes one per line.
		return StageTests.Run(commands.Replace("; ", "\n"));
	}

	static string Start(string commands)
	{
		Player.BuildScene0();
		return Play(commands);
	}

	// A port that takes nothing: the game server is not running.
	static string ClosedProxy()
	{
		// Port 0 picks a free port, and stopping the listener leaves it refusing, so a proxy there
		// fails every request.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		string url = "http://" + listener.LocalEndpoint;
		listener.Stop();
		return url;
	}

	internal static void NextStart()
	{
		// A saved setup version and language skip the language window.
		PlayerPrefs.SetInt("SETUP_VERSION", 1);
		PlayerPrefs.SetInt("LANGUAGE", (int)SystemLanguage.English);
	}

	[Fact]
	public void FirstStartAsksTheLanguageThenReachesTheServerAndTheTitleInThatLanguage()
	{
		Assert.StartsWith("[warning_language]", Start("wait 0.5; screen"));

		string screen = Play("click btn_japanese; wait 3; screen");
		Assert.Equal(1, PlayerPrefs.GetInt("SETUP_VERSION"));
		Assert.True(PlayerPrefs.HasKey("PACKET_GAMERULE"));
		Assert.Equal("[splash2]\n  subtitle_text: 伝説の始まり\n"
			+ "  NoticeText: Welcome back, adventurer! New quests wait beyond the forest.\n  label: つづける\n", screen);
	}

	[Fact]
	public void WithoutTheServerTheWifiWarningStaysAndARetryReachesItOnceItRuns()
	{
		Environment.SetEnvironmentVariable("http_proxy", ClosedProxy());
		Assert.Equal("[warning_wifi_UI]\n  description: The game server cannot be reached. Check the network connection.\n"
			+ "  label: Retry\n  label: Quit\n  label: Back\n"
			+ "errormessage_text: Network connection error!!! [Requires internet accessibility]\n", Start("wait 0.5; click btn_english; wait 2; screen"));

		// btn_close goes back one window.
		Assert.StartsWith("[warning_language]", Play("click btn_close; screen"));
		Play("click btn_english; wait 2");
		// A failed attempt must not save the setup.
		Assert.False(PlayerPrefs.HasKey("SETUP_VERSION"));

		Environment.SetEnvironmentVariable("http_proxy", m_Server.Url);
		Assert.StartsWith("[splash2]", Play("click btn_retrywifi; wait 3; screen"));
		Assert.Equal(1, PlayerPrefs.GetInt("SETUP_VERSION"));
	}

	[Fact]
	public void NoWifiQuits()
	{
		Environment.SetEnvironmentVariable("http_proxy", ClosedProxy());
		Start("wait 0.5; click btn_korean; wait 1; click btn_nowifi; screen");
		Assert.True(Application.quitRequested);
	}

	[Fact]
	public void AClickWhileAPacketIsBusyIsIgnored()
	{
		// The server address request hangs: the wifi window's own packet stays busy.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		// The listener accepts the connection but never answers, so the request stays pending
		// until Stop.
		listener.Start();
		Environment.SetEnvironmentVariable("http_proxy", "http://" + listener.LocalEndpoint);
		Assert.StartsWith("[warning_wifi_UI]", Start("wait 0.5; click btn_english; wait 0.5; click btn_close; screen"));
		listener.Stop();
		Play("wait 2");
		// Once the hung request fails, the busy flag must clear.
		Assert.False(ARPGNetwork.IsNetworkBusy);
	}

	[Fact]
	public void NextStartGoesStraightToTheTitleAndDownloadsAgain()
	{
		NextStart();
		Assert.Equal("[splash2]\n  subtitle_text: The legend begins\n"
			+ "  NoticeText: Welcome back, adventurer! New quests wait beyond the forest.\n  label: Continue\n", Start("wait 3; screen"));
		Assert.Equal(500, ARPGNetwork.MoneySilver);
	}

	[Fact]
	public void AFailedDownloadReloadsSceneZeroOnContinue()
	{
		NextStart();
		Environment.SetEnvironmentVariable("http_proxy", ClosedProxy());
		Assert.Equal("[splash2]\n  subtitle_text: The legend begins\n  label: Continue\n"
			+ "errormessage_text: Network connection error!!! [Requires internet accessibility]\n", Start("wait 2; screen"));

		Environment.SetEnvironmentVariable("http_proxy", m_Server.Url);
		Assert.Contains("NoticeText: Welcome back", Play("click btn_continue; wait 3; screen"));
	}

	[Fact]
	public void WhenTheGameRulesCannotBeDownloadedTheGamesOwnAreTakenAndTheNextStartTriesAgain()
	{
		// a server that answers the packets but has no game rules to download
		WebApplication server = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
		server.MapGet("/url_dist/test13releaseu15svraddr.html", () => "http://game-server.example/app/test13u15/;");
		// Every POST succeeds with empty gamedata, so no game rules arrive.
		server.MapPost("{**path}", () => "{\"result\":true,\"time\":0,\"gamedata\":{}}");
		server.StartAsync().Wait();
		Environment.SetEnvironmentVariable("http_proxy", server.Urls.First());
		NextStart();
		Assert.StartsWith("[splash2]", Start("wait 3; screen"));
		server.StopAsync().Wait();

		// A zero scale hides the waiting indicator once the start completes.
		Assert.Equal(Vector3.zero, GameObject.Find("waiting_bg").transform.localScale);
		// The fallback is the bundled textasset/_gamerule, stored without a version, so the next
		// start downloads again.
		Assert.Equal(Resources.Load<TextAsset>("textasset/_gamerule").text, PlayerPrefs.GetString("PACKET_GAMERULE"));
		Assert.False(PlayerPrefs.HasKey("PACKET_GAMERULE_VER"));
	}

	[Fact]
	public void ContinueWithNoQuestDonePlaysTheOpeningAndTheLicenceCheckRefusesTheStage()
	{
		NextStart();
		Assert.Equal("[opening_cutscene_UI]\n  text1: Long ago, the kingdom lived in peace.\n  text2: A darkness woke beyond the forest.\n"
			+ "  text3: The village waits for a hero.\n", Start("wait 3; click btn_continue; wait 3; screen"));
		// The 26 seconds let the opening reach its later page.
		Assert.Contains("text1: Deep in the cave it lies.", Play("wait 26; screen"));

		Assert.StartsWith("[warning_licensing_failed]\n  description: The licence of this copy could not be confirmed.", Play("wait 10; screen"));
		// The stage index is saved before the licence check refuses, and no process is created.
		Assert.Equal(111500, PlayerPrefs.GetInt("StageIndex"));
		Assert.False(CheckAndroidLVL.IsValidated);
		Assert.False(UnityEngine.Object.FindObjectOfType(typeof(ARPGProcess01)));

		// btn_ok shows after a second and reloads scene 0: the title again.
		Assert.StartsWith("[splash2]", Play("wait 1; click btn_ok; wait 3; screen"));
	}

	[Fact]
	public void ContinueAfterTheFirstQuestStartsTheLatestTownWithoutTheOpening()
	{
		NextStart();
		// Marking 111510 as won makes Continue go to that town and skip the opening.
		MenuTests.Win(111510);

		Assert.StartsWith("[warning_licensing_failed]", Start("wait 3; click btn_continue; wait 3; screen"));
		Assert.Equal(111510, PlayerPrefs.GetInt("StageIndex"));
	}
}
