// Stand-in for the engine's player: runs the load-time methods, builds the scene's objects, feeds the
// typed commands in as input or as the scene's buttons, runs the frames and prints what the screen shows.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Program {
	public static void Main(string[] args) {
		if (args.Length > 0) {
			var size = args[0].Split('x');
			Screen.width = int.Parse(size[0]);
			Screen.height = int.Parse(size[1]);
		}
		var loadMethods = typeof(Program).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			.Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)));
		// All load-time methods run here, in reflection order, before any scene object exists.
		// Unity runs a method with the attribute's default load type only after the scene has
		// loaded and its objects have woken.
		foreach (var method in loadMethods) method.Invoke(null, null);

		new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>().orthographicSize = 5;
		new GameObject("Background") { tag = "Background" }.AddComponent<SpriteRenderer>();
		new GameObject("GameManager").AddComponent<GameManager>();
		Scene.Frame();
		PrintStatus();

		string line;
		while (!Application.s_Quit && (line = Console.ReadLine()) != null) {
			Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
			PrintStatus();
		}
		PlayerPrefs.Save();
	}

	static void Run(string[] words) {
		switch (words.FirstOrDefault()) {
		case "key":
			var keys = words.Skip(1).Select(w => Enum.TryParse<KeyCode>(w, out var k) ? k : (KeyCode?)null).ToList();
			if (keys.Contains(null)) {
				Console.WriteLine("Unknown key in: " + string.Join(" ", words));
				return;
			}
			Input.s_Keys = keys.Select(k => k.Value).ToHashSet();
			Scene.Frame();
			Input.s_Keys.Clear();
			break;
		case "click":
			Input.mousePosition = new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
			Input.s_MouseDown = true;
			Scene.Frame();
			Input.s_MouseDown = false;
			break;
		case "wait":
			// Each frame counts as one fixed step, so wait 1 at the default 30 frames per second
			// runs 30 frames, however long they actually take.
			for (int i = (int)Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) / Time.deltaTime); i > 0 && !Application.s_Quit; i--) Scene.Frame();
			break;
		case "pause":
		case "resume":
			Scene.Pause(words[0] == "pause");
			break;
		case "continue":
			Button(InGameUI.Instance.ContinuePanel, () => AdsManager.Instance.TryToShowAd(AdsManager.AdType.CONTINUE));
			break;
		case "life":
			Button(InGameUI.Instance.ExtraLifeButton, () => {
				if (AdsManager.Instance.IsAdsReady()) AdsManager.Instance.TryToShowAd(AdsManager.AdType.GET_LIFE);
				else Console.WriteLine("No ad is ready");
			});
			break;
		case "noads":
			Purchaser.Instance.BuyNoAds();
			break;
		case "restore":
			Purchaser.Instance.RestorePurchases();
			break;
		case "price":
			Console.WriteLine("price: " + Purchaser.Instance.ReturnNoAdsPrice());
			break;
		case "leaderboard":
			LeaderboardManager.ShowLeaderboardsUI();
			break;
		case "achievements":
			AchievementsManager.Instance.ShowAchievementsAndroid();
			break;
		case "mute":
			SettingsManager.Instance.MusicMuted = !SettingsManager.Instance.MusicMuted;
			break;
		case "rate":
			SettingsManager.Instance.HasAlreadyRated = true;
			InGameUI.Instance.RatePanel.SetActive(false);
			break;
		default:
			Console.WriteLine("Unknown command: " + string.Join(" ", words));
			break;
		}
	}

	static void Button(GameObject button, Action onClick) {
		if (button.activeInHierarchy) onClick();
		else Console.WriteLine("That button is not shown");
	}

	static void PrintStatus() {
		var ui = InGameUI.Instance;
		var player = Scene.Objects.FirstOrDefault(o => o.name == "Player(Clone)");
		var background = GameObject.FindGameObjectWithTag("Background").GetComponent<SpriteRenderer>().color;
		var music = TeraAudio.Instance.GetChannel(TeraAudio.ChannelType.MUSIC);
		var sfx = TeraAudio.Instance.GetChannel(TeraAudio.ChannelType.SFX);
		var obstacles = Scene.Objects.Where(o => o.GetComponent<ColliderEvents>() != null).ToList();
		Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
			"score={0} tap=\"{1}\" up=[{2}] player={3} obstacles={4}{11} background=({5:0.00},{6:0.00},{7:0.00}) music={8} sfx={9} muted={10}",
			ui.ScoreText.text, ui.TapText.text, string.Join(",", ui.transform.m_Children.Where(c => c.gameObject.activeInHierarchy).Select(c => c.gameObject.name)),
			player == null ? "hidden" : string.Format(CultureInfo.InvariantCulture, "({0:0.00},{1:0.00}) {2}",
				player.transform.position.x, player.transform.position.y, player.GetComponent<SpriteRenderer>().sprite?.name),
			obstacles.Count, background.r, background.g, background.b,
			music.isPlaying ? string.Format(CultureInfo.InvariantCulture, "{0}@{1:0.00}", music.clip?.name, music.volume) : "stopped",
			sfx.isPlaying ? sfx.clip?.name : "-", SettingsManager.Instance.MusicMuted,
			obstacles.Count == 0 ? "" : " newest=" + obstacles.Last().name.Replace("(Clone)", "")));
	}
}
