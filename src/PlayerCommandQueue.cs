/*
 * Holds pending player commands in first-in, first-out order, with a way to push one to the front.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [RegisterInState]
    public class PlayerCommandQueue
    {
        private List<ICommand> _commands = new List<ICommand>();

        public bool Empty => _commands.Count == 0;

        public void Clear()
        {
            _commands.Clear();
        }


        /// <summary>
        /// Returns null when empty. Otherwise it removes and returns the oldest command, and
        /// RemoveAt(0) shifts the rest down.
        /// </summary>
        public ICommand Pop()
        {
            if (_commands.Count == 0)
            {
                return null;
            }

            var cmd = _commands[0];
            _commands.RemoveAt(0);
            return cmd;
        }

        public void Add(ICommand cmd)
        {
            _commands.Add(cmd);
        }

        /// <summary>
        /// The inserted command becomes the next one Pop returns, ahead of commands already
        /// waiting.
        /// </summary>
        public void AddFirst(ICommand cmd)
        {
            _commands.Insert(0, cmd);
        }
    }
}
