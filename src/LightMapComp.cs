/*
 * Wraps a 2D light on a map obstacle and saves it by hand. Its renderer shows only outside the
 * dungeon game mode or when _hideVisual is off. An integer distance maps to radii through a fixed
 * table, and the radii are applied in OnManualLoad, where the inner and outer radii come from
 * neighbouring table entries.
 */
using System;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace MELLAFEN
{
    public class LightMapComp : MapObstacleComponent, IManualSave, IManualLoad
    {
        [SerializeField]
        private bool _hideVisual = true;

        [Save]
        public Light2D light;

        private static float[] _radiuses = { 0, 0.2f, 0.45f, 0.72f, 0.98f, 1.27f, 1.55f, 1.85f, 2.11f};
        private int _distance;

        public const float SHADOW_INTENCITY = 0.7f;

        public override bool IsInteractable
        {
            get { return false; }
        }

        /// <summary>
        /// Counts the leading table entries that are strictly below rawValue. For example, 0.5
        /// exceeds 0, 0.2 and 0.45 but not 0.72, giving 3; 0 gives 0, and anything above the last
        /// entry gives 9.
        /// </summary>
        public static int GetRadiusByRawValue(float rawValue)
        {
            var result = 0;
            for (var i = 0; i < _radiuses.Length; i++)
            {
                if (rawValue > _radiuses[i])
                {
                    result++;
                    continue;
                }

                break;
            }
            return result;
        }

        /// <summary>
        /// Negative distances read the first entry.
        /// </summary>
        public static float GetRadius(int distance)
        {
            return _radiuses[Mathf.Max(distance, 0)];
        }

        public void SetDistance(int distance)
        {
            _distance = distance;
        }

        public override void RefreshVisual()
        {
            _mapObstacle.Renderer.enabled = !_hideVisual || SingletonMonoBehaviour<DungeonGameMode>.Instance == null;
        }

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            _mapObstacle.IgnoreVisibilitySystem = true;
            _mapObstacle.SetRendering(SingletonMonoBehaviour<DungeonGameMode>.Instance == null); 
            RefreshVisual();
        }

        public JSONNode OnManualSave()
        {
            var result = new JSONObject();
            result["lightType"] = ParseHelper.ConvertToString(light.lightType);
            result["intensity"] = ParseHelper.ConvertToString(light.intensity);
            result["_distance"] = ParseHelper.ConvertToString(_distance);
            result["color"] = light.color;
            return result;
        }

        /// <summary>
        /// Radii are not saved; they are rebuilt from _distance. A distance of 3 gives inner 0.45
        /// and outer 0.72, and 0 gives 0 for both because -1 is raised to 0. Shadow intensity is
        /// reset to the constant.
        /// </summary>
        public void OnManualLoad(JSONNode node)
        {
            light.lightType = Enum.Parse<Light2D.LightType>(node["lightType"]);
            light.intensity = ParseHelper.ParseFloat(node["intensity"]);
            _distance = ParseHelper.ParseInt(node["_distance"]);
            light.pointLightInnerRadius = GetRadius(_distance - 1);
            light.pointLightOuterRadius = GetRadius(_distance);
            light.shadowIntensity = SHADOW_INTENCITY;
            light.color = node["color"].ReadColor();
        }
    }
}
