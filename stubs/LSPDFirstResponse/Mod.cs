// Stand-in for the police mod (namespaces LSPD_First_Response.Mod.API and .Callouts), written from
// what the plug-in calls, plus what a host needs to drive it: raising the duty change, reading the
// registered callouts and the arrest state. It has no dispatch, AI, audio or map: scanner audio and
// the callout area print a line.
using System;
using System.Collections.Generic;
using Rage;

namespace LSPD_First_Response.Mod.API
{
    public abstract class Plugin
    {
        public abstract void Initialize();

        public abstract void Finally();
    }

    public static class Functions
    {
        private static readonly HashSet<Ped> Arrested = new HashSet<Ped>();

        public static event Action<bool> OnOnDutyStateChanged;

        public static List<Type> RegisteredCallouts { get; } = new List<Type>();

        public static void SetOnDuty(bool onDuty) => OnOnDutyStateChanged?.Invoke(onDuty);

        public static void RegisterCallout(Type calloutType) => RegisteredCallouts.Add(calloutType);

        public static void PlayScannerAudioUsingPosition(string audio, Vector3 position) =>
            Console.WriteLine($"[scanner] {audio} at {position}");

        public static void SetPedAsArrested(Ped ped, bool arrested)
        {
            if (arrested)
                Arrested.Add(ped);
            else
                Arrested.Remove(ped);
        }

        public static bool IsPedArrested(Ped ped) => Arrested.Contains(ped);
    }
}

namespace LSPD_First_Response.Mod.Callouts
{
    public enum CalloutProbability
    {
        Medium,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CalloutInfoAttribute : Attribute
    {
        public CalloutInfoAttribute(string name, CalloutProbability probability)
        {
        }
    }

    public abstract class Callout
    {
        public string CalloutMessage { get; protected set; }
        public Vector3 CalloutPosition { get; protected set; }

        /// <summary>
        /// Set by End; the host stops calling Process from then on.
        /// </summary>
        public bool HasEnded { get; private set; }

        protected void ShowCalloutAreaBlipBeforeAccepting(Vector3 position, float radius) =>
            Console.WriteLine($"[map] callout area of {radius} around {position}");

        public virtual bool OnBeforeCalloutDisplayed() => true;

        public virtual bool OnCalloutAccepted() => true;

        public virtual void Process()
        {
        }

        public virtual void End() => HasEnded = true;
    }
}
