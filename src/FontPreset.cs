using System;
using System.Collections.Generic;
using TMPro;

namespace MELLAFEN
{
    /// <summary>
    /// A font and the languages it covers, with the size and weight it uses for each text role.
    /// LocalizationFontKeeper holds the list; the first preset covering a language is used.
    /// </summary>
    [Serializable]
    public class FontPreset
    {
        [Serializable]
        public class ContextStyle
        {
            public TextContext Context;

            public float FontSize;

            /// <summary>
            /// Used instead of FontSize when the large-text setting is on.
            /// </summary>
            public float ExpandedFontSize;

            public bool Bold;
        }

        public TMP_FontAsset FontAsset;

        public List<Localization.Lang> AvaialableLangs = new List<Localization.Lang>();

        public List<ContextStyle> ContextStyles = new List<ContextStyle>();
    }
}
