namespace MELLAFEN
{
    /// <summary>
    /// Names of faction strategy win-condition parameters, as ParameterNames gives them.
    /// </summary>
    public static class WinConditions
    {
        public const string FPowerInitialMin = ParameterNames.PARAM_QUEST_POWER_INITIAL_MIN;
        public const string FPowerThreshold = ParameterNames.PARAM_QUEST_POWER_CHANGE_THRESHOLD;
    }
}
