/*
 * When TeleportPlayerBack is called, raises FinishRaid with no transition and an address for index
 * 0 of the location with custom ID "stage3" in the raid's world.
 */
using System;

namespace MELLAFEN
{
    public class UrparpAwakened : MapObstacleComponent
    {
        /// <summary>
        /// The empty default handler lets Invoke run without a null check when nothing is
        /// subscribed.
        /// </summary>
        public event Action<TransitionType, LocationAddress> FinishRaid = (type, address) => { };

        public override bool IsInteractable => false;

        [Inject(allowNull: true)] private readonly RaidMetadata _raidMetadata;

        public void TeleportPlayerBack()
        {
            var location = _raidMetadata.World.GetLocationByCustomID("stage3");
            FinishRaid.Invoke(TransitionType.None, new LocationAddress(location.UniqueInternalID, 0));
        }
    }
}
