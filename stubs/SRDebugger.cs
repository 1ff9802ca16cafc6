// Stand-in for the debug-console package: its settings, and an Init that reports the console set up.
using System;

namespace SRDebugger {
	public class Settings {
		public static Settings Instance { get; } = new Settings();
		public bool IsEnabled = true;
		public bool AutoLoad = true;
	}
}

public static class SRDebug {
	public static void Init() { Console.WriteLine("[debug console] set up"); }
}
