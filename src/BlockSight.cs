/*
 * Non-interactable tag; MapObstacle makes every occupied cell block sight when present.
 */
namespace MELLAFEN
{
	public class BlockSight : MapObstacleComponent
	{
		public override bool IsInteractable
		{
			get
			{
				return false;
			}
		}
	}
}
