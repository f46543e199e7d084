using System;
using System.IO;
using System.Linq;
using _briralor_Transport_Callouts;
using Example;
using LSPD_First_Response.Mod.API;
using Rage;
using Xunit;

// The stand-ins keep one world, as the game does, so tests take it in turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test starts from an empty world but for the player, reads the host's sample data in
    /// stubs/lspdfr/data as the game's folder would give it, and reads what was printed.
    /// </summary>
    public abstract class WorldTest
    {
        /// <summary>
        /// A player's spot whose roadside spots in the band all lie in the airport zone.
        /// </summary>
        protected static readonly Vector3 Airport = new Vector3(-1300f, -2300f, 13f);
        protected static readonly Vector3 Jail = new Vector3(1845.5f, 2605.3f, 45.7f);

        /// <summary>
        /// On duty once for all tests, as the plug-in subscribes again on every Initialize.
        /// </summary>
        protected static readonly Host Host = StartHost();

        private StringWriter _output;

        protected WorldTest()
        {
            Directory.SetCurrentDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
            ResetWorld();
        }

        protected string Output => _output.ToString();

        protected static Ped Player => Host.Player;

        protected static Ped Detainee => World.GetAllPeds().Single(Functions.IsPedArrested);

        protected static Ped Officer(Vehicle policeCar) =>
            World.GetAllPeds().Single(p => p.IsInVehicle(policeCar, false) && !Functions.IsPedArrested(p));

        protected void ResetWorld()
        {
            foreach (var vehicle in World.GetAllVehicles())
                vehicle.Delete();
            foreach (var ped in World.GetAllPeds().Where(p => p != Player))
                ped.Delete();
            while (Blip.Route != null)
                Blip.Route.Delete();
            Console.SetOut(_output = new StringWriter());
        }

        protected int Count(string text) => Output.Split(new[] { text }, StringSplitOptions.None).Length - 1;

        /// <summary>
        /// The callout offered and accepted with the player at the given point.
        /// </summary>
        protected static Vehicle AcceptFrom(Vector3 playerPosition)
        {
            Host.Place(playerPosition);
            Assert.True(Host.Offer());
            Assert.True(Host.Accept());
            return World.GetAllVehicles().Single();
        }

        private static Host StartHost()
        {
            var host = new Host(typeof(Main).Assembly);
            Functions.SetOnDuty(true);
            return host;
        }
    }
}
