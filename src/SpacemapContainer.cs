using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Root of the spacemap scene: hands out the scene's world root, orbit rings, planets, space
    /// objects and their groups, the sun, the skyboxes and the star map's fake sun and camera.
    /// </summary>
    public class SpacemapContainer : SingletonMonoBehaviour<SpacemapContainer>
    {
        [SerializeField] private Transform _worldRoot;
        [SerializeField] private FloatingOrigin _floatingOrigin;
        [SerializeField] private SunView _sunView;
        [SerializeField] private OrbitRing[] _orbitRings;
        [SerializeField] private PlanetRotator[] _planetRotators;
        [SerializeField] private SpaceObject[] _spaceObjects;
        [SerializeField] private SpaceObjectGroup[] _spaceObjectGroups;
        [SerializeField] private Material _normalSkybox;
        [SerializeField] private Material _bramfaturaSkybox;
        [SerializeField] private GameObject _fakeSun;
        [SerializeField] private GameObject _fakeBlackHole;
        [SerializeField] private Transform _starmapCamera;

        public Transform WorldRoot => _worldRoot;
        public FloatingOrigin FloatingOrigin => _floatingOrigin;
        public SunView SunView => _sunView;
        public OrbitRing[] OrbitRings => _orbitRings;
        public PlanetRotator[] PlanetRotators => _planetRotators;
        public SpaceObject[] SpaceObjects => _spaceObjects;
        public SpaceObjectGroup[] SpaceObjectGroups => _spaceObjectGroups;
        public Material NormalSkybox => _normalSkybox;
        public Material BramfaturaSkybox => _bramfaturaSkybox;
        public GameObject FakeSun => _fakeSun;
        public GameObject FakeBlackHole => _fakeBlackHole;
        public Transform StarmapCamera => _starmapCamera;

        /// <summary>
        /// The first group holding the object, or null.
        /// </summary>
        public SpaceObjectGroup GetObjectGroup(SpaceObject spaceObject)
        {
            foreach (var group in _spaceObjectGroups)
            {
                if (group.ContainsSpaceObject(spaceObject))
                {
                    return group;
                }
            }

            return null;
        }

        /// <summary>
        /// Destroys the whole spacemap when space mode ends.
        /// </summary>
        public void Kill()
        {
            Destroy(gameObject);
        }
    }
}
