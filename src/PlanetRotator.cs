using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Turns a planet of the spacemap about its own up axis as space time passes.
    /// </summary>
    public class PlanetRotator : MonoBehaviour
    {
        [SerializeField] private float _degreesPerSecond = 1f;

        public void Process(float deltaTime)
        {
            transform.Rotate(0f, _degreesPerSecond * deltaTime, 0f);
        }
    }
}
