/*
 * Weighted connection between two portals, stored by their ids, with a pass mask; Id keys the
 * connection.
 */
namespace MELLAFEN
{
    public class PortalEdge
    {
        /// <summary>
        /// This is used to key this connection
        /// </summary>
        public long Id;

        public long Portal1Id, Portal2Id;

        public int PassConditionMask;

        public float Weight;


        public PortalEdge(long portal1Id, long portal2Id, float weight, int passConditionMask)
        {
            Portal1Id = portal1Id;
            Portal2Id = portal2Id;
            PassConditionMask = passConditionMask;
            Weight = weight;
        }
    }
}
