/*
 * Picks a random spawn point with heading from two fixed coordinate tables, keeping only points
 * within a distance band around the player and clear of nearby vehicles and peds. TryGetSpawn
 * pools the in-range entries from both tables, tagging each with the jurisdiction of the table it
 * came from. It then draws candidates at random without replacement and returns the first one that
 * IsSpawnOccupied clears. The shared Random instance and both tables are static and are not
 * modified after type initialization.
 */
using System;
using System.Collections.Generic;
using Rage;

namespace _briralor_Transport_Callouts
{
    internal static class LocationChooser
    {
        private const float MetersPerMile = 1609.344f;
        private const float VehicleClearRadius = 8f;
        private const float PedClearRadius = 5f;

        /// <summary>
        /// Distances come in as miles and are converted to meters; with the defaults the band runs
        /// from 0.1 × 1609.344 ≈ 160.9 m to 0.7 × 1609.344 ≈ 1126.5 m. Returns false with zeroed
        /// outputs and LosSantos when no table entry lies in the band or every in-range entry is
        /// occupied. A minMiles larger than maxMiles leaves the band empty.
        /// </summary>
        public static bool TryGetSpawn(Vector3 playerPosition, out Vector3 position, out float heading, out Jurisdiction jurisdiction,
            float minMiles = 0.1f, float maxMiles = 0.7f)
        {
            float minDistance = minMiles * MetersPerMile;
            float maxDistance = maxMiles * MetersPerMile;

            // Blaine entries are added before Los Santos ones, but order does not bias the pick
            // because the index is drawn at random. Each table entry enters at most once, so a
            // table with more in-range points gets a proportionally larger chance.
            var candidates = new List<(Vector3 Pos, float Heading, Jurisdiction Jurisdiction)>();
            AddCandidates(BlaineSpawns, Jurisdiction.BlaineCounty, playerPosition, minDistance, maxDistance, candidates);
            AddCandidates(LosSantosSpawns, Jurisdiction.LosSantos, playerPosition, minDistance, maxDistance, candidates);

            if (candidates.Count == 0)
            {
                // Out parameters must be assigned even on failure; zero and LosSantos carry no
                // meaning when false is returned.
                position = Vector3.Zero;
                heading = 0f;
                jurisdiction = Jurisdiction.LosSantos;
                return false;
            }

            while (candidates.Count > 0)
            {
                // Removing the drawn entry makes this sampling without replacement, so each
                // candidate is checked at most once and the loop ends after at most Count
                // occupancy scans, each of which walks every vehicle and ped in the world.
                int idx = Rng.Next(candidates.Count);
                var selected = candidates[idx];
                candidates.RemoveAt(idx);

                if (!IsSpawnOccupied(selected.Pos))
                {
                    position = selected.Pos;
                    heading = selected.Heading;
                    jurisdiction = selected.Jurisdiction;
                    return true;
                }
            }

            // Reached only when every in-range candidate was found occupied.
            position = Vector3.Zero;
            heading = 0f;
            jurisdiction = Jurisdiction.LosSantos;
            return false;
        }

        private static void AddCandidates((Vector3 Pos, float Heading)[] source, Jurisdiction jurisdiction, Vector3 playerPosition,
            float minDistance, float maxDistance, List<(Vector3 Pos, float Heading, Jurisdiction Jurisdiction)> candidates)
        {
            foreach (var spawn in source)
            {
                float distance = playerPosition.DistanceTo(spawn.Pos);
                if (distance < minDistance || distance > maxDistance)
                    continue;

                candidates.Add((spawn.Pos, spawn.Heading, jurisdiction));
            }
        }

