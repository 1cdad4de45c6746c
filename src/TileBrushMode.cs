namespace MELLAFEN
{
    /// <summary>
    /// What a left click paints in the map editor; each brush icon carries one.
    /// </summary>
    public enum TileBrushMode
    {
        Surface,
        CornerWall,
        FacadeWall,
        RandomFacadeWall,
        Blood,
        SysPlayerSpawn,
        SysLevelExit,
        Erase,
        Monsters,
        Object,
        Item,
        EnvironmentBasic
    }
}
