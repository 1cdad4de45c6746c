/*
 * When perks change and the department is active, runs MercenarySystem.LevelUpRank for every
 * mercenary in _mercenaries, passing the spaceship and the perk factory. Its description is empty
 * while inactive and the standalone label otherwise.
 */
namespace MELLAFEN
{
    public class BattleExpCondDepartment : MagnumDepartment
    {
        [Inject(false)] private readonly Mercenaries _mercenaries;
        [Inject(false)] private readonly PerkFactory _perkFactory;
        
        public BattleExpCondDepartment()
        {}

        public BattleExpCondDepartment(string departmentId) : base(departmentId)
        {}

        public override void OnPerksUpdated()
        {
            if (!IsActiveDepartment())
            {
                return;
            }
            
            foreach (var mercenary in _mercenaries.Values)
            {
                MercenarySystem.LevelUpRank(_magnumSpaceship, mercenary, _perkFactory);
            }
        }
        
        public override string GetDescription()
        {
            return !IsActiveDepartment() ? string.Empty : Localization.Get("ui.label.standalone");
        }
    }
}
