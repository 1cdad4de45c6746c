/*
 * Descriptor asset for food items with a single serialized flag, exposed as UseEatSound.
 */
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(fileName = "New Food", menuName = "Data/Descriptors/Food")]
	public class FoodDescriptor : ItemContentDescriptor
	{
		[SerializeField] private bool _useEatSound;

		public bool UseEatSound => _useEatSound;
	}
}
