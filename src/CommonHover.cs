/*
 * Shows every object in _hoverObjects while the pointer is over this element and hides them on
 * exit; disabling reuses the exit handler with null so nothing stays shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELLAFEN
{
	public class CommonHover : MonoBehaviour,
		IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField] private List<GameObject> _hoverObjects = null;
		
		public void OnPointerEnter(PointerEventData eventData)
		{
			foreach (var obj in _hoverObjects)
			{
				obj.SetActive(true);
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			foreach (var obj in _hoverObjects)
			{
				obj.SetActive(false);
			}
		}

		private void OnDisable()
		{
			OnPointerExit(null);
		}
	}
}
