/*
 * Runs the lobby scene's UI as a set of named panels with a back-stack, and walks first-time users
 * through language choice and a connection check before the splash page. Start registers by
 * reflection every non-public instance method whose name contains "Window_". It collects the
 * panels under the canvas and restores saved options. Panel changes and button clicks then start
 * the matching ShowWindow_, HideWindow_ or TouchWindow_ coroutine, chosen by the lowercased panel
 * name. Update applies any deferred page change, mirrors the current network or download message
 * into the message box, and calls ProcAchievement every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
public partial class SceneLobby03 : MonoBehaviour
{
	/// <summary>
	/// PlayerPrefs int key; a value below 1, including an absent key, which reads as 0, sends Start
	/// to the language window. The wifi window sets it to 1 after the server URL request succeeds.
	/// </summary>
	public const string KEY_SETUP = "SETUP_VERSION";
	/// <summary>
	/// Stores the AppVersion for which the review request was last offered, so the request is
	/// offered at most once per version.
	/// </summary>
	public const string KEY_APPREVIEW_VERSION = "REVIEW_VERSION_NOW";
	public const string KEY_APPREVIEW_LATERCOUNT = "REVIEW_LATERCOUNT";
	public const int REQUEST_REVIEW_STAGECLASSID = 112600;
	public const int REQUEST_NICKNAME_STAGECLASSID = 116500;

	public const string KEY_GUIPOSITION_STICK = "GUIPOSITION_STICK";
	public const string KEY_GUIPOSITION_BUTTON = "GUIPOSITION_BUTTON";

	// debug members...
	private	static	string		m_AppVersion = "Rev. Unknown";

	// member fields...
	private	List<string>				m_ListMethodName				= new List<string>();
	private	Canvas						m_Canvas;
	private	EventSystem					m_EventSystem;
	/// <summary>
	/// Every panel, filled once in Start from pro_UI, then pro_pop_UI, then pro_talkbox; name
	/// lookups take the first match in that order.
	/// </summary>
	private	List<Transform>				m_ListUIWindow					= new List<Transform>();
	/// <summary>
	/// Panel currently shown; null when no panel is shown.
	/// </summary>
	private	Transform					m_WindowPresent;
	/// <summary>
	/// Back-stack of panels; the last element is the one ReturnUIScene restores.
	/// </summary>
	private	List<Transform>				m_ListWindowPrevious			= new List<Transform>();
	private	List<string>				m_ListAchievementNotify			= new List<string>();
	private	float						m_LatestTimeAchiementNotificated	= -100.0f;
	public	ARPGProcess01				m_Process01;
	public	GameObject					m_CameraObject;
	public	Camera						m_UI3DCamera;
	private	Rect						m_UI3DCameraRect;
	public	GameObject					m_Lobby3DBG;
	public	bool						m_Lobby3DBGVisible;
	public	GameObject					m_LobbyAssemble;
	public	AudioSource					m_JukeBox;
	private	Color						m_AmbientColor;
	private	Text						m_MessageBox;
	private	int							m_SelectedStage;
	private	int							m_SelectedHero;
	/// <summary>
	/// Slash-separated path of the last clicked widget, built in OnButtonClick and used only for
	/// logging.
	/// </summary>
	private	string						m_ButtonPathInputLatest			= string.Empty;
	private	Transform					m_ButtonInputLatest;
	private	bool						m_SkillChanged;
	private	bool						m_RelicChanged;
	private	Dictionary<ARPGNetwork.RELIC, int>	m_RelicBuffer			= new Dictionary<ARPGNetwork.RELIC, int>();
	/// <summary>
	/// 0 means no item is selected; OnGUI renders the hero in the item and equip info panels only
	/// while this is 0.
	/// </summary>
	private	int							m_EquipLatest;
	/// <summary>
	/// Item being forged; the forge window reads it but does not set it, so it must be set before
	/// that window opens.
	/// </summary>
	private	int							m_ForgeClassID;
	/// <summary>
	/// Becomes true only after a successful forge and blocks a second forge until the window is
	/// shown again.
	/// </summary>
	private	bool						m_ForgeFinished;
	private	int							m_ForgeResultClassID;
	/// <summary>
	/// Callback run after the one-button warning closes; null means nothing runs.
	/// </summary>
	private	Action						m_PopUpOKDel;
	private	string						m_PopupText						= string.Empty;
	private	bool						m_TalkBoxVisible				= true;
	private	int							m_TutorialHelpCount;
	private	GameObject					m_EpilogueCutsceneBG;
	private	Dictionary<int, int>		m_PassiveSkillUIBuffer			= new Dictionary<int, int>();
	private	Dictionary<int, int>		m_ItemTrunkUIBuffer				= new Dictionary<int, int>();
	private	bool						m_LoadingStarted;
	/// <summary>
	/// Set while a custom download is running; the wifi coroutines wait for both this and
	/// ARPGNetwork.IsNetworkBusy to clear.
	/// </summary>
	private	bool						m_DownloadingPacket;
	/// <summary>
	/// When non-empty, Update shows this text instead of ARPGNetwork.LatestPacketMessage.
	/// </summary>
	private	string						m_DownloadingPacketMessage		= string.Empty;
	private	bool						m_DownloadedSuccessfully;
	private	string						m_TextNotice					= "empty";

	// definition start...
	public ARDBAccess2 DB { get; private set; }						// table
	public static string AppVersion{ get{ return m_AppVersion; }}

	// public members...
	public static SystemLanguage OptionLanguage{ get; set; }
	/// <summary>
	/// Suffix appended to DB field names, e.g. "name" + suffix gives "name_jp" for Japanese. Korean
	/// uses the bare field, and every other language, including Unknown, gets "_en".
	/// </summary>
	public static string OptionLanguageSurfix
	{
		get{
			switch(OptionLanguage)	{
			case SystemLanguage.Japanese:
				return "_jp";
			default:
				return "_en";
			case SystemLanguage.Korean:
				return string.Empty;
			}
		}
	}
	public static bool OptionUseMusic{ get; set; }
	public static bool OptionUseSound{ get; set; }

	// public members...
	public Transform WindowPresent{ get{ return m_WindowPresent; }}		// property

	// property methods...
	private bool ShowMessageBox{ get; set; }

	// singleton instance method...
	public static SceneLobby03 Get()
	{
		// Searches the scene on every call and returns null when no instance exists, so callers
		// should not call it every frame.
		return FindObjectOfType(typeof(SceneLobby03)) as SceneLobby03;
	}

	// requests after a stage: the app review (once a version) and a nickname (while none is set)...
	public bool CheckRequestReviewAvailable(int stage_classid)
	{
		// True only for the review stage and only once per AppVersion. The version is saved before
		// returning true, so the next call with the same version returns false.
		if(stage_classid != REQUEST_REVIEW_STAGECLASSID)	return false;
		if(PlayerPrefs.HasKey(KEY_APPREVIEW_VERSION) && PlayerPrefs.GetString(KEY_APPREVIEW_VERSION) == AppVersion)	return false;
		PlayerPrefs.SetString(KEY_APPREVIEW_VERSION, AppVersion);
		return true;
	}
	public bool CheckNewNicknameRequire(int stage_classid)
	{
		if(stage_classid != REQUEST_NICKNAME_STAGECLASSID)	return false;
		// A nickname counts as unset when it is null, empty or contains "??".
		return string.IsNullOrEmpty(ARPGNetwork.Nickname) || ARPGNetwork.Nickname.Contains("??");
	}

	// member methods...
	IEnumerator Start()
	{
		System.Type tp	= typeof(SceneLobby03);
		// DeclaredOnly and NonPublic limit the scan to private or protected instance methods
		// declared on this class, which covers the private IEnumerator window handlers.
		var methods		= tp.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
		string rpc_list	= string.Empty;
		foreach(var method in methods)	{
			// Substring match, so ShowWindow_x, HideWindow_x and TouchWindow_x are all registered;
			// StartExistCoroutine later requires an exact name from this list.
			if(method.Name.Contains("Window_"))	{
				m_ListMethodName.Add(method.Name);
				rpc_list	+= " " + method.Name;
			}
		}
		Debug.Log("RPC method from SceneLobby03 :" + rpc_list);

		DB = ARDBAccess2.CreateDB();
		// A DB copy cached from the server replaces the freshly created one when present.
		if(PlayerPrefs.HasKey("GAMEDB"))	{
			DB.Clear();
			DB.AddDBFromServer(PlayerPrefs.GetString("GAMEDB"));
		}

		ARUtil.GetManager();

		AREffect.SetTextureForNumber(ARResource.Load("image/_ui/uinumber002", typeof(Texture2D)) as Texture2D);

		ARPGObjectManager.GetManager();

		if(m_CameraObject != null) {
		}
		if(m_UI3DCamera != null) {
			// A disabled camera does not render on its own each frame.
			m_UI3DCamera.enabled = false;
		}

		m_AmbientColor	= RenderSettings.ambientLight;

		m_Canvas		= FindObjectOfType(typeof(Canvas)) as Canvas;
		m_EventSystem	= FindObjectOfType(typeof(EventSystem)) as EventSystem;

		// FindTransform returns null when a container is missing, and tr.childCount would then
		// throw, so the scene must contain pro_UI, pro_pop_UI and pro_talkbox under the canvas.
		Transform tr	= FindTransform(m_Canvas.transform, "pro_UI");
		for(int it = 0; it < tr.childCount; ++it)	{
			m_ListUIWindow.Add(tr.GetChild(it));
		}
		tr				= FindTransform(m_Canvas.transform, "pro_pop_UI");
		for(int it = 0; it < tr.childCount; ++it)	{
			m_ListUIWindow.Add(tr.GetChild(it));
		}
		tr				= FindTransform(m_Canvas.transform, "pro_talkbox");
		for(int it = 0; it < tr.childCount; ++it)	{
			m_ListUIWindow.Add(tr.GetChild(it));
		}

		ShowMessageBox	= true;
		m_MessageBox	= FindWidget<Text>(m_Canvas.transform, "errormessage_text");

		Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Small);
		Handheld.StopActivityIndicator();

		ARPGNetwork.GetManager();
		ReassembleLobbyCharacter(false);

		m_ListWindowPrevious.Clear();
		if(PlayerPrefs.HasKey("SelectedHeroIndex"))	{
			m_SelectedHero		= PlayerPrefs.GetInt("SelectedHeroIndex");
		}

		GameObject goSplash2	= GameObject.Find("pro_pop_UI/splash2");
		if(goSplash2 != null)	{
			Transform trpanel	= FindTransform(goSplash2.transform, "Notice");
			// Scale zero hides the Notice panel while leaving it active.
			trpanel.localScale	= Vector3.zero;
		}

		// The suffix reads "_en" until OptionLanguage is set again.
		OptionLanguage			= SystemLanguage.Unknown;
		// Music and sound default to on when no preference is stored; otherwise any non-zero value
		// means on. Music on gives a volume of 0.8, off gives 0.
		OptionUseMusic			= !PlayerPrefs.HasKey("OPTIONUSEMUSIC") || (PlayerPrefs.GetInt("OPTIONUSEMUSIC") != 0);
		m_JukeBox.volume		= (OptionUseMusic ? 0.8f : 0.0f);
		OptionUseSound			= !PlayerPrefs.HasKey("OPTIONUSESOUND") || (PlayerPrefs.GetInt("OPTIONUSESOUND") != 0);

		// First run (KEY_SETUP below 1) starts at language selection; later runs start the custom
		// download and go straight to splash2.
		if(PlayerPrefs.GetInt(KEY_SETUP) < 1)	{
			ChangeUIScene("warning_language");
		}	else	{
			StartCoroutine(DownloadCustomPacket());
			ChangeUIScene("splash2");
		}

		yield return null;
	}

	private void Update() 
	{
		// Does nothing unless PreserveChangeUIScene recorded a change. The pending change is
		// applied on the next Update, using whatever the latest packet's success flag is at that
		// moment.
		ApplyPreservedUIScene(ARPGNetwork.LatestPacketIsSucceeded);
		string message	= string.IsNullOrEmpty(m_DownloadingPacketMessage) ? ARPGNetwork.LatestPacketMessage : m_DownloadingPacketMessage;
		if(m_MessageBox.text != message)	m_MessageBox.text	= message;
		// The box is hidden by scale when disabled or when the message is null or empty.
		if(ShowMessageBox && message != null && 0 < message.Length)	{
			m_MessageBox.transform.localScale	= Vector3.one;
		}	else	{
			m_MessageBox.transform.localScale	= Vector3.zero;
		}
		ProcAchievement();
	}

	private void OnGUI() 
	{
		// OnGUI runs for several event types each frame; the hero render is limited to the Repaint
		// pass.
		if(!Event.current.type.Equals(EventType.Repaint))	return;
		if(m_WindowPresent == null)	return;

		if(m_EquipLatest == 0)	{
			if(m_WindowPresent.name == "Item_Info_UI")	{
				UI3DCameraRenderHero("character", string.Empty, 0.0f, 0.0f, 0.0f, m_UI3DCameraRect);
			}
			if(m_WindowPresent.name == "Equip_Info_UI")	{
				UI3DCameraRenderHero("character", string.Empty, 0.0f, 0.0f, 0.0f, m_UI3DCameraRect);
			}
		}
		if(m_WindowPresent.name == "Hero_Skill_UI")	{
			UI3DCameraRenderHero("character", string.Empty, 0.0f, 0.0f, 0.0f, m_UI3DCameraRect);
		}
	}

	private bool IsExistCoroutine(string name)
	{
		return m_ListMethodName.Contains(name);
	}

	private Coroutine StartExistCoroutine(string name)
	{
		// StartCoroutine(string) looks the method up by name on this component; unregistered names
		// return null without starting anything.
		if(IsExistCoroutine(name))	return StartCoroutine(name);
		return null;
	}

	//====================================================================================
	// Call from a Button Click event...except.
	//====================================================================================
	public void OnButtonClick()
	{
		// Reads the event system's current selection, so this handler must be wired to button
		// click events.
		GameObject goClicked	= m_EventSystem.currentSelectedGameObject;
		if(goClicked == null)	return;

		// print path of widget
		{
			// Prepends each name while walking up through RectTransform ancestors, stopping at the
			// first parent without one. For Canvas/pro_UI/menu/btn_ok the result is
			// "Canvas/pro_UI/menu/btn_ok/" with a trailing slash.
			Transform wiget		= goClicked.GetComponent<RectTransform>();
			string path			= string.Empty;
			while(wiget != null)	{
				path			= wiget.name + "/" + path;
				wiget			= wiget.parent;
				if(wiget == null || wiget.GetComponent<RectTransform>() == null)	break;
			}
			m_ButtonPathInputLatest	= path;
		}
		m_ButtonInputLatest	= goClicked.transform;
		// The no-wifi quit is checked before the busy test, so it works even while a packet is
		// pending.
		if(m_ButtonInputLatest != null && m_ButtonInputLatest.name == "btn_nowifi")	{
			Debug.Log("Application.Quit : warning_wifi_ui");
			Application.Quit();
		}
		if(ARPGNetwork.IsNetworkBusy)	return;		// 중복 처리 방지...
		PlaySoundClip("Touch");

		// btn_close and btn_talkbox_lobby are handled here for every panel. Any other button goes
		// to the present panel's handler, e.g. panel "warning_wifi_UI" becomes
		// "TouchWindow_warning_wifi_ui".
		if(m_ButtonInputLatest.name == "btn_close")	{
			ReassembleLanguage();
			ReturnUIScene();
		}	else if(m_ButtonInputLatest.name == "btn_talkbox_lobby")	{
			ShowLobbyTutorial(null, false);
		}	else if(m_WindowPresent != null)	{
			string proc_name	= "TouchWindow_" + m_WindowPresent.name.ToLower();
			if(IsExistCoroutine(proc_name))
				StartExistCoroutine(proc_name);
			else
				Debug.Log("clicked : " + m_ButtonInputLatest.name + " [" + m_ButtonPathInputLatest + "]");
		}
	}

	//========================================================================================================
	// UI Scene Mangement...
	//====================================================================================

	// sign-out all pages and throw current page to the previous page's list...
	public bool ResetUIScene(string uiScene)
	{
		Debug.Log("SceneLobby03.ResetUIScene : " + uiScene);
		// The back-stack is cleared and the current page is not saved, so ReturnUIScene has
		// nowhere to go afterwards.
		m_ListWindowPrevious.Clear();
		return ChangeUIScene(uiScene, false);
	}

	// sign-out all pages...
	public void CloseUIScene()
	{
		if(m_WindowPresent != null)	{
			// Deactivating the parent container also hides every other panel in the same group.
			m_WindowPresent.gameObject.SetActive(false);
			m_WindowPresent.parent.gameObject.SetActive(false);
			StartExistCoroutine("HideWindow_" + m_WindowPresent.name.ToLower());
			m_WindowPresent		= null;
		}
		m_ListWindowPrevious.Clear();
	}

	// move back to the previous page...
	bool ReturnUIScene()
	{
		// Returns false on an empty back-stack; callers then fall back to CloseUIScene.
		if(0 >= m_ListWindowPrevious.Count)
			return false;
		if(m_WindowPresent != null)	{
			Debug.Log("SceneLobby03.ReturnUIScene : " + m_WindowPresent.name + " -> " + m_ListWindowPrevious[m_ListWindowPrevious.Count - 1].name);
			ShowLobbyTutorial(null, false);
			m_WindowPresent.gameObject.SetActive(false);
			m_WindowPresent.parent.gameObject.SetActive(false);
			StartExistCoroutine("HideWindow_" + m_WindowPresent.name.ToLower());
		}
		m_WindowPresent		= m_ListWindowPrevious[m_ListWindowPrevious.Count - 1];
		m_ListWindowPrevious.RemoveAt(m_ListWindowPrevious.Count - 1);
		// The parent is activated before the child so the restored panel ends up active in the
		// hierarchy.
		m_WindowPresent.parent.gameObject.SetActive(true);
		m_WindowPresent.gameObject.SetActive(true);
		if(m_WindowPresent != null)	{
			StartExistCoroutine("ShowWindow_" + m_WindowPresent.name.ToLower());
		}
		return true;
	}

	Transform				m_PreservedPagePrev;
	Transform				m_PreservedPageNext;
	/// <summary>
	/// Records both the target panel and the current one without changing anything.
	/// ApplyPreservedUIScene later picks the target if the latest packet succeeded, or the current
	/// panel otherwise. An unknown name stores null as the target.
	/// </summary>
	void PreserveChangeUIScene(string newPanelName)
	{
		Debug.Log("SceneLobby03.PreserveChangeUIScene : " + newPanelName);
		Transform newPanel	= null;			// new one...
		for(int it = 0; it < m_ListUIWindow.Count; ++it)	{
			if(m_ListUIWindow[it] == null || m_ListUIWindow[it].name != newPanelName)	continue;
			newPanel		= m_ListUIWindow[it];
			break;
		}
		m_PreservedPageNext	= newPanel;			// new one...
		m_PreservedPagePrev	= m_WindowPresent;
	}
	private bool ApplyPreservedUIScene(bool val)
	{
		// Nothing pending counts as success.
		if(m_PreservedPageNext == null && m_PreservedPagePrev == null)	return true;
		Debug.Log("SceneLobby03.ApplyPreservedUIScene : " + val);
		// Going back to a panel that is still present returns false and changes nothing. A null
		// target deactivates the present panel and, because the default saves it, also pushes it
		// onto the back-stack.
		bool returnVal		= ChangeUIScene(val ? m_PreservedPageNext : m_PreservedPagePrev);
		// Both fields are cleared so each recorded change is applied once.
		m_PreservedPageNext	= null;
		m_PreservedPagePrev	= null;
		return returnVal;
	}

	public bool ChangeUIScene(string newPanelName, bool bSavePrevPage = true, bool bTurnOffPrevPage = true)
	{
		Debug.Log("SceneLobby03.ChangeUIScene : " + newPanelName + "(" + bSavePrevPage + ")");
		Transform newPanel	= null;			// new one...
		// Exact, case-sensitive name match; an unknown name passes null on.
		for(int it = 0; it < m_ListUIWindow.Count; ++it)	{
			if(m_ListUIWindow[it] == null || m_ListUIWindow[it].name != newPanelName)	continue;
			newPanel		= m_ListUIWindow[it];
			break;
		}
		return ChangeUIScene(newPanel, bSavePrevPage, bTurnOffPrevPage);
	}
	bool ChangeUIScene(Transform newPanel, bool bSavePrevPage = true, bool bTurnOffPrevPage = true)
	{
		// Reselecting the shown panel changes nothing and does not rerun its ShowWindow_
		// coroutine.
		if(m_WindowPresent != null && newPanel == m_WindowPresent)	{	// switching return to false...
			return false;
		}
		// change current page to newPanel
		if(m_WindowPresent != null)	{
			// With bTurnOffPrevPage false the old panel stays visible under the new one, but its
			// HideWindow_ coroutine still runs and it stops being the present panel.
			if(bTurnOffPrevPage)	{
				m_WindowPresent.gameObject.SetActive(false);
				m_WindowPresent.parent.gameObject.SetActive(false);
			}
			if(bSavePrevPage)	{
				m_ListWindowPrevious.Add(m_WindowPresent);
			}
			StartExistCoroutine("HideWindow_" + m_WindowPresent.name.ToLower());
		}
		if(newPanel != null)	{
			m_WindowPresent	= newPanel;
			m_WindowPresent.parent.gameObject.SetActive(true);
			m_WindowPresent.gameObject.SetActive(true);
			StartExistCoroutine("ShowWindow_" + m_WindowPresent.name.ToLower());
		}	else	{
			// With a null target only the panel itself is deactivated, not its parent, and
			// m_WindowPresent keeps pointing at it.
			if(m_WindowPresent != null)	{
				m_WindowPresent.gameObject.SetActive(false);
			}
		}
		return true;
	}

	public Transform PopupUIScene(string newPanelName, bool bShow)
	{
		Transform newPanel	= null;			// new one...
		for(int it = 0; it < m_ListUIWindow.Count; ++it)	{
			if(m_ListUIWindow[it] == null || m_ListUIWindow[it].name != newPanelName)	continue;
			newPanel		= m_ListUIWindow[it];
			break;
		}
		return PopupUIScene(newPanel, bShow);
	}
	/// <summary>
	/// Shows or hides a panel as an overlay without touching m_WindowPresent or the back-stack. The
	/// parent is activated even when hiding.
	/// </summary>
	Transform PopupUIScene(Transform newPanel, bool bShow)
	{
		if(newPanel != null)	{
			newPanel.parent.gameObject.SetActive(true);
			newPanel.gameObject.SetActive(bShow);
			if(bShow)	StartExistCoroutine("ShowWindow_" + newPanel.name.ToLower());
			else		StartExistCoroutine("HideWindow_" + newPanel.name.ToLower());
			// StartCoroutine runs the handler up to its first yield right away, so this reapplies
			// the requested active state after that first step.
			newPanel.gameObject.SetActive(bShow);
		}
		return newPanel;
	}

	private static Transform FindTransform(Transform p, string name)
	{
		if(p == null)	return null;
		// Includes inactive objects and p itself; the first match in depth-first order wins.
		Transform[] finder	= p.GetComponentsInChildren<Transform>(true);
		foreach(var child in finder)	{
			if(child.name != name)	continue;
			return child;
		}
		return null;
	}

	public T FindWidget<T>(string name) where T : Component
	{
		// Throws when no panel is present, because the panel overload reads its children.
		return FindWidget<T>(m_WindowPresent, name);
	}
	public T FindWidget<T>(Transform panel, string name) where T : Component
	{
		Component[] finder	= panel.GetComponentsInChildren(typeof(T), true);
		foreach(var child in finder)	{
			if(child.transform.name != name)	continue;
			return child as T;
		}

		// Falls back to GameObject.Find, which finds only active objects anywhere in the scene,
		// and returns the first T beneath that object, which may have a different name.
		GameObject goDefatult	= GameObject.Find(name);
		if(goDefatult != null)	{
			return goDefatult.GetComponentInChildren(typeof(T)) as T;
		}
		return null;
	}

	//====================================================================================
	// Widget methods common...
	//====================================================================================

	// replace image to 'image_path'...
	private static void ChangeIconImage(Transform p, string image_path, string alter_image_path = null)
	{
		if(p == null)	return;
		RawImage ui		= p.GetComponent<RawImage>();
		if(ui == null)	return;
		Texture2D image	= ARResource.Load(image_path, typeof(Texture2D)) as Texture2D;
		if(image == null && !string.IsNullOrEmpty(alter_image_path))	{
			image		= ARResource.Load(alter_image_path, typeof(Texture2D)) as Texture2D;
		}
		ui.texture		= image;
		// When both paths fail to load, the image is cleared and made fully transparent.
		ui.color		= image != null ? Color.white : new Color(0.0f, 0.0f, 0.0f, 0.0f);
	}

	// replace icon image to 'classid'...
	private void ChangeIconImage(Transform p, int classid)
	{
		if(p == null)	return;
		string icon_id	= DB.GetDBString(classid, "icon_id");
		// For icon_id X it tries "gui/_ui/pro_ui/OBJ_icon__X" first, then "gui/_icon/X".
		ChangeIconImage(p, "gui/_ui/pro_ui/OBJ_icon__" + icon_id, "gui/_icon/" + icon_id);
	}

	// replace icon image to 'classid'...
	private void ChangeIconBG(Transform p, int classid)
	{
		if(p == null)	return;
		int	ugrade			= DB.GetDBInteger(classid, "grade");
		RectTransform rectbg= this.FindWidget<RectTransform>(p, "icon_bg");
		// Children of icon_bg named "0" to "19" are grade frames; only the one matching the grade
		// gets scale one. Grade 3 shows child "3", and a grade outside 0 to 19 hides all of them.
		// A missing child can be picked up by FindWidget's scene-wide fallback by the same digit
		// name.
		for(int it = 0; it < 20; ++it)	{
			RectTransform iconfg	= this.FindWidget<Transform>(rectbg.transform, "" + it) as RectTransform;
			if(iconfg == null)		continue;
			iconfg.localScale		= (ugrade == it) ? Vector3.one : Vector3.zero;
		}
	}

	// replace icon image to 'classid'...
	private void ChangeIconImage(string icon_name, int classid)
	{
		ChangeIconImage(this.FindWidget<Transform>(icon_name), classid);
	}
	private static void ChangeWidgetText(Transform p, string text)
	{
		// Does nothing when the widget or its Text component is missing.
		if(p == null)	return;
		Text ui		= p.GetComponent<Text>();
		if(ui != null)	ui.text	= text;
	}

	private void ChangeWidgetText(string widget_name, string text)
	{
		ChangeWidgetText(this.FindWidget<Transform>(widget_name), text);
	}
	private void ChangeWidgetDBText(Transform p, int classid, string db_field)
	{
		if(p == null)	return;
		ChangeWidgetText(p, DB.GetDBString(classid, db_field));
	}

	private void ChangeWidgetDBText(string widget_name, int classid, string db_field)
	{
		ChangeWidgetDBText(this.FindWidget<Transform>(widget_name), classid, db_field);
	}

	//====================================================================================
	// 기본 팝업창...
	//====================================================================================

	private IEnumerator ShowWindow_warning_1btn()
	{
		Text text	= this.FindWidget<Text>("description");
		// Fills the description from m_PopupText, which must be set before the panel opens.
		text.text	= m_PopupText;
		yield return null;
	}
	private IEnumerator TouchWindow_warning_1btn()
	{
		// Returns to the previous page before running the callback, so a panel the callback opens
		// is stacked on the restored page.
		ReturnUIScene();
		if(m_PopUpOKDel != null)	m_PopUpOKDel();
		yield return null;
	}

	//====================================================================================
	// 언어선택 처리...
	//====================================================================================

	private IEnumerator ShowWindow_warning_language()
	{
		yield return null;
	}
	private IEnumerator TouchWindow_warning_language()
	{
		bool next_scene	= false;
		// Stores the chosen language; buttons other than the three language buttons leave the
		// window unchanged.
		if(!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_korean")		{
			PlayerPrefs.SetInt("LANGUAGE", (int)SystemLanguage.Korean);
			next_scene	= true;
		}
		if(!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_english")	{
			PlayerPrefs.SetInt("LANGUAGE", (int)SystemLanguage.English);
			next_scene	= true;
		}
		if(!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_japanese")	{
			PlayerPrefs.SetInt("LANGUAGE", (int)SystemLanguage.Japanese);
			next_scene	= true;
		}
		if(next_scene)	{
			Handheld.StartActivityIndicator();
			// One frame passes between starting the activity indicator and ReassembleLanguage.
			yield return null;
			ReassembleLanguage();
			// The language window is pushed onto the back-stack.
			ChangeUIScene("warning_wifi_UI");
		}
		yield return null;
	}

	//====================================================================================
	// 라이선스 예외 처리...
	//====================================================================================

	private IEnumerator ShowWindow_warning_licensing_failed()
	{
		RectTransform button	= this.FindWidget<RectTransform>("btn_ok") as RectTransform;
		button.localScale		= Vector3.zero;
		// Keeps the OK button hidden until ARUtil.Seconds has advanced 1.0 past the time the
		// window opened.
		float timeStart			= (float)(ARUtil.Seconds);
		while(timeStart + 1.0f > ARUtil.Seconds)	yield return null;
		button.localScale		= Vector3.one;
		yield return null;
	}

	private IEnumerator TouchWindow_warning_licensing_failed()
	{
		if(m_ButtonInputLatest.name == "btn_ok")	{
			// Loads the first scene in the build list.
			SceneManager.LoadScene(0);
		}
		yield return null;
	}

	//====================================================================================
	// 와이파이 처리...
	//====================================================================================

	private IEnumerator ShowWindow_warning_wifi_ui()
	{
		Handheld.StartActivityIndicator();
		// Asks for the server URL as soon as the window opens, but only when the device reports
		// reachability; otherwise the window waits for the retry button.
		if(Application.internetReachability != NetworkReachability.NotReachable)	{
			ARPGNetwork.SendPacket_GameServerURL();
			while(ARPGNetwork.IsNetworkBusy || m_DownloadingPacket)	
				yield return null;
		}
		Handheld.StopActivityIndicator();
		// On success the first run is marked done, the custom download starts and splash2 replaces
		// the history.
		if(Application.internetReachability != NetworkReachability.NotReachable && ARPGNetwork.LatestPacketIsSucceeded)	{
			PlayerPrefs.SetInt(KEY_SETUP, 1);
			StartCoroutine(DownloadCustomPacket());
			ResetUIScene("splash2");
		}
		yield return null;
	}

	private IEnumerator TouchWindow_warning_wifi_ui()
	{
		// The retry flow runs in order: request the server URL, start the custom download, ping,
		// then mark setup done. Each step waits for both busy flags, and a failed URL request
		// leaves the window in place for another retry.
		if(!ARPGNetwork.IsNetworkBusy && Application.internetReachability != NetworkReachability.NotReachable && m_ButtonInputLatest.name == "btn_retrywifi")	{
			Handheld.StartActivityIndicator();
			ShowWaitingPanel(true);
			ARPGNetwork.SendPacket_GameServerURL();
			while(ARPGNetwork.IsNetworkBusy || m_DownloadingPacket)	
				yield return null;
			ShowWaitingPanel(false);
			Handheld.StopActivityIndicator();
			if(ARPGNetwork.LatestPacketIsSucceeded)	{
				StartCoroutine(DownloadCustomPacket());
				// Two frames pass before waiting, so the loop checks m_DownloadingPacket only
				// after DownloadCustomPacket has had frames to run.
				yield return null;
				yield return null;
				while(ARPGNetwork.IsNetworkBusy || m_DownloadingPacket)	
					yield return null;
				Handheld.StartActivityIndicator();
				ARPGNetwork.SendPacket_TestPing();
				while(ARPGNetwork.IsNetworkBusy || m_DownloadingPacket)	
					yield return null;
				Handheld.StopActivityIndicator();
				PlayerPrefs.SetInt(KEY_SETUP, 1);
				ResetUIScene("splash2");
			} 
		}
		yield return null;
	}

	//====================================================================================
	// 종료 처리...
	//====================================================================================

	private IEnumerator ShowWindow_warning_quit_ui()
	{
		yield return null;
	}
	private IEnumerator TouchWindow_warning_quit_ui()
	{
		// Quit exits at once; cancel returns to the previous page or closes when the back-stack is
		// empty.
		if(!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_quit")		{
			Application.Quit();
		}
		if(!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_cancel" && !ReturnUIScene())	{
			CloseUIScene();
		}
		yield return null;
	}

	//====================================================================================
	// 리셋 처리...
	//====================================================================================

	private IEnumerator ShowWindow_warning_resetgame_ui()
	{
		yield return null;
	}
	private IEnumerator TouchWindow_warning_resetgame_ui()
	{
		if(!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_resetgame")	{
			// Reloads the first scene after the reset request finishes, whether or not it
			// succeeded.
			ARPGNetwork.SendPacket_ResetGame();
			while(ARPGNetwork.IsNetworkBusy)	
				yield return null;

			SceneManager.LoadScene(0);
		}
		if(!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_cancel" && !ReturnUIScene())	{
			CloseUIScene();
		}
		yield return null;
	}

	//====================================================================================
	// 장비 체크 처리...
	//====================================================================================

	private IEnumerator ShowWindow_warning_lastitem_ui()
	{
		yield return null;
	}
	private IEnumerator TouchWindow_warning_lastitem_ui()
	{
		if(!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_extract")		{
			AddItemSell_ForUI(m_EquipLatest);
			// Clears the selection once the item count reaches 0, which lets OnGUI render the hero
			// again.
			if(0 >= GetItemCount_ForUI(m_EquipLatest))	{
				m_EquipLatest	= 0;
			}
			if(!ReturnUIScene())	CloseUIScene();
		}
		if(!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_cancel" && !ReturnUIScene())	{
			CloseUIScene();
		}
		yield return null;
	}

	//====================================================================================
	// 장비 강화 처리...
	//====================================================================================

	private IEnumerator ShowWindow_warning_forgeitem_ui()
	{
		// Each showing of the window allows one successful forge.
		m_ForgeFinished			= false;
		ChangeIconImage("icon", m_ForgeClassID);
		ChangeWidgetDBText("name_text", m_ForgeClassID, "name" + OptionLanguageSurfix);
		yield return null;
	}
	private IEnumerator TouchWindow_warning_forgeitem_ui()
	{
		if(!ARPGNetwork.IsNetworkBusy && !m_ForgeFinished && m_ButtonInputLatest.name == "btn_forge")	{
			ARPGNetwork.SendPacket_UpgradeItem(m_ForgeClassID);
			while(ARPGNetwork.IsNetworkBusy)	
				yield return null;

			// On success the item shown becomes the DB row's upgrade_value; on failure the
			// original id is kept and m_ForgeFinished stays false, so forging can be retried.
			m_ForgeFinished			= ARPGNetwork.LatestPacketIsSucceeded;
			m_ForgeResultClassID	= m_ForgeFinished ? DB.GetDBInteger(m_ForgeClassID, "upgrade_value") : m_ForgeClassID;
			ChangeIconImage("icon", m_ForgeResultClassID);
			ChangeWidgetDBText("name_text", m_ForgeResultClassID, "name" + OptionLanguageSurfix);
		}
		if(!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_cancel" && !ReturnUIScene())	{
			CloseUIScene();
		}
		yield return null;
	}

	//====================================================================================
	// 평가 요청 처리...
	//====================================================================================

	private IEnumerator TouchWindow_warning_ratequest_ui()
	{
		if(!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_rate")	{
			// After opening the review, returns to the previous page or closes when the back-stack
			// is empty.
			GotoReviewApp();
			if(!ReturnUIScene())	CloseUIScene();
		}
		if(!ARPGNetwork.IsNetworkBusy && m_ButtonInputLatest.name == "btn_cancel" && !ReturnUIScene())	{
			CloseUIScene();
		}
		yield return null;
	}
}
