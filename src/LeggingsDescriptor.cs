/*
 * Descriptor asset for leggings holding a serialized ArmorPartInfo list; Parts returns that list
 * itself, not a copy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(fileName = "New Leggings", menuName = "Data/Descriptors/Leggings")]
	public class LeggingsDescriptor : ItemContentDescriptor
	{
		[SerializeField] private List<ArmorPartInfo> _parts;

		public List<ArmorPartInfo> Parts => _parts;
	}
}
