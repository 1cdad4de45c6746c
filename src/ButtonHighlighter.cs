using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Tutorial highlight frame on a HUD or screen button, switched on and off by the scenarios.
    /// </summary>
    public class ButtonHighlighter : MonoBehaviour
    {
        [SerializeField] private GameObject _highlight;

        public void Highlight(bool value)
        {
            _highlight.SetActive(value);
        }
    }
}
