/*
 * Keeps a list of world-space point pairs and draws each one with Debug.DrawLine every frame, so
 * lines stay visible until ClearLines empties the list.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    using UnityEngine;

    public class TrajectoryDebugger : MonoBehaviour
    {
        private List<Tuple<Vector3, Vector3>> _lines = new List<Tuple<Vector3, Vector3>>();

        public void AddLine(Vector3 start, Vector3 end)
        {
            // Adding and clearing are both skipped while the object itself is inactive, so the
            // stored lines stay unchanged.
            if (!gameObject.activeSelf)
            {
                return;
            }

            _lines.Add(new Tuple<Vector3, Vector3>(start, end));
        }

        public void ClearLines()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            _lines.Clear();
        }

        private void Update()
        {
            foreach (var line in _lines)
            {
                Debug.DrawLine(line.Item1, line.Item2);
            }
        }
    }
}
