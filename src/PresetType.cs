/*
 * Declares preset kinds stored in a byte with fixed values 0 to 4, and preset rules numbered from
 * -1.
 */
namespace MELLAFEN
{
	public enum PresetType : byte
	{
		None = 0,
		Room = 1,
		Location = 2,
		VertCorridor = 3,
		HorizCorridor = 4
	}
	/// <summary>
	/// Because StaticLocation is -1, Cluster gets 0 and is this enum's default.
	/// </summary>
	public enum PresetRuleType
	{ 
		StaticLocation = -1,
		Cluster,
		ClusterCorridor,
		Lifts,
		FillBordersSpace,
		FillBordersSolid,
		FillBordersAsteroid,
		PresetCorridors,
		RoomsGroup,
		Spaceships,
		WidePasses,
		LongPasses,
		ShortPasses,
		AdditionalDoors,
		NoDoors,
		ObjectiveRooms,
		FillNo,
		AdditionalRooms,
		FillBordersStation
	}
}
