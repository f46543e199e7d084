/*
 * Checks the accepted callout's later rules, ticking the Host so the plug-in's fibers take their
 * turns: model fallback, re-arrest, prompts the player can't act on, and a retry after a failed
 * boarding.
 */
using System.Linq;
using LSPD_First_Response.Mod.API;
using Rage;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules of the callout's accept and handoff, run as the host runs them.
    /// </summary>
    public class CalloutTests : WorldTest
    {
        [Fact]
        public void ModelsTheGameLacksAreSkippedForTheStockCarAndCop()
        {
            // Every spot near here lies in the desert, whose agency has add-on models only.
            var policeCar = AcceptFrom(new Vector3(600f, 2900f, 40f));
            var officer = Officer(policeCar);
            // (600, 2900) falls in the DESRT rectangle of the zone table, and both names expected
            // here are in Model's installed set.
            Assert.Equal(("police", "S_M_Y_COP_01"), (policeCar.Model.Name, officer.Model.Name));
        }

        [Fact]
        public void DetaineeIsPutBackIntoThePoliceCarWhileWaiting()
        {
            var policeCar = AcceptFrom(Airport);
            var detainee = Detainee;
            // LeaveVehicle takes effect at once, and the arrest is then cleared, so the single
            // tick below must undo both.
            detainee.Tasks.LeaveVehicle(policeCar, LeaveVehicleFlags.LeaveDoorOpen);
            Functions.SetPedAsArrested(detainee, false);
            Host.Tick(1);

            Assert.True(detainee.IsInVehicle(policeCar, false));
            Assert.False(policeCar.IsSeatFree(2));
            Assert.True(Functions.IsPedArrested(detainee));
        }

        [Fact]
        public void OnFootOrWithNoFreeRearSeatThePlayerIsPromptedOnceAndNothingMoves()
        {
            var policeCar = AcceptFrom(Airport);
            Host.FollowRoute();
            Host.Tick(4);
            Assert.Equal(1, Count("I need you to transport this individual"));
            // Four ticks run, yet each prompt is expected once, and the detainee stays in the
            // police car.
            Assert.Equal(1, Count("Pull your vehicle up"));
            Assert.True(Detainee.IsInVehicle(policeCar, false));

            ResetWorld();
            policeCar = AcceptFrom(Airport);
            // Both rear seats are filled, so the player's car has no free rear seat.
            Host.Drive("police3", 1, 2);
            Host.FollowRoute();
            Host.Tick(4);
            Assert.Equal(1, Count("No rear seat available"));
            Assert.True(Detainee.IsInVehicle(policeCar, false));
        }

        [Fact]
        public void FailedBoardingLetsTheTransferStartAgain()
        {
            AcceptFrom(Airport);
            var playerCar = Host.Drive("police3");
            Host.FollowRoute();
            Host.Tick(1);

            // The transfer picks the free rear right seat, which is taken before the detainee boards.
            Host.Callout.Process();
            // The extra Process above ran outside Tick, with no fiber turn, so this ped takes seat
            // 2 before the boarding runs. The 200-tick bound stops the loop if the failure line
            // never appears.
            new Ped(playerCar.Position, 0f).WarpIntoVehicle(playerCar, 2);
            for (var tick = 0; tick < 200 && !Output.Contains("Transfer failed"); tick++)
                Host.Tick(1);
            Assert.Contains("Transfer failed", Output);
            Assert.True(playerCar.IsSeatFree(1));

            Host.Tick(1);
            Assert.Contains("Detainee secured", Output);
            Assert.False(playerCar.IsSeatFree(1));
        }
    }
}
