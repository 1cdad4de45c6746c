/*
 * Base for scenarios that run in space mode. It exposes the injected space-side services, a
 * CanStart gate that allows the scenario by default, and a StartMission event that subclasses
 * raise through InvokeStartMission. WaitForHUDAndTravel lets a checkpoint body pause until the
 * space HUD is closed and the ship has stopped travelling. The HUD helpers hide every screen or
 * bring the space HUD back.
 */
using System;
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    public abstract class BaseSpacemodeScenario : BaseScenario
    {
        /// <summary>
        /// Its arguments are the finished space-mode data, the mission, and whether to save. It
        /// starts with an empty delegate, so raising it never needs a null check.
        /// </summary>
        public event Action<SpaceModeFinishedData, Mission, bool> StartMission = delegate { };

        #region Dependencies

        [Inject] protected readonly PerkFactory _perkFactory;
        [Inject] protected readonly MissionFactory _missionFactory;
        [Inject] protected readonly SpaceTime _spaceTime;
        [Inject] protected readonly Missions _missions;
        [Inject] protected readonly Stations _stations;
        [Inject] protected readonly Factions _factions;
        [Inject] protected readonly ItemsPrices _itemsPrices;
        [Inject] protected readonly Mercenaries _mercenaries;
        [Inject] protected readonly StoryTriggers _storyTriggers;
        [Inject] protected readonly SpaceObjects _spaceObjects;
        [Inject] protected readonly MagnumCargo _magnumCargo;
        [Inject] protected readonly MagnumProjects _magnumProjects;
        [Inject] protected readonly MagnumProgression _magnumSpaceship;
        [Inject] protected readonly TravelMetadata _travelMetadata;
        [Inject] protected readonly SavedGameMetadata _savedGameMetadata;
        [Inject] protected readonly News _news;
        [Inject] protected readonly Spaceship _spaceship;
        [Inject] protected readonly SaveManager _saveManager;
        [Inject] protected readonly Difficulty _difficulty;
        [Inject] protected readonly PopulationDebugData _populationDebugData;
        [Inject] protected readonly RaidMetadata _raidMetadata;
        
        #endregion

        /// <summary>
        /// Overrides return false to keep the scenario from starting.
        /// </summary>
        public virtual bool CanStart()
        {
            return true;
        }

        /// <summary>
        /// saveGame defaults to true, so callers pass false only to skip saving.
        /// </summary>
        protected void InvokeStartMission(SpaceModeFinishedData data, Mission mission, bool saveGame = true)
        {
            StartMission(data, mission, saveGame);
        }

        /// <summary>
        /// The first frame is always awaited before testing, so the wait lasts at least one frame
        /// even when the HUD is hidden and no travel is under way.
        /// </summary>
        protected IEnumerator WaitForHUDAndTravel()
        {
            yield return new WaitForEndOfFrame();
            while (UI.IsAnyShowing(typeof(SpaceHudScreen)) || _spaceship.IsInTravel)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        protected void HideHud() => UI.HideAll();

        /// <summary>
        /// All screens are hidden through the chain before the space HUD is shown.
        /// </summary>
        protected void ShowHud()
        {
            UI.Chain<SpaceHudScreen>().HideAll().Show(true);
        }
    }
}
