/*
 * Keeps a saved 6 by 1 item storage whose height grows to the spaceship's CargoShuttleBonusSize,
 * and can mark every stored item as forbidden to evacuate.
 */
namespace MELLAFEN
{
    public class ShuttleCargoDepartment : MagnumDepartment
    {
        [Save] public ItemStorage ShuttleCargo = new ItemStorage(ItemStorageSource.Object, 6, 1);
        
        public ShuttleCargoDepartment()
        {}

        public ShuttleCargoDepartment(string departmentId) : base(departmentId)
        {}
        
        /// <summary>
        /// This only grows the storage and runs even when the department is inactive. With height 1
        /// and a bonus size of 3, ExpandHeight(2) is called; a smaller bonus leaves the storage
        /// unchanged.
        /// </summary>
        public override void OnPerksUpdated()
        {
            var bonusSize = (int)_magnumSpaceship.CargoShuttleBonusSize;
            var bonus = bonusSize - ShuttleCargo.Height;
            if (bonus > 0)
            {
                ShuttleCargo.ExpandHeight(bonus);
            }
        }
        
        public override string GetDescription()
        {
            return !IsActiveDepartment() ? string.Empty : Localization.Get("ui.label.standalone");
        }
        
        public void MarkItemsForbidEvacuate()
        {
            foreach (var item in ShuttleCargo.Items)
            {
                ItemInteractionSystem.MarkForbidEvacuate(item);
            }
        }
    }
}
