/*
 * Gameplay bookkeeping for the in-stage controller, run from the per-frame loop. Contact
 * evaluation picks the character the avatar is facing and touching, and the conversation, talk-box
 * and indicator code reads that choice. Fired triggers feed a FIFO event stack that spawns or
 * deletes NPCs, or they queue a conversation. The conversation queue pauses game time while it is
 * non-empty. Rewards, achievements, event pathways, camera work and win/defeat handling keep their
 * own lists and timestamps on this object. The quest search walks stages through their portal
 * fields in the database.
 */
using UnityEngine;
using System.Collections.Generic;



public partial class ARPGProcess01 : MonoBehaviour
{
	/// <summary>
	/// Returns the next waypoint from p1 toward p2, or Vector3.zero when no path is found or the
	/// path has fewer than two points.
	/// </summary>
	public Vector3 GetPathNextGate(Vector3 p1, Vector3 p2)
	{
		m_PathFinding.SetStartPosition(p1);
		m_PathFinding.SetFinishPosition(p2);
		bool res = false;
		// Each UpdateFind call advances the search one step, so the search is capped at one step
		// per gate rather than looping until found.
		for (int i = 0; i < m_PathFinding.GetGateCount(); ++i)
			if (m_PathFinding.UpdateFind())
			{
				res = true;
				break;
			}
		List<Vector3> path = m_PathFinding.GetFoundPath();
		if (res && path.Count >= 2)
		{
			// If the first waypoint lies in the same grid cell as the start, the caller is already
			// there, so the one after it is returned instead.
			if (path.Count >= 3 && IsEqualGrid(path[1], p1))
				return path[2];

			return path[1];
		}

		return Vector3.zero;
	}

	public bool IsAvatarContactCharacter(Character01 c)
	{
		return m_AvatarContact == c;
	}
	public bool IsAvatarContactClassID(int classid)
	{
		return m_AvatarContact != null && m_AvatarContact.ClassID == classid;
	}
	/// <summary>
	/// Sum of both radii plus a 1.0 margin; for example, radii 0.5 and 0.8 give a contact range of
	/// 2.3.
	/// </summary>
	float GetContactableDistance(Character01 a, Character01 b)
	{
		return a.GetSizeRadius() + b.GetSizeRadius() + 1.0f/*native min distance*/;
	}
	/// <summary>
	/// Recomputes m_AvatarContact from scratch on each call. It ends as the nearest living
	/// non-avatar character that is inside contact range and in front of the avatar, or null if
	/// there is none.
	/// </summary>
	void ProcContactEvaluation()
	{
		m_AvatarContact = null;
		float fNearest = 1000.0f;

		Vector3 avatarPos = Avatar.GetPosition();
		for (int i = 0; i < m_CM.CharacterList.Count; ++i)
		{
			if (m_CM.CharacterList[i].IsDead() || m_CM.CharacterList[i] == Avatar)
				continue;

			Vector3 diff = m_CM.CharacterList[i].GetPosition() - avatarPos;
			float dist = diff.magnitude;

			// A dot product above 0.6 between the direction to the character and the avatar's
			// forward keeps only characters within about 53 degrees of straight ahead.
			if (fNearest > dist && dist < GetContactableDistance(m_CM.CharacterList[i], Avatar) && Vector3.Dot(diff.normalized, Avatar.GetTransform().forward) > 0.6f)
			{
				fNearest = dist;
				m_AvatarContact = m_CM.CharacterList[i];
			}
		}
	}


