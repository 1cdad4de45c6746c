/*
 * Saved game-state holder for the active difficulty preset. Create picks the preset keyed by the
 * global default difficulty.
 */
using UnityEngine;

namespace MELLAFEN
{
    [RegisterInState]
    public class Difficulty : IWrapTypeOnSave
    {
        [Save]
        public DifficultyPreset Preset { get; set; }

        public static Difficulty Create()
        {
            return new Difficulty
            {
                Preset = Data.DifficultyPresets[Data.Global.DefaultDifficulty]
            };
        }
    }
}
