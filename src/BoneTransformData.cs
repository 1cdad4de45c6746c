/*
 * Pairs a bone's Unity position and rotation as one snapshot.
 */
using UnityEngine;

namespace MELLAFEN
{
public struct BoneTransformData
{
	public Vector3 Position;

	public Quaternion Rotation;
}
}
