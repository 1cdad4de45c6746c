/*
 * Records the uid of the creature a collision involved.
 */
namespace MELLAFEN
{
public struct CollisionWithCreature
{
	public int CreatureUid;
}
}
