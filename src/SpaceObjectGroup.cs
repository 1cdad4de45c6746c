/*
 * Groups space objects so that scale changes apply to every member at once, and answers membership
 * queries by reference or by ID. The first list entry is treated as the group's parent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class SpaceObjectGroup : MonoBehaviour
    {
        /// <summary>
        /// Choices for how a group is scaled, exposed to callers through CurrentScaleMode.
        /// </summary>
        public enum ScaleMode
        {
            All,
            ParentAndTargets,
        }
        [SerializeField] private ScaleMode _scaleMode;
        [SerializeField] private List<SpaceObject> _spaceObjects;

        public List<SpaceObject> SpaceObjects => _spaceObjects;

        /// <summary>
        /// Reads index 0, so an empty list makes this throw.
        /// </summary>
        public SpaceObject Parent => _spaceObjects[0];

        public ScaleMode CurrentScaleMode => _scaleMode;

        public bool ContainsSpaceObject(SpaceObject spaceObject)
        {
            return _spaceObjects.Contains(spaceObject);
        }
        
        /// <summary>
        /// Linear scan that compares IDs with exact string equality.
        /// </summary>
        public bool ContainsSpaceObjectById(string id)
        {
            for (var i = 0; i < _spaceObjects.Count; i++)
            {
                var spaceObject = _spaceObjects[i];
                if (spaceObject.ID == id)
                {
                    return true;
                }
            }

            return false;
        }

        public void SetScaleFull()
        {
            foreach (var spaceObject in _spaceObjects)
            {
                spaceObject.SetScaleFull();
            }
        }

        /// <summary>
        /// Members with IsIgnoreScaleResize set keep their scale in this method and in both lerp
        /// methods.
        /// </summary>
        public void SetScaleInactive()
        {
            foreach (var spaceObject in _spaceObjects)
            {
                spaceObject.SetScaleInactive();
            }
        }

        public void SetScaleInactiveToFull(float t, bool forceUpdate = false)
        {
            foreach (var spaceObject in _spaceObjects)
            {
                spaceObject.SetScaleInactiveToFull(t);
            }

        }

        public void SetScaleFullToInactive(float t, bool forceUpdate = false)
        {
            foreach (var spaceObject in _spaceObjects)
            {
                spaceObject.SetScaleFullToInactive(t);
            }
        }
    }
}
