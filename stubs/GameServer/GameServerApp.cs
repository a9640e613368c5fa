// Stand-in for the game's HTTP server game-server.example (see README): answers what ARPGNetwork and SceneLobby03 ask.
using System.Diagnostics;
using System.Globalization;
using System.IO.Compression;
using System.Text.Json;

public static class GameServerApp
{
	// Builds the server on the given command line (e.g. "--urls", "http://127.0.0.1:8089"), starts it and returns it.
	public static WebApplication Start(params string[] args)
	{
		WebApplication app = WebApplication.CreateBuilder(args).Build();
		var game = new GameService(AppContext.BaseDirectory);
		// The client builds ServerURL + "/datatransaction00.php" on a URL that ends in '/'.
		app.Use((ctx, next) => { ctx.Request.Path = new PathString(ctx.Request.Path.Value.Replace("//", "/")); return next(ctx); });
		app.UseRouting();
		app.MapGet("/url_dist/test13releaseu15svraddr.html", (HttpRequest req) => "http://" + req.Host + "/app/test13u15/;");
		app.MapGet("/url_dist/test13_notice.txt", () => game.Notice);
		app.MapGet("/app/test13u15/core/json/_gamerule.bin.txt", () => Results.Bytes(game.GameRuleGzip, "application/octet-stream"));
		app.MapPost("/app/test13u15/core/datatransaction00.php", game.Transact);
		app.Start();
		return app;
	}
}

// The rows and fields of json_db (ARDBAccess2 format: key = classid*1000+field, the row classid/10000*10000 names the fields).
class GameDB
{
	public readonly int Version;
	public readonly JsonElement Table;
	readonly Dictionary<int, JsonElement> m_Cells = new();
	readonly Dictionary<string, int> m_Fields = new();

	public GameDB(string json)
	{
		Table = JsonDocument.Parse(json).RootElement;
		foreach (JsonProperty p in Table.EnumerateObject()) {
			if (p.Name == "version") Version = p.Value.GetInt32();
			if (!int.TryParse(p.Name, out int key)) continue;
			m_Cells[key] = p.Value;
			if (key / 1000 % 10000 == 0) m_Fields[p.Value.ToString() + "+" + key / 1000] = key % 1000;
		}
	}

	public bool Exists(int id) => m_Cells.ContainsKey(id * 1000 + 1);
	public string Text(int id, string field) =>
		m_Fields.TryGetValue(field + "+" + id / 10000 * 10000, out int f) && m_Cells.TryGetValue(id * 1000 + f, out JsonElement v) ? v.ToString() : "";
	public double Number(int id, string field) => double.TryParse(Text(id, field), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
	public int Int(int id, string field) => (int)Number(id, field);
	public int[] Ints(int id, string field) =>
		Text(id, field).Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(int.Parse).ToArray();
}

class Hero
{
	public int Experience { get; set; }
	public int ExpPrevious { get; set; }
	public int? Hitpoint { get; set; }
	public List<int> SkillSelected { get; set; } = [0, 0, 0];
	public Dictionary<string, int> PassiveSkillLevel { get; set; } = new();
	public List<int> EquipSelected { get; set; } = [0, 0, 0, 0, 0, 0];
	public List<int> RelicSelected { get; set; } = [0, 0, 0];
}

class Account
{
	public string Password { get; set; }
	public string Nickname { get; set; } = "";
	public long Silver { get; set; }
	public long Gold { get; set; }
	public int StageLatestTown { get; set; }
	public int StageToContinue { get; set; }
	public List<int> Party { get; set; } = [];
	public List<int> QuestCompleted { get; set; } = [];
	public SortedDictionary<int, int> Inventory { get; set; } = new();
	public SortedDictionary<int, Hero> Characters { get; set; } = new();
}

class Seed
{
	public string Notice { get; set; }
	public Account NewAccount { get; set; }
}

// What one request changes besides the account: the items whose count it changed, and the reply's own fields.
class Reply
{
	public readonly HashSet<int> Touched = [];
	public readonly Dictionary<string, object> Fields = new();
}

class GameService
{
	static readonly JsonSerializerOptions SeedJson = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower, ReadCommentHandling = JsonCommentHandling.Skip };
	static readonly string[] EquipTypes = { "weapon", "shield", "armor", "pants", "belt", "ring" };
	static readonly string[] RelicTypes = { "relic_potion", "relic_talisman", "relic_familiar" };

