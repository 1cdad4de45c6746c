// Stand-in for Rewired: ReInput with its one player, whose actions the host presses (ReInput.PressButton).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        public static PlayerHelper players { get; } = new PlayerHelper();

        /// <summary>
        /// The host's entry: presses the action (a ControllerAction value) of player 0 for one
        /// frame, the first frame in which the game reads its input after this call.
        /// </summary>
        public static void PressButton(int actionId)
        {
            players.GetPlayer(0).Press(actionId);
        }

        public sealed class PlayerHelper
        {
            private readonly Player _player = new Player();

            /// <summary>
            /// There is one player, id 0; other ids give null.
            /// </summary>
            public Player GetPlayer(int playerId)
            {
                return playerId == 0 ? _player : null;
            }
        }
    }

    /// <summary>
    /// No controller is attached: actions are pressed only by the host, and nothing is pressed
    /// by default.
    /// </summary>
    public class Player
    {
        private HashSet<int> _pending = new HashSet<int>();
        private HashSet<int> _current = new HashSet<int>();
        private HashSet<int> _previous = new HashSet<int>();
        private int _frame = -1;

        public ControllerHelper controllers { get; } = new ControllerHelper();

        public bool GetButton(int actionId)
        {
            Advance();
            return _current.Contains(actionId);
        }

        public bool GetButtonDown(int actionId)
        {
            Advance();
            return _current.Contains(actionId) && !_previous.Contains(actionId);
        }

        public bool GetButtonUp(int actionId)
        {
            Advance();
            return !_current.Contains(actionId) && _previous.Contains(actionId);
        }

        public bool GetAnyButton()
        {
            Advance();
            return _current.Count > 0;
        }

        /// <summary>
        /// A pressed action reads as an axis at full positive value, so no axis is ever negative.
        /// </summary>
        public bool GetAnyNegativeButton()
        {
            return false;
        }

        public float GetAxis(int actionId)
        {
            return GetButton(actionId) ? 1f : 0f;
        }

        internal void Press(int actionId)
        {
            _pending.Add(actionId);
        }

        /// <summary>
        /// On the first read of a new frame the host's presses become this frame's buttons and
        /// the last frame's become the previous ones.
        /// </summary>
        private void Advance()
        {
            if (Time.frameCount == _frame)
            {
                return;
            }

            _frame = Time.frameCount;
            var free = _previous;
            _previous = _current;
            _current = _pending;
            _pending = free;
            _pending.Clear();
        }
    }

    public sealed class ControllerHelper
    {
        private readonly List<Joystick> _joysticks = new List<Joystick>();

        public int joystickCount => _joysticks.Count;

        public IList<Joystick> Joysticks => _joysticks;
    }

    public class Joystick
    {
        public Guid hardwareTypeGuid;
    }
}
