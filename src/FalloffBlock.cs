/*
 * Labels a range falloff graph using five numbered slots. A start range of zero picks the normal
 * graph with slots 0, 2 and 4; any other start range picks the sniper graph with all five.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class FalloffBlock : MonoBehaviour
    {
        [SerializeField] private Image _graph;

        [SerializeField] private List<TextMeshProUGUI> _numbers;

        [SerializeField] private Sprite _normallFalloff;
        [SerializeField] private Sprite _sniperFalloff;

        public void Initialize(int startRange, int range, float falloff)
        {
            // Every label is hidden first so slots the chosen graph doesn't use stay hidden; the
            // fixed indices need at least five labels.
            foreach (var number in _numbers)
            {
                number.gameObject.SetActive(false);
            }

            if (startRange == 0)
            {
                _graph.sprite = _normallFalloff;
                AddNumber(0, 0);
                AddNumber(2, range);
                // The ceiling of 1 / falloff extends the last mark: range 5 with falloff 0.3 gives
                // 5 + 4 = 9.
                AddNumber(4, range + Mathf.CeilToInt(1 / falloff));
            }
            else
            {
                _graph.sprite = _sniperFalloff;
                AddNumber(0, 0);
                // Clamped at zero: start range 3 with falloff 0.25 gives max(3 - 4, 0) = 0.
                AddNumber(1, Mathf.Max(startRange - Mathf.CeilToInt(1 / falloff), 0));
                AddNumber(2, startRange);
                AddNumber(3, range);
                AddNumber(4, range + Mathf.CeilToInt(1 / falloff));
            }
        }

        private void AddNumber(int index, int value)
        {
            _numbers[index].gameObject.SetActive(true);
            _numbers[index].text = value.ToString();
            Localization.ActualizeFontAndSize(_numbers[index], TextContext.None);
        }
    }
}
