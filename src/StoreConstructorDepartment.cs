/*
 * Describes the recycling state of MagnumCargo. While RecyclingInProgress is set, it shows the
 * time left until FinishRecycling in localized days and hours; otherwise it shows the standalone
 * label, and nothing while inactive.
 */
namespace MELLAFEN
{
    public class StoreConstructorDepartment : MagnumDepartment
    {
        [Inject(false)] private readonly SpaceTime         _spaceTime;
        [Inject(false)] private readonly MagnumCargo       _magnumCargo;
        
        public StoreConstructorDepartment()
        {}

        public StoreConstructorDepartment(string departmentId) : base(departmentId)
        {}
        
        public override string GetDescription()
        {
            if (!IsActiveDepartment())
            {
                return string.Empty;
            }

            if (_magnumCargo.RecyclingInProgress)
            {
                return FormatHelper.ToLocalizedDaysAndHours(_magnumCargo.FinishRecycling - _spaceTime.Time);
            }
            
            return Localization.Get("ui.label.standalone");
        }
    }
}
