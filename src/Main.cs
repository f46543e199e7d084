/*
 * Plugin entry point: Initialize loads settings and subscribes to the on-duty event, and each
 * switch to on duty registers the traffic-stop transport callout when its setting is enabled.
 */
using Rage;

namespace _briralor_Transport_Callouts
{
    public class Main : LSPD_First_Response.Mod.API.Plugin
    {
        public override void Initialize()
        {
            Game.LogTrivial("[briralor Transport Callouts] Initializing...");
            Settings.LoadSettings();

            LSPD_First_Response.Mod.API.Functions.OnOnDutyStateChanged += OnOnDutyStateChanged;
        }

        private static void OnOnDutyStateChanged(bool onDuty)
        {
            // Going off duty does nothing; registration happens on every transition to on duty,
            // not once at load.
            if (!onDuty)
                return;

            if (Settings.EnableTrafficStopTransportRequired)
            {
                LSPD_First_Response.Mod.API.Functions.RegisterCallout(typeof(Callouts.TrafficStopTransportRequired));
            }

            Game.LogTrivial("[briralor Transport Callouts] Callouts registered.");
        }

        public override void Finally()
        {
            Game.LogTrivial("[briralor Transport Callouts] Plugin terminated.");
        }
    }
}
