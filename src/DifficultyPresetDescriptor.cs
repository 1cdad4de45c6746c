/*
 * Unity asset, created from the Data/Descriptors menu, that holds a difficulty preset's normal and
 * active icons and exposes them read-only.
 */
using UnityEngine;

namespace MELLAFEN {

	[CreateAssetMenu(fileName = "New DifficultyPreset", menuName = "Data/Descriptors/DifficultyPreset")]
	public class DifficultyPresetDescriptor : ScriptableObject
	{
		[SerializeField]
		private Sprite _icon;

		[SerializeField]
		private Sprite _activeIcon;

		public Sprite Icon {
			get { return _icon; }
		}

		public Sprite ActiveIcon
		{
			get { return _activeIcon; }
		}

	}
}
