// Stand-in for Unity's device services: UnityEngine.Screen (1164x640), SleepTimeout, Handheld, AndroidActivityIndicatorStyle, SystemInfo and RenderSettings (see README).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class Screen
	{
		/// <summary>
		/// Fixed here; Unity reports the current window size, which can change.
		/// </summary>
		public static int width { get { return 1164; } }
		public static int height { get { return 640; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int SystemSetting = -2;
	}

	public enum AndroidActivityIndicatorStyle
	{
		Small = 2,
	}

	// The device's busy indicator: there is no device screen to show it on.
	public static class Handheld
	{
		public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
		public static void StartActivityIndicator() { }
		public static void StopActivityIndicator() { }
	}

	public static class SystemInfo
	{
		public static string deviceName { get { return Environment.MachineName; } }

		// As Unity on desktops: a SHA-1 hex string that stays the same for this machine and user.
		public static string deviceUniqueIdentifier
		{
			get
			{
				byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
	}
}
