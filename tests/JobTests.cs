/*
 * Drives the built game as a separate dotnet process for each run. Play sends commands to its
 * standard input and returns every printed line. Screens keeps only the lines starting "score=",
 * so tests pick screens by position, and Player reads the two coordinates out of one screen.
 * WithPrefs gives a run a fresh directory with a seeded PlayerPrefs.json, which is how tests set
 * saved values and later read them back.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Each job of ../shared/JOBS.md run as a player would: the built game with typed commands, in a
// working directory of its own; the lines read back are the screens that it prints.
public class JobTests {
	/// <summary>
	/// The size string is passed after the assembly path as a command-line argument. With the empty
	/// default only a trailing space is added. Without a dir, a fresh directory holding "{}" prefs
	/// is used.
	/// </summary>
	static string[] Play(string commands, string dir = null, string size = "") {
		var start = new ProcessStartInfo("dotnet", "\"" + typeof(GameManager).Assembly.Location + "\" " + size) {
			WorkingDirectory = dir ?? WithPrefs("{}"), RedirectStandardInput = true, RedirectStandardOutput = true
		};
		using var game = Process.Start(start);
		// Each ";" becomes a newline, so "key Space;wait 0.2" reaches the game as two input lines.
		game.StandardInput.Write(commands.Replace(";", "\n"));
		// Closing input marks the end of the commands before the output is read to its end.
		game.StandardInput.Close();
		var output = game.StandardOutput.ReadToEnd();
		game.WaitForExit();
		// The split is on '\n' alone, so a trailing empty element follows the last newline;
		// Screens only tests line starts, so that element never counts as a screen.
		return output.Split('\n');
	}

	internal static string WithPrefs(string json) {
		// CreateTempSubdirectory makes a new uniquely named directory, so no two runs share prefs.
		var dir = Directory.CreateTempSubdirectory().FullName;
		File.WriteAllText(Path.Combine(dir, "PlayerPrefs.json"), json);
		return dir;
	}

	static string[] Screens(string[] output) => output.Where(l => l.StartsWith("score=")).ToArray();
	/// <summary>
	/// Each press is "key Space", then between, then ";". Taps(2) gives "key Space;wait 0.2;key
	/// Space;wait 0.2;". Passing "" sends the presses back to back with no waits.
	/// </summary>
	static string Taps(int count, string between = ";wait 0.2") => string.Concat(Enumerable.Repeat("key Space" + between + ";", count));

	static float[] Player(string screen) {
		// The pattern matches signed decimals such as "player=(-1.72,-3.19)". On "player=hidden"
		// the groups are empty and float.Parse throws.
		var m = Regex.Match(screen, @"player=\(([-\d.]+),([-\d.]+)\)");
		// InvariantCulture keeps "." as the decimal separator whatever the machine's locale.
		return new[] { float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) };
	}

	[Fact]
	public void StartShowsTapAndTheSavedBest() {
		// With no commands, the game prints only its start-up output, so screen 0 is the start
		// screen showing the seeded best of 7.
		var output = Play("", WithPrefs("{\"Highscore_Val\":\"7\"}"));
		Assert.Contains("Social local user, Authenticated", output);
		Assert.Contains("OnInitialized: PASS", output);
		Assert.StartsWith("score=7 tap=\"Tap!\" up=[TapText,ScoreText,ExtraLifeButton,NoAdsButton] player=(-1.72,-3.19)", Screens(output)[0]);
	}

	[Fact]
	public void TapsPushRightThenLeftCountAndBeep() {
		var s = Screens(Play("key Space;wait 0.2;key Space;wait 0.2;key Space;wait 0.5"));
		Assert.Contains("score=1 tap=\"Keep Tapping!\"", s[1]);
		Assert.Contains("music=HexMusic", s[1]);
		Assert.Contains("sfx=Beep", s[1]);
		Assert.True(Player(s[2])[0] > Player(s[1])[0] && Player(s[4])[0] < Player(s[3])[0]);
		Assert.Contains("score=2", s[3]);
		Assert.DoesNotContain("TapText", s[6]);

		// One tap in a 1080x1440 window must move the player more than 0.1 further right than the
		// same tap did in the default-size run above.
		var wide = Screens(Play("key Space;wait 0.2", size: "1080x1440"));
		Assert.True(Player(wide[2])[0] - Player(wide[0])[0] > Player(s[2])[0] - Player(s[0])[0] + 0.1f);
	}

	[Fact]
	public void PressesInTheTopOfTheScreenAreIgnoredOnlyBeforeTheFirstTap() {
		var s = Screens(Play("click 540 1800;click 540 100;click 540 1800"));
		Assert.StartsWith("score=0", s[1]);
		Assert.StartsWith("score=1", s[2]);
		Assert.StartsWith("score=2", s[3]);
	}

	[Fact]
	public void EveryThirdTapAddsARowOfObstacles() {
		// No waits, so the three presses arrive together and the third screen after the start
		// shows the new row.
		var s = Screens(Play(Taps(3, "")));
		Assert.Contains("obstacles=0 ", s[2]);
		Assert.Contains("obstacles=2 newest=Box ", s[3]);
	}

	[Fact]
	public void ObstaclesAreReusedAfterTheFirstTwelve() {
		var s = Screens(Play(Taps(30, "")));
		Assert.Contains("obstacles=12 ", s[18]);
		// The pattern matches any count from 13 to 99, so after 30 taps the pool must never grow
		// past twelve.
		Assert.All(s, screen => Assert.DoesNotMatch("obstacles=(1[3-9]|[2-9][0-9])", screen));
	}

	[Fact]
	public void EveryTenthTapFadesToTheNextLevel() {
		// The two "wait 1" steps give the fade time: s[13] does not have the new background yet,
		// and s[14] does.
		var s = Screens(Play(Taps(12, "") + "wait 1;wait 1"));
		Assert.Contains("newest=Circle", s[12]);
		Assert.DoesNotContain("background=(0.90,0.50,0.20)", s[13]);
		Assert.Contains("background=(0.90,0.50,0.20)", s[14]);
	}

	[Fact]
	public void PastTheLastLevelARandomListedLevelIsPicked() {
		// 81 quick taps run past the last level; no line may start with "Error".
		var output = Play(Taps(81, ""));
		Assert.DoesNotContain(output, line => line.StartsWith("Error"));
		Assert.Contains("newest=Circle", Screens(output)[81]);
	}

	[Fact]
	public void HittingAnObstacleCostsTheLifeRemovesItAndLosesTheRound() {
		var output = Play(Taps(10));
		// If "LOST ROUND" is missing, IndexOf gives -1 and Skip(-1) skips nothing, so the search
		// then starts at the first line.
		var lost = System.Array.IndexOf(output, "LOST ROUND");
		var after = output.Skip(lost).First(l => l.StartsWith("score="));
		Assert.Contains("obstacles=5 ", after);
		Assert.Contains("player=hidden", after);
	}

	[Fact]
	public void WithTwoLivesThePlayerPassesThroughAndLosesOne() {
		// Return gives the second life before any tap. It shows as "tapChar " with a trailing
		// space, which sets it apart from "tapCharEmpty".
		var output = Play("key Return;" + Taps(10));
		var s = Screens(output);
		Assert.Contains("tapChar ", s[1]);
		var hit = s.First(screen => screen.Contains("obstacles=5 "));
		Assert.Contains("tapCharEmpty", hit);
		Assert.DoesNotContain("LOST ROUND", output);

		// Return and Space are pressed together twice per repeat, ten times over. The last screen
		// must still show a lost round with 6 obstacles left.
		var twoAtOnce = Screens(Play(string.Concat(Enumerable.Repeat("key Return Space;wait 0.38;key Return Space;wait 0.23;", 10))));
		Assert.Contains("up=[ScoreText,ContinuePanel,ExtraLifeButton,NoAdsButton] player=hidden obstacles=6 ", twoAtOnce.Last());
	}

	[Fact]
	public void PassingTheSavedBestHeightGivesASecondLife() {
		var s = Screens(Play(Taps(6), WithPrefs("{\"Highscore_Pos\":\"2\"}")));
		// With a saved best height of 2, every screen with the player below y=2 still shows a
		// single life.
		Assert.All(s.Where(screen => Player(screen)[1] < 2), screen => Assert.Contains("tapCharEmpty", screen));
		Assert.Contains("tapChar ", s.Last());
	}

	[Fact]
	public void LeavingTheScreenLosesAndSavesTheBest() {
		var dir = WithPrefs("{}");
		// Eight taps with 0.2 s waits, then one more second for the player to leave the screen.
		// The prefs file is read after the process has ended.
		var s = Screens(Play(Taps(8) + "wait 1", dir));
		Assert.Contains("up=[ScoreText,ContinuePanel,ExtraLifeButton,NoAdsButton] player=hidden", s[17]);
		Assert.Contains("\"Highscore_Val\":\"8\"", File.ReadAllText(Path.Combine(dir, "PlayerPrefs.json")));
	}

	[Fact]
	public void TheSecondLossFadesTheMusicOutBeforeTheLossIsEvaluated() {
		// Two losses with a continue between them. The two trailing waits let the music fade, so
		// s[6] has no panel while the player is still hidden, and s[7] is back at the start
		// screen.
		var s = Screens(Play("key Space;wait 3;continue;key Space;wait 3;wait 1;wait 1"));
		Assert.Contains("player=hidden", s[5]);
		Assert.DoesNotContain("ContinuePanel", s[6]);
		Assert.Contains("player=hidden", s[6]);
		Assert.Contains("tap=\"Tap!\"", s[7]);
	}

	[Fact]
	public void ContinuePutsThePlayerBackAtTheHeightWhereItDied() {
		var s = Screens(Play("key Space;wait 3;continue"));
		Assert.Matches(@"^score=1 .*player=\(-1\.72,-[0-9.]+\) tapCharEmpty obstacles=0 ", s[3]);
		// The restored height must differ from the starting y of -3.19.
		Assert.NotEqual(-3.19f, Player(s[3])[1]);

		// With no continue, the five-second wait ends back on the start screen at the start
		// position.
		var waited = Screens(Play("key Space;wait 3;wait 5"));
		Assert.Contains("tap=\"Tap!\" up=[TapText,ScoreText,ExtraLifeButton,NoAdsButton] player=(-1.72,-3.19)", waited[3]);
	}

	[Fact]
	public void EveryThirdLossShowsTheRatePrompt() {
		// Three losses, each followed by an 8 s wait; the final "rate" command must close the
		// prompt again.
		var s = Screens(Play("key Space;wait 8;key Space;wait 8;key Space;wait 8;rate"));
		Assert.DoesNotContain("RatePanel", s[4]);
		Assert.Contains("RatePanel", s[6]);
		Assert.DoesNotContain("RatePanel", s[7]);
	}

	[Fact]
	public void AfterMoreThanFourLossesInARowAnAdPlaysUnlessAdsAreRemoved() {
		// A seeded LosesInARow of 5 puts the run past four losses in a row.
		var output = Play("key Space;wait 8", WithPrefs("{\"LosesInARow\":\"5\"}"));
		Assert.Contains("[ads] video ad: Finished", output);
		Assert.Contains("tap=\"Tap!\"", Screens(output)[2]);

		// ads_pref "1" marks the ads as removed, so no "[ads]" line may appear.
		var noAds = Play("key Space;wait 8", WithPrefs("{\"LosesInARow\":\"5\",\"ads_pref\":\"1\"}"));
		Assert.DoesNotContain(noAds, line => line.StartsWith("[ads]"));
		Assert.Contains("tap=\"Tap!\"", Screens(noAds)[2]);
	}

	[Fact]
	public void AnExtraLifeAdGivesTwoLivesAndHidesItsButton() {
		var s = Screens(Play("life"));
		Assert.Contains("up=[TapText,ScoreText,NoAdsButton] player=(-1.72,-3.19) tapChar ", s[1]);
	}

	[Fact]
	public void BuyingNoAdsIsRefusedByTheUnpaidStoreRestoreAndPrice() {
		var output = Play("noads;restore;price");
		Assert.Contains(output, line => line.StartsWith("Error: Failed to make the purchase"));
		Assert.Contains("price: $0.99", output);
		Assert.All(Screens(output), screen => Assert.Contains("NoAdsButton", screen));
	}

	[Fact]
	public void ANewBestIsReportedToTheLeaderboard() {
		Assert.Contains("[leaderboard] local 10", Play(Taps(10) + "leaderboard"));
	}

	[Fact]
	public void ThirtyTapsReportTheFirstAchievement() {
		// The id only has to appear somewhere in the output, and that includes the listing after
		// the thirtieth tap. The second run checks that a listing line is printed after 29 taps.
		Assert.Contains("[achievements] CgkIi5SfrogZEAIQAg", Play(Taps(29, "") + "achievements;" + Taps(1, "") + "achievements"));
		Assert.Contains("[achievements] ", Play(Taps(29, "") + "achievements"));
	}

	[Fact]
	public void SettingsAndTheBestAreKeptBetweenRuns() {
		var dir = WithPrefs("{}");
		// The first run mutes, scores 10 and waits out the loss. The second run in the same
		// directory must start from the saved prefs.
		Play("mute;" + Taps(10) + "wait 8", dir);
		var s = Screens(Play("key Space", dir));
		Assert.StartsWith("score=10 ", s[0]);
		Assert.Contains("music=stopped sfx=- muted=True", s[1]);
	}

	[Fact]
	public void PauseStopsPhysicsAndSoundAndPlayWaitsForTheNextTap() {
		var s = Screens(Play("key Space;pause;wait 1;resume;wait 1;key Space"));
		Assert.Contains("music=stopped sfx=-", s[2]);
		Assert.Equal(Player(s[2]), Player(s[5]));
		Assert.NotEqual(Player(s[5]), Player(s[6]));
	}

	[Fact]
	public void ReturnGivesTwoLivesCtrlCClearsTheBestEscapeQuits() {
		var s = Screens(Play("key Return;key LeftControl C;key Escape;key Space", WithPrefs("{\"Highscore_Val\":\"7\"}")));
		Assert.Contains("tapChar ", s[1]);
		Assert.StartsWith("score=0 ", s[2]);
		// Escape quits, so the final Space prints no screen and only four screens exist.
		Assert.Equal(4, s.Length);
	}

	[Fact]
	public void TheDebugConsoleIsSetUpAtLoad() {
		// This line must be printed first, before any command is read.
		Assert.Equal("[debug console] set up", Play("")[0]);
	}
}
