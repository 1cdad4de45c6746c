/*
 * OnEnable destroys every child of the three row roots. It then instantiates one panel for each
 * faction, each mission and each priced item id, taken from the SpaceGameMode singleton. Update
 * adds up frame time. Once the total reaches the interval, it resets the timer and calls Refresh
 * on each faction panel under the factions root.
 */
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Developer window opened by the "sandbox" console command: one row per faction (with its
    /// stations on click), per running mission and per priced item. Rows are rebuilt each time the
    /// window opens; faction rows refresh twice a second, the other rows update themselves.
    /// </summary>
    [UIView(GameLoopGroup.Space)]
    public class SandboxDebugWindow : MonoBehaviour
    {
        /// <summary>
        /// Seconds between faction refreshes; at 60 frames per second that is about 30 frames.
        /// </summary>
        private const float FactionsRefreshInterval = 0.5f;

        [SerializeField] private CommonButton _closeButton;
        [SerializeField] private SandboxDebugFactionPanel _factionPanelPrefab;
        [SerializeField] private Transform _factionsRoot;
        [SerializeField] private SandboxDebugMissionPanel _missionPanelPrefab;
        [SerializeField] private Transform _missionsRoot;
        [SerializeField] private SandBoxDebugItemsPricesPanel _pricePanelPrefab;
        [SerializeField] private Transform _pricesRoot;

        private float _refreshTimer;

        private void Awake()
        {
            // Subscribed once in Awake rather than in OnEnable, so reopening the window does not
            // add a second handler.
            _closeButton.OnClick += (button, clickCount) => UI.Hide<SandboxDebugWindow>();
        }

        private void OnEnable()
        {
            var game = SingletonMonoBehaviour<SpaceGameMode>.Instance;
            Clear(_factionsRoot);
            Clear(_missionsRoot);
            Clear(_pricesRoot);

            foreach (var faction in game.Get<Factions>().Values)
            {
                Instantiate(_factionPanelPrefab, _factionsRoot, false).Initialize(faction);
            }

            foreach (var mission in game.Get<Missions>().Values)
            {
                Instantiate(_missionPanelPrefab, _missionsRoot, false).Initialize(mission);
            }

            foreach (var itemId in game.Get<ItemsPrices>().Prices.Keys)
            {
                Instantiate(_pricePanelPrefab, _pricesRoot, false).Initialize(itemId);
            }
        }

        private void Update()
        {
            _refreshTimer += Time.deltaTime;
            if (_refreshTimer < FactionsRefreshInterval)
            {
                return;
            }

            // The timer restarts at zero instead of subtracting the interval, so the time a long
            // frame runs past the interval is dropped.
            _refreshTimer = 0;
            foreach (var panel in _factionsRoot.GetComponentsInChildren<SandboxDebugFactionPanel>())
            {
                panel.Refresh();
            }
        }

        private static void Clear(Transform root)
        {
            // Walks backwards from the last child. Destroy takes effect at the end of the frame,
            // so the new rows sit beside the old ones until then.
            for (var i = root.childCount - 1; i >= 0; i--)
            {
                Destroy(root.GetChild(i).gameObject);
            }
        }
    }
}
