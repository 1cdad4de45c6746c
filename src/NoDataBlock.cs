/*
 * Shows a message and adjusts its font and size for the current localization.
 */
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
    public class NoDataBlock : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _message;


        public void SetText(string text)
        {
            _message.text = text;
            Localization.ActualizeFontAndSize(_message, TextContext.None);
        }
    }
}
