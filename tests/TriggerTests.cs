using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// A stage's triggers, conversations, talk boxes and event pathway, played from StageTests.Play with Player's commands.
// The town (111500): the avatar starts on create_elder, the elder walks his event pathway (14,12)->(10,12) from 0.5 s on,
// his conversation 406001 and talk box 407001; the forest (111510): create_merchant where the avatar starts, delete_merchant at z = 6.
[Collection("engine")]
public class TriggerTests : IClassFixture<GameServerFixture>
{
	public TriggerTests(GameServerFixture server)
	{
		server.Begin();
	}

	/// <summary>
	/// Every character of that class the character manager has created; empty when there are none.
	/// </summary>
	static List<Character01> Created(ARPGProcess01 process, int classid)
	{
		return StageTests.Get<ARPGCharacterManager>(process, "m_CM").GetCreatedClass(classid);
	}

	// in the town, once the event pathway is over: the avatar walks down to the elder and faces him
	static ARPGProcess01 PlayTownAtTheElder()
	{
		ARPGProcess01 process = StageTests.Play(111500);
		// Three seconds lets the pathway that starts at 0.5 s finish before the avatar walks down
		// for 0.9 s into contact.
		StageTests.Run("wait 3\naxis 0 -1 0.9");
		Assert.True(process.IsAvatarContactClassID(33001));
		return process;
	}

	[Fact]
	public void TheActionKeyAtTheElderQueuesHisConversationWhichStopsTheGameUntilItEnds()
	{
		ARPGProcess01 process = PlayTownAtTheElder();
		Assert.Contains("<color=yellow>  Talk to Elder</color>", StageTests.Run("screen"));

		string screen = StageTests.Run("key V\nscreen");
		Assert.Contains("[talk_waiting]", screen);
		Assert.Contains("text_name: Elder", screen);
		Assert.Equal(0f, Time.timeScale);
		// With timeScale at 0, Unity's Time.time does not advance, so the 1.3 s wait and the click
		// below leave it at this value.
		float paused = Time.time;

		// The talk box click moves the conversation to its next line, which is spoken by the
		// Knight.
		screen = StageTests.Run("wait 1.3\nclick btn_talkbox\nscreen");
		Assert.Contains("text_name: Knight", screen);
		Assert.Equal(paused, Time.time);

		screen = StageTests.Run("click btn_talk_skip\nscreen\nquit");
		Assert.DoesNotContain("[talk_waiting]", screen);
		Assert.Equal(1f, Time.timeScale);
		// The elder is recorded once, though his conversation was both queued and finished.
		Assert.Equal(new[] { 33001 }, StageTests.Get<List<int>>(process, "m_ListTalkCharInStage"));
		Assert.DoesNotContain("Talk to Elder", screen);
		NetworkTests.Flush();	// talking to him won the town: its defeatstage packet
	}

	[Fact]
	public void AConversationTriggerQueuesItsConversationOnContactAndEscapeClosesIt()
	{
		ARPGProcess01 process = StageTests.Play(111500);
		// Moving right from the start for 0.8 s reaches the conversation trigger with no action
		// key pressed.
		string screen = StageTests.Run("wait 3\naxis 1 0 0.8\nscreen");
		Assert.Contains("[talk_waiting]", screen);
		Assert.Contains("text_name: Elder", screen);
		Assert.Equal(0f, Time.timeScale);

		screen = StageTests.Run("key Escape\nscreen\nquit");
		Assert.DoesNotContain("[talk_waiting]", screen);
		Assert.Equal(1f, Time.timeScale);
		// Closing with Escape still counts the elder as talked to.
		Assert.Contains(33001, StageTests.Get<List<int>>(process, "m_ListTalkCharInStage"));
		NetworkTests.Flush();	// the town is won: its defeatstage packet
	}

	[Fact]
	public void ATalkBoxShowsAboveTheElderWhileInContactWithTheTalkIconAndHidesAfter()
	{
		ARPGProcess01 process = PlayTownAtTheElder();
		Character01 elder = Assert.Single(Created(process, 33001));
		Vector3 head = process.m_CameraObject.GetComponent<Camera>().WorldToScreenPoint(elder.GetHeadTransform().position);
		Transform box = GameObject.Find("talk_indicating").transform;
		Transform icon = GameObject.Find("game_UI/talk_icon").transform;

		// Carriage returns are stripped so the dump matches on either line ending.
		Assert.Contains("[talk_indicating]\n  text_talk: Welcome, young one.", StageTests.Run("screen").Replace("\r", ""));
		// The precision argument compares to one decimal place. The box is centred over the
		// elder's head and drawn above it.
		Assert.Equal(head.x, box.position.x, 1);
		Assert.True(box.position.y > head.y);
		Assert.Equal(Vector3.one, icon.localScale);
		Assert.Equal(head.x, icon.position.x, 1);

		// turning away ends the contact: the box stays 0.3 s more
		Assert.Contains("[talk_indicating]", StageTests.Run("axis 0 1 0.03\nscreen"));
		Assert.DoesNotContain("[talk_indicating]", StageTests.Run("wait 0.4\nscreen\nquit"));
		Assert.Equal(Vector3.zero, icon.localScale);
	}

