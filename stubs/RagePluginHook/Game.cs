// Stand-in for the game engine's plug-in loader (namespaces Rage, Rage.Native), written from what the
// plug-in calls: the player, the log and notifications on standard output, fibers that take turns on
// the host's tick, and the one native the plug-in calls, on a short table of zones.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading;

namespace Rage
{
    public static class Game
    {
        public static Player LocalPlayer { get; } = new Player();

        public static void LogTrivial(string text) => Console.WriteLine("[log] " + text);

        public static void DisplayNotification(string text) => Console.WriteLine("[notification] " + text);

        public static void DisplayNotification(string textureDictionary, string textureName, string title, string subtitle, string text) =>
            Console.WriteLine($"[notification] {title} | {subtitle} | {text}");
    }

    public sealed class Player
    {
        public Ped Character { get; } = new Ped("player_zero", Vector3.Zero, 0f);
    }

    /// <summary>
    /// Fibers share the host's thread as the game's do: only one runs at a time, from its start until
    /// it calls Wait or ends, and it goes on at a later tick. Each runs on a thread of its own that
    /// is handed the turn, so a run with the same input prints the same.
    /// </summary>
    public sealed class GameFiber
    {
        private static readonly List<GameFiber> Live = new List<GameFiber>();

        [ThreadStatic]
        private static GameFiber _current;

        private readonly SemaphoreSlim _turn = new SemaphoreSlim(0);
        private readonly SemaphoreSlim _handedBack = new SemaphoreSlim(0);
        private bool _ended;

        public static void StartNew(Action action)
        {
            var fiber = new GameFiber();
            new Thread(() =>
            {
                _current = fiber;
                fiber._turn.Wait();
                try
                {
                    action();
                }
                finally
                {
                    fiber._ended = true;
                    fiber._handedBack.Release();
                }
            }) { IsBackground = true }.Start();
            Live.Add(fiber);
        }

        /// <summary>
        /// Hands the turn back to the host until its next tick, whatever the time asked for.
        /// </summary>
        public static void Wait(int milliseconds)
        {
            var fiber = _current;
            if (fiber == null)
                return;

            fiber._handedBack.Release();
            fiber._turn.Wait();
        }

        /// <summary>
        /// The host's tick: every live fiber runs once, in the order they were started.
        /// </summary>
        public static void TakeTurns()
        {
            foreach (var fiber in Live.ToArray())
            {
                fiber._turn.Release();
                fiber._handedBack.Wait();
                if (fiber._ended)
                    Live.Remove(fiber);
            }
        }
    }
}

namespace Rage.Native
{
    public static class NativeFunction
    {
        public static dynamic Natives { get; } = new NativeCaller();

        private sealed class NativeCaller : DynamicObject
        {
            /// <summary>
            /// Rough rectangles (min X, min Y, max X, max Y) of a few of the game's zones; every
            /// other point lies in SANAND.
            /// </summary>
            private static readonly (string Code, float MinX, float MinY, float MaxX, float MaxY)[] Zones =
            {
                ("AIRP", -1400f, -3000f, -350f, -1950f),
                ("DESRT", 150f, 2300f, 2100f, 3300f),
                ("SANDY", 1300f, 3450f, 2100f, 3900f),
                ("PALFOR", -1700f, 4800f, -500f, 5950f),
                ("PALETO", -450f, 6000f, 350f, 6700f),
            };

            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                if (binder.Name != "GET_NAME_OF_ZONE")
                    throw new NotSupportedException("The stand-in has no native " + binder.Name);

                float x = Convert.ToSingle(args[0]), y = Convert.ToSingle(args[1]);
                result = "SANAND";
                foreach (var zone in Zones)
                {
                    if (x >= zone.MinX && x <= zone.MaxX && y >= zone.MinY && y <= zone.MaxY)
                        result = zone.Code;
                }
                return true;
            }
        }
    }
}
