// Stand-in for the engine's lights, 2D lights, shadow casters and pixel-perfect camera: they hold their settings and light nothing.
using System;

namespace UnityEngine
{
    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Light2D : Behaviour
    {
        public enum LightType
        {
            Parametric,
            Freeform,
            Sprite,
            Point,
            Global
        }

        public LightType lightType { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float pointLightInnerRadius { get; set; }
        public float pointLightOuterRadius { get; set; } = 1f;
        public float shadowIntensity { get; set; }
    }

    public class ShadowCaster2D : Behaviour
    {
        public bool castsShadows { get; set; } = true;
        public bool selfShadows { get; set; }

        public void Update()
        {
        }
    }
}

namespace UnityEngine.Experimental.Rendering.Universal
{
    public class PixelPerfectCamera : Behaviour
    {
        public int assetsPPU { get; set; } = 100;
    }
}
