/*
 * Lobby helpers for this scene class. They drive a talk box with a speaker name, portrait and
 * typewriter-clipped text, and a queue of achievement pop-ups that ProcAchievement shows one per
 * six-second slide. They also place 3D lobby models under named anchor transforms and use an
 * off-screen UI camera to render hero and item models into GUI rectangles during Repaint. Pending
 * passive-skill upgrades and item sales are held in two dictionaries. Most lookups read the DB
 * table by class id with the current language suffix. StartNewStage saves lobby choices to
 * PlayerPrefs and starts LoadGameScene, which waits on the network and a license check before
 * restarting the game process.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public partial class SceneLobby03 : MonoBehaviour {
	/// <summary>
	/// Returns early only when hiding a box that is already hidden. Passing the literal text "null"
	/// (any case) keeps every widget active but scales the background, box, skip button, text and
	/// name to zero, leaving only the portrait. OnButtonToLobby swaps which of the two talk buttons
	/// has full scale. Visibility is set by scale, not by SetActive.
	/// </summary>
	public void ShowTalkBox(bool bShow, int classid, string text="null", int text_length=100000, bool OnButtonToLobby=false) {
		if( !m_TalkBoxVisible && !bShow )
			return;
		m_TalkBoxVisible = bShow;

		var widgetTalk = PopupUIScene("talk_waiting", bShow);
		Transform trBG = FindWidget<Transform>(widgetTalk, "panel_bg");
		trBG.gameObject.SetActive(true);
		trBG.localScale = (text.ToLower() == "null")? Vector3.zero : Vector3.one;
		Transform trTalkBox = FindWidget<Transform>(widgetTalk, "panel_talkbox");
		trTalkBox.gameObject.SetActive(true);
		trTalkBox.localScale = (text.ToLower() == "null")? Vector3.zero : Vector3.one;

		// button
		Transform trBtn = FindWidget<Transform>(widgetTalk, "btn_talkbox");
		trBtn.gameObject.SetActive(true);
		trBtn.localScale = OnButtonToLobby? Vector3.zero : Vector3.one;
		Transform trBtnToLobby = FindWidget<Transform>(widgetTalk, "btn_talkbox_lobby");
		trBtnToLobby.gameObject.SetActive(true);
		trBtnToLobby.localScale = OnButtonToLobby? Vector3.one : Vector3.zero;
		Transform btnNext = FindWidget<Transform>(widgetTalk, "btn_talk_skip");
		btnNext.gameObject.SetActive(true);
		btnNext.localScale = (text.ToLower() == "null")? Vector3.zero : Vector3.one;


		Text textTalk = FindWidget<Text>(widgetTalk, "text_talk");
		textTalk.gameObject.SetActive(true);
		// text_length lets a caller reveal text gradually. With "Hello" and text_length 3 the
		// label shows "Hel"; lengths past the end are clamped to the whole string.
		textTalk.text = (text != null)? text.Substring(0, Mathf.Min(text_length, text.Length)) : string.Empty; //substring : for typewriter
		textTalk.transform.localScale = (text.ToLower() == "null")? Vector3.zero : Vector3.one;

		Text textName = FindWidget<Text>(widgetTalk, "text_name");
		textName.gameObject.SetActive(true);
		// The name comes from the speaker's class row with the language suffix. A missing entry
		// becomes empty, and the label is reassigned only when it differs.
		string strName = DB.GetDBString(classid, "name"+OptionLanguageSurfix);
		if( strName == null ) strName = string.Empty;
		textName.text = (strName != null && string.Compare(strName, textName.text) != 0)? strName : textName.text;
		textName.transform.localScale = (text.ToLower() == "null")? Vector3.zero : Vector3.one;

		// Portraits are named image_30001 to image_30050, and any that is absent is skipped. One
		// found is scaled up only while the box is shown and its number equals the class's
		// illust_id or the class id itself; all others get zero scale.
		for( int n=30001; n <= 30050; n ++ ) {
			Transform trSprite = FindWidget<Transform>(widgetTalk, "image_"+n);
			if( trSprite == null ) continue;
			trSprite.gameObject.SetActive(true);
			bool bMatch = (DB.GetDBInteger(classid, "illust_id") == n) || (classid == n);
			trSprite.localScale = (bShow && bMatch)? Vector3.one : Vector3.zero;
		}
	}
	/// <summary>
	/// Scans ids 307001 to 307099 for a row whose name equals the given string. If several match,
	/// the last one wins. Null, empty or unmatched names give -1.
	/// </summary>
	public int GetDBAchievementID(string name) {
		int id = -1;
		if( string.IsNullOrEmpty(name) )
			return id;
		for( int n=307001; n < 307100; n ++ ) {
			string text = DB.GetDBString(n, "name");
			if( !string.IsNullOrEmpty(text) && name.CompareTo(text)==0 ) {
				id = n;
			}
		}
		return id;
	}
	/// <summary>
	/// Resolves the stage's leaderboard name through the achievement table, then returns that row's
	/// localized text. When nothing matches, the lookup uses id -1.
	/// </summary>
	public string GetDBLeaderboardID(int stage_classid) {
		int id = GetDBAchievementID(DB.GetDBString(stage_classid, "leaderboard_timeattack_finish"));
		return DB.GetDBString(id, "text"+OptionLanguageSurfix);
	}
	/// <summary>
	/// Queues a name for ProcAchievement, ignoring names already waiting.
	/// </summary>
	public void AddAchievementToShow(string name) {
		if( !m_ListAchievementNotify.Contains(name) ) {
			m_ListAchievementNotify.Add(name);
		}
	}
	/// <summary>
	/// passTime is the fraction of a six-second window since the last shown notification. Inside
	/// the window the panel slides: fac1 rises only in the second half and fac2 only in the first,
	/// each sharpened by power 15. So y is -650 at the start and end, and both factors are 0 at
	/// passTime 0.5, giving -150. After the window the panel hides and the next queued name is
	/// taken; an unknown name is dropped without restarting the timer.
	/// </summary>
	void ProcAchievement() {
		float passTime = (ARUtil.Seconds - m_LatestTimeAchiementNotificated) / 6f;
		if( passTime <= 1.0f ) {
			var widgetAchieve = PopupUIScene("panel_achievement", true);
			float fac1 = Mathf.Pow(Mathf.Clamp01(passTime*2f-1f), 15f);
			float fac2 = Mathf.Pow(Mathf.Clamp01((1f-passTime)*2f-1f), 15f);
			widgetAchieve.localPosition = new Vector3(0,-150 - 500*Mathf.Max(fac2,fac1),0);
		}
		else {
			var widgetAchieve = PopupUIScene("panel_achievement", false);
			if( m_ListAchievementNotify.Count > 0 ) {
				PlaySoundClip("tazo/S_royal_beat");
				int achieveID = GetDBAchievementID(m_ListAchievementNotify[0]);
				if( achieveID > 0 ) {
					ChangeWidgetDBText(FindWidget<Transform>(widgetAchieve, "name"), achieveID, "text"+OptionLanguageSurfix);
					// Description rows sit 1000 ids above their achievement rows, so 307005 reads
					// 308005.
					ChangeWidgetDBText(FindWidget<Transform>(widgetAchieve, "description"), achieveID+1000, "text"+OptionLanguageSurfix);
					m_LatestTimeAchiementNotificated = ARUtil.Seconds;
				}
				m_ListAchievementNotify.RemoveAt(0);
			}
		}
	}
	/// <summary>
	/// Assumes ten stages per world: world 2, stage 3 gives (2-1)*10+3 = 13.
	/// </summary>
	int GetStageCount(int stage_classid) {
		int nworld = DB.GetDBInteger(stage_classid, "worldnumber");
		int nstage = DB.GetDBInteger(stage_classid, "stagenumber");
		return (nworld-1)*10 + nstage;
	}
	void GotoReviewApp() {
		Application.OpenURL("market://details?id=com.example.lobbygame");
	}
	/// <summary>
	/// Does nothing when sound is off or there is no camera object; clips play through the camera's
	/// AudioSource.
	/// </summary>
	void PlaySoundClip(string name, float vol=1) {
		if( !OptionUseSound || m_CameraObject == null )
			return;
		ARSound.Play(m_CameraObject.GetComponent<AudioSource>(), name, vol);
	}
	/// <summary>
	/// A language stored under the LANGUAGE pref overrides the device language. Without force,
	/// nothing is redone when the language is unchanged. Otherwise every managed text widget under
	/// the canvas, inactive ones included, reloads its string.
	/// </summary>
	void ReassembleLanguage(bool force=false) {
		SystemLanguage language_sys = PlayerPrefs.HasKey("LANGUAGE")? 
									 (SystemLanguage)PlayerPrefs.GetInt("LANGUAGE") : Application.systemLanguage;
		if( !force && OptionLanguage == language_sys )
			return;
		OptionLanguage = language_sys;
		ARPGManagedTextID[] widgets = m_Canvas.GetComponentsInChildren<ARPGManagedTextID>(true);
		foreach( var widget in widgets ) {
			widget.ReplaceText(DB, language_sys);
		}
	}
	/// <summary>
	/// StageIndex and StageClassID both receive the selected stage; the two party heroes are stored
	/// by class id.
	/// </summary>
	public void SaveLobbyDataToPrefab() {
		PlayerPrefs.SetInt("StageIndex", m_SelectedStage);
		PlayerPrefs.SetInt("Hero1ClassID", ARPGNetwork.GetPartyHero(0));
		PlayerPrefs.SetInt("Hero2ClassID", ARPGNetwork.GetPartyHero(1));
		PlayerPrefs.SetInt("StageClassID", m_SelectedStage);
	}
	/// <summary>
	/// Empties the anchor of every child first. A class id of 10000 or less stops there and returns
	/// null, which is how ReassembleLobbyCharacter clears slots.
	/// </summary>
	GameObject Lobby3DModifyCharacter(string posname, int classid, int weaponid) {
		Transform posT = FindTransform(m_LobbyAssemble.transform, posname);
		List<GameObject> destroyList = new List<GameObject>();
		for( int i=0; i < posT.childCount; i ++ ) {
			destroyList.Add(posT.GetChild(i).gameObject);
		}
		foreach( var obj in destroyList ) {
			Object.Destroy(obj);
		}
		if( classid <= 10000 )
			return null;
		ARMaterialSwap character = Character01.CreateCharacter(
			ARPGObjectManager.GetManager().GetOriginalModel((string)DB.GetDBValue(classid, "model_id")),
			name
		);
		// Scale and rotation are captured before parenting, so the model keeps its own size and
		// its rotation is combined with the anchor's.
		Vector3 charscale = character.transform.localScale;
		Quaternion rotation = character.transform.rotation;
		character.transform.parent = posT;
		character.transform.localPosition = Vector3.zero;
		character.transform.rotation = rotation * character.transform.parent.rotation;
		character.transform.localScale = charscale;
		string shadow_name = (string)DB.GetDBValue(classid, "shadow_id");
		GameObject objectShadow = null;
		// A shadow is added only when the class row names one; it sits at the anchor's origin with
		// its own scale.
		if( shadow_name != null && shadow_name.Length > 0 ) {
			objectShadow = Object.Instantiate<GameObject>(ARPGObjectManager.GetManager().GetOriginalModel(shadow_name));
		}
		if( objectShadow != null ) {
			Vector3 shadowscale = objectShadow.transform.localScale;
			objectShadow.transform.parent = posT;
			objectShadow.transform.localPosition = Vector3.zero;
			objectShadow.transform.localScale = shadowscale;
		}
		ARPGObjectManager.GetManager().SwapWeapon(character.transform, DB, weaponid, false);
		character.gameObject.GetComponent<Animation>().Play();
		// The object is renamed to its class id after creation.
		character.gameObject.name = "" + classid;
		return character.gameObject;
	}
	/// <summary>
	/// Hiding empties all six anchors chpos0 to chpos5. Showing sets the ambient light and fills
	/// only chpos0 and chpos1 with the two party heroes and their equipped weapons.
	/// </summary>
	void ReassembleLobbyCharacter(bool bShow) {
		m_Lobby3DBGVisible = bShow;
		if( m_Lobby3DBG != null ) {
			m_Lobby3DBG.SetActive(bShow);
		}
		if( !bShow ) {
			Lobby3DModifyCharacter("chpos0", 0, 0);
			Lobby3DModifyCharacter("chpos1", 0, 0);
			Lobby3DModifyCharacter("chpos2", 0, 0);
			Lobby3DModifyCharacter("chpos3", 0, 0);
			Lobby3DModifyCharacter("chpos4", 0, 0);
			Lobby3DModifyCharacter("chpos5", 0, 0);
			return;
		}
		RenderSettings.ambientLight = m_AmbientColor;
		Lobby3DModifyCharacter("chpos0", ARPGNetwork.GetPartyHero(0), ARPGNetwork.GetCharacterEquip(ARPGNetwork.GetPartyHero(0), ARPGNetwork.EQUIPMENT.WEAPON));
		Lobby3DModifyCharacter("chpos1", ARPGNetwork.GetPartyHero(1), ARPGNetwork.GetCharacterEquip(ARPGNetwork.GetPartyHero(1), ARPGNetwork.EQUIPMENT.WEAPON));
	}
	/// <summary>
	/// Returns null when the anchor is missing or classid is 0 or less. scale_base is read as a
	/// percentage and multiplied by scale: scale_base 80 with scale 2 gives 1.6.
	/// </summary>
	GameObject GetAssembledCharacter(string dummy_name, int classid, float scale) {
		Transform posT = FindTransform(m_LobbyAssemble.transform, dummy_name);
		if( posT == null ) {
			Debug.Log("no p1 object : "+dummy_name);
			return null;
		}
		if( classid <= 0 )
			return null;
		posT.gameObject.SetActive(true);
		float base_scale = DB.GetDBNumber(classid, "scale_base")*0.01f;
		GameObject obj = Object.Instantiate<GameObject>(ARPGObjectManager.GetManager().GetOriginalModel((string)DB.GetDBValue(classid, "model_id")));
		Transform trchar = obj.transform;
		trchar.parent = posT;
		trchar.localPosition = Vector3.zero;
		trchar.localScale = base_scale * new Vector3(scale, scale, scale);
		return obj;
	}
	/// <summary>
	/// Uses one fixed shadow model, lowered by 0.1 and tilted 20 degrees about X. Its size
	/// multiplies both percentages: scale_base 100, scale_shadow 50 and scale 1 give 0.5.
	/// </summary>
	GameObject GetAssembledCharacterShadow(string dummy_name, int classid, float scale) {
		Transform posT = FindTransform(m_LobbyAssemble.transform, dummy_name);
		if( classid <= 0 )
			return null;
		float base_scale   = DB.GetDBNumber(classid, "scale_base")*0.01f;
		float shadow_scale = DB.GetDBNumber(classid, "scale_shadow")*0.01f;
		GameObject objectShadow = Object.Instantiate<GameObject>(ARPGObjectManager.GetManager().GetOriginalModel("models/shadow/genshadow01"));
		Transform trshadow = objectShadow.transform;
		trshadow.parent = posT;
		trshadow.localPosition = new Vector3(0f,-0.1f, 0f);
		trshadow.localScale = base_scale*shadow_scale * new Vector3(scale, scale, scale);
		trshadow.rotation = trshadow.rotation * Quaternion.Euler(20f, 0f, 0f);
		return objectShadow;
	}
	/// <summary>
	/// Linear search with Equals; a null or empty array gives false.
	/// </summary>
	static bool Contains<T>(T[] list, T item) {
		if( list == null || list.Length <= 0 )
			return false;
		foreach( var t in list ) {
			if( t.Equals(item) ) {
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Converts a canvas RectTransform into a top-left-origin screen rectangle. The size is
	/// multiplied by the canvas scale factor, the center's screen point is shifted by half the
	/// size, and y is flipped against Screen.height.
	/// </summary>
	void UpdateUI3DCameraView(RectTransform rtr) {
		if( rtr == null )
			return;
		Vector2 sz = m_Canvas.scaleFactor * rtr.sizeDelta;
		Vector2 pos = RectTransformUtility.WorldToScreenPoint(m_Canvas.worldCamera, rtr.position);
		m_UI3DCameraRect = new Rect(pos.x - 0.5f*sz.x, Screen.height - pos.y - 0.5f*sz.y, sz.x, sz.y);
	}
	/// <summary>
	/// Finds a model by name anywhere under the UI camera, or returns null.
	/// </summary>
	GameObject UI3DCameraGetCharacter(string name) {
		GameObject camera_obj = m_UI3DCamera.gameObject;
		if( camera_obj == null )
			return null;
		Transform obj = FindTransform(camera_obj.transform, name);
		return (obj != null)? obj.gameObject : null;
	}
	/// <summary>
	/// Destroys any existing child with the same name before creating the new model. Big characters
	/// get half their base scale. Renderers start disabled unless bVisible is set;
	/// UI3DCameraShowCharacters switches them per render.
	/// </summary>
	GameObject UI3DCameraModifyCharacter(string name, int classid, int weapon_classid=0, bool bVisible=false) {
		GameObject camera_obj = m_UI3DCamera.gameObject;
		if( camera_obj == null )
			return null;
		Transform previous = FindTransform(camera_obj.transform, name);
		if( previous != null) {
			Destroy(previous.gameObject);
		}
		GameObject original = ARPGObjectManager.GetManager().GetOriginalModel(DB.GetDBString(classid, "model_id"));
		ARMaterialSwap instant = Character01.CreateCharacter(original, name);
		instant.transform.parent = camera_obj.transform;
		Character01.CHARSIZE cs = DB.GetDBEnum<Character01.CHARSIZE>(classid, "char_size");
		float base_scale = DB.GetDBNumber(classid, "scale_base")*0.01f;
		instant.transform.localScale = (cs == Character01.CHARSIZE.big)? 0.5f*base_scale*Vector3.one : base_scale*Vector3.one;
		instant.gameObject.SetActive(true);
		if( weapon_classid > 0 ) {
			ARPGObjectManager.GetManager().SwapWeapon(instant.transform, DB, weapon_classid, false);
		}
		Renderer[] chren = instant.gameObject.GetComponentsInChildren<Renderer>(true);
		for( int i=0; i < chren.Length; i ++ )
			chren[i].enabled = bVisible;
		instant.gameObject.GetComponent<Animation>().Play();
		return instant.gameObject;
	}
	/// <summary>
	/// Enables renderers only on children whose names are in char_list; null hides them all.
	/// Children carrying a Light are skipped. Hidden models have their rotation reset to zero.
	/// </summary>
	void UI3DCameraShowCharacters(List<string> char_list=null) {
		GameObject camera_obj = m_UI3DCamera.gameObject;
		if( camera_obj == null )
			return;
		for( int i=0; i < camera_obj.transform.childCount; i ++ ) {
			bool bShow = (char_list!=null) && char_list.Contains(camera_obj.transform.GetChild(i).name);
			GameObject obj = camera_obj.transform.GetChild(i).gameObject;
			if( obj == null || obj.GetComponent<Light>() != null )
				continue;
			Renderer[] chren = obj.GetComponentsInChildren<Renderer>(true);
			for( int j=0; j < chren.Length; j ++ ) {
				chren[j].enabled = bShow;
			}
			if( !bShow ) {
				obj.transform.rotation = Quaternion.Euler(0, 0, 0);
			}
		}
	}
	/// <summary>
	/// Works only during the Repaint event. fac moves the two heroes along swapped arcs: at fac 0,
	/// hero1 is at x -0.2, z 20 and hero2 at x 1.0, z 23, and at fac 1 they trade places. The sine
	/// term pushes them apart most at fac 0.5. rotation1 and rotation2 are added to the current yaw
	/// on every call. The camera is enabled only for the manual Render and switched off right
	/// after.
	/// </summary>
	void UI3DCameraRenderHero(string object_name1, string object_name2, float fac, float rotation1, float rotation2, Rect guide, float offsetX=0, float offsetY=0) {
		if( !Event.current.type.Equals(EventType.Repaint) )
			return;
		List<string> listShow = new List<string>();
		listShow.Add(object_name1);
		listShow.Add(object_name2);
		UI3DCameraShowCharacters(listShow);
		GameObject hero1 = UI3DCameraGetCharacter(object_name1);
		GameObject hero2 = UI3DCameraGetCharacter(object_name2);
		if( hero1 != null ) {
			if( !hero1.activeSelf ) {
				hero1.SetActive(true);
			}
			hero1.transform.localPosition = new Vector3(1.2f*fac+ 1.0f*Mathf.Sin(fac*Mathf.PI) - 0.2f, -2, 20f + 3f*fac);
			hero1.transform.localRotation = Quaternion.Euler(0, hero1.transform.localRotation.eulerAngles.y+rotation1, 0);
		}
		if( hero2 != null ) {
			if( !hero2.activeSelf ) {
				hero2.SetActive(true);
			}
			hero2.transform.localPosition = new Vector3(1.2f*(1f-fac) - 1.0f*Mathf.Sin(fac*Mathf.PI) - 0.2f, -2, 20f + 3f*(1f-fac));
			hero2.transform.localRotation = Quaternion.Euler(0, hero2.transform.localRotation.eulerAngles.y+rotation2, 0);
		}
		m_UI3DCamera.enabled = true;
		Rect cam_guide = guide;
		// guide uses top-left GUI coordinates, but pixelRect has a bottom-left origin, so y is
		// flipped. With screen height 1080, y 100 and height 200, the result is 780.
		cam_guide.y = Screen.height - cam_guide.y - cam_guide.height;
		m_UI3DCamera.pixelRect = cam_guide;
		m_UI3DCamera.Render();
		m_UI3DCamera.enabled = false;
	}
	/// <summary>
	/// Empty names are left out of the visible set. The hero snaps to the effect's charpos child
	/// when there is one; otherwise it sits at z 20-3*fac. The hero grows as 0.5*fac*scale, while
	/// the effect shrinks from 1 to 0.5 and moves from z 23 to 20. screensize is used as the pixel
	/// rect without flipping.
	/// </summary>
	void UI3DCameraRenderItem(string hero_name, string effect_name, float fac, float scale, Rect screensize, float offsetX=0, float offsetY=0) {
		if( !Event.current.type.Equals(EventType.Repaint) )
			return;
		List<string> listShow = new List<string>();
		if( hero_name.Length > 0 )
			listShow.Add(hero_name);
		if( effect_name.Length > 0 )
			listShow.Add(effect_name);
		UI3DCameraShowCharacters(listShow);
		GameObject hero = UI3DCameraGetCharacter(hero_name);
		GameObject effect = UI3DCameraGetCharacter(effect_name);
		Transform pos = null;
		if( null != hero ) {
			if( null != effect ) {
				pos = FindTransform(effect.transform, "charpos");
			}
			if( null != pos ) {
				hero.transform.position = pos.position;
			} else {
				hero.transform.localPosition = new Vector3(0, 0, 20f - 3f*fac);
			}
			hero.transform.localScale = scale * new Vector3(0.5f*fac, 0.5f*fac, 0.5f*fac);
		}
		if( null != effect ) {
			effect.transform.localPosition = new Vector3(0, 0, 20f + 3f*(1f-fac));
			effect.transform.localScale = new Vector3(1f-0.5f*fac, 1f-0.5f*fac, 1f-0.5f*fac);
		}
		m_UI3DCamera.enabled = true;
		m_UI3DCamera.pixelRect = screensize;
		m_UI3DCamera.Render();
		m_UI3DCamera.enabled = false;
	}
	void ResetPassiveSkillUpgrade_ForUI() {
		m_PassiveSkillUIBuffer.Clear();
	}
	Dictionary<int, int> GetPassiveSkillDictionary_ForUI() {
		return m_PassiveSkillUIBuffer;
	}
	/// <summary>
	/// The level shown in the UI is the stored level plus upgrades pending in the buffer.
	/// </summary>
	int GetPassiveSkillLevel_ForUI(int char_classid, int skillID) {
		int base_cnt = ARPGNetwork.GetCharacterPassiveSkillLevel(char_classid, skillID);
		int buffer_cnt = m_PassiveSkillUIBuffer.ContainsKey(skillID)? m_PassiveSkillUIBuffer[skillID] : 0;
		return base_cnt + buffer_cnt;
	}
	/// <summary>
	/// Each pending step costs its level times the skill's value. Current level 2 with 2 pending
	/// and value 10 gives 2*10 + 3*10 = 50.
	/// </summary>
	int GetSpentMoneyToUpgradePassiveSkill_ForUI(int char_classid) {
		int total_spent_money = 0;
		foreach( int skillid in m_PassiveSkillUIBuffer.Keys ) {
			int value = DB.GetDBInteger(skillid, "value");
			for( int lv=0; lv < m_PassiveSkillUIBuffer[skillid]; lv ++ ) {
				int level = ARPGNetwork.GetCharacterPassiveSkillLevel(char_classid, skillid) + lv;
				total_spent_money += level * value;
			}
		}
		return total_spent_money;
	}
	/// <summary>
	/// Adds one pending level only if the skill is below max_level and silver covers the next step
	/// plus everything already pending. With level 4 shown, value 10 and 50 pending, it needs 90
	/// silver. A refused add changes nothing.
	/// </summary>
	void AddPassiveSkillUpgrade_ForUI(int char_classid, int skillID) {
		int max_level = DB.GetDBInteger(skillID, "max_level");
		if( GetPassiveSkillLevel_ForUI(char_classid, skillID) >= max_level ) {
			return;
		}
		int total_spent_money = GetSpentMoneyToUpgradePassiveSkill_ForUI(char_classid);
		int value = DB.GetDBInteger(skillID, "value");
		int next_cost = GetPassiveSkillLevel_ForUI(char_classid, skillID) * value;
		if( ARPGNetwork.MoneySilver >= next_cost + total_spent_money ) {
			if( m_PassiveSkillUIBuffer.ContainsKey(skillID) ) {
				m_PassiveSkillUIBuffer[skillID] ++;
			} else {
				m_PassiveSkillUIBuffer.Add(skillID, 1);
			}
		}
	}

	void ResetItemSellBuffer_ForUI() {
		m_ItemTrunkUIBuffer.Clear();
	}
	Dictionary<int, int> GetItemSellBuffer_ForUI() {
		return m_ItemTrunkUIBuffer;
	}
	/// <summary>
	/// The count left after subtracting units already marked for sale.
	/// </summary>
	int GetItemCount_ForUI(int item_classid) {
		int base_cnt = ARPGNetwork.GetInventoryItemCount(item_classid);
		int buffer_cnt = m_ItemTrunkUIBuffer.ContainsKey(item_classid)? m_ItemTrunkUIBuffer[item_classid] : 0;
		return base_cnt - buffer_cnt;
	}
	/// <summary>
	/// Each unit sells for value times grade: 3 units of value 5 and grade 2 give 30.
	/// </summary>
	int GetItemSellMoney_ForUI() {
		int money = 0;
		foreach( int item_classid in m_ItemTrunkUIBuffer.Keys ) {
			int grade = DB.GetDBInteger(item_classid, "grade");
			int value = DB.GetDBInteger(item_classid, "value");
			money += m_ItemTrunkUIBuffer[item_classid] * value * grade;
		}
		return money;
	}
	/// <summary>
	/// Marks one more unit only while some remain unmarked, so this method cannot mark more than
	/// are held.
	/// </summary>
	void AddItemSell_ForUI(int item_classid) {
		if( GetItemCount_ForUI(item_classid) <= 0 ) {
			return;
		}
		if( m_ItemTrunkUIBuffer.ContainsKey(item_classid) ) {
			m_ItemTrunkUIBuffer[item_classid] ++;
		} else {
			m_ItemTrunkUIBuffer.Add(item_classid, 1);
		}
	}
	/// <summary>
	/// Counts items of the same equipment part. It adds one for each class in equip_class whose
	/// equipped item in that part has that part type, plus the unmarked count of each inventory
	/// entry of that part.
	/// </summary>
	int GetItemCount_InPartType(int item_classid) {
		ARPGNetwork.EQUIPMENT part = Character01.GetEquipType(DB, item_classid);
		int[] upgrade_source_item_classids = DB.GetDBMultiInteger(item_classid, "equip_class", ";");
		int count = 0;
		for( int i=0; i < upgrade_source_item_classids.Length; i ++ ) {
			int equipped_item = ARPGNetwork.GetCharacterEquip(upgrade_source_item_classids[i], part);
			if( Character01.GetEquipType(DB, equipped_item) == part ) {
				count ++;
			}
		}
		for( int i=0; i < ARPGNetwork.InventoryItemList.Count; i ++ ) {
			if( Character01.GetEquipType(DB, ARPGNetwork.InventoryItemList[i]) == part ) {
				count += GetItemCount_ForUI(ARPGNetwork.InventoryItemList[i]);
			}
		}
		return count;
	}

	/// <summary>
	/// A non-negative argument replaces the selection. With no argument, a selection missing from
	/// DB sends the UI to splash2 instead of loading; an explicit id is not checked.
	/// </summary>
	public void StartNewStage(int selected_stageid=-1) {
		if( selected_stageid >= 0 )
			m_SelectedStage = selected_stageid;
		int stageid = m_SelectedStage;
		if( selected_stageid < 0 && !DB.IsExist(stageid) ) {
			ResetUIScene("splash2");
			return;
		}
		SaveLobbyDataToPrefab();
		StartCoroutine(LoadGameScene());
	}
	/// <summary>
	/// m_LoadingStarted stops a second run from starting while one is in progress. The coroutine
	/// sends the new-stage packet and yields each frame until the network is idle.
	/// </summary>
	System.Collections.IEnumerator LoadGameScene() {
		if( !m_LoadingStarted ) {
			m_LoadingStarted = true;
			ARFadeScreen.Grab(m_CameraObject);
			int stage_id = m_SelectedStage;
			ARPGNetwork.SendPacket_NewStage(stage_id);
			Handheld.StartActivityIndicator();
			while( ARPGNetwork.IsNetworkBusy ) yield return null;
			//for anti-piracy
			if( !CheckAndroidLVL.IsValidated ) {
				// When not yet validated, a license check is started if the component exists and
				// is awaited for up to 10 seconds. Stages above 111010 then stop on a warning
				// screen, while lower ids continue.
				CheckAndroidLVL lvl = gameObject.GetComponent<CheckAndroidLVL>();
				if( lvl != null ) {
					lvl.TryLVLCheck();
				}
				float timeStart = Time.time;
				while( CheckAndroidLVL.IsBusy && Time.time < timeStart+10f ) yield return null;
				if( stage_id > 111010 && !CheckAndroidLVL.IsValidated ) {
					ChangeUIScene("warning_licensing_failed", true, true);
					yield break;
				}
			}
			Handheld.StopActivityIndicator();
			// A failed packet returns to the previous UI scene. Otherwise, a prologue plays for a
			// fixed 12 seconds if the stage defines one. Then the lobby music stops, memory is
			// collected, the game process restarts and the lobby models are removed.
			if( !ARPGNetwork.LatestPacketIsSucceeded ) {
				ReturnUIScene();
			} else {
				CloseUIScene();
				if( !string.IsNullOrEmpty(DB.GetDBString(stage_id, "prologue")) ) {
					float timeStart = ARUtil.Seconds;
					PopupUIScene("prologue_cutscene_UI", true);
					while( ARUtil.Seconds - timeStart < 12f ) yield return null;
				}
				yield return null;
				m_JukeBox.Stop();
				System.GC.Collect();
				m_Process01.gameObject.SetActive(true);
				m_Process01.Restart();
				ReassembleLobbyCharacter(false);
				yield return null;
				PopupUIScene("prologue_cutscene_UI", false);
			}
			// Both branches fade in over one second and clear the flag so another load can start.
			ARFadeScreen.SetFadeTime(Time.time, 1f);
			m_LoadingStarted = false;
			Handheld.StopActivityIndicator();
		}
	}
}
