/*
 * Shows a heal station's charge as localized text of the form current/max, for example 2/4, and
 * sets one battery image per cell to the full or the empty sprite.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// Отображает доступно для использования или пустых батарей для лечения в сюжетном доке лечения
    /// </summary>
    public class HealStationContent : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _chargeText;
        [SerializeField] private Image[] _batteries;
        [SerializeField] private Sprite _fullBattery;
        [SerializeField] private Sprite _emptyBattery;

        public void Initialize(int currentCells, int maxCells)
        {
            _chargeText.text = FormatHelper.SafeFormat(
                FormatHelper.FirstLetterToUpperCase(
                    Localization.Get("ui.mapobject.healstation.charge")),
                $"{currentCells}/{maxCells}");
            Localization.ActualizeFontAndSize(_chargeText, TextContext.None);

            // Needs at least maxCells images. With current 2 and max 4, images 0 and 1 get the
            // full sprite and 2 and 3 the empty one; images past max keep whatever sprite they
            // had.
            for (int i = 0; i < maxCells; i++)
            {
                _batteries[i].sprite = i < currentCells ? _fullBattery : _emptyBattery;
            }
        }
    }
}
