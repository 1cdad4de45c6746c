/*
 * Unity asset that holds an item's visuals: the inventory icon, the small map icon and the floor
 * shadow sprite. When its optional render id is non-empty, PickupItem.RenderId returns it instead
 * of the item id.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
    [Serializable]
    public class ItemContentDescriptor : ScriptableObject
    {
        [SerializeField] private string _overridenRenderId;
        public string OverridenRenderId => _overridenRenderId;

        [Tooltip("Иконка в инвентаре")] [SerializeField]
        private Sprite _icon;

        public Sprite Icon => _icon;

        [Tooltip("мини иконка на карте")] [SerializeField]
        private Sprite _smallIcon;

        public Sprite SmallIcon => _smallIcon;

        [Tooltip("тень на карте от предмета")] [SerializeField]
        private Sprite _shadow;

        public Sprite ShadowOnFloor => _shadow;
    }
}
