using System;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// One sprite of an item property icon sheet with the tag that tooltips look it up by.
    /// </summary>
    [Serializable]
    public struct TooltipIconEntry
    {
        public Sprite Sprite;
        public string SpriteName;
        public string Tag;
    }
}
