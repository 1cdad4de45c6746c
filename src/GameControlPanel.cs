using System;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// Start and stop buttons for playing the open preset inside the editor; only the one that
    /// applies is shown.
    /// </summary>
    public class GameControlPanel : MonoBehaviour
    {
        [SerializeField] private Button _startButton;
        [SerializeField] private Button _stopButton;

        public event Action StartGame = () => { };
        public event Action StopGame = () => { };

        /// <summary>
        /// Active means a game is running, so only Stop is offered.
        /// </summary>
        public void UpdateView(bool active)
        {
            _startButton.gameObject.SetActive(!active);
            _stopButton.gameObject.SetActive(active);
        }

        private void Awake()
        {
            _startButton.onClick.AddListener(() => StartGame());
            _stopButton.onClick.AddListener(() => StopGame());
            UpdateView(active: false);
        }
    }
}
