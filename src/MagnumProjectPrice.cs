using System.Collections.Generic;

namespace MELLAFEN
{
/// <summary>
/// Default price settings of a magnum project type
/// </summary>
public class MagnumProjectPrice
{
    public MagnumProjectType          ProjectType { get; set; }
    /// <summary>
    /// Default grades for the type. A receipt's non-empty ModifyItemsGrades replaces them per item.
    /// </summary>
    public Dictionary<string, int>    ItemsGrades { get; set; }
    /// <summary>
    /// Default limit for the type. A non-zero limit on the receipt or mercenary profile replaces
    /// it.
    /// </summary>
    public int                        ModifyLevelLimit { get; set; }
}
}
