using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public partial class SceneLobby03 : MonoBehaviour
{
	private IEnumerator ShowWindow_splash2()
	{
		GameObject error = GameObject.Find("pro_pop_UI/splash2");
		if (error != null)
		{
			Transform	trpanel		= FindTransform(error.transform, "Notice");
			trpanel.localScale		= m_TextNotice.Length > 5 ? Vector3.one : Vector3.zero;
			
			Transform	tr			= FindTransform(error.transform, "NoticeText");
			Text		text		= tr.GetComponent<Text>();
			text.text				= m_TextNotice;
			
			Transform	stpanel		= FindTransform(error.transform, "panel_title");
			Transform	st_text		= FindTransform(error.transform, "subtitle_text");
			string		subtitle	= DB.GetDBString(300001, "text" + OptionLanguageSurfix);
			stpanel.localScale		= subtitle != null && subtitle.Length > 0 ? 2.5f * Vector3.one : Vector3.zero;
			st_text.GetComponent<Text>().text = subtitle != null ? subtitle : string.Empty;
		}

		m_AppVersion = "Rev. " + ARPGNetwork.ReadVersion();

		if (m_JukeBox.isPlaying == false)
			m_JukeBox.loop = true;

		RectTransform		gamecenter		= FindWidget<RectTransform>("btn_gamecenter");
		gamecenter.localScale				= Vector3.zero;
		
		ReassembleLobbyCharacter(false);

		RectTransform		rtr				= FindWidget<RectTransform>("btn_list");
		RectTransform		rtr2			= FindWidget<RectTransform>("Notice");
		rtr.gameObject.SetActive(false);
		rtr2.gameObject.SetActive(false);

		ShowWaitingPanel(true);
		while (ARPGNetwork.IsNetworkBusy || m_DownloadingPacket)
			yield return null;
		ShowWaitingPanel(false);

		rtr.gameObject.SetActive(true);
		rtr2.gameObject.SetActive(true);
		yield return null;
	}
	private IEnumerator TouchWindow_splash2()
	{
		if (m_ButtonInputLatest.name == "Notice" && !Application.isEditor)
		{

		}
		if (!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_continue")
		{
			if (!m_DownloadedSuccessfully)
			{
				UnityEngine.SceneManagement.SceneManager.LoadScene(0);
			}
			else if (ARPGNetwork.IsQuestCompleted(111500) || ARPGNetwork.IsQuestCompleted(111510))
			{
				StartNewStage(DB.IsExist(ARPGNetwork.StageLatestTown) ? ARPGNetwork.StageLatestTown : 111500);
			}
			else
			{
				ChangeUIScene("opening_cutscene_UI", true, true);
			}
		}
		if (!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_gamecenter")
		{
			ARPGSocial.Initialize();
		}
		yield return null;
	}
	
	private IEnumerator ShowWindow_options_ui()
	{
		m_AppVersion = "Rev. " + ARPGNetwork.ReadVersion() + (CheckAndroidLVL.IsValidated ? string.Empty : "?");

		Text	rev_text		= FindWidget<Text>("revision_text");
		if (rev_text != null) rev_text.text = m_AppVersion;
		Text	nick_text		= FindWidget<Text>("nickname_text");
		if (nick_text != null && ARPGNetwork.Nickname != null && !ARPGNetwork.Nickname.Contains("??")) nick_text.text = ARPGNetwork.Nickname;

		Toggle	rtr1	= FindWidget<Toggle>("toggle_korean");
		Toggle	rtr2	= FindWidget<Toggle>("toggle_english");
		Toggle	rtr3	= FindWidget<Toggle>("toggle_japanese");

		Toggle	rtr_music	= FindWidget<Toggle>("toggle_music");
		rtr_music.isOn		= OptionUseMusic;

		Toggle	rtr_sound	= FindWidget<Toggle>("toggle_sound");
		rtr_sound.isOn		= OptionUseSound;

		switch (OptionLanguage)
		{
		case SystemLanguage.Korean		: rtr1.isOn = true; break;
		case SystemLanguage.Japanese	: rtr3.isOn = true; break;
		default							: rtr2.isOn = true; break;
		}

		Slider	slider1	= FindWidget<Slider>("slider_joystick");
		slider1.value	= PlayerPrefs.GetFloat(KEY_GUIPOSITION_STICK);

		Slider	slider2	= FindWidget<Slider>("slider_attackbutton");
		slider2.value	= PlayerPrefs.GetFloat(KEY_GUIPOSITION_BUTTON);
		
		yield return null;
	}
	
	private IEnumerator TouchWindow_options_ui()
	{
		if (!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_announce")
		{
			Application.OpenURL("https://www.facebook.com/example.game.page/");
		}
		if (!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_credits")
		{
			ChangeUIScene("credits_UI", true, true);
		}
		if (!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_gotoreview")
		{
			ChangeUIScene("warning_ratequest_UI", true, false);
		}
		if (!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_resetgame")
		{
			ChangeUIScene("warning_resetgame_UI", true, false);
		}
		if (!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "toggle_music")
		{
			Toggle	rtr1	= FindWidget<Toggle>(m_ButtonInputLatest.name);
			PlayerPrefs.SetInt("OPTIONUSEMUSIC", rtr1.isOn ? 1 : 0);
			OptionUseMusic	= rtr1.isOn == true;
			m_JukeBox.volume= OptionUseMusic ? 0.8f : 0.0f;
		}
		if (!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "toggle_sound")
		{
			Toggle	rtr1	= FindWidget<Toggle>(m_ButtonInputLatest.name);
			PlayerPrefs.SetInt("OPTIONUSESOUND", rtr1.isOn ? 1 : 0);
			OptionUseSound	= rtr1.isOn == true;
		}
		if (!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "toggle_korean")
		{
			Toggle	rtr1		= FindWidget<Toggle>(m_ButtonInputLatest.name);
			PlayerPrefs.SetInt("LANGUAGE", (int)SystemLanguage.Korean);
			if (!rtr1.isOn) rtr1.isOn= true;
		}
		if (!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "toggle_english")
		{
			Toggle	rtr1		= FindWidget<Toggle>(m_ButtonInputLatest.name);
			PlayerPrefs.SetInt("LANGUAGE", (int)SystemLanguage.English);
			if (!rtr1.isOn) rtr1.isOn= true;
		}
		if (!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "toggle_japanese")
		{
			Toggle	rtr1		= FindWidget<Toggle>(m_ButtonInputLatest.name);
			PlayerPrefs.SetInt("LANGUAGE", (int)SystemLanguage.Japanese);
			if (!rtr1.isOn) rtr1.isOn= true;
		}
		yield return null;
	}
	
	private IEnumerator HideWindow_options_ui()
	{
		Slider	rtr1		= FindWidget<Slider>("slider_joystick");
		PlayerPrefs.SetFloat(KEY_GUIPOSITION_STICK, rtr1.value);
		
		Slider	rtr2		= FindWidget<Slider>("slider_attackbutton");
		PlayerPrefs.SetFloat(KEY_GUIPOSITION_BUTTON, rtr2.value);
		
		yield return null;
	}

	private IEnumerator ShowWindow_epilogue_cutscene_ui()
	{
		int			nowstage		= m_Process01.StageClassID;
		if (!DB.IsExist(nowstage))
			yield break;
		
		string[]	cutscene_prefab	= DB.GetDBMultiString(nowstage, "epilogue", ";");
		GameObject	origin			= ARResource.Load("Cutscene/" + cutscene_prefab[0], typeof(GameObject)) as GameObject;
		if (origin != null)
		{
			m_EpilogueCutsceneBG	= Instantiate(origin) as GameObject;
		}

		Transform	tr			= FindTransform(m_Canvas.transform, "epilogue_cutscene_UI");
		RawImage	bg_tex		= tr.GetComponent<RawImage>();
		bg_tex.color			= new Color(0.0f, 0.0f, 0.0f, 1.0f);

		Text	text1			= FindTransform(tr, "text1").GetComponent<Text>();
		Text	text2			= FindTransform(tr, "text2").GetComponent<Text>();
		Text	text3			= FindTransform(tr, "text3").GetComponent<Text>();
		
		int		story_event_text_id	= Convert.ToInt32(cutscene_prefab[1]);
		string[] story_text		= DB.GetDBMultiString(story_event_text_id, "text" + OptionLanguageSurfix, ";");
		text1.text				= story_text != null && story_text.Length > 0 ? story_text[0] : string.Empty;
		text2.text				= story_text != null && story_text.Length > 1 ? story_text[1] : string.Empty;
		text3.text				= story_text != null && story_text.Length > 2 ? story_text[2] : string.Empty;

		text1.color				= new Color(1.0f, 1.0f, 1.0f, 0.0f);
		text2.color				= new Color(1.0f, 1.0f, 1.0f, 0.0f);
		text3.color				= new Color(1.0f, 1.0f, 1.0f, 0.0f);

		float		timeStart		= ARUtil.Seconds;
		while (ARUtil.Seconds < timeStart + 2.0f)
		{
			float	fac				=(ARUtil.Seconds - timeStart);
			float	alpha			= Mathf.Clamp01(fac);
			bg_tex.color			= m_EpilogueCutsceneBG != null ? new Color(0.0f, 0.0f, 0.0f, 1.0f - alpha) : new Color(alpha, alpha, alpha, 1.0f);
			yield return null;
		}
		bg_tex.color			= m_EpilogueCutsceneBG != null ? new Color(0.0f, 0.0f, 0.0f, 0.0f) : new Color(0.0f, 0.0f, 0.0f, 1.0f);

		timeStart				= ARUtil.Seconds;
		while (ARUtil.Seconds - timeStart < 10.0f && story_event_text_id > 0)
		{
			float	fac				= (ARUtil.Seconds - timeStart);
			text1.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(fac			- 1.0f));
			text2.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(fac			- 4.0f));
			text3.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(fac			- 6.0f));
			yield return null;
		}
	}
	
	private IEnumerator HideWindow_epilogue_cutscene_ui()
	{
		if (m_EpilogueCutsceneBG != null)
		{
			Destroy(m_EpilogueCutsceneBG);
			m_EpilogueCutsceneBG	= null;
		}
		yield return null;
	}
	
	private IEnumerator ShowWindow_opening_cutscene_ui()
	{
		ShowMessageBox				= false;

		Transform	tr				= FindTransform(m_Canvas.transform, "opening_cutscene_UI");
		RawImage	bg0				= FindTransform(tr, "bg0")		.GetComponent<RawImage>();
		RawImage	bg1				= FindTransform(tr, "bg1")		.GetComponent<RawImage>();
		RawImage	bg1sub1			= FindTransform(tr, "bg1sub1")	.GetComponent<RawImage>();
		RawImage	bg1sub2			= FindTransform(tr, "bg1sub2")	.GetComponent<RawImage>();
		RawImage	bg2				= FindTransform(tr, "bg2")		.GetComponent<RawImage>();
		RawImage	bg3				= FindTransform(tr, "bg3")		.GetComponent<RawImage>();
		
		Text		text1			= FindTransform(tr, "text1")	.GetComponent<Text>();
		Text		text2			= FindTransform(tr, "text2")	.GetComponent<Text>();
		Text		text3			= FindTransform(tr, "text3")	.GetComponent<Text>();

		PlaySoundClip("Opening_Theme", 0.35f);

		bg1.color					= Color.white;
		
		bg1sub1.color				= new Color(1.0f, 1.0f, 1.0f, 0.0f);
		bg1sub2.color				= new Color(1.0f, 1.0f, 1.0f, 0.0f);
		bg2.color					= new Color(1.0f, 1.0f, 1.0f, 0.0f);
		bg3.color					= new Color(1.0f, 1.0f, 1.0f, 0.0f);

		text1.text					= string.Empty;
		text2.text					= string.Empty;
		text3.text					= string.Empty;

		float	timeStart			= Time.time;
		while (Time.time < timeStart + 2.0f)
		{
			float fac				= (Time.time - timeStart);
			bg0.color				= new Color(0.0f, 0.0f, 0.0f, Mathf.Clamp01(1.0f - fac));
			yield return null;
		}

		string[]	story_text		= DB.GetDBMultiString(405101, "text" + OptionLanguageSurfix, ";");
		text1.text					= story_text != null && story_text.Length > 0 ? story_text[0] : string.Empty;
		text2.text					= story_text != null && story_text.Length > 1 ? story_text[1] : string.Empty;
		text3.text					= story_text != null && story_text.Length > 2 ? story_text[2] : string.Empty;
		
		bg0.color					= new Color(0.0f, 0.0f, 0.0f, 0.0f);
		bg1.color					= Color.white;
		
		bg1sub1.color				= new Color(1.0f, 1.0f, 1.0f, 0.0f);
		bg1sub2.color				= new Color(1.0f, 1.0f, 1.0f, 0.0f);
		bg2.color					= new Color(1.0f, 1.0f, 1.0f, 0.0f);
		bg3.color					= new Color(1.0f, 1.0f, 1.0f, 0.0f);
		
		timeStart					= Time.time;
		while (Time.time < timeStart + 9.0f)
		{
			float fac				= (Time.time - timeStart);
			bg1sub1.color			= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(0.5f	* fac - 1.5f));
			bg1sub2.color			= new Color(0.0f, 0.0f, 0.0f, Mathf.Clamp01(0.5f	* fac - 3.0f));
			text1.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		fac - 1.0f));
			text2.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		fac - 4.0f));
			text3.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		fac - 6.0f));
			yield return null;
		}
		
		timeStart					= Time.time;
		while (Time.time < timeStart + 3.0f)
		{
			float fac				= (Time.time - timeStart);
			text1.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		1.0f - fac));
			text2.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		2.0f - fac));
			text3.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		3.0f - fac));
			yield return null;
		}
		
		story_text					= DB.GetDBMultiString(405102, "text" + OptionLanguageSurfix, ";");
		text1.text					= story_text != null && story_text.Length > 0 ? story_text[0] : string.Empty;
		text2.text					= story_text != null && story_text.Length > 1 ? story_text[1] : string.Empty;
		text3.text					= story_text != null && story_text.Length > 2 ? story_text[2] : string.Empty;
		
		bg1.color					= Color.white;
		
		bg1sub1.color				= Color.white;
		bg1sub2.color				= Color.black;
		bg2.color					= new Color(1.0f, 1.0f, 1.0f, 0.0f);
		bg3.color					= new Color(1.0f, 1.0f, 1.0f, 0.0f);
		
		timeStart					= Time.time;
		while (Time.time < timeStart + 9.0f)
		{
			float fac				= (Time.time - timeStart);
			bg2.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		fac));
			text1.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		fac - 1.0f));
			text2.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		fac - 4.0f));
			text3.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		fac - 6.0f));
			yield return null;
		}
		
		timeStart					= Time.time;
		while (Time.time < timeStart + 3.0f)
		{
			float fac				= (Time.time - timeStart);
			text1.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		1.0f - fac));
			text2.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		2.0f - fac));
			text3.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		3.0f - fac));
			yield return null;
		}
		
		story_text					= DB.GetDBMultiString(405103, "text" + OptionLanguageSurfix, ";");
		text1.text					= story_text != null && story_text.Length > 0 ? story_text[0] : string.Empty;
		text2.text					= story_text != null && story_text.Length > 1 ? story_text[1] : string.Empty;
		text3.text					= story_text != null && story_text.Length > 2 ? story_text[2] : string.Empty;
		
		bg1.color					= Color.white;
		
		bg1sub1.color				= Color.white;
		bg1sub2.color				= Color.black;
		bg2.color					= Color.white;
		bg3.color					= new Color(1.0f, 1.0f, 1.0f, 0.0f);
		
		timeStart					= Time.time;
		while (Time.time < timeStart + 9.0f)
		{
			float fac				= (Time.time - timeStart);
			bg3.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		fac));
			text1.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		fac - 1.0f));
			text2.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		fac - 4.0f));
			text3.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		fac - 6.0f));
			yield return null;
		}
		
		timeStart					= Time.time;
		while (Time.time < timeStart + 2.0f)
		{
			float fac				= (Time.time - timeStart);
			bg0.color				= new Color(0.0f, 0.0f, 0.0f, Mathf.Clamp01(fac));
			yield return null;
		}

		ShowMessageBox				= true;
		StartNewStage(DB.IsExist(ARPGNetwork.StageLatestTown) ? ARPGNetwork.StageLatestTown : 111500);
	}

	private int GetMapSpotStageID(RectTransform spot)
	{
		if (spot.name.Substring(0, 4) != "spot")
			return 0;
		string	name_ID	= spot.name.Substring(4);
		int		ret_value;
		if (int.TryParse(name_ID, out ret_value))
			return ret_value;
		return 0;
	}
	private RectTransform FindMapSpot(RectTransform[] spotlist, int stage_id)
	{
		for (int i = 0; i < spotlist.Length; i++)
		{
			int s_id = GetMapSpotStageID(spotlist[i]);
			if (s_id > 0 && s_id == stage_id)
				return spotlist[i];
		}
		return null;
	}

	private GameObject CreateNewRoute(RectTransform route_template, RectTransform spot1, RectTransform spot2)
	{
		GameObject		new_obj		= Instantiate(route_template.gameObject) as GameObject;
		new_obj.name				= "route_" + spot1.name.Substring(4) + "_" + spot2.name.Substring(4);
		RectTransform	restored	= new_obj.GetComponent<RectTransform>();
		restored.SetParent(route_template.parent);
		
		Vector3			direction	= spot1.position - spot2.position;
		Vector3			centerpos	= 0.5f * (spot1.position + spot2.position);
		
		restored.position			= centerpos;
		restored.localScale			= Vector3.one;
		restored.sizeDelta			= direction.magnitude / m_Canvas.scaleFactor * Vector2.one;
		restored.rotation			= Quaternion.Euler(0,0,57.29578f * Mathf.Atan2(direction.y, direction.x) + 90);
		return new_obj;
	}
}
