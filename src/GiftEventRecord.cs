namespace MELLAFEN
{
    /// <summary>
    /// Orbit event in which a faction owning a station there sends rewards worth PointsRange,
    /// offered only while the player's reputation with it lies in ReputationRange.
    /// </summary>
    public class GiftEventRecord : SpaceEventRecord
    {
        public string FactionId { get; set; }

        public IntRange ReputationRange { get; set; }

        public IntRange PointsRange { get; set; }
    }
}
