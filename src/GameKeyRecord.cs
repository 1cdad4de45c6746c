/*
 * Carries the default bindings and options for one input action as settable properties. GameKey
 * copies the four bind lists when it is constructed and re-reads them in ResetToDefault, and the
 * Id it uses in PlayerPrefs keys comes from ConfigTableRecord.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
	public class GameKeyRecord:ConfigTableRecord
	{
		public string Layout { get; set; }
		public string OtherKeyIdToPress { get; set; }
		public List<KeyCode> Bind1 { get; set; }
		public List<KeyCode> Bind2 { get; set; }

		public List<ControllerAction> ControllerBind1 { get; set; }
		public List<ControllerAction> ControllerBind2 { get; set; }

		public bool ImmutableBind1 { get; set; }
		public bool ImmutableBind2 { get; set; }
		public bool ImmutableControllerBind1 { get; set; }
		public bool ImmutableControllerBind2 { get; set; }
		public string AxisName { get; set; } // inputKeyDown analog
		public Vector2 MovementVector { get; set; } // movements vector mapping
		public List<InputController.InputMode> ExclusiveInputMode { get; set; }
		
		public List<KeyCode> ForbiddenKeysToBind { get; set; }
	}
}