        /// <summary>
        /// Reports a point as occupied if any existing vehicle lies within 8 m, or any ped other
        /// than the player's own character lies within 5 m. The player's vehicle is not excluded,
        /// so a point within 8 m of it counts as taken.
        /// </summary>
        private static bool IsSpawnOccupied(Vector3 pos)
        {
            try
            {
                foreach (Vehicle v in World.GetAllVehicles())
                {
                    if (v != null && v.Exists() && v.DistanceTo(pos) <= VehicleClearRadius)
                        return true;
                }

                foreach (Ped p in World.GetAllPeds())
                {
                    if (p == null || !p.Exists())
                        continue;

                    // Skips the player's character so that standing near a spawn point does not by
                    // itself block it; the Exists check guards the comparison when the character
                    // is gone.
                    if (Game.LocalPlayer.Character.Exists() && p == Game.LocalPlayer.Character)
                        continue;

                    if (p.DistanceTo(pos) <= PedClearRadius)
                        return true;
                }
            }
            catch
            {
                // If the occupancy check fails for any reason, fail closed so we keep trying another spot.
                return true;
            }

            return false;
        }

        /// <summary>
        /// One instance serves the whole process, so successive calls continue a single sequence
        /// rather than reseeding from the clock.
        /// </summary>
        private static readonly Random Rng = new Random();

        /// <summary>
        /// Each entry pairs a world position with the heading to face there, in degrees; entries
        /// picked from this table are tagged BlaineCounty, since the tag comes from the table and
        /// not from the position.
        /// </summary>
        private static readonly (Vector3 Pos, float Heading)[] BlaineSpawns =
        {
            (new Vector3(2414.94f, 3937.05f, 35.80f), 334.23f),
            (new Vector3(2467.29f, 4386.85f, 35.55f), 160.57f),
            (new Vector3(2661.18f, 4804.91f, 33.10f), 313.96f),
            (new Vector3(2974.36f, 4526.39f, 48.59f), 173.20f),
            (new Vector3(2782.182f, 4537.769f, 55.000f), 14.626f),
            (new Vector3(2668.800f, 4955.232f, 44.000f), 11.227f),
            (new Vector3(2603.198f, 5286.061f, 44.000f), 17.229f),
            (new Vector3(2722.210f, 4377.139f, 47.000f), 300.105f),
            (new Vector3(2471.310f, 2929.050f, 40.330f), 310.990f),
            (new Vector3(2735.240f, 5010.830f, 37.160f), 198.050f),
            (new Vector3(2472.640f, 5663.700f, 44.890f), 22.880f),
            (new Vector3(2484.760f, 5510.420f, 44.350f), 197.490f),
            (new Vector3(2800.569f, 3410.840f, 55.265f), 334.474f),
            (new Vector3(1913.825f, 3626.379f, 33.324f), 297.283f),
            (new Vector3(3.770f, 6400.670f, 30.850f), 143.210f),
            (new Vector3(-593.350f, 5673.330f, 37.790f), 159.000f),
            (new Vector3(-2395.070f, 3827.190f, 23.710f), 50.840f),
            (new Vector3(1842.502f, 6371.044f, 40.054f), 79.999f),
            (new Vector3(1401.671f, 6489.430f, 19.703f), 76.983f),
            (new Vector3(571.797f, 6556.521f, 27.462f), 84.742f),
            (new Vector3(-965.713f, 5417.881f, 38.817f), 118.630f),
            (new Vector3(-1445.328f, 5071.627f, 61.249f), 127.512f),
            (new Vector3(-2244.310f, 4294.070f, 46.780f), 147.230f),
            (new Vector3(-2231.715f, 4319.681f, 47.999f), 158.729f),
            (new Vector3(862.900f, 2705.950f, 40.250f), 88.120f),
            (new Vector3(237.970f, 2963.860f, 42.230f), 5.610f),
            (new Vector3(-673.350f, 2845.630f, 29.480f), 120.680f),
            (new Vector3(1805.170f, 2332.380f, 55.910f), 200.970f),
            (new Vector3(584.890f, 2334.080f, 48.520f), 237.150f),
            (new Vector3(2071.439f, 3055.153f, 45.603f), 243.161f),
            (new Vector3(-2205.000f, 2313.700f, 32.680f), 119.810f),
            (new Vector3(-1398.830f, 5102.840f, 60.520f), 121.630f),
            (new Vector3(-670.550f, 5894.670f, 16.160f), 348.360f),
            (new Vector3(1400.650f, 4485.890f, 51.610f), 262.840f),
            (new Vector3(2941.370f, 5048.360f, 30.170f), 95.210f)
        };

