// Stand-in for Unity's UnityEngine.PlayerPrefs (see README): a JSON file in Application.persistentDataPath, read at first use, written on every change.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// Each key keeps its value's type, as in Unity: a key set as a float reads as the default through GetInt.
		static Dictionary<string, JsonElement> s_Values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, JsonElement> Values
		{
			get
			{
				if (s_Values == null)
					s_Values = File.Exists(FilePath)
						? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
						: new Dictionary<string, JsonElement>();
				return s_Values;
			}
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, "int", out JsonElement v) ? v.GetInt32() : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, "float", out JsonElement v) ? v.GetSingle() : defaultValue; }
		public static string GetString(string key) { return GetString(key, string.Empty); }
		public static string GetString(string key, string defaultValue) { return Get(key, "string", out JsonElement v) ? v.GetString() : defaultValue; }

		public static void SetInt(string key, int value) { Set(key, "int", value); }
		public static void SetFloat(string key, float value) { Set(key, "float", value); }
		public static void SetString(string key, string value) { Set(key, "string", value); }

		public static void DeleteKey(string key)
		{
			Values.Remove(key);
			Save();
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}

		static bool Get(string key, string type, out JsonElement value)
		{
			value = default(JsonElement);
			if (!Values.TryGetValue(key, out JsonElement entry) || entry.GetProperty("type").GetString() != type)
				return false;
			value = entry.GetProperty("value");
			return true;
		}

		static void Set(string key, string type, object value)
		{
			Values[key] = JsonSerializer.SerializeToElement(new Dictionary<string, object> { { "type", type }, { "value", value } });
			Save();
		}

		/// <summary>
		/// Private here and run by every Set and Delete call; Unity exposes PlayerPrefs.Save and
		/// otherwise writes the preferences to disk when the application quits.
		/// </summary>
		static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
		}

		// The next use reads the file again.
		internal static void Reset() { s_Values = null; }
	}
}
