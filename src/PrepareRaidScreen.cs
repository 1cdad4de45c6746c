/*
 * Drives the pre-launch panel where the player picks a mercenary, class, implants and equipment
 * before either a peaceful station visit or a mission. One of the two Configure overloads fills
 * the caption, objectives and details text and clears the selected mercenary. SelectMercenary then
 * stores a choice, and RefreshMercenary redraws the mercenary widgets from it. OnEnable runs that
 * refresh and gates the start button each time the panel is shown. Text changes raise a flag that
 * LateUpdate consumes once to resize the scrollable blocks after layout. Button handlers pass
 * control to other screens through UI chains, and the swap buttons reconfigure the panel for the
 * opposite side of the same station's mission.
 */
using System;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space, false)]
    public class PrepareRaidScreen : MonoBehaviour
    {
        /// <summary>
        /// Mercenary chosen for the operation; null until one is picked, and reset to null by both
        /// Configure overloads.
        /// </summary>
        private Mercenary _mercenary;

        /// <summary>
        /// Station for a peaceful visit, Mission for an operation; decides whether StoryMissionId
        /// can return an id and whether starting with an empty inventory asks for confirmation.
        /// </summary>
        private ShowMode _showMode;
        /// <summary>
        /// True when the shown mission is the one fetched by the swap-to-defense button; passed on
        /// to the briefing.
        /// </summary>
        private bool _isReversedMission = false;
        /// <summary>
        /// Set in both modes: directly for a visit, or looked up from the mission's station id.
        /// </summary>
        private Station _station;
        /// <summary>
        /// Null in station mode, and the briefing receives it that way.
        /// </summary>
        private Mission _mission;
        /// <summary>
        /// True when a story mission requires items the selected mercenary lacks; cleared at each
        /// refresh and read by OnEnable to keep the start button disabled.
        /// </summary>
        private bool _itemsRequirementBlock;

        public ButtonHighlighter[] TutorialHighlights => _tutorialHighlights;

        public string StoryMissionId
        {
            get
            {
                // Returns null for station visits, for an unset mission and for procedural
                // missions, so only a shown story mission yields its id.
                if (_showMode != ShowMode.Mission || _mission == null || !_mission.IsStoryMission)
                {
                    return null;
                }

                return _mission.StoryId;
            }
        }

        [SerializeField]
        private TextMeshProUGUI _windowCaption;

        [SerializeField]
        private GameObject _peaceVisitBlock;

        [SerializeField]
        private GameObject _missionBlock;

        [SerializeField]
        private FactionFlagIcon _factionPeaceVisitIcon;

        [SerializeField]
        private FactionVersusIcon _factionVersusIcon;

        [SerializeField]
        private TextMeshProUGUI _storyMissionName;

        [SerializeField]
        private TextMeshProUGUI _procMissionName;

        [SerializeField]
        private TextMeshProUGUI _procMissionType;

        [SerializeField]
        private TextMeshProUGUI _objectivesText;

        [SerializeField]
        private TextMeshProUGUI _detailsText;

        [SerializeField]
        private ScrollRect _scrollRect;

        [SerializeField]
        private CommonScrollBar _scrollBar;

        [SerializeField]
        private CommonButton _startOperationButton;

        [SerializeField]
        private CommonButton _backButton;

        [SerializeField]
        private CommonButton _swapSideToDefenseButton;

        [SerializeField]
        private CommonButton _swapSideToAttackButton;

        [SerializeField]
        private CreatureUIIcon _creatureIcon;

        [SerializeField]
        private ButtonHighlighter[] _tutorialHighlights;

        [SerializeField]
        private GameObject _rankUnblocked;

        [SerializeField]
        private GameObject _rankBlocked;

        [SerializeField]
        private Image _rankIcon;

        [SerializeField]
        private Image _classIcon;

        [SerializeField]
        private Image _equipmentIcon;

        [SerializeField]
        private GameObject _implantsUnblocked;

        [SerializeField]
        private GameObject _implantsBlocked;

        [SerializeField]
        private CommonButton _selectImplantsButton;

        [SerializeField]
        private GameObject _skullBlocked;

       

        [SerializeField]
        private PerkSlot _ultimateSlot;

        [SerializeField]
        private CommonButton _selectMercButton;

        [SerializeField]
        private MercenaryTooltipHandler _mercenaryTooltipHandler;

        [SerializeField]
        private RankTooltipHandler _rankTooltipHandler;

        [SerializeField]
        private GameObject _mercBlocked;

        [SerializeField]
        private CommonButton _mercUnblockedButton;

        [SerializeField]
        private Image _mercUnblockedIcon;

        [SerializeField]
        private TextMeshProUGUI _mercNameLabel;

        [SerializeField]
        private CommonButton _selectClassButton;

        [SerializeField]
        private GameObject _selectClassButtonBlocked;

        [SerializeField]
        private TextMeshProUGUI _classLabel;

        [SerializeField]
        private CommonButton _selectEquipmentButton;

        [SerializeField]
        private GameObject _selectEquipmentButtonBlocked;

        [SerializeField]
        private TextMeshProUGUI _equipmentLabel;



        [Inject] private readonly Stations _stations;
        [Inject] private readonly Factions _factions;
        [Inject] private readonly Missions _missions;
        [Inject] private readonly TravelMetadata _travelMetadata;

        /// <summary>
        /// Raised whenever text or visibility changes so that LateUpdate resizes the text blocks
        /// once, after the new text is laid out, instead of on every change.
        /// </summary>
        private bool _deferredHeightUpdate;

        [SerializeField] private LayoutElement _detailsBlockLayout;
        [SerializeField] private LayoutElement _descBlockLayout;

        /// <summary>
        /// Shown beside a yellow prompt label when class or equipment is missing; the second sprite
        /// marks a non-empty inventory.
        /// </summary>
        [SerializeField] private Sprite _plusSprite;
        [SerializeField] private Sprite _fullEquipmentSprite;

        /// <summary>
        /// Only stores the choice; nothing is redrawn until RefreshMercenary runs, which OnEnable
        /// does each time the panel is shown.
        /// </summary>
        public void SelectMercenary(Mercenary mercenary)
        {
            _mercenary = mercenary;
        }

        /// <summary>
        /// Switches each widget pair between its blocked and unblocked variant depending on whether
        /// a mercenary is set, then fills labels and icons from the mercenary's creature data.
        /// </summary>
        public void RefreshMercenary()
        {
            // Reset first so that a previous mercenary's missing items cannot block the start
            // button; only a story mission sets it again below.
            _itemsRequirementBlock = false;
            var mercenarySelected = _mercenary != null;

            _selectMercButton.gameObject.SetActive(!mercenarySelected);
            _rankBlocked.gameObject.SetActive(!mercenarySelected);
            _rankUnblocked.gameObject.SetActive(mercenarySelected);

            _selectImplantsButton.gameObject.SetActive(mercenarySelected);
            _implantsBlocked.gameObject.SetActive(!mercenarySelected);
            _implantsUnblocked.gameObject.SetActive(mercenarySelected);

            _selectClassButton.gameObject.SetActive(mercenarySelected);
            _selectClassButtonBlocked.gameObject.SetActive(!mercenarySelected);

            _selectEquipmentButton.gameObject.SetActive(mercenarySelected);
            _selectEquipmentButtonBlocked.gameObject.SetActive(!mercenarySelected);

            _mercBlocked.gameObject.SetActive(!mercenarySelected);
            _mercUnblockedButton.gameObject.SetActive(mercenarySelected);
            _classLabel.gameObject.SetActive(mercenarySelected);
            _equipmentLabel.gameObject.SetActive(mercenarySelected);

            // The skull placeholder and the ultimate slot are mutually exclusive. Short-circuiting
            // keeps CreatureData from being read when no mercenary is set.
            _skullBlocked.gameObject.SetActive(!mercenarySelected || !_mercenary.CreatureData.HasUltimate);
            _ultimateSlot.gameObject.SetActive(mercenarySelected && _mercenary.CreatureData.HasUltimate);

            _creatureIcon.gameObject.SetActive(mercenarySelected);

            if (mercenarySelected)
            {
                if (_mission != null && _mission.IsStoryMission)
                {
                    // Procedural missions and station visits never check items, so the flag stays
                    // false for them.
                    CheckRequiredItems();
                }

                _creatureIcon.Initialize(_mercenary);

                if (_mercenary.CreatureData.HasUltimate)
                {
                    // Fills the slot with the ultimate perk, its perk record and index 0.
                    _ultimateSlot.Initialize(_mercenary, _mercenary.CreatureData.UltimatePerk,
                        Data.Perks.GetRecord(_mercenary.CreatureData.UltimatePerk.PerkId, true), 0);
                }

                // An empty inventory shows a yellow prompt with the plus sprite; otherwise the
                // label shows the total carried weight in green.
                if (_mercenary.CreatureData.Inventory.Empty)
                {
                    _equipmentLabel.text = Localization.Get("ui.caption.selectequipment");
                    _equipmentLabel.color = Colors.Yellow;
                    _equipmentIcon.sprite = _plusSprite;
                    _equipmentIcon.SetNativeSize();
                }
                else
                {
                    // The localized caption is lowercased, then its first letter is uppercased
                    // before the formatted weight is appended.
                    _equipmentLabel.text = $"{FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.caption.equipmentweight").ToLower())} {FormatHelper.ToWeight(_mercenary.CreatureData.GetItemsWeight())}";
                    _equipmentLabel.color = Colors.AltGreen;
                    _equipmentIcon.sprite = _fullEquipmentSprite;
                    _equipmentIcon.SetNativeSize();
                }

                _mercNameLabel.text = Localization.Get($"spec.{_mercenary.ProfileId}.name");
                _mercNameLabel.color = Colors.AltGreen;
                // The mercenary icon comes from the first perk's descriptor, so the mercenary is
                // expected to carry at least one perk.
                _mercUnblockedIcon.sprite =
                    (Data.Perks.GetRecord(_mercenary.CreatureData.Perks[0].PerkId, true).ContentDescriptor as
                        PerkDescriptor).Icon;
                
                _rankTooltipHandler.Initialize(_mercenary);
                _mercenaryTooltipHandler.Initialize(_mercenary,
                    Data.MercenaryProfiles.GetRecord(_mercenary.ProfileId, true));

                
                // With no class yet, a yellow prompt and the plus sprite are shown; with a class,
                // its localized name and the small icon from the class record are shown.
                if (string.IsNullOrEmpty(_mercenary?.MercClassId))
                {
                    _classLabel.text = Localization.Get("ui.caption.selectclass");
                    _classLabel.color = Colors.Yellow;
                    _classIcon.sprite = _plusSprite;
                    _classIcon.SetNativeSize();
                }
                else
                {
                    _classLabel.text = Localization.Get($"class.{_mercenary.MercClassId}.name");
                    _classLabel.color = Colors.AltGreen;
                    _classIcon.sprite =
                        (Data.MercenaryClasses.GetRecord(_mercenary.MercClassId, true).ContentDescriptor as
                            MercenaryClassDescriptor).SmallIcon;
                    _classIcon.SetNativeSizeX100();
                }
                
                if (_mercenary != null)
                {
                    // The rank icon comes from the descriptor of the mercenary's rank perk.
                    var perkDescriptor =
                        Data.Perks.GetRecord(_mercenary.CreatureData.RankPerk.PerkId, true).ContentDescriptor as
                            PerkDescriptor;
                    _rankIcon.sprite = perkDescriptor.Icon;
                    _rankIcon.SetNativeSizeX100();
                }
            }
            else
            {
                _mercNameLabel.text = Localization.Get($"ui.caption.selectmerc");
                _mercNameLabel.color = Colors.Yellow;
            }

            // Fonts are re-applied for the current language after the labels change, in both
            // branches.
            Localization.ActualizeFontAndSize(_mercNameLabel);
            Localization.ActualizeFontAndSize(_classLabel);
            Localization.ActualizeFontAndSize(_equipmentLabel);
        }

        /// <summary>
        /// Switches the panel to a peaceful station visit. Any selected mercenary is dropped, so a
        /// caller that wants to keep one must call SelectMercenary afterwards.
        /// </summary>
        public void Configure(Station station)
        {
            SelectMercenary(null);

            _peaceVisitBlock.SetActive(true);
            _missionBlock.SetActive(false);

            _showMode = ShowMode.Station;
            _station = station;
            _isReversedMission = false;
            _mission = null;
            _windowCaption.text =
                FormatHelper.ColorFirstLetter(Localization.Get($"station.{_station.Id}.name"), Colors.White);

            _objectivesText.text = Localization.Get($"ui.raidscreen.peacefulstationvisit");
            _startOperationButton.ChangeLabel("ui.caption.visitstation");

            var detailsText = FormatHelper.ConvertBrToNewLine(Localization.Get($"station.{_station.Id}.desc"));

            // The colored caption is prefixed to the station description with a single space.
            var additionalText = FormatHelper.WrapInColor(Localization.Get($"ui.label.additional"), "FFFEC1");
            _detailsText.text = additionalText + " " + detailsText;

            var faction = _factions.Get(_station.OwnerFactionId);
            _factionPeaceVisitIcon.Initialize(faction, true, FactionFlagIcon.FactionContext.StationOwner);

            // A normalized position of (0, 1) scrolls the content back to the top.
            _scrollRect.normalizedPosition = Vector2.up;

            Localization.ActualizeFontAndSize(_objectivesText, TextContext.LongText);
            Localization.ActualizeFontAndSize(_detailsText, TextContext.LongText);
            Localization.ActualizeFontAndSize(_windowCaption, TextContext.WindowCaption);

            _deferredHeightUpdate = true;
        }

        /// <summary>
        /// Switches the panel to a mission; isReversed marks the defending side and is carried to
        /// the briefing. Like the station overload, it clears the selected mercenary.
        /// </summary>
        public void Configure(Mission mission, bool isReversed = false)
        {
            SelectMercenary(null);

            _peaceVisitBlock.SetActive(false);
            _missionBlock.SetActive(true);

            _showMode = ShowMode.Mission;
            _isReversedMission = isReversed;
            _mission = mission;
            _station = _stations.Get(mission.StationId);
            // Bramfatura invasions take their caption from the current space object instead of the
            // station.
            if (mission.ProcMissionType == ProceduralMissionType.BramfaturaInvasion)
            {
                _windowCaption.text =
                    FormatHelper.ColorFirstLetter(
                        Localization.Get($"spaceobject.{_travelMetadata.CurrentSpaceObject}.bramfatura.name"),
                        Colors.White);
            }
            else
            {
                _windowCaption.text =
                    FormatHelper.ColorFirstLetter(Localization.Get($"station.{_station.Id}.name"), Colors.White);
            }

            // Story missions and the two special procedural types use the single name label and
            // hide both swap buttons. Other procedural missions show both name and type and offer
            // the swap to defense.
            if (_mission.IsStoryMission)
            {
                _swapSideToDefenseButton.gameObject.SetActive(false);
                _swapSideToAttackButton.gameObject.SetActive(false);
                _storyMissionName.gameObject.SetActive(true);
                _procMissionName.gameObject.SetActive(false);
                _procMissionType.gameObject.SetActive(false);
                _storyMissionName.text = MissionSystem.GetMissionName(_factions, _mission);
            }
            else if (_mission.ProcMissionType == ProceduralMissionType.CEOElimination ||
                     _mission.ProcMissionType == ProceduralMissionType.BramfaturaInvasion)
            {
                _swapSideToDefenseButton.gameObject.SetActive(false);
                _swapSideToAttackButton.gameObject.SetActive(false);
                _storyMissionName.gameObject.SetActive(true);
                _procMissionName.gameObject.SetActive(false);
                _procMissionType.gameObject.SetActive(false);
                _storyMissionName.text = Localization.Get($"missiontype.{mission.ProcMissionType}.name");
            }
            else
            {
                _swapSideToDefenseButton.gameObject.SetActive(true);
                _swapSideToAttackButton.gameObject.SetActive(false);
                _storyMissionName.gameObject.SetActive(false);
                _procMissionName.gameObject.SetActive(true);
                _procMissionType.gameObject.SetActive(true);
                _procMissionName.text = MissionSystem.GetMissionName(_factions, _mission);
                _procMissionType.text = Localization.Get($"missiontype.{mission.ProcMissionType}.name");
            }

            _factionVersusIcon.Initialize(_factions, mission);

            // Placeholders in the details text are filled for every mission, while the objectives
            // text gets them only for procedural missions.
            var baseDetailsText = FormatHelper.ConvertBrToNewLine(Localization.Get($"mission.{_mission.StoryId}.details"));
            baseDetailsText = baseDetailsText.Replace("%STATION_NAME%", Localization.Get($"station.{_station.Id}.name"));
            baseDetailsText = baseDetailsText.Replace("%BENEFICIARY_NAME%", Localization.Get($"faction.{_mission.BeneficiaryFactionId}.name"));
            baseDetailsText = baseDetailsText.Replace("%VICTIM_NAME%", Localization.Get($"faction.{_mission.VictimFactionId}.name"));
            
            if (_mission.IsStoryMission)
            {
                _objectivesText.text = FormatHelper.ConvertBrToNewLine(Localization.Get($"mission.{_mission.StoryId}.desc"));
            }
            else
            {
                var baseObjectivesText = FormatHelper.ConvertBrToNewLine(Localization.Get($"mission.{_mission.StoryId}.desc"));
                baseObjectivesText = baseObjectivesText.Replace("%STATION_NAME%", Localization.Get($"station.{_station.Id}.name"));
                baseObjectivesText = baseObjectivesText.Replace("%BENEFICIARY_NAME%", Localization.Get($"faction.{_mission.BeneficiaryFactionId}.name"));
                baseObjectivesText = baseObjectivesText.Replace("%VICTIM_NAME%", Localization.Get($"faction.{_mission.VictimFactionId}.name"));
                // These types show their description alone; every other procedural type also names
                // its target location.
                if (_mission.ProcMissionType == ProceduralMissionType.Defense
                    || _mission.ProcMissionType == ProceduralMissionType.RaiderCapture
                    || _mission.ProcMissionType == ProceduralMissionType.Infiltration
                    || _mission.ProcMissionType == ProceduralMissionType.Control
                    || _mission.ProcMissionType == ProceduralMissionType.Espionage
                    || _mission.ProcMissionType == ProceduralMissionType.Robbery
                    || _mission.ProcMissionType == ProceduralMissionType.Security 
                    || _mission.ProcMissionType == ProceduralMissionType.BramfaturaInvasion)
                {
                    _objectivesText.text = baseObjectivesText;
                }
                else
                {
                    // The target is the entry before the last in the mission's location plans. For
                    // example, with plans A, B, C, Take(2) yields A, B, and the key of B is used.
                    var targetStageId = mission.LocationPlans.Take(mission.LocationPlans.Count - 1).LastOrDefault().Key;
                    var targetLocation = _mission.WorldStructure.GetLocation(targetStageId);
                    var targetLocationName = Localization.Get(
                        $"mission.{mission.StagesNameId}.{targetLocation.CustomID}.name");

                    var objectiveText = Localization.Get($"mission.target_stage_sentence1");

                    // Adds a blank line, then the target sentence with the location name in white
                    // and a closing period.
                    _objectivesText.text = baseObjectivesText + Environment.NewLine + Environment.NewLine
                                                              + objectiveText + " "
                                                              + FormatHelper.WrapInColor(targetLocationName,
                                                                  Colors.White) + ".";
                }
            }

            var detailsText = FormatHelper.ConvertBrToNewLine(Localization.Get($"station.{_station.Id}.desc"));

            var additionalText = FormatHelper.WrapInColor(Localization.Get($"ui.label.additional"), "FFFEC1");
            // Mission details come first, then a blank line and the colored station description.
            _detailsText.text = baseDetailsText + Environment.NewLine + Environment.NewLine + additionalText + " " + detailsText;

            _startOperationButton.ChangeLabel("ui.caption.startoperation");
            _scrollRect.normalizedPosition = Vector2.up;
            Localization.ActualizeFontAndSize(_objectivesText, TextContext.LongText);
            Localization.ActualizeFontAndSize(_detailsText, TextContext.LongText);
            Localization.ActualizeFontAndSize(_windowCaption, TextContext.WindowCaption);
            Localization.ActualizeFontAndSize(_procMissionName, TextContext.WindowCaption);
            Localization.ActualizeFontAndSize(_storyMissionName, TextContext.WindowCaption);
            Localization.ActualizeFontAndSize(_procMissionType);

            _deferredHeightUpdate = true;
        }

        /// <summary>
        /// Sets _itemsRequirementBlock when the mercenary carries none of at least one required
        /// item. With requirements X and Y and no Y carried, the loop stops at Y and the block is
        /// set. An empty requirement list leaves the block clear.
        /// </summary>
        private void CheckRequiredItems()
        {
            var record = Data.StoryMissions.GetRecord(_mission.StoryId, true);
            var end = true;

            foreach (var item in record.ItemsRequirement)
            {
                if (_mercenary.CreatureData.Inventory.GetSpecificItemCount(item) == 0)
                {
                    end = false;
                    break;
                }
            }

            _itemsRequirementBlock = !end;
        }


        /// <summary>
        /// Copies the laid-out text height plus a fixed 22 into both the block's preferred height
        /// and its rect height, so a text 300 high gives 322. The text must already be rebuilt,
        /// which LateUpdate does first.
        /// </summary>
        private void RefreshDetailsBlockHeight()
        {
            var offset = 22;
            var height = _detailsText.rectTransform.sizeDelta.y;
            var rtDetails = _detailsBlockLayout.transform as RectTransform;
            _detailsBlockLayout.preferredHeight = height + offset;
            rtDetails.sizeDelta = new Vector2(rtDetails.sizeDelta.x, _detailsBlockLayout.preferredHeight);
        }

        /// <summary>
        /// Works like the details block with an offset of 42, so a text 300 high gives 342.
        /// </summary>
        private void RefreshDescBlockHeight()
        {
            var offset = 42;
            var height = _objectivesText.rectTransform.sizeDelta.y;
            var rtDesc = _descBlockLayout.transform as RectTransform;
            _descBlockLayout.preferredHeight = height + offset;
            rtDesc.sizeDelta = new Vector2(rtDesc.sizeDelta.x, _descBlockLayout.preferredHeight);
        }

        private void RefreshStartOperationButton(bool active)
        {
            _startOperationButton.SetInteractable(active);
        }

        /// <summary>
        /// Set by whichever Configure overload ran last.
        /// </summary>
        private enum ShowMode
        {
            Station,
            Mission
        }


        /// <summary>
        /// Handlers are attached once here; attaching them in OnEnable would add a duplicate each
        /// time the panel is shown.
        /// </summary>
        private void Awake()
        {
            _startOperationButton.OnClick += StartOperationButtonOnOnClick;
            _backButton.OnClick += BackButtonOnOnClick;
            _selectMercButton.OnClick += SelectMercButtonOnOnClick;
            _mercUnblockedButton.OnClick += MercUnblockedButtonOnOnClick;
            _selectImplantsButton.OnClick += SelectImplantsButtonOnOnClick;
            _selectClassButton.OnClick += SelectClassButtonOnOnClick;
            _selectEquipmentButton.OnClick += SelectEquipmentButtonOnOnClick;
            _swapSideToDefenseButton.OnClick += SwapSideToDefenseButtonOnClick;
            _swapSideToAttackButton.OnClick += SwapSideToAttackButtonOnClick;
        }

        private void OnEnable()
        {
            RefreshMercenary();
            // Start is allowed only with a mercenary that has a class and, for story missions,
            // every required item.
            RefreshStartOperationButton(_mercenary != null && !string.IsNullOrEmpty(_mercenary.MercClassId) &&
                                        _itemsRequirementBlock == false);

            // Focus goes to the first unfinished step: mercenary first, then class, otherwise
            // equipment.
            if (_mercenary == null)
            {
                UI.Navigation.Select(_selectMercButton);
            }
            else if (string.IsNullOrEmpty(_mercenary.MercClassId))
            {
                UI.Navigation.Select(_selectClassButton);
            }
            else
            {
                UI.Navigation.Select(_selectEquipmentButton);
            }

            // Heights are recomputed in the next LateUpdate each time the panel is shown.
            _deferredHeightUpdate = true;
        }

        private void LateUpdate()
        {
            // The flag is cleared first so the work runs once per request. Order matters: the text
            // rects are rebuilt so their heights are current, those heights are copied into the
            // blocks, and the scroll content is rebuilt last to take the new block sizes.
            if (_deferredHeightUpdate)
            {
                _deferredHeightUpdate = false;
                LayoutRebuilder.ForceRebuildLayoutImmediate(_objectivesText.transform as RectTransform);
                LayoutRebuilder.ForceRebuildLayoutImmediate(_detailsText.transform as RectTransform);
                RefreshDetailsBlockHeight();
                RefreshDescBlockHeight();
                LayoutRebuilder.ForceRebuildLayoutImmediate(_scrollRect.content.transform as RectTransform);
            }
        }

        private void StartOperationButtonOnOnClick(CommonButton obj, int clickCount)
        {
            // An empty inventory on a mission asks for confirmation first, while station visits go
            // straight through. _mercenary is read without a null check; OnEnable enables this
            // button only when a mercenary is selected.
            if (_mercenary.CreatureData.Inventory.Empty && _showMode != ShowMode.Station)
            {
                UI.Chain<ConfirmDialogWindow>()
                    .Invoke(v => v.Configure(ConfirmStartMissionDialog, "ui.dialog.no_items_raidstart", true))
                    .Show();
                return;
            }

            // For a station visit _mission is null and only the station identifies the
            // destination.
            UI.Chain<BriefingScreen>().Invoke(v => v.Configure(_mission, _station, _mercenary, _isReversedMission))
                .Show();
        }

        /// <summary>
        /// Any answer other than Yes leaves the panel as it is.
        /// </summary>
        private void ConfirmStartMissionDialog(ConfirmDialogWindow.Option obj)
        {
            if (obj == ConfirmDialogWindow.Option.Yes)
            {
                UI.Chain<BriefingScreen>().Invoke(v => v.Configure(_mission, _station, _mercenary, _isReversedMission))
                    .HideAll()
                    .Show();
            }
        }

        /// <summary>
        /// The selection screen reports the pick through MercenariesScreenMercSelected.
        /// </summary>
        private void SelectMercButtonOnOnClick(CommonButton obj, int clickCount)
        {
            UI.Chain<SelectMercenaryScreen>()
                .Invoke(v => v.Configure(SelectMercenaryScreen.Filter.SelectForMission, MercenariesScreenMercSelected))
                .HideAll()
                .Show()
                .Fallback<PrepareRaidScreen>();
        }

        private void SelectImplantsButtonOnOnClick(CommonButton obj, int clickCount)
        {
            UI.Chain<AugmentationScreen>().Invoke(v => v.Configure(_mercenary)).HideAll().Show()
                .Fallback<PrepareRaidScreen>();
        }

        /// <summary>
        /// Stores the pick and navigates back; the widgets are redrawn by RefreshMercenary, which
        /// OnEnable calls.
        /// </summary>
        private void MercenariesScreenMercSelected(Mercenary merc)
        {
            SelectMercenary(merc);
            UI.Back(false);
        }

        /// <summary>
        /// Same flow as the select button, used to replace an already chosen mercenary.
        /// </summary>
        private void MercUnblockedButtonOnOnClick(CommonButton obj, int clickCount)
        {
            UI.Chain<SelectMercenaryScreen>()
                .Invoke(v => v.Configure(SelectMercenaryScreen.Filter.SelectForMission, MercenariesScreenMercSelected))
                .HideAll()
                .Show()
                .Fallback<PrepareRaidScreen>();
        }

        private void SelectClassButtonOnOnClick(CommonButton obj, int clickCount)
        {
            UI.Chain<SelectClassScreen>().HideAll().Invoke(v => v.Configure(_mercenary)).Show()
                .Fallback<PrepareRaidScreen>();
        }

        private void SelectEquipmentButtonOnOnClick(CommonButton obj, int clickCount)
        {
            UI.Chain<ArsenalScreen>().Invoke(v => v.Configure(_mercenary, true)).HideAll().Show()
                .Fallback<PrepareRaidScreen>();
        }

        /// <summary>
        /// Loads the station's reversed mission and reconfigures the panel for it. Configure clears
        /// the mercenary, so it is saved first, then restored and redrawn. The swap buttons are
        /// flipped afterwards because Configure's procedural branch always shows the defense
        /// button.
        /// </summary>
        private void SwapSideToDefenseButtonOnClick(CommonButton arg1, int arg2)
        {
            var newMission = _missions.Get(_mission.StationId, true);
            var merc = _mercenary;
            Configure(newMission, true);
            SelectMercenary(merc);
            RefreshMercenary();
            _swapSideToDefenseButton.gameObject.SetActive(false);
            _swapSideToAttackButton.gameObject.SetActive(true);
        }


        /// <summary>
        /// Mirrors the defense swap: it fetches the station's non-reversed mission and turns the
        /// defense button back on.
        /// </summary>
        private void SwapSideToAttackButtonOnClick(CommonButton arg1, int arg2)
        {
            var newMission = _missions.Get(_mission.StationId, false);
            var merc = _mercenary;
            Configure(newMission);
            SelectMercenary(merc);
            RefreshMercenary();
            _swapSideToDefenseButton.gameObject.SetActive(true);
            _swapSideToAttackButton.gameObject.SetActive(false);
        }

        private void BackButtonOnOnClick(CommonButton obj, int clickCount)
        {
            UI.BackToDefault();
        }
    }
}
