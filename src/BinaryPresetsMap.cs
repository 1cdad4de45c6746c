/*
 * Holds a list of named preset groups. Each group is a folder name with lists of integer binary
 * ids per room category, plus objective entries that map an objective id to candidate binary ids.
 * Callers look a group up by folder with GetPresets, or check for it first with IsFolderExist,
 * because a miss returns an empty default.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [CreateAssetMenu(fileName = "New PresetsMap", menuName = "Data/BinaryPresetsMap")]
    public class BinaryPresetsMap : ScriptableObject
    {
        [System.Serializable]
        public struct Presets
        {
            public string Folder;

            public List<int> ShuttlesArrival;
            public List<int> Shuttles;
            public List<int> Elevators;
            public List<int> Ladders;
            public List<int> Common;
            public List<int> Corridors;
            public List<int> CEORooms;
            public List<int> Defense;
            public List<int> SpawnPointRooms;
            public List<ObjectivePreset> Objectives;

            /// <summary>
            /// Scans Objectives in order and returns a uniformly chosen id from the first entry
            /// whose ObjectiveId matches. Random.Range with ints excludes its upper bound, so with
            /// 3 ids the index is 0, 1 or 2. Returns -1 when no entry matches.
            /// </summary>
            public int GetRandomObjectiveBinaryId(string objectiveId)
            {
                for (int i = 0; i < Objectives.Count; i++)
                {
                    if(Objectives[i].ObjectiveId.Equals(objectiveId))
                        return Objectives[i].BinaryIds[Random.Range(0, Objectives[i].BinaryIds.Count)];
                }

                return -1;
            }
        }
        [System.Serializable]
        public struct ObjectivePreset
        {
            public List<int> BinaryIds;
            public string ObjectiveId;
        }

        public List<Presets > AllPresets = new List<Presets>();

        public Presets GetPresets(string folderName)
        {
            for (int i = 0; i < AllPresets.Count; i++)
            {
                if (AllPresets[i].Folder.Equals(folderName))
                    return AllPresets[i];
            }

            // A miss yields the default struct, in which Folder and every list are null.
            return default;
        }

        public bool IsFolderExist(string folderName)
        {
            for (int i = 0; i < AllPresets.Count; i++)
            {
                if (AllPresets[i].Folder.Equals(folderName))
                    return true;
            }

            return  false;
        }
    }
}
