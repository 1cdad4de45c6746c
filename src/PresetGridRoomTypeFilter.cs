/*
 * Lists six room filters; All, at zero, is the default.
 */
namespace MELLAFEN
{
	public enum PresetGridRoomTypeFilter
	{
		All,
		Rooms,
		Locations,
		RoomsWithSpawnPoints,
		RoomsWithLevelExits,
		Corridors
	}
}
