/*
 * Swaps the creature's alliance for the effect's lifetime. OnAdded stores the current alliance and
 * applies the temporary one, and OnRemoved puts the stored alliance back. Because the restore
 * comes from the saved _origAlliance, this still works after loading.
 */
namespace MELLAFEN
{
    public class ConvertAllianceEffect : BaseEffect
    {
        [Save]
        private CreatureAlliance _origAlliance;
        [Save]
        private CreatureAlliance _tempAlliance;
        
        public CreatureAlliance OrigAlliance => _origAlliance;
        
        public ConvertAllianceEffect()
        {
            
        }
        
        public ConvertAllianceEffect(int duration, CreatureAlliance alliance)
        {
            Duration = duration;
            OriginalDuration = duration;
            _tempAlliance = alliance;
        }

        public override void OnAdded()
        {
            base.OnAdded();
            _origAlliance = _creature.CreatureData.CreatureAlliance;
            _creature.CreatureData.CreatureAlliance = _tempAlliance;
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            _creature.CreatureData.CreatureAlliance = _origAlliance;
        }
    }
}
