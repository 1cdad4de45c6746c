/*
 * Skull descriptor that meets IAnimatedItemDescriptor with serialized floor icon frames, matching
 * shadow frames and a frame rate. The interface members are read-only views of those fields.
 */
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(fileName = "New Skull", menuName = "Data/Descriptors/Skull")]
	public class SkullDescriptor : ItemContentDescriptor, IAnimatedItemDescriptor
	{
		[SerializeField] private Sprite[] _iconsOnFloor;
		[SerializeField] private Sprite[] _shadowsOnFloor;
		[SerializeField] private float _frameRate;

		public Sprite[] icons => _iconsOnFloor;
		public Sprite[] shadows => _shadowsOnFloor;
		public float FrameRate => _frameRate;
	}
}
