/*
 * ScriptableObject holding a single Sprite, Icon, for a fire mode.
 */
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(fileName = "New FireMode", menuName = "Data/Descriptors/FireMode")]
	public class FireModeDescriptor : ScriptableObject
	{
		public Sprite Icon;
	}
}
