/*
 * Opens the production window from the fast access bar and reports how many production orders are
 * running. When active, InvokeRequestAction shows the window with a click sound. GetDescription
 * counts the entries in MagnumCargo.ItemProduceOrders whose order list is non-empty and shows that
 * count next to the spaceship's slot count.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class ProdlineDepartment : MagnumDepartment
    {
        public override bool AddToFastAccess => true;
        
        [Inject(false)] private readonly MagnumCargo       _magnumCargo;
        
        public ProdlineDepartment()
        {}

        public ProdlineDepartment(string departmentId) : base(departmentId)
        {}
        
        public override bool InvokeRequestAction()
        {
            if (!IsActiveDepartment())
            {
                return false;
            }
            
            UI.Get<SpaceshipScreen>().ShowProductionWindow();
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
            
            return true;
        }

        public override string GetDescription()
        {
            if (!IsActiveDepartment())
            {
                return string.Empty;
            }
            
            var producingNow = 0;
            // The int cast drops any fractional part of ProdlineSlotsCount.
            var slots = (int)_magnumSpaceship.ProdlineSlotsCount;
            
            // Three order keys with list sizes 2, 0 and 1 count as 2 producing.
            foreach (var pair in _magnumCargo.ItemProduceOrders)
            {
                if (pair.Value.Count > 0)
                {
                     producingNow++;
                }
            }
            
            return FormatHelper.SafeFormat(Localization.Get("ui.magnum.producing_now"), producingNow.ToString(), slots);
        }
    }
}
