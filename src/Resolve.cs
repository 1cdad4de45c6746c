/*
 * Idle-labelled state whose action point runs base processing and returns false.
 */
using UnityEngine;

namespace MELLAFEN
{
	public class Resolve : AIState
	{
		public override string UIName => "Idle";

		public override string Name => "Resolve";

		public override bool ProcessActionPoint()
		{
			base.ProcessActionPoint();
			return false;
		}
	}
}
