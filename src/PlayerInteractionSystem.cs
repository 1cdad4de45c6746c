/*
 * Turns the player's keyboard and cursor input into actions during a dungeon turn. ProcessInput
 * reads keys every frame. It either acts at once (zoom, move mode, vest slots, screens) or hands a
 * cursor click to the Evaluate helpers, which translate it into commands appended to the
 * PlayerCommandQueue. ProcessCmd later runs one queued command, routes it to MovePlayer, the door
 * and melee helpers, shooting, throwing or a UI window, and reports through clearCmdQueue whether
 * the rest of the queue should be dropped. Actions that spend the turn finish through
 * EndPlayerTurn. CanUseInventory and CanInteractObstacles gate many actions and supply the limit
 * type shown in a refusal tooltip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// Has no fields. Every piece of state it reads or changes comes from its parameters, from the
    /// Instance singletons (tooltips, sound, input) or from the UI registry, so calls can be made
    /// in any order as long as those objects are current.
    /// </summary>
    public static class PlayerInteractionSystem
    {
        /// <summary>
        /// Opens a door on the player's behalf and spends the interaction. If the limit check
        /// fails, the player sees the tooltip and nothing else happens.
        /// </summary>
        public static void OpenTheDoor(Creatures creatures, Scenarios scenarios, TurnMetadata turnMetadata, Door door)
        {
            // The limit check comes before any side effect, so a refused open leaves the door
            // state, the pause timer and the player's effects untouched.
            if (!CanInteractObstacles(creatures, scenarios, door.MapObstacle, out var limitType))
            {
                TooltipFactory.Instance.ShowLimitsTooltip(limitType);
                return;
            }
            
            door.OpenDoor();
            // The pause length comes from the door itself, so the turn loop waits for that door's
            // own open duration before moving on.
            turnMetadata.StartPause(door.OpenDoorPauseDuration);
            creatures.Player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.DoorInteraction);
            // With the MapObstacleInteraction context, EndPlayerTurn always sets
            // AnyActionProcessedFlag, but it leaves the turn running when the player has
            // FreeInteractObstacles.
            EndPlayerTurn(creatures, PlayerEndTurnContext.MapObstacleInteraction);
        }

        /// <summary>
        /// Closes an open door and spends the interaction. It runs two checks in order: the door's
        /// surroundings first, then the player's limits.
        /// </summary>
        public static void CloseTheDoor(Creatures creatures, ItemsOnFloor itemsOnFloor, MapObstacles mapObstacles, MapEntities mapEntities, Scenarios scenarios, TurnMetadata turnMetadata, Door door)
        {
            // A blocked position fails silently with no tooltip. Only the later limit check
            // explains a refusal to the player.
            if (!MapObstacleSystem.IsValidDoorPositionToInteract(creatures, itemsOnFloor, mapEntities, mapObstacles, door.MapObstacle))
            {
                return;
            }
            
            if (!CanInteractObstacles(creatures, scenarios, door.MapObstacle, out var limitType))
            {
                TooltipFactory.Instance.ShowLimitsTooltip(limitType);
                return;
            }
            
            door.CloseDoor();
            turnMetadata.StartPause(door.CloseDoorPauseDuration);
            creatures.Player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.DoorInteraction);
            EndPlayerTurn(creatures, PlayerEndTurnContext.MapObstacleInteraction);
        }

        /// <summary>
        /// Lets a non-player creature open a closed door at (x, y). How loudly and visibly this
        /// happens depends on whether the player can see the cell and how near the player is.
        /// </summary>
        public static void OpenDoorAsAI(MapGrid mapGrid, Creatures creatures, MapObstacles mapObstacles, TurnController turnController, int x, int y)
        {
            var mapObstacle = mapObstacles.Get<Door>(x, y);
            // Returns without effect when there is no door at the cell or the door is in any state
            // other than Closed, so calling it on an already open door does nothing.
            if ((mapObstacle.Door == null) || (mapObstacle.Door.State != Door.DoorState.Closed))
            {
                return;
            }
            
            var cell = mapGrid.GetCell(x, y);
            // This is straight-line distance in cells. A player at (0,0) and a door at (6,8) are
            // exactly 10 apart, so listen is true; a door at (7,8) is about 10.63 away, so listen
            // is false.
            var listen = (Vector2.Distance(creatures.Player.CreatureData.Position.ToVector2(),
                new Vector2(x, y)) <= 10f);
            // The first argument is true only for unseen cells, and the third argument is 1 for a
            // seen cell and 0.3 for an unseen one.
            mapObstacle.Door.OpenDoor(!cell.isSeen, listen, cell.isSeen ? 1f : 0.3f);
            if (cell.isSeen)
            {
                // The awaiter entry goes right after the current turn entry, and only for cells
                // the player sees. An unseen opening adds nothing to the turn order.
                turnController.InsertAfterCurrent(new DoorAnimationAwaiter(turnController, mapObstacle.Door));
            }
        }

        /// <summary>
        /// Swaps to the other weapon slot when the inventory allows it and plays a UI sound either
        /// way. It does not call EndPlayerTurn itself.
        /// </summary>
        public static void SwapWeapon(Creatures creatures)
        {
            if (creatures.Player.CreatureData.Inventory.SwapCurrentWeapon())
            {
                SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EquipWeapon);
                UI.Get<DungeonHudScreen>().RefreshWeapon();
                creatures.Player.Creature3dView.PlayAnimation(AnimationType.Idle);
                creatures.Player.Creature3dView.RefreshItemsRender();
            }
            else
            {
                SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack);
            }

           
        }

        /// <summary>
        /// Cycles the movement mode on a key press. The change is applied now if the player has
        /// done nothing this turn; otherwise it is stored as ForcedNextState.
        /// </summary>
        private static void SwapMoveMode(Creatures creatures) 
        {
            var player = creatures.Player;
            // A pending ForcedNextState takes priority over the current state, so repeated presses
            // within one turn keep cycling from the last chosen value and not from the active one.
            var movementState = (player.ForcedNextState == CreatureMovementState.None ? player.MovementState : player.ForcedNextState);
            var canStealth = !player.CreatureData.EffectsController.HasAnyEffect<WoundEffectNoStealth>();
            var canRun = !player.CreatureData.EffectsController.HasAnyEffect<WoundEffectNoRun>();
            // The wound-effect flags are read before this gate, but nothing changes when
            // CanChangeMoveState is false.
            if (!player.CanChangeMoveState)
            {
                return;
            }

            // Stealth is the Slow state; a state not listed (None) is left unchanged by this switch.
            switch (movementState)
            {
                case CreatureMovementState.Slow:
                    movementState = CreatureMovementState.Normal;
                    break;
                case CreatureMovementState.Normal:
                    movementState = canRun ? CreatureMovementState.Run :
                        (canStealth ? CreatureMovementState.Slow : CreatureMovementState.Slow);
                    break;
                case CreatureMovementState.Run:
                    movementState = (canStealth ? CreatureMovementState.Slow : CreatureMovementState.Slow);
                    break;
            }

            // The change is deferred once any action point or action has been spent, or a change
            // is already pending. Example: MovementState is Normal and the player has acted, so a
            // press sets ForcedNextState to Run. Another press goes from Run to Slow. A third goes
            // to Normal, which equals MovementState, so the pending change is cleared to None.
            if ((player.ActionPointsProcessed > 0) || (player.AnyActionProcessedFlag) || 
                (player.ForcedNextState != CreatureMovementState.None))
            {
                player.ForcedNextState = movementState;
                if (player.MovementState == player.ForcedNextState)
                {
                    player.ForcedNextState = CreatureMovementState.None;
                }
            }
            else
            {
                // Applying immediately also clears any pending state, so MovementState and
                // ForcedNextState never both hold a value after this branch.
                player.MovementState = movementState;
                player.ForcedNextState = CreatureMovementState.None;
            }
        }
        
        
        /// <summary>
        /// Switches the current weapon to a different firemode. With no weapon, a locked weapon or
        /// exactly one firemode, it only plays the empty-attack sound.
        /// </summary>
        public static void SwapFiremode(Creatures creatures)
        {
            BasePickupItem currentWeapon = creatures.Player.CreatureData.Inventory.CurrentWeapon;
            if ((currentWeapon == null) || currentWeapon.Locked ||
                (currentWeapon.Record<WeaponRecord>().Firemodes.Count == 1))
            {
                SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack);
                return;
            }
            List<string> firemodes = currentWeapon.Record<WeaponRecord>().Firemodes;
            WeaponComponent weaponComponent = currentWeapon.Comp<WeaponComponent>();
            string newId = null;
            // newId ends as the last entry in the list that differs from the current mode. With
            // modes [single, burst, auto] and current burst, it is auto; with current auto, it is
            // burst.
            foreach (string str in firemodes)
            {
                if (!str.Equals(weaponComponent.CurrentFireMode.Id))
                {
                    newId = str;
                }
            }

            ChangeFiremode(creatures,newId);
             
        }
        
        /// <summary>
        /// Sets the firemode by id straight on the current weapon's WeaponComponent, so the caller
        /// must make sure a current weapon exists. ProcessCmd's ChangeFiremode case and
        /// SwapFiremode both reach it.
        /// </summary>
        public static void ChangeFiremode(Creatures creatures, string firemodeId)
        {
            creatures.Player.CreatureData.Inventory.CurrentWeapon.Comp<WeaponComponent>().CurrentFireMode = Data.Firemodes.GetRecord(firemodeId);
            SoundController.Instance.PlayUiSound(SoundsStorage.Instance.FiremodeSwitch);
            UI.Get<DungeonHudScreen>().RefreshWeapon();
        }
        
        /// <summary>
        /// Runs one queued player command. The first group of command types sets wasExecuted and
        /// ends the method. The second group (UI windows, vest slots, speed mode, ultimate,
        /// placeables) is only tested when none of the first group matched. clearCmdQueue tells the
        /// caller whether to drop the remaining queued commands.
        /// </summary>
        public static void ProcessCmd(Scenarios scenarios, MapGrid mapGrid, MapMetadata mapMetadata, MapRenderer mapRenderer, MapController mapController, Creatures creatures, ItemsOnFloor itemsOnFloor, MapObstacles mapObstacles, MapEntities mapEntities, PlayerCommandQueue cmdQueue, TurnMetadata turnMetadata,  RaidMetadata raidMetadata, CombatLog combatLog, ICommand cmd, FireController fireController, Visibilities visibilities, out bool clearCmdQueue)
        {
            bool wasExecuted = false;
            clearCmdQueue = false;
            // Pushing swaps places. The ally is sent to a random position, and if that succeeds
            // the player moves into the cell the ally left. The queue is cleared whether or not
            // the push happened.
            if (cmd.Type == CmdType.PushAlly)
            {
                var pushCmd = cmd as PushAllyCommand;
                var ally = pushCmd.target;
                if (CanPushAlly(mapGrid,creatures, ally))
                {
                    // The ally's position is captured before MoveToRandomPos, because after the
                    // call CreatureData.Position already holds the new cell.
                    var from = ally.CreatureData.Position;
                    if (ally.Behaviour.MoveToRandomPos(false, true, true))
                    {
                        // Monster and entity flags are refreshed for the player's current position
                        // before MovePlayer, so the passability test there sees the freed cell.
                        CreatureSystem.RefreshMonstersAndEntitiesFlags(mapGrid, creatures, mapEntities, creatures.Player.CreatureData.Position, creatures.Player);
                        MovePlayer(mapGrid, mapMetadata, mapRenderer, mapController, creatures, itemsOnFloor, mapObstacles, cmdQueue, turnMetadata, raidMetadata, combatLog, scenarios, fireController, visibilities, mapEntities, @from.X, @from.Y);
                    }
                }

                clearCmdQueue = true;
                wasExecuted = true;
            }

            // The queue is cleared when the step fails, when a monster is in sight, or when the
            // player has a damage-over-time wound. A path therefore stops walking on its own once
            // danger appears.
            if (cmd.Type == CmdType.Move)
            {
                var moveCmd = cmd as MoveCommand;
                if (!MovePlayer(mapGrid, mapMetadata, mapRenderer, mapController, creatures, itemsOnFloor, mapObstacles, cmdQueue, turnMetadata,
                    raidMetadata, combatLog, scenarios, fireController, visibilities, mapEntities, moveCmd.target.X, moveCmd.target.Y) ||
                    CreatureSystem.IsSeeMonsters(creatures, mapGrid) || WoundSystem.HasAnyDotWound(creatures.Player.CreatureData.EffectsController))
                {
                    // A skipped turn keeps the queue. Example: MovePlayer rolls a skip, sets
                    // PreviousTurnSkiped, puts a MoveCommand to the same cell back in the queue
                    // and returns false. The condition above is then true, but this check leaves
                    // clearCmdQueue false, so the retried step survives.
                    if (!creatures.Player.PreviousTurnSkiped)
                    {
                        clearCmdQueue = true;
                    }
                }
                   
                wasExecuted = true;
            }
            
            if (cmd.Type == CmdType.InteractObstacle)
            {
                var interactCmd = cmd as InteractObjCommand;
                InteractObstacle(creatures, scenarios, interactCmd.target);
                clearCmdQueue = true;
                wasExecuted = true;
            }
            
            if (cmd.Type == CmdType.MeleeObject)
            {
                var meleeCmd = cmd as MeleeObjCommand;
                // Only the object returned with the fourth argument set is considered. A door gets
                // the door melee path with its weapon checks; any other object gets
                // MeleeAttackTheObj.
                var mapObstacle = mapObstacles.Get(meleeCmd.target.X, meleeCmd.target.Y, false, true);
                if (mapObstacle != null)
                {
                    if (mapObstacle.Door != null)
                    {
                        MeleeAttackTheDoor(creatures, mapObstacle.Door);
                    }
                    else
                    {
                        MeleeAttackTheObj(creatures, meleeCmd.target.X, meleeCmd.target.Y, mapObstacle);
                    }
                }

                clearCmdQueue = true;
                wasExecuted = true;
            }
            
            if (cmd.Type == CmdType.ThrowCommand)
            {
                var throwCmd = cmd as ThrowCommand;
                creatures.Player.Throw(throwCmd.target.X, throwCmd.target.Y);
                clearCmdQueue = true;
                wasExecuted = true;
            }

            // Taking from the floor uses the player's own cell, not a target cell. The tooltip
            // path still clears the queue.
            if (cmd.Type == CmdType.TakeItem)
            {
                if (!CanUseInventory(creatures, out var limitType))
                {
                    TooltipFactory.Instance.ShowLimitsTooltip(limitType);
                }
                else
                {
                    ItemOnFloorSystem.TakeItemFromFloor(itemsOnFloor, creatures.Player.CreatureData.Position);
                }
                
                clearCmdQueue = true;
                wasExecuted = true;
            }
            
            if (cmd.Type == CmdType.ReloadWeapon)
            {
                Reload(creatures);
                clearCmdQueue = true;
                wasExecuted = true;
            }
            
            if (cmd.Type == CmdType.SwapWeapon)
            {
                SwapWeapon(creatures);
                clearCmdQueue = true;
                wasExecuted = true;
            }

            if (cmd.Type == CmdType.ChangeFiremode)
            {
                var changeFiremodeCmd = cmd as ChangeFiremodeCommand;
                ChangeFiremode(creatures,changeFiremodeCmd.firemodeId);
                clearCmdQueue = true;
                wasExecuted = true;
            }

            if (cmd.Type == CmdType.Shoot)
            {
                var shootCmd = cmd as ShootCommand;
                creatures.Player.Shoot(shootCmd.target.X, shootCmd.target.Y);
                clearCmdQueue = true;
                wasExecuted = true;
            }

            if (cmd.Type == CmdType.CloseDoor)
            {
                var closeCmd = cmd as CloseDoorCommand;
                CloseTheDoor(creatures, itemsOnFloor, mapObstacles, mapEntities, scenarios, turnMetadata, closeCmd.target);
                clearCmdQueue = true;
                wasExecuted = true;
            }

            // Every command in the group above sets wasExecuted, so a matched one returns here and
            // the UI commands below are never also run for it.
            if (wasExecuted)
            {
                return;
            }

            // A refused limit check and an invalid door position both clear the queue. A valid
            // position opens the door tooltip, which is shown over a transparent background and
            // closes on a background click.
            if (cmd.Type == CmdType.ShowDoorActionsList)
            {
                var doorCmd = cmd as ShowDoorActionsListCommand;
                if (!CanInteractObstacles(creatures, scenarios, doorCmd.target.MapObstacle, out var limitType))
                {
                    TooltipFactory.Instance.ShowLimitsTooltip(limitType);
                    clearCmdQueue = true;
                }
                else
                {
                    if (MapObstacleSystem.IsValidDoorPositionToInteract(creatures, itemsOnFloor, mapEntities, mapObstacles, doorCmd.target.MapObstacle))
                    {
                        UI.Chain<DoorTooltip>().Show().Invoke(v => v.Configure(doorCmd.target))
                            .SetBackgroundColor(Colors.Transparent).SetBackOnBackgroundClick();
                    }
                    else
                    {
                        clearCmdQueue = true;
                    }
                }
            }

            // Opens the inspect window for the creature. When the command came from target
            // selection, SelectShootTarget is registered as the window's fallback.
            if (cmd.Type == CmdType.ShowOptionsMonster)
            {
                var intObjCmd = cmd as ShowOptionsMonsterCommand;
                UI.Chain<MonsterInspectWindow>().Invoke(v => v.Configure(intObjCmd.target)).Show().SetBackOnBackgroundClick();
                if (intObjCmd.showAfterSelectShoot)
                {
                    UI.Chain<MonsterInspectWindow>().Fallback<SelectShootTarget>();
                }

                // The ally inventory is chained only after the inspect window has been configured,
                // because ShouldShowAllyInventory reads the window's state.
                if (UI.Get<MonsterInspectWindow>().ShouldShowAllyInventory())
                {
                    UI.Chain<InventoryScreen>().Show().AttachToGroup<MonsterInspectWindow>()
                        .Invoke(v => v.ConfigureAllyInventory(intObjCmd.target)).SetBackOnBackgroundClick();
                }

                clearCmdQueue = true;
            }

            // The slot index from the command is 1-based and is passed through unchanged to
            // InteractVestSlot.
            if (cmd.Type == CmdType.UseVestSlot)
            {
                var vestCmd = cmd as UseVestSlotCommand;
                InteractVestSlot(creatures, raidMetadata, vestCmd.slotIndex);
                clearCmdQueue = true;
            }

            // Direction.Left steps the speed mode down; every other direction steps it up.
            if (cmd.Type == CmdType.ChangeSpeedMode)
            {
                var speedCmd = cmd as ChangeSpeedModeCommand;
                if (speedCmd.dir == Direction.Left)
                {
                    creatures.Player.ChangeMoveStateToPrev();    
                }
                else
                {
                    creatures.Player.ChangeMoveStateToNext();
                }
                
                clearCmdQueue = true;
            }
            
            if (cmd.Type == CmdType.ActivateUltimatePerk)
            {
                ActivateUltimatePerk(creatures, raidMetadata);
                clearCmdQueue = true;
            }

            // Only opens the placement target window with the item and its IsSpendTurn flag. The
            // placement itself happens elsewhere once a target is chosen.
            if (cmd.Type == CmdType.PlaceObject)
            {
                var usePlaceableCmd = cmd as UsePlaceableCommand;
                UI.Chain<SelectPlaceableTarget>().Invoke(v => v.Configure(usePlaceableCmd.Item, usePlaceableCmd.IsSpendTurn)).Show().SetBackgroundColor(Colors.Transparent);
                clearCmdQueue = true;
            }
        }

        /// <summary>
        /// A push is allowed only when the creature is a Monster that is a following ally, stands
        /// next to the player, can move, and could pass from its cell into the player's cell.
        /// </summary>
        public static bool CanPushAlly(MapGrid mapGrid,Creatures creatures, Creature creature)
        {
            var monster = creature as Monster;
            if (monster == null)
            {
                return false;
            }
            
            var canPush = IsFollowerAlly(creatures, monster);
            var cellFrom = monster.CreatureData.Position;
            var cell = mapGrid.GetCell(cellFrom);
            var playerCell = mapGrid.GetCell(creatures.Player.CreatureData.Position);
            var pass = creatures.Player.DefaultPassMask;
            // The Creature bit is cleared from the pass mask so that the player standing in the
            // destination cell does not by itself make the swap impassable.
            pass &= ~ObstacleType.Creature;
            var canGo = mapGrid.IsPassable(cell, playerCell, pass);
            var adjacent = MapSystem.IsAdjacent(monster.CreatureData.Position, creatures.Player.CreatureData.Position);
            
            return canPush && canGo && adjacent && monster.CanMove();
        }
        
        /// <summary>
        /// Tries to step the player to (x, y) and resolves what that cell holds: a closed door
        /// opens, a broken or blocked door is attacked, solid obstacles pause or get interacted
        /// with, a hostile neighbour is attacked, and an unseen cell only turns the player. It
        /// returns true only when the player moved, or when a door opened and the step was queued
        /// again.
        /// </summary>
        public static bool MovePlayer(MapGrid mapGrid, MapMetadata mapMetadata, MapRenderer mapRenderer, MapController mapController, Creatures creatures, ItemsOnFloor itemsOnFloor,
            MapObstacles mapObstacles, PlayerCommandQueue cmdQueue, TurnMetadata turnMetadata,
            RaidMetadata raidMetadata, CombatLog combatLog, Scenarios scenarios, FireController fireController, Visibilities visibilities, MapEntities mapEntities, int x, int y)
        {
            MapCell oldCell = mapGrid.GetCell(creatures.Player.CreatureData.Position);
            MapCell cell = mapGrid.GetCell(x, y);
            // A rooted player cannot step at all. This is checked before anything else, so doors
            // or enemies in the target cell are not acted on either.
            if (creatures.Player.CreatureData.EffectsController.HasAnyEffect<RootEffect>())
            {
                return false;
            }

            if (cell != null)
            {
                // Level exit cells are refused here, so walking onto an exit never happens through
                // this method.
                foreach (var exit in mapMetadata.LevelExits)
                {
                    if (exit.Position.X == x && y == exit.Position.Y)
                    {
                        return false;
                    }
                }
                
                // Two lookups are made: obj with the fourth argument set and floorObj with the
                // third, and the branches below test them separately.
                var obj = mapObstacles.Get(x, y, false, true);
                var floorObj = mapObstacles.Get(x, y, true);
                var door = floorObj?.GetComponent<Door>();
                // A door counts as open in both the Opened and Remains states. An open door turns
                // off the obstacle-attack and interaction branches so the player walks through it.
                var isOpened = (door != null && (door.State == Door.DoorState.Opened || door.State == Door.DoorState.Remains));

                var window = obj?.GetComponent<Window>();
                var cp = mapGrid.GetCell(x, y);
                // objWalkable is false only when a window sits in the cell and that cell blocks
                // passage, so only a blocking window makes the next two branches act.
                bool objWalkable = window == null || cp == null || !cp.IsObjBlockPass;

                // The branches below are tried in order and at most one runs, so a closed door
                // flag wins over any obstacle or creature in the same cell.
                if (cell.specialFlag == MapCellSpecialFlag.ClosedDoor)
                {
                    var mapObstacle = mapObstacles.Get<Door>(x, y);
                    if (!CanInteractObstacles(creatures, scenarios, mapObstacle, out var limitType))
                    {
                        TooltipFactory.Instance.ShowLimitsTooltip(limitType);
                        return false;
                    }
                    
                    if ((mapObstacle != null) && (mapObstacle.Door != null))
                    {
                        // This is read before OpenTheDoor runs, while the door is still closed.
                        var needResignal = mapObstacle.Door.HasUnexploredAreasNearby();
                        OpenTheDoor(creatures, scenarios, turnMetadata, mapObstacle.Door);
                        //Нужно для того, чтобы игрок среагировал на цепочку дверей и не съел комбат на этапе обработки комбата игроком.
                        if ((!needResignal) && (!cmdQueue.Empty))
                        {
                            // The same step is put back at the head of the queue so the player
                            // walks through next turn. Returning true stops ProcessCmd from
                            // treating the move as failed, though a visible monster or a
                            // damage-over-time wound can still clear the queue.
                            cmdQueue.AddFirst(new MoveCommand(x, y));
                            return true;
                        }
                    }
                }
                else if ((cell.specialFlag == MapCellSpecialFlag.ShatteredDoor) || 
                         (cell.specialFlag == MapCellSpecialFlag.BlockedDoor))
                {
                    var mapObstacle = mapObstacles.Get<Door>(x, y);
                    MeleeAttackTheDoor(creatures, mapObstacle.Door);
                }
                else if (obj != null && obj.ObstacleHealth != null && obj.ObstacleHealth.Health > 0 &&
                         !isOpened && !objWalkable && !obj.HasComponent<NoCellOccupy>())
                {
                    turnMetadata.StartPause(0.125f);
                }
                else if (floorObj != null && 
                         !isOpened && 
                         !objWalkable &&
                         !floorObj.HasComponent<CorpseStorage> ())
                {
                    InteractObstacle(creatures, scenarios, floorObj);
                }
                else if (mapGrid.IsPassable(oldCell, cell,
                    creatures.Player.DefaultPassMask | MapCell.HazardousObstacles))
                {
                    Monster monster = creatures.GetMonster(x, y);
                    if (monster == null)
                    {
                        // The skip roll runs only if the previous turn was not skipped, so two
                        // skips in a row cannot happen.
                        var skipChance = creatures.Player.CreatureData.GetSkipTurnOnMoveChance();
                        if (skipChance > 0f && !creatures.Player.PreviousTurnSkiped)
                        {
                            var rnd = UnityEngine.Random.Range(0f, 1f);
                            if (rnd < skipChance)
                            {
                                var vomitingChance = 0f;
                                foreach (var effect in creatures.Player.CreatureData.EffectsController)
                                {
                                    if (effect is WoundEffectVomiting vmt)
                                    {
                                        vomitingChance += vmt.VomitingChance;
                                    }
                                }

                                // The same random number serves both rolls, so vomiting happens
                                // only within a skip. Example: skipChance 0.3 and vomitingChance
                                // 0.1; a roll of 0.05 skips and vomits, 0.2 skips only, 0.5 moves
                                // normally.
                                if (rnd < vomitingChance)
                                {
                                    CombatLogSystem.AddCreatureVommitingEntry(raidMetadata, combatLog,
                                        creatures.Player);
                                    mapRenderer.AddLiquid(creatures.Player.CreatureData.Position.X,
                                        creatures.Player.CreatureData.Position.Y, 3, LiquidType.Red, 0);
                                    creatures.Player.PlayVomitSound();
                                }
                               
                                // The queue is replaced with a single retry of this step and the
                                // turn ends. ProcessCmd sees the false result together with
                                // PreviousTurnSkiped and keeps that retry.
                                creatures.Player.PreviousTurnSkiped = true;
                                cmdQueue.Clear();
                                cmdQueue.Add(new MoveCommand(x, y));
                                EndPlayerTurn(creatures);
                                return false;
                            }
                        }
                        // A successful step resets the skip flag. The fog and minimap are then
                        // refreshed from the new position before returning.
                        creatures.Player.PreviousTurnSkiped = false;
                        creatures.Player.Move(x, y);
                        MapSystem.RefreshFogAndMinimap(mapController, creatures, itemsOnFloor,
                            mapObstacles, mapRenderer, mapEntities, mapGrid, fireController, visibilities, false);
                        return true;
                    }

                    if (monster != null)
                    {

                        // This is a Chebyshev adjacency test, so diagonal neighbours count. A
                        // monster further away does not block the step, and the player moves as if
                        // the cell were free.
                        if (Mathf.Abs(creatures.Player.CreatureData.Position.X - monster.CreatureData.Position.X) <= 1 &&
                            Mathf.Abs(creatures.Player.CreatureData.Position.Y - monster.CreatureData.Position.Y) <= 1)
                        {
                            // Stepping into an ally does nothing here. Swapping with an ally goes
                            // through PushAllyCommand.
                            if (monster.IsAlly(creatures.Player))
                            {
                                return false;
                            }

                            // A refused attack (melee weapon unable to attack, heavy weapon
                            // blocked, or broken weapon) plays the empty-attack sound and pauses
                            // 0.125 seconds. Either way the method falls through and returns
                            // false.
                            if (!ProcessMeleeAttack(creatures, x, y, monster))
                            {
                                SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack);
                                turnMetadata.StartPause(0.125f);
                            }
                        }
                        else
                        {
                            creatures.Player.PreviousTurnSkiped = false;
                            creatures.Player.Move(x, y);
                            MapSystem.RefreshFogAndMinimap(mapController, creatures, itemsOnFloor,
                                mapObstacles, mapRenderer, mapEntities, mapGrid, fireController, visibilities, false);
                            return true;
                        }
                    }
                }
                else if (!cell.isSeen)
                {
                    creatures.Player.ChangeDirection(new CellPosition(cell.X, cell.Y), true, true, false);
                    cmdQueue.Clear();
                }
            }
            return false;
        }
        
        /// <summary>
        /// Acts on the cell the player faces. It opens a closed door, attacks a broken door, uses
        /// an interactable object, or attacks an object or door that still has health. It calls the
        /// player's own attack methods directly, not the weapon-checking helpers in this class.
        /// </summary>
        public static void InteractObstacleInFrontOfPlayer(MapGrid mapGrid, Creatures creatures, MapObstacles mapObstacles,
            PlayerCommandQueue cmdQueue, TurnMetadata turnMetadata, Scenarios scenarios
            )
        {
            
            int toX = creatures.Player.CreatureData.Position.X;
            int toY = creatures.Player.CreatureData.Position.Y;
            CellPosition.ChangePositionByDir(creatures.Player.CreatureData.LookDirection, ref toX, ref toY);
            
            var cell = mapGrid.GetCell(toX, toY);
            if (cell == null)
            {
                return;
            }
            
            // The lookup with default arguments is tried first, and the lookup with the fourth
            // argument set is used only when that finds nothing.
            var obj = mapObstacles.Get(toX, toY);
            if (obj == null)
            {
                obj = mapObstacles.Get(toX, toY, false, true);
            }
            
            var door = obj?.GetComponent<Door>();
            var isOpened = (door != null && (door.State == Door.DoorState.Opened || door.State == Door.DoorState.Remains));

            if (cell.specialFlag == MapCellSpecialFlag.ClosedDoor)
            {
                var mapObstacle = mapObstacles.Get<Door>(toX, toY);
                if (!CanInteractObstacles(creatures, scenarios, mapObstacle, out var limitType))
                {
                    TooltipFactory.Instance.ShowLimitsTooltip(limitType);
                    return;
                }
                
                if ((mapObstacle != null) && (mapObstacle.Door != null))
                {
                    var needResignal = mapObstacle.Door.HasUnexploredAreasNearby();
                    OpenTheDoor(creatures, scenarios, turnMetadata, mapObstacle.Door);
                    //Нужно для того, чтобы игрок среагировал на цепочку дверей и не съел комбат на этапе обработки комбата игроком.
                    if ((!needResignal) && (!cmdQueue.Empty))
                    {
                        cmdQueue.AddFirst(new MoveCommand(toX, toY));
                        return;
                    }
                }
            }
            else
            {
                if ((cell.specialFlag == MapCellSpecialFlag.ShatteredDoor) ||
                    (cell.specialFlag == MapCellSpecialFlag.BlockedDoor))
                {
                    var mapObstacle = mapObstacles.Get<Door>(toX, toY);
                    creatures.Player.MeleeAttackDoor(mapObstacle.Door);
                }
                else if ((obj != null) &&
                    !isOpened)
                {
                    // Interactable objects take priority over attacking. An object that is neither
                    // interactable nor damageable is ignored.
                    if (obj.Interactable)
                    {
                        InteractObstacle(creatures, scenarios, obj);
                    }
                    else if (obj.ObstacleHealth != null && obj.ObstacleHealth.Health > 0)
                    {
                        if (obj.Door != null)
                        {
                            creatures.Player.MeleeAttackDoor(obj.Door);    
                        }
                        else
                        {
                            creatures.Player.MeleeAttack(toX, toY, obj);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// A non-empty item pile on the player's cell always wins over a corpse in the same cell.
        /// The corpse is looted only when there are no items to take.
        /// </summary>
        public static void TakeItemOrLootCorpse(Scenarios scenarios, Creatures creatures, MapObstacles mapObstacles, ItemsOnFloor itemsOnFloor)
        {
            var playerPosition = creatures.Player.CreatureData.Position;
            var itemOnFloor = itemsOnFloor.Get(playerPosition);
            if ((itemOnFloor != null) && (!itemOnFloor.Storage.Empty))
            {
                if (!CanUseInventory(creatures, out var limitType))
                {
                    TooltipFactory.Instance.ShowLimitsTooltip(limitType);
                }
                else
                {
                    ItemOnFloorSystem.TakeItemFromFloor(itemsOnFloor, playerPosition);
                }
            }
            else
            {
                var corpse = mapObstacles.Get<CorpseStorage>(playerPosition.X, playerPosition.Y);
                if (corpse != null)
                {
                    InteractObstacle(creatures, scenarios, corpse);
                }
            }
        }
        
        /// <summary>
        /// Uses the vest item in a 1-based slot: keys Vest1 to Vest8 pass 1 to 8, which become
        /// indexes 0 to 7. An empty slot only plays a click.
        /// </summary>
        public static void InteractVestSlot(Creatures creatures, RaidMetadata raidMetadata, int slotIndex)
        {
            var player = creatures.Player;
            if (player.CreatureData.Inventory.VestStore.GetItemByIndex(slotIndex - 1) == null)
            {
                SoundController.Instance.PlayUiSound(SoundsStorage.Instance.ButtonClick);
                return;
            }
            
            var item = player.CreatureData.Inventory.VestStore.GetItemByIndex(slotIndex - 1);
            // Food, alcohol, pills and drinks are refused under a no-food wound. Other consumable
            // classes go straight to use. No CanUseInventory check is made on this path.
            if (item.Is<ConsumableRecord>())
            {
                switch (item.Record<ConsumableRecord>().ItemClass)
                {
                    case ItemClass.Food:
                    case ItemClass.Alcohol:
                    case ItemClass.Pills:
                    case ItemClass.Drink:
                        if (player.CreatureData.EffectsController.HasAnyEffect<WoundEffectNoFood>())
                        {
                            SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack);
                            return;
                        }
                        break;
                }
            
                // Using a consumable ends the turn with the InventoryInteraction context. That
                // only sets AnyActionProcessedFlag and leaves IsProcessing as it was.
                UI.Get<InventoryScreen>().PutConsumableInCharacter(item, false);
                player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
                EndPlayerTurn(creatures, PlayerEndTurnContext.InventoryInteraction);
                return;
            }
            else
            if (item.Is<FixationMedicineRecord>())
            {
                // Fixation medicine checks the inventory limits and shows the tooltip on refusal.
                // It then passes true to FixWound, where the consumable path above passes false to
                // its call.
                if (!CanUseInventory(creatures, out var limitType))
                {
                    TooltipFactory.Instance.ShowLimitsTooltip(limitType);
                    return;
                }
                else
                {
                    UI.Get<InventoryScreen>().FixWound(item, true);    
                }
            }
            
            // Grenades cannot be thrown during a station visit. Otherwise target selection opens
            // with the slot index, and the throw happens later from that window.
            if (item.Is<GrenadeRecord>())
            {
                if (raidMetadata.StationVisit)
                {
                    SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack);
                }
                else
                {
                    UI.Chain<SelectGrenadeTarget>().Invoke(v => v.Configure(slotIndex)).Show()
                        .SetBackgroundColor(Colors.Transparent);
                }
                return;
            }
            
            // Ammo reloads the current weapon only when ReloadWeaponSystem accepts this exact
            // item. The vest and weapon HUD are refreshed, and an open inventory screen is
            // refreshed as well.
            if (item.Is<AmmoRecord>())
            {
                if ((player.CreatureData.Inventory.CurrentWeapon != null) && ReloadWeaponSystem.CanReload(player.CreatureData.Inventory, player.CreatureData.Inventory.CurrentWeapon, item))
                {
                    player.StartReload(player.CreatureData.Inventory.CurrentWeapon, item);
                    player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
                    UI.Get<DungeonHudScreen>().RefreshVest();
                    UI.Get<DungeonHudScreen>().RefreshWeapon();
                    if (UI.IsShowing<InventoryScreen>())
                    {
                        UI.Get<InventoryScreen>().DragControllerRefreshCallback();
                    }
                }
                else
                {
                    SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack);
                }
            }
        }
        
        /// <summary>
        /// An ultimate needs all four conditions: the player has one, this is not a station visit,
        /// there is no UltimateCooldown effect, and no reload is in progress. If any fails, only
        /// the empty-attack sound plays.
        /// </summary>
        public static void ActivateUltimatePerk(Creatures creatures, RaidMetadata raidMetadata)
        {
            var player = creatures.Player;
            if (player.CreatureData.HasUltimate && (!raidMetadata.StationVisit) &&
                (!player.CreatureData.EffectsController.HasAnyEffect<UltimateCooldown>()) &&
                (!player.IsReloadingWeapon))
            {
                var ult = player.CreatureData.UltimatePerk;
                SoundController.Instance.PlaySound(player.GetSoundContext(), SoundsStorage.Instance.SkullUsage);
                // Perks marked with the BSelectTarget parameter open a target picker. Others
                // activate at once with CellPosition.Zero as the target. The usage sound plays in
                // both cases.
                if (ult.HasParameter("BSelectTarget"))
                {
                    UI.Chain<SelectUltimateTarget>().Show().SetBackgroundColor(Colors.Transparent);
                }
                else
                {
                    player.ActivateUltimatePerk(CellPosition.Zero);
                }
            }
            else
            {
                SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack);
            }
        }

        /// <summary>
        /// Blocks a door and spends the interaction the same way OpenTheDoor does. It runs no
        /// CanInteractObstacles check itself.
        /// </summary>
        public static void BlockTheDoor(Creatures creatures, TurnMetadata turnMetadata, Door door)
        {
            door.BlockDoor();
            turnMetadata.StartPause(door.BlockDoorPauseDuration);
            creatures.Player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.DoorInteraction);
            EndPlayerTurn(creatures, PlayerEndTurnContext.MapObstacleInteraction);
        }

        /// <summary>
        /// Lets the player melee a door. The weapon checks apply only when the current weapon is a
        /// melee weapon; bare hands and ranged weapons go straight to the broken-weapon check and
        /// the attack.
        /// </summary>
        public static void MeleeAttackTheDoor(Creatures creatures, Door door)
        {
            var currentWeapon = creatures.Player.CreatureData.Inventory.CurrentWeapon;
            var weaponComponent = currentWeapon?.Comp<WeaponComponent>();
            var breakable = currentWeapon?.Comp<BreakableItemComponent>();
            // A weapon that cannot attack stops here silently, while the heavy-weapon refusal
            // below plays the empty-attack sound.
            if (currentWeapon != null && weaponComponent != null && weaponComponent.Melee)
            {
                if (!weaponComponent.CanAttack)
                {
                    return;
                }
                if (ItemTraitSystem.TryGetValue<bool>(weaponComponent.Traits, "BHeavyWeapon", out var _) &&
                    creatures.Player.CreatureData.EffectsController.HasAnyEffect<HeavyWeaponEffect>())
                {
                    SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack);
                    return;
                }
                
                // Ammo is spent before the broken-weapon check below, so a melee weapon that needs
                // ammo loses it even if the attack is then refused as broken.
                if (weaponComponent.RequireAmmo && !creatures.Player.IsInfiniteAmmo)
                {
                    weaponComponent.SpendAmmo();
                }
            }

            if (currentWeapon != null && breakable != null && breakable.IsBroken)
            {
                return;
            }
            
            creatures.Player.MeleeAttackDoor(door);
            creatures.Player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.DoorInteraction);
            // The turn is ended by clearing IsProcessing directly, without EndPlayerTurn, so
            // FreeInteractObstacles does not keep the turn open for door attacks.
            creatures.Player.IsProcessing = false;
        }
        
        /// <summary>
        /// Decides whether an action ends the turn. None clears IsProcessing.
        /// MapObstacleInteraction sets AnyActionProcessedFlag and clears IsProcessing unless the
        /// player has FreeInteractObstacles. InventoryInteraction sets the flag and never clears
        /// IsProcessing.
        /// </summary>
        public static void EndPlayerTurn(Creatures creatures, PlayerEndTurnContext context = PlayerEndTurnContext.None)
        {
            if (context == PlayerEndTurnContext.MapObstacleInteraction)
            {
                creatures.Player.AnyActionProcessedFlag = true;
                if (creatures.Player.FreeInteractObstacles)
                {
                    return;
                }
            }

            if (context == PlayerEndTurnContext.InventoryInteraction)
            {
                creatures.Player.AnyActionProcessedFlag = true;
                return;
            }
            
            creatures.Player.IsProcessing = false;
        }

        /// <summary>
        /// Starts a reload of the current weapon when one exists and is not locked. Grenade
        /// launchers are checked by ReloadLauncherSystem and other weapons by ReloadWeaponSystem. A
        /// given ammo item skips the check entirely.
        /// </summary>
        public static void Reload(Creatures creatures, BasePickupItem ammo = null)
        {
            var player = creatures.Player;
            if (player.CreatureData.Inventory.CurrentWeapon == null ||
                player.CreatureData.Inventory.CurrentWeapon.Locked)
            {
                return;
            }
            
            if (player.CreatureData.Inventory.CurrentWeapon.Record<WeaponRecord>().WeaponClass == WeaponClass.GrenadeLauncher)
            {
                if (ammo != null ||
                    ReloadLauncherSystem.CanReload(player.CreatureData.Inventory, player.CreatureData.Inventory.CurrentWeapon, player.CreatureData.Inventory.Storages))
                {
                    player.StartReload(player.CreatureData.Inventory.CurrentWeapon, ammo);
                    player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
                }
            }
            else
            if (ammo != null || ReloadWeaponSystem.CanReload(player.CreatureData.Inventory,
                    player.CreatureData.Inventory.CurrentWeapon, player.CreatureData.Inventory.Storages, true))
            {
                player.StartReload(player.CreatureData.Inventory.CurrentWeapon, ammo);
                player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
            }
        }

        /// <summary>
        /// Checks in a fixed order, so the first matching reason decides the limit type. Running
        /// fails with the default NoInventory type.
        /// </summary>
        public static bool CanUseInventory(Creatures creatures, out LimitsTooltip.LimitType limitType)
        {
            limitType = LimitsTooltip.LimitType.NoInventory;
            if (creatures.Player.MutatedQuasimorph)
            {
                limitType = LimitsTooltip.LimitType.MutatedToBaron;
                return false;
            }

            if (creatures.Player.ChangedMercenary)
            {
                limitType = LimitsTooltip.LimitType.ChangedMercenary;
                return false;
            }
                
            if (creatures.Player.MovementState == CreatureMovementState.Run)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Running fails with the default RunNoObstacles type. A mutated player may still use
        /// elevators and doors but no other obstacle. An active tutorial scenario can veto a
        /// specific obstacle.
        /// </summary>
        public static bool CanInteractObstacles(Creatures creatures, Scenarios scenarios, MapObstacle contextObstacle, out LimitsTooltip.LimitType limitType)
        {
            limitType = LimitsTooltip.LimitType.RunNoObstacles;
            // contextObstacle is dereferenced here whenever the player is mutated, so callers pass
            // a non-null obstacle on that path.
            if (creatures.Player.MutatedQuasimorph && (contextObstacle.Elevator == null) && (contextObstacle.Door == null))
            {
                limitType = LimitsTooltip.LimitType.MutatedToBaron;
                return false;
            }
                
            if (creatures.Player.MovementState == CreatureMovementState.Run)
            {
                return false;
            }

            // Only the first BaseDungeonScenario is consulted. When there is none, the tutorial
            // check is skipped.
            var tutorial = scenarios.First<BaseDungeonScenario>();
            if (tutorial != null)
            {
                if (!tutorial.CanInteractObstacles(contextObstacle))
                {
                    limitType = LimitsTooltip.LimitType.TutorialNotAllowed;
                    return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Refuses with NoInventory when the creature is not an adjacent following ally. The checks
        /// after that run in the order run, mutation, changed mercenary, unlike CanUseInventory,
        /// which checks mutation first.
        /// </summary>
        public static bool CanOpenAllyInventory(Creatures creatures, Creature creature, out LimitsTooltip.LimitType limitType)
        {
            limitType = LimitsTooltip.LimitType.NoInventory;

            if (!creatures.Player.CreatureData.Position.IsAdjacent(creature.CreatureData.Position) ||
                !IsFollowerAlly(creatures, creature))
            {
                return false;
            }
                
            if (creatures.Player.MovementState == CreatureMovementState.Run)
            {
                limitType = LimitsTooltip.LimitType.RunNoObstacles;
                return false;
            }
                
            if (creatures.Player.MutatedQuasimorph)
            {
                limitType = LimitsTooltip.LimitType.MutatedToBaron;
                return false;
            }
                
            if (creatures.Player.ChangedMercenary)
            {
                limitType = LimitsTooltip.LimitType.ChangedMercenary;
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// True only for a Monster that is currently in the FollowTarget behaviour state and counts
        /// as an ally of the player. A friendly monster doing anything else is not a follower.
        /// </summary>
        public static bool IsFollowerAlly(Creatures creatures, Creature creature)
        {
            var ally = creature as Monster;
            if (ally == null)
            {
                return false;
            }
            
            var followedTarget = ally.Behaviour.CurrentState is FollowTarget;
            var playerAlly = ally.IsAlly(creatures.Player);

            return followedTarget && playerAlly;
        }
        
        /// <summary>
        /// Reads the input for one frame. The first else-if chain handles at most one of zoom, move
        /// mode, skip turn, interact, take, firemode, weapon swap, shooting, force move and the
        /// primary click. A second, independent chain starts with the secondary click, so one frame
        /// can run one action from each chain.
        /// </summary>
        public static void ProcessInput(MapGrid mapGrid, MapMetadata mapMetadata, MapRenderer mapRenderer, MapController mapController, HazardController hazardController, MapObstacles mapObstacles, MapEntities mapEntities, Creatures creatures, ItemsOnFloor itemsOnFloor, GameCamera gameCam,
            PlayerCommandQueue playerCommandQueue, TurnMetadata turnMetadata, RaidMetadata raidMetadata, Scenarios scenarios, CombatLog combatLog, FireController fireController, Visibilities visibilities, Pathfinder pathfinder) 
        {
            var input = InputController.Instance;
            var hud = UI.Get<DungeonHudScreen>();
            if (input.IsKeyDown("ZoomIn") && hud.AllowCameraZoom)
            {
                gameCam.ZoomIn();
            }
            else if (input.IsKeyDown("ZoomOut") && hud.AllowCameraZoom)
            {
                gameCam.ZoomOut();
            }
            else if (input.IsKeyDown("MoveMode_Slowdown"))
            {
                creatures.Player.ChangeMoveStateToPrev();
            }
            else if (input.IsKeyDown("MoveMode_Speedup"))
            {
                creatures.Player.ChangeMoveStateToNext();
            }
            else if (input.IsKeyDown("SkipTurn"))
            {
                creatures.Player.SkipTurn();
            }
            else if (input.IsKeyDown("Interact"))
            {
                // Interact uses the look axis. A held look direction turns the player and acts on
                // the facing cell; with no look direction it takes items or loots a corpse on the
                // player's cell.
                Vector2 v = input.GetAxis("", "LookAt", out _);
                if (v != Vector2.zero)
                {
                    var direction = InputHelper.GetDirectionFromAxis(v);
                    creatures.Player.ChangeDirection(direction);
                    InteractObstacleInFrontOfPlayer(mapGrid, creatures, mapObstacles, playerCommandQueue, turnMetadata, scenarios);
                }
                else
                {
                    TakeItemOrLootCorpse(scenarios, creatures, mapObstacles, itemsOnFloor);
                }
            }
            else if (input.IsKeyDown("TakeItemFromFloor"))
            {
                TakeItemOrLootCorpse(scenarios, creatures, mapObstacles, itemsOnFloor);
            }
            else if (input.IsKeyDown("SwapAttackMode"))
            {
                SwapFiremode(creatures);
            }
            else if (input.IsKeyDown("SwapMoveMode"))
            {
                SwapMoveMode(creatures);
            }
            else if (input.IsKeyDown("SwapWeapon"))
            {
                SwapWeapon(creatures);
            }
            else if (input.IsKeyDown("Shoot") && (!raidMetadata.StationVisit))
            {
                UI.Chain<SelectShootTarget>().Show().SetBackgroundColor(Colors.Transparent);
            }
            else if (input.IsKeyDown("PreciseCursorShoot") && (!raidMetadata.StationVisit) && (!UI.EventSystem.IsPointerOverGameObject()))
            {
                EvaluateCursorPreciseShoot(playerCommandQueue, gameCam, mapRenderer, creatures, itemsOnFloor, mapObstacles, mapEntities);
            }
            else if (input.IsKeyDown("ForceCursorMove") && (!UI.EventSystem.IsPointerOverGameObject()))
            {
                EvaluateCursorForceMove(playerCommandQueue, gameCam, mapRenderer, mapGrid, creatures, itemsOnFloor, mapObstacles, mapEntities, mapController, hazardController, pathfinder);
            }
            else if (input.IsKeyDown("PrimaryCursorAction") && (!UI.EventSystem.IsPointerOverGameObject()))
            {
                EvaluatePrimaryCursorAction(playerCommandQueue, gameCam, mapRenderer, mapGrid, creatures, itemsOnFloor, mapObstacles, mapEntities, mapController, hazardController, pathfinder);
            } 
            
            // This second chain ends in the camera and movement else below. That else runs
            // whenever none of this chain's keys are down, even if the first chain already acted
            // this frame.
            if (input.IsKeyDown("SecondaryCursorAction") && (!UI.EventSystem.IsPointerOverGameObject()))
            {
                EvaluateSecondaryCursorAction(playerCommandQueue, gameCam, mapRenderer, mapGrid, creatures, itemsOnFloor, mapObstacles, mapEntities);
            }
            else if (input.IsKeyDown("ReloadWeapon"))
            {
                Reload(creatures);
            }
            else if (input.IsKeyDown("UseUltimate"))
            {
                if (creatures.Player.CreatureData.HasUltimate)
                {
                    ActivateUltimatePerk(creatures, raidMetadata);
                }
                else
                {
                    SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack);
                }
            }
            else if (input.IsKeyDown("Objectives"))
            {
                UI.Chain<ManageRaidScreen>().Show().SetBackOnBackgroundClick();
            }
            else if (input.IsKeyDown("Map"))
            {
                UI.Chain<MinimapScreen>().Show().SetBackOnBackgroundClick();
            }
            else if (input.IsKeyDown("Implants"))
            {
                UI.Chain<ActiveImplantsWindow>().Show().SetBackOnBackgroundClick();
            }
            else if (input.IsKeyDown("Mercenary"))
            {
                UI.Chain<MercenaryClassScreen>().Show().SetBackOnBackgroundClick();
            }
            else if (input.IsKeyDown("Health"))
            {
                UI.Chain<HealthScreen>().Show().SetBackOnBackgroundClick();
            }
            else if (input.IsKeyDown("Skull"))
            {
                UI.Chain<SkullProjectScreen>().Show().SetBackOnBackgroundClick();
            }
            else if (input.IsKeyDown("Inventory"))
            {
                UI.Chain<InventoryScreen>().Show().Invoke(v => v.ConfigureTabs()).SetBackOnBackgroundClick();
            }
            else if (input.IsKeyDown("CombatLog"))
            {
                hud.ToggleLog();
            }
            else if (input.IsKeyDown("Vest"))
            {
                // An empty vest only plays the empty-attack sound. Otherwise the slot picker opens
                // over a transparent background.
                if (creatures.Player.CreatureData.Inventory.VestStore.Empty)
                {
                    SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack);
                }
                else
                {
                    UI.Chain<SelectVest>().Show().SetBackgroundColor(Colors.Transparent);
                }
            }
            else if (input.IsKeyDown("Vest1"))
            {
                // Each VestN key passes its 1-based number, which InteractVestSlot converts to
                // index N-1.
                InteractVestSlot(creatures, raidMetadata, 1);
            }
            else if (input.IsKeyDown("Vest2"))
            {
                InteractVestSlot(creatures, raidMetadata, 2);
            }
            else if (input.IsKeyDown("Vest3"))
            {
                InteractVestSlot(creatures, raidMetadata, 3);
            }
            else if (input.IsKeyDown("Vest4"))
            {
                InteractVestSlot(creatures, raidMetadata, 4);
            }
            else if (input.IsKeyDown("Vest5"))
            {
                InteractVestSlot(creatures, raidMetadata, 5);
            }
            else if (input.IsKeyDown("Vest6"))
            {
                InteractVestSlot(creatures, raidMetadata, 6);
            }
            else if (input.IsKeyDown("Vest7"))
            {
                InteractVestSlot(creatures, raidMetadata, 7);
            }
            else if (input.IsKeyDown("Vest8"))
            {
                InteractVestSlot(creatures, raidMetadata, 8);
            }
            else
            {
                // Camera panning and held-direction movement run only in frames with no other key
                // from this chain.
                ProcessCameraInput(input, gameCam);
                ProcessMoveInput(input, mapGrid, mapMetadata, mapRenderer, mapController, creatures, itemsOnFloor, mapObstacles,
                    playerCommandQueue, turnMetadata, raidMetadata, combatLog, scenarios, fireController, visibilities, mapEntities);
            }
        }

        /// <summary>
        /// Pans the camera by the CamMovement axis. normalized times magnitude gives the same
        /// direction and length as the raw axis, and a zero axis is skipped.
        /// </summary>
        public static void ProcessCameraInput(InputController inputController, GameCamera gameCamera)
        {
            var mvAxis = inputController.GetAxis("", "CamMovement", out var _);
            float mv = mvAxis.magnitude;
            var camMove = mvAxis.normalized * mv;
            if (camMove != Vector2.zero)
            {
                gameCamera.MoveCamera(camMove);
            }
        }
        
        /// <summary>
        /// Puts the item into the pile on the player's cell, creating the pile if none exists.
        /// Creatures are then told about it through PropagatePlayerItemGift with that cell.
        /// </summary>
        public static void DropItemFromInventory(Creatures creatures, ItemsOnFloor itemsOnFloor, BasePickupItem item)
        {
            var itemsAtPos = itemsOnFloor.GetOrCreate(creatures.Player.CreatureData.Position);
            itemsAtPos.Storage.AddItemAndReshuffle(item);
            CreatureSystem.PropagatePlayerItemGift(creatures, itemsAtPos.pos, item);
        }

        /// <summary>
        /// Handles held movement keys. The look axis turns the player every frame. The movement
        /// axis steps at most once per 0.08 seconds of AxisReadTimer. With no movement axis,
        /// MoveTowardsSight steps toward the facing cell.
        /// </summary>
        private static void ProcessMoveInput(InputController input, MapGrid mapGrid, MapMetadata mapMetadata, MapRenderer mapRenderer, MapController mapController, Creatures creatures, ItemsOnFloor itemsOnFloor,
            MapObstacles mapObstacles, PlayerCommandQueue playerCommandQueue,
            TurnMetadata turnMetadata, RaidMetadata raidMetadata, CombatLog combatLog, Scenarios scenarios, FireController fireController, Visibilities visibilities, MapEntities mapEntities)
        {
            bool lookAt = input.IsKey("MoveTowardsSight");
            
            Vector2 v = input.GetAxis("", "Movement", out _);
            Vector2 sv = input.GetAxis("", "LookAt", out _);   
            var moveDir = InputHelper.GetDirectionFromAxis(v);
            var viewDir = InputHelper.GetDirectionFromAxis(sv);
            if (viewDir != Direction.None)
            {
                creatures.Player.ChangeDirection(viewDir);
            }

            if (moveDir != Direction.None)
            {
                // The first frame with a direction only starts the timer, so a press moves the
                // player once 0.08 seconds have passed, and then at most once per interval while
                // held.
                if (!input.AxisReadTimer.Started)
                {
                    input.AxisReadTimer.Start();
                }
                else
                {
                    if (input.AxisReadTimer.Time >= 0.08f)
                    {
                        input.AxisReadTimer.Start();
                        var x = creatures.Player.CreatureData.Position.X;
                        var y = creatures.Player.CreatureData.Position.Y; 
                        CellPosition.ChangePositionByDir(moveDir, ref x, ref y);
                        // Steps only when the direction changed the position, so a direction that
                        // maps to no offset does not call MovePlayer.
                        if ((x != creatures.Player.CreatureData.Position.X) || (y != creatures.Player.CreatureData.Position.Y))
                        {
                            MovePlayer(mapGrid, mapMetadata, mapRenderer, mapController, creatures, itemsOnFloor, mapObstacles, playerCommandQueue,
                                turnMetadata, raidMetadata, combatLog, scenarios, fireController, visibilities, mapEntities, x, y);
                        }
                    }
                }
            }
            else
            {
               // With no movement input the timer is paused, not restarted.
               input.AxisReadTimer.Pause();

               // This path has no timer, so MovePlayer is called every frame while
               // MoveTowardsSight is held.
               if (lookAt)
               {
                   var x = creatures.Player.CreatureData.Position.X;
                   var y = creatures.Player.CreatureData.Position.Y;
                   CellPosition.ChangePositionByDir(creatures.Player.CreatureData.LookDirection, ref x, ref y);
                   MovePlayer(mapGrid, mapMetadata, mapRenderer, mapController, creatures, itemsOnFloor, mapObstacles, playerCommandQueue,
                      turnMetadata, raidMetadata, combatLog, scenarios, fireController, visibilities, mapEntities, x, y);
               }
            }
        }
     
        /// <summary>
        /// Uses an obstacle next to the player. The checks run in order: neighbour cell (silent),
        /// limits (tooltip only for obstacles that offer something), interactable (silent). An
        /// options menu opens when available; otherwise every component's interaction runs.
        /// </summary>
        private static void InteractObstacle(Creatures creatures, Scenarios scenarios, MapObstacle mapObstacle)
        {
            if (!mapObstacle.IsNeighbourCell(creatures.Player.CreatureData.Position))
            {
                return;
            }
            
            if (!CanInteractObstacles(creatures, scenarios, mapObstacle, out var limitType))
            {
                // Obstacles that are neither interactable nor offer options fail silently here, so
                // the tooltip shows only when there is something the player was kept from doing.
                if (mapObstacle.Interactable || mapObstacle.OptionsAvailable)
                {
                    TooltipFactory.Instance.ShowLimitsTooltip(limitType);    
                }
                return;
            }
            
            if (mapObstacle.Interactable == false)
            {
                return;
            }

            if (mapObstacle.OptionsAvailable)
            {
                UI.Chain<MapObjectDescTooltip>().Invoke(v => v.Configure(mapObstacle)).Show()
                    .SetBackgroundColor(Colors.Transparent).SetBackOnBackgroundClick();
            }
            else
            {
                foreach (var component in mapObstacle.Components)
                {
                    component.DoInteraction();
                }

                // Obstacles with the FreePlayerInteraction component or the
                // IFreeInteractionObstacleTag tag never end the turn. All others go through the
                // MapObstacleInteraction context.
                if (!mapObstacle.HasComponent<FreePlayerInteraction>() && 
                    !mapObstacle.HasComponent<IFreeInteractionObstacleTag>())
                {
                    EndPlayerTurn(creatures, PlayerEndTurnContext.MapObstacleInteraction);
                }    
            }
        }
        
        /// <summary>
        /// Melee attack on a non-door obstacle, with the same weapon gates as the door version. It
        /// returns true only when the attack was made; a weapon that cannot attack plays the
        /// empty-attack sound here.
        /// </summary>
        private static bool MeleeAttackTheObj(Creatures creatures, int x, int y, MapObstacle obj)
        {
            var currentWeapon = creatures.Player.CreatureData.Inventory.CurrentWeapon;
            var weaponComponent = currentWeapon?.Comp<WeaponComponent>();
            var breakable = currentWeapon?.Comp<BreakableItemComponent>();
            if (currentWeapon != null && weaponComponent != null && weaponComponent.Melee)
            {
                if (!weaponComponent.CanAttack)
                {
                    SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack);
                    return false;
                }
                if (ItemTraitSystem.TryGetValue<bool>(weaponComponent.Traits, "BHeavyWeapon", out _) &&
                    creatures.Player.CreatureData.EffectsController.HasAnyEffect<HeavyWeaponEffect>())
                {
                    SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack);
                    return false;
                }
                
                if (weaponComponent.RequireAmmo && !creatures.Player.IsInfiniteAmmo)
                {
                    weaponComponent.SpendAmmo();
                }
            }

            if (currentWeapon != null && breakable != null && breakable.IsBroken)
            {
                return false;
            }
            
            creatures.Player.MeleeAttack(x, y, obj);
            creatures.Player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.DoorInteraction);
            return true;
        }
        
        /// <summary>
        /// Melee attack on a creature at (x, y). It returns false for a melee weapon that cannot
        /// attack, a blocked heavy weapon or a broken weapon, and MovePlayer then plays the refusal
        /// sound and pause.
        /// </summary>
        private static bool ProcessMeleeAttack(Creatures creatures, int x, int y, Creature target)
        {
            var currentWeapon = creatures.Player.CreatureData.Inventory.CurrentWeapon;
            var weaponComponent = currentWeapon?.Comp<WeaponComponent>();
            var breakable = currentWeapon?.Comp<BreakableItemComponent>();
            if (currentWeapon != null && weaponComponent != null && weaponComponent.Melee)
            {
                if (!weaponComponent.CanAttack)
                {
                    return false;
                }
                if (ItemTraitSystem.TryGetValue<bool>(weaponComponent.Traits, "BHeavyWeapon", out _) &&
                    creatures.Player.CreatureData.EffectsController.HasAnyEffect<HeavyWeaponEffect>())
                {
                    SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack);
                    return false;
                }
                
                if (weaponComponent.RequireAmmo && !creatures.Player.IsInfiniteAmmo)
                {
                    weaponComponent.SpendAmmo();
                }
            }

            if (currentWeapon != null && breakable != null && breakable.IsBroken)
            {
                return false;
            }
            
            creatures.Player.MeleeAttack(x, y, target);
            creatures.Player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.DoorInteraction);
            return true;
        }

        /// <summary>
        /// Handles the precise-shoot click. It resolves a target cell and queues a melee move, a
        /// melee object attack, a throw or a shot, depending on the current weapon and the
        /// distance.
        /// </summary>
        private static void EvaluateCursorPreciseShoot(PlayerCommandQueue playerCommandQueue, GameCamera gameCam,
            MapRenderer mapRenderer, Creatures creatures, ItemsOnFloor itemsOnFloor,
            MapObstacles mapObstacles, MapEntities mapEntities) 
        {
            MapSystem.RaycastUnderCursor(gameCam, creatures, itemsOnFloor, mapObstacles, mapEntities, out var mapObstacle, out var creature);
            
            var cellPosition = mapRenderer.GetCellUnderCursor();
            // The target is chosen by priority: a creature hit by the raycast, then the obstacle's
            // position for the cursor cell, then the cursor cell itself.
            var targetPosition = mapObstacle == null ? cellPosition : mapObstacle.GetPosition(cellPosition);
            if (creature != null)
            {
                targetPosition = creature.CreatureData.Position;
            }
            
            var player = creatures.Player;
            
            var monster = creatures.GetMonster(targetPosition.X, targetPosition.Y);
            var position = player.CreatureData.Position;
            var currentWeapon = player.CreatureData.Inventory.CurrentWeapon;
            var weaponRecord = currentWeapon?.Record<WeaponRecord>();
            var breakable = currentWeapon?.Comp<BreakableItemComponent>();
            
            // With bare hands or a melee weapon, an adjacent target is hit in melee. A
            // non-adjacent target can only get the weapon thrown, and with no weapon nothing is
            // queued.
            if ((currentWeapon == null) || weaponRecord.IsMelee)
            {
                if (MapSystem.IsAdjacent(position, targetPosition))
                {
                    if (monster != null)
                    {
                        // Attacking an adjacent monster is queued as a move, because MovePlayer
                        // turns a step into an occupied neighbouring cell into a melee attack.
                        playerCommandQueue.Add(new MoveCommand(targetPosition.X, targetPosition.Y));
                    }
                    else if ((mapObstacle != null) && mapObstacle.IsAttackable)
                    {
                        playerCommandQueue.Add(new MeleeObjCommand(targetPosition.X, targetPosition.Y));
                    }
                }
                else if ((currentWeapon != null) && (!ItemTraitSystem.TryGetValue<bool>(currentWeapon.Comp<WeaponComponent>().Traits, "BUnthrowable",
                     out _)) && ((breakable == null) || !breakable.IsBroken))
                {
                    playerCommandQueue.Add(new ThrowCommand(targetPosition.X, targetPosition.Y)); 
                }
            }
            else
            {
                playerCommandQueue.Add(new ShootCommand(targetPosition.X, targetPosition.Y));
            }
        }

        /// <summary>
        /// Queues a walk to the cursor cell along the full path from the pathfinder. A failed path
        /// only plays the empty-attack sound.
        /// </summary>
        private static void EvaluateCursorForceMove(PlayerCommandQueue playerCommandQueue, GameCamera gameCam,
            MapRenderer mapRenderer, MapGrid mapGrid, Creatures creatures, ItemsOnFloor itemsOnFloor,
            MapObstacles mapObstacles, MapEntities mapEntities, MapController mapController, HazardController hazardController, Pathfinder pathfinder)
        {
            // The path list is borrowed from the collection pool and returned in the finally
            // block, so it must not be kept after this method returns.
            var forcedPath = CollectionPool<List<MapCell>, MapCell>.Get();

            try
            {
                MapSystem.RaycastUnderCursor(gameCam, creatures, itemsOnFloor, mapObstacles, mapEntities, out var mapObstacle, out _);
                var cellPosition = mapRenderer.GetCellUnderCursor();
                var targetPosition = mapObstacle == null ? cellPosition : mapObstacle.GetPosition(cellPosition);
                var currentPosition = creatures.Player.CreatureData.Position;
                var pass = creatures.Player.DefaultPassMask | MapCell.HazardousObstacles;
                // Hazards and player-ally flags are refreshed before pathfinding so that the path
                // reflects the current map.
                hazardController.UpdateAllHazards();
                CreatureSystem.RefreshPlayerAllyFlags(creatures, mapGrid);

                var initialCell = mapGrid.GetCell(currentPosition);
                var finalCell = mapGrid.GetCell(targetPosition);
                if (!pathfinder.GetFullPath(initialCell, finalCell, pass, forcedPath))
                {
                    SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack);
                }
                else
                {
                    foreach (var cell in forcedPath)
                    {
                        // The player's own cell is skipped so the queue holds only real steps.
                        if ((cell.X == currentPosition.X) && (cell.Y == currentPosition.Y))
                        {
                            continue;
                        }

                        var realCell = mapGrid.GetCell(cell.X, cell.Y, false);
                        // Only floor cells and closed doors become steps. Stepping into a closed
                        // door makes MovePlayer open it.
                        if (realCell.IsFloor)
                        {
                            playerCommandQueue.Add(new MoveCommand(cell.X, cell.Y));
                        }
                        else if (realCell.Type == MapCellType.ClosedDoor)
                        {
                            playerCommandQueue.Add(new MoveCommand(cell.X, cell.Y));
                        }
                    }
                }
            }
            finally
            {
                CollectionPool<List<MapCell>, MapCell>.Release(forcedPath);    
            }
        }
        
        /// <summary>
        /// Handles the main click. Checks run in priority order: push an adjacent following ally,
        /// attack a seen hostile, handle an obstacle, walk to and take items, attack a broken door,
        /// then plain movement. Each branch either queues commands and returns or falls through to
        /// the next.
        /// </summary>
        private static void EvaluatePrimaryCursorAction(PlayerCommandQueue playerCommandQueue, GameCamera gameCam, 
            MapRenderer mapRenderer, MapGrid mapGrid, Creatures creatures, ItemsOnFloor itemsOnFloor,
            MapObstacles mapObstacles, MapEntities mapEntities, MapController mapController, HazardController hazardController, Pathfinder pathfinder)
        {
            
            var forcedPath = CollectionPool<List<MapCell>, MapCell>.Get();
        
            try
            {
                PathfindingSystem.RaycastDestinationCell(gameCam, mapRenderer, mapGrid, creatures, itemsOnFloor, mapObstacles, mapEntities, out var creature, out var mapObstacle, out var targetPos, out var canForceMove);
                
                var targetCell = mapGrid.GetCell(targetPos);
                
                var currentPosition = creatures.Player.CreatureData.Position;
                // The path is computed once up front and reused by several branches. The flag
                // passed in is true when the target is a creature right next to the player.
                bool findPathToCell = PathfindingSystem.FindPathToCell(mapGrid, creatures, mapController, hazardController, targetPos, mapObstacle, creature, pathfinder, forcedPath, 
                    MapSystem.IsAdjacent(currentPosition, targetPos) && (creature != null), canForceMove);
                
                // The ally push replaces the whole queue, so any walk in progress is dropped.
                if ((creature != null) && targetCell.isSeen && IsFollowerAlly(creatures, creature) && 
                    MapSystem.IsAdjacent(creature.CreatureData.Position, creatures.Player.CreatureData.Position) && creature.CanMove())
                {
                    playerCommandQueue.Clear();
                    playerCommandQueue.Add(new PushAllyCommand(creature as Monster));
                }
                else if ((creature != null) && targetCell.isSeen && (!creature.IsAlly(creatures.Player)))
                {
                    // Attacking a seen hostile also drops the current queue first.
                    playerCommandQueue.Clear();
                    
                    var weapon = creatures.Player.CreatureData.Inventory.CurrentWeapon;
                    var weaponRecord = weapon?.Record<WeaponRecord>();
                    if ((weapon == null) || (weaponRecord == null) || weaponRecord.IsMelee)
                    {
                        if (!findPathToCell)
                        {
                            // With no path, a melee attack is still queued if the hostile is
                            // adjacent, because that step becomes a melee hit in MovePlayer.
                            if (MapSystem.IsAdjacent(creatures.Player.CreatureData.Position, targetPos))
                            {
                                playerCommandQueue.Add(new MoveCommand(targetPos.X, targetPos.Y));
                            }
                        }
                        else
                        {
                            foreach (var cell in forcedPath)
                            {
                                if ((cell.X != creatures.Player.CreatureData.Position.X) ||
                                    (cell.Y != creatures.Player.CreatureData.Position.Y))
                                {
                                    playerCommandQueue.Add(new MoveCommand(cell.X, cell.Y));    
                                }
                            }
                        }
                    }
                    else
                    {
                        // A ranged weapon always shoots at the creature's own position, whatever
                        // path was found.
                        playerCommandQueue.Add(new ShootCommand(creature.CreatureData.Position.X, creature.CreatureData.Position.Y));
                    }
                }
                else if (mapObstacle != null)
                {
                    var currentWeapon = creatures.Player.CreatureData.Inventory.CurrentWeapon;
                    // Obstacles flagged AttackAsPrimaryAction are meleed when adjacent with a
                    // melee weapon or bare hands. Otherwise they are shot at the occupied cell
                    // nearest the player.
                    if (mapObstacle.AttackAsPrimaryAction)
                    {
                        var weaponRecord = currentWeapon?.Record<WeaponRecord>();
                        if ((currentWeapon == null) || (weaponRecord == null) || weaponRecord.IsMelee)
                        {
                            if (MapSystem.IsAdjacent(creatures.Player.CreatureData.Position, targetPos))
                            {
                                playerCommandQueue.Add(new MeleeObjCommand(targetPos.X, targetPos.Y));
                                return;
                            }
                        }

                        var rpos = mapObstacle.NearestOccupiedCell(currentPosition);
                        playerCommandQueue.Add(new ShootCommand(rpos.X, rpos.Y));
                        return;
                    }
                    else
                    {
                        if (mapObstacle.Door != null)
                        {
                            // Blocked or shattered doors are meleed from any neighbouring cell
                            // (diagonals included) with a melee weapon or bare hands, and shot
                            // otherwise.
                            if (mapObstacle.Door.State == Door.DoorState.Blocked || mapObstacle.Door.State == Door.DoorState.Shattered)
                            {
                                var weaponRecord = currentWeapon?.Record<WeaponRecord>();
                                if ((currentWeapon == null) || (weaponRecord == null) || weaponRecord.IsMelee)
                                {
                                    if ((Mathf.Abs(currentPosition.X - targetPos.X) <= 1) && (Mathf.Abs(currentPosition.Y - targetPos.Y) <= 1))
                                    {
                                        playerCommandQueue.Add(new MeleeObjCommand(targetPos.X, targetPos.Y));
                                        return;
                                    }
                                }

                                playerCommandQueue.Add(new ShootCommand(targetPos.X, targetPos.Y));   
                                return;
                            }
                        }
                            
                        // From here on, doors within distance 1 are handled before the generic
                        // interaction and path logic.
                        var dist = CellPosition.Distance(currentPosition, mapObstacle.Position);
                        if (mapObstacle.Door != null && dist <= 1)
                        {
                            var door = mapObstacle.Door;
                            // A closed door with a valid surrounding is opened by interaction. An
                            // open or Remains door the player is not standing in is walked into.
                            if (door.State == Door.DoorState.Closed &&
                                MapObstacleSystem.IsValidDoorPositionToInteract(creatures, itemsOnFloor, mapEntities, mapObstacles, mapObstacle))
                            {
                                playerCommandQueue.Add(new InteractObjCommand(mapObstacle));
                                return;
                            }

                            if (door.State == Door.DoorState.Opened || door.State == Door.DoorState.Remains)
                            {
                                if (dist > 0)
                                {
                                    playerCommandQueue.Add(new MoveCommand(mapObstacle.Position.X,
                                        mapObstacle.Position.Y));
                                    return;
                                }
                            }
                        }

                        // Adjacent objects that are not an elevator, door or ladder and are
                        // interactable are used at once, without walking.
                        if (mapObstacle.IsNeighbourCell(currentPosition) && (mapObstacle.Elevator == null) && (mapObstacle.Door==null) && (mapObstacle.Ladder==null) && mapObstacle.Interactable)
                        {
                            playerCommandQueue.Add(new InteractObjCommand(mapObstacle));
                            return;
                        }

                        // If the target cell itself has no path, the pathfinder is tried on its
                        // four orthogonal neighbours in the order (-1,0), (0,-1), (0,1), (1,0).
                        // The first passable neighbour that gets a path stops the search.
                        if (!findPathToCell)
                        {
                            var needInteract = false;
                            for (int x = -1; x <= 1; x++)
                            {
                                for (int y = -1; y <= 1; y++)
                                {
                                    // The condition keeps only offsets one step away along a
                                    // single axis. Example: (1,0) gives 1 and is tried; (1,1)
                                    // gives 2 and the diagonal is skipped.
                                    if (Mathf.Abs(x) + Mathf.Abs(y) == 1) 
                                    {
                                        // The pooled list is cleared before each attempt so a
                                        // failed search leaves no stale cells for the next one.
                                        forcedPath.Clear();
                                        var mc = mapGrid.GetCell(targetCell.X + x, targetCell.Y + y);
                                        if (mc != null && mc.IsPassable(creatures.Player.DefaultPassMask))
                                        {
                                            needInteract = PathfindingSystem.FindPathToCell(mapGrid, creatures, mapController, hazardController, mc.Position, mapObstacle, creature, pathfinder, forcedPath,
                                                MapSystem.IsAdjacent(currentPosition, targetPos) && (creature != null), canForceMove);
                                            if (needInteract)
                                            {
                                                findPathToCell = needInteract;
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (needInteract)
                                {
                                    break;
                                }
                            }
                        }
                        
                        var moveToTarget = false;
                        if (findPathToCell)
                        {
                            foreach (var cell in forcedPath)
                            {
                                if ((cell.X != creatures.Player.CreatureData.Position.X) ||
                                    (cell.Y != creatures.Player.CreatureData.Position.Y))
                                {
                                    var mc = mapGrid.GetCell(cell.X, cell.Y);
                                    // Path cells are queued only if passable for the player's
                                    // default mask, and moveToTarget records that at least one
                                    // step was queued.
                                    if (mc.IsPassable(creatures.Player.DefaultPassMask))
                                    {
                                        playerCommandQueue.Add(new MoveCommand(cell.X, cell.Y));
                                        moveToTarget = true;
                                    }
                                }
                            }
                        }

                        // Non-door interactables get an interaction queued after the walk.
                        // InteractObstacle then acts only once the player has arrived next to the
                        // object.
                        if ((mapObstacle.GetComponent<Door>() == null) && mapObstacle.Interactable)
                        {
                            playerCommandQueue.Add(new InteractObjCommand(mapObstacle));
                            moveToTarget = true;
                        }

                        // If nothing was queued, execution falls through to the item, broken-door
                        // and plain-movement handling below.
                        if (moveToTarget)
                        {
                            return;
                        }
                    }
                }

                if (targetCell != null) 
                { 
                    // A cell with items gets the full path queued and then TakeItemCommand. When
                    // the path is empty, only the take is queued, and it runs on the player's
                    // current cell.
                    if (!itemsOnFloor.IsEmpty(targetCell.X, targetCell.Y)) 
                    { 
                        foreach (var cell in forcedPath)
                        {
                            if ((cell.X != creatures.Player.CreatureData.Position.X) ||
                                (cell.Y != creatures.Player.CreatureData.Position.Y))
                            {
                                playerCommandQueue.Add(new MoveCommand(cell.X, cell.Y));    
                            }
                        }
                        playerCommandQueue.Add(new TakeItemCommand());
                        return; 
                    }
                }

                if (targetCell != null)
                {
                    // A broken or blocked door cell is handled by its flag even without an
                    // obstacle. With a melee weapon or bare hands, a move is queued only from a
                    // neighbouring cell; otherwise the door is shot.
                    if (targetCell.specialFlag == MapCellSpecialFlag.ShatteredDoor ||
                        (targetCell.specialFlag == MapCellSpecialFlag.BlockedDoor))
                    {
                        var currentWeapon = creatures.Player.CreatureData.Inventory.CurrentWeapon;
                        var weaponRecord = currentWeapon?.Record<WeaponRecord>();
                        if ((currentWeapon == null) || weaponRecord.IsMelee)
                        {
                            if ((Mathf.Abs(currentPosition.X - targetPos.X) <= 1) &&
                                (Mathf.Abs(currentPosition.Y - targetPos.Y) <= 1))
                            {
                                playerCommandQueue.Add(new MoveCommand(targetPos.X, targetPos.Y));
                            }
                        }
                        else
                        {
                            playerCommandQueue.Add(new ShootCommand(targetPos.X, targetPos.Y));    
                        }
                        return;
                    }
                }

                // A target one cell away with no fence between is reached with a single move.
                // Anything else follows the computed path, using only floor and closed-door cells.
                if (CellPosition.Distance(creatures.Player.CreatureData.Position, targetPos) == 1 && !mapGrid.GetFence(creatures.Player.CreatureData.Position, targetPos))
                {
                    playerCommandQueue.Add(new MoveCommand(targetPos.X, targetPos.Y));
                }
                else
                {
                    foreach (var cell in forcedPath)
                    {
                        if ((cell.X != creatures.Player.CreatureData.Position.X) ||
                            (cell.Y != creatures.Player.CreatureData.Position.Y))
                        {
                            var mc = mapGrid.GetCell(cell.X, cell.Y, false);
                            if (mc.IsFloor)
                            {
                                playerCommandQueue.Add(new MoveCommand(cell.X, cell.Y));
                            }
                            else if (mc.Type == MapCellType.ClosedDoor)
                            {
                                playerCommandQueue.Add(new MoveCommand(cell.X, cell.Y));
                            }
                        }
                    }
                }
            }
            finally
            {
                CollectionPool<List<MapCell>, MapCell>.Release(forcedPath); 
            }
        }
        
        /// <summary>
        /// Handles the secondary click. It first turns the player toward the target. If the player
        /// already faces it, it opens a creature's options or, for an adjacent door, the door
        /// actions or a close command.
        /// </summary>
        private static void EvaluateSecondaryCursorAction(PlayerCommandQueue playerCommandQueue, GameCamera gameCam, MapRenderer mapRenderer, MapGrid mapGrid,
            Creatures creatures, ItemsOnFloor itemsOnFloor, MapObstacles mapObstacles, MapEntities mapEntities)
        {
            MapSystem.RaycastUnderCursor(gameCam, creatures, itemsOnFloor, mapObstacles, mapEntities, out var mapObstacle, out var creature);
            var cellPosition = mapRenderer.GetCellUnderCursor();
            var targetPosition = mapObstacle == null ? cellPosition : mapObstacle.GetPosition(cellPosition);
            if (creature != null)
            {
                targetPosition = creature.CreatureData.Position;
            }
            else
            {
                //If not saw creature but it exists in dark area at cell position change direction for player
                var m = creatures.GetMonster(targetPosition.X, targetPosition.Y);
                // If the raycast found no creature, a monster in the target cell is still used
                // when the player sees it or a sensor reveals it.
                if (m != null)
                {
                    if (m.IsSeenByPlayer || m.IsSensorRevealed)
                    {
                        creature = m;
                    }
                }
            }

            // When ChangeDirection reports true, this click is used up by turning. Clicking the
            // same target again while already facing it reaches the commands below.
            if (creatures.Player.ChangeDirection(targetPosition))
            {
                return;
            }
            
            // The player's own cell never opens the creature options.
            if ((creature != null) && (creature != creatures.Player))
            {
                playerCommandQueue.Add(new ShowOptionsMonsterCommand(creature));    
            }
            else if ((mapObstacle != null) && (mapObstacle.Door != null) && MapSystem.IsAdjacent(targetPosition, creatures.Player.CreatureData.Position))
            {
                // Only adjacent doors are handled. A closed door gets the action list; an open
                // door gets a close command, and only when its surroundings allow closing.
                if (mapObstacle.Door.State == Door.DoorState.Closed)
                {
                    playerCommandQueue.Add(new ShowDoorActionsListCommand(mapObstacle.Door));
                } 
                else if (mapObstacle.Door.State == Door.DoorState.Opened && MapObstacleSystem.IsValidDoorPositionToInteract(creatures, itemsOnFloor, mapEntities, mapObstacles, mapObstacle))
                {
                    playerCommandQueue.Add(new CloseDoorCommand(mapObstacle.Door));
                }
            }
        }
    }
}
