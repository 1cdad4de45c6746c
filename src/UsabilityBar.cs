/*
 * Shows an item's usability as a fill bar, coloured by how full it is.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class UsabilityBar : MonoBehaviour
    {
        [SerializeField] private Image _filled;
        [SerializeField] private Color _red;
        [SerializeField] private Color _green;
        [SerializeField] private Color _yellow;

        public void Initialize(UsableItemComponent usable)
        {
            if (!usable.IsUsable)
            {
                // Unusable items show an empty bar, and the colour keeps its previous value.
                _filled.fillAmount = 0;
                return;
            }

            var percentage = (int)(usable.CurrentPercent * 100);
            _filled.fillAmount = usable.CurrentPercent;

            // Colour bands use whole percent: 80 and above is green, and 50 to 79 blends from
            // yellow to green, so 65 sits halfway.
            _filled.color = percentage switch
            {
                >= 80 => _green,
                >= 50 => Color.Lerp(_yellow, _green, (percentage - 50) / 30f),
                _ => Color.Lerp(_red, _yellow, (percentage - 50) / 50f),
            };
        }
    }
}
