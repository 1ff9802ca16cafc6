// Stand-in for the engine's ads module. There is no ad service here: once initialised an ad is
// ready, and showing it reports it finished unless a test has set another result for the next one.
using System;

namespace UnityEngine.Advertisements {
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions {
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement {
		public static ShowResult NextResult = ShowResult.Finished;
		public static bool isSupported => true;
		public static bool isInitialized { get; private set; }

		public static void Initialize(string gameId, bool testMode) { isInitialized = true; }
		public static bool IsReady() => isInitialized;

		public static void Show(string zoneId, ShowOptions options) {
			var result = NextResult;
			NextResult = ShowResult.Finished;
			Console.WriteLine("[ads] " + zoneId + " ad: " + result);
			options.resultCallback(result);
		}
	}
}
