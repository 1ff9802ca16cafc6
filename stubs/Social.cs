// Stand-in for the engine's social module and the play-services plug-in: a sign-in stand-in with a
// local player. Scores and achievements reported in this run are kept; a test may make sign-in fail.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms {
	public interface IUserProfile {
		string id { get; }
		string userName { get; }
	}

	public interface ILocalUser : IUserProfile {
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface IScore {
		string userID { get; }
		string formattedValue { get; }
		DateTime date { get; }
	}

	public interface ISocialPlatform {
		ILocalUser localUser { get; }
		void ReportScore(long score, string board, Action<bool> callback);
		void LoadScores(string board, Action<IScore[]> callback);
		void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback);
		void ShowLeaderboardUI();
	}
}

namespace UnityEngine {
	public static class Social {
		public static ISocialPlatform Active { get; set; }
		public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
	}
}

namespace GooglePlayGames {
	public class PlayGamesPlatform : ISocialPlatform {
		public static bool DebugLogEnabled;
		public static bool SignInFails;
		public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

		readonly LocalUser m_User = new LocalUser();
		readonly List<Score> m_Scores = new List<Score>();
		readonly List<string> m_Achievements = new List<string>();

		public ILocalUser localUser => m_User;

		public static PlayGamesPlatform Activate() {
			UnityEngine.Social.Active = Instance;
			return Instance;
		}

		public void ReportScore(long score, string board, Action<bool> callback) {
			if (m_User.authenticated) m_Scores.Add(new Score { userID = m_User.id, value = score, date = DateTime.Now });
			// The callback runs before this method returns and gets false when no one is signed
			// in; the real platform answers asynchronously.
			callback(m_User.authenticated);
		}

		public void LoadScores(string board, Action<IScore[]> callback) { callback(m_Scores.ToArray()); }
		/// <summary>
		/// Only the local player's id is known here; any other id is dropped from the result rather
		/// than fetched.
		/// </summary>
		public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) { callback(userIDs.Distinct().Where(id => id == m_User.id).Select(id => (IUserProfile)m_User).ToArray()); }

		public void ReportProgress(string achievementID, double progress, Action<bool> callback) {
			if (m_User.authenticated) m_Achievements.Add(achievementID);
			callback(m_User.authenticated);
		}

		public void ShowLeaderboardUI() { Console.WriteLine("[leaderboard] " + string.Join(", ", m_Scores.Select(s => s.userID + " " + s.formattedValue))); }
		public void ShowAchievementsUI() { Console.WriteLine("[achievements] " + string.Join(", ", m_Achievements)); }

		class LocalUser : ILocalUser {
			public string id => "local";
			public string userName => "Local Player";
			public bool authenticated { get; private set; }
			public void Authenticate(Action<bool> callback) {
				authenticated = !SignInFails;
				callback(authenticated);
			}
		}

		class Score : IScore {
			public long value;
			public string userID { get; set; }
			public DateTime date { get; set; }
			public string formattedValue => value.ToString();
		}
	}
}
