using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Part of an equipped item's prefab that follows a bone of the creature's mesh, named by
    /// TargetBoneId; a "Muzzle" bone only marks where shots leave the weapon.
    /// </summary>
    public class ItemBone : MonoBehaviour
    {
        [SerializeField] private string _targetBoneId;

        public string TargetBoneId => _targetBoneId;

        /// <summary>
        /// Moves this part onto the bone, keeping its world rotation.
        /// </summary>
        public void AttachToBone(Transform bone)
        {
            transform.SetParent(bone, true);
            transform.localPosition = Vector3.zero;
        }
    }
}
