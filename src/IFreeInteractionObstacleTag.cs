namespace MELLAFEN
{
    /// <summary>
    /// Marks obstacle components whose use does not end the player's turn (PlayerInteractionSystem checks for it).
    /// </summary>
    public interface IFreeInteractionObstacleTag
    {
    }
}
