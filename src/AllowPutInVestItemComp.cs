/*
 * Empty component type with no members of its own; all behaviour comes from PickupItemComponent.
 */
namespace MELLAFEN
{
    public class AllowPutInVestItemComp : PickupItemComponent
    {
    }
}
