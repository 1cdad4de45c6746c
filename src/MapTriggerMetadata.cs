using System.IO;

namespace MELLAFEN
{
    /// <summary>
    /// A placed trigger cell: the object fields plus the TriggerCell's radius and id.
    /// </summary>
    public class MapTriggerMetadata : MapObjectMetadata
    {
        [Save] public int radius;

        [Save] public string triggerId;

        public override void Serialize(BinaryWriter stream)
        {
            base.Serialize(stream);
            stream.Write(radius);
            stream.Write(triggerId ?? string.Empty);
        }

        public override void Deserialize(BinaryReader stream)
        {
            base.Deserialize(stream);
            radius = stream.ReadInt32();
            triggerId = stream.ReadString();
        }

        /// <summary>
        /// Copies every field from the argument into this instance.
        /// </summary>
        public void Clone(MapTriggerMetadata target)
        {
            base.Clone(target);
            radius = target.radius;
            triggerId = target.triggerId;
        }
    }
}
