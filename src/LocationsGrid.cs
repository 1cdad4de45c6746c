/*
 * A background surface that pans a target transform when dragged and redraws the connection lines
 * on every move. Panning uses frame-to-frame deltas with a zero sentinel, as card dragging does.
 * ResetPosition moves the target to the world point under the screen center.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
	[RequireComponent(typeof(Image))]
	public class LocationsGrid: MonoBehaviour, IDragHandler, IBeginDragHandler
	{
		[SerializeField]
		private Transform _moveTarget;

		[SerializeField] private JointConnectionController _jointController;
		
		private Vector3 _prevGlobPos;

		public void OnBeginDrag(PointerEventData eventData)
		{
			// Clearing to zero makes the first drag event only record the start point.
			_prevGlobPos = Vector3.zero;
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (!RectTransformUtility.ScreenPointToWorldPointInRectangle(
				    (RectTransform)transform, Input.mousePosition, null, out var globPos))
			{
				return;
			}

			var moveVec = globPos - _prevGlobPos;

			if (_prevGlobPos != Vector3.zero)
			{
				_moveTarget.position += moveVec;

				_jointController.RefreshConnectionLines();
			}
			
			_prevGlobPos = globPos;
		}

		public void ResetPosition()
		{
			// Requires Camera.main; viewport (0.5, 0.5) is the screen center. The null camera
			// passed below is the form used for screen-space overlay canvases.
			var screenCenter = Camera.main.ViewportToScreenPoint(new Vector3(0.5f, 0.5f));
			
			if (!RectTransformUtility.ScreenPointToWorldPointInRectangle(
				    (RectTransform)transform, screenCenter, null, out var globPos))
			{
				// If the center does not map onto this rectangle's plane, the target is left where
				// it is.
				return;
			}

			_moveTarget.position = globPos;
		}
	}
}
