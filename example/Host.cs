using System;
using System.Linq;
using System.Reflection;
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using Rage;

namespace Example
{
    /// <summary>
    /// Plays the host's part on the stand-ins of stubs/: the police mod loading the plug-in and
    /// running its callout, and the player moving about.
    /// </summary>
    public sealed class Host
    {
        private const float MetersPerMile = 1609.344f;

        private readonly Plugin _plugin;
        private bool _accepted;

        /// <summary>
        /// As the police mod does, creates the one Plugin subclass of the plug-in's assembly and
        /// initializes it.
        /// </summary>
        public Host(Assembly pluginAssembly)
        {
            var pluginType = pluginAssembly.GetTypes().Single(t => t.IsSubclassOf(typeof(Plugin)) && !t.IsAbstract);
            _plugin = (Plugin)Activator.CreateInstance(pluginType);
            _plugin.Initialize();
        }

        public static Ped Player => Game.LocalPlayer.Character;

        public Callout Callout { get; private set; }

        public void Unload() => _plugin.Finally();

        public bool Offer()
        {
            if (Functions.RegisteredCallouts.Count == 0)
            {
                Console.WriteLine("No callout is registered.");
                return false;
            }

            var callout = (Callout)Activator.CreateInstance(Functions.RegisteredCallouts[0]);
            if (!callout.OnBeforeCalloutDisplayed())
            {
                Console.WriteLine("No callout.");
                return false;
            }

            Callout = callout;
            _accepted = false;
            var miles = Player.DistanceTo(callout.CalloutPosition) / MetersPerMile;
            Console.WriteLine($"Offer: {callout.CalloutMessage} at {callout.CalloutPosition}, {miles:0.00} miles away");
            return true;
        }

        public bool Accept()
        {
            if (Callout == null || _accepted)
            {
                Console.WriteLine("No callout is offered.");
                return false;
            }

            if (!Callout.OnCalloutAccepted())
            {
                Console.WriteLine("The callout was cancelled.");
                Callout = null;
                return false;
            }

            _accepted = true;
            Console.WriteLine("Accepted.");
            return true;
        }

        /// <summary>
        /// Each tick runs the accepted callout's Process, then gives the fibers their turn.
        /// </summary>
        public void Tick(int count)
        {
            for (var i = 0; i < count; i++)
            {
                if (_accepted)
                    Callout.Process();
                GameFiber.TakeTurns();

                if (_accepted && Callout.HasEnded)
                {
                    Console.WriteLine("Callout ended.");
                    Callout = null;
                    _accepted = false;
                }
            }
        }

        /// <summary>
        /// Moves the player, or the vehicle the player is in.
        /// </summary>
        public void Place(Vector3 position)
        {
            if (Player.CurrentVehicle != null)
                Player.CurrentVehicle.Position = position;
            else
                Player.Position = position;
        }

        public void FollowRoute()
        {
            var route = Blip.Route;
            if (route == null)
            {
                Console.WriteLine("No route is set.");
                return;
            }

            Place(route.Position);
            Console.WriteLine($"Player at {route.Position}");
        }

        /// <summary>
        /// Puts the player in a new vehicle as its driver, with a passenger in each rear seat named.
        /// </summary>
        public Vehicle Drive(string model, params int[] rearSeats)
        {
            var vehicle = new Vehicle(model, Player.Position, Player.Heading) { IsPersistent = true };
            Player.WarpIntoVehicle(vehicle, -1);
            foreach (var seat in rearSeats)
                new Ped(vehicle.Position, vehicle.Heading).WarpIntoVehicle(vehicle, seat);
            Console.WriteLine($"Player drives a {model} with {rearSeats.Length} rear passenger(s)");
            return vehicle;
        }

        public void GetOut()
        {
            if (Player.CurrentVehicle != null)
                Player.Tasks.LeaveVehicle(Player.CurrentVehicle, LeaveVehicleFlags.LeaveDoorOpen);
            Console.WriteLine($"Player on foot at {Player.Position}");
        }
    }
}
