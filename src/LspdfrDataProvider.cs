/*
 * Chooses the police agency, with its vehicle and ped model lists, that should serve a world
 * position. On first use it reads region and agency definitions from two XML files under
 * lspdfr/data into static dictionaries, guarded so that loading happens once. A lookup goes from
 * position to a zone code from a game native, then to the region whose zone set contains that
 * code, then to an ordered list of agency script names. It returns the first loaded agency with
 * both vehicles and peds, or a built-in profile picked by the fallback jurisdiction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Rage;

namespace _briralor_Transport_Callouts
{
    /// <summary>
    /// Holds an agency's script name and model names; arrays built by the XML loader are trimmed,
    /// de-duplicated ignoring case, and may be empty.
    /// </summary>
    internal sealed class AgencyProfile
    {
        public string ScriptName { get; set; }
        public string[] Vehicles { get; set; }
        public string[] Peds { get; set; }
    }

    internal static class LspdfrDataProvider
    {
        private static readonly object LockObj = new object();
        /// <summary>
        /// Set only after both loaders have run, even if a file is absent or fails to parse, so the
        /// files are read at most once per process.
        /// </summary>
        private static bool _loaded;

        /// <summary>
        /// Maps a region name to its upper-cased zone codes; both the keys and the sets compare
        /// ignoring case.
        /// </summary>
        private static readonly Dictionary<string, HashSet<string>> RegionZones = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, AgencyProfile> Agencies = new Dictionary<string, AgencyProfile>(StringComparer.OrdinalIgnoreCase);

        public static AgencyProfile GetAgencyProfileForPosition(Vector3 position, Jurisdiction fallbackJurisdiction)
        {
            EnsureLoaded();

            string zoneCode = GetZoneCode(position);
            string region = GetRegionForZone(zoneCode);
            string[] preferred = GetPreferredAgencies(region, fallbackJurisdiction);

            // Preferred names are tried in order, and a name missing from agency.xml or present
            // with no vehicles or no peds is skipped. For example, in region Forest with no sapr
            // entry, bcso is tried next.
            foreach (string scriptName in preferred)
            {
                if (!Agencies.TryGetValue(scriptName, out var agency))
                    continue;
                if (agency.Vehicles.Length == 0 || agency.Peds.Length == 0)
                    continue;
                return agency;
            }

            // Used when no preferred agency qualifies, including when agency.xml is missing; the
            // choice then depends only on the fallback jurisdiction, not on the position.
            return fallbackJurisdiction == Jurisdiction.LosSantos
                ? new AgencyProfile { ScriptName = "lspd", Vehicles = new[] { "lspd", "lspd2", "lspd3", "police", "police2", "police3" }, Peds = new[] { "S_M_Y_COP_01", "S_F_Y_COP_01", "S_M_Y_HWAYCOP_01" } }
                : new AgencyProfile { ScriptName = "bcso", Vehicles = new[] { "bcso", "bcso2", "sheriff", "sheriff2", "police" }, Peds = new[] { "S_M_Y_Sheriff_01", "S_F_Y_Sheriff_01", "S_M_Y_COP_01" } };
        }

        private static void EnsureLoaded()
        {
            if (_loaded)
                return;

            // The second check inside the lock lets a thread that was waiting skip reloading once
            // another thread has finished.
            lock (LockObj)
            {
                if (_loaded)
                    return;

                LoadRegions();
                LoadAgencies();
                _loaded = true;
            }
        }

        private static void LoadRegions()
        {
            try
            {
                const string path = "lspdfr/data/regions.xml";
                // The relative path resolves against the process's current directory; a missing
                // file leaves the dictionary empty without logging.
                if (!File.Exists(path))
                    return;

                var doc = XDocument.Load(path);
                foreach (var node in doc.Descendants("Region"))
                {
                    var name = node.Element("Name")?.Value?.Trim();
                    if (string.IsNullOrWhiteSpace(name))
                        continue;

                    var zones = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var zone in node.Descendants("Zone"))
                    {
                        var code = zone.Value?.Trim()?.ToUpperInvariant();
                        if (!string.IsNullOrWhiteSpace(code))
                            zones.Add(code);
                    }

                    // A later Region with the same name replaces the earlier one's zones rather
                    // than merging with them.
                    RegionZones[name] = zones;
                }
            }
            catch (Exception ex)
            {
                Game.LogTrivial("[briralor Transport Callouts] Failed parsing regions.xml: " + ex.Message);
            }
        }

        private static void LoadAgencies()
        {
            try
            {
                const string path = "lspdfr/data/agency.xml";
                if (!File.Exists(path))
                    return;

                var doc = XDocument.Load(path);
                foreach (var agencyNode in doc.Descendants("Agency"))
                {
                    var scriptName = agencyNode.Element("ScriptName")?.Value?.Trim();
                    if (string.IsNullOrWhiteSpace(scriptName))
                        continue;

                    var vehicles = agencyNode.Descendants("Vehicle")
                        .Select(v => v.Value?.Trim())
                        .Where(v => !string.IsNullOrWhiteSpace(v))
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .ToArray();

                    var peds = agencyNode.Descendants("Ped")
                        .Select(p => p.Value?.Trim())
                        .Where(p => !string.IsNullOrWhiteSpace(p))
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .ToArray();

                    // A later Agency node with the same ScriptName overwrites the earlier one.
                    Agencies[scriptName] = new AgencyProfile
                    {
                        ScriptName = scriptName,
                        Vehicles = vehicles,
                        Peds = peds
                    };
                }
            }
            catch (Exception ex)
            {
                Game.LogTrivial("[briralor Transport Callouts] Failed parsing agency.xml: " + ex.Message);
            }
        }

        private static string GetZoneCode(Vector3 pos)
        {
            try
            {
                // The name is upper-cased to match the codes stored by LoadRegions; any failure
                // yields an empty string, which maps to no region.
                var name = (string)Rage.Native.NativeFunction.Natives.GET_NAME_OF_ZONE<string>(pos.X, pos.Y, pos.Z);
                return name?.Trim()?.ToUpperInvariant() ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string GetRegionForZone(string zoneCode)
        {
            if (string.IsNullOrWhiteSpace(zoneCode))
                return string.Empty;

            // Returns the first region in enumeration order whose set contains the code; a code
            // listed under several regions gets whichever region is enumerated first.
            foreach (var region in RegionZones)
            {
                if (region.Value.Contains(zoneCode))
                    return region.Key;
            }

            return string.Empty;
        }

        private static string[] GetPreferredAgencies(string region, Jurisdiction fallbackJurisdiction)
        {
            // The switch compares region names with exact case; an unknown or empty region falls
            // to the jurisdiction-based list.
            switch (region)
            {
                case "BlaineCounty":
                    return new[] { "bcso", "bcrp", "sahp", "lssd" };

                case "SenoraValley":
                    return new[] { "svpd", "bcrp", "bcso", "sahp" };

                case "LosSantosCity":
                    return new[] { "lspd", "ulsa", "sahp" };

                case "LosSantosCounty":
                    return new[] { "lssd", "sahp", "lspd" };

                case "BlaineCountyRegional":
                    return new[] { "bcrp", "bcso", "sahp" };

                case "University":
                    return new[] { "ulsa", "lspd" };

                case "Forest":
                    return new[] { "sapr", "bcso", "lssd" };

                default:
                    return fallbackJurisdiction == Jurisdiction.LosSantos
                        ? new[] { "lspd", "lssd", "sahp" }
                        : new[] { "bcso", "bcrp", "sahp", "lssd" };
            }
        }
    }
}
