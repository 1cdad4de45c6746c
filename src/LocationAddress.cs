/*
 * Identifies one gateway of one location by unique ID and gateway index. Both Is overloads require
 * both parts to match.
 */
namespace MELLAFEN
{
    public class LocationAddress
    {
        [Save]
        public string LocationUniqueId;

        [Save]
        public int GatewayIndex;


        public LocationAddress()
        {
        }

        public LocationAddress(string locationUniqueId, int gatewayIndex)
        {
            LocationUniqueId = locationUniqueId;
            GatewayIndex = gatewayIndex;
        }

        public bool Is(string locationUniqueId, int gatewayIndex)
        {
            // The comparison uses string.Equals on this address's ID, so it is ordinal and
            // case-sensitive.
            return LocationUniqueId.Equals(locationUniqueId) && GatewayIndex == gatewayIndex;
        }

        public bool Is(LocationAddress address)
        {
            return LocationUniqueId.Equals(address.LocationUniqueId) && GatewayIndex == address.GatewayIndex;
        }
    }
}