	/// <summary>
	/// Overwrites the quake factor with the given value; it does not add to the current one.
	/// </summary>
	public void AddQuake(float a)
	{
		m_fQuakeFactor = a;
	}
	public void AddCameraWork(Character01 parent, string cam_anim, string bone_body, string bone_lookat)
	{
		m_listCameraWorkItem.Add(ARPGCameraWorkItem.Create(parent.GetTransform(), cam_anim, bone_body, bone_lookat));
	}
	/// <summary>
	/// First drops finished items, destroying each one's CameraAnimation object, then updates the
	/// rest against m_Camera.
	/// </summary>
	public void ProcCameraWork()
	{
		// Remove : Done camera work
		if (m_listCameraWorkItem.Count > 0)
		{
			int index;
			// FindIndex is re-run after each removal because removing while enumerating the list
			// would invalidate the enumerator.
			while((index = m_listCameraWorkItem.FindIndex((arg)=>{return arg.IsFinished();})) >= 0)
			{
				Destroy(m_listCameraWorkItem[index].CameraAnimation);
				m_listCameraWorkItem.Remove(m_listCameraWorkItem[index]);
			}

			foreach (ARPGCameraWorkItem item in m_listCameraWorkItem)
				item.Update(m_Camera);
		}
	}
	/// <summary>
	/// Triggers are scanned from last to first. Triggers that fired and must not fire again are
	/// collected and removed after the scan, so the list is not modified while it is indexed.
	/// </summary>
	void ProcTriggerEvaluation()
	{
		// Trigger and Event Section
		List<TestTriggerCarrier> listEventProcessed = new List<TestTriggerCarrier>();
		for (int i = m_ListTrigger.Count - 1; i >= 0; --i)
		{
			// UpdateTrigger returning false means the trigger did not fire this call, so it stays
			// in the list untouched.
			if (!m_ListTrigger[i].UpdateTrigger(this))
				continue;

			object odata = m_ListTrigger[i].GetTriggerData();

			if (m_ListTrigger[i].m_TriggerProcess == TestTriggerCarrier.TriggerProcess.InvokeFunction)
			{
				Debug.LogWarning("UI Trigger : TestTriggerCarrier.InvokeData");
			}
			else if (m_ListTrigger[i].m_TriggerProcess == TestTriggerCarrier.TriggerProcess.Create ||
				m_ListTrigger[i].m_TriggerProcess == TestTriggerCarrier.TriggerProcess.DeleteObject)
			{
				// Create and DeleteObject triggers fire only once. Their data is wrapped into an
				// event, and ProcEventStack handles it later.
				AddEventStack(new ARPGEventItem(odata));
				listEventProcessed.Add(m_ListTrigger[i]);
			}
			else if (m_ListTrigger[i].m_TriggerProcess == TestTriggerCarrier.TriggerProcess.Portal)
			{
			}
			else if (m_ListTrigger[i].m_TriggerProcess == TestTriggerCarrier.TriggerProcess.TalkBox)
			{
				// Contact-conditioned talk boxes stay in the list so they can fire each time
				// contact happens again; other conditions are used up.
				if (m_ListTrigger[i].m_TriggerCondition != TestTriggerCarrier.TriggerCondition.Contact)
					listEventProcessed.Add(m_ListTrigger[i]);
			}
			else if (m_ListTrigger[i].m_TriggerProcess == TestTriggerCarrier.TriggerProcess.Conversation)
			{
				// The cast throws if a Conversation trigger carries data of any other type.
				TestTriggerCarrier.ConversationData data = (TestTriggerCarrier.ConversationData)m_ListTrigger[i].GetTriggerData();

				ARPGConversationData conv = ARPGConversationData.Create(DB, data.m_ConversationClassID);
				// The conversation is queued only if its own suitability check passes. The trigger
				// is consumed by the same condition rule whether or not it was queued.
				if (conv.IsSuitable(this))
					AddUIConversationStack(conv);

				if (m_ListTrigger[i].m_TriggerCondition != TestTriggerCarrier.TriggerCondition.Contact)
					listEventProcessed.Add(m_ListTrigger[i]);
			}
			else
			{
				Debug.Log("Unimplmented trigger : "+m_ListTrigger[i].m_TriggerProcess.ToString());
			}
		}
		for (int i = 0; i < listEventProcessed.Count; ++i)
			m_ListTrigger.Remove(listEventProcessed[i]);
	}
	int GetStackedEventCount()
	{
		return m_ListEventStacked.Count;
	}
	void AddEventStack(ARPGEventItem item)
	{
		m_ListEventStacked.Add(item);
	}
	/// <summary>
	/// Drains the whole stack in FIFO order, always reading and then removing index 0. Event types
	/// other than create and delete are dropped without effect.
	/// </summary>
	void ProcEventStack()
	{
		while (m_ListEventStacked.Count > 0)
		{
			if (m_ListEventStacked[0].Type == typeof(TestTriggerCarrier.CreateData))
			{
				// Create character
				TestTriggerCarrier.CreateData data = (TestTriggerCarrier.CreateData)m_ListEventStacked[0].eventdata;

				// Database lists split on ';'. A null list means there is no condition on that
				// side.
				int[] arrQuestSolved = DB.GetDBMultiInteger(data.m_ClassID, "npc_condition_quest_solved", ";");
				int[] arrQuestUnsolved = DB.GetDBMultiInteger(data.m_ClassID, "npc_condition_quest_unsolved", ";");

				// An NPC spawns only if every listed "solved" quest is completed and none of the
				// listed "unsolved" quests is.
				bool bSuitable = true;
				for (int i = 0; arrQuestSolved != null && i < arrQuestSolved.Length; ++i)
					if (!ARPGNetwork.IsQuestCompleted(arrQuestSolved[i]))
						bSuitable = false;
				for (int i = 0; arrQuestUnsolved != null && i < arrQuestUnsolved.Length; ++i)
					if (ARPGNetwork.IsQuestCompleted(arrQuestUnsolved[i]))
						bSuitable = false;

				if (bSuitable)
				{
					Debug.Log("Create Char ID : " + data.m_ClassID);
					// Spawn level is bounded by the stage's monster level range, and only the yaw
					// of the stored rotation is used as the heading.
					Character01 c = m_CM.SpawnNPC(GetStageMonsterLevelMinimum(m_StageClassID), GetStageMonsterLevelMaximum(m_StageClassID), data.m_ClassID, data.m_Group, data.m_Position, data.m_Rotation.eulerAngles.y);
					// The pathway index is range-checked against m_ListPathway, and a failed spawn
					// (null) skips this setup.
					if (data.m_Pathway >= 0 && m_ListPathway.Count > data.m_Pathway && c != null)
						c.SetPathway(true, m_ListPathway[data.m_Pathway]);
					if (data.m_IsCameraWalk && c != null)
						c.DoAnimation("event01", 2.5f, true, true);
				}
			}
			else if (m_ListEventStacked[0].Type == typeof(TestTriggerCarrier.DeleteData))
			{
				TestTriggerCarrier.DeleteData data = (TestTriggerCarrier.DeleteData)m_ListEventStacked[0].eventdata;

				// Class-based and group-based deletion are independent, so one event can remove
				// both sets when both IDs are positive.
				if (data.m_ClassID > 0)
				{
					Debug.Log("Delete Char ID : " + data.m_ClassID);
					List<Character01> list = m_CM.GetCreatedClass(data.m_ClassID);
					foreach (Character01 t in list)
					{
						if (t == null)
							continue;

						m_CM.Remove(t.ID);
					}
				}
				if (data.m_GroupID > 0)
				{
					Debug.Log("Delete Group : " + data.m_GroupID);
					List<Character01> list = m_CM.GetCreatedGroup(data.m_GroupID);
					foreach (Character01 t in list)
					{
						if (t == null)
							continue;

						m_CM.Remove(t.ID);
					}
				}
			}

			// The head is removed after handling whatever its type, so the loop always shrinks the
			// stack and ends.
			m_ListEventStacked.RemoveAt(0);
		}
	}
	int GetUIConversationQueuedCount()
	{
		return m_ListUIConversationStacked.Count;
	}
	/// <summary>
	/// Accepts a conversation only when the queue is empty, so at most one conversation is ever
	/// queued.
	/// </summary>
	void AddUIConversationStack(ARPGConversationData data)
	{
		if (GetUIConversationQueuedCount() > 0)
			return;

		data.Reset(DB);
		m_ListUIConversationStacked.Add(data);

		// After the early return the queue holds exactly this item, so the display is shown and
		// its character counter restarts from 0.
		if (GetUIConversationQueuedCount() <= 1)
		{ m_UIConversationVisible = true; m_UIConversationCount = 0; }

		// Game time stays paused while a conversation is queued and the stage is not finished, or
		// while the options pause is on.
		ARPGTimeScaleManager.SetTimePause((!StageGameFinished && GetUIConversationQueuedCount() > 0) || m_OptionGamePaused);
	}
	/// <summary>
	/// One step of the conversation UI per call. It may queue a new conversation on the action key,
	/// then advance the typewriter counter or the page, and closes the conversation when it is
	/// passed through or runs out of pages.
	/// </summary>
	void ProcUIConversationStack(bool bGoNext = false, bool bPassThru = false)
	{
		// Scanning from the end means the last suitable conversation in m_ListConversation for the
		// contacted character wins.
		for (int i = m_ListConversation.Count - 1; i >= 0; --i)
		{
			ARPGConversationData data = m_ListConversation[i];
			if (IsActionKeyJustTrigged && IsAvatarContactClassID(data.m_CharacterClassID) && data.IsSuitable(this))
			{
				AddUIConversationStack(data);
				break;
			}
		}

		if (GetUIConversationQueuedCount() <= 0)
			return;

		int length = 0;
		if (m_ListUIConversationStacked.Count > 0 && m_ListUIConversationStacked[0].GetConversation() != null && m_ListUIConversationStacked[0].GetConversation().Text != null)
			length = m_ListUIConversationStacked[0].GetConversation().Text.Length;

		// A page can be turned only once the counter exceeds the text length plus 3; for example,
		// a 10-character line needs a counter of 14 before bGoNext takes effect.
		bool bDone = bGoNext && m_UIConversationCount > (length + 3);
		bool bKill = false;

		if (bDone || bPassThru)
			PlaySoundClip("pageswipe", 1.0f);

		if (bPassThru)
		{
			GUIPopupConversation(null, 0);
			bKill = true;
		}
		else
		{
			ARPGConversationData data = m_ListUIConversationStacked[0];

			// Check if more conversation exist
			if (bDone && !data.SetNextConversation())
			{
				GUIPopupConversation(null, 0);
				bKill = true;
			}
			else
			{
				if (bDone)
					m_UIConversationCount = 0;
				else
					m_UIConversationCount++;

				// Check if this sentence is end
				GUIPopupConversation(data.GetConversation(), m_UIConversationCount);
			}
		}

		// Removes the finished conversation. Any queued successor is reset and shown from counter
		// 0. Otherwise the speaker's class ID is recorded once in m_ListTalkCharInStage and the
		// mission objectives are refreshed.
		if (bKill)
		{
			int class_id = m_ListUIConversationStacked[0].m_CharacterClassID;
			m_ListUIConversationStacked.RemoveAt(0);
			if (GetUIConversationQueuedCount() > 0)
			{
				ARPGConversationData data = m_ListUIConversationStacked[0];
				data.Reset(DB);
				m_UIConversationVisible = true;
				m_UIConversationCount = 0;
			}
			else
			{
				if (!m_ListTalkCharInStage.Contains(class_id))
					m_ListTalkCharInStage.Add(class_id);

				m_UIConversationVisible = false;
				// A stage counts as a dungeon when either its dungeon or its siege field is
				// non-zero; such stages pass false as the first objectives argument.
				bool bDungeon = (DB.GetDBInteger(m_StageClassID, "dungeon") != 0) || (DB.GetDBInteger(m_StageClassID, "siege") != 0);

				if (!StageGameFinished)
					UpdateGUIMissionObjectives(bDungeon ? false : true, !ARPGNetwork.IsQuestCompleted(m_StageClassID));
			}
			ARPGTimeScaleManager.SetTimePause((!StageGameFinished && GetUIConversationQueuedCount() > 0) || m_OptionGamePaused);
		}
	}
	/// <summary>
	/// Holds at most one talk box. Passing null, or calling while a conversation is queued or the
	/// game is paused, hides the indicator.
	/// </summary>
	void SetUITalkBox(ARPGTalkBoxData data)
	{
		m_ListUITalkBoxStacked.Clear();

		if (data == null || GetUIConversationQueuedCount() > 0 || m_OptionGamePaused)
		{
			m_SceneLobby.PopupUIScene("talk_indicating", false);
			m_UITalkBoxVisible = false;
			return;
		}

		m_ListUITalkBoxStacked.Add(data);
		// The timestamp is refreshed on each call, and ProcUITalkStack hides the box once 0.3 s
		// pass without a refresh.
		m_UITalkBoxLatest = ARUtil.Seconds;
		m_UITalkBoxVisible = true;
		GetGUIHash("talk_indicating/text_talk").localScale = Vector3.one;

		RectTransform tr = GetGUIHash("talk_indicating/text_talk");
		UnityEngine.UI.Text comp = tr.GetComponent<UnityEngine.UI.Text>();
		// The text key is "text" plus the current language suffix.
		comp.text = DB.GetDBString(data.m_TalkBoxClassID, "text" + SceneLobby03.OptionLanguageSurfix);
		m_SceneLobby.PopupUIScene("talk_indicating", true);
	}
	/// <summary>
	/// Drives two head-anchored indicators that stay alive through timestamps. Each frame of
	/// contact refreshes them; the conversation icon hides 0.25 s and the talk box 0.3 s after the
	/// last refresh.
	/// </summary>
	void ProcUITalkStack()
	{
		// Conversation indicator
		for (int i = m_ListConversation.Count - 1; i >= 0; --i)
		{
			ARPGConversationData data = m_ListConversation[i];
			if (IsAvatarContactClassID(data.m_CharacterClassID) && data.IsSuitable(this))
			{
				m_UIConversationIconBelongClassID = data.m_CharacterClassID;
				m_UIConversationIconLatest = ARUtil.Seconds;
				break;
			}
		}
		// The icon is shown at the nearest character of the contacted class within 15 units. If
		// none is found, the timestamp is zeroed so the icon hides on the next call.
		if (m_UIConversationIconLatest + 0.25f > ARUtil.Seconds)
		{
			RectTransform tr = GetGUIHash("talk_icon");
			Character01 c;
			float dist;
			if (m_CM.GetNearestCharacter(Avatar.GetPosition(), m_UIConversationIconBelongClassID, 0.0f, 15.0f, false, out c, out dist))
			{
				Transform trn = c.GetHeadTransform();
				// update conv icon position
				Vector3 pos = m_Camera.WorldToScreenPoint(trn.position);
				// Clamps by half the icon's on-screen size. For example, width 100 at scale factor
				// 2 gives a 100 px half-extent, so x = 30 becomes 100 and the icon stays fully on
				// the canvas.
				if (pos.x - tr.sizeDelta.x * m_Canvas.scaleFactor * 0.5f < 0) pos.x = tr.sizeDelta.x * m_Canvas.scaleFactor * 0.5f;
				if (pos.x + tr.sizeDelta.x * m_Canvas.scaleFactor * 0.5f > m_Canvas.pixelRect.width) pos.x = m_Canvas.pixelRect.width - tr.sizeDelta.x * m_Canvas.scaleFactor * 0.5f;
				if (pos.y - tr.sizeDelta.y * m_Canvas.scaleFactor * 0.5f < 0) pos.y = tr.sizeDelta.y * m_Canvas.scaleFactor * 0.5f;
				if (pos.y + tr.sizeDelta.y * m_Canvas.scaleFactor * 0.5f > m_Canvas.pixelRect.height) pos.y = m_Canvas.pixelRect.height - tr.sizeDelta.y * m_Canvas.scaleFactor * 0.5f;

				tr.position = pos;
				tr.localScale = Vector3.one;
			}
			else
				m_UIConversationIconLatest = 0.0f;
		}
		else
		{
			RectTransform tr = GetGUIHash("talk_icon");
			tr.localScale = Vector3.zero;
		}

		// TalkBox indicator
		for (int i = m_ListTalkBox.Count - 1; i >= 0; --i)
		{
			ARPGTalkBoxData data = m_ListTalkBox[i];
			if (IsAvatarContactClassID(data.m_CharacterClassID) && data.IsSuitable(this))
			{
				SetUITalkBox(data);
				break;
			}
		}
		// Without a talk box stacked, the talk-box positioning and timeout below are skipped.
		if (m_ListUITalkBoxStacked.Count <= 0)
			return;

		if (m_ListUITalkBoxStacked[0] == null)
		{
			m_ListUITalkBoxStacked.RemoveAt(0);
			Debug.Log("m_ListUITalkStacked[0] is null");
			return;
		}

		if (m_UITalkBoxVisible)
		{
			RectTransform tr = GetGUIHash("talk_indicating");
			Character01 c;
			float dist;
			if (m_CM.GetNearestCharacter(Avatar.GetPosition(), m_ListUITalkBoxStacked[0].m_CharacterClassID, 0.0f, 15.0f, false, out c, out dist))
			{
                Transform trn = c.GetHeadTransform();

				// update conv icon position
				Vector3 pos = m_Camera.WorldToScreenPoint(trn.position) + 0.1f * m_Canvas.pixelRect.height * Vector3.up;
				if (pos.x - tr.sizeDelta.x * m_Canvas.scaleFactor * 0.5f < 0) pos.x = tr.sizeDelta.x * m_Canvas.scaleFactor * 0.5f;
				if (pos.x + tr.sizeDelta.x * m_Canvas.scaleFactor * 0.5f > m_Canvas.pixelRect.width) pos.x = m_Canvas.pixelRect.width - tr.sizeDelta.x * m_Canvas.scaleFactor * 0.5f;
				if (pos.y - tr.sizeDelta.y * m_Canvas.scaleFactor * 0.5f < 0) pos.y = tr.sizeDelta.y * m_Canvas.scaleFactor * 0.5f;
				if (pos.y + tr.sizeDelta.y * m_Canvas.scaleFactor * 0.5f > m_Canvas.pixelRect.height) pos.y = m_Canvas.pixelRect.height - tr.sizeDelta.y * m_Canvas.scaleFactor * 0.5f;

				tr.position = pos;
			}
		}
		if (m_UITalkBoxLatest + 0.3f < ARUtil.Seconds)
		{
			SetUITalkBox(null);
		}
	}
	/// <summary>
	/// Starts the next queued event pathway only while the current one is finished, the stage quest
	/// is not completed, no conversation is visible, and its TimeStart offset from stage start has
	/// passed. game_UI is hidden while pathways run and is shown again once none is pending.
	/// </summary>
	void ProcEventPathway()
	{
		if (m_CurrentEventPathway.IsFinished)
		{
			if (!ARPGNetwork.IsQuestCompleted(m_StageClassID) && !m_UIConversationVisible && m_ListEventPathway.Count > 0 && m_ListEventPathway[0].TimeStart + m_TimeStageStarted < Time.time)
			{
				TestGameRuleCarrier.EventPathway data = m_ListEventPathway[0];
				m_CurrentEventPathway.Reset(data, this, m_CM);
				m_ListEventPathway.RemoveAt(0);
				if (!m_UIEventPathwayVisible)
				{
					m_SceneLobby.PopupUIScene("game_UI", false);
					m_UIEventPathwayVisible = true;
				}
			}
			else if (m_UIEventPathwayVisible)
			{
				m_UIEventPathwayVisible = false;
				m_SceneLobby.PopupUIScene("game_UI", true);
			}
		}
		else if (!m_CurrentEventPathway.IsFinished)
		{
			m_CurrentEventPathway.Update();
		}
	}

