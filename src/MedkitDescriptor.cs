/*
 * Descriptor asset for medkits with one public audio clip field, UseSound.
 */
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(fileName = "New Medkit", menuName = "Data/Descriptors/Medkit")]
	public class MedkitDescriptor : ItemContentDescriptor
	{
		public AudioClip UseSound;
	}
}
