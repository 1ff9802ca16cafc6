/*
 * Connects to Google Play Games for the leaderboard. Init activates the platform and signs in. A
 * successful sign-in loads the board's scores and then the profiles of their users, while a failed
 * one shows a check-connection notice in the game UI. Scores are reported only while the local
 * user is authenticated, and opening the board signs in first if needed. All state and callbacks
 * are static, so they work without an instance.
 */
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class LeaderboardManager : Singleton<LeaderboardManager> {

	public const string GOOGLE_PLAY_LEADERBOARD_ID = "CgkIi5SfrogZEAIQAQ";
	public const string GAME_CENTER_LEADERBOARD_ID = "com.DrametroLtd.Rektangle.Leaderboard";
	private static IUserProfile[] s_LeaderboardUsers;

	public void Init() {
		PlayGamesPlatform.DebugLogEnabled = true;
		PlayGamesPlatform.Activate ();
		SignIn ();
	}

	/// <summary>
	/// onSignedIn runs only after success. ProcessAuthentication runs in both cases, so a failed
	/// sign-in started from ShowLeaderboardsUI also shows the connection notice.
	/// </summary>
	static void SignIn(System.Action onSignedIn = null) {
		Social.Active.localUser.Authenticate(success => {
			ProcessAuthentication(success);
			if (success && onSignedIn != null) onSignedIn();
		});
	}

	private static void LoadLeaderboardUsers(string[] userIDs)
	{
		Debug.Log("There was " + userIDs.Length + " user ids");
		if (Social.Active.localUser.authenticated)
		{
			Social.Active.LoadUsers(userIDs, OnLeaderboardUsersLoaded);
		}
	}

	private static void OnLeaderboardUsersLoaded(IUserProfile[] profiles)
	{
		Debug.Log("There was "+ profiles.Length +" profiles loaded");
		foreach (var profile in profiles)
		{
			Debug.Log("PROFILE NAME = "+ profile.userName);
		}
	}

	static void ProcessAuthentication (bool success) {
		if (success) {
			Debug.Log ("Social local user, Authenticated");
			// Request loaded score data
			Social.Active.LoadScores (GOOGLE_PLAY_LEADERBOARD_ID, scores => {
				if (scores.Length > 0) {
						  var list = new System.Collections.Generic.List<string>();
					Debug.Log ("Got " + scores.Length + " scores");
					string myScores = "Leaderboard:\n";
					foreach (IScore score in scores) {
						myScores += "\t" + score.userID + " " + score.formattedValue + " " + score.date + "\n";
						list.Add(score.userID);
					}
					Debug.Log (myScores);
							Social.Active.LoadUsers(list.ToArray(),users =>{
							s_LeaderboardUsers = users;
							});
						}
				else {
					Debug.Log ("No scores loaded");
				}
			});
		} else {
			Debug.Log("Failed to authenticate");
			InGameUI.Instance.FadeNotificationIn(InGameUI.Instance.CHECK_CONNECTION);
		}
	}

	/// <summary>
	/// If the user is not authenticated, the score is dropped rather than kept for later.
	/// </summary>
	public static void AddScoreToLeaderboard(long score) {
		if(Social.Active.localUser.authenticated) {
			Social.ReportScore(score, GOOGLE_PLAY_LEADERBOARD_ID, success => {
				if(success) {
					Debug.Log("Update Score Success");
			} else {
						Debug.Log("Update Score Fail");
					}
		});
	} else {
			Debug.Log("Update Score Fail ,REASON NOT AUTHENTICATED");
		}
	}

	public static void ShowLeaderboardsUI() {
		if (!Social.Active.localUser.authenticated)
		{
			// Sign-in answers later, so the board is shown once it has succeeded.
			SignIn(Social.Active.ShowLeaderboardUI);
			return;
		}
	
		Social.Active.ShowLeaderboardUI();
	}
}
