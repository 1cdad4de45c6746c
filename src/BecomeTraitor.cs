/*
 * Carries a single uid, the creature that becomes a traitor.
 */
namespace MELLAFEN
{
    public struct BecomeTraitor
    {
        public int TraitorUid;
    }
}
