/*
 * Makes attack the obstacle's primary action and marks it as not interactable.
 */
namespace MELLAFEN
{
    public class OnlyAttackObstacle : MapObstacleComponent
    {
        public override bool AttackAsPrimaryAction => true;
        public override bool IsInteractable => false;
    }
}
