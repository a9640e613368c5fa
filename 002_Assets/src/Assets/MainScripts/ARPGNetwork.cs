using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class ARPGNetwork : MonoBehaviour {
#region CONSTANTS
	public const string KEY_GAMEDB = "GAMEDB";
	public const string KEY_PACKET_GAMERULE = "PACKET_GAMERULE";
	public const string KEY_PACKET_GAMERULE_VER = "PACKET_GAMERULE_VER";


	public enum EQUIPMENT
	{
		WEAPON = 0,
		SHEILD,
		ARMOR,
		PANTS,
		BELT,
		RING,
		MAXCOUNT
	}
	
	public enum RELIC
	{
		POTION = 0,
		TALISMAN,
		FAMILIAR,
		MAXCOUNT
	}
	
	public enum TUTORIAL
	{
		EQUIPMENT = 30035,
		EQUIP_DETAIL = 30036
	}
	
	public const int MaxActiveSkillSelectionCount = 3;
#endregion
	
#region INNER_CLASSES
	public struct Rank
	{
		public int rank;
		public string userID;
		public string userName;
		public string formattedValue;
	}
	
	class Packet
	{
		public string name;
		public string message;
		public string url;
		public WWWForm parameter;
		public Func<string, byte[], bool> delegate_func;
		public int retry_count;
		
		public Packet(string _name, string _message, WWWForm _param, Func<string, byte[], bool> dele, string _url = null) {
			name = _name;
			message = _message;
			parameter = _param;
			delegate_func = dele;
			url = _url != null ? _url : ARPGNetwork.ServerURL + "/datatransaction00.php";
		}
	}
#endregion

#region IN_GAME_PERISTENCE_DATA
#region
	private static float m_FPSLatestValue;
	private static int m_FPSSumCount;
	private static float m_FPSElaspedTime;

	private static string m_ServerURL = "http://game-server.example/app/test13u15/core/";
	private static string m_ServerImageURL = "http://game-server.example/app/test13u15/images/";
	private static string m_ServerPatchURL = "http://game-server.example/app/test13u15/patch/";
	
	private static string m_szAccount;
	private static string m_szPassword;
	private static string m_szNickname;
	
	private static int[]	m_HeroPartyArray;
	private static int[]	m_StagePartyArray;

	public static List<int> StageCandidateList = new List<int>();
	private static List<int>	m_HeroPartyList = new List<int>();
	private static List<int>	m_StagePartyList = new List<int>();
	
	private static Dictionary<int, CCharacterData>		m_HashCharacter = new Dictionary<int, CCharacterData>();
	private static List<int>							m_ListHero = new List<int>();
	
	private static Dictionary<int, int>		m_HashInventory = new Dictionary<int, int>();
	private static List<int>				m_ListInventory = new List<int>();
	
	public static long	MoneyGold;
	public static long	MoneySilver;
	
	private static List<int>				m_ListRewardItem = new List<int>();
	
	private static List<int>				m_ListQuestCompleted = new List<int>();
	private static List<int>				m_ListQuestJustCompleted = new List<int>();
	
	private static List<Rank>					m_ListRanking = new List<Rank>();

	public class CCharacterData
	{
		public int	classid;
		
		public int	experience;
		public int	exp_previous;
		public int	exp_present_level;
		public int	exp_next_level;
		public int	experience_max;
		public int	expcurve;
		
		public int	level;
		public int	level_max;
		public int hitpoint;
		public int hitpoint_max;
		
		public List<int>	skill_selected = new List<int>();
		public Dictionary<string, int>	passive_skill_level = new Dictionary<string, int>();
		
		public List<int>	equip_selected = new List<int>((int)EQUIPMENT.MAXCOUNT);
		public List<int>	relic_selected = new List<int>((int)RELIC.MAXCOUNT);
	}

	public static int ServerGameDBVersion	{ get; private set; }
	private static float ServerTimeLag		{ get; set; }

	public static float TimeLastestBattle	{ get; private set; }		// Time at the latest battle or reward(contact time between user and server)

	public static int	StageToContinueClassID { get; private set; }
	public static bool StageIsRaid { get; private set; }
	public static string StageRaidOwner { get; private set; }
	public static float StageTimeStarted { get; private set; }
	public static int	StageLatestTown	{ get; private set; }

	public static List<int> InventoryItemList
	{
		get { return m_ListInventory; }
	}
	
	public static List<int> LatestRewardItem
	{
		get { return m_ListRewardItem; }
	}
	
	public static List<int> QuestCompletedList
	{
		get { return m_ListQuestCompleted; }
	}
	
	public static List<Rank> RankingList
	{
		get { return m_ListRanking; }
	}
#endregion
	
	public static bool LatestPacketIsSucceeded { get; private set; }
	public static string LatestPacketMessage { get; private set; }
	private static List<Packet> m_ListPacket = new List<Packet>();
	private static bool m_IsNetworkWorking = false;
	public static bool IsNetworkBusy { get { return m_ListPacket.Count > 0 || m_IsNetworkWorking; } }
	
	#region DATA_REF_FIELD_ACCESS
	public static string Account {
		get { return m_szAccount; }
		private set {
			m_szAccount = value;
			PlayerPrefs.SetString("ACCOUNT_STRING", value);
		}
	}
	public static string Password {
		get { return m_szPassword; }
		private set {
			m_szPassword = value;
			PlayerPrefs.SetString("PASSWORD_STRING", value);
		}
	}
	public static string Nickname {
		get { return m_szNickname; }
		private set {
			m_szNickname = value;
			PlayerPrefs.SetString("NICKNAME_STRING", value);
		}
	}
	#endregion
#endregion IN_GAME_PERISTENCE_DATA

	
#region NETWORK_TELECOM_BUSINESS_LOGIC
	public static ARPGNetwork GetManager()
	{
		GameObject	obj = GameObject.Find ("ARPGNetwork");
		ARPGNetwork net = null;
		if (null != obj) {
			net = obj.GetComponent<ARPGNetwork>();
		}
		if (null != obj && null != net) {
			return net;
		}
		if (null != obj) {
			GameObject.Destroy (obj);
		}
		obj = new GameObject ("ARPGNetwork");
		net = obj.AddComponent<ARPGNetwork> ();
		DontDestroyOnLoad (obj);
		return net;
	}
	
	private static string TakeUUIDKeyChain(string alternative_UUID) {
#if UNITY_IPHONE && !UNITY_EDITOR
		string keychain_uuid = iPhonePlugin.GetUUIDKeyChain(alternative_UUID);
		iPhoneUtils.ResetBadge();
		Debug.Log ("Keychain uuid:\n" + keychain_uuid);
		return keychain_uuid != null && keychain_uuid.Length > 0 ? keychain_uuid: alternative_UUID;
#else
		return alternative_UUID;
#endif
	}
#endregion NETWORK_TELECOM_BUSINESS_LOGIC
	
#region DATA_ACQUISITION_METHOD
	private static bool CheckiOSEncryption()
	{
#if UNITY_IPHONE && !UNITY_EDITOR
		int ret = iPhonePlugin.IsAppEncrypted();
		Debug.Log ("iPhonePlugin.IsAppEncrypted:" + ret);
		if (2 == ret) return false;
#endif
		
		return true;
	}
	
	public static string UUID
	{
		get {
			string key = "##test13_uuid";
			if (PlayerPrefs.HasKey(key)) {
				return PlayerPrefs.GetString(key);
			}

			// We have to check the uuid-existence in keychain of the device if app is installed at first time
			string uuid = TakeUUIDKeyChain( SystemInfo.deviceUniqueIdentifier);
			PlayerPrefs.SetString(key, uuid);
			return uuid;
		}
	}
	
	public static bool AppEncriptionValidated { get { return CheckiOSEncryption(); } }
	public static float FPS { get { return m_FPSLatestValue; } }
	public static string DefaultServerURL { get { return "http://game-server.example/app/test13u15/core/"; } }
	public static string GDHostingURL	{ get { return "http://game-server.example/url_dist/"; } }
	public static string ServerURL { get { return m_ServerURL; } }
	public static string ServerImageURL { get { return m_ServerImageURL; } }
	public static string ServerPatchURL { get { return m_ServerPatchURL; } }
#endregion
	
#region PACKET_METHOD
	private static string GetJSONString(string text)
	{
		int index = text.IndexOf("{");
		return index >= 0 ? text.Substring(index): string.Empty;
	}
	
	public static void SendPacket_GameServerURL()
	{
		Func<string, byte[], bool> func = (string result_str, byte[] result_byte) =>
		{
			string[] arg = ARDBAccess2.ParseMultiString(result_str, ";");
			m_ServerURL = arg[0] + "core/";
			m_ServerImageURL = arg[0] + "images/";
			m_ServerPatchURL = arg[0] + "patch/";
			return true;
		};
		
		PushPacket("gameserverurl", "Connecting to server...", null, func, GDHostingURL + "test13releaseu15svraddr.html");
	}
	
	public static void SendPacket_TestPing()
	{
		WWWForm form = new WWWForm ();
		form.AddField ("action", "__test_ping");

		Func<string, byte[], bool> func = (string result_str, byte[] result_byte) =>
		{
			LatestPacketMessage = string.Empty;
			return true;
		};
		PushPacket("__test_ping", "...", form, func);
	}
	
	public static void SendPacket_DownloadDB()
	{
		ARDBAccess2 DB = ARDBAccess2.CreateDB();
		if (PlayerPrefs.HasKey(KEY_GAMEDB)) {
			DB.Clear();
			DB.AddDBFromServer( PlayerPrefs.GetString(KEY_GAMEDB) );
		}
		
		WWWForm	form = new WWWForm();
		form.AddField("action", "downloadgzipdb");
		form.AddField("dbversion", DB.Version);
		form.AddField("appversion", ReadVersion());
		form.AddField("deviceid", ARPGNetwork.UUID);
		
		Func<string, byte[], bool> func = (string result_str, byte[] result_byte) =>
		{
			byte[] result_buffer = ARCompression.Decompress(result_byte);
			string result_strdb = System.Text.Encoding.Default.GetString(result_buffer);
			Dictionary<string, object>	jsonObj = MiniJSON.Json.Deserialize( GetJSONString(result_strdb) ) as Dictionary<string, object>;
			if (null == jsonObj) return false;

			if (jsonObj.ContainsKey("message")) LatestPacketMessage = (string) jsonObj["message"];
			if (jsonObj["result"].Equals(false)) return false;
			
			if (null != jsonObj && jsonObj.ContainsKey("gamedb")) {
				DB.Clear();
				DB.AddDBFromServer(result_strdb);
				PlayerPrefs.SetString(KEY_GAMEDB, result_strdb);
			}
			return true;
		};

		PushPacket("downloaddb", "Checking DB", form, func);
	}
	
	public static void SendPacket_Login(string acc, string pw, string lvl_responseData, string lvl_signature)
	{
		Account = acc;
		Password = pw;
		
		WWWForm form = new WWWForm();
		form.AddField("action", "confirm");
		form.AddField("username", Account);
		form.AddField("password", Password);
		form.AddField("deviceid", UUID);
		form.AddField("apkhash", RichTailService.apk_hash);
		form.AddField("lvl_responsedata", string.IsNullOrEmpty(lvl_responseData) ? string.Empty: lvl_responseData);
		form.AddField("lvl_signature", string.IsNullOrEmpty(lvl_signature) ? string.Empty: lvl_signature);

		Func<string, byte[], bool> func = (string result_str, byte[] result_byte) =>
		{
			// JSON String Serialize-In
			Dictionary<string, object>	jsonObj = MiniJSON.Json.Deserialize( GetJSONString(result_str) ) as Dictionary<string, object>;
			if (jsonObj.ContainsKey("message")) LatestPacketMessage = (string) jsonObj["message"];
			if (jsonObj["result"].Equals(false)) return false;
			
			if (jsonObj.ContainsKey("gamedb_version")) {
				ServerGameDBVersion = Convert.ToInt32( jsonObj["gamedb_version"] );
			}
			ServerTimeLag = ARUtil.Seconds - Convert.ToSingle( jsonObj["time"] );
			UpdateGameData((Dictionary<string, object>) jsonObj["gamedata"]);
			LoadPartyInfo();
			if (m_HeroPartyList.Count <= 0) {
				SetPartyHero(m_ListHero.ToArray());
			}
			LoadPartyInfo();
			return true;
		};
		
		PushPacket("login", "Connecting to server...", form, func);
	}
	
	public static void SendPacket_NewStage(int stage_id)
	{
		WWWForm	form = new WWWForm();
		form.AddField("action", "newstage");
		form.AddField("username", Account);
		form.AddField("password", Password);
		form.AddField("deviceid", UUID);
		form.AddField("apkhash", RichTailService.apk_hash);
		form.AddField("stage", stage_id);
		form.AddField("party", MiniJSON.Json.Serialize(m_StagePartyList) );// use MiniJSON

		Func<string, byte[], bool> func = (string result_str, byte[] result_byte) =>
		{
			// JSON String Serialize-In
			Dictionary<string, object>	jsonObj = MiniJSON.Json.Deserialize( GetJSONString(result_str) ) as Dictionary<string, object>;
			if (jsonObj.ContainsKey("message")) LatestPacketMessage = (string) jsonObj["message"];
			if (jsonObj["result"].Equals(false)) return false;

			ServerTimeLag = ARUtil.Seconds - Convert.ToSingle( jsonObj["time"] );
			UpdateGameData(jsonObj);
			LoadPartyInfo();
			return true;
		};
		
		PushPacket("newstage", "...", form, func);
	}

	public static void SendPacket_DefeatStage(bool win, int stage_class_id, long rank_score = 99999999, int achievepercent = 100)
	{
		var	hitpoint = new Dictionary<int, int>();
		foreach (int classid in m_StagePartyList) {
			if (null != GetCharacter(classid)) hitpoint.Add( classid, GetCharacter(classid).hitpoint );
		}

		WWWForm	form = new WWWForm();
		form.AddField("action", "defeatstage");
		form.AddField("username", Account);
		form.AddField("password", Password);
		form.AddField("deviceid", UUID);
		form.AddField("apkhash", RichTailService.apk_hash);
		form.AddField("stage", stage_class_id);
		form.AddField("win", win ? 1: 0);
		form.AddField("achievepercent", achievepercent);
		form.AddField("rankscore", rank_score.ToString());
		form.AddField("hitpoint", MiniJSON.Json.Serialize(hitpoint) );
		Func<string, byte[], bool> func = (string result_str, byte[] result_byte) =>
		{
			// JSON String Serialize-In
			Dictionary<string, object>	jsonObj = MiniJSON.Json.Deserialize( GetJSONString(result_str) ) as Dictionary<string, object>;
			if (jsonObj.ContainsKey("message")) LatestPacketMessage = (string) jsonObj["message"];
			if (jsonObj["result"].Equals(false)) return false;

			ServerTimeLag = ARUtil.Seconds - Convert.ToSingle( jsonObj["time"] );
			UpdateGameData(jsonObj);
			LoadPartyInfo();
			return true;
		};

		PushPacket("defeatstage", "...", form, func);
	}
	
	public static void SendPacket_ChangeSkill(int classid, Dictionary<int, int> passive_skills)
	{
		int[] skills = GetCharacterSkill(classid);

		WWWForm	form = new WWWForm();
		form.AddField("action", "skillchange");
		form.AddField("username", Account);
		form.AddField("password", Password);
		form.AddField("deviceid", UUID);
		form.AddField("char_classid", classid);
		form.AddField("skill1", skills.Length > 0 ? skills[0]: 0);
		form.AddField("skill2", skills.Length > 1 ? skills[1]: 0);
		form.AddField("skill3", skills.Length > 2 ? skills[2]: 0);
		form.AddField("passive_skills", MiniJSON.Json.Serialize(passive_skills) );
		form.AddField("relic1", GetCharacterRelic(classid, RELIC.POTION));
		form.AddField("relic2", GetCharacterRelic(classid, RELIC.TALISMAN));
		form.AddField("relic3", GetCharacterRelic(classid, RELIC.FAMILIAR));

		Func<string, byte[], bool> func = (string result_str, byte[] result_byte) =>
		{
			// JSON String Serialize-In
			Dictionary<string, object>	jsonObj = MiniJSON.Json.Deserialize( GetJSONString(result_str) ) as Dictionary<string, object>;
			if (jsonObj.ContainsKey("message")) LatestPacketMessage = (string) jsonObj["message"];
			if (jsonObj["result"].Equals(false)) return false;
			
			ServerTimeLag = ARUtil.Seconds - Convert.ToSingle( jsonObj["time"] );
			UpdateGameData(jsonObj);
			LoadPartyInfo();
			return true;
		};

		PushPacket("skillchange", "...", form, func);
	}
	
	public static void SendPacket_ChangeEquip(int classid, List<int> equiplist_classid)
	{
		WWWForm form = new WWWForm();
		form.AddField("action", "equipchange");
		form.AddField("username", Account);
		form.AddField("password", Password);
		form.AddField("deviceid", UUID);
		form.AddField("char_classid", classid);
		form.AddField("equiplist_classid", MiniJSON.Json.Serialize(equiplist_classid) );
		
		Func<string, byte[], bool> func = (string result_str, byte[] result_byte) =>
		{
			// JSON String Serialize-In
			Dictionary<string, object>	jsonObj = MiniJSON.Json.Deserialize( GetJSONString(result_str) ) as Dictionary<string, object>;
			if (jsonObj.ContainsKey("message")) LatestPacketMessage = (string) jsonObj["message"];
			if (jsonObj["result"].Equals(false)) return false;
			
			ServerTimeLag = ARUtil.Seconds - Convert.ToSingle( jsonObj["time"] );
			UpdateGameData(jsonObj);
			LoadPartyInfo();
			return true;
		};

		PushPacket("equipchange", "...", form, func);
	}
	
	public static void SendPacket_SellItem(Dictionary<int, int> sell_buffer)
	{
		WWWForm	form = new WWWForm();
		form.AddField("action", "sellitem");
		form.AddField("username", Account);
		form.AddField("password", Password);
		form.AddField("deviceid", UUID);
		
		string json = MiniJSON.Json.Serialize(sell_buffer);
		form.AddField("sell_classid_list", json);

		Func<string, byte[], bool> func = (string result_str, byte[] result_byte) =>
		{
			// JSON String Serialize-In
			Dictionary<string, object>	jsonObj = MiniJSON.Json.Deserialize( GetJSONString(result_str) ) as Dictionary<string, object>;
			if (jsonObj.ContainsKey("message")) LatestPacketMessage = (string) jsonObj["message"];
			if (jsonObj["result"].Equals(false)) return false;
			
			ServerTimeLag = ARUtil.Seconds - Convert.ToSingle( jsonObj["time"] );
			UpdateGameData(jsonObj);
			LoadPartyInfo();
			return true;
		};

		PushPacket("sellitem", "...", form, func);
	}
	
	public static void SendPacket_UpgradeItem(int item_classid)
	{
		WWWForm	form = new WWWForm();
		form.AddField("action", "upgradeitem");
		form.AddField("username", Account);
		form.AddField("password", Password);
		form.AddField("deviceid", UUID);
		form.AddField("upgrade_classid", item_classid);

		Func<string, byte[], bool> func = (string result_str, byte[] result_byte) =>
		{
			// JSON String Serialize-In
			Dictionary<string, object>	jsonObj = MiniJSON.Json.Deserialize( GetJSONString(result_str) ) as Dictionary<string, object>;
			if (jsonObj.ContainsKey("message")) LatestPacketMessage = (string) jsonObj["message"];
			if (jsonObj["result"].Equals(false)) return false;
			
			ServerTimeLag = ARUtil.Seconds - Convert.ToSingle( jsonObj["time"] );
			UpdateGameData(jsonObj);
			LoadPartyInfo();
			return true;
		};

		PushPacket("upgradeitem", "...", form, func);
	}
	
	public static void SendPacket_UseInstantItem(int item_index)
	{
		WWWForm	form = new WWWForm();
		form.AddField("action", "useinstantitem");
		form.AddField("username", Account);
		form.AddField("password", Password);
		form.AddField("deviceid", UUID);
		form.AddField("instantitem_index", item_index);
		
		Func<string, byte[], bool> func = (string result_str, byte[] result_byte) =>
		{
			// JSON String Serialize-In
			Dictionary<string, object>	jsonObj = MiniJSON.Json.Deserialize( GetJSONString(result_str) ) as Dictionary<string, object>;
			if (jsonObj.ContainsKey("message")) LatestPacketMessage = (string) jsonObj["message"];
			if (jsonObj["result"].Equals(false)) return false;
			
			ServerTimeLag = ARUtil.Seconds - Convert.ToSingle( jsonObj["time"] );
			UpdateGameData(jsonObj);
			LoadPartyInfo();
			return true;
		};

		PushPacket("useinstantitem", "...", form, func);
	}
	
	public static void SendPacket_Nickname(string nickname)
	{
		if (string.IsNullOrEmpty(nickname)) return;
		WWWForm	form = new WWWForm();
		form.AddField("action", "nicknamechange");
		form.AddField("username", Account);
		form.AddField("password", Password);
		form.AddField("deviceid", UUID);
		form.AddField("nickname", nickname);
		
		Func<string, byte[], bool> func = (string result_str, byte[] result_byte) =>
		{
			// JSON String Serialize-In
			Dictionary<string, object>	jsonObj = MiniJSON.Json.Deserialize( GetJSONString(result_str) ) as Dictionary<string, object>;
			if (jsonObj.ContainsKey("message")) LatestPacketMessage = (string) jsonObj["message"];
			if (jsonObj["result"].Equals(false)) return false;
			
			ServerTimeLag = ARUtil.Seconds - Convert.ToSingle( jsonObj["time"] );
			UpdateGameData(jsonObj);
			LoadPartyInfo();
			return true;
		};

		PushPacket("nickname", "...", form, func);
	}
	
	public static void SendPacket_ResetGame()
	{
		WWWForm	form = new WWWForm();
		form.AddField("action", "resetaccountitem");
		form.AddField("username", Account);
		form.AddField("password", Password);
		form.AddField("deviceid", UUID);

		Func<string, byte[], bool> func = (string result_str, byte[] result_byte) =>
		{
			// JSON String Serialize-In
			Dictionary<string, object>	jsonObj = MiniJSON.Json.Deserialize( GetJSONString(result_str) ) as Dictionary<string, object>;
			if (jsonObj.ContainsKey("message")) LatestPacketMessage = (string) jsonObj["message"];
			if (jsonObj["result"].Equals(false)) return false;

			m_HashCharacter.Clear();						m_ListHero.Clear();
			m_HashInventory.Clear();						m_ListInventory.Clear();
			
			m_ListQuestCompleted.Clear();					m_ListQuestJustCompleted.Clear();
			return true;
		};
		
		PushPacket("resetgame", "...", form, func);		
	}

#region PACKETFLUSH_METHODS
	private static void PushPacket(string name, string message, WWWForm param, Func<string, byte[], bool> func, string url_force = null)
	{
		ARPGNetwork _this = GetManager();
		Packet packet = new Packet(name, message, param, func, url_force);
		m_ListPacket.Add(packet);
		
		if (!m_IsNetworkWorking) {
			m_IsNetworkWorking = true;
			_this.StartCoroutine("FlushPacket");
		}
	}
	
	IEnumerator FlushPacket()
	{
		m_IsNetworkWorking = true;
		while (m_ListPacket.Count > 0) {
			WWW www;
			if (null != m_ListPacket[0].parameter) {
				www = new WWW(m_ListPacket[0].url, m_ListPacket[0].parameter);
			}
			else {
				www = new WWW(m_ListPacket[0].url);
			}
			
			LatestPacketMessage = m_ListPacket[0].message + "(0%)";
			while (!www.isDone) {
				LatestPacketMessage = m_ListPacket[0].message + "(" + (int)(www.progress * 100.0f) + "%)";
				yield return null;
			}
			LatestPacketMessage = string.Empty;
			
			if (null == www.error) {
				Debug.Log (string.Empty + m_ListPacket[0].name + " - Sucessfully");
				try {
					LatestPacketIsSucceeded = m_ListPacket[0].delegate_func(www.text, www.bytes);
				}
				catch (Exception) { // a reply that is no JSON, or lacks what the packet reads
					LatestPacketIsSucceeded = false;
				}
				
				if (LatestPacketIsSucceeded) {
					m_ListPacket.RemoveAt(0);
				}
				else {
					Debug.Log ("Processing Error or Invalid App Error : " + LatestPacketMessage);
					m_ListPacket.RemoveAt(0); // DESTROY THE PACKET UNTIL APP IS UPDATED
				}
			}
			else {
				string name = m_ListPacket[0].name;
				if (++m_ListPacket[0].retry_count >= 2) m_ListPacket.RemoveAt(0);
				Debug.Log (string.Empty + www.error + "\nretry packet : " + name);
				LatestPacketIsSucceeded = false;
				LatestPacketMessage = "Network connection error!!! [Requires internet accessibility]";
			}
		}
		m_IsNetworkWorking = false;
	}
	
	private static void UpdateGameData(Dictionary<string, object> gamedata)
	{
		if (gamedata.ContainsKey("nickname")) {
			Nickname = (string) gamedata["nickname"];
		}
		
		if (gamedata.ContainsKey("character_list") && gamedata["character_list"] is IDictionary) {
			UpdateCharacterList((Dictionary<string, object>) gamedata["character_list"]);
		}
		
		if (gamedata.ContainsKey("inventory") && gamedata["inventory"] is IDictionary) {
			UpdateInventory((Dictionary<string, object>) gamedata["inventory"]);
		}
		if (gamedata.ContainsKey("rewarditem") && gamedata["rewarditem"] is IList) {
			m_ListRewardItem.Clear();
			foreach (var child in (List<object>) gamedata["rewarditem"]) {
				m_ListRewardItem.Add( Convert.ToInt32(child) );
			}
		}
		
		if (gamedata.ContainsKey("quest_completed") && gamedata["quest_completed"] is IList) {
			UpdateQuestList( (List<object>) gamedata["quest_completed"], null );
		}
		if (gamedata.ContainsKey("quest_justcompleted") && gamedata["quest_justcompleted"] is IList) {
			UpdateQuestList( null, (List<object>) gamedata["quest_justcompleted"] );
		}
		
		
		if (gamedata.ContainsKey("timelatestbattle")) {
			TimeLastestBattle = ServerTimeLag + (long) gamedata["timelatestbattle"];
		}
		
		if (gamedata.ContainsKey("silver")) {
			MoneySilver = Convert.ToInt64( gamedata["silver"] );
		}
		if (gamedata.ContainsKey("gold")) {
			MoneyGold = Convert.ToInt64( gamedata["gold"] );
		}

		if (gamedata.ContainsKey("stage_latest_town")) {
			StageLatestTown = Convert.ToInt32( gamedata["stage_latest_town"] );
		}
		if (gamedata.ContainsKey("stage_cand_list")) {
			StageCandidateList = new List<int>();
			foreach (var val in (List<object>) gamedata["stage_cand_list"]) {
				StageCandidateList.Add( Convert.ToInt32(val) );
			}
		}
		if (gamedata.ContainsKey("stage_tocontinue")) {
			StageToContinueClassID = Convert.ToInt32( gamedata["stage_tocontinue"] );
		}

		if (gamedata.ContainsKey("stage_now_is_raid")) {
			StageIsRaid = gamedata["stage_now_is_raid"].Equals(true);
		}
		if (gamedata.ContainsKey("stage_now_time_started")) {
			StageTimeStarted = ServerTimeLag + Convert.ToSingle( gamedata["stage_now_time_started"] );
		}
		
		if (gamedata.ContainsKey("rank_result")) {
			List<object> rankDataset = (List<object>) gamedata["rank_result"];
			m_ListRanking.Clear();
			for (int i = 0; i < rankDataset.Count; ++i) {
				List<object> rankRow = (List<object>) rankDataset[i];
				Rank rank = new Rank();
				rank.rank = Convert.ToInt32( rankRow[0] );
				rank.userName = rankRow[1].ToString();
				rank.formattedValue = rankRow[2].ToString();
				m_ListRanking.Add( rank );
			}
		}
	}
	
	private static void UpdateInventory(Dictionary<string, object> invenlist)
	{
		foreach (string key in invenlist.Keys) {
			int classid = Convert.ToInt32(key);
			int count = Convert.ToInt32(invenlist[key]);
			if (m_HashInventory.ContainsKey(classid)) {
				if (count > 0) {
					m_HashInventory[classid] = count;
				}
				else {
					m_HashInventory.Remove(classid);
				}
			}
			else if (count > 0) {
				m_HashInventory.Add(classid, count);
			}
		}
		m_ListInventory.Clear();
		m_ListInventory.AddRange( m_HashInventory.Keys );
		m_ListInventory.Sort();
	}
	
	private static void UpdateCharacterList(Dictionary<string, object> charlist)
	{
		foreach (string key in charlist.Keys) {
			Dictionary<string, object> chardict = (Dictionary<string, object>) charlist[key];
			CCharacterData data = new CCharacterData();

			object crefData = data;
			ARSerialize.Deserialize(ref crefData, chardict);
			data = crefData as CCharacterData;

			if (m_HashCharacter.ContainsKey(data.classid)) {
				m_HashCharacter[data.classid] = data;
			}
			else {
				m_HashCharacter.Add(data.classid, data);
			}
		}
		m_ListHero.Clear();
		foreach (int key in m_HashCharacter.Keys) {
			m_ListHero.Add(key);
		}
	}
	
	private static void UpdateQuestList(List<object> questlist, List<object> questjust)
	{
		if (null != questlist) {
			foreach (object child in questlist) {
				int questid = 0;
				if (!int.TryParse(child.ToString(), out questid)) continue;
				if (!m_ListQuestCompleted.Contains(questid) ) {
					m_ListQuestCompleted.Add(questid);
				}
			}
		}
		if (null != questjust) {
			m_ListQuestJustCompleted.Clear();
			
			foreach (object child in questjust) {
				int questid = 0;
				if (!int.TryParse(child.ToString(), out questid)) continue;
				if (!m_ListQuestCompleted.Contains(questid) ) {
					m_ListQuestCompleted.Add(questid);
				}
				if (!m_ListQuestJustCompleted.Contains(questid) ) {
					m_ListQuestJustCompleted.Add(questid);
				}
			}
		}		
	}
#endregion
#endregion
	
#region GAME_INTERACTION_METHOD
	// GETTER methods
	public static CCharacterData GetCharacter(int classid)
	{
		if (m_HashCharacter.ContainsKey(classid)) {
			return m_HashCharacter[classid];
		}
		return null;
	}
	
	public static List<int> GetCharacterList()
	{
		return new List<int> (m_HashCharacter.Keys);
	}
	public static List<int> GetHeroCharacterList()
	{
		List<int> herolist = new List<int>();
		foreach (CCharacterData data in m_HashCharacter.Values) {
			if (data.classid <= 30000 || data.classid > 39999) continue;
			herolist.Add(data.classid);
		}
		herolist.Sort();
		return herolist;
	}
	
	
	
	public static void SwapCharacterSkill(int char_classid, int skill_classid)
	{
		CCharacterData target = GetCharacter(char_classid);
		if (null == target) return;
		
		if (target.skill_selected.Contains(skill_classid)) {
			target.skill_selected.Remove(skill_classid);
		}
		else {
			target.skill_selected.Add(skill_classid);
			if (target.skill_selected.Count > MaxActiveSkillSelectionCount) {
				target.skill_selected.Remove(0);
				if (target.skill_selected.Count > MaxActiveSkillSelectionCount) target.skill_selected.RemoveAt(0);
			}
		}
		SavePartyInfo();
	}
	
	public static int[] GetCharacterSkill(int char_classid)
	{
		CCharacterData data = GetCharacter(char_classid);
		if (null == data) return new int[0];
		return data.skill_selected.ToArray();
	}
	
	public static int GetCharacterPassiveSkillLevel(int char_classid, int skillid)
	{
		CCharacterData data = GetCharacter(char_classid);
		if (null == data) return 0;
		if (null == data.passive_skill_level) return 0;
		return Mathf.Max(0, data.passive_skill_level.ContainsKey(skillid.ToString()) ? data.passive_skill_level[(skillid.ToString())]: 0 );
	}
	
	public static void SetCharacterEquip(int char_classid, EQUIPMENT index, int equip_classid)
	{
		CCharacterData target = GetCharacter(char_classid);
		if (null == target) return;
		target.equip_selected[(int)index] = equip_classid;
	}
	
	public static int GetCharacterEquip(int char_classid, EQUIPMENT index)
	{
		CCharacterData target = GetCharacter(char_classid);
		if (null == target) return 0;
		if (EQUIPMENT.MAXCOUNT == index) return 0;
		return target.equip_selected[(int)index];
	}

	private static bool Contains<T>(T[] list, T item)
	{
		if (null == list || list.Length <= 0) return false;
		for (int i = 0; i < list.Length; ++i) {
			if (list[i].Equals( item )) return true;
		}
		return false;
	}
	
	public static bool IsRelicType(ARDBAccess2 DB, int classid)
	{
		Character01.CHARTYPE type = Character01.GetCharType(DB, classid);
		return type == Character01.CHARTYPE.relic_potion || type == Character01.CHARTYPE.relic_talisman || type == Character01.CHARTYPE.relic_familiar;
	}

	public static RELIC GetRelicType(ARDBAccess2 DB, int classid)
	{
		switch (Character01.GetCharType(DB, classid)) {
		case Character01.CHARTYPE.relic_potion:		return RELIC.POTION;
		case Character01.CHARTYPE.relic_talisman:	return RELIC.TALISMAN;
		case Character01.CHARTYPE.relic_familiar:	return RELIC.FAMILIAR;
		default:	return RELIC.MAXCOUNT;
		}
	}
	
	public static void SetCharacterRelic(int char_classid, RELIC index, int equip_classid)
	{
		CCharacterData target = GetCharacter(char_classid);
		if (null == target || index == RELIC.MAXCOUNT) return;
		target.relic_selected[(int)index] = equip_classid;
	}
	
	public static int GetCharacterRelic(int char_classid, RELIC index)
	{
		CCharacterData target = GetCharacter(char_classid);
		if (null == target || index == RELIC.MAXCOUNT) return 0;
		return target.relic_selected[(int)index];
	}

	private static float StatOnItem(ARDBAccess2 DB, string field_name, int char_classid)
	{
		CCharacterData target = GetCharacter(char_classid);
		if (null == target) return 0;
		
		float item_value = 0;
		for (int i = 0; i < target.equip_selected.Count; ++i) {
			if (target.equip_selected[i] <= 0 || !DB.IsExist(target.equip_selected[i])) continue;
			item_value += DB.GetDBNumber(target.equip_selected[i], field_name);
		}
		for (int i = 0; i < target.relic_selected.Count; ++i) {
			if (target.relic_selected[i] <= 0 || !DB.IsExist(target.relic_selected[i])) continue;
			item_value += DB.GetDBNumber(target.relic_selected[i], field_name);
		}
		return item_value;
	}
	
	private static float StatOnPassiveSkill(ARDBAccess2 DB, string field_name, int char_classid, Dictionary<int, int> skill_bonus = null)
	{
		float passive_value = 0;

		int[] passive_skills = DB.GetDBMultiInteger(char_classid, "passive_skill", ";");
		if (null != passive_skills) {
			for (int i = 0; i < passive_skills.Length; ++i) {
				if (passive_skills[i] <= 0 || !DB.IsExist(passive_skills[i])) continue;
				int level = GetCharacterPassiveSkillLevel(char_classid, passive_skills[i]);
				if (null != skill_bonus && skill_bonus.ContainsKey(passive_skills[i])) {
					level += skill_bonus[passive_skills[i]];
				}
				float factor = DB.GetDBNumber(passive_skills[i], field_name);
				passive_value += (level * factor);
			}
		}
		
		return passive_value;
	}
	
	public static float GetCharacterEquipAttackPower(ARDBAccess2 DB, int char_classid, Dictionary<int, int> skill_bonus = null)
	{
		float item = StatOnItem(DB, "base_attack", char_classid);
		float passive = StatOnPassiveSkill(DB, "effect_attackbonus", char_classid, skill_bonus) * 0.01f;
		item *= 1+passive;
		return item;
	}
	
	public static float GetCharacterEquipAttackSpeed(ARDBAccess2 DB, int char_classid, Dictionary<int, int> skill_bonus = null)
	{
		float item = StatOnItem(DB, "atk_speed", char_classid);
		item += StatOnPassiveSkill(DB, "effect_attackspeedbonus", char_classid, skill_bonus);
		return item;
	}	
	
	public static float GetCharacterEquipMovingSpeed(ARDBAccess2 DB, int char_classid, Dictionary<int, int> skill_bonus = null)
	{
		float item = StatOnItem(DB, "move_speed", char_classid);
		item += StatOnPassiveSkill(DB, "effect_movespeedbonus", char_classid, skill_bonus);
		return item;
	}
	
	public static float GetCharacterEquipCriticalRate(ARDBAccess2 DB, int char_classid, Dictionary<int, int> skill_bonus = null)
	{
		float item = StatOnItem(DB, "critical", char_classid);
		item += StatOnPassiveSkill(DB, "effect_critical", char_classid, skill_bonus);
		return item;
	}
	
	public static float GetCharacterEquipHitRate(ARDBAccess2 DB, int char_classid, Dictionary<int, int> skill_bonus = null)
	{
		float item = StatOnItem(DB, "hit_rate", char_classid);
		item += StatOnPassiveSkill(DB, "effect_hitrate", char_classid, skill_bonus);
		return item;
	}
	
	public static float GetCharacterEquipEvadeRate(ARDBAccess2 DB, int char_classid, Dictionary<int, int> skill_bonus = null)
	{
		float item = StatOnItem(DB, "evade_rate", char_classid);
		item += StatOnPassiveSkill(DB, "effect_evaderate", char_classid, skill_bonus);
		return item;
	}
	
	public static float GetCharacterEquipDefensePower(ARDBAccess2 DB, int char_classid, Dictionary<int, int> skill_bonus = null)
	{
		float item = StatOnItem(DB, "base_defense", char_classid);
		float passive = StatOnPassiveSkill(DB, "effect_defensebonus", char_classid, skill_bonus) * 0.01f;
		item *= 1+passive;
		return item;
	}
	
	public static float GetCharacterEquipHitpoint(ARDBAccess2 DB, int char_classid, Dictionary<int, int> skill_bonus = null)
	{
		float item = StatOnItem(DB, "base_hp", char_classid);
		float passive = StatOnPassiveSkill(DB, "effect_hpbonus", char_classid, skill_bonus) * 0.01f;
		item *= 1+passive;
		return item;
	}
	
	private static Dictionary<int, float> GetCharacterSkillInvokerList(ARDBAccess2 DB, int char_classid, string field_name)
	{
		List<int> list = new List<int>();
		list.Add(char_classid);
		if (null != GetCharacter(char_classid) && null != GetCharacter(char_classid).equip_selected) {
			list.AddRange( GetCharacter(char_classid).equip_selected );
		}

		// Character, Item
		
		Dictionary<int, float>	mapper = new Dictionary<int, float>();
		for (int j = 0; j < list.Count; ++j) {
			int classid = list[j];
			int[] skillatkary = DB.GetDBMultiInteger(classid, field_name, ";");
			for (int i = 0; null != skillatkary && i < skillatkary.Length; i+=2) {
				if (mapper.ContainsKey(skillatkary[i])) {
					mapper[skillatkary[i]] = Mathf.Max(skillatkary[i+1] * 0.01f, mapper[skillatkary[i]]);
				}
				else {
					mapper.Add(skillatkary[i], skillatkary[i+1] * 0.01f);
				}
			}
		}
		
		// Relics
		int[] relics = new int[] { GetCharacterRelic(char_classid, RELIC.POTION),
			GetCharacterRelic(char_classid, RELIC.TALISMAN), GetCharacterRelic(char_classid, RELIC.FAMILIAR) };
		for (int j = 0; j < relics.Length; ++j) {
			int classid = relics[j];
			int[] skillatkary = DB.GetDBMultiInteger(classid, field_name, ";");
			for (int i = 0; null != skillatkary && i < skillatkary.Length; i+=2) {
				if (mapper.ContainsKey(skillatkary[i])) {
					mapper[skillatkary[i]] = Mathf.Max(skillatkary[i+1] * 0.01f, mapper[skillatkary[i]]);
				}
				else {
					mapper.Add(skillatkary[i], skillatkary[i+1] * 0.01f);
				}
			}
		}
		
		return mapper;
	}
	
	public static Dictionary<int, float> GetCharacterSkillAttackInvoke(ARDBAccess2 DB, int char_classid)
	{
		return GetCharacterSkillInvokerList(DB, char_classid, "attackinvoke_skill");
	}
	public static Dictionary<int, float> GetCharacterSkillDefenseInvoke(ARDBAccess2 DB, int char_classid)
	{
		return GetCharacterSkillInvokerList(DB, char_classid, "defenseinvoke_skill");
	}
	public static Dictionary<int, float> GetCharacterSkillKillInvoke(ARDBAccess2 DB, int char_classid)
	{
		return GetCharacterSkillInvokerList(DB, char_classid, "killinvoke_skill");
	}
	public static Dictionary<int, float> GetCharacterSkillDeadInvoke(ARDBAccess2 DB, int char_classid)
	{
		return GetCharacterSkillInvokerList(DB, char_classid, "deadinvoke_skill");
	}
#endregion

	
	// Inventory Item
	// GETTER methods
	public static int GetInventoryItemCount(int classid)
	{
		return m_HashInventory.ContainsKey(classid) ? m_HashInventory[(classid)]: 0;
	}
	
#region
	// STATE methods
	
	public static void ClearParty()
	{
		m_StagePartyList.Clear();
		m_HeroPartyList.Clear();
	}
	
	public static void RefreshPartyInfo()
	{
		if (m_HeroPartyList.Count > 1) m_HeroPartyList.RemoveRange(1, m_HeroPartyList.Count - 1);
		m_HeroPartyArray = m_HeroPartyList.ToArray();
		m_StagePartyList.Clear();
		m_StagePartyList.AddRange(m_HeroPartyList);
		m_StagePartyArray = m_StagePartyList.ToArray();
	}
	
	public static void SetPartyHero(int[] list_classid)
	{
		m_HeroPartyList.Clear();
		foreach (int classid in list_classid) {
			m_HeroPartyList.Add(classid);
		}
		RefreshPartyInfo();
		SavePartyInfo();
	}
	
	public static void SwapPartyHero(int classid)
	{
		if (classid < 10000) return;
		if (m_HeroPartyList.Contains(classid)) {
			m_HeroPartyList.Remove(classid);
		}
		else {
			m_HeroPartyList.Add(classid);
		}
		if (m_HeroPartyList.Count > 1) {
			m_HeroPartyList.RemoveRange(1, m_HeroPartyList.Count - 1);
		}
		RefreshPartyInfo();
		SavePartyInfo();
	}
	
	public static int GetPartyHero(int index)
	{
		return m_HeroPartyArray.Length > index ? m_HeroPartyArray[index] : 0;
	}
	
	public static bool IsPartyMember(int classid)
	{
		return m_StagePartyList.Contains(classid);
	}
	
	public static int[] GetPartyList()
	{
		return m_StagePartyArray;
	}
	
	public static int GetPartyMinLevel()
	{
		int minlevel = int.MaxValue;
		int[] party = GetPartyList();
		if (null == party || party.Length <= 0) return minlevel;
		for (int i = 0; i < party.Length; ++i) {
			CCharacterData data = GetCharacter(party[i]);
			if (null == data) continue;
			minlevel = Mathf.Min(minlevel, data.level);
		}
		return minlevel;
	}
	public static int GetPartyMaxLevel()
	{
		int maxlevel = 0;
		int[] party = GetPartyList();
		if (null == party || party.Length <= 0) return maxlevel;
		for (int i = 0; i < party.Length; ++i) {
			CCharacterData data = GetCharacter(party[i]);
			if (null == data) continue;
			maxlevel = Mathf.Max(maxlevel, data.level);
		}
		return maxlevel;
	}
	
	private static void SavePartyInfo()
	{
		Dictionary<string, object>	obj = new Dictionary<string, object>();
		obj.Add("m_HeroPartyList", m_HeroPartyList);
		
		string json = MiniJSON.Json.Serialize(obj);
		PlayerPrefs.SetString("PARTYINFO", json);
	}
	
	private static void LoadDefaultPartyInfo()
	{
		List<int> herolist = GetHeroCharacterList();
		m_HeroPartyList = new List<int> (herolist);
		RefreshPartyInfo();
	}
	
	private static void LoadPartyInfo()
	{
		string json = PlayerPrefs.GetString("PARTYINFO");
		Dictionary<string, object>	obj = null;
		if (null != json && json.Length > 0) {
			obj = (Dictionary<string, object>) MiniJSON.Json.Deserialize(json);
		}
		m_HeroPartyList = new List<int>();

		object listpartyObj = null != obj ? obj["m_HeroPartyList"]: null;
		object listpartyObj2 = null != obj ? obj["m_HeroPartyList"]: null;
		if (null != obj && null != listpartyObj && null != listpartyObj2 && listpartyObj is IList && listpartyObj2 is IList) {
			foreach (object child in (List<object>) obj["m_HeroPartyList"]) {
				m_HeroPartyList.Add(Convert.ToInt32(child) );
			}
			RefreshPartyInfo();
		}
		
		if (m_HeroPartyList.Count <= 0) {
			LoadDefaultPartyInfo();
		}
	}
	
	public static bool IsQuestCompleted(int questid)
	{
		return m_ListQuestCompleted.Contains(questid);
	}
	
	public static bool IsQuestJustCompleted(int questid)
	{
		return m_ListQuestJustCompleted.Contains(questid);
	}

#endregion
	
	
#region MANAGER_COMPONENT
	private void Awake()
	{
		RichTailService.GetManager();
		
		LatestPacketIsSucceeded = true;
		
		// load party info
		LoadPartyInfo();
	}
	
	
	private void Update()
	{
		m_FPSSumCount ++;
		m_FPSElaspedTime += Time.deltaTime;
		if (m_FPSElaspedTime > 5.0f) {
			m_FPSLatestValue = m_FPSSumCount / m_FPSElaspedTime;
			m_FPSSumCount = 0;
			m_FPSElaspedTime = 0.0f;
		}
	}
#endregion


	
#region
	public static string ReadVersion()
	{
		return "641";
	}
#endregion
}
