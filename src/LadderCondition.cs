/*
 * Base ladder gate that always allows the climb and does nothing on failure; subclasses override
 * both to add checks.
 */
namespace MELLAFEN
{
    public class LadderCondition : MapObstacleComponent
    {
        public virtual bool CanInteractLadder(StoryTriggers storyTriggers, Factions factions, Stations stations, RaidMetadata raidMetadata)
        {
            return true;
        }

        public virtual void FailAction()
        {
            
        }
    }
}
