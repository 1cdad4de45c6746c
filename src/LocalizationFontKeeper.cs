/*
 * Exposes the inspector-assigned font presets that Localization searches by language, the first
 * match winning.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
    public class LocalizationFontKeeper : SingletonMonoBehaviour<LocalizationFontKeeper>
    {
        [SerializeField] private List<FontPreset> _fontPresets;

        public List<FontPreset> FontPresets => _fontPresets;
    }
}
