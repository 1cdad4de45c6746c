namespace MELLAFEN
{
    /// <summary>
    /// Ids of the factions that story scenarios name in code.
    /// </summary>
    public static class FactionIdCodes
    {
        public const string AnCom = "AnCom";
        public const string CResistance = "CResistance";
        public const string CivilUnity = "CivilUnity";
        public const string GodBuilders = "GodBuilders";
        public const string UnchainedBelt = "UnchainedBelt";
    }
}
