/*
 * Shows the shuttle cargo store taken from the spaceship progression's ShuttleCargoDepartment,
 * filling an item grid and a total weight label.
 */
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Отображает содержимое грузового отсека корабля в стороке переноса в космосе
    /// </summary>
    [RegisterInState]
    public class ShuttleCargoInSpaceStorageView : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _weight;
        [SerializeField] private ItemGrid _backpackGrid;
        
        private ItemStorage _shuttleStorage;

        public ItemStorage ShuttleStorage => _shuttleStorage;

        public void Initialize(MagnumProgression magnumSpaceship)
        {
            _shuttleStorage = magnumSpaceship.GetDepartment<ShuttleCargoDepartment>().ShuttleCargo;
            RefreshGrid();
        }

        /// <summary>
        /// Needs Initialize first, as the storage is null until then; calling it again redraws both
        /// the grid and the weight.
        /// </summary>
        public void RefreshGrid()
        {
            _backpackGrid.Initialize(_shuttleStorage);
            _backpackGrid.InitFakeGrid(6, 6);
            _weight.text = FormatHelper.ToWeight(_shuttleStorage.TotalWeight);
        }
    }
}
