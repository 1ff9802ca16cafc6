/*
 * Reports score milestones as Google Play Games achievements and opens the achievements screen. A
 * reported value up to 630 picks one of the eleven achievement IDs by integer division by 60. Each
 * report sets that achievement's progress to 100, and the result is only logged.
 */
using UnityEngine;

public class AchievementsManager : Singleton<AchievementsManager> {
    string[] m_AndroidIDs = new string[] {
        "CgkIi5SfrogZEAIQAg",
        "CgkIi5SfrogZEAIQAw",
        "CgkIi5SfrogZEAIQBA",
        "CgkIi5SfrogZEAIQBQ",
        "CgkIi5SfrogZEAIQBg",
        "CgkIi5SfrogZEAIQBw",
        "CgkIi5SfrogZEAIQCA",
        "CgkIi5SfrogZEAIQCQ",
        "CgkIi5SfrogZEAIQCg",
        "CgkIi5SfrogZEAIQCw",
        "CgkIi5SfrogZEAIQDA",
    };

	/// <summary>
	/// Values are score thresholds spaced 60 apart from 30, which matches the index / 60 lookup in
	/// ReportAchievement.
	/// </summary>
	public enum Achievement {
		A30 = 30,
		A90 = 90,
		A150 = 150,
		A210 = 210,
		A270 = 270,
		A330 = 330,
		A390 = 390,
		A450 = 450,
		A510 = 510,
		A570 = 570,
		A630 = 630
	};

	public void Init() {

	}
	
	void AuthenticationCallback(bool success) {
		if (success) {

		} else {
			Debug.LogError("Failed to authenticate");
		}
	}

	/// <summary>
	/// 30 / 60 = 0 gives the first ID and 630 / 60 = 10 gives the last. A value above 630 is
	/// ignored. Non-member values still map, so 100 gives index 1.
	/// </summary>
	public void ReportAchievement(int index) {
		if(index <= (int)Achievement.A630) {
            GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(m_AndroidIDs[index / 60], 100.0, Callback);
        }
    }

    public void ShowAchievementsAndroid() {
        GooglePlayGames.PlayGamesPlatform.Instance.ShowAchievementsUI();
    }

    void Callback(bool result) {
        Debug.Log(result ? "Reported achievement" : "Failed to report achievement");
    }
}
