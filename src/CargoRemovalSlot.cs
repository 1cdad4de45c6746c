/*
 * Highlights a drop target while a drag hovers over it. Entering only highlights if a drag is in
 * progress, and leaving always restores the normal sprite. Update also restores the normal sprite
 * when the drag ends while the pointer is still inside, so a finished drop leaves no highlight.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class CargoRemovalSlot : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private Image _bg;
        [SerializeField]
        private Sprite _normalBg;
        [SerializeField]
        private Sprite _activeBg;

        private bool _pointerInside;

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (UI.Drag.IsDragging)
            {
                _bg.sprite = _activeBg;
                _pointerInside = true;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _bg.sprite = _normalBg;
            _pointerInside = false;
        }

        private void OnDisable()
        {
            _pointerInside = false;
        }

        private void Update()
        {   
            // `_pointerInside` stays true here, so the normal sprite is reassigned every frame
            // until the pointer exits or the object is disabled.
            if (_pointerInside && !UI.Drag.IsDragging)
            {
                _bg.sprite = _normalBg;
            }
        }
    }
}
