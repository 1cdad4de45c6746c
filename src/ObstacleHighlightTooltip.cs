/*
 * Exposes a designer-set tag for a highlighted obstacle, together with a list of key id and tag
 * pairs for its actions. The obstacle itself is never interactable.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
    public class ObstacleHighlightTooltip : MapObstacleComponent
    {
        [SerializeField]
        private string _tag;

        [SerializeField] 
        private KeyIdAndTag[] _actions;
        
        public override bool IsInteractable => false;

        public string ObstacleTag => _tag;

        public KeyIdAndTag[] Actions => _actions;

        /// <summary>
        /// Serializable, so the pairs can be edited as an array in the inspector.
        /// </summary>
        [Serializable]
        public struct KeyIdAndTag
        {
            public string KeyId;
            public string Tag;
        }
    }
}
