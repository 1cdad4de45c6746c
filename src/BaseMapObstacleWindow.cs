/*
 * Base for tabbed windows about a map obstacle. Subclasses add pages with AddInformationPage or
 * CreateCustomPage. Each call takes a tab panel from _panelsPool and registers its page by id, and
 * the first page added becomes current and visible. Clicking a tab goes to OnOpenPage, which shows
 * only the matching page, refreshes every tab and calls the OnPageChanged hook. OnDisable clears
 * the current page, unsubscribes and returns the tabs, hides and forgets the pages, and resets the
 * scroll.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public abstract class BaseMapObstacleWindow : MonoBehaviour, IProcessable
    {
        [SerializeField]
        private CommonButton _closeButton;  

        [SerializeField]
        private PortraitView _animatedPortraitView;
        
        [SerializeField]
        private GameObject _panelsParent;
        
        [SerializeField]
        private Pool _panelsPool;

        // info page
        [SerializeField]
        private TextMeshProUGUI _health;

        [SerializeField]
        private TextMeshProUGUI _armor;

        [SerializeField]
        private ScrollRect _scrollRect;

        // info page
        [SerializeField]
        private GameObject _informationPage;
        
        [SerializeField]
        private string _portraitId;

        [Inject]
        protected readonly Creatures _creatures;

        /// <summary>
        /// These fill in step, one entry each per CreateCustomPage, and both are emptied together
        /// in FreePanels.
        /// </summary>
        private List<ObstacleInteractionPagePanel> _panels = new();

        /// <summary>
        /// Keyed by page id. Dictionary.Add throws on a duplicate, so ids must be unique within one
        /// showing.
        /// </summary>
        private Dictionary<string, GameObject> _pages = new();

        /// <summary>
        /// Null or empty means no page has been added yet, in which case the next created page
        /// becomes current.
        /// </summary>
        protected string _currentPage;

        public void Process(out bool interruptProcessing)
        {
            // It starts as false, and the dungeon HUD's hotkey handling may set it through the
            // ref.
            interruptProcessing = false;
            UI.Get<DungeonHudScreen>().ProcessScreensHotkeyMap(ref interruptProcessing);
        }

        protected virtual void Awake()
        {
            _closeButton.OnClick += CloseButtonOnClick;
        }

        /// <summary>
        /// Invoking when page change.
        /// Override in child classes for what You want
        /// </summary>
        protected virtual void OnPageChanged()
        {
        }

        protected void AddInformationPage(MapObstacle mapObstacle)
        {
            var portraitRecord = Data.Portraits.GetRecord(_portraitId);
            // The as cast yields null if the record's descriptor is not a PortraitDescriptor.
            var portrait = portraitRecord.ContentDescriptor as PortraitDescriptor;
            _animatedPortraitView.SetPortrait(portrait);

            var health = mapObstacle.ObstacleHealth;
            // Written as current over max, for example "35/50".
            _health.text = $"{health.Health}/{health.MaxHealth}";
            _armor.text = health.Armor.ToString();

            CreateCustomPage("main", "ui.mapobject.infopage", _informationPage);
        }

        protected void CreateCustomPage(string id, string captionTag, GameObject page)
        {
            var panel = _panelsPool.Take().GetComponent<ObstacleInteractionPagePanel>();
            // FreePanels removes this handler before pooling the panel, so a reused panel never
            // calls OnOpenPage twice.
            panel.OnClicked += OnOpenPage;
            panel.gameObject.transform.SetParent(_panelsParent.transform, false);
            // Only the first page is activated here; later pages keep their current active state
            // until a tab is clicked.
            if (string.IsNullOrEmpty(_currentPage))
            {
                _currentPage = id;
                OnPageChanged();
                page.gameObject.SetActive(true);
            }

            // The tab is marked selected when its id matches the current page.
            panel.Initialize(id, captionTag, _currentPage.Equals(id));
            _panels.Add(panel);
            _pages.Add(id, page);
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
            // Reset so that the first page created on the next showing becomes current again.
            _currentPage = null;
            FreePanels();
            _scrollRect.normalizedPosition = Vector2.zero;
        }

        private void FreePanels()
        {
            foreach (var panel in _panels)
            {
                panel.OnClicked -= OnOpenPage;
                _panelsPool.Put(panel.gameObject, true);
            }
            
            _panels.Clear();

            foreach (var page in _pages)
            {
                page.Value.SetActive(false);
            }
            
            _pages.Clear();
        }

        protected void OnOpenPage(string obj)
        {
            // Each registered page is shown only if its key equals the clicked id, so exactly one
            // registered page stays visible when the id exists.
            _currentPage = obj;
            foreach (var page in _pages)
            {
                page.Value.SetActive(page.Key.Equals(obj));
            }
            foreach (var panels in _panels)
            {
                panels.RefreshCurrent(_currentPage);
            }

            // The hook runs after pages and tabs already reflect the new page.
            OnPageChanged();
        }

        private void CloseButtonOnClick(CommonButton arg1, int arg2)
        {
            UI.BackToDefault();
        }
    }
}
