/*
 * Acts as the default HUD of the space game loop, with buttons for the starmap, ship and news line
 * and sub-panels for time, stations, bramfatura and a bramfatura counter. The injected
 * TravelMetadata drives what is visible. While travelling, the location windows are hidden and the
 * starmap and news buttons are disabled. On arrival, either the bramfatura window or the stations
 * window is initialized for the space object. Callers use RefreshUIOnDeparture and
 * RefreshUIOnArrival around a trip, and Update refreshes button state and navigation every frame.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space, false, false, IsDefault = true)]
    public class SpaceHudScreen : MonoBehaviour, IProcessable
    {
        [SerializeField] private CommonButton _starmapButton;
        [SerializeField] private CommonButton _shipButton;
        [SerializeField] private CommonButton _newsLineButton;
        [SerializeField] private ButtonHighlighter _starmapBtnHighlighter;

        [SubInject, SerializeField] private Newsline _newsline;
        [SubInject, SerializeField] private SubscribedQuestlinesBlock _questlines;
        [SubInject, SerializeField] private SpacemodeTimePanel _spacemodeTimePanel;
        [SubInject, SerializeField] private SpaceStationsWindow _spaceStationsWindow;
        [SubInject, SerializeField] private SpaceBramfaturaWindow _spaceBramfaturaWindow;
        [SubInject, SerializeField] private SpacemodeBramfaturaCounterPanel _spaceBramfaturaCounterPanel;

        [Inject]
        private readonly TravelMetadata _travelMetadata;

        public Newsline Newsline => _newsline;
        public SubscribedQuestlinesBlock Questlines => _questlines;
        public SpacemodeTimePanel TimePanel => _spacemodeTimePanel;
        public SpacemodeBramfaturaCounterPanel BramfaturaCounterPanel => _spaceBramfaturaCounterPanel;
        public SpaceStationsWindow SpaceStationsWindow => _spaceStationsWindow;
        public SpaceBramfaturaWindow SpaceBramfaturaWindow => _spaceBramfaturaWindow;
        public ButtonHighlighter StarmapBtnHighlighter => _starmapBtnHighlighter;

        public void RefreshUIOnDeparture()
        {
            SpaceStationsWindow.Hide();
            SpaceBramfaturaWindow.Hide();
        }

        public void RefreshUIOnArrival(string spaceObjectId)
        {
            // The branches mirror each other: inside a bramfatura, the bramfatura window and
            // counter panel replace the stations window, time panel and news line.
            if (_travelMetadata.IsInBramfatura)
            {
                SpaceBramfaturaWindow.Initialize(spaceObjectId);
                SpaceBramfaturaWindow.Show();

                TimePanel.Hide();
                BramfaturaCounterPanel.Show();
                Newsline.gameObject.SetActive(false);
            }
            else
            {
                SpaceStationsWindow.Initialize(spaceObjectId, true);
                SpaceStationsWindow.Show();

                TimePanel.Show();
                BramfaturaCounterPanel.Hide();
                Newsline.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Always sets interruptProcessing to true, so this screen stops further input processing
        /// even when no key matched. Menu is checked before Help and each handled key returns at
        /// once. The help screen falls back to this HUD.
        /// </summary>
        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = true;

            var inputController = SingletonMonoBehaviour<InputController>.Instance;
            if (inputController.IsKeyDown("Menu", "UI"))
            {
                UI.Chain<EscScreen>().HideAll().Show();
                return;
            }

            if (inputController.IsKeyDown("Help"))
            {
                UI.Chain<HelpScreen>().HideAll().Show().Fallback<SpaceHudScreen>();
                return;
            }
        }

        private void Awake()
        {
            _starmapButton.OnClick += StarmapButtonOnClick;
            _shipButton.OnClick += ShipButtonOnClick;
            _newsLineButton.OnClick += NewsLineButtonOnClick;
        }

        /// <summary>
        /// Start runs after Awake and before the first Update, so the time panel is initialized
        /// before ProcessUpdate is called on it.
        /// </summary>
        private void Start()
        {
            TimePanel.Initialize();
        }

        private void OnEnable()
        {
            // While travelling there is no current location, so both windows are hidden and
            // nothing is initialized.
            if (_travelMetadata.IsInTravel)
            {
                SpaceStationsWindow.Hide();
                SpaceBramfaturaWindow.Hide();
                return;
            }

            if (_travelMetadata.IsInBramfatura)
            {
                SpaceBramfaturaWindow.Initialize(_travelMetadata.CurrentSpaceObject);
                SpaceBramfaturaWindow.Show();
            }
            else
            {
                SpaceStationsWindow.Initialize(_travelMetadata.CurrentSpaceObject, true);
                SpaceStationsWindow.Show();
            }
        }

        private void NewsLineButtonOnClick(CommonButton obj, int clickCount)
        {
            if (_travelMetadata.IsInTravel)
                return;

            UI.Chain<FactionsScreen>().HideAll().Show();
        }

        private void ShipButtonOnClick(CommonButton obj, int clickCount)
        {
            // Unlike the starmap and news buttons, this opens even during travel; the ship
            // screen's focus is reset before showing.
            UI.Chain<SpaceshipScreen>().HideAll().Invoke(v => v.ResetFocus()).Show();
        }

        private void StarmapButtonOnClick(CommonButton obj, int clickCount)
        {
            if (_travelMetadata.IsInTravel)
                return;

            // Opens the starmap with the current space object preselected as the destination.
            UI.Chain<StarmapScreen>().HideAll().Show().Invoke(v =>
            {
                v.SelectDestination(_travelMetadata.CurrentSpaceObject);
            });
        }

        private void Update()
        {
            _spacemodeTimePanel.ProcessUpdate();

            var inTravel = _travelMetadata.IsInTravel;

            _starmapButton.SetInteractable(!inTravel);
            // The news button is disabled both in travel and inside a bramfatura, where the
            // arrival refresh also hides the news line.
            _newsLineButton.SetInteractable(!inTravel && !_travelMetadata.IsInBramfatura);

            // Transitions are rebuilt every frame so that Up from the news button reaches the news
            // line's current bottom navigable; no Up transition exists when there is none.
            _newsLineButton.ClearCustomTransitions();
            var newsLineNavigable = _newsline.GetBottomNavigable();

            if (newsLineNavigable != null)
            {
                _newsLineButton.AddCustomTransition(Direction.Up, newsLineNavigable);
            }
        }
    }
}
