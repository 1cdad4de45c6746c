using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Reads the packed actor files (Resources/PackedActors/&lt;actorId&gt;_packed, binary, read
    /// with BinaryReader: Int32 and Single little-endian, strings length-prefixed):
    ///   Int32 bone count, then each bone id (string);
    ///   Int32 grip count, then per grip: Int32 HandsGrip value, Int32 animation count, then per
    ///   animation: Int32 AnimationType value, Int32 frame count, then per frame:
    ///     Int32 vertex count, per vertex 3 Single position and 2 Single uv;
    ///     Int32 index count, that many Int32 triangle indices;
    ///     Int32 bone count (0: the frame has no bone data), per bone its id (string),
    ///     3 Single position and 4 Single rotation (x, y, z, w).
    /// </summary>
    public static class MeshSerialization
    {
        public static PackedActorMesh DeserializePackedActorMesh(BinaryReader stream)
        {
            var packed = new PackedActorMesh();
            var bonesCount = stream.ReadInt32();
            for (var i = 0; i < bonesCount; i++)
            {
                packed.BonesIds.Add(stream.ReadString());
            }

            var gripsCount = stream.ReadInt32();
            for (var i = 0; i < gripsCount; i++)
            {
                var grip = (HandsGrip)stream.ReadInt32();
                var animations = new Dictionary<AnimationType, MeshFrameData[]>();
                var animationsCount = stream.ReadInt32();
                for (var j = 0; j < animationsCount; j++)
                {
                    var animationType = (AnimationType)stream.ReadInt32();
                    var frames = new MeshFrameData[stream.ReadInt32()];
                    for (var k = 0; k < frames.Length; k++)
                    {
                        frames[k] = DeserializeFrame(stream);
                    }

                    animations[animationType] = frames;
                }

                packed.GripAnimationMeshes[grip] = animations;
            }

            return packed;
        }

        private static MeshFrameData DeserializeFrame(BinaryReader stream)
        {
            var vertices = new Vector3[stream.ReadInt32()];
            var uv = new Vector2[vertices.Length];
            for (var i = 0; i < vertices.Length; i++)
            {
                vertices[i] = new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
                uv[i] = new Vector2(stream.ReadSingle(), stream.ReadSingle());
            }

            var triangles = new int[stream.ReadInt32()];
            for (var i = 0; i < triangles.Length; i++)
            {
                triangles[i] = stream.ReadInt32();
            }

            var frame = new MeshFrameData
            {
                FrameMesh = new Mesh { vertices = vertices, uv = uv, triangles = triangles }
            };

            var bonesCount = stream.ReadInt32();
            if (bonesCount > 0)
            {
                frame.BonePositions = new Dictionary<string, BoneTransformData>(bonesCount);
            }

            for (var i = 0; i < bonesCount; i++)
            {
                var boneId = stream.ReadString();
                var position = new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
                var rotation = new Quaternion(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
                frame.BonePositions[boneId] = new BoneTransformData { Position = position, Rotation = rotation };
            }

            return frame;
        }
    }
}
