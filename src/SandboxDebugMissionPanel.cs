/*
 * Debug row for one active mission, showing the beneficiary and victim faction icons, the mission
 * type and station, and a bar for how much of its lifetime has passed. Update refreshes the row
 * every frame and destroys it once the mission's expiry time is behind the current space time. The
 * capture button completes the mission as if the player did, through MissionSystem; the expire
 * button removes it. Both then destroy the row and refresh the space HUD for the current space
 * object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class SandboxDebugMissionPanel : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private Image _factionIcon;
        [SerializeField] private Image _victimIcon;
        [SerializeField] private Image _bar;
        [SerializeField] private TextMeshProUGUI _text1;
        [SerializeField] private TextMeshProUGUI _details;
        [SerializeField] private CommonButton _captureButton;
        [SerializeField] private CommonButton _expireButton;
        [SerializeField] private LayoutElement _layoutElement;
        [SerializeField] private Transform _stationsRoot;
        private Mission _mission;
        private bool _showExtendedBlock;

        void Awake()
        {
            _captureButton.OnClick += CaptureButtonOnClick;
            _expireButton.OnClick += ExpireButtonOnClick;
        }

        private void ExpireButtonOnClick(CommonButton obj, int clickCount)
        {
            var game = SingletonMonoBehaviour<SpaceGameMode>.Instance;
            // Missions are removed by station id, not by the mission object.
            MissionSystem.RemoveMission(game.Get<Missions>(), _mission.StationId);
            // Destroy takes effect at the end of the frame, so the HUD refresh below still runs
            // while this object is alive.
            Destroy(gameObject);
            UI.Get<SpaceHudScreen>().RefreshUIOnArrival(game.TravelMetadata.CurrentSpaceObject);
        }

        private void CaptureButtonOnClick(CommonButton obj, int clickCount)
        {
            var game = SingletonMonoBehaviour<SpaceGameMode>.Instance;
            var missions = game.Get<Missions>();
            var stations = game.Get<Stations>();
            var magnumCargo = game.Get<MagnumCargo>();
            var progression = game.Get<MagnumProgression>();
            var difficulty = game.Get<Difficulty>();
            var popData = game.Get<PopulationDebugData>();
            // Passes every space service the completion logic takes, plus the current space time.
            MissionSystem.MissionFinishedByPlayer(missions, stations, magnumCargo, progression, game.SpaceTime, popData, game.TravelMetadata, game.Get<Factions>(), game.Get<ItemsPrices>(), difficulty, _mission);
            
            Destroy(gameObject);
            UI.Get<SpaceHudScreen>().RefreshUIOnArrival(game.TravelMetadata.CurrentSpaceObject);
        }

        public void Initialize(Mission mission)
        {
            _mission = mission;
            var faction=  SingletonMonoBehaviour<SpaceGameMode>.Instance.Get<Factions>().Get(mission.BeneficiaryFactionId, true);            
            _factionIcon.sprite = faction.Record.Descriptor.SmallIcon;
            UIHelper.SetNativeSizeX100(_factionIcon);
            _factionIcon.color = Colors.GetFactionColorByReputation(faction.PlayerReputation);
            
            var victimFaction = SingletonMonoBehaviour<SpaceGameMode>.Instance.Get<Factions>().Get(mission.VictimFactionId, true);            
            _victimIcon.sprite = victimFaction.Record.Descriptor.SmallIcon;
            UIHelper.SetNativeSizeX100(_victimIcon);
            _victimIcon.color = Colors.GetFactionColorByReputation(victimFaction.PlayerReputation);

            Refresh();
        }

        void Update()
        {
            var spaceGameMode = SingletonMonoBehaviour<SpaceGameMode>.Instance;
            // Checked before Refresh, so an expired mission is never drawn again.
            if (_mission.ExpireTime < spaceGameMode.SpaceTime.Time)
            {
                Destroy(gameObject);
            }
            else
            {
                Refresh();
            }
        }

        private void Refresh()
        {
            var game = SingletonMonoBehaviour<SpaceGameMode>.Instance;
            _text1.text = string.Format(
                "<color=#FFFEC1> {0}</color> {1} {2} <color=#FFFEC1></color>",
                _mission.BeneficiaryFactionId,
                _mission.ProcMissionType,
                _mission.StationId);

            _details.text = string.Empty;

            _stationsRoot.gameObject.SetActive(_showExtendedBlock);
            if (!_showExtendedBlock)
            {
                _layoutElement.preferredHeight = 20;
            }

            // Fraction of the lifetime elapsed: a mission created at 0, expiring at 100 seconds
            // and now at 25 gives 0.25.
            double secondsMax = (_mission.ExpireTime - _mission.CreationTime).TotalSeconds;
            float currentSeconds = (float)((game.SpaceTime.Time - _mission.CreationTime).TotalSeconds / secondsMax);
            _bar.fillAmount = currentSeconds;
        }


        public void OnPointerClick(PointerEventData eventData)
        {
        }
    }
}
