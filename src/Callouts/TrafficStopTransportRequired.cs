/*
 * Runs a callout in which an AI officer waits in a police car with an arrested ped in its back
 * seat, hands custody to the player, and the player delivers that ped to a fixed jail point.
 * OnBeforeCalloutDisplayed picks the spawn point and jurisdiction, and OnCalloutAccepted spawns
 * the car, officer and detainee there. Process then advances a state held in four flags: dialogue
 * started, dialogue complete, transfer in progress and custody transferred. The transfer runs on
 * its own GameFiber, which moves the detainee into a free rear seat of the player's vehicle.
 * Process ends the callout once that vehicle reaches the jail with the detainee aboard.
 */
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using Rage;
using System;
using System.Drawing;
using System.Linq;

namespace _briralor_Transport_Callouts.Callouts
{
    [CalloutInfo("Traffic Stop Transport Required", CalloutProbability.Medium)]
    public class TrafficStopTransportRequired : Callout
    {
        private readonly Random _random = new Random();
        private Vector3 _spawnPoint;
        private float _spawnHeading;
        private Jurisdiction _jurisdiction;

        private Vehicle _officerVehicle;
        private Ped _officer;
        private Ped _detainee;
        private Blip _officerBlip;
        private Blip _jailBlip;
        /// <summary>
        /// Seat indices for WarpIntoVehicle and IsSeatFree; the driver seat is -1, as used for the
        /// officer on accept.
        /// </summary>
        private const int RearLeftSeat = 1;
        private const int RearRightSeat = 2;
        /// <summary>
        /// Stays true while the transfer fiber runs, so Process does not start a second transfer on
        /// later ticks.
        /// </summary>
        private bool _transferInProgress;
        private bool _custodyTransferred;
        private bool _dialogueStarted;
        private bool _dialogueComplete;
        /// <summary>
        /// MinValue lets the very first prompt pass the 4-second throttle in PromptPlayer.
        /// </summary>
        private DateTime _lastPromptTime = DateTime.MinValue;
        /// <summary>
        /// Fixed drop-off point; Process completes the callout within 10 units of it.
        /// </summary>
        private readonly Vector3 _jailLocation = new Vector3(1845.5f, 2605.3f, 45.7f);

        public override bool OnBeforeCalloutDisplayed()
        {
            var playerPos = Game.LocalPlayer.Character.Position;
            if (!LocationChooser.TryGetSpawn(playerPos, out _spawnPoint, out _spawnHeading, out _jurisdiction, 0.1f, 0.7f))
            {
                // Fallback when LocationChooser finds no spawn: a street position near a point
                // about 300 units from the player, using the player's heading.
                _spawnPoint = World.GetNextPositionOnStreet(playerPos.Around(300f));
                _spawnHeading = Game.LocalPlayer.Character.Heading;
                // Splits jurisdiction by latitude alone, so a point at Y 2000 counts as Blaine
                // County and one at Y 800 as Los Santos.
                _jurisdiction = _spawnPoint.Y > 1500f ? Jurisdiction.BlaineCounty : Jurisdiction.LosSantos;
            }
            ShowCalloutAreaBlipBeforeAccepting(_spawnPoint, 35f);
            CalloutMessage = "Traffic Stop Transport Required";
            CalloutPosition = _spawnPoint;
            Functions.PlayScannerAudioUsingPosition("ATTENTION_ALL_UNITS OFFICER_NEEDS_IMMEDIATE_ASSISTANCE IN_OR_ON_POSITION", _spawnPoint);
            return base.OnBeforeCalloutDisplayed();
        }

        public override bool OnCalloutAccepted()
        {
            try
            {
                // The agency profile supplies the vehicle and ped model pools tried below.
                var profile = LspdfrDataProvider.GetAgencyProfileForPosition(_spawnPoint, _jurisdiction);

                // When the pool is empty or no model in it spawns, the stock "police" model is
                // used.
                _officerVehicle = TryCreateVehicleFromPool(profile.Vehicles) ?? new Vehicle("police", _spawnPoint, _spawnHeading);
                _officerVehicle.IsPersistent = true;

                _officer = TryCreatePedFromPool(profile.Peds) ?? new Ped("S_M_Y_COP_01", _spawnPoint, _spawnHeading);
                _officer.IsPersistent = true;
                _officer.BlockPermanentEvents = true;
                // Seat -1 puts the officer in the driver seat.
                _officer.WarpIntoVehicle(_officerVehicle, -1);

                _detainee = new Ped(_spawnPoint, _spawnHeading) { IsPersistent = true, BlockPermanentEvents = true };
                _detainee.WarpIntoVehicle(_officerVehicle, RearRightSeat);
                Functions.SetPedAsArrested(_detainee, true);

                _officerBlip = _officerVehicle.AttachBlip();
                _officerBlip.Color = Color.Blue;
                _officerBlip.EnableRoute(Color.Yellow);

                Game.DisplayNotification("~b~Dispatch:~w~ Respond and transport the detained subject.");
                return base.OnCalloutAccepted();
            }
            catch (Exception ex)
            {
                Game.LogTrivial($"[TrafficStopTransportRequired] Failed to initialize callout: {ex}");
                return false;
            }
        }

