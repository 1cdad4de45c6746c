/*
 * Holds a directed link between two location addresses and converts it to and from a flat JSON
 * object. The JSON constructor reads the same four keys that SaveToJson writes, and gateway
 * indices are parsed with AsInt because they are written as text.
 */
using SimpleJSON;

namespace MELLAFEN
{
    /// <summary>
    /// A directed link from one location's gateway to another's. Written into world structures
    /// as {"FromId", "FromGateway", "ToId", "ToGateway"}.
    /// </summary>
    public class LocationConnection
    {
        [Save]
        public LocationAddress From;

        [Save]
        public LocationAddress To;

        public LocationConnection()
        {
        }

        public LocationConnection(LocationAddress from, LocationAddress to)
        {
            From = from;
            To = to;
        }

        public LocationConnection(JSONNode jsonNode)
        {
            From = new LocationAddress(jsonNode["FromId"], jsonNode["FromGateway"].AsInt);
            To = new LocationAddress(jsonNode["ToId"], jsonNode["ToGateway"].AsInt);
        }

        public JSONNode SaveToJson()
        {
            JSONObject jsonObject = new JSONObject();
            jsonObject["FromId"] = From.LocationUniqueId;
            // Gateway indices are written as strings, so the JSON constructor reads them back
            // through AsInt rather than as stored numbers.
            jsonObject["FromGateway"] = From.GatewayIndex.ToString();
            jsonObject["ToId"] = To.LocationUniqueId;
            jsonObject["ToGateway"] = To.GatewayIndex.ToString();
            return jsonObject;
        }
    }
}
