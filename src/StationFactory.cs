/*
 * Builds Station objects from station records, either fully set up for a fresh start through
 * Create or as a minimal instance when LoadFromJSON meets a Station node. The constructor
 * registers the JSON path as LoadFromJSON's custom activator for Station. Both paths look up the
 * record by id and read the current time from the SpaceTime in the State.
 */
using System;
using SimpleJSON;

namespace MELLAFEN
{
    [RegisterInState]
    public class StationFactory
    {
        [InjectState]
        private readonly State _state;
        
        public StationFactory()
        {
            LoadFromJSON.AddCustomActivator(
                typeof(Station),
                CreateStationFromJson
            );
        }

        public Station Create(string id)
        {
            var spaceTime = _state.Get<SpaceTime>();
            var record = Data.Stations.GetRecord(id, true);
            var station = new Station(record)
            {
                SpaceObjectId = record.SpaceObjectId,
                OwnerFactionId = record.InitialOwnerFactionId,
                BramfaturaId = record.BramfaturaId,
                ImmuneToAttackHours = 0,
                UncapturableByDefault = record.UncapturableByDefault,
                LastCapturedTime = spaceTime.Time.AddHours(-Data.Global.StationChangeOwnerCooldownHours),
                LastPopulationProduceTime = spaceTime.Time.AddHours(-Data.Global.StationProduceTimeInHours),
                LastProduceTickTime = spaceTime.Time.AddHours(-Data.Global.StationProduceTimeInHours),
                LastShippingTickTime = spaceTime.Time,
                LastReplaceRandomItemTickTime = spaceTime.Time,
                GainedPower = 100,
                Population = record.InitialPopulation,
            };
            // Called after the initializer so the shipping interval starts randomized for each new
            // station.
            station.RandomizeShippingInterval();
            return station;
        }

        private object CreateStationFromJson(Type arg1, JSONNode arg2)
        {
            // The node's Id selects the record. Apart from the space object id and a backdated
            // population produce time, fields keep what the Station constructor gives them.
            var id = arg2["Id"].Value;
            var spaceTime = _state.Get<SpaceTime>();
            var record = Data.Stations.GetRecord(id, true);
            var station = new Station(record)
            {
                SpaceObjectId = record.SpaceObjectId,
                LastPopulationProduceTime = spaceTime.Time.AddHours(-Data.Global.StationProduceTimeInHours),
            };
            return station;
        }
    }
}
