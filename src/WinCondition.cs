namespace MELLAFEN
{
    /// <summary>
    /// The goal of a mission, read by MissionWinCondition and the mission scenarios.
    /// </summary>
    public enum WinCondition
    {
        NoCondition,
        KillMonster,
        KillAllPercent,
        KillMonsterGroups,
        KillObstacle,
        ItemInInventoryById,
        EscortVIP,
        EscortToBunker,
        Defense,
        DefenseObstacles,
        DefenseRitual,
        Custom
    }
}
