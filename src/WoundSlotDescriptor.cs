using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Art of a wound slot on the body-part screens: where the slot sits and its icon for each
    /// state.
    /// </summary>
    [CreateAssetMenu(fileName = "New Wound Slot", menuName = "Data/Descriptors/WoundSlot")]
    public class WoundSlotDescriptor : ScriptableObject
    {
        [SerializeField] private Vector3 _slotPosition;
        [SerializeField] private Sprite _normalIcon;
        [SerializeField] private Sprite _woundedIcon;
        [SerializeField] private Sprite _fixatedIcon;
        [SerializeField] private Sprite _amputatedIcon;

        /// <summary>
        /// Local position of the slot on the body dummy.
        /// </summary>
        public Vector3 SlotPosition => _slotPosition;
        public Sprite NormalIcon => _normalIcon;
        public Sprite WoundedIcon => _woundedIcon;
        public Sprite FixatedIcon => _fixatedIcon;
        public Sprite AmputatedIcon => _amputatedIcon;
    }
}