	[Fact]
	public void TheEventPathwayWalksTheElderWithTheCameraWhileTheHudIsHidden()
	{
		ARPGProcess01 process = StageTests.Play(111500);
		Transform camera = process.m_CameraObject.transform;
		Assert.Equal(10f, process.Avatar.GetPosition().x);

		// At 0.8 s the elder is mid-walk from x = 14 toward 10, and the HUD is hidden.
		Assert.DoesNotContain("[game_UI]", StageTests.Run("wait 0.8\nscreen"));
		Character01 elder = Assert.Single(Created(process, 33001));
		Assert.InRange(elder.GetPosition().x, 10.5f, 13.9f);
		Assert.Equal(14f, camera.position.x, 1);

		// At 3 s in all, the walk is over: the elder and the camera are back at x = 10 and the HUD
		// shows.
		Assert.Contains("[game_UI]", StageTests.Run("wait 2.2\nscreen\nquit"));
		Assert.Equal(10f, elder.GetPosition().x, 0);
		Assert.Equal(10f, camera.position.x, 1);
	}

	[Fact]
	public void ACreateTriggerSpawnsTheMerchantAndADeleteTriggerRemovesHim()
	{
		ARPGProcess01 process = StageTests.Play(111510);
		// A tenth of a second gives the create trigger its first frames.
		StageTests.Run("wait 0.1");
		Character01 merchant = Assert.Single(Created(process, 33002));
		Assert.Equal(new Vector3(13, 0, 3), merchant.GetPosition());
		Assert.Equal(4, merchant.GroupID);

		// Walking up for 0.8 s from z = 3 passes the delete trigger at z = 6.
		StageTests.Run("axis 0 1 0.8\nquit");
		Assert.True(process.Avatar.GetPosition().z > 5.5f);
		Assert.Empty(Created(process, 33002));
	}

	[Fact]
	public void ACreateWhoseNpcConditionFailsSpawnsNothing()
	{
		// the merchant comes only while the cave (111520) is unsolved
		ARPGNetwork.SendPacket_Login("tester", "none", null, null);
		NetworkTests.Flush();
		ARPGNetwork.SendPacket_NewStage(111520);
		NetworkTests.Flush();
		ARPGNetwork.SendPacket_DefeatStage(true, 111520);
		NetworkTests.Flush();
		ARPGProcess01 process = StageTests.Play(111510);
		StageTests.Run("wait 0.1\nquit");
		Assert.Empty(Created(process, 33002));
		// The failed trigger is dropped from the trigger list as well.
		Assert.Empty(StageTests.Get<List<TestTriggerCarrier>>(process, "m_ListTrigger").FindAll(t => t.name == "create_merchant"));
	}

	[Fact]
	public void ACreateOfAClassNotInTheDBOnAPathwaySpawnsNothingAndTheEventsGoOn()
	{
		ARPGProcess01 process = StageTests.Play(111510);
		// The data is changed after Play but before any frame runs, so the trigger fires with a
		// class the DB lacks and with pathway 0.
		TestTriggerCarrier.CreateData create = StageTests.Get<List<TestTriggerCarrier>>(process, "m_ListTrigger").Find(t => t.name == "create_merchant").m_TriggerData.m_CreateData;
		create.m_ClassID = 33999;
		create.m_Pathway = 0;
		StageTests.Run("wait 0.1\nquit");
		Assert.Empty(Created(process, 33999));
		// No event is left stacked behind the failed create.
		Assert.Empty(StageTests.Get<System.Collections.IList>(process, "m_ListEventStacked"));
	}

	[Fact]
	public void AConversationWhoseQuestRequirementIsNotMetDoesNotQueue()
	{
		// the merchant's conversation 406002 needs the forest (111510) solved
		ARPGProcess01 process = StageTests.Play(111510);
		// The merchant stands 3 to the right of the avatar's start, and 0.3 s of moving right
		// reaches him.
		StageTests.Run("wait 0.1\naxis 1 0 0.3");
		Assert.True(process.IsAvatarContactClassID(33002));

		string screen = StageTests.Run("key V\nscreen\nquit");
		Assert.DoesNotContain("[talk_waiting]", screen);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(Vector3.zero, GameObject.Find("game_UI/talk_icon").transform.localScale);
	}
}