        /// <summary>
        /// Same layout as BlaineSpawns; entries chosen from here are tagged LosSantos.
        /// </summary>
        private static readonly (Vector3 Pos, float Heading)[] LosSantosSpawns =
        {
            (new Vector3(869.32f, -2092.50f, 30.13f), 352.10f),
            (new Vector3(788.75f, -2113.26f, 28.95f), 354.53f),
            (new Vector3(336.71f, -2224.86f, 10.84f), 257.41f),
            (new Vector3(312.54f, -2498.57f, 5.76f), 185.23f),
            (new Vector3(-55.97f, -2615.07f, 5.79f), 93.26f),
            (new Vector3(-402.12f, -2762.43f, 5.78f), 197.66f),
            (new Vector3(1585.724f, -994.692f, 59.576f), 299.646f),
            (new Vector3(2467.166f, -156.913f, 88.435f), 334.078f),
            (new Vector3(2554.416f, 777.331f, 89.473f), 14.106f),
            (new Vector3(2568.631f, 483.713f, 108.058f), 181.073f),
            (new Vector3(1377.448f, 688.062f, 78.825f), 140.195f),
            (new Vector3(1817.543f, 2133.373f, 54.093f), 188.367f),
            (new Vector3(-2438.295f, -234.612f, 15.937f), 242.858f),
            (new Vector3(-3002.615f, 422.426f, 14.522f), 174.479f),
            (new Vector3(-1833.71f, -243.92f, 40.34f), 37.68f),
            (new Vector3(-2109.14f, -293.34f, 12.72f), 260.46f),
            (new Vector3(-2816.33f, 2217.85f, 28.04f), 113.83f),
            (new Vector3(-454.835f, -545.044f, 25.118f), 340.849f),
            (new Vector3(1132.927f, -1876.680f, 30.579f), 202.668f),
            (new Vector3(93.53f, -141.05f, 54.8f), 342.33f),
            (new Vector3(-12.62f, -1147.51f, 27.08f), 271.00f),
            (new Vector3(-692.38f, -648.07f, 30.68f), 87.90f),
            (new Vector3(85.09f, -1442.00f, 28.97f), 50.17f),
            (new Vector3(-1698.002f, 867.090f, 146.55f), 330.646f),
            (new Vector3(-1530.274f, 1414.908f, 122.534f), 313.971f),
            (new Vector3(-1472.943f, 2030.788f, 64.130f), 27.114f),
            (new Vector3(-1363.992f, 2161.210f, 51.292f), 329.349f),
            (new Vector3(-1153.751f, 2641.986f, 15.755f), 133.056f),
            (new Vector3(-1940.944f, 657.573f, 123.814f), 152.401f),
            (new Vector3(-848.91f, -2232.03f, 17.27f), 127.91f),
            (new Vector3(-1018.27f, -2481.37f, 19.65f), 148.94f),
            (new Vector3(-1020.92f, -2504.28f, 13.35f), 148.61f),
            (new Vector3(-871.255f, -2421.678f, 13.473f), 71.364f),
            (new Vector3(-1047.148f, -2715.130f, 13.209f), 240.530f),
            (new Vector3(-868.342f, -2633.694f, 13.490f), 328.651f),
            (new Vector3(-572.982f, -2211.542f, 5.464f), 139.273f),
            (new Vector3(-1000.008f, -2098.143f, 11.864f), 101.621f),
            (new Vector3(-1093.378f, -2025.239f, 12.553f), 213.849f),
            (new Vector3(-781.195f, -2177.081f, 15.272f), 133.228f),
            (new Vector3(-1081.490f, -2589.566f, 19.605f), 150.086f)
        };
    }
}