        private Vehicle TryCreateVehicleFromPool(string[] pool)
        {
            if (pool == null || pool.Length == 0) return null;
            // OrderBy with a random key shuffles the pool, so each name is tried once in random
            // order. Invalid models and spawn exceptions skip to the next name, and null is
            // returned when none works.
            foreach (var vehName in pool.OrderBy(_ => _random.Next()))
            {
                try
                {
                    var model = new Model(vehName);
                    if (!model.IsValid) continue;
                    var veh = new Vehicle(vehName, _spawnPoint, _spawnHeading);
                    if (veh.Exists()) return veh;
                }
                catch { }
            }
            return null;
        }

        private Ped TryCreatePedFromPool(string[] pool)
        {
            if (pool == null || pool.Length == 0) return null;
            // Same shuffle-and-fallback as the vehicle pool, returning null so the caller uses the
            // default cop model.
            foreach (var pedName in pool.OrderBy(_ => _random.Next()))
            {
                try
                {
                    var model = new Model(pedName);
                    if (!model.IsValid) continue;
                    var ped = new Ped(pedName, _spawnPoint, _spawnHeading);
                    if (ped.Exists()) return ped;
                }
                catch { }
            }
            return null;
        }

        public override void Process()
        {
            base.Process();
            // Every tick does nothing once the detainee or the police car is gone.
            if (_detainee == null || !_detainee.Exists() || _officerVehicle == null || !_officerVehicle.Exists()) return;

            // Keep detainee in cruiser until officer hands over custody.
            if (!_dialogueComplete && !_transferInProgress && !_custodyTransferred)
            {
                // Until the handoff begins, a detainee found outside the car is warped back to the
                // rear right seat and re-arrested.
                if (!_detainee.IsInVehicle(_officerVehicle, false))
                {
                    _detainee.Tasks.Clear();
                    _detainee.WarpIntoVehicle(_officerVehicle, RearRightSeat);
                    Functions.SetPedAsArrested(_detainee, true);
                }
            }

            // Interaction with the blue cop car.
            if (!_custodyTransferred && Game.LocalPlayer.Character.DistanceTo(_officerVehicle) < 14f)
            {
                if (!_dialogueStarted)
                {
                    StartHandoffDialogue();
                }
                else if (_dialogueComplete && !_transferInProgress)
                {
                    // Retried on each tick while the player stays in range, so a failed transfer
                    // can be attempted again.
                    TryStartTransfer();
                }
            }

            // After custody transfer, player drives suspect to jail and callout ends when suspect is dropped off.
            if (_custodyTransferred && Game.LocalPlayer.Character.CurrentVehicle != null)
            {
                var playerVeh = Game.LocalPlayer.Character.CurrentVehicle;
                var dropDist = playerVeh.DistanceTo(_jailLocation);
                // Completion needs the detainee aboard the player's current vehicle within 10 units
                // of the jail.
                if (dropDist < 10f && _detainee.IsInVehicle(playerVeh, false))
                {
                    Game.DisplayNotification("~g~Detainee delivered. Callout complete.");
                    End();
                }
            }
        }

        private void StartHandoffDialogue()
        {
            // Both flags are set before the existence check, so if the entities are missing, End
            // runs and the dialogue is never retried.
            _dialogueStarted = true;
            _transferInProgress = true;

            if (_detainee == null || !_detainee.Exists() || _officerVehicle == null || !_officerVehicle.Exists())
            {
                End();
                return;
            }

            // The dialogue finishes at once. Process calls TryStartTransfer on the next tick
            // within range.
            _dialogueComplete = true;
            _transferInProgress = false;
            ShowOfficerDialogueNotification();
        }

        private static void ShowOfficerDialogueNotification()
        {
            Game.DisplayNotification("web_lossantospolicedept", "web_lossantospolicedept", "~b~Officer", "~w~Transport Request", "I need you to transport this individual for me.");
        }

        private void TryStartTransfer()
        {
            var playerVeh = Game.LocalPlayer.Character.CurrentVehicle;
            if (playerVeh == null)
            {
                PromptPlayer("~b~Officer: Pull your vehicle up so I can transfer custody.");
                return;
            }

            // int.MinValue is the sentinel for no free rear seat.
            var targetSeat = GetAvailableRearSeat(playerVeh);
            if (targetSeat == int.MinValue)
            {
                PromptPlayer("~r~No rear seat available. Free up a back seat first.");
                return;
            }

            BeginCustodyTransfer(playerVeh, targetSeat);
        }

