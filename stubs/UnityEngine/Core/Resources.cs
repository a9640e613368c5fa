// Stand-in for Unity's UnityEngine.Resources (see README): assets from files under <output>/Resources, found case-insensitively.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static Dictionary<string, List<string>> s_Index;
		static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		// Unity asks for the path without extension; the first file there whose asset is of the type asked for is loaded.
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (s_Index == null)
				BuildIndex();
			if (!s_Index.TryGetValue(path.Replace('\\', '/').ToLowerInvariant(), out List<string> files))
				return null;
			foreach (string file in files)
			{
				if (!s_Loaded.TryGetValue(file, out Object asset))
				{
					asset = LoadFile(file);
					if (asset == null)
						continue;
					s_Loaded[file] = asset;
				}
				if (systemTypeInstance.IsInstanceOfType(asset))
					return asset;
			}
			return null;
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (Object asset in s_Loaded.Values)
				if (type.IsInstanceOfType(asset) && !asset.m_Destroyed)
					found.Add(asset);
			foreach (GameObject go in EngineLoop.LiveObjects())
			{
				if (type.IsInstanceOfType(go))
					found.Add(go);
				foreach (Component c in go.m_Components)
					if (type.IsInstanceOfType(c))
						found.Add(c);
			}
			return found.ToArray();
		}

		// The next Load reads the file again.
		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (KeyValuePair<string, Object> entry in s_Loaded)
				if (ReferenceEquals(entry.Value, assetToUnload))
				{
					s_Loaded.Remove(entry.Key);
					return;
				}
		}

		/// <summary>
		/// Unity's UnloadUnusedAssets returns an AsyncOperation and frees only assets nothing
		/// references, but this stub clears the whole cache at once, so the next Load builds a new
		/// object even for an asset a script still holds.
		/// </summary>
		public static void UnloadUnusedAssets()
		{
			s_Loaded.Clear();
		}

		internal static void Reset()
		{
			s_Index = null;
			s_Loaded.Clear();
		}

		static void BuildIndex()
		{
			s_Index = new Dictionary<string, List<string>>();
			string root = Path.Combine(AppContext.BaseDirectory, "Resources");
			if (!Directory.Exists(root))
				return;
			foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
			{
				string rel = Path.GetRelativePath(root, file).Replace('\\', '/');
				string key = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length).ToLowerInvariant();
				if (!s_Index.TryGetValue(key, out List<string> list))
					s_Index[key] = list = new List<string>();
				list.Add(file);
			}
		}

		static Object LoadFile(string file)
		{
			Object asset;
			switch (Path.GetExtension(file).ToLowerInvariant())
			{
				case ".json":
				case ".txt":
				case ".bytes":
					asset = new TextAsset(File.ReadAllBytes(file));
					break;
				case ".png":
				case ".jpg":
					Texture2D tex = new Texture2D(0, 0, TextureFormat.RGBA32, false);
					tex.LoadImage(File.ReadAllBytes(file));
					asset = tex;
					break;
				case ".wav":
					asset = new AudioClip(File.ReadAllBytes(file));
					break;
				case ".prefab":
					asset = PrefabLoader.Load(file);
					break;
				// Files with other extensions give no asset in this stub, while Unity also imports
				// kinds such as .xml text, .tga images and .ogg audio.
				default:
					return null;
			}
			asset.name = Path.GetFileNameWithoutExtension(file);
			return asset;
		}
	}
}
