/*
 * Fills a mission's versus badge. It shows the beneficiary and victim faction flags, looked up by
 * the mission's faction ids, and a mission-type icon. Story missions use the serialized story
 * sprite; all other missions take the VersusSprite from the procedural mission data for their
 * type.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class FactionVersusIcon : MonoBehaviour
    {
        [SerializeField] private Image _missionTypeIcon;

        [SerializeField] private bool _useBigIcons;
        [SerializeField] private Sprite _story;

        [SerializeField] private FactionFlagIcon _beneficiaryFlag;
        [SerializeField] private FactionFlagIcon _victimFlag;

        public void Initialize(Factions factions, Mission mission)
        {
            Faction faction = factions.Get(mission.BeneficiaryFactionId, true);
            Faction faction2 = factions.Get(mission.VictimFactionId, true);
            _beneficiaryFlag.Initialize(faction, _useBigIcons, FactionFlagIcon.FactionContext.Beneficiary);
            _victimFlag.Initialize(faction2, _useBigIcons, FactionFlagIcon.FactionContext.Victim);

            if (mission.IsStoryMission)
            {
                _missionTypeIcon.sprite = _story;
                // The early return keeps the procedural mission lookup below for non-story
                // missions only.
                return;
            }

            ProcMissionDescriptor contentDescriptor = Data.ProcMissions.Get(mission.ProcMissionType).ContentDescriptor;
            _missionTypeIcon.sprite = contentDescriptor.VersusSprite;
        }
    }
}
