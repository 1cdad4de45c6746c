/*
 * Colors a dropdown item's caption every frame: the hover color while its toggle is the event
 * system's selected object, and the normal color otherwise. The caption is also reset to the
 * normal color on enable.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class DropdownItemWrapper : MonoBehaviour
	{
		[SerializeField]
		private Toggle _toggle;

		[SerializeField]
		private TextMeshProUGUI _caption;

		[SerializeField]
		private Color _normalTextColor;

		[SerializeField]
		private Color _hoverTextColor;

		private void OnEnable()
		{
			_caption.color = _normalTextColor;
		}

		private void Update()
		{
			bool flag = EventSystem.current.currentSelectedGameObject == _toggle.gameObject;
			_caption.color = (flag ? _hoverTextColor : _normalTextColor);
		}
	}
}
