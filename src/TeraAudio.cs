/*
 * Keeps one AudioSource per channel on a single shared object, plus at most one volume fade per
 * channel. FadeChannel starts a fade from the current volume and replaces any fade already
 * running. Each Update moves the volume along the fade by frame time; at the end it clears the
 * fade, then runs its callback.
 */
using System;
using UnityEngine;

public class TeraAudio : MonoBehaviour {
	public enum ChannelType {
		MUSIC,
		SFX
	}

	private class Fade {
		public float From, To, Seconds, Elapsed;
		public Action Callback;
	}

	private static TeraAudio s_Instance;
	private AudioSource[] m_Channels;
	private Fade[] m_Fades;

	public static TeraAudio Instance {
		get {
			if (s_Instance == null) s_Instance = new GameObject("TeraAudio").AddComponent<TeraAudio>();
			return s_Instance;
		}
	}

	void Awake() {
		// Sources and fades share the enum's index: MUSIC is 0 and SFX is 1.
		int count = Enum.GetValues(typeof(ChannelType)).Length;
		m_Channels = new AudioSource[count];
		m_Fades = new Fade[count];
		for (int i = 0; i < count; i++) {
			m_Channels[i] = gameObject.AddComponent<AudioSource>();
		}
	}

	// Fades run whether or not the channel plays, so a callback always comes when the fade ends.
	void Update() {
		for (int i = 0; i < m_Fades.Length; i++) {
			var fade = m_Fades[i];
			if (fade == null) continue;
			fade.Elapsed += Time.deltaTime;
			// A fade from 1 to 0 over 2 s gives t 0.25 and volume 0.75 after 0.5 s. With Seconds
			// 0, Elapsed/0 is infinite, so the target is set on the first frame.
			float t = Mathf.Min(fade.Elapsed / fade.Seconds, 1);
			m_Channels[i].volume = fade.From + (fade.To - fade.From) * t;
			if (t >= 1) {
				// The slot is cleared first, so a callback that starts a new fade on this channel
				// keeps that fade.
				m_Fades[i] = null;
				if (fade.Callback != null) fade.Callback();
			}
		}
	}

	public AudioSource GetChannel(ChannelType channel) {
		return m_Channels[(int)channel];
	}

	public void Play2DAudio(AudioClip clip, ChannelType channel, bool loop) {
		var source = GetChannel(channel);
		source.clip = clip;
		source.loop = loop;
		source.Play();
	}

	public void PlaySFX(AudioClip clip, bool loop, float volume) {
		var source = GetChannel(ChannelType.SFX);
		source.volume = volume;
		Play2DAudio(clip, ChannelType.SFX, loop);
	}

	public void SetChannelVolume(ChannelType channel, float volume) {
		GetChannel(channel).volume = volume;
	}

	public void PlayChannel(ChannelType channel) {
		GetChannel(channel).Play();
	}

	public void StopChannel(ChannelType channel) {
		GetChannel(channel).Stop();
	}

	public void StopAll() {
		foreach (var source in m_Channels) {
			source.Stop();
		}
	}

	public void FadeChannel(ChannelType channel, float volume, float seconds, Action callback) {
		m_Fades[(int)channel] = new Fade { From = GetChannel(channel).volume, To = volume, Seconds = seconds, Callback = callback };
	}
}
