/*
 * Creates scenario components on one holder GameObject by scanning TypeCache.Scenarios, which maps
 * scenario types to their Scenario attributes. Dungeon scenarios are added when their story id
 * matches and their location pattern fits the current location. Space scenarios are added either
 * all together for SpaceStory or one at a time by story id. Every started scenario is kept in the
 * runner's lists, and the run methods return those same lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class ScenarioRunner
    {
        private readonly GameObject _scenarioHolder;
        /// <summary>
        /// These lists live as long as the runner, and each run adds to them. A second
        /// RunDungeonScenarios call therefore returns the earlier scenarios as well.
        /// </summary>
        private readonly List<BaseDungeonScenario> _startedDungeonScenarios = new List<BaseDungeonScenario>();
        private readonly List<BaseSpacemodeScenario> _startedSpaceScenarios = new List<BaseSpacemodeScenario>();

        public ScenarioRunner(GameObject scenarioHolder)
        {
            _scenarioHolder = scenarioHolder;
        }

        public List<BaseDungeonScenario> RunDungeonScenarios(RaidMetadata raidMetadata, Stations stations, string storyId, string locationCustomId)
        {
            foreach (var kvp in TypeCache.Scenarios)
            {
                var type = kvp.Key;
                var scenarioAttribute = kvp.Value;

                // Several types can match one location, and each gets its own component. For
                // example, CovertOps_stage4 and CovertOps_stage4_optional both start on stage4.
                if (IsDungeonScenarioValid(type, scenarioAttribute, storyId, locationCustomId, raidMetadata))
                    _startedDungeonScenarios.Add(_scenarioHolder.AddComponent(type) as BaseDungeonScenario);
            }

            return _startedDungeonScenarios;
        }

        private bool IsDungeonScenarioValid(
        Type type,
        ScenarioAttribute scenarioAttribute,
        string storyId,
        string currentLocationId,
        RaidMetadata raidMetadata)
        {
            var lastLocation = raidMetadata.World.FindLastStage();

            if (!(scenarioAttribute.StoryId == storyId && typeof(BaseDungeonScenario).IsAssignableFrom(type)))
                return false;

            if (string.IsNullOrWhiteSpace(scenarioAttribute.CustomLocationId))
            {
                // A location id that is empty or whitespace is logged, and that scenario never
                // runs.
                Debug.LogError($"Incorrect location id at dungeon scenario of {scenarioAttribute.StoryId}");
                return false;
            }

            // Only the first space-separated token picks the rule: an exact id, "last" for the
            // world's final stage, "any" for ids containing stage, or "any_except" followed by ids
            // to skip. For example, "any_except stage1 last" matches on stage3 but not on stage1.
            var ids = scenarioAttribute.CustomLocationId.Split(' ');
            if (ids[0] == currentLocationId)
                return true;

            if (ids[0] == "last" && currentLocationId == lastLocation.CustomID)
                return true;

            // For example, "stage2" matches "any", but a custom id without that text does not.
            if (ids[0] == "any" && currentLocationId.Contains("stage"))
                return true;

            if (ids[0] == "any_except")
            {
                // Unlike "any", a bare "any_except" matches every location, including ones without
                // stage in the id.
                if (ids.Length == 1) return true;

                for (var i = 1; i < ids.Length; i++)
                {
                    var excludeId = ids[i];

                    if (excludeId == currentLocationId ||
                        (excludeId == "last" && currentLocationId == lastLocation.CustomID))
                        return false;
                }

                return true;
            }

            return false;
        }

        public List<BaseSpacemodeScenario> RunSpaceScenarios()
        {
            foreach (var kvp in TypeCache.Scenarios)
            {
                var type = kvp.Key;
                var attribute = kvp.Value;
                // Only SpaceStory types are started here, whatever their location id.
                if (attribute.StoryId != "SpaceStory")
                    continue;
                
                if (typeof(BaseSpacemodeScenario).IsAssignableFrom(type))
                {
                    var scenario = _scenarioHolder.AddComponent(type) as BaseSpacemodeScenario;
                    // The "as" cast gives null for a component that is not a
                    // BaseSpacemodeScenario, and such results are not kept.
                    if (scenario != null)
                        _startedSpaceScenarios.Add(scenario);
                }
            }

            return _startedSpaceScenarios;
        }

        public BaseSpacemodeScenario RunSpaceScenario(string storyId)
        {
            foreach (var kvp in TypeCache.Scenarios)
            {
                var type = kvp.Key;
                var attribute = kvp.Value;

                // The first matching type in TypeCache order is started and returned. Later
                // matches are not started.
                if (typeof(BaseSpacemodeScenario).IsAssignableFrom(type) && attribute.StoryId == storyId)
                {
                    var scenario = _scenarioHolder.AddComponent(type) as BaseSpacemodeScenario;
                    if (scenario != null)
                    {
                        _startedSpaceScenarios.Add(scenario);
                        return scenario;
                    }
                }
            }

            // Reached when no type matched, in which case the caller gets null.
            Debug.LogWarning($"No space scenario found for story ID: {storyId}");
            return null;
        }
    }
}
