/*
 * Highlights an image slot while the pointer is over it and asks an optional listener to show or
 * hide a tooltip; disabling the component hides both. Without a listener set through Initialize,
 * only the slot colour changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class WoundTooltipHandler : MonoBehaviour, ITooltipHandler, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField] private Image _slot;
		private IListener _listener;

		public void Initialize(IListener listener)
		{
			_listener = listener;
		}

		private void OnDisable()
		{
			if (_listener is { IsTooltipVisible: true })
			{
				_listener.SetTooltip(false);
			}

			_slot.color = new Color(0, 0, 0, 0.01f);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			if (_listener is { IsTooltipVisible: false })
				_listener.SetTooltip(true);
			_slot.color = Color.white;
		}
		
		public void OnPointerExit(PointerEventData eventData)
		{
			// Unlike pointer enter and disable, pointer exit hides the tooltip without checking
			// IsTooltipVisible.
			if (_listener is { })
				_listener.SetTooltip(false);
			_slot.color = new Color(0, 0, 0, 0.01f);
		}
		
		public interface IListener
		{
			void SetTooltip(bool visible);
			bool IsTooltipVisible { get; }
		}
	}
}
