/*
 * Holds fixed feature switches built into the plugin; loading reads no file and only logs that
 * built-in model pools are used.
 */
using Rage;

namespace _briralor_Transport_Callouts
{
    internal static class Settings
    {
        public static bool EnableTrafficStopTransportRequired { get; } = true;

        public static void LoadSettings()
        {
            Game.LogTrivial("[briralor Transport Callouts] Using built-in model pools (no INI vehicle config).");
        }
    }
}
