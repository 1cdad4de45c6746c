namespace MELLAFEN
{
    /// <summary>
    /// Marks a navigable element whose tooltip anchors to its right edge instead of its centre
    /// when selected with a gamepad or keyboard.
    /// </summary>
    public interface ISnapTooltipToRightCorner
    {
    }
}
