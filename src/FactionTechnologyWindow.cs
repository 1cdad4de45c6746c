/*
 * Shows a faction's technology progress: the current level, experience towards the next level, and
 * a list of reward panels with one panel per tech level. Configure must run before the window is
 * enabled, because it stores the faction, fills the labels and builds the panels that OnEnable
 * then scrolls to and selects. Panels come from a pool and go back to it before every rebuild. The
 * faction reference is dropped again when the window is disabled.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space)]
    public class FactionTechnologyWindow : MonoBehaviour, IProcessable
    {
        public event Action OnManualCloseWindow = () => { };

        [SerializeField] private TextMeshProUGUI _factionName;
        [SerializeField] private TextMeshProUGUI _techLevel;
        [SerializeField] private TextMeshProUGUI _nextTechLevel;
        [SerializeField] private TextMeshProUGUI _exp;
        [SerializeField] private Image _expBar;
        [SerializeField] private GameObject _nextTechLevelBlock;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private CommonButton _closeButton;
        [SerializeField] private Transform _panelsRoot;
        [SerializeField] private Pool _panelsPool;

        [Inject] private readonly ItemsPrices _itemsPrices;
        [Inject] private readonly MagnumProgression _magnumProgression;

        private List<TechLevelRewardsPanel> _panels = new List<TechLevelRewardsPanel>();
        private Faction _faction;

        public void Process(out bool interruptProcessing)
        {
            UI.Get<FactionsScreen>().Process(out interruptProcessing);
        }

        public void Configure(Faction faction)
        {
            _faction = faction;
            _factionName.text = FormatHelper.ColorFirstLetter(Localization.Get($"faction.{faction.Id}.name"), Colors.White);
            _techLevel.text = faction.CurrentTechLevel.ToString();

            if (_magnumProgression.GetDepartment<ProxyCorpDepartment>().ProxyFactionId == faction.Id)
            {
                _factionName.text += " (" + Localization.Get("ui.label.magnum_proxy") + ")";
            }

            // At the top level there is no next threshold, so the bar is shown full and the
            // experience and next-level labels are hidden.
            if (faction.CurrentTechLevel == Data.Global.MaxTechLevel)
            {
                _expBar.fillAmount = 1;
                _exp.gameObject.SetActive(false);
                _nextTechLevelBlock.gameObject.SetActive(false);
            }
            else
            {
                Data.TechLevels.TryGetValue(faction.CurrentTechLevel, out var record);
                float expPercentage = faction.TechExp / record.ExperienceToLevelUp;
                _expBar.fillAmount = expPercentage;

                _exp.gameObject.SetActive(true);
                // Experience is floored for display and the threshold is coloured green; with
                // TechExp 37.8 and a threshold of 100 the label reads 37/100.
                _exp.text = $"{Mathf.Floor(faction.TechExp)}/{record.ExperienceToLevelUp.ToString().WrapInColor(Colors.Green)}";
                _nextTechLevelBlock.gameObject.SetActive(true);
                _nextTechLevel.text = (faction.CurrentTechLevel + 1).ToString();
                Localization.ActualizeFontAndSize(_exp, TextContext.None);
                Localization.ActualizeFontAndSize(_nextTechLevel, TextContext.LargeNumbers);
            }

            Localization.ActualizeFontAndSize(_techLevel, TextContext.LargeNumbers);
            Localization.ActualizeFontAndSize(_factionName, TextContext.WindowCaption);
            InitRewardPanels();
        }

        private void Awake()
        {
            _closeButton.OnClick += CloseButtonOnClick;
        }

        private void OnEnable()
        {
            _scrollRect.normalizedPosition = Vector2.up;
            // Selects the first reward panel, which exists only after Configure has built the
            // list.
            UI.Navigation.Select(_panels[0]);
        }

        private void OnDisable()
        {
            _faction = null;
        }

        private void CloseButtonOnClick(CommonButton arg1, int arg2)
        {
            OnManualCloseWindow();
        }

        private void InitRewardPanels()
        {
            // Panels from an earlier Configure go back to the pool first, so repeated calls do not
            // pile up duplicates.
            FreePanels();

            var totalWeight = GetTotalWeight();

            // Levels run from 1 to MaxTechLevel inclusive. With a maximum of 10 and a current
            // level of 4, panels 1 to 4 get true as the fourth argument and panels 5 to 10 get
            // false.
            for (int i = 1; i <= Data.Global.MaxTechLevel; i++)
            {
                var panel = AddPanel();
                panel.Initialize(_itemsPrices, _faction, i, i <= _faction.CurrentTechLevel, totalWeight);
            }
        }

        private void FreePanels()
        {
            foreach (var panel in _panels)
            {
                _panelsPool.Put(panel.gameObject, false);
            }

            _panels.Clear();
        }

        private float GetTotalWeight()
        {
            var totalWeight = 0f;
            var itemList = new List<ContentDropRecord>();

            // The drop lists use the lower of the faction's drop limit and its current level; for
            // example, a limit of 6 with current level 4 gives 4.
            var techLevelLimit = Mathf.Min(Data.FactionDrop.GetTechLevelLimit(_faction), _faction.CurrentTechLevel);

            itemList.AddRange(Data.FactionDrop.GetTradeItems(_faction, techLevelLimit, FactionDropCollection.TradeItemsFor.Chips));
            itemList.AddRange(Data.FactionDrop.GetTradeItems(_faction, techLevelLimit, FactionDropCollection.TradeItemsFor.Equipment));
            itemList.AddRange(Data.FactionDrop.GetTradeItems(_faction, techLevelLimit, FactionDropCollection.TradeItemsFor.Consumables));

            // The sum covers chips, equipment and consumables together, and every panel receives
            // it as a shared total.
            foreach (ContentDropRecord itemRecord in itemList)
            {
                totalWeight += itemRecord.Weight;
            }

            return totalWeight;
        }

        private TechLevelRewardsPanel AddPanel()
        {
            var panel = _panelsPool.Take().GetComponent<TechLevelRewardsPanel>();
            panel.transform.SetParent(_panelsRoot, false);
            // Moving each panel to the end keeps sibling order equal to level order, even when the
            // pool hands back reused objects.
            panel.transform.SetAsLastSibling();
            _panels.Add(panel);

            return panel;
        }
    }
}
