/*
 * Plain struct recording where a projectile collided, with distance, cells and ids.
 */
using UnityEngine;

namespace MELLAFEN
{
	public struct ProjectileCollision
	{
		public int Distance;

		public CellPosition Position;

		public CellPosition PrevPosition;

		public int ProjectileId;

		public int OwnerUid;
	}
}
