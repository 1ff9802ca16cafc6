/*
 * Sets up the app as a scene object. It fixes portrait orientation and 30 fps, initializes the
 * other managers in Start and enters IntroState. Each frame it drives GameState and the UI
 * updates. Pause state is published through a static flag and two callbacks.
 */
using System;
using UnityEngine;

public class GameManager : MonoBehaviour {
	private static GameManager s_Instance;
	public static bool IsAppPaused;

	public static GameManager Instance {
		get { return s_Instance; }
	}

	/// <summary>
	/// These start as empty lambdas so OnApplicationPause can call them without a null check.
	/// Assigning null here would make that handler throw.
	/// </summary>
	public Action OnAppPaused = () => { };
	public Action OnAppUnpaused = () => { };

	/// <summary>
	/// Instance is set in Awake, so it is available to other objects from their Start onward.
	/// </summary>
	void Awake() {
		s_Instance = this;
	}

	void Start() {
		Screen.orientation = ScreenOrientation.Portrait;
		Application.targetFrameRate = 30;
		Singleton<UIManager>.Instance.Init();
		Singleton<CalraRia>.Instance.Init();
		AdsManager.Instance.Init();
		Singleton<LeaderboardManager>.Instance.Init();
		Purchaser.Instance.Init();
		Singleton<AchievementsManager>.Instance.Init();

		//Init game here.
		GameState.TransitionTo<IntroState>(false);
	}

	// Update is called once per frame
	void Update() {
		GameState.Update();
		Singleton<UIManager>.Instance.Update();
		Singleton<UIManager>.Instance.UpdateFade();
		Singleton<UIManager>.Instance.UpdateUIAnimations();
		Singleton<CalraRia>.Instance.Update();
	}

	void OnApplicationPause(bool pause) {
		IsAppPaused = pause;
		if (pause) {
			OnAppPaused();
		} else {
			OnAppUnpaused();
		}
	}
}
