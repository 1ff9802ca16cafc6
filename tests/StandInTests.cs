using System;
using System.IO;
using GooglePlayGames;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Xunit;

// The paths that need a stand-in set by the test itself, run in this process on one scene started
// as the start program starts it.
public class StandInTests {
	static StandInTests() {
		Directory.SetCurrentDirectory(JobTests.WithPrefs("{}"));
		// Empty input gives Main no commands to run.
		Console.SetIn(new StringReader(""));
		Program.Main(new string[0]);
	}

	static string Printed(Action action) {
		var printed = new StringWriter();
		var stdout = Console.Out;
		Console.SetOut(printed);
		try {
			action();
		} finally {
			Console.SetOut(stdout);
		}
		return printed.ToString();
	}

	[Fact]
	public void AFailedSignInShowsTheNoticeAndScoresAreThenRefused() {
		PlayGamesPlatform.SignInFails = true;
		try {
			LeaderboardManager.Instance.Init();
			Assert.True(InGameUI.Instance.CHECK_CONNECTION.activeInHierarchy);
			Assert.Contains("REASON NOT AUTHENTICATED", Printed(() => LeaderboardManager.AddScoreToLeaderboard(5)));
		} finally {
			PlayGamesPlatform.SignInFails = false;
			LeaderboardManager.Instance.Init();
		}
	}

	[Fact]
	public void TheLastAchievementIsReportedAtSixHundredThirtyTaps() {
		AchievementsManager.Instance.ReportAchievement(630);
		Assert.Contains("CgkIi5SfrogZEAIQDA", Printed(() => AchievementsManager.Instance.ShowAchievementsAndroid()));
	}

	[Fact]
	public void AProcessedPurchaseRemovesTheAdsForGood() {
		Purchaser.Instance.ProcessPurchase(new PurchaseEventArgs(Purchaser.Products[0]));
		Assert.True(SettingsManager.Instance.NoAds);
		Assert.False(InGameUI.Instance.NoAdsButton.activeInHierarchy);
	}

	[Fact]
	public void AFailedAdGivesNoExtraLife() {
		Advertisement.NextResult = ShowResult.Failed;
		AdsManager.Instance.TryToShowAd(AdsManager.AdType.GET_LIFE);
		Assert.True(InGameUI.Instance.ExtraLifeButton.activeInHierarchy);
	}

	[Fact]
	public void TheDebugConsoleIsLeftAloneWhenItsSettingsAreOff() {
		SRDebugger.Settings.Instance.AutoLoad = false;
		Assert.Equal("", Printed(SRDebugger.AutoInitialize.OnLoad));
		// AutoLoad is set back so other tests see the default setting.
		SRDebugger.Settings.Instance.AutoLoad = true;
	}
}
