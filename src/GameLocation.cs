/*
 * One node of the world graph, holding a unique ID, a custom ID, a location type, a position and
 * gateway counts. It is built empty, from values or from a JSON object. SaveToJson writes the same
 * keys back as strings, with the position split into PositionX and PositionY in invariant culture
 * so the text reads back identically on any locale.
 */
using System;
using System.Globalization;
using SimpleJSON;
using UnityEngine;

namespace MELLAFEN
{
    public class GameLocation
    {
        [Save]
        public string UniqueInternalID;

        [Save]
        public string CustomID = "desc";

        [Save]
        public LocationType Type;

        [Save]
        public Vector2 PositionInGraph;

        [Save]
        public int EntryJointsCount;

        [Save]
        public int ExitJointsCount;

        public GameLocation()
        {
        }

        /// <summary>
        /// Leaves UniqueInternalID empty. GameWorldStructure.AddLocation assigns a fresh GUID when
        /// the location is added.
        /// </summary>
        public GameLocation(Vector2 positionInGraph, LocationType type, int entryJointsCount, int exitJointsCount)
        {
            UniqueInternalID = string.Empty;
            CustomID = "desc";
            Type = type;
            PositionInGraph = positionInGraph;
            EntryJointsCount = entryJointsCount;
            ExitJointsCount = exitJointsCount;
        }

        public GameLocation(JSONNode jsonNode)
        {
            UniqueInternalID = jsonNode["UniqueInternalID"];
            CustomID = jsonNode["CustomID"];
            // Enum.Parse throws if the Type string names no LocationType member.
            Type = (LocationType) Enum.Parse(typeof(LocationType), jsonNode["Type"]);
            // The node's text is parsed with InvariantCulture, so "12.5" gives 12.5 whatever the
            // machine locale.
            float x = Convert.ToSingle((string)jsonNode["PositionX"], CultureInfo.InvariantCulture);
            float y = Convert.ToSingle((string)jsonNode["PositionY"], CultureInfo.InvariantCulture);
            PositionInGraph = new Vector2(x, y);
            EntryJointsCount = jsonNode["EntryJointsCount"].AsInt;
            ExitJointsCount = jsonNode["ExitJointsCount"].AsInt;
        }

        /// <summary>
        /// Copies every field from location into this one. The unique ID is copied only when
        /// cloneId is true, so by default the copy keeps its own identity.
        /// </summary>
        public void Clone(GameLocation location, bool cloneId = false)
        {
            if (cloneId)
            {
                UniqueInternalID = location.UniqueInternalID;
            }

            Type = location.Type;
            CustomID = location.CustomID;
            PositionInGraph = location.PositionInGraph;
            EntryJointsCount = location.EntryJointsCount;
            ExitJointsCount = location.ExitJointsCount;
        }

        public JSONNode SaveToJson()
        {
            JSONObject jsonObject = new JSONObject();
            jsonObject["UniqueInternalID"] = UniqueInternalID;
            jsonObject["CustomID"] = CustomID;
            jsonObject["Type"] = Type.ToString();
            jsonObject["PositionX"] = PositionInGraph.x.ToString(CultureInfo.InvariantCulture);
            jsonObject["PositionY"] = PositionInGraph.y.ToString(CultureInfo.InvariantCulture);
            // The counts are stored as text and read back with AsInt in the JSON constructor.
            jsonObject["EntryJointsCount"] = EntryJointsCount.ToString();
            jsonObject["ExitJointsCount"] = ExitJointsCount.ToString();
            return jsonObject;
        }
    }
}
