/*
 * Runs the plug-in through the Host stage by stage: registering on duty, the offer's distance, the
 * unit placed on accepting, the handoff to the player's car and delivery at the jail. Each stage
 * is checked through seats, persistence, the route blip and the printed lines.
 */
using System.Drawing;
using System.Linq;
using _briralor_Transport_Callouts;
using _briralor_Transport_Callouts.Callouts;
using Example;
using LSPD_First_Response.Mod.API;
using Rage;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each stage of the plug-in, from its start to the jail, run as the host runs it.
    /// </summary>
    public class EndToEndTests : WorldTest
    {
        /// <summary>
        /// This is the same factor as the Host's, so the offer band of 0.1 to 0.7 miles is about
        /// 160.9 to 1126.5 meters.
        /// </summary>
        private const float MetersPerMile = 1609.344f;

        [Fact]
        public void PluginRegistersTheCalloutOnGoingOnDutyOnly()
        {
            // The Host finds the assembly's one concrete Plugin subclass and initializes it.
            var host = new Host(typeof(Main).Assembly);
            Assert.Contains("Initializing", Output);

            // RegisteredCallouts is static and may already hold types, so the test compares
            // counts: going off duty must add none, and going on duty must add this callout last.
            var registered = Functions.RegisteredCallouts.Count;
            Functions.SetOnDuty(false);
            Assert.Equal(registered, Functions.RegisteredCallouts.Count);

            Functions.SetOnDuty(true);
            Assert.True(Functions.RegisteredCallouts.Count > registered);
            Assert.Equal(typeof(TrafficStopTransportRequired), Functions.RegisteredCallouts.Last());

            host.Unload();
            Assert.Contains("Plugin terminated", Output);
        }

        [Fact]
        public void OfferLiesInTheBandOrOnTheStreetNearby()
        {
            Host.Place(Airport);
            Assert.True(Host.Offer());
            var distance = Player.DistanceTo(Host.Callout.CalloutPosition);
            Assert.InRange(distance, 0.1f * MetersPerMile, 0.7f * MetersPerMile);
            Assert.Equal("Traffic Stop Transport Required", Host.Callout.CalloutMessage);
            Assert.Contains("[map] callout area", Output);
            Assert.Contains("[scanner]", Output);

            // No spawn lies near this point.
            Host.Place(new Vector3(5000f, -5000f, 0f));
            // (5000, -5000) lies in none of the zone rectangles, so its zone reads as SANAND; the
            // offer is still made, within 300 meters.
            Assert.True(Host.Offer());
            Assert.InRange(Player.DistanceTo(Host.Callout.CalloutPosition), 0f, 300f);
        }

        [Fact]
        public void AcceptingPutsTheAgencysUnitOnSceneWithTheDetaineeInTheRear()
        {
            var policeCar = AcceptFrom(Airport);

            // The airport lies in LosSantosCity, whose first agency is the sample's LSPD.
            Assert.Contains(policeCar.Model.Name, new[] { "police", "POLICE2" });
            var officer = Officer(policeCar);
            Assert.Contains(officer.Model.Name, new[] { "S_M_Y_COP_01", "s_f_y_cop_01" });
            Assert.True(policeCar.IsPersistent && officer.IsPersistent);
            Assert.False(policeCar.IsSeatFree(-1));

            Assert.True(Detainee.IsInVehicle(policeCar, false));
            Assert.False(policeCar.IsSeatFree(2));
            // Blip.Route is the last blip whose route was switched on and that still exists; here
            // it is expected on the police car, so FollowRoute takes the player there.
            Assert.Equal(Color.Blue, Blip.Route.Color);
            Assert.Equal(policeCar.Position, Blip.Route.Position);
        }

        [Fact]
        public void HandoffMovesTheDetaineeIntoThePlayersRearSeat()
        {
            var policeCar = AcceptFrom(Airport);
            var playerCar = Host.Drive("police3");
            Host.FollowRoute();
            Host.Tick(3);

            Assert.Equal(1, Count("I need you to transport this individual"));
            Assert.Contains("Detainee secured", Output);
            var detainee = World.GetAllPeds().Single(p => p.IsInVehicle(playerCar, false) && p != Player);
            Assert.False(playerCar.IsSeatFree(2));
            Assert.True(playerCar.IsSeatFree(1));
            Assert.False(detainee.IsInVehicle(policeCar, false));
            Assert.Equal(Jail, Blip.Route.Position);
        }

        [Fact]
        public void ReachingTheJailEndsTheCalloutAndDismissesTheUnit()
        {
            var policeCar = AcceptFrom(Airport);
            var officer = Officer(policeCar);
            var detainee = Detainee;
            var playerCar = Host.Drive("police3");
            Host.FollowRoute();
            Host.Tick(2);

            // Another car of the player's, without the detainee, delivers nothing.
            Host.GetOut();
            Host.Drive("police");
            Host.FollowRoute();
            Host.Tick(1);
            // FollowRoute leads to the jail, so this car arrives there without the detainee.
            Assert.DoesNotContain("Detainee delivered", Output);

            Host.GetOut();
            // The earlier GetOut freed the first car's driver's seat, so this warp into seat -1
            // takes effect.
            Player.WarpIntoVehicle(playerCar, -1);
            Host.FollowRoute();
            Host.Tick(1);

            Assert.Contains("Detainee delivered", Output);
            // Host.Tick clears Callout once the callout reports HasEnded after its Process.
            Assert.Null(Host.Callout);
            // IsPersistent false means each of the three is handed back to the game to clean up.
            Assert.False(policeCar.IsPersistent || officer.IsPersistent || detainee.IsPersistent);
            Assert.Null(Blip.Route);
        }
    }
}
