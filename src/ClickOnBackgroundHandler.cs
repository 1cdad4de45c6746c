using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELLAFEN
{
    /// <summary>
    /// Sits on the UI background behind the views; a click on it raises Clicked while the handler
    /// is enabled (UI turns it on per view with SetBackOnBackgroundClick).
    /// </summary>
    public class ClickOnBackgroundHandler : MonoBehaviour, IPointerClickHandler
    {
        public event Action Clicked = () => { };

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            Clicked();
        }
    }
}
