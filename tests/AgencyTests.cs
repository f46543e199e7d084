using _briralor_Transport_Callouts;
using Rage;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Against the sample regions.xml and agency.xml in stubs/lspdfr/data.
    /// </summary>
    public class AgencyTests : WorldTest
    {
        private static readonly Vector3 Sandy = new Vector3(1900f, 3600f, 33f);
        private static readonly Vector3 Paleto = new Vector3(0f, 6400f, 31f);
        private static readonly Vector3 PaletoForest = new Vector3(-1000f, 5400f, 38f);

        [Fact]
        public void ZoneLeadsThroughItsRegionToTheFirstPreferredAgency()
        {
            // LosSantosCity prefers lspd, which the file spells LSPD and lists with a repeated car.
            var profile = LspdfrDataProvider.GetAgencyProfileForPosition(Airport, Jurisdiction.BlaineCounty);
            Assert.Equal("LSPD", profile.ScriptName);
            Assert.Equal(new[] { "police", "POLICE2", "lspd_addon_cruiser" }, profile.Vehicles);

            // No region holds the zone, so the jurisdiction's list is taken: lspd first.
            Assert.Equal("LSPD", LspdfrDataProvider.GetAgencyProfileForPosition(new Vector3(5000f, -5000f, 0f), Jurisdiction.LosSantos).ScriptName);
        }

        [Fact]
        public void AgencyWithNoPedsIsPassedOver()
        {
            // BlaineCounty prefers bcso, whose Ped list is empty, and has no bcrp; the file lists
            // Paleto's zone in lower case.
            Assert.Equal("sahp", LspdfrDataProvider.GetAgencyProfileForPosition(Sandy, Jurisdiction.LosSantos).ScriptName);
            Assert.Equal("sahp", LspdfrDataProvider.GetAgencyProfileForPosition(Paleto, Jurisdiction.LosSantos).ScriptName);
        }

        [Fact]
        public void BuiltInAgencyOfTheFallbackJurisdictionWhenNoneFits()
        {
            // Forest prefers sapr, bcso and lssd, none of which the file can supply.
            var losSantos = LspdfrDataProvider.GetAgencyProfileForPosition(PaletoForest, Jurisdiction.LosSantos);
            Assert.Equal(("lspd", "lspd3"), (losSantos.ScriptName, losSantos.Vehicles[2]));

            var blaine = LspdfrDataProvider.GetAgencyProfileForPosition(PaletoForest, Jurisdiction.BlaineCounty);
            Assert.Equal(("bcso", "bcso2"), (blaine.ScriptName, blaine.Vehicles[1]));
        }
    }
}
