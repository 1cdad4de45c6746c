/*
 * Switches a starmap planet between its inactive, start and active looks by turning on exactly one
 * of three child objects. It also passes bramfatura mode on to its optional hint.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class UIPlanetVisuals : MonoBehaviour
    {
        [SerializeField]
        private GameObject _inactiveVisuals;

        [SerializeField]
        private GameObject _startVisuals;

        [SerializeField]
        private GameObject _activeVisuals;

        /// <summary>
        /// Set in the inspector and exposed read-only through SpaceObjectId.
        /// </summary>
        [SerializeField]
        private string _spaceObjectId;

        [SerializeField]
        private StarmapActiveObjectHint _activeObjectHint;

        public string SpaceObjectId => _spaceObjectId;

        /// <summary>
        /// Each Set method turns one visuals object on and the other two off.
        /// </summary>
        public void SetAsActive()
        {
            _activeVisuals.SetActive(true);
            _inactiveVisuals.SetActive(false);
            _startVisuals.SetActive(false);
        }

        public void SetAsInactive()
        {
            _inactiveVisuals.SetActive(true);
            _startVisuals.SetActive(false);
            _activeVisuals.SetActive(false);
        }

        public void SetAsStart()
        {
            _startVisuals.SetActive(true);
            _activeVisuals.SetActive(false);
            _inactiveVisuals.SetActive(false);
        }

        public void SetBramfaturaMode(bool val)
        {
            // The hint is optional, and the call is skipped when the field is null.
            _activeObjectHint?.SetBramfaturaMode(val);
        }
    }
}
