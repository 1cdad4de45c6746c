/*
 * Shows a perk level, an experience count and a fill bar. A null or empty next perk id shows a
 * full bar with no count; otherwise 30 of 120 shows "30/120" with a fill of 0.25.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class ExpBlock : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _currentExp;
        [SerializeField] private TextMeshProUGUI _currentLevel;
        [SerializeField] private Image _expBar;

        public void Initialize(string nextPerkId, int currentExp, int maxExp, int perkLevel)
        {
            _currentLevel.text = perkLevel.ToString();

            if (string.IsNullOrEmpty(nextPerkId))
            {
                _currentExp.text = string.Empty;
                _expBar.fillAmount = 1f;

                return;
            }

            _currentExp.text = $"{currentExp}/{maxExp}";
            _expBar.fillAmount = (float)currentExp / (float)maxExp;
        }
    }
}
