/*
 * Plain result of leaving space mode: whether to exit to the main menu, or which location,
 * mercenary profile, spawn index, reversed flag and transition type to use next. ToString prints
 * every field.
 */
using System;
using MELLAFEN;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MELLAFEN
{
    public class SpaceModeFinishedData
    {
        public bool ExitToMainMenu;

        public string locationId;

        public string mercProfileId;

        /// <summary>
        /// Defaults to 1 unless the creator sets it.
        /// </summary>
        public int spawnIndex = 1;

        public bool ReversedMission;

        public TransitionType transitionType;

        public override string ToString()
        {
            return
                $"ExitToMainMenu: {ExitToMainMenu}, locationId: {locationId}, mercProfileId: {mercProfileId}, spawnIndex: {spawnIndex}, ReversedMission: {ReversedMission}, transitionType: {transitionType}";
        }
    }
}
