/*
 * Lets the player spend a limited charge to have a faction at the current location create a
 * mission. Charges are a saved list of cooldown expiry times. Each success appends now plus the
 * spaceship's cooldown bonus hours, expired entries are purged whenever availability is checked,
 * and the rest is compared with NewsAnalyticsDepartmentSkillCountBonus. IsOnCooldown,
 * InvokeRequestAction and GetDescription all go through HasFreeChargeForMission, so each sees
 * purged data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    public class NewsDepartment : MagnumDepartment
    {
        [Save] private List<DateTime> _missionsOnCooldown = new List<DateTime>();
        
        [Inject(false)] private readonly SpaceTime             _spaceTime;
        [Inject(false)] private readonly MissionFactory        _missionFactory;
        [Inject(false)] private readonly Factions              _factions;
        [Inject(false)] private readonly Missions              _missions;
        [Inject(false)] private readonly Stations              _stations;
        [Inject(false)] private readonly News                  _news;
        [Inject(false)] private readonly FactionCachedData     _factionCachedData;
        
        public NewsDepartment()
        {}

        public NewsDepartment(string departmentId) : base(departmentId)
        {}
        
        public override bool AddToFastAccess => true;
        public override bool IsOnCooldown()
        {
            return !HasFreeChargeForMission();
        }

        /// <summary>
        /// Returns false without notice when inactive, out of charges or travelling. If a charge
        /// was free but no mission could be created, it shows an error notification instead.
        /// </summary>
        public override bool InvokeRequestAction()
        {
            if (!IsActiveDepartment())
            {
                return false;
            }
            
            if (HasFreeChargeForMission())
            {
                if (_travelMetadata.IsInTravel)
                {
                    return false;
                }
                
                // Only stations at the current space object are tried, in shuffled order, so the
                // faction tried first varies between calls. Station owners are cached into
                // _factionCachedData, which TryCreateMission receives.
                var stations = GetShuffledStationList(_stations, _travelMetadata.CurrentSpaceObject);
                
                CacheSystem.CacheStationOwners(_factionCachedData, _stations);
                // The first faction that creates a mission consumes exactly one charge. A faction
                // owning several stations here may be tried more than once.
                foreach (var station in stations)
                {
                    var factionId = station.OwnerFactionId;
                    var faction = _factions.Get(factionId, true);
                    if(FactionSystem.TryCreateMission(faction, _missionFactory, _missions, _stations, 
                           _news, _factions, _spaceTime, _travelMetadata, _factionCachedData, _travelMetadata.CurrentSpaceObject))
                    {
                        _missionsOnCooldown.Add(_spaceTime.Time.AddHours(_magnumSpaceship.NewsAnalyticsDepartmentCooldownBonus));
                        UI.Staff.NotificationPanel.AddNewsDepartmentMissionCreatedNotify(factionId);
                        SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(
                            SingletonMonoBehaviour<SoundsStorage>.Instance.NewsDepartmentCreateMission);
                        return true;
                    }
                }
                
                UI.Staff.NotificationPanel.AddNewsDepartmentMissionCreateError();
                return false;
            }

            return false;
        }

        public override string GetDescription()
        {
            if (!IsActiveDepartment())
            {
                return string.Empty;
            }

            if (HasFreeChargeForMission())
            {
                // With 3 charges and 1 still cooling, this shows 2 of 3.
                var charges = _magnumSpaceship.NewsAnalyticsDepartmentSkillCountBonus;
                var restCharges = charges - _missionsOnCooldown.Count;
                
                return FormatHelper.SafeFormat(Localization.Get("ui.magnum.ready"), restCharges.ToString(), charges.ToString());
            }
            
            // Reached only when no charge is free; shows the time until the first entry in the
            // list expires.
            return FormatHelper.ToLocalizedDaysAndHours(_missionsOnCooldown.First().Subtract(_spaceTime.Time));
        }

        /// <summary>
        /// With a bonus of 2 and one cooldown entry, the difference is 1 and a charge is free; two
        /// entries give 0.
        /// </summary>
        private bool HasFreeChargeForMission()
        {
            ClearMissionsByTime();
            var charges = _magnumSpaceship.NewsAnalyticsDepartmentSkillCountBonus;
            var restCharges =  Mathf.Abs(charges - _missionsOnCooldown.Count);
            return restCharges > 0;
        }
        
        private void ClearMissionsByTime()
        {
            for (var i = _missionsOnCooldown.Count - 1; i >= 0 ; i--)
            {
                if (_missionsOnCooldown[i] <= _spaceTime.Time)
                {
                    _missionsOnCooldown.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Builds a new list, so shuffling does not reorder the Stations collection itself.
        /// </summary>
        private List<Station> GetShuffledStationList(Stations stations, string spaceObjectId)
        {
            var list = new List<Station>();
            foreach (var station in stations.Values)
            {
                if (station.SpaceObjectId == spaceObjectId)
                {
                    list.Add(station);
                }
            }

            list.Shuffle();
            return list;
        }
    }
}
