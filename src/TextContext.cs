namespace MELLAFEN
{
    /// <summary>
    /// The role of a text on screen; a FontPreset may give each role its own size and weight
    /// (Localization.ActualizeFontAndSize). None keeps the text's own size.
    /// </summary>
    public enum TextContext
    {
        None,
        WindowCaption,
        ButtonCaption,
        TooltipCaption,
        TooltipProperty,
        LongText,
        SmallNumbers,
        NormalNumbers,
        LargeNumbers,
        IgnoreSize
    }
}
