// Stand-in for Unity's UnityEngine.Application (see README): a player on this machine; Quit sets a flag that the host reads.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		WindowsPlayer = 2,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2,
	}

	public enum SystemLanguage
	{
		English = 10,
		Japanese = 22,
		Korean = 23,
		Unknown = 42,
	}

	public static class Application
	{
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }

		public static RuntimePlatform platform
		{
			get { return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer; }
		}

		// The folder named by PERSISTENT_DATA_PATH, else ./persistent.
		public static string persistentDataPath
		{
			get { return Path.GetFullPath(Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? "persistent"); }
		}

		// Reachable while a network interface is up; the loopback counts, since the game server may be reached through a local proxy.
		public static NetworkReachability internetReachability
		{
			get
			{
				return NetworkInterface.GetAllNetworkInterfaces().Any(i => i.OperationalStatus == OperationalStatus.Up)
					? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
			}
		}

		public static SystemLanguage systemLanguage
		{
			get
			{
				switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
				{
					case "en": return SystemLanguage.English;
					case "ja": return SystemLanguage.Japanese;
					case "ko": return SystemLanguage.Korean;
					default: return SystemLanguage.Unknown;
				}
			}
		}

		// Set by Quit; the host ends the player when it sees it.
		public static bool quitRequested { get; internal set; }

		public static void Quit() { quitRequested = true; }

		// There is no browser or store here: the request is only logged.
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
	}
}
