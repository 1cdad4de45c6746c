namespace MELLAFEN
{
    /// <summary>
    /// Counters kept by Statistics over the whole game.
    /// </summary>
    public enum StatisticType
    {
        TotalMissionsComplete,
        TotalIncome,
        PlayerDeath,
        AllyKill,
        Cannibalism,
        ChipUnlock,
        AmputationSelf,
        AmputationCorpse,
        AmputationsByMe,
        AmputatedFromMe,
        AmputationBattleDone,
        AmputationBattleGet
    }
}
