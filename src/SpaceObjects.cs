/*
 * Keeps the scene's space objects by ID and carries their orbit progress and availability through
 * saves. FillWithContent registers the objects and restores saved values, and OnBeforeSave copies
 * current values back into the saved dictionaries.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [RegisterInState]
    public class SpaceObjects : IWrapTypeOnSave, IBeforeSave
    {
        /// <summary>
        /// Not saved; FillWithContent rebuilds it from the scene objects.
        /// </summary>
        public Dictionary<string, SpaceObject> Values = new Dictionary<string, SpaceObject>();

        [Save]
        private Dictionary<string, double> _orbits = new Dictionary<string, double>();

        [Save]
        private Dictionary<string, bool> _availability = new Dictionary<string, bool>();

        public void FillWithContent(SpaceObject[] spaceObjects)
        {
            foreach (var spaceObject in spaceObjects)
            {
                // Dictionary.Add throws if two objects share an ID.
                Values.Add(spaceObject.ID, spaceObject);

                if (_orbits.TryGetValue(spaceObject.ID, out var progress))
                {
                    spaceObject.Progress = progress;
                }
            }

            foreach (var spaceObject in spaceObjects)
            {
                // Availability comes from the saved value when present, otherwise from the config
                // record, which is then stored; objects without a record keep their own Available
                // value.
                var record = Data.SpaceObjects.GetRecord(spaceObject.ID, true);

                if (record != null)
                {
                    if (!_availability.ContainsKey(spaceObject.ID))
                    {
                        _availability.Add(spaceObject.ID, record.Available);
                    }

                    spaceObject.Available = _availability[spaceObject.ID];
                }
            }
        }

        public void OnBeforeSave()
        {
            // Both dictionaries are rebuilt from scratch, so IDs no longer in Values drop out of
            // the save.
            _orbits.Clear();
            _availability.Clear();
            foreach (var pair in Values)
            {
                _orbits.Add(pair.Key, pair.Value.Progress);
                _availability.Add(pair.Key, pair.Value.Available);
            }
        }

        /// <summary>
        /// Returns null for an unknown ID.
        /// </summary>
        public SpaceObject Get(string id)
        {
            if (Values.TryGetValue(id, out var spaceObject))
            {
                return spaceObject;
            }

            return null;
        }
    }
}
