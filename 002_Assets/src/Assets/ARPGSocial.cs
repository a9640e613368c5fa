/*
 * Wraps Unity's Social API for leaderboard scores and user profiles, keeping all state in static
 * fields. ReportScore records the latest score text and, once signed in and asked to load, picks
 * or creates a cached leaderboard for the board ID and makes it current. ProcessLoadedScores reads
 * that current leaderboard's title, local rank and scores. ProcessLoadedScores_Param copies the
 * scores into Rank entries, then fills in user names asynchronously through Social.LoadUsers.
 * IsScoreLoadingFinished marks when LoadedLeaderboardList is complete.
 */
using UnityEngine;
using System;
using UnityEngine.SocialPlatforms;

public class ARPGSocial : MonoBehaviour {

    /// <summary>
    /// PlayerPrefs key holding an int, 1 for true and 0 for false, so the value persists across
    /// sessions.
    /// </summary>
    private const string KEY_PREVIOUS_INITIALIZING_FAILED = "ARPGSocial.InitializingFailed";

    public static ARPGSocial Instance = null;

    static bool m_Initialized = false;
    static bool m_InitializingNow = false;
    static ILeaderboard m_LeaderboardCurrent = null;

    /// <summary>
    /// True only when an instance exists, the flag is set and the local user is authenticated;
    /// UserName and UserID return null otherwise.
    /// </summary>
    public static bool IsInitialized { get { return Instance != null && m_Initialized && Social.localUser.authenticated; } }
    public static bool IsPreviousInitializingFailed
    {
        get
        {
            // A missing key defaults to 0, so this reads false until it is first set.
            return PlayerPrefs.GetInt(KEY_PREVIOUS_INITIALIZING_FAILED, 0) != 0;
        }
        private set
        {
            PlayerPrefs.SetInt(KEY_PREVIOUS_INITIALIZING_FAILED, (value)?(1):(0));
        }
    }
    public static string LatestReportedScore { get; private set; }
    public static int LatestReportedRank { get; private set; }
    public static bool IsScoreLoadingFinished { get; private set; }
    public static string LatestLeaderboardName = null;
    /// <summary>
    /// Starts as an empty array rather than null, so readers can take Length before any load.
    /// </summary>
    static ARPGNetwork.Rank[] m_LoadedLeaderboardList = new ARPGNetwork.Rank[0];
    public static ARPGNetwork.Rank[] LoadedLeaderboardList { get { return m_LoadedLeaderboardList; } }
    public static string MessageForScore { get; private set; }
    public static string UserName { get { return (IsInitialized) ? Social.localUser.userName : null; } }
    public static string UserID { get { return (IsInitialized) ? Social.localUser.id : null; } }

    public static void Initialize()
    {
        if (m_InitializingNow)
        {
            return;
        }
        m_Initialized = false;
        m_InitializingNow = false;
    }

    void ProcessAuthentication(bool success)
    {
    }

    void ProcessLoadedAchievements(IAchievement[] achievements)
    {
        if (achievements == null || achievements.Length == 0)
        {
            Debug.Log("Error: no achievements found");
        }
        else
        {
            Debug.Log("Got " + achievements.Length + " achievements");
        }
    }

    static void ProcessLoadedScores_Param(IScore[] scores)
    {
        // Null or empty input gives an empty list and finishes at once, without calling LoadUsers.
        if (scores == null || scores.Length <= 0)
        {
            m_LoadedLeaderboardList = new ARPGNetwork.Rank[0];
            IsScoreLoadingFinished = true;
            return;
        }
        m_LoadedLeaderboardList = new ARPGNetwork.Rank[scores.Length];
        string[] receive_userid = new string[scores.Length];
        for (int i = 0; i < scores.Length; i++)
        {
            m_LoadedLeaderboardList[i].rank = scores[i].rank;
            m_LoadedLeaderboardList[i].userID = "" + scores[i].userID;
            // The name stays empty here and is filled later by the LoadUsers callback.
            m_LoadedLeaderboardList[i].userName = "" + "";
            m_LoadedLeaderboardList[i].formattedValue = "" + scores[i].formattedValue;
            receive_userid[i] = "" + scores[i].userID;
        }

        // The callback runs later; each entry takes its name from the first profile whose id
        // matches its userID. For three scores and two returned profiles, one entry keeps an empty
        // name.
        Social.LoadUsers(receive_userid, delegate (IUserProfile[] profiles)
        {
            for (int i = 0; i < m_LoadedLeaderboardList.Length; i++)
            {
                for (int j = 0; j < profiles.Length; j++)
                {
                    if (System.String.Compare(m_LoadedLeaderboardList[i].userID, profiles[j].id) != 0)
                    {
                        continue;
                    }
                    m_LoadedLeaderboardList[i].userName = "" + profiles[j].userName;
                    break;
                }
            }
            // Set only after the names are filled, so the list is complete once this is true.
            IsScoreLoadingFinished = true;
            return;
        });
    }

    static void ProcessLoadedScores(bool success)
    {
        // With no current leaderboard nothing changes, including IsScoreLoadingFinished.
        if (m_LeaderboardCurrent != null)
        {
            LatestLeaderboardName = m_LeaderboardCurrent.title;
            LatestReportedRank = m_LeaderboardCurrent.localUserScore.rank;
            ProcessLoadedScores_Param(m_LeaderboardCurrent.scores);
        }
    }

    public static void ReportProgress(string achieveID, float value, bool openUI = false)
    {
        if (Instance == null || !IsInitialized)
        {
            return;
        }
    }

    static System.Action<IUserProfile[]> dk;
    public static void ReportScore(string boardID, long score, bool loadScore = false)
    {
        // These fields are set before the sign-in check, so they update even offline; for a score
        // of 1500 LatestReportedScore ends as "1500".
        LatestReportedScore = "0";
        LatestLeaderboardName = "RESULT";
        MessageForScore = "Connecting to Game Center...";
        LatestReportedScore = "" + score;

        if (Instance == null || !IsInitialized)
        {
            return;
        }

        if (loadScore)
        {
            // Boards are cached per ID, so repeated calls reuse the same leaderboard object.
            if (m_HashLeaderboard.ContainsKey(boardID))
            {
                m_LeaderboardCurrent = m_HashLeaderboard[boardID];
            }
            else
            {
                m_LeaderboardCurrent = Social.CreateLeaderboard();
                m_HashLeaderboard.Add(boardID, m_LeaderboardCurrent);
                m_LeaderboardCurrent.id = boardID;
                m_LeaderboardCurrent.timeScope = TimeScope.AllTime;
                m_LeaderboardCurrent.userScope = UserScope.Global;
                // Requests ranks 1 to 50 of all-time global scores.
                m_LeaderboardCurrent.range = new Range(1, 50);
            }
        }
    }

    /// <summary>
    /// Shared by all calls and keyed by board ID; a board is added only the first time its ID is
    /// seen.
    /// </summary>
    static System.Collections.Generic.Dictionary<string, ILeaderboard> m_HashLeaderboard = new System.Collections.Generic.Dictionary<string, ILeaderboard>();


    public static void OpenAchievement()
    {
        if (Instance == null || !IsInitialized)
        {
            return;
        }
    }

    public static void OpenLeaderboard()
    {
        if (Instance == null || !IsInitialized)
        {
            return;
        }
    }
}
