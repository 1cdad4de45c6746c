/*
 * Groups AI values marked with the Save attribute; ObstaclesToKillIds starts as an empty list, so
 * ids can be added to it without a null check.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class AIInGameValues
    {
        [Save]
        public int CurrentStateId;

        [Save]
        public bool EndlessHunt;

        [Save]
        public bool QmorphosStageChanged;

        [Save]
        public ObstacleType DefaultPassMask;
        [Save]
        public bool[] PassableDangerMap;
        [Save]
        public int FollowTargetId;

        [Save]
        public List<int> ObstaclesToKillIds = new List<int>();
    }
}
