using _briralor_Transport_Callouts;
using Rage;
using Xunit;

namespace Tests
{
    public class LocationChooserTests : WorldTest
    {
        /// <summary>
        /// A Blaine County roadside spot whose nearest other spot is over 1100 m away.
        /// </summary>
        private static readonly Vector3 Spot = new Vector3(1400.65f, 4485.89f, 51.61f);

        /// <summary>
        /// A point the given distance north-west of the spot, where no other spot is in the band.
        /// </summary>
        private static Vector3 Away(Vector3 from, float metres) =>
            new Vector3(from.X - metres * 0.70710678f, from.Y + metres * 0.70710678f, from.Z);

        [Fact]
        public void BandRunsFromATenthToSevenTenthsOfAMile()
        {
            Assert.False(LocationChooser.TryGetSpawn(Away(Spot, 150f), out var position, out var heading, out var jurisdiction));
            Assert.Equal((Vector3.Zero, 0f, Jurisdiction.LosSantos), (position, heading, jurisdiction));

            Assert.True(LocationChooser.TryGetSpawn(Away(Spot, 170f), out position, out heading, out jurisdiction));
            Assert.Equal((Spot, 262.84f, Jurisdiction.BlaineCounty), (position, heading, jurisdiction));

            Assert.True(LocationChooser.TryGetSpawn(Away(Spot, 1100f), out position, out _, out _));
            Assert.Equal(Spot, position);
            Assert.False(LocationChooser.TryGetSpawn(Away(Spot, 1150f), out _, out _, out _));
        }

        [Fact]
        public void CrowdedSpotsArePassedOver()
        {
            var player = Away(Spot, 170f);
            var vehicle = new Vehicle("police", new Vector3(Spot.X + 7.9f, Spot.Y, Spot.Z), 0f);
            Assert.False(LocationChooser.TryGetSpawn(player, out var position, out var heading, out var jurisdiction));
            Assert.Equal((Vector3.Zero, 0f, Jurisdiction.LosSantos), (position, heading, jurisdiction));

            vehicle.Delete();
            var ped = new Ped(new Vector3(Spot.X, Spot.Y + 4.9f, Spot.Z), 0f);
            Assert.False(LocationChooser.TryGetSpawn(player, out _, out _, out _));

            ped.Position = new Vector3(Spot.X, Spot.Y + 5.1f, Spot.Z);
            new Vehicle("police", new Vector3(Spot.X + 8.1f, Spot.Y, Spot.Z), 0f);
            Assert.True(LocationChooser.TryGetSpawn(player, out _, out _, out _));

            // The player standing on the spot does not crowd it.
            Player.Position = Spot;
            Assert.True(LocationChooser.TryGetSpawn(Spot, out position, out _, out _, 0f, 0.05f));
            Assert.Equal(Spot, position);
        }

        [Fact]
        public void JurisdictionComesFromTheSpotsTable()
        {
            // A Los Santos table spot north of Y 1500, where the street fallback would say Blaine.
            var losSantosSpot = new Vector3(-2816.33f, 2217.85f, 28.04f);
            Assert.True(LocationChooser.TryGetSpawn(Away(losSantosSpot, 800f), out var position, out _, out var jurisdiction));
            Assert.Equal((losSantosSpot, Jurisdiction.LosSantos), (position, jurisdiction));
        }
    }
}
