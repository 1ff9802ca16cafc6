/*
 * Keeps three on/off settings in PlayerPrefs as 1 or 0. A key that was never set reads as 0, so
 * each flag starts false. Any stored value other than 1 also reads as false.
 */
using UnityEngine;

public class SettingsManager : Singleton<SettingsManager> {
    const string MUSIC_PREF = "music_pref";
	const string RATED = "rated_pref";
	const string ADS_PREF = "ads_pref";

	public bool MusicMuted {
		get {
			return PlayerPrefs.GetInt(MUSIC_PREF) == 1;
		}

		set {
			var intValue = value ? 1 : 0;
			PlayerPrefs.SetInt(MUSIC_PREF, intValue);
		}
	}

	public bool HasAlreadyRated {
		get {
			return PlayerPrefs.GetInt(RATED) == 1;
		}

		set {
			var intValue = value ? 1 : 0;
			PlayerPrefs.SetInt(RATED, intValue);
		}
	}

	public bool NoAds {
		get {
			return PlayerPrefs.GetInt(ADS_PREF) == 1;
		}

		set {
			var intValue = value ? 1 : 0;
			PlayerPrefs.SetInt(ADS_PREF, intValue);
		}
	}
}
