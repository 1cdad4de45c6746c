/*
 * One selectable entry in the world list, captioned with its world ID. It forwards clicks to its
 * listener, which drives Select and Diselect. Clicks before Initialize are ignored because no
 * listener is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class WorldPanel : MonoBehaviour, IPointerClickHandler
	{
		[SerializeField] private Text _caption;

		[SerializeField] private Image _selected;

		public string WorldId { get; private set; }
		
		private IWorldPanelSelectedListener _listener;
		
		public void Initialize(string worldId, IWorldPanelSelectedListener listener)
		{
			WorldId = worldId;
			_caption.text = worldId;
			_listener = listener;
		}

		public void Diselect()
		{
			_selected.gameObject.SetActive(false);
		}

		public void Select()
		{
			_selected.gameObject.SetActive(true);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (_listener == null)
			{
				return;
			}
			
			// Only a click count of exactly 2 counts as a double click. A third rapid click
			// reports 3 and is treated as a single selection.
			_listener.PresetSelected(this, eventData.clickCount == 2);
		}
	}
}
