/*
 * Descriptor asset for armor items holding an ArmorPartInfo list; Parts returns that same
 * serialized list, so changes made through it change the asset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(fileName = "New Armor", menuName = "Data/Descriptors/Armor")]
	public class ArmorDescriptor : ItemContentDescriptor
	{
		[SerializeField] private List<ArmorPartInfo> _parts;

		public List<ArmorPartInfo> Parts => _parts;
	}
}
