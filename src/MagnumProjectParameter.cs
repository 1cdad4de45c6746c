namespace MELLAFEN
{
/// <summary>
/// The parameter to be changed using MagnumProject.
/// </summary>
public class MagnumProjectParameter : ConfigTableRecord
{
    //The name of the record property to change
    public string                     ParameterName { get; set; }
    /// <summary>
    /// Selects how GetParameterValue reads and ApplyValueToRecord writes the named property.
    /// </summary>
    public MagnumProjectParameterType ParameterType { get; set; }
    public MagnumProjectType          ProjectType   { get; set; }

    public MagnumProjectParameterViewType ViewType { get; set; }
    public float                          MinValue { get; set; }
    public float                          MaxValue { get; set; }
    /// <summary>
    /// Size of one modification unit. IsModificationMismatch divides value deltas by it.
    /// </summary>
    public float                          Step     { get; set; }
    public string                         TooltipTag { get; set; }
}
}
