namespace MELLAFEN
{
    /// <summary>
    /// Config row of a wound slot type (woundslottypes table); slots name it in their SlotType.
    /// </summary>
    public class WoundSlotTypeRecord : ConfigTableRecord
    {
    }
}
