/*
 * Shows the dungeon map in a scrollable view and keeps it within bounds. It also moves a tile
 * highlight and the player icon over the map image, and names whatever sits in the hovered cell.
 * OnEnable refreshes the fog of war with the location's scan flags, sets the stage caption and
 * shows a pulsing signal-lost banner when any jamming is active. It also resets the cached cell
 * and the centering flag, which LateUpdate consumes to center on the player once and to force a
 * first label refresh. OnDisable clears the scan flags, so a scan applies only to the opening that
 * follows it. RefreshLabelUnderCursor is a priority chain that stops at its first match, and it
 * only runs again when the hovered cell changes.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon)]
    public class MinimapScreen : MonoBehaviour, IProcessable
    {
        [SerializeField] private CommonButton _closeButton;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private GameObject _signalLost;
        [SerializeField] private TextMeshProUGUI _stageName;
        [SerializeField] private TextMeshProUGUI _signalLostLabel;
        [SerializeField] private TextMeshProUGUI _currentObjectLabel;
        [SerializeField] private RectTransform _playerIcon;
        [SerializeField] private Image _selectedTileImage;
        [SerializeField] private ClickOnMinimapHandler _minimapCursorPosHandler;
        [SerializeField] private CommonButton _arrowUpButton;
        [SerializeField] private CommonButton _arrowDownButton;
        [SerializeField] private CommonButton _arrowLeftButton;
        [SerializeField] private CommonButton _arrowRightButton;
        [SerializeField] private Color _objectivesLabelColor;
        [SerializeField] private Color _normalLabelColor;
        /// <summary>
        /// The raw image's sizeDelta is the pixel size of the whole map, which LateUpdate divides
        /// by the grid size to place the highlight and the player icon.
        /// </summary>
        [SubInject, SerializeField] private Minimap _minimap;
        [Inject] private readonly MapGrid _mapGrid;
        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly ItemsOnFloor _itemsOnFloor;
        [Inject] private readonly Missions _missions;
        [Inject] private readonly RaidMetadata _raidMetadata;
        [Inject] private readonly MapObstacles _mapObstacles;
        [Inject] private readonly FogOfWar _fogOfWar;
        [Inject] private readonly LocationMetadata _locationMetadata;

        /// <summary>
        /// Each arrow click starts this timer, and Hide pauses it.
        /// </summary>
        private readonly Timer _moveTimer = new Timer();
        /// <summary>
        /// Last hovered cell for which the label was decided. OnEnable sets it to (-1,-1) so that
        /// the first LateUpdate normally sees a change and builds the label.
        /// </summary>
        private CellPosition _cachedCell;
        /// <summary>
        /// One-shot flag set in OnEnable. The next LateUpdate scrolls to the player and clears it,
        /// so later scrolling is left alone.
        /// </summary>
        private bool _centerOnPlayer;

        /// <summary>
        /// Hands the hotkey map of DungeonHudScreen's screens to the HUD. interruptProcessing
        /// starts false and only changes if that call sets it.
        /// </summary>
        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = false;
            UI.Get<DungeonHudScreen>().ProcessScreensHotkeyMap(ref interruptProcessing);
        }
        private void Awake()
        {
            _closeButton.OnClick += CloseButtonOnClick;
            _arrowUpButton.OnClick += ArrowUpButtonOnClick;
            _arrowDownButton.OnClick += ArrowDownButtonOnClick;
            _arrowLeftButton.OnClick += ArrowLeftButtonOnClick;
            _arrowRightButton.OnClick += ArrowRightButtonOnClick;
        }

        private void OnEnable()
        {
            // Passes the current scan flags in before OnDisable resets them, so a monster, item or
            // exit scan only shows during this opening.
            _fogOfWar.RefreshMinimap(_locationMetadata.ScanMonsters, _locationMetadata.ScanItems, _locationMetadata.ScanExit);

            // A station visit takes its caption from the station id. Otherwise the caption comes
            // from the mission's stage name and the location id. If no mission is found, the
            // caption keeps whatever text it already had.
            if (_raidMetadata.StationVisit)
            {
                _stageName.text = Localization.Get($"station.{_raidMetadata.StationId}.name");
                Localization.ActualizeFontAndSize(_stageName, TextContext.WindowCaption);
            }
            else
            {
                var mission = _missions.Get(_raidMetadata);
                if (mission != null)
                {
                    _stageName.text = Localization.Get($"mission.{mission.StagesNameId}.{_locationMetadata.LocationCustomId}.name");
                    Localization.ActualizeFontAndSize(_stageName, TextContext.WindowCaption);
                }
            }

            // Stays hidden until a hovered cell produces a match.
            _currentObjectLabel.enabled = false;

            // A global jam counts as one. Each obstacle whose jammer reports SignalJammed adds one
            // more. Only whether the total is above zero is used.
            var jammersCount = _raidMetadata.IsGlobalJammed ? 1 : 0;
            foreach (var mapObstacle in _mapObstacles.Obstacles)
            {
                if (mapObstacle.Jammer != null)
                {
                    var jammer = mapObstacle.Jammer;
                    if (jammer.SignalJammed)
                    {
                        jammersCount++;
                    }
                }
            }

            _signalLost.gameObject.SetActive(jammersCount > 0);
            if (jammersCount > 0)
            {
                // DOKill removes any earlier fade tween so repeated openings don't stack loops.
                // Alpha goes back to 1 so each fade starts fully visible, then fades toward 0.1
                // over 0.8 s and back, looping forever.
                _signalLostLabel.DOKill();
                var color = _signalLostLabel.color;
                color.a = 1f;
                _signalLostLabel.color = color;
                _signalLostLabel.DOFade(0.1f, 0.8f).SetLoops(-1, LoopType.Yoyo);
            }

            // Reset here so that each opening re-centers on the player and re-evaluates the label
            // even if the cursor did not move.
            _cachedCell = new CellPosition(-1, -1);
            _centerOnPlayer = true;
        }

        private void OnDisable()
        {
            // Scan flags last only one opening of the minimap. They are cleared here after
            // OnEnable has used them.
            _locationMetadata.ScanExit = false;
            _locationMetadata.ScanMonsters = false;
            _locationMetadata.ScanItems = false;
        }

        private void LateUpdate()
        {
            if (_centerOnPlayer)
            {
                _centerOnPlayer = false;

                // Maps the player's cell to a normalized scroll position, widened by a margin on
                // each side. Example with MaxHeight 64: yoffset = 15.5/32 ≈ 0.484. A player at Y
                // 32 gives t = 32/63 ≈ 0.508, so y = lerp(-0.484, 1.484, 0.508) ≈ 0.516. MaxHeight
                // 32 or MaxWidth 73 would make the divisor zero.
                var pos = _creatures.Player.CreatureData.Position;
                var yoffset = 15.5f / (_mapGrid.MaxHeight - 32);
                var xoffset = 36f / (_mapGrid.MaxWidth - 73);
                var y = Mathf.Lerp(-yoffset, 1f + yoffset, (float)pos.Y / (_mapGrid.MaxHeight - 1));
                var x = Mathf.Lerp(-xoffset, 1f + xoffset, (float)pos.X / (_mapGrid.MaxWidth - 1));
                _scrollRect.normalizedPosition = new Vector2(x, y);
            }

            // These bounds are 1.5 times the centering margins (23.25 = 1.5 × 15.5 and 54 = 1.5 ×
            // 36). With MaxHeight 64, y is held within about [-0.727, 1.727].
            var ystretchGuarFactor = 23.25f / (_mapGrid.MaxHeight - 32);
            var xstretchGuarFactor = 54f / (_mapGrid.MaxWidth - 73);

            // Applied every frame, so arrow steps and dragging can scroll past the edges by at
            // most this margin.
            var pivot = _scrollRect.normalizedPosition;
            pivot.y = Mathf.Clamp(pivot.y, -ystretchGuarFactor, 1 + ystretchGuarFactor);
            pivot.x = Mathf.Clamp(pivot.x, -xstretchGuarFactor, 1 + xstretchGuarFactor);
            _scrollRect.normalizedPosition = pivot;

            // The normalized cursor position times the grid size, rounded, gives the hovered cell.
            // For example, x 0.5 with MaxWidth 80 gives cell 40. Rounding means the far edge can
            // yield MaxWidth itself.
            var clickNormal = _minimapCursorPosHandler.NormCursorPos;

            var prefSize = _minimap.rawMinimap.rectTransform.sizeDelta;
            var cellX = Mathf.RoundToInt(clickNormal.x * _mapGrid.MaxWidth);
            var cellY = Mathf.RoundToInt(clickNormal.y * _mapGrid.MaxHeight);
            // Pixels per cell. With a 400 px wide map and 80 columns each cell is 5 px, so cell 40
            // puts the highlight at x = -2 + 200 = 198.
            var cellSize = new Vector2(prefSize.x / _mapGrid.MaxWidth, prefSize.y / _mapGrid.MaxHeight);
            _selectedTileImage.rectTransform.localPosition = new Vector3(-2 + cellX * cellSize.x, -2 + cellY * cellSize.y, 0);
            // Re-evaluated every frame, so the highlight hides whenever input leaves
            // keyboard-and-mouse mode.
            _selectedTileImage.enabled = SingletonMonoBehaviour<InputController>.Instance.Mode == InputController.InputMode.KeyboardAndMouse;
            if (_creatures.Player != null)
            {
                // Uses the same cell size and -2 offset as the highlight, so both line up on the
                // same grid.
                _playerIcon.localPosition = new Vector3(-2 + _creatures.Player.CreatureData.Position.X * cellSize.x, -2 + _creatures.Player.CreatureData.Position.Y * cellSize.y, 0);
            }

            var mapCell = _mapGrid.GetCell(cellX, cellY, true);
            // The label is only rebuilt when the hovered cell changes. A monster moving into the
            // hovered cell is not reflected until the cursor leaves it. The label is hidden first,
            // so a refresh that finds no match leaves it hidden.
            if (_cachedCell.X != cellX || _cachedCell.Y != cellY)
            {
                _currentObjectLabel.enabled = false;
                _cachedCell = new CellPosition(cellX, cellY);
                if (mapCell != null)
                {
                    RefreshLabelUnderCursor(mapCell);
                }

            }
            else
            {
                // Same cell as before, but with no map cell behind it, so any label is hidden.
                if (mapCell == null)
                {
                    _currentObjectLabel.enabled = false;
                }
            }
        }

        private void CloseButtonOnClick(CommonButton arg1, int arg2)
        {
            Hide();
        }

        /// <summary>
        /// Chooses the label for one cell by checking, in order: monster, player, corpse, floor
        /// items, door, ladder, elevator, station stash, store, objective obstacle, trigger, heal
        /// station, workbench, scanner and shuttle. Each match sets the text, color and font,
        /// enables the label and returns. The caller hid the label beforehand, so no match leaves
        /// it hidden.
        /// </summary>
        private void RefreshLabelUnderCursor(MapCell mapCell)
        {
            var monster = _creatures.GetMonster(mapCell.X, mapCell.Y);
            var quest = false;

            var itemOnFloor = _itemsOnFloor.Get(mapCell.X, mapCell.Y);
            // quest becomes true if any item lying in the cell is a quest item. That outranks a
            // monster and the player, and it suppresses corpse labels.
            if (itemOnFloor != null && !itemOnFloor.Storage.Empty)
            {
                var baseInventoryItems = itemOnFloor.Storage.Items;
                foreach (var basePickupItem in baseInventoryItems)
                {
                    if (MissionSystem.IsQuestItem(_raidMetadata, basePickupItem.Id))
                    {
                        quest = true;
                        break;
                    }
                }
            }

            // With a monster present and no quest item, only this branch runs, so items, doors and
            // other objects on that cell are never labeled. A quest monster is named in the
            // objective color even on unseen cells. Other monsters are named only on seen cells,
            // become a generic enemy under a monster scan, and otherwise get no label.
            if (monster != null && !quest)
            {
                if (MissionSystem.IsQuestMonster(_raidMetadata, monster))
                {
                    _currentObjectLabel.text = FormatHelper.FirstLetterToUpperCase(Localization.Get("monster." + monster.CreatureData.LocalizationId + ".name"));
                    _currentObjectLabel.color = _objectivesLabelColor;
                    Localization.ActualizeFontAndSize(_currentObjectLabel, TextContext.None);
                    _currentObjectLabel.enabled = true;
                }
                else
                {
                    if (mapCell.isSeen)
                    {
                        _currentObjectLabel.text = FormatHelper.FirstLetterToUpperCase(Localization.Get("monster." + monster.CreatureData.LocalizationId + ".name"));
                        _currentObjectLabel.color = _normalLabelColor;
                        Localization.ActualizeFontAndSize(_currentObjectLabel, TextContext.None);
                        _currentObjectLabel.enabled = true;
                    }
                    else
                    {
                        if (_locationMetadata.ScanMonsters)
                        {
                            _currentObjectLabel.text = FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.label.enemy"));
                            _currentObjectLabel.color = _normalLabelColor;
                            Localization.ActualizeFontAndSize(_currentObjectLabel, TextContext.None);
                            _currentObjectLabel.enabled = true;
                        }
                    }
                }
            }
            else
            {
                if (!quest)
                {
                    // The player's own cell shows the mercenary's profile name instead of any
                    // corpse, item or obstacle on it.
                    if (_creatures.Player.CreatureData.Position.X == mapCell.X &&
                    _creatures.Player.CreatureData.Position.Y == mapCell.Y)
                    {
                        _currentObjectLabel.text = Localization.Get($"spec.{_creatures.Player.Mercenary.ProfileId}.name");
                        _currentObjectLabel.color = _normalLabelColor;
                        Localization.ActualizeFontAndSize(_currentObjectLabel, TextContext.None);
                        _currentObjectLabel.enabled = true;
                        return;
                    }
                }

                if (!quest)//no corpses on objectives
                {
                    var corpseStorage = _mapObstacles.Get<CorpseStorage>(mapCell.X, mapCell.Y);
                    // Needs both an explored cell and a corpse storage that was itself explored. A
                    // looted corpse gets the looted tag appended.
                    if (mapCell.IsExplored && corpseStorage != null && corpseStorage.WasExplored)
                    {
                        var corpseLabel = Localization.Get("ui.label.corpse");
                        if (corpseStorage.CorpseStorage.Looted)
                        {
                            corpseLabel += $" ({Localization.Get("ui.label.looted")})";
                        }

                        _currentObjectLabel.text = FormatHelper.FirstLetterToUpperCase(corpseLabel);
                        _currentObjectLabel.color = _normalLabelColor;
                        Localization.ActualizeFontAndSize(_currentObjectLabel, TextContext.None);
                        _currentObjectLabel.enabled = true;
                        return;
                    }
                }

                //items on floor
                if (itemOnFloor != null && !itemOnFloor.Storage.Empty)
                {
                    // Quest items are labeled regardless of exploration, in the objective color.
                    // One item is named, and more than one becomes a generic items label.
                    if (quest)
                    {
                        if (itemOnFloor.Storage.Items.Count == 1)
                        {
                            var baseInventoryItems = itemOnFloor.Storage.First;
                            _currentObjectLabel.text = FormatHelper.FirstLetterToUpperCase(Localization.Get($"item.{baseInventoryItems.Id}.name"));
                        }
                        else
                        {
                            _currentObjectLabel.text = FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.label.items"));
                        }

                        _currentObjectLabel.color = _objectivesLabelColor;
                        Localization.ActualizeFontAndSize(_currentObjectLabel, TextContext.None);
                        _currentObjectLabel.enabled = true;
                        return;
                    }
                    else
                    {
                        // Non-quest items need a seen cell or an item scan. If the cell is
                        // unexplored and only scanned, a generic item label is shown. If neither
                        // condition holds, the chain falls through to doors and the later checks.
                        if (mapCell.isSeen || _locationMetadata.ScanItems)
                        {
                            if (mapCell.IsExplored == false && _locationMetadata.ScanItems)
                            {
                                _currentObjectLabel.color = _normalLabelColor;
                                _currentObjectLabel.text = FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.label.item"));
                                Localization.ActualizeFontAndSize(_currentObjectLabel, TextContext.None);
                                _currentObjectLabel.enabled = true;
                                return;
                            }
                            else
                            {
                                if (itemOnFloor.Storage.Items.Count == 1)
                                {
                                    var baseInventoryItems = itemOnFloor.Storage.First;
                                    _currentObjectLabel.text = FormatHelper.FirstLetterToUpperCase(Localization.Get($"item.{baseInventoryItems.Id}.name"));
                                }
                                else
                                {
                                    _currentObjectLabel.text = FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.label.items"));
                                }

                                _currentObjectLabel.color = _normalLabelColor;
                                Localization.ActualizeFontAndSize(_currentObjectLabel, TextContext.None);
                                _currentObjectLabel.enabled = true;
                                return;
                            }


                        }
                    }
                }


                //door
                var door = _mapObstacles.Get<Door>(mapCell.X, mapCell.Y);
                // Doors are labeled only on explored cells, using the caption key from the door's
                // localization key.
                if (mapCell.IsExplored && door != null)
                {
                    _currentObjectLabel.text = FormatHelper.FirstLetterToUpperCase(Localization.Get($"ui.door.{door.Door.LocalizationKey}.caption"));

                    _currentObjectLabel.color = _normalLabelColor;
                    Localization.ActualizeFontAndSize(_currentObjectLabel, TextContext.None);
                    _currentObjectLabel.enabled = true;
                    return;
                }

                //ladders
                var interfloorLadder = _mapObstacles.Get<InterfloorLadder>(mapCell.X, mapCell.Y);
                if (interfloorLadder != null)
                {
                    // Explored cells, or any cell under an exit scan. IsFromBottomToUp selects the
                    // ladder_down caption, otherwise ladder_up.
                    if (mapCell.IsExplored || _locationMetadata.ScanExit)
                    {
                        if (interfloorLadder.Ladder.IsFromBottomToUp)
                        {
                            _currentObjectLabel.text = FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.label.ladder_down"));
                        }
                        else
                        {
                            _currentObjectLabel.text = FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.label.ladder_up"));
                        }
                        Localization.ActualizeFontAndSize(_currentObjectLabel, TextContext.None);
                        _currentObjectLabel.enabled = true;
                        _currentObjectLabel.color = _normalLabelColor;
                        return;
                    }
                }

                var interactElevator = _mapObstacles.Get<InteractElevator>(mapCell.X, mapCell.Y);
                if (interactElevator != null)
                {
                    if (mapCell.IsExplored || _locationMetadata.ScanExit)
                    {
                        // Portal and elevator have separate captions. During a BramfaturaInvasion
                        // mission both are replaced by the gates caption.
                        var key = (interactElevator.Elevator.IsPortal) ? "ui.mapobject.portal.caption" : "ui.mapobject.elevator.caption";
                        var mission = _missions.Get(_raidMetadata);
                        if (mission != null && mission.ProcMissionType == ProceduralMissionType.BramfaturaInvasion)
                        {
                            key = "ui.mapobject.bramfaturagates.caption";
                        }

                        _currentObjectLabel.text = FormatHelper.FirstLetterToUpperCase(Localization.Get(key));
                        _currentObjectLabel.color = _normalLabelColor;
                        Localization.ActualizeFontAndSize(_currentObjectLabel, TextContext.None);
                        _currentObjectLabel.enabled = true;
                        return;
                    }
                }

                //other interactables
                var anyObstacle = _mapObstacles.Get(mapCell.X, mapCell.Y, false, false);
                // A station stash is named from its tooltip's ObstacleTag in the objective color,
                // with no exploration check. It expects an ObstacleHighlightTooltip component on
                // the obstacle.
                if (anyObstacle != null && anyObstacle.HasComponent<StationStash>())
                {
                    var value = anyObstacle.GetComponent<ObstacleHighlightTooltip>().ObstacleTag;
                    _currentObjectLabel.text = FormatHelper.FirstLetterToUpperCase(Localization.Get(value));

                    _currentObjectLabel.color = _objectivesLabelColor;
                    Localization.ActualizeFontAndSize(_currentObjectLabel, TextContext.None);
                    _currentObjectLabel.enabled = true;
                    return;
                }

                //other objects with store
                if (anyObstacle != null && anyObstacle.Store != null)
                {
                    // Stores need an explored cell, except an AutonomousCapsuleStore, which shows
                    // anywhere. Without a tooltip the generic container label is used, and a
                    // looted store gets the looted tag appended.
                    if (mapCell.IsExplored || anyObstacle.Store is AutonomousCapsuleStore)
                    {
                        var tooltip = anyObstacle.GetComponent<ObstacleHighlightTooltip>();
                        var tag = tooltip == null ? "ui.label.container" : tooltip.ObstacleTag;
                        var label = Localization.Get(tag);
                        if (anyObstacle.Store.Looted)
                        {
                            label += $" ({Localization.Get("ui.label.looted")})";
                        }

                        _currentObjectLabel.text = FormatHelper.FirstLetterToUpperCase(label);
                        _currentObjectLabel.color = _normalLabelColor;
                        Localization.ActualizeFontAndSize(_currentObjectLabel, TextContext.None);
                        _currentObjectLabel.enabled = true;
                        return;
                    }
                }

                if (anyObstacle != null && anyObstacle.HasComponent<ObjectiveObstacle>())
                {
                    // Objective obstacles are labeled while they have no health component or their
                    // health is above zero. A destroyed one falls through to the later checks.
                    if (anyObstacle.ObstacleHealth == null || anyObstacle.ObstacleHealth.Health > 0)
                    {
                        var value = anyObstacle.GetComponent<ObstacleHighlightTooltip>().ObstacleTag;
                        _currentObjectLabel.text = FormatHelper.FirstLetterToUpperCase(Localization.Get(value));

                        _currentObjectLabel.color = _objectivesLabelColor;
                        Localization.ActualizeFontAndSize(_currentObjectLabel, TextContext.None);
                        _currentObjectLabel.enabled = true;
                        return;
                    }
                }

                var trigger = _mapObstacles.Get<TriggerCell>(mapCell.X, mapCell.Y);
                if (trigger != null)
                {
                    var trig = trigger.GetComponent<TriggerCell>();
                    // Only triggers flagged to show a mark get a label. Its key is built from the
                    // trigger id.
                    if (trig.showMark)
                    {
                        var key = "ui.mapobject." + trig.triggerId + ".objective";
                        _currentObjectLabel.text = FormatHelper.FirstLetterToUpperCase(Localization.Get(key));

                        _currentObjectLabel.color = _objectivesLabelColor;
                        Localization.ActualizeFontAndSize(_currentObjectLabel, TextContext.None);
                        _currentObjectLabel.enabled = true;
                        return;
                    }
                }


                //heal station
                var healStation = _mapObstacles.Get<HealStation>(mapCell.X, mapCell.Y);
                if (healStation != null)
                {
                    // Heal station, workbench and scanner share one rule: show them on explored
                    // cells or under an exit scan, and tag them damaged when not interactable.
                    if (mapCell.IsExplored || _locationMetadata.ScanExit)
                    {
                        SetInteractableObjectLabel(healStation.GetComponent<ObstacleHighlightTooltip>().ObstacleTag, healStation.GetComponent<HealStation>().IsInteractable);
                        return;
                    }
                }

                //workbench
                var workbench = _mapObstacles.Get<Workbench>(mapCell.X, mapCell.Y);
                if (workbench != null)
                {
                    if (mapCell.IsExplored || _locationMetadata.ScanExit)
                    {
                        SetInteractableObjectLabel(workbench.GetComponent<ObstacleHighlightTooltip>().ObstacleTag, workbench.GetComponent<Workbench>().IsInteractable);
                        return;
                    }
                }

                //station scanner
                var stationScanner = _mapObstacles.Get<StationScanner>(mapCell.X, mapCell.Y);
                if (stationScanner != null)
                {
                    if (mapCell.IsExplored || _locationMetadata.ScanExit)
                    {
                        SetInteractableObjectLabel(stationScanner.GetComponent<ObstacleHighlightTooltip>().ObstacleTag, stationScanner.GetComponent<StationScanner>().IsInteractable);
                        return;
                    }
                }

                // Last check, so no return is needed. An unexplored shuttle leaves the label
                // hidden.
                if (_mapObstacles.Get<Shuttle>(mapCell.X, mapCell.Y) != null && mapCell.IsExplored)
                {
                    var label = Localization.Get("ui.mapobject.spaceship.caption");
                    _currentObjectLabel.text = FormatHelper.FirstLetterToUpperCase(label);
                    _currentObjectLabel.color = _normalLabelColor;
                    Localization.ActualizeFontAndSize(_currentObjectLabel, TextContext.None);
                    _currentObjectLabel.enabled = true;
                }
            }
        }

        /// <summary>
        /// Shows the tag's localized name in the normal color. When isInteractable is false, the
        /// capitalized damaged label is appended in parentheses, e.g. "Workbench (Damaged)".
        /// </summary>
        private void SetInteractableObjectLabel(string obstacleTag, bool isInteractable)
        {
            _currentObjectLabel.text = logic(obstacleTag, isInteractable);
            _currentObjectLabel.color = _normalLabelColor;
            Localization.ActualizeFontAndSize(_currentObjectLabel, TextContext.None);
            _currentObjectLabel.enabled = true;

            string logic(string obstacleTag, bool isInteractable)
            {
                return isInteractable ? FormatHelper.FirstLetterToUpperCase(Localization.Get(obstacleTag)) :
                    FormatHelper.FirstLetterToUpperCase(Localization.Get(obstacleTag)) + $" ({FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.label.damaged"))})";
            }
        }

        /// <summary>
        /// Pausing the timer before returning to the default UI keeps arrow-driven movement from
        /// carrying on after the minimap closes.
        /// </summary>
        private void Hide()
        {
            _moveTimer.Pause();
            UI.BackToDefault();
        }

        /// <summary>
        /// Each arrow shifts the view by a quarter of the normalized range. LateUpdate clamps the
        /// result, so with MaxHeight 64 a y of 1.6 stepped to 1.85 is pulled back to about 1.727.
        /// </summary>
        private void ArrowUpButtonOnClick(CommonButton obj, int clickCount)
        {
            _moveTimer.Start();
            var pivot = _scrollRect.normalizedPosition;
            pivot.y += 0.25f;
            _scrollRect.normalizedPosition = pivot;
        }
        private void ArrowDownButtonOnClick(CommonButton obj, int clickCount)
        {
            _moveTimer.Start();
            var pivot = _scrollRect.normalizedPosition;
            pivot.y -= 0.25f;
            _scrollRect.normalizedPosition = pivot;
        }
        private void ArrowLeftButtonOnClick(CommonButton obj, int clickCount)
        {
            _moveTimer.Start();
            var pivot = _scrollRect.normalizedPosition;
            pivot.x -= 0.25f;
            _scrollRect.normalizedPosition = pivot;
        }
        private void ArrowRightButtonOnClick(CommonButton obj, int clickCount)
        {
            _moveTimer.Start();
            var pivot = _scrollRect.normalizedPosition;
            pivot.x += 0.25f;
            _scrollRect.normalizedPosition = pivot;
        }
    }
}
