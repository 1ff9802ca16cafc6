/*
 * Starts SRDebugger at startup, but only when its settings have it both enabled and set to
 * auto-load.
 */
using UnityEngine;

namespace SRDebugger
{
    public static class AutoInitialize
    {
        // Automatically initialize SRDebugger if desired.
        [RuntimeInitializeOnLoadMethod]
        public static void OnLoad()
        {
            if (Settings.Instance.IsEnabled && Settings.Instance.AutoLoad)
            {
                SRDebug.Init();
            }
        }
    }
}
