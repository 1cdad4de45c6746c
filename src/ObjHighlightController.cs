/*
 * Decides, on each Process call with what lies under the cursor, which single map object is
 * highlighted, which cursor sprite shows and what the hint panel says. Process tries an obstacle,
 * then a monster, then a floor item, then a hazardous cell; the first check that claims the target
 * ends the pass, and if none does, the previous highlight is cleared. Highlighted holds the
 * current target and _showedTooltip the target whose hint panel was last built, so the panel is
 * rebuilt only when the target changes. A separate alt mode highlights every visible item,
 * obstacle and monster at once and stops the end of Process from clearing them.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
    public class ObjHighlightController : MonoBehaviour
    {
        [SerializeField] private HintPanel _hintPanel = default;

        /// <summary>
        /// The single cursor target; Unhighlight turns it off and sets it to null.
        /// </summary>
        public IHighlighted Highlighted { get; private set; }

        [Inject(false)] private readonly MapGrid _mapGrid;
        [Inject(false)] private readonly Creatures _creatures;
        [Inject(false)] private readonly RaidMetadata _raidMetadata;
        [Inject(false)] private readonly MapObstacles _mapObstacles;
        [Inject(false)] private readonly MapEntities _mapEntities;
        [Inject(false)] private readonly ItemsOnFloor _itemsOnFloor;
        [Inject(false)] private readonly LocationMetadata _locationMetadata;

        /// <summary>
        /// Compared with Highlighted so the panel is not re-initialised and refilled with actions
        /// on every call while the cursor stays on one target.
        /// </summary>
        private IHighlighted _showedTooltip;
        /// <summary>
        /// Recomputed at the start of each Process call. While true, the checks keep the aim cursor
        /// instead of switching to a context cursor.
        /// </summary>
        private bool _isShiftMode = false;

        /// <summary>
        /// altPressed keeps alt mode on for this call; altUp clears the alt highlights once when
        /// alt is released.
        /// </summary>
        public void Process(CellPosition cellUnderCursor, MapObstacle mapObstacleUnderCursor, bool altPressed, bool altUp = false)
        {
            var inputController = SingletonMonoBehaviour<InputController>.Instance;

            // Holding a precise-shot key, or pointing at an obstacle that is attacked by default,
            // switches to aiming. The current highlight is dropped, the tooltip is left as it is,
            // and the aim cursor shows.
            if (inputController.IsKey("HighlightPreciseShoot") || 
                inputController.IsKey("PreciseCursorShoot") ||
                (mapObstacleUnderCursor != null && mapObstacleUnderCursor.AttackAsPrimaryAction))
            {
                _isShiftMode = true;
                Unhighlight(false);
                UI.Cursor.MakeAim();
            }
            else
            {
                _isShiftMode = false;
            }
            
            var isAltMode = false;
            if (altPressed)
            {
                isAltMode = true;
                // isAltMode stops the final Unhighlight of this same call from undoing these
                // highlights.
                HighlightAllInViewRadius(true);
            }
            else if (altUp)
            {
                HighlightAllInViewRadius(false);
            }

            // The order sets priority: an obstacle wins over a monster, item or hazard on its
            // cell. The exception is a one-cell obstacle with a monster on it, which
            // IsMonsterBlockMapObstacle hands over to the monster check.
            if (CheckMapObstacle(mapObstacleUnderCursor))
            {
                return;
            }

            if (CheckMonster(cellUnderCursor))
            {
                return;
            }

            if (CheckItem(cellUnderCursor))
            {
                return;
            }

            if (CheckHazard(cellUnderCursor))
            {
                return;
            }

            // Nothing claimed the target. In aim mode the tooltip is hidden here and the cursor
            // stays aim, so the Unhighlight below is told not to restore the normal cursor.
            var restoreCursor = true;
            if (!_isShiftMode)
            {
                UI.Cursor.MakeNormal();
            }
            else
            {
                restoreCursor = false;
                UI.Cursor.MakeAim();
                
                if (_showedTooltip != null)
                {
                    _hintPanel.gameObject.SetActive(false);
                }
                
                _showedTooltip = null;
            }
            if (!isAltMode)
            {
                Unhighlight(restoreCursor, true);
            }
        }

        /// <summary>
        /// Hides the panel only when asked, then optionally resets the cursor, then turns off the
        /// current highlight. Checks that move the highlight to a new target pass hideTooltip
        /// false, so the old panel stays until the new target rebuilds it.
        /// </summary>
        public void Unhighlight(bool restoreCursor = true, bool hideTooltip = false)
        {
            if (hideTooltip)
            {
                if (_showedTooltip != null)
                {
                    _hintPanel.gameObject.SetActive(false);
                }
                _showedTooltip = null;
            }

            if (restoreCursor)
            {
                UI.Cursor.MakeNormal();   
            }
            if (Highlighted == null)
            {
                return;
            }

            Highlighted.Highlight(false);
            Highlighted = null;
        }

        /// <summary>
        /// With val true, highlights floor items and monsters on currently seen cells, plus
        /// obstacles that pass the status check on seen cells alone. With val false the same loops
        /// switch them all off. Highlighted monsters also get AltFocus on their health bar, and
        /// this method only ever sets it to true.
        /// </summary>
        public void HighlightAllInViewRadius(bool val)
        {
            foreach (var itemOnFloor in _itemsOnFloor.Values)
            {
                // When val is false this branch runs for every item, so all of them are
                // unhighlighted whatever their visibility.
                if (_mapGrid.GetCell(itemOnFloor.pos.X, itemOnFloor.pos.Y).isSeen || !val)
                {
                    itemOnFloor.Highlight(val);
                }
                else
                {
                    itemOnFloor.Highlight(false);
                }
            }

            foreach (var mapObstacle in _mapObstacles.Obstacles)
            {
                // allowExplored is false, so obstacles that are remembered but not currently seen
                // stay unhighlighted in alt mode.
                if (!CheckMapObstacleStatus(mapObstacle, out var allowedToSelect, out var isDestroyable, false))
                {
                    mapObstacle.Highlight(false);
                    continue;
                }
                
                var showAttackCursor = mapObstacle.AttackAsPrimaryAction;
                var door = mapObstacle.Door;
                if (door != null)
                {
                    if (door.State == Door.DoorState.Shattered || door.State == Door.DoorState.Blocked)
                    {
                        showAttackCursor = true;
                    }
                }

                // Selectable obstacles get a plain highlight. Obstacles that are only destroyable
                // get the second Highlight argument set to true, and only when an attack cursor
                // would apply, for example a blocked door.
                if (allowedToSelect)
                {
                    mapObstacle.Highlight(val);
                    continue;
                }

                if (isDestroyable && showAttackCursor)
                {
                    mapObstacle.Highlight(val, true);
                    continue;
                }

                mapObstacle.Highlight(false);
            }
            
            var dungeonHudScreen = UI.Get<DungeonHudScreen>();
            foreach (var monster in _creatures.Monsters)
            {
                var highlight = monster.IsSeenByPlayer && val;
                monster.Highlight(highlight);

                if (highlight && dungeonHudScreen.TryGetMonsterBar(monster, out var healthBar))
                {
                    healthBar.AltFocus = true;
                }
            }
        }

        /// <summary>
        /// Returns true when the obstacle takes the highlight and has set its tooltip and cursor;
        /// false lets Process try the next kind of target.
        /// </summary>
        private bool CheckMapObstacle(MapObstacle objUnderCursor)
        {
            if (objUnderCursor == null || !objUnderCursor.WasExplored)
            {
                return false;
            }

            // Drops the previous highlight before this obstacle can become the new one; the cursor
            // and tooltip are left alone.
            Unhighlight(restoreCursor:false);
            
            if (!CheckMapObstacleStatus(objUnderCursor, out var allowedToSelect, out var isDestroyable))
            {
                return false;
            }

            if (!allowedToSelect && !isDestroyable)
            {
                return false;
            }

            var showAttackCursor = objUnderCursor.AttackAsPrimaryAction;
            var door = objUnderCursor.Door;
            if (door != null)
            {
                if (door.State == Door.DoorState.Shattered || door.State == Door.DoorState.Blocked)
                {
                    showAttackCursor = true;
                }
            }

            // Destroyability counts only while a precise-shot key is held, unless the obstacle is
            // attacked by default or is a blocked or shattered door. Example: a crate with health
            // that is neither attacked by default nor interactable, with no key held, ends up
            // false here. It is rejected below, so a monster or item on that cell can be picked
            // instead.
            isDestroyable = (isDestroyable && 
                (SingletonMonoBehaviour<InputController>.Instance.IsKey("HighlightPreciseShoot") || 
                    SingletonMonoBehaviour<InputController>.Instance.IsKey("PreciseCursorShoot"))) 
                    || showAttackCursor;

            if (!isDestroyable && !objUnderCursor.Interactable)
            {
                objUnderCursor.Highlight(false);
                return false;
            }

            var mapDoor = objUnderCursor.GetComponent<Door>();
            // A door is offered only when MapObstacleSystem accepts its position for interaction,
            // given the current creatures, items, entities and obstacles.
            if (mapDoor != null && !MapObstacleSystem.IsValidDoorPositionToInteract(_creatures, _itemsOnFloor, _mapEntities, _mapObstacles, objUnderCursor))
            {
                objUnderCursor.Highlight(false);
                return false;
            }
            
            if (IsMonsterBlockMapObstacle(objUnderCursor))
            {
                objUnderCursor.Highlight(false);
                return false;
            }

            objUnderCursor.Highlight(true, isDestroyable);
            Highlighted = objUnderCursor;
            // The loop stops at the first component of a recognised kind, so the order of
            // Components decides which tooltip an obstacle with several of them shows. With
            // ShowHintsOnMap off, each branch breaks before showing anything.
            if (_showedTooltip != Highlighted)
            {
                foreach (var mapObstacleComponent in objUnderCursor.Components)
                {
                    if (mapObstacleComponent is Door door1)
                    {
                        if (!SingletonMonoBehaviour<GameSettings>.Instance.ShowHintsOnMap)
                        {
                            break;
                        }
                        var name = Localization.Get("ui.door." + door1.LocalizationKey + ".caption");
                        
                        _hintPanel.gameObject.SetActive(true);
                        _hintPanel.Initialize(name);
                        // The state is read from mapDoor, fetched earlier, while the caption comes
                        // from the matched component. The secondary action for closed and opened
                        // doors is added only when the player is adjacent to the door.
                        switch (mapDoor.State)
                        {
                            case Door.DoorState.Closed:
                                _hintPanel.AddAction("PrimaryCursorAction", "ui.tooltip.OpenDoor");
                                if (MapSystem.IsAdjacent(_creatures.Player.CreatureData.Position, objUnderCursor.Position))
                                {
                                    _hintPanel.AddAction("SecondaryCursorAction", "ui.tooltip.DoorActionsList");
                                }
                                break;
                            case Door.DoorState.Opened:
                                _hintPanel.AddAction("PrimaryCursorAction", "ui.tooltip.Move");
                                if (MapSystem.IsAdjacent(_creatures.Player.CreatureData.Position, objUnderCursor.Position))
                                {
                                    _hintPanel.AddAction("SecondaryCursorAction", "ui.tooltip.CloseDoor");
                                }
                                break;
                            case Door.DoorState.Blocked:
                            case Door.DoorState.Shattered:
                                _hintPanel.AddAction("PrimaryCursorAction", "ui.tooltip.Attack");
                                _hintPanel.AddAction("SecondaryCursorAction", "ui.tooltip.Info");
                                break;
                        }
                        break;
                    }
                    else if (mapObstacleComponent is InteractElevator elevator && elevator.IsBroken)
                    {
                        if (!SingletonMonoBehaviour<GameSettings>.Instance.ShowHintsOnMap)
                        {
                            break;
                        }
                        var name = Localization.Get(elevator.IsPortal ? "ui.mapobject.inactiveportal.caption" : "ui.mapobject.brokenelevator.caption");
                        
                        _hintPanel.gameObject.SetActive(true);
                        _hintPanel.Initialize(name);
                        break;
                    }
                    else if (mapObstacleComponent is ObstacleHighlightTooltip objName)
                    {
                        var tooltipName = Localization.Get(objName.ObstacleTag);
                        var isQuestItem = false;
                        var winCondition = _raidMetadata.WinCondition;
                        // For these win conditions the first parameter is compared with the
                        // obstacle's GameObject name, so quest marking depends on the scene
                        // object's name.
                        if (winCondition.WinCondition == WinCondition.KillObstacle ||
                            winCondition.WinCondition == WinCondition.DefenseObstacles)
                        {
                            if (winCondition.WinConditionParameters[0].Equals(objUnderCursor.name))
                            {
                                isQuestItem = true;
                            }
                        }
                        if (!SingletonMonoBehaviour<GameSettings>.Instance.ShowHintsOnMap)
                        {
                            break;
                        }
                        
                        _hintPanel.gameObject.SetActive(true);
                        _hintPanel.Initialize(tooltipName, isQuestItem);

                        foreach (var actionTag in objName.Actions)
                        {
                            _hintPanel.AddAction(actionTag.KeyId, actionTag.Tag);
                        }
                        break;
                    }
                    else if (mapObstacleComponent is CorpseStorage corpse)
                    {
                        if (!SingletonMonoBehaviour<GameSettings>.Instance.ShowHintsOnMap)
                        {
                            break;
                        }
                        var name = Localization.Get("ui.label.corpse");
                        if (corpse.Looted)
                        {
                            name += " (" + Localization.Get("ui.label.looted") + ")";
                        }
                        
                        _hintPanel.gameObject.SetActive(true);
                        _hintPanel.Initialize(name);

                        if (SingletonMonoBehaviour<InputController>.Instance.Mode == InputController.InputMode.KeyboardAndMouse)
                        {
                            _hintPanel.AddAction("PrimaryCursorAction", "ui.tooltip.LootCorpse");
                            _hintPanel.AddAction("ForceCursorMove", "ui.tooltip.Move");
                        }
                        else
                        {
                            _hintPanel.AddAction("Interact", "ui.tooltip.LootCorpse");
                        }
                        break;
                    }
                    else if (mapObstacleComponent is Store container)
                    {
                        if (!SingletonMonoBehaviour<GameSettings>.Instance.ShowHintsOnMap)
                        {
                            break;
                        }
                        var tooltipName = objUnderCursor.GetComponent<ObstacleHighlightTooltip>();
                        // The caption uses the ObstacleHighlightTooltip tag when that component
                        // exists, otherwise a generic container label.
                        var name = Localization.Get(tooltipName == null ? "ui.label.container" : tooltipName.ObstacleTag);
                        if (container.Looted)
                        {
                            name += " (" + Localization.Get("ui.label.looted") + ")";
                        }
                        
                        _hintPanel.gameObject.SetActive(true);
                        _hintPanel.Initialize(name);
                        var actionTag = container.AttackAsPrimaryAction ? "ui.tooltip.Attack" : "ui.tooltip.Interact";

                        // With keyboard and mouse the action goes on the primary cursor button;
                        // any other input mode puts it on Interact.
                        if (SingletonMonoBehaviour<InputController>.Instance.Mode == InputController.InputMode.KeyboardAndMouse)
                        {
                            _hintPanel.AddAction("PrimaryCursorAction", actionTag);
                        }
                        else
                        {
                            _hintPanel.AddAction("Interact", actionTag);
                        }
                        break;
                    }
                    else if (mapObstacleComponent is InterfloorLadder ladder)
                    {
                        if (!SingletonMonoBehaviour<GameSettings>.Instance.ShowHintsOnMap)
                        {
                            break;
                        }
                        var name = string.Empty;
                        // The caption depends only on IsFromBottomToUp: true gives the ladder_down
                        // label, false gives ladder_up.
                        if (ladder.IsFromBottomToUp)
                        {
                            name =Localization.Get("ui.label.ladder_down");
                        }
                        else
                        {
                            name = Localization.Get("ui.label.ladder_up");
                        }
                        
                        _hintPanel.gameObject.SetActive(true);
                        _hintPanel.Initialize(name);
                        _hintPanel.AddAction("PrimaryCursorAction", "ui.tooltip.Interact");
                        break;
                    }
                }
            }

            // Set even when no panel was shown, so later calls on the same target skip the
            // component loop.
            _showedTooltip = Highlighted;
            
            // In aim mode the cursor set in Process stays. Otherwise aim beats the door cursor and
            // the door cursor beats search, so a blocked door shows aim; any door in another state
            // leaves the cursor as it was.
            if (!_isShiftMode)
            {
                if (isDestroyable || showAttackCursor)
                {
                    UI.Cursor.MakeAim();
                }
                else if (mapDoor != null)
                {
                    if (mapDoor.State == Door.DoorState.Closed || mapDoor.State == Door.DoorState.Opened)
                    {
                        UI.Cursor.MakeDoorSprite();
                    }
                }
                else if (objUnderCursor.Interactable)
                {
                    UI.Cursor.MakeSearch();
                }
            }
            
            return true;
        }

        /// <summary>
        /// Only one-cell obstacles are checked. A multi-cell obstacle returns false even with a
        /// monster on one of its cells.
        /// </summary>
        private bool IsMonsterBlockMapObstacle(MapObstacle mapObstacle)
        {
            if (mapObstacle == null)
            {
                return false;
            }

            if (mapObstacle.OccupiedCells.Count == 1)
            {
                var mapObstaclePosition = mapObstacle.OccupiedCells[0];
                return _creatures.GetMonster(mapObstaclePosition.X, mapObstaclePosition.Y) != null;
            }

            return false;
        }

        /// <summary>
        /// Returns false, with both outputs false, when no occupied cell is seen (or explored, if
        /// allowExplored). Otherwise allowToSelect starts from Interactable, and isDestroyable is
        /// true for obstacles with health and for doors. An OnlyAttackObstacle component, or a
        /// store without access, forces selection off and destruction on.
        /// </summary>
        private bool CheckMapObstacleStatus(MapObstacle mapObstacle, out bool allowToSelect, out bool isDestroyable, bool allowExplored = true)
        {
            allowToSelect = false;
            isDestroyable = false;

            var isOnlyAttack = mapObstacle.HasComponent<OnlyAttackObstacle>();
            var isVisible = false;
            
            foreach (var mapObstacleOccupiedCell in mapObstacle.OccupiedCells)
            {
                var mapCell = _mapGrid.GetCell(mapObstacleOccupiedCell);
                isVisible |= mapCell.isSeen || (allowExplored && mapCell.IsExplored);
            }

            // A horizontal door also counts the cell at Y + 1 as a place it can be seen from.
            if (mapObstacle.Door != null && mapObstacle.Door.DoorOrientation == Door.Orientation.Horizontal)
            {
                var doorSideCell = _mapGrid.GetCell(mapObstacle.Position.X, mapObstacle.Position.Y + 1);
                isVisible |= doorSideCell.isSeen || (allowExplored && doorSideCell.IsExplored);
            }

            if (!isVisible)
            {
                return false;
            }
            
            allowToSelect = mapObstacle.Interactable;
            isDestroyable = mapObstacle.ObstacleHealth != null || mapObstacle.Door != null;
            var door = mapObstacle.Door;
            if (door != null)
            {
                if (door.State == Door.DoorState.Shattered || door.State == Door.DoorState.Blocked)
                {
                    isDestroyable = true;
                }
            }
            
            if (isOnlyAttack)
            {
                allowToSelect = false;
                isDestroyable = true;
            }

            if (mapObstacle.Store != null)
            {
                if (!mapObstacle.Store.HasAccess())
                {
                    isDestroyable = true;
                    allowToSelect = false;
                }
            }  

            return true;
        }

        /// <summary>
        /// Claims the cell only when a monster stands on it and the cell is currently seen.
        /// Explored but unseen cells never reveal monsters.
        /// </summary>
        private bool CheckMonster(CellPosition cellUnderCursor)
        {
            var cell = _mapGrid.GetCell(cellUnderCursor);
            if (cell == null)
            {
                return false;
            }

            var monster = _creatures.GetMonster(cellUnderCursor.X, cellUnderCursor.Y);
            if (monster == null || !cell.isSeen)
            {
                return false;
            }

            Unhighlight(false);
            monster.Highlight(true);
            Highlighted = monster;

            // Non-allies, and any monster while aiming, get the aim cursor; allies otherwise get
            // the normal one.
            if (!monster.IsAlly(_creatures.Player) || _isShiftMode)
            {
                UI.Cursor.MakeAim();
            }
            else
            {
                UI.Cursor.MakeNormal();
            }

            if (_showedTooltip != Highlighted)
            {
                RefreshMonsterTooltip(monster);
            }

            return true;
        }

        /// <summary>
        /// Quest marking: under EscortVIP, any quest monster, allied or not. For non-allies: under
        /// KillMonster, a MobClassId equal to the first parameter; under KillAllPercent, every such
        /// monster while the stage counter for the current zone's CustomID is above zero; under
        /// KillMonsterGroups, quest monsters.
        /// </summary>
        private void RefreshMonsterTooltip(Creature monster)
        {
            var isQuestItem = false;
            var winCondition = _raidMetadata.WinCondition;
            if (winCondition.WinCondition == WinCondition.EscortVIP && MissionSystem.IsQuestMonster(_raidMetadata, monster as Monster))
            {
                isQuestItem = true;
            }
            else if (!monster.IsAlly(_creatures.Player))
            {
                if (winCondition.WinCondition == WinCondition.KillMonster)
                {
                    if (winCondition.WinConditionParameters[0].Equals(monster.CreatureData.MobClassId))
                    {
                        isQuestItem = true;
                    }
                }
                else if (winCondition.WinCondition == WinCondition.KillAllPercent)
                {
                    var locationUniqueId = _locationMetadata.LocationUniqueId;
                    var zoneCustomId = _raidMetadata.World.GetLocation(locationUniqueId).CustomID;
                    if (winCondition.StageCounters.ContainsKey(zoneCustomId) && winCondition.StageCounters[zoneCustomId] > 0)
                    {
                        isQuestItem = true;
                    }
                }
                else if (winCondition.WinCondition == WinCondition.KillMonsterGroups && MissionSystem.IsQuestMonster(_raidMetadata, monster as Monster))
                {
                    isQuestItem = true;
                }
            } 
            
            // Set before the hints check, so while hints are off CheckMonster still sees an
            // unchanged target and skips this refresh.
            _showedTooltip = Highlighted;
            if (SingletonMonoBehaviour<GameSettings>.Instance.ShowHintsOnMap)
            {
                _hintPanel.gameObject.SetActive(true);
                _hintPanel.Initialize(Localization.Get("monster." + monster.CreatureData.LocalizationId + ".name"), isQuestItem);
                if (monster.IsAlly(_creatures.Player))
                {
                    // An ally gets Move only when the player can push it; Info is always offered.
                    var canPush = PlayerInteractionSystem.CanPushAlly(_mapGrid, _creatures, monster);
                    if (canPush)
                    {
                        _hintPanel.AddAction("PrimaryCursorAction", "ui.tooltip.Move");
                    }
                    _hintPanel.AddAction("SecondaryCursorAction", "ui.tooltip.Info");
                }
                else
                {
                    _hintPanel.AddAction("PrimaryCursorAction", "ui.tooltip.Attack");
                    _hintPanel.AddAction("SecondaryCursorAction", "ui.tooltip.Info");
                }
            } 
        }

        private bool CheckItem(CellPosition cellUnderCursor)
        {
            var cell = _mapGrid.GetCell(cellUnderCursor);
            if (cell == null)
            {
                return false;
            }


            var itemOnFloor = _itemsOnFloor.Get(cellUnderCursor.X, cellUnderCursor.Y);
            // Rejects a missing or empty pile, a cell that is neither explored nor seen, and an
            // item not yet explored. Unlike monsters, items on remembered cells still count.
            if (itemOnFloor == null || itemOnFloor.Storage.Empty || (!cell.IsExplored && !cell.isSeen) || !itemOnFloor.WasExplored)
            {
                return false;
            }

            Unhighlight(false);
            itemOnFloor.Highlight(true);
            Highlighted = itemOnFloor;

            if (_showedTooltip != Highlighted)
            {
                // A single item is named by its id and marked if it is a quest item. Several items
                // share a generic label and are marked if any one of them is a quest item.
                if (itemOnFloor.Storage.Items.Count == 1)
                {
                    if (SingletonMonoBehaviour<GameSettings>.Instance.ShowHintsOnMap)
                    {
                        var isQuestItem = MissionSystem.IsQuestItem(_raidMetadata, itemOnFloor.Storage.First.Id);
                        var name = Localization.Get("item." + itemOnFloor.Storage.First.Id + ".name");

                        _hintPanel.gameObject.SetActive(true);
                        _hintPanel.Initialize(name, isQuestItem);
                        if (SingletonMonoBehaviour<InputController>.Instance.Mode == InputController.InputMode.KeyboardAndMouse)
                        {
                            _hintPanel.AddAction("PrimaryCursorAction", "ui.tooltip.TakeItem");
                            _hintPanel.AddAction("ForceCursorMove", "ui.tooltip.Move");
                        }
                        else
                        {
                            _hintPanel.AddAction("Interact", "ui.tooltip.TakeItem");
                        }   
                    }
                    
                }
                else
                {
                    if (SingletonMonoBehaviour<GameSettings>.Instance.ShowHintsOnMap)
                    {
                        var isQuestItem = false;
                        foreach (var item in itemOnFloor.Storage.Items)
                        {
                            if (MissionSystem.IsQuestItem(_raidMetadata, item.Id))
                            {
                                isQuestItem = true;
                                break;
                            }
                        }
                        
                        _hintPanel.gameObject.SetActive(true);
                        _hintPanel.Initialize(Localization.Get("ui.label.items"), isQuestItem);
                        if (SingletonMonoBehaviour<InputController>.Instance.Mode == InputController.InputMode.KeyboardAndMouse)
                        {
                            _hintPanel.AddAction("PrimaryCursorAction", "ui.tooltip.TakeItem");
                            _hintPanel.AddAction("ForceCursorMove", "ui.tooltip.Move");
                        }
                        else
                        {
                            _hintPanel.AddAction("Interact", "ui.tooltip.TakeItem");
                        }    
                    }
                }
            }

            _showedTooltip = Highlighted;
            if (!_isShiftMode)
            {
                UI.Cursor.MakeHands();
            }
            return true;
        }

        /// <summary>
        /// Claims any dangerous cell. The cell becomes Highlighted without a Highlight(true) call;
        /// the next Unhighlight still calls Highlight(false) on it.
        /// </summary>
        private bool CheckHazard(CellPosition cellUnderCursor)
        {
            var cell = _mapGrid.GetCell(cellUnderCursor);
            if (cell == null || !cell.IsDangerous())
            {
                return false;
            }

            Unhighlight(false);
            Highlighted = cell;
            
            if (_showedTooltip != Highlighted)
            {
                if (SingletonMonoBehaviour<GameSettings>.Instance.ShowHintsOnMap)
                {
                    _hintPanel.gameObject.SetActive(true);
                    _hintPanel.Initialize(Localization.Get("ui.label.hazards"));
                    _hintPanel.AddAction("ForceCursorMove", "ui.tooltip.Move");
                }
            }

            _showedTooltip = Highlighted;
            if (!_isShiftMode)
            {
                UI.Cursor.MakeNormal();
            }
            return true;
        }
    }
}
