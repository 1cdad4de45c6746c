using TMPro;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// One station line under a faction row of the sandbox debug window.
    /// </summary>
    public class SandboxDebugStationPanel : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _text;

        public void Initialize(Station station)
        {
            _text.text = string.Format(
                "<color=#FFFEC1>{0}</color> {1}   Power: <color=#ffffff>{2}</color>   TechLevel: <color=#ffffff>{3:0.00}</color>",
                station.Id,
                station.SpaceObjectId,
                station.GainedPower,
                station.GainedTechLevel);
        }
    }
}
