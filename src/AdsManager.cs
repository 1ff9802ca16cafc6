/*
 * Shows Unity Ads videos and turns their outcome into actions on InGameState. TryToShowAd picks a
 * zone by ad type and remembers the type. ShowAd then either starts the video or, when no ad is
 * ready, goes straight to HandleAfterAd as a failed view. The show callback counts the result,
 * sets m_AdFinished and passes the remembered type to HandleAfterAd, so one request should be in
 * flight at a time.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class AdsManager {
	private static AdsManager s_Instance;
	public const bool IS_TEST = false;
	public const string ANDROID_ID = "YOUR_ANDROID_GAME_ID";
	public const string IOS_ID = "YOUR_IOS_GAME_ID";
	public const string ZONE_ID_SKIPPABLE = "video";
	public const string ZONE_ID_UNSKIPPABLE = "rewardedVideo";

	[System.Serializable]
	public enum AdType {
		LOSSES_IN_ROW,
		GET_LIFE,
		CONTINUE
	}

	private int m_LosesInARow;
	private bool m_AdFinished;
	private int m_TimedAdsWatched;
	private int m_TriggeredAdsWatched;
	private int m_AdsSkipped;
	private int m_AdsFailedToShow;

	private AdType m_CurrentAdType;

	public static AdsManager Instance
	{
		get
		{
			if(s_Instance == null)
				s_Instance = new AdsManager();

			return s_Instance;
		}
	}

	public void Init () {
		if(Advertisement.isSupported)
		{
			Debug.Log("Initializing Ads");
			Advertisement.Initialize(ANDROID_ID, false);

			if (!PlayerPrefs.HasKey("LosesInARow")) {
				PlayerPrefs.SetInt("LosesInARow", 0);
			}
		}
		else
		{
			Debug.Log("Advertisement is not supported " );
		}
	}
	
	public void Update () {
	}

	/// <summary>
	/// When ads are not initialized, Init is retried and this request is dropped without any
	/// after-ad handling, so no reset, life or continue happens.
	/// </summary>
	public void TryToShowAd(AdType type) {
		if(!Advertisement.isInitialized)
		{
			Debug.Log("ADs Were not Initialized, trying again");
			Init();
			Debug.Log("Error with Ad Initialization " );
			return;
		}

		Debug.Log("Showing Ads");

		ShowOptions options = new ShowOptions();

		options.resultCallback = HandleShowResult;

		var zoneID = string.Empty;

		switch (type) {
		case AdType.LOSSES_IN_ROW:
			// The stored losses counter is cleared when the ad is requested, whether or not it is
			// later watched.
			PlayerPrefs.SetInt("LosesInARow", 0);
			zoneID = ZONE_ID_SKIPPABLE;
			break;
		case AdType.GET_LIFE:
			zoneID = ZONE_ID_UNSKIPPABLE;
			break;
		case AdType.CONTINUE:
			zoneID = ZONE_ID_UNSKIPPABLE;
			break;
		default:
			break;
		}

		// Kept here because the show callback carries no ad type. HandleShowResult reads it back.
		m_CurrentAdType = type;

		ShowAd(zoneID, type, options);
	}

	void HandleShowResult (ShowResult result) {
		switch (result)
		{
		case ShowResult.Finished:
			Debug.Log ("Video completed. Offer a reward to the player." );
			m_TimedAdsWatched++;
			m_AdFinished = true;
			break;
		case ShowResult.Skipped:
			Debug.LogWarning ("Video was skipped.");
			m_AdsSkipped++;
			m_AdFinished = true;
			break;
		case ShowResult.Failed:
			Debug.LogError ("Video failed to show.");
			m_AdsFailedToShow++;
			m_AdFinished = false;
			break;
		}

		HandleAfterAd(m_CurrentAdType);
	}

	/// <summary>
	/// Only GET_LIFE checks m_AdFinished. A reset or continue happens even after a skipped or
	/// failed ad.
	/// </summary>
	public void HandleAfterAd(AdType type) {
		switch (type) {
		case AdType.LOSSES_IN_ROW:
			Singleton<InGameState>.Instance.ResetRound();
			break;
		case AdType.GET_LIFE:
			if(m_AdFinished)
				Singleton<InGameState>.Instance.SetPlayerLife(2);
			break;
		case AdType.CONTINUE:
			Singleton<InGameState>.Instance.ContinueRound();
			break;
		default:
			break;
		}
	}

	public bool IsAdsReady()
	{
		return Advertisement.IsReady();
	}

	/// <summary>
	/// m_AdFinished is cleared first, so a GET_LIFE request that finds no ad ready grants no life.
	/// </summary>
	void ShowAd (string adId, AdType type, ShowOptions options) {
		if(!Advertisement.IsReady()) {
			m_AdFinished = false;
			HandleAfterAd(type);
			return;
		}

		Advertisement.Show(adId, options);
	}
}
