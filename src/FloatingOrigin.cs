/*
 * In LateUpdate, once the tracked origin's local position is longer than the threshold, this
 * object moves to the negated local position. The negated world position of this object is then
 * published as BlackHolePass.HoleOffset.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace MELLAFEN
{
    public class FloatingOrigin : MonoBehaviour
    {
        [SerializeField]
        private float _maxDistanceThreshold;
        
        private Transform _origin;
        
        public void SetOrigin(Transform origin)
        {
            _origin = origin;
        }

        private void LateUpdate()
        {
            // Until SetOrigin is called, nothing moves and HoleOffset is not updated.
            if (_origin == null)
            {
                return;
            }
            
            if (_origin.localPosition.magnitude > _maxDistanceThreshold)
            {
                transform.position = -_origin.localPosition;
            }

            BlackHolePass.HoleOffset = -transform.position;
        }
    }
}
