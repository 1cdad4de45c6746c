/*
 * Holds a creature notification view and its turn counters; only IsNotificationPlayed and
 * TurnsLeft carry the Save attribute.
 */
namespace MELLAFEN
{
    public class AiNotification
    {
        public CreatureNotificationView View { get; set; }
        public int MaxTurnsLeft { get; set; }

        [Save]
        public bool IsNotificationPlayed { get; set; }

        [Save]
        public int TurnsLeft { get; set; }
    }
}