        private void BeginCustodyTransfer(Vehicle playerVehicle, int rearSeat)
        {
            // Set before the fiber starts so that Process, which keeps ticking meanwhile, does not
            // call TryStartTransfer again.
            _transferInProgress = true;

            if (_officerBlip != null && _officerBlip.Exists())
            {
                _officerBlip.DisableRoute();
                _officerBlip.Delete();
            }

            // The fiber runs alongside Process and uses GameFiber.Wait for its polling loops.
            // Every exit path either ends the callout or clears _transferInProgress.
            GameFiber.StartNew(delegate
            {
                if (_detainee == null || !_detainee.Exists() || _officerVehicle == null || !_officerVehicle.Exists())
                {
                    End();
                    return;
                }

                // Extract detainee from police vehicle.
                if (_detainee.IsInAnyVehicle(false))
                {
                    _detainee.Tasks.Clear();
                    _detainee.Tasks.LeaveVehicle(_officerVehicle, LeaveVehicleFlags.LeaveDoorOpen);
                    var leaveAttempts = 0;
                    // Polls up to 80 times at 100 ms, about 8 seconds. The walk is still attempted
                    // if the detainee has not left the car.
                    while (_detainee.Exists() && _detainee.IsInAnyVehicle(false) && leaveAttempts < 80)
                    {
                        GameFiber.Wait(100);
                        leaveAttempts++;
                    }
                }

                if (!_detainee.Exists())
                {
                    End();
                    return;
                }

                // Releasing the arrested state lets the navigation and boarding tasks below take
                // effect.
                Functions.SetPedAsArrested(_detainee, false);
                _detainee.Tasks.Clear();

                // In the vehicle's local frame, X -1 and Y -2.5 is behind the vehicle and toward
                // its left side, next to the rear seats.
                var walkTarget = playerVehicle.GetOffsetPosition(new Vector3(-1.0f, -2.5f, 0f));
                _detainee.Tasks.FollowNavigationMeshToPosition(walkTarget, 1.2f, 2f);

                var walkAttempts = 0;
                // Waits up to 140 polls, about 14 seconds, for the detainee to come within 3 units
                // of that spot.
                while (_detainee.Exists() && _detainee.DistanceTo(walkTarget) > 3.0f && walkAttempts < 140)
                {
                    GameFiber.Wait(100);
                    walkAttempts++;
                }

                if (!_detainee.Exists())
                {
                    End();
                    return;
                }

                _detainee.Tasks.Clear();
                _detainee.Tasks.EnterVehicle(playerVehicle, rearSeat);

                var boardAttempts = 0;
                // Boarding gets up to 110 polls, about 11 seconds. A warp into the same seat
                // follows if boarding has not finished.
                while (_detainee.Exists() && !_detainee.IsInVehicle(playerVehicle, false) && boardAttempts < 110)
                {
                    GameFiber.Wait(100);
                    boardAttempts++;
                }

                if (_detainee.Exists() && !_detainee.IsInVehicle(playerVehicle, false))
                {
                    _detainee.WarpIntoVehicle(playerVehicle, rearSeat);
                    GameFiber.Wait(100);
                }

                if (!_detainee.Exists())
                {
                    End();
                    return;
                }

                // If even the warp failed, the flag is cleared so Process can retry from
                // TryStartTransfer on a later tick.
                if (!_detainee.IsInVehicle(playerVehicle, false))
                {
                    _transferInProgress = false;
                    PromptPlayer("~r~Transfer failed. Reposition your vehicle and try again.");
                    return;
                }

                _detainee.BlockPermanentEvents = true;
                // From here Process stops re-seating the detainee in the police car and only
                // watches for arrival at the jail.
                _custodyTransferred = true;
                _transferInProgress = false;

                _jailBlip = new Blip(_jailLocation) { Color = Color.Yellow };
                _jailBlip.EnableRoute(Color.Yellow);

                Game.DisplayNotification("~g~Detainee secured in your vehicle. Transport to jail.");
            });
        }

        private int GetAvailableRearSeat(Vehicle vehicle)
        {
            // A vehicle that no longer exists reports no seat. The right rear seat is preferred
            // over the left.
            if (!vehicle.Exists()) return int.MinValue;
            if (vehicle.IsSeatFree(RearRightSeat)) return RearRightSeat;
            if (vehicle.IsSeatFree(RearLeftSeat)) return RearLeftSeat;
            return int.MinValue;
        }

        private void PromptPlayer(string text)
        {
            // Throttles prompts to one per 4 seconds, for example shown at 0 s, dropped at 3 s,
            // shown at 4.5 s. The timestamp only updates when a prompt is shown.
            if ((DateTime.Now - _lastPromptTime).TotalSeconds < 4) return;
            Game.DisplayNotification("web_lossantospolicedept", "web_lossantospolicedept", "~b~Transport", "~w~Instructions", text);
            _lastPromptTime = DateTime.Now;
        }

        public override void End()
        {
            // The blips are deleted and the officer, police car and detainee released.
            base.End();
            // Each handle is checked first because End can run from any stage, including from the
            // fiber before the jail blip exists.
            if (_officerBlip != null && _officerBlip.Exists()) _officerBlip.Delete();
            if (_jailBlip != null && _jailBlip.Exists()) _jailBlip.Delete();
            if (_officer != null && _officer.Exists()) _officer.Dismiss();
            if (_officerVehicle != null && _officerVehicle.Exists()) _officerVehicle.Dismiss();
            if (_detainee != null && _detainee.Exists()) _detainee.Dismiss();
        }
    }
}
