/*
 * Editor-creatable asset holding a serialized list of category names; Categories returns the list
 * itself, so edits through it change the asset's data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(menuName = "Data/ObstacleCategoriesList", fileName = "New categories list")]
	public class MapObstacleCategoriesList : ScriptableObject
	{
		public List<string> Categories
		{
			get
			{
				return this._categories;
			}
		}

		[SerializeField]
		private List<string> _categories = new List<string>();
	}
}
