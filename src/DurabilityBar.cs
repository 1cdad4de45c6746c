/*
 * Shows an item's durability as a filled bar, with a second fill for the maximum penalty. The fill
 * color blends from red through yellow to green by percent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class DurabilityBar : MonoBehaviour
	{
		public Image filled;

		public Image maxHealthCut;

		public Color red;

		public Color green;

		public Color yellow;

		public void Initialize(BreakableItemComponent breakable)
		{
			if (breakable.Unbreakable)
			{
				SetFull();
				return;
			}
			int num = (int)(breakable.CurrentPercent * 100f);
			filled.fillAmount = breakable.CurrentPercent;
			maxHealthCut.fillAmount = breakable.MaxPenaltyPercent;
			if (num >= 80)
			{
				filled.color = green;
			}
			else if (num < 80 && num >= 50)
			{
				// Percent is truncated, so 0.799 gives 79. For example, 65 gives t = 15/30 = 0.5,
				// halfway from yellow to green. Below 50, 25 gives 25/50 = 0.5, halfway from red
				// to yellow.
				filled.color = Color.Lerp(yellow, green, (float)(num - 50) / 30f);
			}
			else
			{
				filled.color = Color.Lerp(red, yellow, (float)num / 50f);
			}
		}

		public void SetFull()
		{
			filled.fillAmount = 1f;
			filled.color = yellow;
			maxHealthCut.fillAmount = 0f;
		}

		public void SetupUnbreakableItemSlot()
		{
			filled.fillAmount = 0f;
			maxHealthCut.fillAmount = 0f;
		}
	}
}
