namespace MELLAFEN
{
    /// <summary>
    /// Step directions on the grid; Up is Y + 1. None, Undefined and Center are not steps:
    /// input gives None for no direction, Center is "same cell", Undefined is "not chosen".
    /// </summary>
    public enum Direction
    {
        None,
        Undefined,
        Center,
        Left,
        Right,
        Up,
        Down,
        LeftUp,
        LeftDown,
        RightUp,
        RightDown
    }
}
