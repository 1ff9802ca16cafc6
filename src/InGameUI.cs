/*
 * Holds the in-game overlay's texts and panels, fetched by child name on waking, and publishes the
 * last woken overlay as Instance. Showing and hiding go through UIManager fades. Showing the
 * continue panel also starts a five-second UIManager countdown; when it ends, UIManager hides the
 * panel and calls OnContinueTimerComplete.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class InGameUI : MonoBehaviour {
	const float CONTINUE_SECONDS = 5f;

	public static InGameUI Instance { get; private set; }

	public Text TapText;
	public Text ScoreText;
	public Text ContinueTimer;
	public GameObject ContinuePanel;
	public GameObject ExtraLifeButton;
	public GameObject NoAdsButton;
	public GameObject RatePanel;
	public GameObject CHECK_CONNECTION;

	public Action OnContinueTimerComplete = () => { };

	void Awake() {
		Instance = this;
		// Element searches direct children only, so a missing name makes Awake throw when
		// gameObject is read from null. ContinueTimer is the Text on ContinuePanel itself.
		TapText = Element("TapText").GetComponent<Text>();
		ScoreText = Element("ScoreText").GetComponent<Text>();
		ContinuePanel = Element("ContinuePanel");
		ContinueTimer = ContinuePanel.GetComponent<Text>();
		ExtraLifeButton = Element("ExtraLifeButton");
		NoAdsButton = Element("NoAdsButton");
		RatePanel = Element("RatePanel");
		CHECK_CONNECTION = Element("CheckConnection");
	}

	GameObject Element(string elementName) {
		return transform.Find(elementName).gameObject;
	}

	public void FadeIntroIn() {
		Singleton<UIManager>.Instance.Fade(TapText.gameObject, true);
	}

	public void FadeIntroOut() {
		Singleton<UIManager>.Instance.Fade(TapText.gameObject, false);
	}

	public void FadeInContinuePanel() {
		Singleton<UIManager>.Instance.Fade(ContinuePanel, true);
		Singleton<UIManager>.Instance.StartCountdown(CONTINUE_SECONDS);
	}

	public void FadeOutContinuePanel() {
		Singleton<UIManager>.Instance.Fade(ContinuePanel, false);
		// Stopping here also keeps UIManager.Update from firing the completion again after its
		// timer has hidden the panel.
		Singleton<UIManager>.Instance.StopCountdown();
	}

	public void FadeNotificationIn(GameObject notification) {
		Singleton<UIManager>.Instance.Fade(notification, true);
	}

	public void EnableExtraLifeButton(bool enable) {
		ExtraLifeButton.SetActive(enable);
	}

	public void RateUs() {
		Singleton<UIManager>.Instance.Fade(RatePanel, true);
	}

	public void RemoveAds() {
		SettingsManager.Instance.NoAds = true;
		NoAdsButton.SetActive(false);
	}
}
