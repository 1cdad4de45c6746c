/*
 * Holds the chosen preset header, which is null until assigned.
 */
using UnityEngine;

namespace MELLAFEN {
	[RegisterInState]
	public class CurrentPreset {
		public PresetHeader Preset = null!;
	}
}
