namespace MELLAFEN
{
    /// <summary>
    /// Options of one unit generation call; the default value sets none of them.
    /// </summary>
    public struct UnitGenerationConditions
    {
        /// <summary>
        /// Leaves out unit variants and mob classes that cannot move.
        /// </summary>
        public bool IgnoreImmobile;

        /// <summary>
        /// Takes only unit variants of exactly the given tech level.
        /// </summary>
        public bool IgnorePrevTechLevels;

        /// <summary>
        /// Copied onto each generated unit.
        /// </summary>
        public bool IsQuestGroup;
        public bool IsEventGroup;
    }
}
