namespace MELLAFEN
{
    /// <summary>
    /// Which system marker DrawSystem.DrawSysBrush places: a player spawn or a level exit.
    /// </summary>
    public enum SysBrushType
    {
        Spawn,
        Exit
    }
}
