namespace MELLAFEN
{
	/// <summary>
	/// Lists two end-turn contexts plus None, which is zero and the default.
	/// </summary>
	public enum PlayerEndTurnContext
	{
		None,
		MapObstacleInteraction,
		InventoryInteraction
	}
}
