/*
 * Colors the two wing images by the player's reputation with each given faction, and hides a wing
 * whose faction is null.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class TooltipReputationWing : MonoBehaviour {

        [SerializeField] private Image _left;
        [SerializeField] private Image _right;

        public void Initialize(Faction left, Faction right)
        {
            // Visibility is set before coloring, so a null side is hidden and keeps its previous
            // color.
            _left.gameObject.SetActive(left != null);
            _right.gameObject.SetActive(right != null);

            if (left != null)
                _left.color = Colors.GetFactionColorByReputation(left.PlayerReputation);

            if (right != null)
                _right.color = Colors.GetFactionColorByReputation(right.PlayerReputation);
        }
    }

}
