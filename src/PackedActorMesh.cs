/*
 * Holds an actor's bone ids and its per-frame mesh data. The mesh data is keyed first by hand
 * grip, then by animation type. Both collections start empty rather than null.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class PackedActorMesh
    {
        public List<string> BonesIds = new List<string>();
        public Dictionary<HandsGrip, Dictionary<AnimationType, MeshFrameData[]>> GripAnimationMeshes = new Dictionary<HandsGrip, Dictionary<AnimationType, MeshFrameData[]>>();
    }
}
