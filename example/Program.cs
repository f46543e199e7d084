/*
 * Reads commands from standard input, one a line, and dispatches each through Run to the Host. The
 * Host's plug-in is initialized before the first read and unloaded once input ends; an unknown
 * command or bad arguments print the usage line.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using LSPD_First_Response.Mod.API;
using Rage;

namespace Example
{
    /// <summary>
    /// Reads the player's commands, one a line, from standard input; run it from the folder where
    /// lspdfr/data/ holds the host's data, as the game's folder does.
    /// </summary>
    internal static class Program
    {
        private const string Usage =
            "Commands: onduty | offduty | offer | accept | place X Y Z | route | drive MODEL [left] [right] | getout | tick [N]";

        private static void Main()
        {
            var host = new Host(Assembly.Load("TransportCallouts"));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Splits on any whitespace and drops empty words, so a blank line is skipped
                // without an echo.
                var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;

                Console.WriteLine("> " + string.Join(" ", words));
                if (!Run(host, words))
                    Console.WriteLine(Usage);
            }

            host.Unload();
        }

        private static bool Run(Host host, string[] words)
        {
            // Later words parse as invariant-culture floats, and a non-number becomes NaN, so
            // "place 1 x 3" gives [1, NaN, 3] and fails the place check.
            var numbers = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : float.NaN).ToArray();
            switch (words[0])
            {
                case "onduty":
                case "offduty":
                    Functions.SetOnDuty(words[0] == "onduty");
                    return true;
                case "offer":
                    host.Offer();
                    return true;
                case "accept":
                    host.Accept();
                    return true;
                case "place" when numbers.Length == 3 && !numbers.Any(float.IsNaN):
                    host.Place(new Vector3(numbers[0], numbers[1], numbers[2]));
                    return true;
                case "route":
                    host.FollowRoute();
                    return true;
                // Each word after the model must be left or right, mapped to rear seat 1 or 2:
                // "drive police3 left right" gives seats [1, 2].
                case "drive" when words.Length > 1 && words.Skip(2).All(w => w == "left" || w == "right"):
                    host.Drive(words[1], words.Skip(2).Select(w => w == "left" ? 1 : 2).ToArray());
                    return true;
                case "getout":
                    host.GetOut();
                    return true;
                // No number means one tick; otherwise it must be a whole number of at least 1, so
                // "tick 0" and "tick 2.5" (2.5 % 1 is 0.5) both fail.
                case "tick" when numbers.Length == 0 || (numbers.Length == 1 && numbers[0] >= 1 && numbers[0] % 1 == 0):
                    host.Tick(numbers.Length == 0 ? 1 : (int)numbers[0]);
                    return true;
                default:
                    return false;
            }
        }
    }
}
