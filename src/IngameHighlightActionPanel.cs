/*
 * Shows a key binding followed by a localized " - action" label. LateUpdate reruns the horizontal
 * layout every frame so the row keeps fitting the current widths of the key and the label.
 */
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
    public class IngameHighlightActionPanel : MonoBehaviour
    {
        [SerializeField] private ResizableHorizontalLayoutGroup _layoutGroup;
        [SerializeField] private GameKeyPanel _gameKeyPanel;
        [SerializeField] private TextMeshProUGUI _label;

        public void Initialize(string keyId, string textTag)
        {
            _gameKeyPanel.Initialize(keyId, InputHelper.ShowBind.Bind1First);

            _label.text = " - " + Localization.Get(textTag);
            Localization.ActualizeFontAndSize(_label, TextContext.None);
        }

        private void LateUpdate()
        {
            _layoutGroup.SetLayoutHorizontal();
        }
    }
}
