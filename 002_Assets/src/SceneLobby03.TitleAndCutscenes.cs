/*
 * Runs the lobby's title splash, its options window and two timed cutscenes, and also holds
 * helpers that draw map routes between stage spots. Each window has coroutines named ShowWindow_,
 * TouchWindow_ and HideWindow_ with its name, and each touch handler branches on the name in
 * m_ButtonInputLatest. The opening cutscene and the epilogue fade UI colours by elapsed seconds
 * clamped to [0,1], so every fade lasts one second and can be offset in time. The epilogue
 * background instance is kept in m_EpilogueCutsceneBG between show and hide, and option values go
 * through PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public partial class SceneLobby03 : MonoBehaviour
{
	/// <summary>
	/// Sets up the title splash, then hides the list button and the notice behind a waiting panel
	/// until networking and packet download are both idle.
	/// </summary>
	private IEnumerator ShowWindow_splash2()
	{
		GameObject splash = GameObject.Find("pro_pop_UI/splash2");
		if (splash != null)
		{
			Transform	trpanel		= FindTransform(splash.transform, "Notice");
			// The notice panel is hidden by zero scale, not deactivated, unless m_TextNotice is
			// longer than 5 characters, so a 5-character notice stays hidden.
			trpanel.localScale		= m_TextNotice.Length > 5 ? Vector3.one : Vector3.zero;
			
			Transform	tr			= FindTransform(splash.transform, "NoticeText");
			Text		text		= tr.GetComponent<Text>();
			text.text				= m_TextNotice;
			
			Transform	stpanel		= FindTransform(splash.transform, "panel_title");
			Transform	st_text		= FindTransform(splash.transform, "subtitle_text");
			// The column is "text" plus the language suffix, so the current language picks which
			// subtitle string of row 300001 is used.
			string		subtitle	= DB.GetDBString(300001, "text" + OptionLanguageSurfix);
			stpanel.localScale		= subtitle != null && subtitle.Length > 0 ? 2.5f * Vector3.one : Vector3.zero;
			st_text.GetComponent<Text>().text = subtitle != null ? subtitle : string.Empty;
		}

		m_AppVersion = "Rev. " + ARPGNetwork.ReadVersion();

		// This only sets looping when the jukebox is not playing; it does not start playback.
		if (m_JukeBox.isPlaying == false)
			m_JukeBox.loop = true;

		RectTransform		gamecenter		= FindWidget<RectTransform>("btn_gamecenter");
		gamecenter.localScale				= Vector3.zero;
		
		ReassembleLobbyCharacter(false);

		RectTransform		btn_list				= FindWidget<RectTransform>("btn_list");
		RectTransform		notice			= FindWidget<RectTransform>("Notice");
		btn_list.gameObject.SetActive(false);
		notice.gameObject.SetActive(false);

		ShowWaitingPanel(true);
		// Polls once per frame, so continue cannot be pressed before both busy flags clear.
		while (ARPGNetwork.IsNetworkBusy || m_DownloadingPacket)
			yield return null;
		ShowWaitingPanel(false);

		btn_list.gameObject.SetActive(true);
		notice.gameObject.SetActive(true);
		yield return null;
	}
	/// <summary>
	/// Each branch requires the network to be idle, so presses during a request are ignored.
	/// </summary>
	private IEnumerator TouchWindow_splash2()
	{
		if (m_ButtonInputLatest.name == "Notice" && !Application.isEditor)
		{

		}
		if (!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_continue")
		{
			// A failed download reloads build-index scene 0 instead of entering the game.
			if (!m_DownloadedSuccessfully)
			{
				UnityEngine.SceneManagement.SceneManager.LoadScene(0);
			}
			else if (ARPGNetwork.IsQuestCompleted(111500) || ARPGNetwork.IsQuestCompleted(111510))
			{
				// If quest 111500 or 111510 is complete, play starts at the latest town when the
				// DB has it, else at 111500. Otherwise the opening cutscene runs, and it ends by
				// starting that same stage.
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
		// A trailing "?" marks a build where CheckAndroidLVL.IsValidated is false.
		m_AppVersion = "Rev. " + ARPGNetwork.ReadVersion() + (CheckAndroidLVL.IsValidated ? string.Empty : "?");

		Text	rev_text		= FindWidget<Text>("revision_text");
		if (rev_text != null) rev_text.text = m_AppVersion;
		Text	nick_text		= FindWidget<Text>("nickname_text");
		// A nickname containing "??" is not shown, and the label keeps its previous text.
		if (nick_text != null && ARPGNetwork.Nickname != null && !ARPGNetwork.Nickname.Contains("??")) nick_text.text = ARPGNetwork.Nickname;

		Toggle	toggle_korean	= FindWidget<Toggle>("toggle_korean");
		Toggle	toggle_english	= FindWidget<Toggle>("toggle_english");
		Toggle	toggle_japanese	= FindWidget<Toggle>("toggle_japanese");

		Toggle	toggle_music	= FindWidget<Toggle>("toggle_music");
		toggle_music.isOn		= OptionUseMusic;

		Toggle	toggle_sound	= FindWidget<Toggle>("toggle_sound");
		toggle_sound.isOn		= OptionUseSound;

		// Any language other than Korean or Japanese turns on the English toggle.
		switch (OptionLanguage)
		{
		case SystemLanguage.Korean		: toggle_korean.isOn = true; break;
		case SystemLanguage.Japanese	: toggle_japanese.isOn = true; break;
		default							: toggle_english.isOn = true; break;
		}

		Slider	slider_joystick	= FindWidget<Slider>("slider_joystick");
		// PlayerPrefs.GetFloat returns 0 for a missing key, so both sliders start at 0 until
		// HideWindow_options_ui saves them.
		slider_joystick.value	= PlayerPrefs.GetFloat(KEY_GUIPOSITION_STICK);

		Slider	slider_attackbutton	= FindWidget<Slider>("slider_attackbutton");
		slider_attackbutton.value	= PlayerPrefs.GetFloat(KEY_GUIPOSITION_BUTTON);
		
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
			Toggle	toggle	= FindWidget<Toggle>(m_ButtonInputLatest.name);
			// The choice is saved as 1 or 0. Music is muted by setting volume to 0, not by
			// stopping the clip, and on means volume 0.8.
			PlayerPrefs.SetInt("OPTIONUSEMUSIC", toggle.isOn ? 1 : 0);
			OptionUseMusic	= toggle.isOn == true;
			m_JukeBox.volume= OptionUseMusic ? 0.8f : 0.0f;
		}
		if (!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "toggle_sound")
		{
			Toggle	toggle	= FindWidget<Toggle>(m_ButtonInputLatest.name);
			PlayerPrefs.SetInt("OPTIONUSESOUND", toggle.isOn ? 1 : 0);
			OptionUseSound	= toggle.isOn == true;
		}
		if (!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "toggle_korean")
		{
			Toggle	toggle		= FindWidget<Toggle>(m_ButtonInputLatest.name);
			// Only the saved pref changes here; OptionLanguage is not assigned in this handler.
			// The toggle is forced back on so that tapping the selected language cannot leave none
			// chosen.
			PlayerPrefs.SetInt("LANGUAGE", (int)SystemLanguage.Korean);
			if (!toggle.isOn) toggle.isOn= true;
		}
		if (!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "toggle_english")
		{
			Toggle	toggle		= FindWidget<Toggle>(m_ButtonInputLatest.name);
			PlayerPrefs.SetInt("LANGUAGE", (int)SystemLanguage.English);
			if (!toggle.isOn) toggle.isOn= true;
		}
		if (!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "toggle_japanese")
		{
			Toggle	toggle		= FindWidget<Toggle>(m_ButtonInputLatest.name);
			PlayerPrefs.SetInt("LANGUAGE", (int)SystemLanguage.Japanese);
			if (!toggle.isOn) toggle.isOn= true;
		}
		yield return null;
	}
	
	/// <summary>
	/// Saves both slider values under the same keys ShowWindow_options_ui reads, so control
	/// positions persist across sessions.
	/// </summary>
	private IEnumerator HideWindow_options_ui()
	{
		Slider	slider_joystick		= FindWidget<Slider>("slider_joystick");
		PlayerPrefs.SetFloat(KEY_GUIPOSITION_STICK, slider_joystick.value);
		
		Slider	slider_attackbutton		= FindWidget<Slider>("slider_attackbutton");
		PlayerPrefs.SetFloat(KEY_GUIPOSITION_BUTTON, slider_attackbutton.value);
		
		yield return null;
	}

	/// <summary>
	/// The stage's "epilogue" column, split on ';', gives a prefab name at index 0 and a story text
	/// ID at index 1. A 2-second background fade is followed by up to 10 seconds of staggered text.
	/// </summary>
	private IEnumerator ShowWindow_epilogue_cutscene_ui()
	{
		int			nowstage		= m_Process01.StageClassID;
		if (!DB.IsExist(nowstage))
			yield break;
		
		string[]	cutscene_prefab	= DB.GetDBMultiString(nowstage, "epilogue", ";");
		GameObject	origin			= ARResource.Load("Cutscene/" + cutscene_prefab[0], typeof(GameObject)) as GameObject;
		if (origin != null)
		{
			// Kept in a field so HideWindow_epilogue_cutscene_ui can destroy it.
			m_EpilogueCutsceneBG	= Instantiate(origin);
		}

		Transform	tr			= FindTransform(m_Canvas.transform, "epilogue_cutscene_UI");
		RawImage	bg_tex		= tr.GetComponent<RawImage>();
		bg_tex.color			= new Color(0.0f, 0.0f, 0.0f, 1.0f);

		Text	line1_text			= FindTransform(tr, "text1").GetComponent<Text>();
		Text	line2_text			= FindTransform(tr, "text2").GetComponent<Text>();
		Text	line3_text			= FindTransform(tr, "text3").GetComponent<Text>();
		
		int		story_event_text_id	= Convert.ToInt32(cutscene_prefab[1]);
		string[] story_text		= DB.GetDBMultiString(story_event_text_id, "text" + OptionLanguageSurfix, ";");
		line1_text.text				= story_text != null && story_text.Length > 0 ? story_text[0] : string.Empty;
		line2_text.text				= story_text != null && story_text.Length > 1 ? story_text[1] : string.Empty;
		line3_text.text				= story_text != null && story_text.Length > 2 ? story_text[2] : string.Empty;

		line1_text.color				= new Color(1.0f, 1.0f, 1.0f, 0.0f);
		line2_text.color				= new Color(1.0f, 1.0f, 1.0f, 0.0f);
		line3_text.color				= new Color(1.0f, 1.0f, 1.0f, 0.0f);

		float		timeStart		= ARUtil.Seconds;
		while (ARUtil.Seconds < timeStart + 2.0f)
		{
			float	fac				=(ARUtil.Seconds - timeStart);
			float	alpha			= Mathf.Clamp01(fac);
			// With a prefab, a black overlay fades out to show it. Without one, the overlay goes
			// from black to white. At 0.5 s alpha is 0.5; after 1 s it is clamped at 1 and the
			// loop idles until 2 s.
			bg_tex.color			= m_EpilogueCutsceneBG != null ? new Color(0.0f, 0.0f, 0.0f, 1.0f - alpha) : new Color(alpha, alpha, alpha, 1.0f);
			yield return null;
		}
		// Snaps to the final state: fully clear when there is a prefab, opaque black when there is
		// not.
		bg_tex.color			= m_EpilogueCutsceneBG != null ? new Color(0.0f, 0.0f, 0.0f, 0.0f) : new Color(0.0f, 0.0f, 0.0f, 1.0f);

		timeStart				= ARUtil.Seconds;
		while (ARUtil.Seconds - timeStart < 10.0f && story_event_text_id > 0)
		{
			float	fac				= (ARUtil.Seconds - timeStart);
			line1_text.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(fac			- 1.0f));
			line2_text.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(fac			- 4.0f));
			line3_text.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(fac			- 6.0f));
			yield return null;
		}
	}
	
	private IEnumerator HideWindow_epilogue_cutscene_ui()
	{
		// Clearing the field means a second hide finds null and does nothing.
		if (m_EpilogueCutsceneBG != null)
		{
			Destroy(m_EpilogueCutsceneBG);
			m_EpilogueCutsceneBG	= null;
		}
		yield return null;
	}
	
	/// <summary>
	/// Message boxes stay off during the sequence. Three pages of text (rows 405101 to 405103) each
	/// run a 9-second reveal, and each of the first two then has a 3-second fade-out. The
	/// background layers build up across pages, and a fade to black leads into StartNewStage.
	/// Timing uses Time.time, while the epilogue uses ARUtil.Seconds.
	/// </summary>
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
		
		Text		line1_text			= FindTransform(tr, "text1")	.GetComponent<Text>();
		Text		line2_text			= FindTransform(tr, "text2")	.GetComponent<Text>();
		Text		line3_text			= FindTransform(tr, "text3")	.GetComponent<Text>();

		PlaySoundClip("Opening_Theme", 0.35f);

		bg1.color					= Color.white;
		
		bg1sub1.color				= new Color(1.0f, 1.0f, 1.0f, 0.0f);
		bg1sub2.color				= new Color(1.0f, 1.0f, 1.0f, 0.0f);
		bg2.color					= new Color(1.0f, 1.0f, 1.0f, 0.0f);
		bg3.color					= new Color(1.0f, 1.0f, 1.0f, 0.0f);

		line1_text.text					= string.Empty;
		line2_text.text					= string.Empty;
		line3_text.text					= string.Empty;

		float	timeStart			= Time.time;
		while (Time.time < timeStart + 2.0f)
		{
			float fac				= (Time.time - timeStart);
			// The black bg0 overlay clears over the first second, and the loop then holds until 2
			// s.
			bg0.color				= new Color(0.0f, 0.0f, 0.0f, Mathf.Clamp01(1.0f - fac));
			yield return null;
		}

		string[]	story_text		= DB.GetDBMultiString(405101, "text" + OptionLanguageSurfix, ";");
		line1_text.text					= story_text != null && story_text.Length > 0 ? story_text[0] : string.Empty;
		line2_text.text					= story_text != null && story_text.Length > 1 ? story_text[1] : string.Empty;
		line3_text.text					= story_text != null && story_text.Length > 2 ? story_text[2] : string.Empty;
		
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
			// bg1sub1 fades in from 3 to 5 s, since 0.5*fac-1.5 gives 0 at 3 and 1 at 5. bg1sub2
			// fades in black from 6 to 8 s.
			bg1sub1.color			= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(0.5f	* fac - 1.5f));
			bg1sub2.color			= new Color(0.0f, 0.0f, 0.0f, Mathf.Clamp01(0.5f	* fac - 3.0f));
			line1_text.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		fac - 1.0f));
			line2_text.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		fac - 4.0f));
			line3_text.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		fac - 6.0f));
			yield return null;
		}
		
		timeStart					= Time.time;
		while (Time.time < timeStart + 3.0f)
		{
			float fac				= (Time.time - timeStart);
			// Lines fade out one by one and are gone at 1, 2 and 3 s. At 1.5 s the alphas are 0,
			// 0.5 and 1.
			line1_text.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		1.0f - fac));
			line2_text.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		2.0f - fac));
			line3_text.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		3.0f - fac));
			yield return null;
		}
		
		story_text					= DB.GetDBMultiString(405102, "text" + OptionLanguageSurfix, ";");
		line1_text.text					= story_text != null && story_text.Length > 0 ? story_text[0] : string.Empty;
		line2_text.text					= story_text != null && story_text.Length > 1 ? story_text[1] : string.Empty;
		line3_text.text					= story_text != null && story_text.Length > 2 ? story_text[2] : string.Empty;
		
		// Layers are reset to how the last page ended, so each page builds on the layering already
		// shown.
		bg1.color					= Color.white;
		
		bg1sub1.color				= Color.white;
		bg1sub2.color				= Color.black;
		bg2.color					= new Color(1.0f, 1.0f, 1.0f, 0.0f);
		bg3.color					= new Color(1.0f, 1.0f, 1.0f, 0.0f);
		
		timeStart					= Time.time;
		while (Time.time < timeStart + 9.0f)
		{
			float fac				= (Time.time - timeStart);
			// bg2 fades in over the first second of this page, while the text follows the same
			// 1/4/6-second stagger.
			bg2.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		fac));
			line1_text.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		fac - 1.0f));
			line2_text.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		fac - 4.0f));
			line3_text.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		fac - 6.0f));
			yield return null;
		}
		
		timeStart					= Time.time;
		while (Time.time < timeStart + 3.0f)
		{
			float fac				= (Time.time - timeStart);
			line1_text.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		1.0f - fac));
			line2_text.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		2.0f - fac));
			line3_text.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		3.0f - fac));
			yield return null;
		}
		
		story_text					= DB.GetDBMultiString(405103, "text" + OptionLanguageSurfix, ";");
		line1_text.text					= story_text != null && story_text.Length > 0 ? story_text[0] : string.Empty;
		line2_text.text					= story_text != null && story_text.Length > 1 ? story_text[1] : string.Empty;
		line3_text.text					= story_text != null && story_text.Length > 2 ? story_text[2] : string.Empty;
		
		bg1.color					= Color.white;
		
		bg1sub1.color				= Color.white;
		bg1sub2.color				= Color.black;
		bg2.color					= Color.white;
		bg3.color					= new Color(1.0f, 1.0f, 1.0f, 0.0f);
		
		timeStart					= Time.time;
		while (Time.time < timeStart + 9.0f)
		{
			float fac				= (Time.time - timeStart);
			// bg3 is the last layer to fade in, on top of the layers from earlier pages.
			bg3.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		fac));
			line1_text.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		fac - 1.0f));
			line2_text.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		fac - 4.0f));
			line3_text.color				= new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(		fac - 6.0f));
			yield return null;
		}
		
		timeStart					= Time.time;
		while (Time.time < timeStart + 2.0f)
		{
			float fac				= (Time.time - timeStart);
			// bg0 returns to opaque black over one second, then message boxes are re-enabled and
			// the stage starts.
			bg0.color				= new Color(0.0f, 0.0f, 0.0f, Mathf.Clamp01(fac));
			yield return null;
		}

		ShowMessageBox				= true;
		StartNewStage(DB.IsExist(ARPGNetwork.StageLatestTown) ? ARPGNetwork.StageLatestTown : 111500);
	}

	/// <summary>
	/// Parses a spot's stage ID from a name like "spot123", which gives 123. A name without the
	/// "spot" prefix or with a non-numeric suffix such as "spotA" gives 0.
	/// </summary>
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
			// Requiring s_id > 0 stops unparsed spots from matching stage ID 0. The first match is
			// returned, or null when there is none.
			if (s_id > 0 && s_id == stage_id)
				return spotlist[i];
		}
		return null;
	}

	/// <summary>
	/// Clones the template under the same parent and names it route_&lt;id1&gt;_&lt;id2&gt; from
	/// the spot names without their "spot" prefix.
	/// </summary>
	private GameObject CreateNewRoute(RectTransform route_template, RectTransform spot1, RectTransform spot2)
	{
		GameObject		new_obj		= Instantiate(route_template.gameObject);
		new_obj.name				= "route_" + spot1.name.Substring(4) + "_" + spot2.name.Substring(4);
		RectTransform	route_rect	= new_obj.GetComponent<RectTransform>();
		route_rect.SetParent(route_template.parent);
		
		Vector3			direction	= spot1.position - spot2.position;
		Vector3			centerpos	= 0.5f * (spot1.position + spot2.position);
		
		route_rect.position			= centerpos;
		route_rect.localScale			= Vector3.one;
		// The world distance is divided by the canvas scale factor to get canvas units, so 300 at
		// scale 1.5 gives 200. Width and height are both set to this length.
		route_rect.sizeDelta			= direction.magnitude / m_Canvas.scaleFactor * Vector2.one;
		// 57.29578 turns Atan2's radians into degrees. The extra 90 degrees lines the rect's local
		// vertical axis up with the segment, so two spots on a horizontal line give a 90-degree
		// rotation.
		route_rect.rotation			= Quaternion.Euler(0,0,57.29578f * Mathf.Atan2(direction.y, direction.x) + 90);
		return new_obj;
	}
}
