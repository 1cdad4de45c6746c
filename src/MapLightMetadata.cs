using System.IO;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace MELLAFEN
{
    /// <summary>
    /// A placed light: the object fields plus the Light2D settings; distance is the radius step
    /// of LightMapComp.
    /// </summary>
    public class MapLightMetadata : MapObjectMetadata
    {
        [Save] public Light2D.LightType lightType;

        [Save] public float intensity;

        [Save] public int distance;

        [Save] public Color color;

        public override void Serialize(BinaryWriter stream)
        {
            base.Serialize(stream);
            stream.Write((int)lightType);
            stream.Write(intensity);
            stream.Write(distance);
            stream.Write(color.r);
            stream.Write(color.g);
            stream.Write(color.b);
            stream.Write(color.a);
        }

        public override void Deserialize(BinaryReader stream)
        {
            base.Deserialize(stream);
            lightType = (Light2D.LightType)stream.ReadInt32();
            intensity = stream.ReadSingle();
            distance = stream.ReadInt32();
            color = new Color(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
        }

        /// <summary>
        /// Copies every field from the argument into this instance.
        /// </summary>
        public void Clone(MapLightMetadata target)
        {
            base.Clone(target);
            lightType = target.lightType;
            intensity = target.intensity;
            distance = target.distance;
            color = target.color;
        }
    }
}
