/*
 * Debug row for one faction: its icon tinted by player reputation, plus power, id, strategy,
 * station count, tech level and reputation. Refresh gathers the faction's stations from the space
 * game mode. Clicking toggles a nested list of station panels taken from a pool, which Refresh
 * rebuilds and sizes when shown. A click only flips the flag, so the change appears at the next
 * Refresh call.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class SandboxDebugFactionPanel : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Static scratch list shared by every faction panel; Refresh clears it at start and end so
        /// no panel sees another's stations.
        /// </summary>
        private static readonly List<Station> _stationsCache = new List<Station>();
        
        [SerializeField] private Image _factionIcon;
        [SerializeField] private TextMeshProUGUI _factionName;
        [SerializeField] private TextMeshProUGUI _details;
        [SerializeField] private LayoutElement _layoutElement;
        [SerializeField] private Transform _stationsRoot;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Pool _stationsPool;
        private Faction _faction;
        private bool _showStations;
        private List<SandboxDebugStationPanel> _stationPanels = new List<SandboxDebugStationPanel>();

        public Faction Faction => _faction;

        public void Initialize(Faction faction)
        {
            _faction = faction;

            _factionIcon.sprite = faction.Record.Descriptor.SmallIcon;
            // A faction without a small icon hides the image rather than drawing an empty sprite.
            _factionIcon.enabled = _factionIcon.sprite != null;
            UIHelper.SetNativeSizeX100(_factionIcon);

            _factionIcon.color = Colors.GetFactionColorByReputation(faction.PlayerReputation);

            Refresh();
        }

        public void Refresh()
        {
            _stationsCache.Clear();
            foreach (var station in SingletonMonoBehaviour<SpaceGameMode>.Instance.Get<Stations>().Values)
            {
                if (station.OwnerFactionId.Equals(_faction.Id))
                {
                    _stationsCache.Add(station);
                }
            }

            _factionName.text = string.Format(
                "(<color=#ffffff>{0}</color>)<color=#FFFEC1> {1}</color>",
                _faction.Power,
                _faction.Id);

            _details.text =
                string.Format(
                    "<color=#ffffff>{0}</color>   Stations:  <color=#ffffff>{1}</color>    TechLevel:  <color=#ffffff>{2}</color>   Reputation:  <color=#ffffff>{3:0.00}</color>",
                    _faction.CurrentStrategy,
                    _stationsCache.Count,
                    _faction.CurrentTechLevel,
                    _faction.PlayerReputation);

            _stationsRoot.gameObject.SetActive(_showStations);
            // Factions that own no stations are drawn at half opacity.
            _canvasGroup.alpha = _stationsCache.Count > 0 ? 1f : 0.5f;

            if (_showStations)
            {
                // Previous station panels go back to the pool before new ones are taken, so
                // repeated refreshes don't pile up panels.
                foreach (var stationPanel in _stationPanels)
                {
                    _stationsPool.Put(stationPanel.gameObject, true);
                }
                _stationPanels.Clear();

                foreach (var station in _stationsCache)
                {
                    var panel = _stationsPool.Take().GetComponent<SandboxDebugStationPanel>();
                    panel.transform.SetParent(_stationsRoot);
                    panel.Initialize(station);
                    _stationPanels.Add(panel);
                }

                // Row height grows by 14 units per station on top of a 22-unit header, so three
                // stations give 64; the collapsed row is 20.
                _layoutElement.preferredHeight = 22 + 14 * _stationsCache.Count;
            }
            else
            {
                _layoutElement.preferredHeight = 20;
            }

            _stationsCache.Clear();
        }


        public void OnPointerClick(PointerEventData eventData)
        {
            _showStations = !_showStations;
        }
    }
}
