/*
 * Marks a generated child GameObject with the bone identifier it stands for.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class Bone : MonoBehaviour
    {
        [SerializeField] private string _boneId;
        
        public string BoneId
        {
            get => _boneId;
            set => _boneId = value;
        }
    }
}
