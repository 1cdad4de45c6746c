/*
 * Tracks a single proxy faction and spawns the mission tied to capturing one. CanCaptureFaction
 * and HasSpotsForMission check the conditions that SpawnFactionCaptureMission relies on to place a
 * CEO elimination mission on one of a faction's stations. CaptureFaction stores the faction id,
 * subscribes to the faction, raises its reputation to the global maximum and marks its stations
 * dirty. _proxyFactionId stays empty until a capture, and both it and _refreshedPrices are saved.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
    public class ProxyCorpDepartment : MagnumDepartment
    {
        public string ProxyFactionId                    => _proxyFactionId;
        
        [Save] private string _proxyFactionId  = string.Empty;
        [Save] private bool _refreshedPrices;

        [Inject(false)] private readonly Missions _missions;
        [Inject(false)] private readonly Stations _stations;
        [Inject(false)] private readonly Factions _factions;
        [Inject(false)] private readonly SpaceTime _spaceTime;
        [Inject(false)] private readonly MissionFactory _missionFactory;
        [Inject(false)] private readonly News _news;
        
        public ProxyCorpDepartment()
        {}

        public ProxyCorpDepartment(string departmentId) : base(departmentId)
        {}

        /// <summary>
        /// Runs at most once, since _refreshedPrices is saved: as soon as ProxyCompanyProduceSpeed
        /// differs from 1.0, every station owned by the proxy faction is marked OwnerChangedDirty.
        /// </summary>
        public override void OnPerksUpdated()
        {
            if (_refreshedPrices || _magnumSpaceship.ProxyCompanyProduceSpeed == 1.0f)
            {
                return;
            }

            _refreshedPrices = true;
            
            foreach (var station in _stations.Values)
            {
                if (station.OwnerFactionId == _proxyFactionId)
                {
                    station.OwnerChangedDirty = true;
                }
            }
        }

        /// <summary>
        /// Does not consult CanCaptureFaction itself. The Contains test keeps the faction from
        /// being subscribed twice.
        /// </summary>
        public void CaptureFaction(string factionId)
        {
            _proxyFactionId = factionId;
            
            if (!_factions.SubscribedFactions.Contains(factionId))
            {
                _factions.SubscribedFactions.Add(factionId);
            }
            _factions.Get(factionId, true).PlayerReputation = Data.Global.MaxReputation;

            foreach (var station in _stations.Values)
            {
                if (station.OwnerFactionId == _proxyFactionId)
                {
                    station.OwnerChangedDirty = true;
                }
            }
        }

        /// <summary>
        /// Refused when a proxy faction already exists, when the faction's record forbids capture,
        /// or when any CEO elimination mission exists anywhere. So only one capture attempt can be
        /// open at a time.
        /// </summary>
        public bool CanCaptureFaction(Faction faction)
        {
            if (!string.IsNullOrEmpty(_proxyFactionId) 
                || !faction.Record.CanBeCaptured)
            {
                return false;
            }

            foreach (var mission in _missions.Values)
            {
                if (mission.ProcMissionType == ProceduralMissionType.CEOElimination)
                {
                    return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Uses the same candidate search as SpawnFactionCaptureMission and returns true when
        /// either list has an entry. Both pooled lists are released before returning.
        /// </summary>
        public bool HasSpotsForMission(Faction faction)
        {
            var stations       = CollectionPool<List<string>, string>.Get();
            var stationsWM     = CollectionPool<List<string>, string>.Get();

            GetCandidateStations(faction.Id, stations, stationsWM);            

            var hasNoSpots = false;
            if (stations.Count == 0 && stationsWM.Count == 0)
            {
                hasNoSpots = true;
            }
            
            CollectionPool<List<string>, string>.Release(stations);
            CollectionPool<List<string>, string>.Release(stationsWM);

            return !hasNoSpots;
        }

        /// <summary>
        /// Prefers a station with no mission. Only if none exists does it pick a station holding a
        /// non-story mission, run that mission's failure actions and remove it to free the spot.
        /// The new mission is created with the station and the factions whose ids are "Magnum" and
        /// factionId. When neither list has a candidate it creates nothing and returns false.
        /// </summary>
        public bool SpawnFactionCaptureMission(string factionId)
        {
            var stations = CollectionPool<List<string>, string>.Get();
            var stationsWithMissions = CollectionPool<List<string>, string>.Get();
            var stationId = string.Empty;

            GetCandidateStations(factionId, stations, stationsWithMissions);

            var hasNoSpots = false;
            if (stations.Count == 0 && stationsWithMissions.Count == 0)
            {
                hasNoSpots = true;
            }

            if (!hasNoSpots)
            {
                if (stations.Count > 0)
                {
                    stationId = stations.RandomElement();
                }
                else
                {
                    stationId = stationsWithMissions.RandomElement();
                    var mission = _missions.Get(stationId, false);
                    MissionSystem.ProcessMissionFailureActions(_stations, _spaceTime,
                        _travelMetadata, _factions, mission);
                    MissionSystem.RemoveMission(_missions, stationId);
                }
            }

            if (!string.IsNullOrEmpty(stationId))
            {
                var station = _stations.Get(stationId);
                var magnum = _factions.Get("Magnum");
                var faction = _factions.Get(factionId);
                MissionSystem.CreateCEOEliminationMission(_missionFactory, _missions, _news,
                    _spaceTime, _travelMetadata, station, magnum, faction);
            }

            CollectionPool<List<string>, string>.Release(stations);
            CollectionPool<List<string>, string>.Release(stationsWithMissions);
            
            return !hasNoSpots;
        }

        /// <summary>
        /// Considers only stations owned by factionId that are flagged UncapturableByDefault.
        /// Stations without a mission go to stations, those with a non-story mission go to
        /// stationsWithMissions, and those with a story mission are skipped. The caller supplies
        /// both lists and must release them.
        /// </summary>
        private void GetCandidateStations(string factionId, List<string> stations, List<string> stationsWithMissions)
        {
            foreach (var station in _stations.Values)
            {
                if (station.OwnerFactionId != factionId || !station.UncapturableByDefault)
                {
                    continue;
                }

                var mission = _missions.Get(station.Id, false);

                if (mission == null)
                {
                    stations.Add(station.Id);
                    continue;
                }
                
                if (!mission.IsStoryMission)
                {
                    stationsWithMissions.Add(station.Id);
                    continue;
                }
            }
        }
    }
}
