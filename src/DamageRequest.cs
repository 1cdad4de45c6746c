/*
 * Describes one damage attempt: owner, creature or obstacle target, cell, projectile entity, dodge
 * value and name tag.
 */
using UnityEngine;

namespace MELLAFEN
{
    public struct DamageRequest
    {
        public int OwnerUid;
        public int TargetUid;
        public int TargetObstacleUid;
        public CellPosition Position;
        public int ProjEntityId;
        public float Dodge;
        public BlobStringRef TargetNameTag;
    }
}
