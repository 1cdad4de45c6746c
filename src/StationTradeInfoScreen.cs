/*
 * Shows what a station's faction trades. Configure has to run before the screen is enabled,
 * because OnEnable reads the stored faction, station and creature tag to fill the caption,
 * portrait, description and the grid of items the station consumes. After the grid is filled, the
 * body text layout is rebuilt and the grid is placed under the text. Process hands hotkeys to
 * DungeonHudScreen, and OK returns to the default UI.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon, false, false)]
    public class StationTradeInfoScreen : MonoBehaviour, IProcessable
    {
        [SerializeField] private CommonButton _okButton;
        [SerializeField] private PortraitView _portrait;
        [SerializeField] private TextMeshProUGUI _caption;
        [SerializeField] private TextMeshProUGUI _body;
        [SerializeField] private RewardsGrid _rewardsGrid;
        [SerializeField] private ContentSizeFitter _textContentSizeFitter;
        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly PlayerCommandQueue _commandQueue;
        [Inject] private readonly TurnMetadata _turnMetadata;
        [Inject] private readonly TurnController _turnController;
        [Inject] private readonly ItemsPrices _itemsPrices;
        [Inject] private readonly GameCamera _gameCamera;

        private Faction           _faction;
        private Station           _station;
        private string            _creatureTag;

        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = false;
            UI.Get<DungeonHudScreen>().ProcessScreensHotkeyMap(ref interruptProcessing);
        }

        /// <summary>
        /// Only stores the values; nothing is shown until OnEnable reads them.
        /// </summary>
        public void Configure(Faction faction, Station station, string creatureTag)
        {
            _faction = faction;
            _station = station;
            _creatureTag = creatureTag;
        }

        private void Awake()
        {
            _okButton.OnClick += OkButtonOnOnClick;
        }

        private void OnEnable()
        {
           
            // The caption is the creature's localized name with its first letter coloured.
            _caption.text = FormatHelper.ColorFirstLetter(Localization.Get($"monster.{_creatureTag}.name"), Colors.White);

            _portrait.gameObject.SetActive(false);
            _portrait.SetPortrait(_faction.Portrait);
            _portrait.gameObject.SetActive(true);

            _body.text =  Localization.Get($"faction.{_faction.Id}.tradedesc");

            Localization.ActualizeFontAndSize(_caption, TextContext.WindowCaption);
            Localization.ActualizeFontAndSize(_body, TextContext.LongText);
            
            InitExchangeItems(_station.ConsumableItems);
            // The size fitter and the forced rebuild update the body's size first, so the height
            // read below is current.
            _textContentSizeFitter.SetLayoutVertical();
            
            RectTransform bodyRt = _body.transform as RectTransform;
            LayoutRebuilder.ForceRebuildLayoutImmediate(bodyRt);

            RectTransform rw = _rewardsGrid.transform as RectTransform;
            Vector2 pos      = rw.anchoredPosition;
            // The grid is placed below the text: y is -7 minus the body height, so a body 120 high
            // puts the grid at -127.
            pos.y                 = -7f - bodyRt.sizeDelta.y;
            rw.anchoredPosition   = pos;
        }

        /// <summary>
        /// Adds one icon per consumable entry, showing the float amount as text (2.5 shows as
        /// "2.5"), then closes the icon block once after the loop.
        /// </summary>
        private void InitExchangeItems(Dictionary<string, float> itemsToExchange)
        {
            foreach (KeyValuePair<string, float> itemPair in itemsToExchange)
            {
                string itemTag = itemPair.Key;
                _rewardsGrid.AddFactionRewardIcon(_itemsPrices, itemTag, itemPair.Value.ToString(), 
                    false, null);
            }
            _rewardsGrid.EndItemIconsBlock();
        }

        private void OkButtonOnOnClick(CommonButton obj, int clickCount)
        {
            UI.BackToDefault();
        }
    }
}
