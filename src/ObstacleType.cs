/*
 * Bit-flag set of obstacle kinds where every member except None and Door holds one bit, so Wall |
 * Fire is 0x9. Door is 0x3000, both door bits, so HasFlag(Door) is true only when both are set.
 */
using System;
namespace MELLAFEN
{
	[Flags]
	public enum ObstacleType
	{
		None = 0x0,
		Wall = 0x1,
		Obj = 0x2,
		Toxic = 0x4,
		Fire = 0x8,
		Deep = 0x10,
		Monster = 0x20,
		PlayerAlly = 0x40,
		Mine = 0x80,
		Unexplored = 0x100,
		Fence = 0x200,
		OneWayCorridor = 0x400,
		Player = 0x800,
		BlockedDoor = 0x1000,
		ClosedDoor = 0x2000,
		Door = BlockedDoor | ClosedDoor,
		Jumper = 0x4000,
		Floor = 0x8000,
		Cover = 0x10000,
		LowWall = 0x20000,
		Grass = 0x40000,
		Chest = 0x80000,
		Cave = 0x100000,
		Spikes = 0x200000,
		Port = 0x400000,
		Explosive = 0x800000,
		FlashMine = 0x1000000,
		StasisMine = 0x2000000,
		ShootTimer = 0x4000000,
		Creature = 0x8000000
	}
}
