/*
 * Runs UI alpha fades and the continue countdown; each advances only when Update, UpdateFade and
 * UpdateUIAnimations are called.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIManager {
	const float FADE_SECONDS = 0.5f;

	private readonly Dictionary<CanvasGroup, float> m_Fades = new Dictionary<CanvasGroup, float>();
	private float m_CountdownLeft;
	private bool m_CountingDown;

	public void Init() {
		Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI"));
	}

	// Fades the element's alpha towards shown or hidden; a hidden element is switched off at the end.
	public void Fade(GameObject element, bool fadeIn) {
		if (fadeIn) element.SetActive(true);
		// A repeat fade on the same element replaces its target. An element with no CanvasGroup
		// gives a null key, which the dictionary rejects with an exception.
		m_Fades[element.GetComponent<CanvasGroup>()] = fadeIn ? 1f : 0f;
	}

	public void StartCountdown(float seconds) {
		m_CountdownLeft = seconds;
		m_CountingDown = true;
	}

	public void StopCountdown() {
		m_CountingDown = false;
	}

	public void Update() {
		if (!m_CountingDown) return;
		m_CountdownLeft -= Time.deltaTime;
		if (m_CountdownLeft <= 0) {
			// That call stops the countdown, so the completion fires only once.
			InGameUI.Instance.FadeOutContinuePanel();
			InGameUI.Instance.OnContinueTimerComplete();
		}
	}

	public void UpdateFade() {
		foreach (var group in m_Fades.Keys.ToList()) {
			// Alpha moves by deltaTime/0.5 per call, so a fade from 0 to 1 takes half a second.
			// The keys are copied so that finished entries can be removed during the loop.
			group.alpha = Mathf.MoveTowards(group.alpha, m_Fades[group], Time.deltaTime / FADE_SECONDS);
			if (group.alpha == m_Fades[group]) {
				if (group.alpha == 0) group.gameObject.SetActive(false);
				m_Fades.Remove(group);
			}
		}
	}

	public void UpdateUIAnimations() {
		if (m_CountingDown) {
			InGameUI.Instance.ContinueTimer.text = System.Math.Ceiling(m_CountdownLeft).ToString();
		}
	}
}
