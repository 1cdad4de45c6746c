/*
 * Descriptor asset for ExpGainer items with one public, inspector-editable audio clip field,
 * CustomUseSound.
 */
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(fileName = "New ExpGainer", menuName = "Data/Descriptors/ExpGainer")]
	public class ExpGainerDescriptor : ItemContentDescriptor
	{
		public AudioClip           CustomUseSound;
	}
}
