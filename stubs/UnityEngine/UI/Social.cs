// Stand-in for Unity's UnityEngine.Social and UnityEngine.SocialPlatforms (see README): a sign-in service with nobody signed in.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		static readonly ILocalUser s_LocalUser = new LocalUser();

		public static ILocalUser localUser { get { return s_LocalUser; } }

		// Nobody is signed in, so no profile is found.
		public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
		{
			callback(new IUserProfile[0]);
		}

		public static ILeaderboard CreateLeaderboard()
		{
			return new Leaderboard();
		}

		class LocalUser : ILocalUser
		{
			public string userName { get { return string.Empty; } }
			public string id { get { return string.Empty; } }
			public bool authenticated { get { return false; } }

			public void Authenticate(Action<bool> callback)
			{
				callback(false);
			}
		}

		class Score : IScore
		{
			public int rank { get { return 0; } }
			public string userID { get { return string.Empty; } }
			public string formattedValue { get { return string.Empty; } }
		}

		class Leaderboard : ILeaderboard
		{
			static readonly IScore s_NoScore = new Score();

			public string id { get; set; }
			public UserScope userScope { get; set; }
			public System.Range range { get; set; }
			public TimeScope timeScope { get; set; }
			public string title { get { return string.Empty; } }
			public IScore localUserScore { get { return s_NoScore; } }
			public IScore[] scores { get { return new IScore[0]; } }
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface IScore
	{
		int rank { get; }
		string userID { get; }
		string formattedValue { get; }
	}

	public interface IAchievement
	{
	}

	public enum TimeScope { Today, Week, AllTime }

	public enum UserScope { Global, FriendsOnly }

	// Unity's own UnityEngine.SocialPlatforms.Range would make ARPGSocial's `new Range(1, 50)` ambiguous
	// with System.Range (that file has `using System;`), so the range is a System.Range here.
	public interface ILeaderboard
	{
		string id { get; set; }
		UserScope userScope { get; set; }
		System.Range range { get; set; }
		TimeScope timeScope { get; set; }
		string title { get; }
		IScore localUserScore { get; }
		IScore[] scores { get; }
	}
}
