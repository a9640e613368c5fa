/*
 * Runs the lobby's startup download sequence as a coroutine: it requests the game server URL,
 * retries a license check, logs in, reloads the local game database when its version differs from
 * the server's, fetches and caches the game rule text, then fetches a notice and shows it on the
 * splash panel. Two flags guard it: m_DownloadingPacket marks a run in progress, and
 * m_DownloadedSuccessfully is set up front and cleared on failure. Each network step waits by
 * polling ARPGNetwork.IsNetworkBusy once per frame, while m_DownloadingPacketMessage carries
 * progress text.
 */
using UnityEngine;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System;

public partial class SceneLobby03 : MonoBehaviour 
{
	IEnumerator DownloadCustomPacket()
	{
		// Entry guard: starting again while a run is in progress, or after a run that left the
		// success flag set, does nothing.
		if(m_DownloadedSuccessfully == false && m_DownloadingPacket == false)
		{
			m_DownloadingPacket = true;
			// Set before any work is done; only the URL failure and the game rule fallback below
			// clear it, which lets a later call run the sequence again.
			m_DownloadedSuccessfully = true;
			ShowWaitingPanel(true);
			Handheld.StartActivityIndicator();
			
			ARPGNetwork.SendPacket_GameServerURL();
			while(ARPGNetwork.IsNetworkBusy)
				yield return null;
			
			// On a failed URL request, the indicator and waiting panel are undone and both flags
			// are reset, so the sequence can be started over.
			if(ARPGNetwork.LatestPacketIsSucceeded == false)
			{
				Handheld.StopActivityIndicator();
				ShowWaitingPanel(false);
				m_DownloadedSuccessfully = false;
				m_DownloadingPacket = false;
				yield break;
			}
			
			int retry = 0;
			// Up to three license check attempts, each waiting at most 15 seconds for the check to
			// stop being busy, so about 45 seconds in the worst case; login below goes ahead
			// whether or not validation succeeded.
			while(CheckAndroidLVL.IsValidated == false && retry < 3)
			{
				m_DownloadingPacketMessage = "LVL..." + retry;
				yield return null;
				CheckAndroidLVL lvl = gameObject.GetComponent<CheckAndroidLVL>();
				if(lvl != null)
					lvl.TryLVLCheck();
				
				float timeStart = Time.time;
				while(CheckAndroidLVL.IsBusy && Time.time < timeStart + 15.0f)
					yield return null;
				
				m_DownloadingPacketMessage = string.Empty;
				retry++;
			}
			
			ARPGNetwork.SendPacket_Login(SystemInfo.deviceName, "none", CheckAndroidLVL.LVLResponseData, CheckAndroidLVL.LVLSignature);
			while(ARPGNetwork.IsNetworkBusy)
				yield return null;
			
			// On a version mismatch the bundled database is reloaded first, and the download
			// request is only sent if the bundled copy is still out of date.
			if(DB.Version != ARPGNetwork.ServerGameDBVersion)
			{
				DB.Clear();
				DB.LoadDB("TextAsset/json_db");
				PlayerPrefs.DeleteKey("GAMEDB");
				
				TextAsset json_db = Resources.Load<TextAsset>("textasset/_gamerule");
				if(json_db != null && json_db.text.Length > 5)
					PlayerPrefs.SetString("PACKET_GAMERULE", json_db.text);
				
				if(DB.Version != ARPGNetwork.ServerGameDBVersion)
					ARPGNetwork.SendPacket_DownloadDB();
			}
			
			while(ARPGNetwork.IsNetworkBusy)
				yield return null;
			
			// The version is stored before the download and deleted again on failure, so the next
			// run fetches the rule text again.
			if(PlayerPrefs.HasKey("PACKET_GAMERULE") == false || PlayerPrefs.GetInt("PACKET_GAMERULE_VER") != DB.Version)
			{
				PlayerPrefs.SetInt("PACKET_GAMERULE_VER", DB.Version);
				WWW _www = new WWW(ARPGNetwork.ServerURL + "json/_gamerule.bin.txt");
				int retry_count = 0;
				// Three attempts in total; a new request replaces a failed one except after the
				// third, so _www keeps the last result for the check below.
				while(retry_count < 3)
				{
					while(_www.isDone == false)
					{
						m_DownloadingPacketMessage = "Downloading..." + (int)(_www.progress*100.0f) + "%";
						yield return null;
					}
					if(_www.isDone && _www.error == null)
						break;
					
					retry_count++;
					if(retry_count < 3)
					{
						_www.Dispose();
						_www = new WWW(ARPGNetwork.ServerURL + "json/_gamerule.bin.txt");
					}
				}
				
				// Downloaded bytes are decompressed and stored as ASCII text; on failure the
				// bundled rule asset is used if its text is longer than five characters.
				if(_www.isDone && _www.error == null)
					PlayerPrefs.SetString("PACKET_GAMERULE", Encoding.ASCII.GetString(ARCompression.Decompress(_www.bytes)));
				else
				{
					TextAsset json_db = Resources.Load<TextAsset>("textasset/_gamerule");
					if(json_db != null && json_db.text.Length > 5)
						PlayerPrefs.SetString("PACKET_GAMERULE", json_db.text);
					
					PlayerPrefs.DeleteKey("PACKET_GAMERULE_VER");
					m_DownloadedSuccessfully = false;
				}
				m_DownloadingPacketMessage = string.Empty;
				System.GC.Collect();
				Debug.Log("DownloadCustomPacket : 1/2 " + (m_DownloadedSuccessfully ? string.Empty : _www.error));
				_www.Dispose();
			}
			{
				// The notice fetch waits at most 5 seconds and never changes the success flag; on
				// timeout or error m_TextNotice keeps its previous value.
				WWW _www = new WWW(ARPGNetwork.GDHostingURL + "test13_notice.txt");
				float timeStartNotice = Time.time;
				while(_www.isDone == false && Time.time < timeStartNotice + 5.0f)
				{
					m_DownloadingPacketMessage = "Downloading..." + (int)(_www.progress*100.0f) + "%";
					yield return null;
				}
				if(_www.isDone && _www.error == null)
					m_TextNotice = _www.text;
				m_DownloadingPacketMessage = string.Empty;
				Debug.Log("DownloadCustomPacket : 2/2 " + (m_DownloadedSuccessfully ? string.Empty : _www.error));
				_www.Dispose();
			}
			
			ReassembleLanguage(true);
			
			GameObject obj = GameObject.Find("pro_pop_UI/splash2");
			if(obj != null)
			{
				Transform trpanel = FindTransform(obj.transform, "Notice");
				// The notice panel is hidden by zero scale unless the notice text is longer than
				// five characters.
				trpanel.localScale = (m_TextNotice.Length > 5) ? Vector3.one : Vector3.zero;
				
				Transform tr = FindTransform(obj.transform, "NoticeText");
				UnityEngine.UI.Text text = tr.GetComponent<UnityEngine.UI.Text>();
				text.text = m_TextNotice;
			}
			
			Handheld.StopActivityIndicator();
			ShowWaitingPanel(false);
			
			ARPGLocalNotification.GetManager();
			if(ARPGSocial.IsPreviousInitializingFailed == false)
				ARPGSocial.Initialize();
			
			m_DownloadingPacket = false;
		}
	}

    /// <summary>
    /// Pairs a widget's RectTransform with a depth, a position and a left-side flag.
    /// </summary>
    private class WidgetPosition
    {
        public RectTransform widgetTransform;
        public int depth;
        public Vector3 position;
        public bool isLeft;
    }
}
