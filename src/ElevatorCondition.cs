/*
 * Default elevator gate: always allows interaction, with empty success and failure hooks to
 * override.
 */
using UnityEngine;

namespace MELLAFEN
{
	public class ElevatorCondition : MapObstacleComponent
	{
		public virtual bool CanInteractElevator()
		{
			return true;
		}

		public virtual void FailAction()
		{
		}

		public virtual void SuccessAction()
		{
		}
	}
}
