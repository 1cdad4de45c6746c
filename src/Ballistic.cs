/*
 * Holds the mutable state of one shot's flight: its vision ray, its start, previous, current and
 * target cells, counters for distance and ricochets with their limits, timing, flags and the
 * owner's uid.
 */
using MELLAFEN;
using UnityEngine;

namespace MELLAFEN
{
public struct Ballistic
{
	public VisionRay Ray;

	public CellPosition InitialPosition;

	public CellPosition PreviousPosition;

	public CellPosition CurrentPosition;

	public Vector3 InitialWorldPos;

	public CellPosition TargetAtPosition;

	public int MaxDistance;

	public int MaxRicochets;

	public int CurrentRicochets;

	public int PassedDistance;

	public float PassTileDuration;

	public float Time;

	public bool AfterRicochet;

	public bool OnlyFinalCollision;

	public bool ReachedMax;

	public bool InstantFly;

	public int OwnerUid;
}
}
