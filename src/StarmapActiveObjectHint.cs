/*
 * Shows a space object's localized name in a tooltip and widens the tooltip to fit that text.
 * SetBramfaturaMode picks between the normal name key and the bramfatura name key.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class StarmapActiveObjectHint : MonoBehaviour
    {
        [SerializeField]
        private string _spaceObjectId;

        [SerializeField]
        private RectTransform _tooltipTransform;

        [SerializeField]
        private TMPro.TextMeshProUGUI _description;

        [SerializeField]
        private ContentSizeFitter _descContentSizeFitter;

        public void SetBramfaturaMode(bool val)
        {
            var objectNameKey = $"spaceobject.{_spaceObjectId}.name";
            var bramfaturaNameKey = $"spaceobject.{_spaceObjectId}.bramfatura.name";
            
            var nameKey = val ? bramfaturaNameKey : objectNameKey;
            // If the chosen key is missing, the text keeps whatever it showed before, but font and
            // size are still refreshed.
            if (Localization.HasKey(nameKey))
            {
                _description.text = FormatHelper.ColorFirstLetter(Localization.Get(nameKey), Colors.White).ToUpper();
            }

            Localization.ActualizeFontAndSize(_description, TextContext.None);
            // Makes the fitter resize the text horizontally now, so the width read on the next
            // line is up to date.
            _descContentSizeFitter.SetLayoutHorizontal();
            // The tooltip is the text width plus 16, and its height is unchanged. For example,
            // text 120 wide gives a tooltip 136 wide.
            _tooltipTransform.sizeDelta = new Vector2(_description.rectTransform.sizeDelta.x + 16, _tooltipTransform.sizeDelta.y);
        }
    }
}
