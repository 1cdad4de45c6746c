/*
 * A map obstacle component with a get-only interactable flag that nothing assigns, so it reads
 * false.
 */
using UnityEngine;
using MELLAFEN;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class AirdropCapsuleCnA : MapObstacleComponent
	{
		public override bool IsInteractable
		{
			get;
		}
	}
}
