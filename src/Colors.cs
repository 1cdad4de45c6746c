/*
 * Holds the game's palette as colors assigned in the Unity inspector on one Colors component, and
 * exposes them through static properties. Each getter reads the field from
 * SingletonMonoBehaviour<Colors>.Instance at call time, so callers write Colors.Red or
 * Colors.Outline.Enemy without holding a reference. Changes made to the serialized fields at
 * runtime show up in later reads. GetFactionColorByReputation maps a reputation value onto three
 * of these colors.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class Colors: SingletonMonoBehaviour<Colors>
    {
        /// <summary>
        /// General colors, set per scene object in the inspector and read only through the static
        /// getters below.
        /// </summary>
        [SerializeField] private Color _whiteColor;
        [SerializeField] private Color _yellowColor;
        [SerializeField] private Color _darkYellowColor;
        [SerializeField] private Color _redColor;
        [SerializeField] private Color _lightRedColor;
        [SerializeField] private Color _greenColor;
        [SerializeField] private Color _altGreenColor;
        [SerializeField] private Color _darkGreenColor;
        [SerializeField] private Color _transparentColor;
        [SerializeField] private Color _viewBackgroundColor;

        /// <summary>
        /// The Header attribute only groups the following fields under a caption in the inspector;
        /// it has no effect at runtime.
        /// </summary>
        [Header("Outline's")] 
        [SerializeField] private Color _alliesOutlineColor;
        [SerializeField] private Color _enemiesOutlineColor;
        /// <summary>
        /// This fill color sits among the outline fields and is exposed as
        /// Outline.ObstacleEnemyFill.
        /// </summary>
        [SerializeField] private Color _obstacleEnemyFillColor;
        [SerializeField] private Color _itemOnFloorOutlineColor;
        [SerializeField] private Color _interactableObstacleOutlineColor;
        [SerializeField] private Color _containerWithLootOutlineColor;
        [SerializeField] private Color _containerLootedOutlineColor;
        [SerializeField] private Color _containerEmptyOutlineColor;

        public static Color White => SingletonMonoBehaviour<Colors>.Instance._whiteColor;
        public static Color Yellow => SingletonMonoBehaviour<Colors>.Instance._yellowColor;
        public static Color DarkYellow => SingletonMonoBehaviour<Colors>.Instance._darkYellowColor;
        public static Color Red => SingletonMonoBehaviour<Colors>.Instance._redColor;
        public static Color LightRed => SingletonMonoBehaviour<Colors>.Instance._lightRedColor;
        public static Color Green => SingletonMonoBehaviour<Colors>.Instance._greenColor;
        public static Color AltGreen => SingletonMonoBehaviour<Colors>.Instance._altGreenColor;
        public static Color DarkGreen => SingletonMonoBehaviour<Colors>.Instance._darkGreenColor;
        
        public static Color Transparent => SingletonMonoBehaviour<Colors>.Instance._transparentColor;
        public static Color ViewBackground => SingletonMonoBehaviour<Colors>.Instance._viewBackgroundColor;

        /// <summary>
        /// The nested static class only groups the outline getters under Colors.Outline; it holds
        /// no state of its own and reads the same singleton instance.
        /// </summary>
        public static class Outline
        {
            public static Color Ally => SingletonMonoBehaviour<Colors>.Instance._alliesOutlineColor;
            public static Color Enemy => SingletonMonoBehaviour<Colors>.Instance._enemiesOutlineColor;
            public static Color ItemOnFloor => SingletonMonoBehaviour<Colors>.Instance._itemOnFloorOutlineColor;
            public static Color InteractableObstacle => SingletonMonoBehaviour<Colors>.Instance._interactableObstacleOutlineColor;
            public static Color ContainerWithLoot => SingletonMonoBehaviour<Colors>.Instance._containerWithLootOutlineColor;
            public static Color ContainerLooted => SingletonMonoBehaviour<Colors>.Instance._containerLootedOutlineColor;
            public static Color ContainerEmpty => SingletonMonoBehaviour<Colors>.Instance._containerEmptyOutlineColor;
            public static Color ObstacleEnemyFill => SingletonMonoBehaviour<Colors>.Instance._obstacleEnemyFillColor;
        }
        
        /// <summary>
        /// Checks the fixed threshold 25 first, then the configured trade minimum. If the trade
        /// minimum were 10, reputation 30 gives Green, 15 gives AltGreen and 5 gives Red. If the
        /// minimum is 25 or higher, AltGreen can never be returned.
        /// </summary>
        public static Color GetFactionColorByReputation(float reputation)
        {
            return reputation >= 25 ? Green : reputation >= Data.Global.TradeMinReputationToExchange ? AltGreen : Red;
        }
    }
    
}