	readonly object m_Lock = new();
	readonly Stopwatch m_Clock = Stopwatch.StartNew();
	readonly Seed m_Seed;
	readonly GameDB m_DB;
	readonly Dictionary<string, Account> m_Accounts = new();
	readonly Dictionary<string, Func<Account, IFormCollection, Reply, string>> m_Actions;

	public string Notice => m_Seed.Notice;
	public byte[] GameRuleGzip { get; }

	public GameService(string dir)
	{
		m_Seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(dir, "accounts.json")), SeedJson);
		m_DB = new GameDB(File.ReadAllText(FindResource(dir, "TextAsset/json_db")));
		GameRuleGzip = Gzip(File.ReadAllBytes(FindResource(dir, "textasset/_gamerule")));
		m_Actions = new() {
			["newstage"] = NewStage, ["defeatstage"] = DefeatStage, ["skillchange"] = SkillChange, ["equipchange"] = EquipChange,
			["sellitem"] = SellItem, ["upgradeitem"] = UpgradeItem, ["useinstantitem"] = UseInstantItem, ["nicknamechange"] = Nickname,
		};
	}

	// Resources paths are matched without case and extension, as Unity's Resources.Load does.
	static string FindResource(string dir, string path) =>
		Directory.EnumerateFiles(Path.Combine(dir, "Resources"), "*", SearchOption.AllDirectories).First(f =>
			string.Equals(Path.ChangeExtension(Path.GetRelativePath(Path.Combine(dir, "Resources"), f), null).Replace('\\', '/'), path, StringComparison.OrdinalIgnoreCase));

	static byte[] Gzip(byte[] data)
	{
		using var ms = new MemoryStream();
		using (var gz = new GZipStream(ms, CompressionLevel.Optimal)) gz.Write(data);
		return ms.ToArray();
	}

	public async Task<IResult> Transact(HttpRequest req)
	{
		IFormCollection form = req.HasFormContentType ? await req.ReadFormAsync() : FormCollection.Empty;
		string action = form["action"];
		lock (m_Lock) {
			if (action == "downloadgzipdb")
				return Results.Bytes(Gzip(JsonSerializer.SerializeToUtf8Bytes(DownloadDB(form))), "application/octet-stream");
			return Results.Text(JsonSerializer.Serialize(Answer(action, form)), "application/json");
		}
	}

	Dictionary<string, object> Result(bool ok, string message) => new() { ["result"] = ok, ["message"] = message, ["time"] = Math.Round(m_Clock.Elapsed.TotalSeconds, 3) };

	Dictionary<string, object> DownloadDB(IFormCollection form)
	{
		var reply = Result(true, "");
		if (Int(form, "dbversion") == m_DB.Version) return reply;
		reply["version"] = m_DB.Version;
		reply["gamedb"] = m_DB.Table;
		return reply;
	}

	Dictionary<string, object> Answer(string action, IFormCollection form)
	{
		string device = form["deviceid"];
		if (action == "__test_ping") return Result(true, "");
		if (action == "confirm") {
			if (string.IsNullOrEmpty(device)) return Result(false, "no device id");
			if (!m_Accounts.TryGetValue(device, out Account fresh)) m_Accounts[device] = fresh = NewAccount();
			if (form["password"] != fresh.Password) return Result(false, "wrong password");
			var login = Result(true, "");
			login["gamedb_version"] = m_DB.Version;
			login["gamedata"] = State(fresh, new Reply());
			return login;
		}
		if (action != "resetaccountitem" && !m_Actions.ContainsKey(action ?? "")) return Result(false, "unknown action: " + action);
		if (device == null || !m_Accounts.TryGetValue(device, out Account account)) return Result(false, "unknown account: log in first");
		if (form["password"] != account.Password) return Result(false, "wrong password");
		if (action == "resetaccountitem") {
			m_Accounts[device] = NewAccount();
			return Result(true, "");
		}

		Account work = Clone(account);
		var change = new Reply();
		string error = m_Actions[action](work, form, change);
		if (error != null) return Result(false, error);
		m_Accounts[device] = work;
		var reply = Result(true, "");
		foreach (var kv in State(work, change)) reply[kv.Key] = kv.Value;
		return reply;
	}

	static Account Clone(Account a) => JsonSerializer.Deserialize<Account>(JsonSerializer.Serialize(a, SeedJson), SeedJson);

	Account NewAccount()
	{
		Account a = Clone(m_Seed.NewAccount);
		foreach (var (classid, hero) in a.Characters) hero.Hitpoint ??= HitpointMax(classid, Level(classid, hero.Experience));
		return a;
	}

	// The game data the client reads (UpdateGameData); items this request used up are sent with count 0 so the client drops them.
	Dictionary<string, object> State(Account a, Reply change)
	{
		var inventory = new Dictionary<string, int>();
		foreach (int id in change.Touched) inventory[id.ToString()] = Count(a, id);
		foreach (var (id, count) in a.Inventory) inventory[id.ToString()] = count;
		var characters = new Dictionary<string, object>();
		foreach (var (classid, hero) in a.Characters) characters[classid.ToString()] = CharacterData(classid, hero);
		var state = new Dictionary<string, object> {
			["nickname"] = a.Nickname, ["character_list"] = characters, ["inventory"] = inventory, ["quest_completed"] = a.QuestCompleted,
			["silver"] = a.Silver, ["gold"] = a.Gold, ["stage_latest_town"] = a.StageLatestTown, ["stage_tocontinue"] = a.StageToContinue,
		};
		foreach (var kv in change.Fields) state[kv.Key] = kv.Value;
		return state;
	}

	// Level L begins at expcurve * (L-1) * L / 2 experience; hit points grow as Character01.GetLevelStatus computes them.
	static int ExpAt(int curve, int level) => curve * (level - 1) * level / 2;
	int MaxLevel(int classid) => Math.Max(1, m_DB.Int(classid, "max_level"));
	int Level(int classid, int exp)
	{
		int level = 1;
		while (level < MaxLevel(classid) && exp >= ExpAt(m_DB.Int(classid, "expcurve"), level + 1)) level++;
		return level;
	}
	int HitpointMax(int classid, int level) => (int)(m_DB.Number(classid, "base_hp") + Math.Pow(1.166, level - 1) * m_DB.Number(classid, "level_hp"));

	Dictionary<string, object> CharacterData(int classid, Hero h)
	{
		int curve = m_DB.Int(classid, "expcurve"), level = Level(classid, h.Experience), max = MaxLevel(classid);
		return new() {
			["classid"] = classid, ["experience"] = h.Experience, ["exp_previous"] = h.ExpPrevious, ["exp_present_level"] = ExpAt(curve, level),
			["exp_next_level"] = ExpAt(curve, Math.Min(level + 1, max)), ["experience_max"] = ExpAt(curve, max), ["expcurve"] = curve,
			["level"] = level, ["level_max"] = max, ["hitpoint"] = h.Hitpoint, ["hitpoint_max"] = HitpointMax(classid, level),
			["skill_selected"] = h.SkillSelected, ["passive_skill_level"] = h.PassiveSkillLevel,
			["equip_selected"] = h.EquipSelected, ["relic_selected"] = h.RelicSelected,
		};
	}

	static int Int(IFormCollection f, string key) => int.TryParse(f[key], out int v) ? v : 0;
	static T Json<T>(IFormCollection f, string key) where T : new() =>
		string.IsNullOrEmpty(f[key]) ? new T() : JsonSerializer.Deserialize<T>(f[key].ToString());
	static int Count(Account a, int id) => a.Inventory.TryGetValue(id, out int c) ? c : 0;
	static void AddItem(Account a, Reply change, int id, int delta)
	{
		int count = Count(a, id) + delta;
		if (count > 0) a.Inventory[id] = count; else a.Inventory.Remove(id);
		change.Touched.Add(id);
	}

	// Actions: each changes the account (a copy, kept only on success) and returns null, or returns the message of a refusal.
	string NewStage(Account a, IFormCollection f, Reply change)
	{
		int stage = Int(f, "stage");
		if (!m_DB.Exists(stage)) return "unknown stage " + stage;
		List<int> party = Json<List<int>>(f, "party");
		if (party.Any(id => !a.Characters.ContainsKey(id))) return "the party has a hero you do not have";
		a.Party = party;
		a.StageToContinue = stage;
		if (m_DB.Int(stage, "dungeon") == 0 && m_DB.Int(stage, "siege") == 0) a.StageLatestTown = stage;
		change.Fields["stage_now_time_started"] = Math.Round(m_Clock.Elapsed.TotalSeconds, 3);
		return null;
	}

	string DefeatStage(Account a, IFormCollection f, Reply change)
	{
		int stage = Int(f, "stage");
		if (!m_DB.Exists(stage)) return "unknown stage " + stage;
		var hitpoint = Json<Dictionary<int, int>>(f, "hitpoint");
		if (hitpoint.Keys.Any(id => !a.Characters.ContainsKey(id))) return "the party has a hero you do not have";
		foreach (var (id, hp) in hitpoint) a.Characters[id].Hitpoint = Math.Clamp(hp, 0, HitpointMax(id, Level(id, a.Characters[id].Experience)));
		a.StageToContinue = 0;
		var rewards = new List<int>();
		var quests = new List<int>();
		if (Int(f, "win") != 0) {
			quests.AddRange(m_DB.Ints(stage, "quest_completed"));
			a.QuestCompleted.AddRange(quests.Where(q => !a.QuestCompleted.Contains(q)));
			foreach (int id in hitpoint.Keys) GainExperience(id, a.Characters[id], m_DB.Int(stage, "reward_exp"));
			a.Silver += m_DB.Int(stage, "reward_silver");
			rewards.AddRange(m_DB.Ints(stage, "reward_item"));
			foreach (int item in rewards) AddItem(a, change, item, 1);
		}
		change.Fields["rewarditem"] = rewards;
		change.Fields["quest_justcompleted"] = quests;
		change.Fields["timelatestbattle"] = (long)m_Clock.Elapsed.TotalSeconds;
		return null;
	}

	void GainExperience(int classid, Hero h, int gain)
	{
		int before = Level(classid, h.Experience);
		h.ExpPrevious = h.Experience;
		h.Experience = Math.Min(h.Experience + gain, ExpAt(m_DB.Int(classid, "expcurve"), MaxLevel(classid)));
		int after = Level(classid, h.Experience);
		if (after > before) h.Hitpoint = HitpointMax(classid, after);
	}

	string SkillChange(Account a, IFormCollection f, Reply change)
	{
		int classid = Int(f, "char_classid");
		if (!a.Characters.TryGetValue(classid, out Hero hero)) return "you do not have the hero " + classid;
		int level = Level(classid, hero.Experience);
		var skills = new List<int> { Int(f, "skill1"), Int(f, "skill2"), Int(f, "skill3") };
		foreach (int skill in skills)
			if (skill != 0 && (!m_DB.Ints(classid, "special_skill").Contains(skill) || m_DB.Int(skill, "level_restriction") > level)) return "skill " + skill + " is not available";
		long cost = 0;
		foreach (var (skill, levels) in Json<Dictionary<int, int>>(f, "passive_skills")) {
			int now = hero.PassiveSkillLevel.GetValueOrDefault(skill.ToString());
			if (!m_DB.Ints(classid, "passive_skill").Contains(skill) || levels < 0 || now + levels > m_DB.Int(skill, "max_level")) return "skill " + skill + " cannot reach that level";
			for (int lv = 0; lv < levels; lv++) cost += (now + lv) * m_DB.Int(skill, "value");
			hero.PassiveSkillLevel[skill.ToString()] = now + levels;
		}
		if (cost > a.Silver) return "not enough silver";
		a.Silver -= cost;
		for (int i = 0; i < RelicTypes.Length; i++) {
			int relic = Int(f, "relic" + (i + 1));
			if (relic != 0 && (Count(a, relic) <= 0 || m_DB.Text(relic, "char_type") != RelicTypes[i])) return "relic " + relic + " cannot be used there";
			hero.RelicSelected[i] = relic;
		}
		hero.SkillSelected = skills;
		return null;
	}

	// Each listed item is taken off if the hero wears it, else put on in its slot (what was there goes back to the inventory).
	string EquipChange(Account a, IFormCollection f, Reply change)
	{
		int classid = Int(f, "char_classid");
		if (!a.Characters.TryGetValue(classid, out Hero hero)) return "you do not have the hero " + classid;
		foreach (int item in Json<List<int>>(f, "equiplist_classid")) {
			int slot = Array.IndexOf(EquipTypes, m_DB.Text(item, "char_type"));
			if (slot < 0) return "item " + item + " is not equipment";
			if (hero.EquipSelected[slot] == item) {
				hero.EquipSelected[slot] = 0;
				AddItem(a, change, item, 1);
				continue;
			}
			if (Count(a, item) <= 0) return "you do not have the item " + item;
			if (!m_DB.Ints(item, "equip_class").Contains(classid)) return "the hero cannot wear the item " + item;
			if (hero.EquipSelected[slot] != 0) AddItem(a, change, hero.EquipSelected[slot], 1);
			AddItem(a, change, item, -1);
			hero.EquipSelected[slot] = item;
		}
		return null;
	}

	// An item sells for value * grade silver each, as the lobby shows it.
	string SellItem(Account a, IFormCollection f, Reply change)
	{
		foreach (var (item, count) in Json<Dictionary<int, int>>(f, "sell_classid_list")) {
			if (count <= 0 || Count(a, item) < count) return "you do not have " + count + " of the item " + item;
			AddItem(a, change, item, -count);
			a.Silver += (long)count * m_DB.Int(item, "value") * m_DB.Int(item, "grade");
		}
		return null;
	}

	// upgrade_value names the item it becomes; the upgrade costs that item's price (value * grade).
	string UpgradeItem(Account a, IFormCollection f, Reply change)
	{
		int item = Int(f, "upgrade_classid");
		int result = m_DB.Int(item, "upgrade_value");
		if (Count(a, item) <= 0) return "you do not have the item " + item;
		if (result <= 0 || !m_DB.Exists(result)) return "the item " + item + " cannot be upgraded";
		long cost = (long)m_DB.Int(result, "value") * m_DB.Int(result, "grade");
		if (cost > a.Silver) return "not enough silver";
		a.Silver -= cost;
		AddItem(a, change, item, -1);
		AddItem(a, change, result, 1);
		return null;
	}

	// instantitem_index counts through the inventory in class id order (the client's InventoryItemList); a potion heals every hero.
	string UseInstantItem(Account a, IFormCollection f, Reply change)
	{
		int index = Int(f, "instantitem_index");
		if (index < 0 || index >= a.Inventory.Count) return "no item at " + index;
		int item = a.Inventory.Keys.ElementAt(index);
		if (m_DB.Text(item, "char_type") != "relic_potion") return "the item " + item + " cannot be used now";
		AddItem(a, change, item, -1);
		foreach (var (classid, hero) in a.Characters) hero.Hitpoint = HitpointMax(classid, Level(classid, hero.Experience));
		return null;
	}

	string Nickname(Account a, IFormCollection f, Reply change)
	{
		a.Nickname = f["nickname"];
		return null;
	}
}
