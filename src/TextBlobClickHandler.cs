/*
 * Clicking the text area skips the typewriter animation by calling ForceShow on the linked
 * TextBlob.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELLAFEN
{
    public class TextBlobClickHandler : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private TextBlob _textBlob;

        public void OnPointerClick(PointerEventData eventData)
        {
            _textBlob.ForceShow();
        }
    }
}