	/// <summary>
	/// Rebuilds the completed-achievement list from completed quests' "achievement" fields without
	/// duplicates. The relic-count and item-grade maxima are kept with Max, so they never go down.
	/// </summary>
	void UpdateAchievementCompleted()
	{
		m_ListAchievementsCompleted.Clear();

		// 1) quest completed
		for (int i = 0; i < ARPGNetwork.QuestCompletedList.Count; ++i)
		{
			string[] achievements = DB.GetDBMultiString(ARPGNetwork.QuestCompletedList[i], "achievement", ";");
			for (int k = 0; achievements != null && k < achievements.Length; ++k)
				if (!m_ListAchievementsCompleted.Contains(achievements[k]))
					m_ListAchievementsCompleted.Add(achievements[k]);
		}

		// 2) max relic count achieved
		int iRelicCount = 0;
		for (int i = 0; i < ARPGNetwork.InventoryItemList.Count; ++i)
		{
			int item_classid = ARPGNetwork.InventoryItemList[i];
			if (ARPGNetwork.IsRelicType(DB, item_classid))
				iRelicCount++;
		}
		m_MaxRelicCountAchieved = Mathf.Max(m_MaxRelicCountAchieved, iRelicCount);

		// 3) max item grade achieved
		int iMaxGrade = 0;

		for (int i = 0; i < ARPGNetwork.InventoryItemList.Count; ++i)
		{
			int item_classid = ARPGNetwork.InventoryItemList[i];
			iMaxGrade = Mathf.Max(iMaxGrade, DB.GetDBInteger(item_classid, "grade"));
		}

		// The grade search also covers every EQUIPMENT slot of each party hero, not only inventory
		// items.
		for (int i = 0; i < ARPGNetwork.GetPartyList().Length; ++i)
		{
			int player_classid = ARPGNetwork.GetPartyHero(i);
			foreach (ARPGNetwork.EQUIPMENT k in System.Enum.GetValues(typeof(ARPGNetwork.EQUIPMENT)))
			{
				int item_classid = ARPGNetwork.GetCharacterEquip(player_classid, k);

				iMaxGrade = Mathf.Max(iMaxGrade, DB.GetDBInteger(item_classid, "grade"));
			}
		}

		for (int i = 0; i < ARPGNetwork.InventoryItemList.Count; ++i)
		{
			int item_classid = ARPGNetwork.InventoryItemList[i];
			int grade = DB.GetDBInteger(item_classid, "grade");
			iMaxGrade = Mathf.Max(iMaxGrade, grade);
		}

		m_MaxItemGradeAchieved = Mathf.Max(m_MaxItemGradeAchieved, iMaxGrade);
	}
	public bool IsNewAchievement(string name)
	{
		return !m_ListAchievementsCompleted.Contains(name);
	}
	/// <summary>
	/// Progress is reported on each call, but the lobby popup and the local record happen only the
	/// first time a name is seen.
	/// </summary>
	public void AddAchievementCompleted(string name, float percent = 100)
	{
		ARPGSocial.ReportProgress(name, percent, false);
		if (IsNewAchievement(name))
		{
			m_SceneLobby.AddAchievementToShow(name);

			if (!m_ListAchievementsCompleted.Contains(name))
				m_ListAchievementsCompleted.Add(name);
		}
	}
	/// <summary>
	/// Stores the reward totals and queues skills. It then shows one notification at once, in the
	/// order level, score, relic, skill, gold; ProcRewardItem shows the rest.
	/// </summary>
	public void AddRewardItemToShow(int level, long score, long gold, List<int> reward_items, List<int> reward_skills)
	{
		m_RewardLevel = level;
		m_RewardScore = score;
		m_RewardGold = gold;
		m_ListRewardSkills.AddRange(reward_skills);

		// Reserving the notification
		foreach (int item in ARPGNetwork.LatestRewardItem)
		{
			// Only a relic whose inventory count is exactly 1, its first copy, gets a
			// notification.
			if (Character01.IsEquipmentRelic(DB, item) && ARPGNetwork.GetInventoryItemCount(item) == 1)
				m_ListRewardRelic.Add(item);
		}
		// Ready the dropping items
		foreach (int item in ARPGNetwork.LatestRewardItem)
		{
			// Non-relic items always drop, while relics drop only for their first copy, matching
			// the notification rule above.
			if (!Character01.IsEquipmentRelic(DB, item) || ARPGNetwork.GetInventoryItemCount(item) == 1)
			{
				// Picks a random point on a ring 4 to 5 units from the avatar, at a random yaw on
				// the horizontal plane.
				Vector3 pos = Avatar.GetPosition() + (4.0f + 1.0f * UnityEngine.Random.value) * (Quaternion.Euler(0.0f, UnityEngine.Random.value * 360.0f, 0.0f) * Vector3.left);
				ARPGDropItem d = ARPGDropItem.Create(DB, item, pos, UnityEngine.Random.value * 1.0f, GetGUIHash("drop_item/template"));
				m_ListRewardItemsDropped.Add(d);
			}
		}

		if (m_RewardLevel > 0)
		{
			SetWidgetImage(GetGUIHash("panel_rewarditem/icon"), "gui/_icon/ui/smile");
			SetWidgetText(GetGUIHash("panel_rewarditem/name"), m_RewardLevel + " Level");
			// Max keeps a later timestamp if one is already set, so the notification shown now is
			// not cut short.
			m_LatestTimeRewardItemNotificated = Mathf.Max(m_LatestTimeRewardItemNotificated, Time.time);
			m_RewardLevel = 0;
			AREffect.CreateInstance("Effects/ftme04/FTME04_Circle11_1shot", Avatar.GetPosition(), Quaternion.identity);
		}
		else if (m_RewardScore > 0)
		{
			SetWidgetImage(GetGUIHash("panel_rewarditem/icon"), "gui/_icon/hd3/stone05_01");
			SetWidgetText(GetGUIHash("panel_rewarditem/name"), m_RewardScore + " pts");
			m_LatestTimeRewardItemNotificated = Mathf.Max(m_LatestTimeRewardItemNotificated, Time.time);
			m_RewardScore = 0;
		}
		else if (m_ListRewardRelic.Count > 0)
		{
			SetWidgetIcon(GetGUIHash("panel_rewarditem/icon"), m_ListRewardRelic[0]);
			SetWidgetDBText(GetGUIHash("panel_rewarditem/name"), m_ListRewardRelic[0], "name" + SceneLobby03.OptionLanguageSurfix);
			m_LatestTimeRewardItemNotificated = Mathf.Max(m_LatestTimeRewardItemNotificated, Time.time);
			m_ListRewardRelic.RemoveAt(0);
		}
		else if (m_ListRewardSkills.Count > 0)
		{
			SetWidgetIcon(GetGUIHash("panel_rewarditem/icon"), m_ListRewardSkills[0]);
			SetWidgetDBText(GetGUIHash("panel_rewarditem/name"), m_ListRewardSkills[0], "name" + SceneLobby03.OptionLanguageSurfix);
			m_LatestTimeRewardItemNotificated = Mathf.Max(m_LatestTimeRewardItemNotificated, Time.time);
			m_ListRewardSkills.RemoveAt(0);
		}
		else if (m_RewardGold > 0)
		{
			SetWidgetImage(GetGUIHash("panel_rewarditem/icon"), "gui/_icon/hd2/diamond_01");
			SetWidgetText(GetGUIHash("panel_rewarditem/name"), m_RewardGold.ToString());
			m_LatestTimeRewardItemNotificated = Mathf.Max(m_LatestTimeRewardItemNotificated, Time.time);
			m_RewardGold = 0;
		}
	}
	/// <summary>
	/// Each pending notification is shown for 3 seconds before the next, in the order score, skill,
	/// relic, gold; level is shown only in AddRewardItemToShow.
	/// </summary>
	void ProcRewardItem()
	{
		float fPeriod = 3.0f;
		// Process reward of item
		float a = (Time.time - m_LatestTimeRewardItemNotificated) / fPeriod;
		if (m_RewardScore > 0 && a > 1f)
		{
			m_LatestTimeRewardItemNotificated = Time.time;
			SetWidgetImage(GetGUIHash("panel_rewarditem/icon"), "gui/_icon/hd3/stone05_01");
			SetWidgetText(GetGUIHash("panel_rewarditem/name"), m_RewardScore + " pts");
			m_RewardScore = 0;
		}
		else if (m_ListRewardSkills.Count > 0 && a > 1f)
		{
			m_LatestTimeRewardItemNotificated = Time.time;
			if (m_ListRewardSkills.Count > 0)
			{
				SetWidgetIcon(GetGUIHash("panel_rewarditem/icon"), m_ListRewardSkills[0]);
				SetWidgetDBText(GetGUIHash("panel_rewarditem/name"), m_ListRewardSkills[0], "name" + SceneLobby03.OptionLanguageSurfix);
				m_ListRewardSkills.RemoveAt(0);
			}
		}
		else if (m_ListRewardRelic.Count > 0 && a > 1f)
		{
			m_LatestTimeRewardItemNotificated = Time.time;
			if (m_ListRewardRelic.Count > 0)
			{
				SetWidgetIcon(GetGUIHash("panel_rewarditem/icon"), m_ListRewardRelic[0]);
				SetWidgetDBText(GetGUIHash("panel_rewarditem/name"), m_ListRewardRelic[0], "name" + SceneLobby03.OptionLanguageSurfix);
				m_ListRewardRelic.RemoveAt(0);
			}
		}
		else if (m_RewardGold > 0 && a > 1f)
		{
			m_LatestTimeRewardItemNotificated = Time.time;
			SetWidgetImage(GetGUIHash("panel_rewarditem/icon"), "gui/_icon/hd2/diamond_01");
			SetWidgetText(GetGUIHash("panel_rewarditem/name"), m_RewardGold.ToString());
			m_RewardGold = 0;
		}
		else if (a <= 1.0f)
		{
			GetGUIHash("panel_rewarditem").transform.localScale = Vector3.one;
			// The panel holds at y = 200 for the first half and then flies up steeply. For
			// example, a = 0.95 gives 0.9^15 ≈ 0.21, about y = 303, and a = 1 gives y = 700.
			GetGUIHash("panel_rewarditem").localPosition = new Vector3(0, 200 + 500 * Mathf.Pow(Mathf.Clamp01(a * 2.0f - 1.0f), 15.0f), 0);
		}
		else
		{
			GetGUIHash("panel_rewarditem").transform.localScale = Vector3.zero;
		}

		// The index advances only when no item is removed, so the element that shifts into slot i
		// is not skipped.
		for (int i = 0; i < m_ListRewardItemsDropped.Count;)
		{
			m_ListRewardItemsDropped[i].Update(Time.deltaTime, Avatar, m_Camera);
			if (m_ListRewardItemsDropped[i].IsFinished())
			{
				m_ListRewardItemsDropped[i].Destroy();
				m_ListRewardItemsDropped.RemoveAt(i);
			}
			else
				i++;
		}
	}
	/// <summary>
	/// Ignored once the stage is finished. Otherwise it records the result, unpauses everything and
	/// starts one of two coroutines.
	/// </summary>
	void SetGameWinOrDefeat(float time, bool win, int achievepercent = 100)
	{
		if (StageGameFinished)
			return;

		Debug.Log("SetGameWinOrDefeat : " + (win ? "Win Game" : "Lose Game"));
		m_TimeStageFinished = time;
		m_StageFinishedWinGame = win;
		m_PortalActivated = false;
		m_StageAchievePercent = achievepercent;

		if (m_OptionGamePaused)
			ResumeGame();
		ARPGTimeScaleManager.SetTimePause(false);
		ARPGTextMesh.ShowImages = true;
		// A loss, or a win on a stage with no portals, ends the stage with rewards and stops the
		// music; a win with portals continues the stage.
		if (!m_StageFinishedWinGame || m_ListPortal.Count <= 0)
		{
			StartCoroutine(SubSequenceGame_FinishAndReward());

			m_JukeBox.Stop();
		}
		else
		{
			Avatar.SetCharacterBattleStance(false);
			StartCoroutine(SubSequenceGame_ContinueStage());
		}
	}
	/// <summary>
	/// Depth-first search over stages linked by portals. stage_proceeded_list records each visited
	/// stage once, which stops cycles.
	/// </summary>
	void FindNextQuestRecursive(int stage_classid, ref List<int> quest_list, ref List<int> stage_proceeded_list)
	{
		if (stage_classid <= 0 || !DB.IsExist(stage_classid))
			return;

		// already proceeded
		if (stage_proceeded_list.Contains(stage_classid))
			return;
		stage_proceeded_list.Add(stage_classid);

		// 1) completed quest list first
		int[] cq_list = DB.GetDBMultiInteger(stage_classid, "quest_completed", ";");
		// Adds the first entry that is a dungeon or is not yet completed, then returns, so portals
		// are searched only when all listed quests are done.
		if (cq_list != null)
		foreach (int cq in cq_list)
		{
			bool bDungeon = (DB.GetDBInteger(cq, "dungeon") != 0);
			if (!bDungeon && ARPGNetwork.IsQuestCompleted(cq))
				continue;
			
			quest_list.Add(cq); return;
		}

		// 2) portal list in stage next
		List<int> portal_list = new List<int>();
		// Reads the fields portal1 to portal5. Each ';' list is taken in pairs, and only the first
		// value of each pair is a portal stage ID.
		for (int k = 0; k < 5; ++k)
		{
			int[] list = DB.GetDBMultiInteger(stage_classid, "portal" + (k + 1), ";");
			for (int l = 0; list != null && l < list.Length; l += 2)
				portal_list.Add(list[l]);
		}
		for (int i = 0; i < portal_list.Count; ++i)
		{
			int portal_classid = portal_list[i];
			if (portal_classid <= 0 || !DB.IsExist(portal_classid))
				continue;

			int lev = 0;
			// A portal stage entered by quest without a level entry is added as a quest. One
			// entered by both quest and level is searched recursively, and other portals are
			// skipped.
			if (ARPGStagePortalInfo.IsStageEntryWithQuest(DB, portal_classid) && !ARPGStagePortalInfo.IsStageEntryWithLevel(DB, portal_classid, out lev))
				quest_list.Add(portal_classid);
			else if (ARPGStagePortalInfo.IsStageEntryWithQuest(DB, portal_classid) && ARPGStagePortalInfo.IsStageEntryWithLevel(DB, portal_classid, out lev))
				FindNextQuestRecursive(portal_classid, ref quest_list, ref stage_proceeded_list);
		}
	}
	/// <summary>
	/// Searches from the current stage. Both lists come back sorted, and the stage list holds every
	/// stage visited.
	/// </summary>
	void FindQuest(out List<int> result_stage_list, out List<int> result_quest_list)
	{
		List<int> stage_list = new List<int>();
		List<int> quest_list = new List<int>();

		FindNextQuestRecursive(StageClassID, ref quest_list, ref stage_list);

		stage_list.Sort();
		quest_list.Sort();
		result_stage_list = stage_list;
		result_quest_list = quest_list;
	}
	/// <summary>
	/// Returns this stage when it has a quest-completed field and its quest is still open. It also
	/// returns each dungeon or siege portal that passes both the level and the quest entry checks,
	/// without recursing.
	/// </summary>
	public List<int> FindAvailableLinkedMissionInStage(int stage_classid)
	{
		List<int> result_list = new List<int>();

		if (DB.GetDBInteger(stage_classid, "quest_completed") > 0 && !ARPGNetwork.IsQuestCompleted(stage_classid))
			result_list.Add(stage_classid);

		for (int k = 0; k < 5; ++k)
		{
			int[] list = DB.GetDBMultiInteger(stage_classid, "portal" + (k + 1), ";");
			for (int l = 0; list != null && l < list.Length; l += 2)
			{
				int portal_classid = list[l];
				
				bool bDungeon = (DB.GetDBInteger(portal_classid, "dungeon") != 0);
				bool bSiege = (DB.GetDBInteger(portal_classid, "siege") != 0);
				
				if (bDungeon || bSiege)
				{
					int lev = 0;
					if (ARPGStagePortalInfo.IsStageEntryWithLevel(DB, portal_classid, out lev)
					 && ARPGStagePortalInfo.IsStageEntryWithQuest(DB, portal_classid))
					 	result_list.Add(portal_classid);
				}
			}
		}
		
		return result_list;
	}
}
