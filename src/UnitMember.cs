namespace MELLAFEN
{
    /// <summary>
    /// One creature of a unit, as enumerated by Unit: its mob class and whether it leads the unit.
    /// </summary>
    public struct UnitMember
    {
        public string MobClassId;
        public bool IsLeader;
    }
}
