// Stand-in for Unity's asset types (see README): TextAsset, Texture, Texture2D (size read from PNG/JPEG headers), AudioClip (length read from WAV), AssetBundle, Caching.
using System;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;

		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

		public string text { get { return new UTF8Encoding(false).GetString(m_Bytes).TrimStart('\uFEFF'); } }
		public byte[] bytes { get { return m_Bytes; } }
	}

	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		PVRTC_RGBA2 = 31,
		PVRTC_RGBA4 = 33,
	}

	public class Texture : Object
	{
		int m_Width;
		int m_Height;

		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width;
			this.height = height;
			format = textureFormat;
		}

		public TextureFormat format { get; private set; }

		Color[] m_Pixels;

		public void SetPixels(Color[] colors)
		{
			if (colors.Length < width * height)
				throw new ArgumentException("Array size must be at least width*height");
			m_Pixels = (Color[])colors.Clone();
		}

		// Nothing to upload: there is no graphics card here.
		public void Apply() { }

		// Takes the size and whether there is alpha from a PNG or JPEG header; false for anything else.
		public bool LoadImage(byte[] data)
		{
			// Only the header is read; no pixels are decoded, unlike Unity, which fills the
			// texture with the image.
			if (data.Length >= 26 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
			{
				width = BigEndian(data, 16, 4);
				height = BigEndian(data, 20, 4);
				format = (data[25] & 4) != 0 ? TextureFormat.RGBA32 : TextureFormat.RGB24;
				return true;
			}
			if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				for (int i = 2; i + 9 < data.Length;)
				{
					if (data[i] != 0xFF)
						return false;
					byte marker = data[i + 1];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						height = BigEndian(data, i + 5, 2);
						width = BigEndian(data, i + 7, 2);
						format = TextureFormat.RGB24;
						return true;
					}
					i += 2 + BigEndian(data, i + 2, 2);
				}
			}
			return false;
		}

		static int BigEndian(byte[] data, int offset, int count)
		{
			int v = 0;
			for (int i = 0; i < count; i++)
				v = (v << 8) | data[offset + i];
			return v;
		}
	}

	public sealed class AudioClip : Object
	{
		float m_Length;

		// Takes the length from a RIFF/WAVE file's "fmt " and "data" chunks.
		internal AudioClip(byte[] wav)
		{
			int byteRate = 0;
			for (int i = 12; i + 8 <= wav.Length;)
			{
				string id = Encoding.ASCII.GetString(wav, i, 4);
				int size = BitConverter.ToInt32(wav, i + 4);
				if (id == "fmt ")
					byteRate = BitConverter.ToInt32(wav, i + 16);
				else if (id == "data" && byteRate > 0)
					m_Length = (float)size / byteRate;
				i += 8 + size + (size & 1);
			}
		}

		public float length { get { return m_Length; } }
	}

	// No asset bundles ship with this build, so a bundle holds nothing.
	public sealed class AssetBundle : Object
	{
		public Object LoadAsset(string name, Type type) { return null; }

		public void Unload(bool unloadAllLoadedObjects) { m_Destroyed = true; }
	}

	// Nothing is ever cached.
	public static class Caching
	{
		public static bool IsVersionCached(string url, int version) { return false; }
	}
}
