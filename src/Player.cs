/*
 * Runs the player-controlled creature in a turn-based dungeon. It counts the action points used in
 * each turn and handles slow, normal and run movement states, which can be switched at once or
 * deferred to the next turn. It ticks multi-turn weapon reloads through item lock counters and
 * turns most combat, wound, crafting and consumption events into perk-progress actions through
 * RaisePerkAction. The shared counters _actionPointsProcessed, _apRefundPending and
 * _apRefundGranted are kept in step by the IsProcessing setter, ProcessActionPoint and
 * NextTurnStarted. It can also swap the controlled mercenary and its 3D view for a quasimorph or
 * another mercenary, keeping the original view so MutateBack or SetOriginalMercenary can restore
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.Events;

namespace MELLAFEN
{
    public class Player : Creature
    {
        #region var

        /// <summary>
        /// Weapons now locked mid-reload. ProcessActionPoint lowers each one's LockCounter and
        /// completes the reload when the counter is 1. IsReloadingWeapon is true while any entry
        /// remains, and OnAfterLoad rebuilds the list from locked weapons found in the inventory.
        /// </summary>
        private readonly List<BasePickupItem> _weaponsToReload = new List<BasePickupItem>();
        /// <summary>
        /// Scratch list that RefreshVisibleMonsters clears and refills before each war-crime or
        /// conversion pass, so it holds only monsters seen at that moment.
        /// </summary>
        private readonly List<Creature> _visibleCreatures = new List<Creature>();
        /// <summary>
        /// Movement state recorded by SkipTurn. NextTurnStarted acts on it only when it is Slow,
        /// raising SkipTurnStealth and resetting it to None.
        /// </summary>
        private CreatureMovementState _movementStateOnSkipTurn = CreatureMovementState.None;
        /// <summary>
        /// Set when a melee wound refunds an action point. When processing next ends, the
        /// IsProcessing setter consumes this flag instead of counting the point, so the refunded
        /// action costs nothing.
        /// </summary>
        private bool _apRefundPending;
        /// <summary>
        /// Limits AP refunds to one until ProcessActionPoint clears it near its end. While it is
        /// set, the first-action-point health regeneration is also skipped, so the extra inserted
        /// slot does not heal a second time.
        /// </summary>
        private bool _apRefundGranted;
        /// <summary>
        /// View built for a quasimorph or substitute mercenary; it is destroyed when MutateBack or
        /// SetOriginalMercenary restores the original.
        /// </summary>
        private Creature3dView _mutatedView;
        /// <summary>
        /// The mercenary's own view, hidden but kept while _mutatedView is active so it can be
        /// reactivated instead of rebuilt.
        /// </summary>
        private Creature3dView _originalView;
        protected override bool _putCorpse => false;
        /// <summary>
        /// Obstacle flags combined with bitwise OR and returned unchanged by DefaultPassMask.
        /// </summary>
        private ObstacleType _defaultPassMask = ObstacleType.Monster | ObstacleType.Mine | ObstacleType.OneWayCorridor | ObstacleType.Player | ObstacleType.BlockedDoor | ObstacleType.ClosedDoor;

        /// <summary>
        /// Set by ChangeDirection when markActionFlag is passed and cleared at the start of each
        /// ProcessActionPoint. While it is set, movement-state changes are deferred to the next
        /// turn.
        /// </summary>
        [Save] public bool AnyActionProcessedFlag { get; set; }

        /// <summary>
        /// Read by ProcessActionPoint right after the monster flags are refreshed, to clear queued
        /// commands and raise OnEnemySpotted, then reset. Like AnyActionProcessedFlag, it forces
        /// state changes to be deferred.
        /// </summary>
        [Save] public bool HasSpottedEnemyThisAP { get; set; }

        /// <summary>
        /// Movement state waiting to be applied by NextTurnStarted; None means no change is
        /// pending.
        /// </summary>
        public CreatureMovementState ForcedNextState { get; set; } = CreatureMovementState.None;
        public Mercenary Mercenary { get; private set; }
        public bool IsReloadingWeapon => _weaponsToReload.Count > 0;
        public bool IsThrowingWeapon { get; private set; }
        public bool PreviousTurnSkiped;
        public override bool ApRefundGranted => _apRefundGranted;
        /// <summary>
        /// State changes are accepted only while this creature holds the turn and no view animation
        /// is running.
        /// </summary>
        public bool CanChangeMoveState => IsProcessing && !Creature3dView.AnimationInProgress;
        public bool FreeInteractObstacles => MovementState == CreatureMovementState.Slow;

        /// <summary>
        /// Same as FreeInteractObstacles, except that a mutated quasimorph never gets free
        /// inventory use.
        /// </summary>
        public bool FreeInventoryUse => MovementState == CreatureMovementState.Slow && !MutatedQuasimorph;

        public bool IsInvisible;

        /// <summary>
        /// Starts with an empty handler, so ProcessDeath can invoke it even when nothing has
        /// subscribed.
        /// </summary>
        public event Action PlayerDied = () => { };

        #endregion

        /// <summary>
        /// Ending processing (true to false) counts one action point unless a refund is pending, in
        /// which case the refund is consumed instead. Starting processing (false to true) with the
        /// counter already at the maximum drops straight back to false through the field, so no
        /// extra point is counted.
        /// </summary>
        public override bool IsProcessing
        {
            get => _isProcessing;
            set
            {
                var prevState = _isProcessing;
                _isProcessing = value;
                // Only a real transition counts. Repeated false assignments, as in SkipTurn
                // followed by a stun, add nothing.
                if (!value && value != prevState)
                {
                    if (_apRefundPending)
                        _apRefundPending = false;
                    else
                        _actionPointsProcessed++;
                }
                if (value && value != prevState)
                {
                    // StoneSkin caps the turn at one action point whatever the movement state. The
                    // same formula appears in ActionPointsLeft and ProcessActionPoint, and the
                    // three must stay in step.
                    var maxAP = CreatureData.EffectsController.HasAnyEffect<StoneSkin>() ? 1 : (int)MoveSystem.GetMaxActionPoints(MovementState, CreatureData);
                    // Example: running with a maximum of 3 and 3 already processed, the creature
                    // is handed the turn but gives it back at once.
                    if (_actionPointsProcessed == maxAP) _isProcessing = false;
                }
            }
        }
        /// <summary>
        /// Clamped because the counter can exceed a smaller maximum after a state change. With a
        /// maximum of 2 and 3 processed this returns 0 rather than -1; with a maximum of 3 and 1
        /// processed it returns 2.
        /// </summary>
        public override int ActionPointsLeft
        {
            get
            {
                var maxAP = CreatureData.EffectsController.HasAnyEffect<StoneSkin>() ? 1 : (int)MoveSystem.GetMaxActionPoints(MovementState, CreatureData);
                return Mathf.Clamp(maxAP - _actionPointsProcessed, 0, maxAP);
            }
        }

        public override ObstacleType DefaultPassMask => _defaultPassMask;

        /// <summary>
        /// Rebinds the player to a mercenary's data. ClearDependencies runs before ConfigureData so
        /// the data is freshly attached, and each call adds a MercenaryOnPerkLevelUp subscription,
        /// which OnDestroy removes from the Mercenary current at that time. The HUD effect list is
        /// then redrawn from the new effects controller.
        /// </summary>
        public void ConfigureMercenary(Mercenary mercenary)
        {
            Mercenary = mercenary;
            Mercenary.ClearDependencies();
            ConfigureData(mercenary.CreatureData);
            Mercenary.OnPerkLevelUp += MercenaryOnPerkLevelUp;
            UI.Get<DungeonHudScreen>().Effects.Refresh(CreatureData.EffectsController, false);
        }

        public override void Configure3dView(Creature3dView creature3dView)
        {
            base.Configure3dView(creature3dView);
            CreatureData.EffectsController.RefreshVisualState();
            // Runs after the base setup and after the effect visuals are reapplied to the new
            // view.
            creature3dView.ConfigureForPlayer();
        }

        /// <summary>
        /// Rebuilds runtime state after a save is loaded. It attaches the raid mercenary, resumes
        /// pending reloads, builds the view, reapplies any mutation or substitution, registers turn
        /// slots, sets up environment and camera, and finally handles a player who was already
        /// dead.
        /// </summary>
        public override void OnAfterLoad()
        {
            // The loaded position is written into the raid mercenary's data before
            // ConfigureMercenary passes that data to ConfigureData, so the player stays on the
            // saved cell.
            _mercenaries.MercenaryInRaid.CreatureData.Position = CreatureData.Position;
            ConfigureMercenary(_mercenaries.MercenaryInRaid);

            // Any weapon saved while locked is taken to be mid-reload and goes back into
            // _weaponsToReload, so its LockCounter keeps ticking down in ProcessActionPoint.
            void OnWeaponConfigure(ItemStorage storage)
            {
                foreach (var item in storage.Items)
                {
                    if (item.Locked && item.Is<WeaponRecord>()) //IN FIREARM AND LOCKED
                    {
                        _weaponsToReload.Add(item);
                    }
                }
            }

            foreach (var storage in CreatureData.Inventory.AllContainers)
            {
                OnWeaponConfigure(storage);
            }
            
            // The view is created from the now-configured data's actor, skin and hair values.
            Configure3dView(CreatureFactory.Instance.CreateCreature3dView(transform, CreatureData.ActorId, CreatureData.SkinIndex, CreatureData.HairType, CreatureData.HairColorHex, false, false));
            base.OnAfterLoad();

            var mutatedQuasimorph = _mercenaries.MutatedQuasimorph;
            // Mutation and substitution are reapplied without LOS refresh or visual effects, since
            // the load path refreshes the camera and environment below.
            if (mutatedQuasimorph != null) MutateToQuasimorph(mutatedQuasimorph, false, false);
            if (_mercenaries.ChangedMercenary != null) SetMercenary(_mercenaries.ChangedMercenary, false);
            
            // The player is inserted at the front of the turn order once per possible action
            // point. The IsProcessing setter and ProcessActionPoint end the slots beyond the
            // current state's maximum.
            for (var i = 0; i < MoveSystem.GetMaxPossibleActionPoints(CreatureData); i++)
            {
                _turnController.InsertFirstContender(this);
            }
            
            var playerCell = _mapGrid.GetCell(CreatureData.Position, true);
            // The environment is initialised from the cell under the player; OnStartMoved and
            // OnThrowBack later switch it as the player changes cells.
            _environmentManager.Initialize(playerCell.environmentIndex);
            _gameCamera.GetComponent<GraphicChangedTracker>().ManualRefresh();
            _gameCamera.Configure(transform);

            _gameCamera.SetDefaultZoom();

            CreatureData.Inventory.CanHaveVest = true;

            // A player saved dead is taken out of the turn order, reported to the game mode, and
            // put into the death pose. The animator time scale of 1000 makes the animation finish
            // almost at once.
            if (CreatureData.Health.Dead)
            {
                _turnController.RemoveContender(this);
                DungeonGameMode.Instance.PlayerAlreadyDead(CreatureData.Health.ReasonOfDeath);
                Creature3dView.PlayAnimation(AnimationType.Death, false);
                Creature3dView.AnimatorController.TimeScale = 1000;
            }
        }

        /// <summary>
        /// Resets the per-turn counter and applies any deferred movement state. A Slow skip
        /// recorded by SkipTurn is then rewarded once.
        /// </summary>
        public override void NextTurnStarted()
        {
            base.NextTurnStarted();
            _actionPointsProcessed = 0;
            if (ForcedNextState != CreatureMovementState.None)
            {
                MovementState = ForcedNextState;
                ForcedNextState = CreatureMovementState.None;
            }

            if (_movementStateOnSkipTurn == CreatureMovementState.Slow)
            {
                RaisePerkAction(PerkLevelUpActionType.SkipTurnStealth);
                _movementStateOnSkipTurn = CreatureMovementState.None;
            }
        }

        /// <summary>
        /// Handles the start of one action point. It refreshes spotting flags, enforces the point
        /// cap and applies first-point regeneration, then runs the base logic. After that it
        /// refreshes the HUD, ends the point early on stun, and ticks gear breakage and reloads
        /// before the tutorial and win checks.
        /// </summary>
        public override void ProcessActionPoint()
        {
            if (CreatureData.Health.Dead) { IsProcessing = false; return; }

            // Monster and ally flags are refreshed first, so the spotted flag checked next
            // reflects the current position.
            CreatureSystem.RefreshMonstersAndEntitiesFlags(_mapGrid, _creatures, _mapEntities, CreatureData.Position, this);
            CreatureSystem.RefreshPlayerAllyFlags(_creatures, _mapGrid);
            if (HasSpottedEnemyThisAP) 
            {
                _commandQueue.Clear();
                RaisePerkAction(PerkLevelUpActionType.OnEnemySpotted);
            }

            // Per-point flags reset here, after the spotted handling, so a spot is acted on
            // exactly once.
            AnyActionProcessedFlag = false;
            HasSpottedEnemyThisAP = false;
            _apRefundPending = false;

            var maxAP = CreatureData.EffectsController.HasAnyEffect<StoneSkin>() ? 1 : (int)MoveSystem.GetMaxActionPoints(MovementState, CreatureData);
            // Already at the cap, for example after switching to a state with fewer points.
            // Setting IsProcessing to false may add one to the counter, so the counter is forced
            // back to the maximum afterwards.
            if (_actionPointsProcessed >= maxAP)
            {
                IsProcessing = false;
                _actionPointsProcessed = maxAP;
                return;
            }

            // Regeneration applies only on the turn's first action point and not on a refund slot.
            // Example: flat bonus 2 and max health 80 with a 0.05 multiplier gives 2 + 4 = 6
            // restored.
            if (CreatureData.Health.Alive && ActionPointsProcessed == 0 && !_apRefundGranted)
            {
                var healthRegen = CreatureData.GetHealthRegenBonus() + Mathf.RoundToInt(CreatureData.Health.MaxValue * CreatureData.GetMaxHealthRegenPercentMult());
                if (healthRegen != 0)
                {
                    CreatureData.Health.Restore(healthRegen);
                }
            }
            base.ProcessActionPoint();

            // Seeing any monster cancels queued commands so multi-step orders stop once enemies
            // appear.
            if (CreatureSystem.IsSeeMonsters(_creatures, _mapGrid)) _commandQueue.Clear();

            var dungeonHudScreen = UI.Get<DungeonHudScreen>();
            dungeonHudScreen.RefreshPain();
            dungeonHudScreen.RefreshUltimatePerk();
            CreatureData.Inventory.CheckLockStates();

            // A stunned player loses the point: processing ends, an idle or wait pose plays, and
            // queued commands are dropped. Reloads and gear checks below are skipped for this
            // point.
            if (CreatureData.Health.Alive && WoundSystem.HasAnyStun(CreatureData.EffectsController))
            {
                IsProcessing = false;
                Creature3dView.PlayWaitAnimation();
                Creature3dView.PlayAnimation(AnimationType.Idle, false);
                _commandQueue.Clear();
                return;
            }

            ProcessBrokenBackpackOrVest();

            var weaponsReloaded = false;
            // Walks backwards because finished entries are removed inside the loop. A counter of 3
            // becomes 2 and then 1, and the third point completes the reload.
            for (int i = _weaponsToReload.Count - 1; i >= 0; i--)
            {
                var weaponToReload = _weaponsToReload[i];
                if (weaponToReload.LockCounter == 1)
                {
                    weaponToReload.LockCounter = 0;
                    var weaponReloadComponent = weaponToReload.Comp<WeaponComponent>();
                    // Ammo is only now raised to the amount StartReload computed, so the weapon
                    // stays at its old count while locked.
                    weaponReloadComponent.CurrentAmmo = weaponReloadComponent.LastReloadAmount;
                    _weaponsToReload.Remove(weaponToReload);
                    weaponsReloaded = true;
                }
                else
                {
                    --weaponToReload.LockCounter;
                    // Any pending reload, finished or not, triggers the refresh below, so the
                    // reloading animation replays every point.
                    weaponsReloaded = true;
                    UI.Get<DungeonHudScreen>().RefreshWeapon();
                }
            }

            if (weaponsReloaded)
            {
                CreatureData.Inventory.CheckLockStates();
                RefreshVisualAfterReloadOperation();
            }

            // Clearing the grant here reopens melee AP refunds from the next action point.
            _apRefundGranted = false;
            TutorialSystem.CheckPuddlesAndJammerTriggers(_storyTriggers, _missions, _raidMetadata, _mapGrid,
               _mapObstacles, CreatureData.Position, CreatureData.GetLosLevel());

            // Item-based win conditions are checked after every point, against the inventory and
            // the spaceship.
            _raidMetadata.WinCondition.CheckItemConditions(CreatureData.Inventory, _magnumSpaceship);
        }

        public override void ResetActionPointsProcessed()
        {
            _actionPointsProcessed = 0;
        }

        /// <summary>
        /// States outside Slow, Normal and Run leave the move time scale unchanged.
        /// </summary>
        public override void RefreshAnimationsSpeed()
        {
            switch (MovementState)
            {
                case CreatureMovementState.Slow: Creature3dView.AnimatorController.MoveTimeScale = Data.Global.PlayerSlowMoveTimeScale; break;
                case CreatureMovementState.Normal: Creature3dView.AnimatorController.MoveTimeScale = Data.Global.PlayerNormalMoveTimeScale; break;
                case CreatureMovementState.Run: Creature3dView.AnimatorController.MoveTimeScale = Data.Global.PlayerRunMoveTimeScale; break;
            }
        }

        /// <summary>
        /// Records the state for the next turn's stealth reward, then ends the current point, which
        /// the IsProcessing setter counts.
        /// </summary>
        public void SkipTurn()
        {
            switch (MovementState)
            {
                case CreatureMovementState.Slow: { _movementStateOnSkipTurn = CreatureMovementState.Slow; break; }
                case CreatureMovementState.Normal: { _movementStateOnSkipTurn = CreatureMovementState.Normal; break; }
                case CreatureMovementState.Run: { _movementStateOnSkipTurn = CreatureMovementState.Run; break; }
            }

            IsProcessing = false;
        }

        /// <summary>
        /// Checks run in priority order. The no-signal wound blocks spotting outright; sonar or the
        /// revealing-signal perk allows it in any state. Otherwise walking or running needs the
        /// matching wound effect, and Slow always qualifies. Example: running without the
        /// run-signal effect returns false.
        /// </summary>
        public bool IsAbleToSpotAnEnemy()
        {
            if (CreatureData.EffectsController.HasAnyEffect<WoundEffectNoSpottedSignal>()) return false;
            if (CreatureData.EffectsController.HasAnyEffect<NeuralSonar>()) return true;
            if (PerkSystem.GetPerkParameterBool(CreatureData, "BRevealingSignal")) return true;
            if ((MovementState == CreatureMovementState.Normal && CreatureData.EffectsController.HasAnyEffect<WoundEffectWalkSpottedSignal>()) ||
                (MovementState == CreatureMovementState.Run && CreatureData.EffectsController.HasAnyEffect<WoundEffectRunSpottedSignal>())) return true;
            if (MovementState == CreatureMovementState.Slow) return true;
            return false;
        }

        public override bool ChangeDirection(CellPosition dirPos, bool playAnim = true, bool updateLos = true, bool markActionFlag = false)
        {
            var dirResult = base.ChangeDirection(dirPos, playAnim, updateLos, markActionFlag);
            // Turning marks the point as used only when asked, which then defers any
            // movement-state change to the next turn.
            if (markActionFlag) AnyActionProcessedFlag = true;
            return dirResult;
        }

        public override void ForceNextTurnMoveState(CreatureMovementState movementState)
        {
            // Only stores the state; NextTurnStarted applies it.
            ForcedNextState = movementState;
        }

        protected override Perk GetUltimate() => Mercenary.CreatureData.UltimatePerk;

        /// <summary>
        /// On a perk level-up, MovementState is assigned its current value and the current qmorphos
        /// stage is reapplied, so values derived from perks are recomputed before the notification
        /// shows.
        /// </summary>
        private void MercenaryOnPerkLevelUp(PerkRecord obj)
        {
            MovementState = MovementState;
            OnQmorphStageChanged(_qmorphosController.Now, false); //stage dirty false anyway here
            UI.Staff.NotificationPanel.AddPerkLevelUpNotify(obj);
        }

        public void RaisePerkAction(PerkLevelUpActionType actionType, int exp = -1)
        {
            // An exp of -1 is passed through to PerkSystem when the caller gives no amount.
            PerkSystem.RaisePerkAction(actionType, Mercenary, _perkFactory, exp);
        }

        public override Inventory CloneInventoryForCorpse()
        {
            // Returns the player's own inventory object, not a new one.
            return CreatureData.Inventory;
        }

        /// <summary>
        /// Steps Slow to Normal to Run through enum arithmetic, which relies on those three values
        /// being consecutive. After any action this point, the change is stored in ForcedNextState.
        /// A second press edits that pending value, and it is cancelled when it equals the current
        /// state. Example: Slow with one point used gives Forced Normal, then another press gives
        /// Forced Run.
        /// </summary>
        public void ChangeMoveStateToNext()
        {
            if (!CanChangeMoveState) return;
            // The no-run wound blocks moving up whenever the current or pending state is Normal.
            if ((MovementState == CreatureMovementState.Normal || ForcedNextState == CreatureMovementState.Normal)
               && CreatureData.EffectsController.HasAnyEffect<WoundEffectNoRun>()) return;

            if (ForcedNextState != CreatureMovementState.None)
            {
                if (ForcedNextState == CreatureMovementState.Slow || ForcedNextState == CreatureMovementState.Normal)
                {
                    // A pending Run is left as is; only Slow and Normal pending states step up.
                    ForcedNextState = ForcedNextState + 1;
                }
                if (ForcedNextState == MovementState) ForcedNextState = CreatureMovementState.None;
                return;
            }

            if (MovementState == CreatureMovementState.Slow || MovementState == CreatureMovementState.Normal)
            {
                if (_actionPointsProcessed > 0 || AnyActionProcessedFlag || HasSpottedEnemyThisAP)
                {
                    ForcedNextState = MovementState + 1;
                    return;
                }
                // Nothing done yet this point, so the state changes at once.
                MovementState++;
            }
        }

        /// <summary>
        /// Mirror of ChangeMoveStateToNext going down, gated by the no-stealth wound. Example:
        /// current Normal with pending Run goes to pending Normal, which equals the current state
        /// and so cancels the pending change.
        /// </summary>
        public void ChangeMoveStateToPrev()
        {
            if (!CanChangeMoveState) return;
            if ((MovementState == CreatureMovementState.Normal || ForcedNextState == CreatureMovementState.Normal)
               && CreatureData.EffectsController.HasAnyEffect<WoundEffectNoStealth>()) return;

            if (ForcedNextState != CreatureMovementState.None)
            {
                if (ForcedNextState == CreatureMovementState.Normal && CreatureData.EffectsController.HasAnyEffect<WoundEffectNoStealth>()) return;

                if (ForcedNextState == CreatureMovementState.Run || ForcedNextState == CreatureMovementState.Normal)
                {
                    ForcedNextState = ForcedNextState - 1;
                }
                if (ForcedNextState == MovementState) ForcedNextState = CreatureMovementState.None;
                return;
            }

            if (MovementState == CreatureMovementState.Normal || MovementState == CreatureMovementState.Run)
            {
                if (_actionPointsProcessed > 0 || AnyActionProcessedFlag || HasSpottedEnemyThisAP)
                {
                    ForcedNextState = MovementState - 1;
                    return;
                }
                MovementState--;
            }
        }

        protected override void InventoryOnBodyEquipmentSlotChanged()
        {
            base.InventoryOnBodyEquipmentSlotChanged();

            // Body equipment changes can swap the vest, so the HUD vest panel is redrawn.
            UI.Get<DungeonHudScreen>().RefreshVest();
        }

        protected override void InventoryOnWeaponChanged()
        {
            base.InventoryOnWeaponChanged();
            UI.Get<DungeonHudScreen>().RefreshWeapon();
            // The line-of-sight angle depends on the held weapon, so fog and visibility are
            // recomputed after any weapon change or swap.
            MapSystem.RefreshLosAngle(_mapController, _creatures,
               _mapObstacles, _itemsOnFloor, _mapRenderer, _mapEntities, _mapGrid, _fireController, _visibilities);
        }

        protected override void InventoryOnWeaponSwaped()
        {
            base.InventoryOnWeaponSwaped();
            MapSystem.RefreshLosAngle(_mapController, _creatures, _mapObstacles, _itemsOnFloor, _mapRenderer,
               _mapEntities, _mapGrid, _fireController, _visibilities);
        }

        protected override void InventoryOnWeightChanged()
        {
            base.InventoryOnWeightChanged();
            // The weight label exists only on the inventory screen, so it is refreshed only while
            // that screen shows.
            if (UI.IsShowing<InventoryScreen>())
            {
                UI.Get<InventoryScreen>().RefreshWeight();
            }
        }

        protected override void StarvationOnValueChanged(int obj)
        {
            base.StarvationOnValueChanged(obj);
            UI.Get<DungeonHudScreen>().RefreshStarvation();
        }

        /// <summary>
        /// Reacts to a health change. It shows flying damage in some cases, feeds pain, raises each
        /// low-health perk action whose threshold was crossed downward, and plays the death injury
        /// sound.
        /// </summary>
        protected override void HealthOnValueChanged(int obj)
        {
            if (obj < 0 || CreatureData.Health.ReasonOfDeath == HealthInfo.DeathReason.WoundActionDamage
               || CreatureData.Health.ReasonOfDeath == HealthInfo.DeathReason.WoundEatDamage || CreatureData.Health.ReasonOfDeath == HealthInfo.DeathReason.WoundMoveDamage
               || CreatureData.Health.ReasonOfDeath == HealthInfo.DeathReason.WoundDotDamage)
            {
                UI.Get<DungeonHudScreen>().AddFlyingDamage(this, obj);
            }

            CreatureData.PainThreshold.OnDamageGained(obj, CreatureData.GetPainMult());

            HealthInfo healthInfo = CreatureData.Health;
            // The handler receives the change with damage positive, so adding it back gives the
            // previous value. For example, 30 now after 20 damage means 50 before.
            int prevValue = healthInfo.Value + obj;
            int maxValue = healthInfo.MaxValue;
            // A zero maximum yields 0 rather than dividing by zero.
            float prevPercent = maxValue > 0 ? (float)prevValue / maxValue : 0f;
            float currPercent = healthInfo.Percent;

            // Fires only on a downward crossing. Example: max 100, 55 before and 35 after crosses
            // 0.5 and 0.4 and raises both; falling from 35 to 25 raises only the 0.3 action.
            void CheckThreshold(float threshold, PerkLevelUpActionType action)
            {
                if (prevPercent > threshold && currPercent <= threshold)
                    RaisePerkAction(action);
            }

            CheckThreshold(0.5f, PerkLevelUpActionType.HealthBelow50Percent);
            CheckThreshold(0.4f, PerkLevelUpActionType.HealthBelow40Percent);
            CheckThreshold(0.3f, PerkLevelUpActionType.HealthBelow30Percent);
            CheckThreshold(0.2f, PerkLevelUpActionType.HealthBelow20Percent);

            UI.Get<DungeonHudScreen>().RefreshHealth();
            // The death sound plays only when the value before this change was not below zero.
            if (CreatureData.Health.Dead && prevValue >= 0) PlayInjureSound(true);
        }

        public override void ActivateAttackedTrigger(bool wasHit)
        {
            RaisePerkAction(PerkLevelUpActionType.PlayerAttacked);
            if (wasHit) RaisePerkAction(PerkLevelUpActionType.PlayerHitted);
        }

        public override void ActivateDodgedTrigger()
        {
            RaisePerkAction(PerkLevelUpActionType.EnemyAttackMissed);
        }

        public override void ActivateCanibalizmTrigger()
        {
            RaisePerkAction(PerkLevelUpActionType.EatRawHumanMeat);
            _statistics.IncreaseStatistic(StatisticType.Cannibalism, 1);
        }

        /// <summary>
        /// Kills, crits and explosion kills also run WarCrimeProceed against the monsters seen now;
        /// range kills do only that.
        /// </summary>
        public override void ActivateMeleeKillTrigger()
        {
            RaisePerkAction(PerkLevelUpActionType.MeleeKill);
            WarCrimeProceed();
        }

        public override void ActivateRangeKillTrigger()
        {
            WarCrimeProceed();
        }

        /// <summary>
        /// Called at the start of StartReload, so the perk action and recharge run even before the
        /// reload time is known.
        /// </summary>
        public override void ActivateReloadTrigger()
        {
            RaisePerkAction(PerkLevelUpActionType.OnWeaponReload);
            RechargeOnReloadProceed();
        }

        public override void ActivateExplosionKillTrigger()
        {
            RaisePerkAction(PerkLevelUpActionType.AnyKill);
            WarCrimeProceed();
        }

        public override void ActivateExplosionHitTrigger()
        {
            RaisePerkAction(PerkLevelUpActionType.ExplosionHitOnEnemy);
        }

        public override void ActivateBarrelExplosionTrigger()
        {
            RaisePerkAction(PerkLevelUpActionType.ExplodeBarrel);
        }

        public override void ActivateBrokeObstacleTrigger()
        {
            RaisePerkAction(PerkLevelUpActionType.BrokeObstacles);
        }

        public override void ActivateAmputationTrigger(bool victim)
        {
            // The same trigger serves both sides: victim true counts an amputation suffered, and
            // false counts one inflicted by the player.
            RaisePerkAction(victim ? PerkLevelUpActionType.GetAmputationInCombat : PerkLevelUpActionType.RipLimbInCombat);
            _statistics.IncreaseStatistic(victim ? StatisticType.AmputatedFromMe : StatisticType.AmputationsByMe, 1);
        }

        public override void ActivateWoundInflictionTrigger()
        {
            RaisePerkAction(PerkLevelUpActionType.OnWoundInflict);
        }

        public override void ActivatePhysicalWoundInflictionTrigger()
        {
            RaisePerkAction(PerkLevelUpActionType.OnPhysicalWoundInflict);
        }

        public override void ActivateElementalWoundInflictionTrigger()
        {
            RaisePerkAction(PerkLevelUpActionType.OnElementalWoundInflict);
        }

        /// <summary>
        /// Besides the perk action, a melee wound may refund the action point, at most once until
        /// ProcessActionPoint clears the grant.
        /// </summary>
        public override void ActivateMeleeWoundInflictionTrigger()
        {
            RaisePerkAction(PerkLevelUpActionType.OnMeleeWoundInflict);

            // With a restore chance of 0.25 this succeeds about a quarter of the time. Success
            // inserts another slot for this player right after the current one, and the pending
            // flag stops the current point from being counted when it ends.
            if (!_apRefundGranted && UnityEngine.Random.Range(0f, 1f) < CreatureData.GetRestoreActionPointChance())
            {
                _apRefundPending = true;
                _apRefundGranted = true;
                _turnController.InsertNext(this);
            }
        }

        public override void ActivateRangedWoundInflictionTrigger()
        {
            base.ActivateRangedWoundInflictionTrigger();
        }

        public override void ActivateDmgAbsorbedTrigger()
        {
            RaisePerkAction(PerkLevelUpActionType.DmgAbsorbedByResist);
        }

        public override void ActivatePhysicalDmgAbsorbedTrigger()
        {
            RaisePerkAction(PerkLevelUpActionType.PhysicalDmgAbsorbedByResist);
        }

        public override void ActivateElementalDmgAbsorbedTrigger()
        {
            RaisePerkAction(PerkLevelUpActionType.ElementalDmgAbsorbedByResist);
        }

        public override void ActivateOnAllyDeathTrigger()
        {
            RaisePerkAction(PerkLevelUpActionType.OnAllyDeath);
        }

        public override void ActivateLastBulletTrigger()
        {
            RaisePerkAction(PerkLevelUpActionType.ShotLastBullet);
        }

        public override void ActivateFirstBulletTrigger()
        {
            RaisePerkAction(PerkLevelUpActionType.ShotFirstBullet);
        }

        public override void ActivateBelowAmmoTrigger(PerkLevelUpActionType actionType)
        {
            RaisePerkAction(actionType);
        }

        public override void ActivatePutFireTrigger()
        {
            RaisePerkAction(PerkLevelUpActionType.PutFireOnEnemy);
        }

        public override void ActivateTakeBurnTrigger()
        {
            RaisePerkAction(PerkLevelUpActionType.OnTakingBurn);
        }

        public override bool TryPickDirectChannelRedirectTarget(out Creature newTarget)
        {
            newTarget = null;
            // newTarget is set to null first, so the out value is defined even when the perk flag
            // is absent and the ally picker is never called.
            return PerkSystem.GetPerkParameterBool(CreatureData, "BDirectChannel") &&
                   _creatures.TryPickRandomAlly(CreatureData, out newTarget, false);
        }

        /// <summary>
        /// Melee strike on a door. Damage is rolled from the creature's melee range, or from the
        /// weapon's range instead when a usable melee weapon is held, which also wears it. Unity's
        /// integer Random.Range excludes its upper bound, hence the +1.
        /// </summary>
        public override void ProcessMeleeAttackOnDoor(Door door, BasePickupItem weapon)
        {
            var maxDmg = UnityEngine.Random.Range(CreatureData.MeleeDamage.minDmg, CreatureData.MeleeDamage.maxDmg + 1);

            var breakableComp = weapon?.Comp<BreakableItemComponent>();
            var weaponComp = weapon?.Comp<WeaponComponent>();
            var weaponRecord = weapon?.Record<WeaponRecord>();
            // Weapons that take melee damage from the creature, broken weapons, and non-melee
            // weapons fall back to creature damage and are not worn.
            if (weapon != null && weaponComp.Melee && !weaponRecord.GetMeleeDamageFromCreature
               && !breakableComp.IsBroken)
            {
                var fragileBonus = 1;
                if (ItemTraitSystem.TryGetValue(weaponComp.Traits, "IFragile", out int traitFragile))
                {
                    fragileBonus += traitFragile;
                }

                // Wear is 1 plus any IFragile trait value, so IFragile 2 costs 3 durability per
                // hit.
                breakableComp.Break(fragileBonus);
                maxDmg = UnityEngine.Random.Range(weaponComp.Damage.minDmg, weaponComp.Damage.maxDmg + 1);
            }

            UI.Get<DungeonHudScreen>().RefreshWeapon();
            PlayMeleeAttackSound(false);
            // The damage is cast to short for the door. When ReceiveDamage returns true, the door
            // tooltip is hidden.
            if (door.ReceiveDamage((short)maxDmg))
            {
                UI.Hide<DoorTooltip>();
            }
        }

        /// <summary>
        /// Starts a multi-turn reload. The reload systems fill the weapon at once, so the old ammo
        /// is saved first. The computed amount is moved into LastReloadAmount and the old amount is
        /// put back, leaving the weapon locked at its old count until the reload completes.
        /// </summary>
        public void StartReload(BasePickupItem weaponToReload, BasePickupItem ammo = null)
        {
            ActivateReloadTrigger();

            var weaponRec = weaponToReload.Record<WeaponRecord>();
            int reloadTurnModifier = 0;

            var vestRec = CreatureData.Inventory.VestSlot.First?.Record<VestRecord>();

            WeaponDescriptor weaponDescriptor = weaponToReload.View<WeaponDescriptor>();
            WeaponComponent weaponComp = weaponToReload.Comp<WeaponComponent>();
            SingletonMonoBehaviour<SoundController>.Instance.PlaySound(GetSoundContext(), weaponDescriptor.RandomReloadSoundBank);

            bool clearLastUsedAmmo = false;
            var savedCurrAmmo = weaponComp.CurrentAmmo;
            // Starts true only when explicit ammo comes from the vest store; the automatic reload
            // paths overwrite it through their out parameter.
            var reloadFromVest =
               ammo != null && ReferenceEquals(ammo.Storage, CreatureData.Inventory.VestStore);

            if (weaponRec.WeaponClass == WeaponClass.GrenadeLauncher)
            {
                // No ammo given, or a self-charging weapon, lets the reload system pick ammo from
                // all storages.
                if (ammo == null || weaponComp.IsSelfcharging)
                {
                    ReloadLauncherSystem.Reload(weaponToReload, CreatureData.Inventory.Storages, out reloadFromVest);
                }
                else
                {
                    ReloadLauncherSystem.Reload(weaponToReload, ammo, ref clearLastUsedAmmo);
                }
            }
            else
            {
                // Loaded with a different ammo type than the one chosen, the weapon is unloaded
                // through the inventory screen first.
                if (weaponComp.CurrentAmmo > 0 && ammo != null && !ammo.Id.Equals(weaponComp.CurrentAmmoType.Id))
                {
                    UI.Get<InventoryScreen>().TryUnloadWeapon(weaponToReload, true);
                }

                if (ammo == null || weaponComp.IsSelfcharging)
                {
                    ReloadWeaponSystem.Reload(weaponToReload, CreatureData.Inventory.Storages, out reloadFromVest, false);
                }
                else
                {
                    ReloadWeaponSystem.Reload(weaponToReload, ammo, ref clearLastUsedAmmo, true, false);
                }
            }

            if (reloadFromVest)
            {
                // The vest's reload modifier applies only when the ammo came from the vest.
                reloadTurnModifier = vestRec?.ReloadTurnMod ?? 0;
            }
            
            // A weapon in the servo-arm slot adds the backpack's reload modifier, when a backpack
            // is worn.
            if (weaponToReload.Storage == CreatureData.Inventory.ServoArmSlot)
            {
                var backpack = CreatureData.Inventory.BackpackSlot.First;
                if (backpack != null)
                {
                    var backpackRecord = backpack.Record<BackpackRecord>();
                    reloadTurnModifier += backpackRecord.ReloadTurnMod;
                }
            }

            var effectReloadTurnMod = CreatureData.EffectsController.SumEffectsValue<WoundEffectReloadDuration>(w => w.Value);
            // Example: duration 2, vest -1, mercenary bonus 0 and wound effects 0.6 (rounded to 1)
            // give 2 turns. The result is raised to at least 1, so a reload always spans at least
            // one action point.
            var reloadTurns = (int)weaponRec.ReloadDuration + reloadTurnModifier + (int)Mercenary.CreatureData.ReloadBonus +
                                    Mathf.RoundToInt(effectReloadTurnMod);
            reloadTurns = Mathf.Max(reloadTurns, 1);
            _weaponsToReload.Add(weaponToReload);

            //locked during reload
            weaponToReload.LockCounter = (byte)reloadTurns;
            weaponComp.LastReloadAmount = weaponComp.CurrentAmmo;
            weaponComp.CurrentAmmo = savedCurrAmmo;
            CreatureData.Inventory.CheckLockStates();
            RefreshVisualAfterReloadOperation();
            CreatureData.Inventory.RecalculateCurrentWeight();
        }

        /// <summary>
        /// Cancels a reload without granting the computed ammo; the weapon keeps the amount
        /// StartReload restored.
        /// </summary>
        public void StopReload(BasePickupItem weapon)
        {
            weapon.LockCounter = 0;
            _weaponsToReload.Remove(weapon);
        }

        /// <summary>
        /// Completes every pending reload at once, granting each weapon its LastReloadAmount and
        /// unlocking it.
        /// </summary>
        public void ForceFinishReload()
        {
            var weaponsReloaded = false;
            for (int i = _weaponsToReload.Count - 1; i >= 0; i--)
            {
                var weapon = _weaponsToReload[i];
                weapon.LockCounter = 0;
                var weaponComp = weapon.Comp<WeaponComponent>();
                weaponComp.CurrentAmmo = weaponComp.LastReloadAmount;

                _weaponsToReload.Remove(weapon);
                weaponsReloaded = true;
            }

            if (weaponsReloaded)
            {
                RefreshVisualAfterReloadOperation();
            }
        }

        public void ActivateConversionTrigger()
        {
            RaisePerkAction(PerkLevelUpActionType.EatingGavvakh);
            ConversionProceed();
        }

        protected override IEnumerator ProcessThrowGrenade(BallisticPath ballisticPath, BasePickupItem grenade, bool instant)
        {
            yield return base.ProcessThrowGrenade(ballisticPath, grenade, instant);
            // The vest panel is refreshed only after the base throw coroutine finishes, since the
            // grenade may come from the vest.
            UI.Get<DungeonHudScreen>().RefreshVest();
        }

        public override bool ActivateUltimatePerk(CellPosition target)
        {
            // Activation raises the qmorphos value by IQuasiLevel times the mercenary's penalty
            // multiplier, rounded. Example: 10 times 1.5 adds 15.
            var quasiLevelParam = Mercenary.CreatureData.UltimatePerk.Get("IQuasiLevel");
            _qmorphosController.QmorphosValue += Mathf.RoundToInt(quasiLevelParam.IntVal *
                                                           Mercenary.CreatureData.GetQmorphLevelPenaltyMult());

            UI.Get<DungeonHudScreen>().MakeFadeUltimatePerk(true);
            RaisePerkAction(PerkLevelUpActionType.UltimateActivation);
            return base.ActivateUltimatePerk(target);
        }

        public override void FinishUltimateActivation(CellPosition target)
        {
            UI.Get<DungeonHudScreen>().MakeFadeUltimatePerk(false);
            base.FinishUltimateActivation(target);
        }

        /// <summary>
        /// Applies the side effect of the current ultimate, chosen by PerkId, after the ultimate
        /// ends. MutateBack calls it once the raid mercenary is configured again, so GetUltimate
        /// reads that mercenary's perk. Unknown ids and a null ultimate do nothing.
        /// </summary>
        public override void ProcessUltimateDebuffs()
        {
            var ultimate = GetUltimate();
            if (ultimate == null) return;
            string ultName = ultimate.PerkId;
            switch (ultName)
            {
                case "ultimate_stoneskin":
                {
                    var glassSkinDuration = ultimate.Get("IDebuffDuration");
                    CreatureData.EffectsController.Add(new GlassSkin(glassSkinDuration.IntVal));
                    break;
                }
                case "ultimate_blood_revival":
                {
                    var brokeFocusDuration = ultimate.Get("IDebuffDuration");
                    CreatureData.EffectsController.Add(new BrokenFocus(brokeFocusDuration.IntVal));
                    break;
                }
                case "ultimate_explosion":
                case "ultimate_illusion":
                {
                    CreatureData.PainThreshold.IsIgnorePain = true;
                    // The halving is integer division before rounding. Example: 7 health loses 7/2
                    // = 3 and is left with 4.
                    CreatureData.Health.Value -= Mathf.RoundToInt((float)(CreatureData.Health.Value / 2));
                    break;
                }
                case "ultimate_ray":
                case "ultimate_fire_breath":
                {
                    var blindDuration = ultimate.Get("IDebuffDuration");
                    CreatureData.EffectsController.Add(new Blind(blindDuration.IntVal));
                    MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor,
                        _mapObstacles, _mapRenderer, _mapEntities,
                        _mapGrid, _fireController, _visibilities);
                    break;
                }
                case "ultimate_fire_wall":
                {
                    // The burn wound is logged and added only when the creature has a wound slot
                    // of type Head.
                    string headSlot = WoundSystem.GetWoundSlotBySlotType(CreatureData.WoundSlotMap, "Head");
                    if (headSlot != null)
                    {
                        CombatLogSystem.AddWoundReceivedEntry(_raidMetadata, _combatLog, this, headSlot,
                        "fire", WoundCategory.Normal);
                        WoundSystem.AddWound(headSlot, "burn", this, WoundCategory.Normal);
                    }
                    break;
                }
                case "ultimate_transformation":
                {
                    // Unity's integer Random.Range excludes the upper bound, so 1 to 3 items break
                    // here and 3 to 5 wounds are added below.
                    int breakCount = UnityEngine.Random.Range(1, 4);
                    BrokeEquipedItemsUltimateDebuff(breakCount);
                    break;
                }
                case "ultimate_blood_strike":
                {
                    int woundCount = UnityEngine.Random.Range(3, 6);
                    AddWoundsUltimateDebuff(woundCount, "pierce");
                    break;
                }
                case "ultimate_bloodlust":
                {
                    UI.Get<DungeonHudScreen>().RefreshHealth();
                    break;
                }
                case "ultimate_call_of_blood":
                {
                    CreatureData.Starvation.Restore(-CreatureData.Starvation.MaxLevel);
                    break;
                }
                case "ultimate_contract_mercury":
                case "ultimate_contract_venus":
                case "ultimate_contract_luna":
                case "ultimate_contract_scrivnus":
                case "ultimate_contract_cattaram":
                case "ultimate_contract_mars":
                case "ultimate_contract_ron":
                {
                    UltimateSystem.MaxHealthDebuff(CreatureData.Health);
                    break;
                }
                case "ultimate_feathered_serpent":
                {
                    CreatureData.EffectsController.Add(new DodgeReduce(-2, 20));
                    break;
                }
            }
        }

        /// <summary>
        /// Picks up to breakCount distinct random equipped items from non-empty, unblocked slots
        /// and breaks each to its full durability. An item without a breakable component still uses
        /// up a pick, and fewer slots than breakCount simply ends the loop early.
        /// </summary>
        private void BrokeEquipedItemsUltimateDebuff(int breakCount)
        {
            List<BasePickupItem> equipedItems = new List<BasePickupItem>();
            foreach (var storage in CreatureData.Inventory.Slots)
            {
                if (!storage.Empty && !storage.IsBlocked)
                {
                    equipedItems.Add(storage.First);
                }
            }

            while(equipedItems.Count > 0 && breakCount > 0)
            {
                var item = equipedItems[UnityEngine.Random.Range(0, equipedItems.Count)];

                equipedItems.Remove(item);
                breakCount--;

                var breakComp = item.Comp<BreakableItemComponent>();
                if (breakComp != null)
                {
                    breakComp.Break(breakComp.MaxDurability);
                }
            }
            UI.Get<DungeonHudScreen>().RefreshWeapon();
        }

        /// <summary>
        /// Adds cnt random wounds of the given damage type, logging each to the combat log. The
        /// amputation list is rebuilt on every pass, so an amputation added by an earlier pass is
        /// also passed to GetRandomizedSlot.
        /// </summary>
        private void AddWoundsUltimateDebuff(int cnt, string damageType)
        {
            for (int i = 0; i < cnt; i++)
            {
                List<string> amputatedSlots = new List<string>();
                foreach (var effect in CreatureData.EffectsController)
                {
                    if (effect is BodyPartWound bpw && bpw.IsAmputation)
                    {
                        amputatedSlots.Add(bpw.WoundSlotId);
                    }
                }
                string rndWoundSlot = WoundSystem.GetRandomizedSlot(CreatureData.WoundSlotMap, amputatedSlots, this is Player);
                string rndWoundType = WoundSystem.GetWoundTypeIdByDmgType(damageType);
                CombatLogSystem.AddWoundReceivedEntry(_raidMetadata, _combatLog, this, rndWoundSlot, damageType, WoundCategory.Normal);
                WoundSystem.AddWound(rndWoundSlot, rndWoundType, this);
            }
        }

        /// <summary>
        /// Death while mutated ends the mutation instead: MutateBack restores the raid mercenary
        /// and base death handling never runs. Otherwise any substitute mercenary is cleared before
        /// the base death runs.
        /// </summary>
        protected override void OnDead()
        {
            UI.HideAll(typeof(DungeonHudScreen));

            if (MutatedQuasimorph)
            {
                MutateBack();
                return;
            }
            _mercenaries.ChangedMercenary = null;
            base.OnDead();

            // The pre-death block screen shows only when health is still not alive after the base
            // handling.
            if (!CreatureData.Health.Alive)
            {
                UI.Chain<PreDeathBlockScreen>().Show(true).SetBackgroundColor(Colors.Transparent);
            }
        }

        protected override IEnumerator ProcessDeath(float delay)
        {
            yield return base.ProcessDeath(delay);
            // An extra 0.6 seconds after the base death sequence passes before PlayerDied fires.
            yield return new WaitForSeconds(0.6f);
            PlayerDied();
        }

        /// <summary>
        /// Ignored when the current weapon cannot be thrown or a throw is already running; during a
        /// station visit only the empty-attack sound plays.
        /// </summary>
        public void Throw(int x, int y)
        {
            if (!ItemInteractionSystem.CanThrowWeapon(CreatureData.Inventory.CurrentWeapon, CreatureData.Inventory) || IsThrowingWeapon)
            {
                return;
            }

            if (_raidMetadata.StationVisit)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
                return;
            }

            StartCoroutine(ProcessThrowWeapon(new CellPosition(x, y)));
        }

        /// <summary>
        /// Turns toward the target and starts the attack animation. After 0.35 seconds it spawns
        /// the throwing-weapon entity and ends the action point. If the held weapon was swapped
        /// during the wait, the throw is dropped and the point is not ended.
        /// </summary>
        private IEnumerator ProcessThrowWeapon(CellPosition targetPos)
        {
            IsThrowingWeapon = true;
            ChangeDirection(new CellPosition(targetPos.X, targetPos.Y), false, true);
            Creature3dView.PlayAnimation(AnimationType.Attack, false);

            var weapon = CreatureData.Inventory.CurrentWeapon;
            yield return new WaitForSeconds(0.35f);
            if (!ReferenceEquals(weapon, CreatureData.Inventory.CurrentWeapon))
            {
                IsThrowingWeapon = false;
                yield break;
            }

            // Range is the weapon's throw range plus the mercenary's bonus plus 1, passed to the
            // factory as the maximum distance.
            var maxDistance = weapon.Record<WeaponRecord>().ThrowRange + CreatureData.GetMeleeThrowRangeBonus() + 1;
            var weaponEntity = SingletonMonoBehaviour<MapEntityFactory>.Instance.CreateThrowingWeapon(Creature3dView, CreatureData.Inventory.CurrentWeapon, CreatureData.Position, targetPos, maxDistance);
            MapEntitiesSystem.SpawnEntity(_turnController, _mapEntities, _creatures, weaponEntity);
            RaisePerkAction(PerkLevelUpActionType.ThrowMeleeWeapon);
            CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
            Creature3dView.PlayAnimation(AnimationType.Idle, false);
            Creature3dView.RefreshItemsRender(true);

            IsThrowingWeapon = false;
            IsProcessing = false;
        }

        public override void Shake(int destX, int destY, float shakeDuration = 0.25f, float shakeStrength = 0.1f)
        {
            // The base shake always uses fixed values; the passed duration and strength drive only
            // the camera, and a zero value turns the camera shake off.
            base.Shake(destX, destY, 0.25f, 0.1f);
            if (shakeDuration > 0f && shakeStrength > 0f)
            {
                _gameCamera.Shake(shakeDuration, shakeStrength);
            }
        }

        /// <returns>is shot</returns>
        public override bool Shoot(int x, int y, bool instant = false)
        {
            // A locked weapon, which includes one mid-reload, cannot fire and plays the
            // empty-attack sound.
            if (CreatureData.Inventory.CurrentWeapon != null && CreatureData.Inventory.CurrentWeapon.Locked)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
                return false;
            }
            if (_raidMetadata.StationVisit)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
                return false;
            }
            if (CreatureData.Position.X == x && CreatureData.Position.Y == y)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
                return false;
            }
            var weaponPickupItem = CreatureData.Inventory.CurrentWeapon;
            var breakComp = weaponPickupItem?.Comp<BreakableItemComponent>();
            var weaponComp = weaponPickupItem?.Comp<WeaponComponent>();
            var weaponRecord = weaponPickupItem?.Record<WeaponRecord>();
            // Missing, broken or melee weapons, or ones that cannot attack, fail here. The
            // dry-fire sound plays only when ammo is required and the count is zero.
            if (weaponPickupItem == null || weaponComp == null || weaponRecord == null || !weaponComp.CanAttack
               || breakComp.IsBroken || weaponComp.Melee)
            {
                if (weaponPickupItem != null && weaponComp != null && weaponComp.RequireAmmo && weaponComp.CurrentAmmo == 0)
                {
                    WeaponDescriptor weaponDescriptor = weaponPickupItem.View<WeaponDescriptor>();
                    SingletonMonoBehaviour<SoundController>.Instance.PlaySound(GetSoundContext(), weaponDescriptor.RandomFailedAttackSoundBank);
                }
                return false;
            }

            // A heavy weapon cannot fire while HeavyWeaponEffect is active; OnMoved adds that
            // effect after each move.
            if (ItemTraitSystem.TryGetValue(weaponComp.Traits, "BHeavyWeapon", out bool isHeavy) && CreatureData.EffectsController.HasAnyEffect<HeavyWeaponEffect>())
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
                return false;
            }

            OnTryHit();
            ChangeDirection(new CellPosition(x, y), false, true);
            // The shot resolves in a coroutine after a 0.3-second delay, so true means the shot
            // started, not that it hit.
            StartCoroutine(ProcessShooting(x, y, CreatureData.Inventory.CurrentWeapon, 0.3f));

            CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
            return true;
        }

        public override void InstantShoot(int targetX, int targetY, float overallDmgMult, BasePickupItem weaponItem,
           bool playSound, bool instant, out bool wasHitOnEnemy, out float delayAfterShot)
        {
            base.InstantShoot(targetX, targetY, overallDmgMult, weaponItem, playSound, instant, out wasHitOnEnemy, out delayAfterShot);
            // Grenade-launcher shots count for perk progress whether or not they hit; other
            // weapons count only on a hit on an enemy.
            if ((weaponItem != null && weaponItem.Record<WeaponRecord>().WeaponClass == WeaponClass.GrenadeLauncher)
               | wasHitOnEnemy)
            {
                ApplyLevelUpActionShot(weaponItem);
            }

            CreatureData.Inventory.RecalculateCurrentWeight(); //crutch if somebody call inventory properity (not a method) ao Equiping.
        }

        public override InjureResult Injure(DamageHitInfo hitInfo, bool playSounds = true, bool putBloodOnFloor = true)
        {
            // Misses return right after raising EnemyAttackMissed, skipping the damage-driven
            // effects below.
            var result = base.Injure(hitInfo, playSounds, putBloodOnFloor);

            if (hitInfo.wasMiss)
            {
                RaisePerkAction(PerkLevelUpActionType.EnemyAttackMissed);
                return result;
            }

            // Starvation change is the summed effect value times the final damage, rounded to
            // nearest even on a .5. Example: 0.5 times 6 damage gives 3.
            var starvationRes = Mathf.RoundToInt(CreatureData.EffectsController.SumEffectsValue<WoundEffectDmgToStarvation>(w => w.Value) * hitInfo.finalDmg);
            if (starvationRes != 0)
                CreatureData.Starvation.Restore(MercenarySystem.GetStarvationRestoreValue(Mercenary, starvationRes));

            var implantRecovery = Mathf.RoundToInt(CreatureData.EffectsController.SumEffectsValue<WoundEffectImplantRecovery>(w => w.Value));
            ActiveAbilitySystem.ImplantAdditionalGlobalRecovery(CreatureData.EffectsController, implantRecovery);
            return result;
        }

        public override void WarpToLocation(CellPosition targetCell)
        {
            base.WarpToLocation(targetCell);
            // After a warp the camera jumps to the player instead of following gradually.
            _gameCamera.CenterOnFollowTarget();
        }

        public void PlayWarpIn()
        {
            Creature3dView.AddVisualState(CreatureVisualState.WarpIn);
            StartCoroutine(WaitVfxEnd());
        }

        public void PlayWarpOut()
        {
            Creature3dView.AddVisualState(CreatureVisualState.WarpOut);
            StartCoroutine(WaitVfxEnd());
        }

        /// <summary>
        /// Runs the implant through ActiveAbilitySystem. On failure it plays the empty sound and
        /// clears the ability but keeps the action point. On success it plays the implant's use
        /// sound, clears the ability, ends the point, and raises ImplantActivation.
        /// </summary>
        public override void ActivateImplant(Perk ability, CellPosition targetCell)
        {
            base.ActivateImplant(ability, targetCell);
            var result = ActiveAbilitySystem.ProcessAbility(this, ability, targetCell, _mapGrid, _mapRenderer, _turnController, _mapController,
               _mapObstacles, _mapEntities, _creatures, _itemsOnFloor, _fireController, _visibilities, _entities, _raidMetadata,
               _magnumSpaceship, _combatLog, _difficulty, _perkFactory);

            if (!result)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
                CreatureData.CurrentAbility = null;
                return;
            }

            var implantAbilityDescriptor = (ImplantDescriptor)Data.Items.GetSimpleRecord<ImplantRecord>(ability.PerkId).ContentDescriptor;
            if (implantAbilityDescriptor.UseSound != null)
                SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(implantAbilityDescriptor.UseSound);

            CreatureData.CurrentAbility = null;
            IsProcessing = false;
            RaisePerkAction(PerkLevelUpActionType.ImplantActivation);
        }

        /// <summary>
        /// Turns a new wound into perk actions, such as bleeding, damaging, human or cyborg,
        /// infection and any major wound. It then runs auto-fixation perks over every unfixated
        /// wound, not only the new one, before refreshing health and playing feedback.
        /// </summary>
        public override void OnWoundAdded(BodyPartWound bodyPartWound)
        {
            base.OnWoundAdded(bodyPartWound);
            var checkBleeding = false;
            var checkDeadlyWound = false;
            var checkApWoundDmg = false;

            var efController = this.CreatureData.EffectsController;
            foreach (var subWoundId in bodyPartWound.SubWounds)
            {
                var effect = efController.First(subWoundId);
                if (effect != null)
                {
                    // An action-point-damage sub-wound counts as both bleeding and damaging and
                    // stops the scan of further sub-wounds.
                    if (effect is WoundEffectActionPointDamage)
                    {
                        checkApWoundDmg = true;
                        checkDeadlyWound = true;
                        break;
                    }
                    if (effect is WoundEffect we)
                    {
                        if (we.WoundEffectType == WoundEffectType.Damage)
                        {
                            checkDeadlyWound = true;
                        }
                    }
                }
            }

            if (checkApWoundDmg) RaisePerkAction(PerkLevelUpActionType.ReceiveBleedingWound);
            if (checkDeadlyWound) RaisePerkAction(PerkLevelUpActionType.ReceiveDamagingWound);
            // Minor wounds raise neither the nature-specific actions nor ReceiveWound.
            if (!bodyPartWound.IsMinor && bodyPartWound.WoundSlotRecord.NatureType == "human") RaisePerkAction(PerkLevelUpActionType.ReceiveHumanWound);
            if (!bodyPartWound.IsMinor && bodyPartWound.WoundSlotRecord.NatureType == "cyborg") RaisePerkAction(PerkLevelUpActionType.ReceiveCyborgWound);
            
            if (bodyPartWound.HasAttachedEffect && bodyPartWound.AttachedEffectId == "infectionEffect")
            {
                checkBleeding = true;
            }
            
            // Infection progress needs the wound to allow infection, an attached effect with id
            // infectionEffect, and a creature not flagged to ignore infection.
            if (bodyPartWound.CanBeInfected & checkBleeding && !CreatureData.IgnoreInfection) RaisePerkAction(PerkLevelUpActionType.ReceiveInfection);
           
            if (!bodyPartWound.IsMinor)
            {
                RaisePerkAction(PerkLevelUpActionType.ReceiveWound);
            }

            // Each of the three auto-fix passes needs its own creature flag and an active perk
            // trigger. The human and cyborg passes also need the new wound to match that nature,
            // and each fixes only wounds of that nature.
            if (CreatureData.WoundsAutoFixation && PerkSystem.TryGetActivePerkTrigger(CreatureData.EffectsController, "insensitivity", out var trigger))
            {
                foreach (var effect in CreatureData.EffectsController)
                {
                    if (effect is BodyPartWound bodyWound && !bodyWound.IsFixated)
                    {
                        bodyWound.HandleAutoFixation(trigger);
                    }
                }
            }

            if(CreatureData.HumanWoundsAutoFix && bodyPartWound.WoundSlotRecord.NatureType == "human" && PerkSystem.TryGetActivePerkTrigger(CreatureData.EffectsController, "selfhealing", out var trigger2))
            {
                foreach (var effect in CreatureData.EffectsController)
                {
                    if (effect is BodyPartWound bodyWound && !bodyWound.IsFixated && bodyWound.WoundSlotRecord.NatureType == "human")
                    {
                        bodyWound.HandleAutoFixation(trigger2, (cd) => PerkSystem.GetPerkParameterSumFloat(cd, "FFixateHumanAddedChance"));
                    }
                }
            }

            if (CreatureData.CyborgWoundsAutoFix && bodyPartWound.WoundSlotRecord.NatureType == "cyborg" && PerkSystem.TryGetActivePerkTrigger(CreatureData.EffectsController, "steel_within", out var trigger3))
            {
                foreach (var effect in CreatureData.EffectsController)
                {
                    if (effect is BodyPartWound bodyWound && !bodyWound.IsFixated && bodyWound.WoundSlotRecord.NatureType == "cyborg")
                    {
                        bodyWound.HandleAutoFixation(trigger3, (cd) => PerkSystem.GetPerkParameterSumFloat(cd, "FFixateCyborgAddedChance"));
                    }
                }
            }

            UI.Get<DungeonHudScreen>().RefreshHealth();

            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ReceveWoundFeedback);
        }

        public override void OnWoundUnFixated()
        {
            base.OnWoundUnFixated();
            // Losing a fixation interrupts queued commands.
            _commandQueue.Clear();
        }

        /// <summary>
        /// Applies incoming damage. Resist triggers fire whenever resist is positive, even if the
        /// hit ends at zero. Negative damage zeroes the hit and stops there. Shield effects then
        /// reduce the rest in the order they sit in the effects controller.
        /// </summary>
        protected override void ProcessDamage(DamageHitInfo hitInfo)
        {
            _commandQueue.Clear();
            // Remembers which way the danger came from, relative to the player's cell.
            _lastDangerDirection = CreatureData.Position.CalcDirection(hitInfo.dangerPosition);

            bool previousMutatedQuasimorphState = MutatedQuasimorph;

            var damageType = Data.DamageTypes.GetRecord(hitInfo.info.damage);
            var resist = DamageSystem.CalculateMinimalResist(this, damageType);
            var dmg = DamageSystem.CalculateDamage(hitInfo.finalDmg, resist, CreatureData.GetIncomeDmgMult(),
               hitInfo.resistModifier, hitInfo.weaponArmorPen);
            if (resist > 0)
            {
                ActivateDmgAbsorbedTrigger();
                if (damageType.IsPhysical) ActivatePhysicalDmgAbsorbedTrigger(); else ActivateElementalDmgAbsorbedTrigger();
            }
            if (dmg < 0)
            {
                hitInfo.finalDmg = 0;
                return;
            }

            foreach (var effect in CreatureData.EffectsController)
            {
                if (effect is IShieldEffect shieldEffect)
                {
                    dmg = shieldEffect.ApplyDamage(dmg);
                }
            }

            ChangeDirection(hitInfo.dangerPosition, false);
            Creature3dView.UpdateDirection(CreatureData.Position.CalcDirection(hitInfo.dangerPosition), false);
            Creature3dView.PlayAnimation(AnimationType.TakeHit, false);

            hitInfo.finalDmg = dmg;
            if (dmg > 0) BreakEquipment(dmg, hitInfo.corrosiveModifier);

            // The reason is set before health changes, because HealthOnValueChanged reads
            // ReasonOfDeath to decide on flying damage.
            CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.ReceiveDamage;
            CreatureData.Health.Value -= dmg;

            // The mutated form ended during the health change above, so no wound is added to the
            // restored mercenary.
            if (previousMutatedQuasimorphState && !MutatedQuasimorph) //player die in creature
            {
                return;
            }

            if (dmg > 0)
            {
                TryAddWound(hitInfo);
            }
        }

        protected override void OnStartMoved(CellPosition position)
        {
            base.OnStartMoved(position);
            var cell = _mapGrid.GetCell(position);
            // The environment switches to the destination cell as soon as a move starts.
            _environmentManager.SetEnvironment(cell.environmentIndex);
        }
        protected override void OnMoved()
        {
            base.OnMoved();
            if (MovementState == CreatureMovementState.Run)
            {
                RaisePerkAction(PerkLevelUpActionType.Run);
            }

            // Carried weight of 10 or more gives weight progress of weight divided by 10, rounded
            // to nearest even on .5. Example: 25 gives 2 and 35 gives 4. The stealth version is
            // raised too when moving in Slow.
            var itemsWeigh = CreatureData.GetItemsWeight();
            if (itemsWeigh >= 10f)
            {
                var heavyLevel = Mathf.RoundToInt(itemsWeigh / 10f);
                RaisePerkAction(PerkLevelUpActionType.WeightMove, heavyLevel);
                if (MovementState == CreatureMovementState.Slow)
                {
                    RaisePerkAction(PerkLevelUpActionType.WeightStealth, heavyLevel);
                }
            }
            if (ItemTraitSystem.TryGetValue(CreatureData.Inventory.CurrentWeapon.Comp<WeaponComponent>().Traits, "BHeavyWeapon", out bool isHeavy))
            {
                // Moving with a heavy weapon adds a one-duration HeavyWeaponEffect, which blocks
                // Shoot while it lasts.
                CreatureData.EffectsController.Add(new HeavyWeaponEffect(1));
            }
        }

        protected override void OnThrowBack()
        {
            base.OnThrowBack();
            // Being thrown back moves the player, so fog, minimap and environment are recomputed
            // for the new cell.
            MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor,
               _mapObstacles, _mapRenderer, _mapEntities,
               _mapGrid, _fireController, _visibilities);
            var cell = _mapGrid.GetCell(CreatureData.Position);
            _environmentManager.SetEnvironment(cell.environmentIndex);
        }

        public void OnCraft(string workbenchId, float price)
        {
            // Experience is a tenth of the price, rounded, but never below 1. A price of 4 gives 1
            // and a price of 250 gives 25; other workbench ids give nothing.
            int GetExp(float value) => Math.Max(Mathf.RoundToInt(value * 0.1f), 1);

            switch (workbenchId)
            {
                case "medicalFabricator":
                    {
                        RaisePerkAction(PerkLevelUpActionType.OnMedicalCraft, GetExp(price));
                        break;
                    }
                case "productionFabricator":
                    {
                        RaisePerkAction(PerkLevelUpActionType.OnProductionCraft, GetExp(price));
                        break;
                    }
            }
        }

        public override void OnCrit()
        {
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.CritClip);
            RaisePerkAction(PerkLevelUpActionType.OnCrit);
            WarCrimeProceed();
        }

        /// <summary>
        /// in two cases: 1. Player attack the enemy 2. Player ranked (when get from spawn look position) hit the enemy
        /// </summary>
        public override void OnHit()
        {
            base.OnHit();
            BasePickupItem weapon = CreatureData.Inventory.CurrentWeapon;
            if (weapon == null) return;

            // Melee weapons raise only the battery-ammo melee action; other weapons go through the
            // full shot handling. Implicit weapons also count as a barehand hit.
            if (weapon.Comp<WeaponComponent>().Melee) ApplyLevelUpActionMelee(weapon); else ApplyLevelUpActionShot(weapon);
            if (weapon.Record<WeaponRecord>().IsImplicit)
            {
                RaisePerkAction(PerkLevelUpActionType.OnBarehandHit);
            }
        }

        public override void OnBlindHit()
        {
            RaisePerkAction(PerkLevelUpActionType.OnRangedBlindHit);
        }

        protected override void OnTryHit()
        {
            base.OnTryHit();
        }

        protected override void OnDodge()
        {
            base.OnDodge();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.Mercenary.OnPerkLevelUp -= MercenaryOnPerkLevelUp;
        }

        /// <summary>
        /// Sets how many melee strikes this attack makes. A missing or non-melee weapon gives 1, a
        /// melee weapon gives its fire mode's cast count, and IMultiHit perks plus rounded
        /// multi-hit wound effects are added. Example: 2 casts + 1 perk + round(0.6) = 4.
        /// </summary>
        protected override void InitAttackCount()
        {
            var curWeapon = CreatureData.Inventory.CurrentWeapon;
            var curWeaponComp = curWeapon?.Comp<WeaponComponent>();

            if (curWeapon == null || curWeaponComp == null || !curWeaponComp.Melee)
            {
                _meleeAttacksCount = 1;
            }
            else
            {
                _meleeAttacksCount = curWeaponComp.CurrentFireMode.WeaponCastsCount;
            }

            _meleeAttacksCount += PerkSystem.GetPerkParameterSumInt(CreatureData, "IMultiHit",
               CreatureData.Inventory.CurrentWeaponClass, CreatureData.Inventory.CurrentWeaponSubClass);
            int effectMultiHit = Mathf.RoundToInt(CreatureData.EffectsController.SumEffectsValue<WoundEffectMultiHit>(w => w.Value));
            _meleeAttacksCount += effectMultiHit;
        }

        protected void PlayMeleeAttackSound(bool wasMiss)
        {
            var weapon = CreatureData.Inventory.CurrentWeapon;
            var weaponComp = weapon?.Comp<WeaponComponent>();
            // With no melee weapon, the mercenary's voice bank plays. A melee weapon plays its
            // attack sound on a hit and its dry-shot sound on a miss.
            if (weapon == null || weaponComp == null || !weaponComp.Melee)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlaySound(GetSoundContext(), _voiceBank.MeleeAttackSoundBank);
                return;
            }

            WeaponDescriptor weaponDescriptor = weapon.View<WeaponDescriptor>();
            SingletonMonoBehaviour<SoundController>.Instance.PlaySound(GetSoundContext(), !wasMiss ? weaponDescriptor.RandomAttackSoundBank : weaponDescriptor.RandomDryShotSoundBank);
        }

        /// <summary>
        /// Resolves one melee strike on a creature. A usable melee weapon builds a detailed hit
        /// from weapon, ammo traits and perks; otherwise creature damage is used. After the injury
        /// it handles wear, perk actions, stun, throwback and cleave. Cleave calls this method
        /// again with IsSplash set, so splash hits never cleave further.
        /// </summary>
        public override void ProcessMeleeAttackOnEnemy(Creature enemy, out DamageHitInfo dmgHit, MeleeAttackInput input, BasePickupItem weapon)
        {
            var playMimicBloodDecal = false;
            var weaponComp = weapon?.Comp<WeaponComponent>();
            var weaponRecord = weapon?.Record<WeaponRecord>();
            var breakComp = weapon?.Comp<BreakableItemComponent>();
            InjureResult injureResult = new InjureResult();

            dmgHit = null;
            if (enemy == this)
            {
                Debug.LogError("TRY TO ATTACK PLAYER HIMSELF.");
                return;
            }

            OnTryHit();
            // Weapons that take melee damage from the creature use the simpler branch below,
            // though their ammo traits are still applied there.
            if (weapon != null && weaponComp != null && weaponComp.Melee && !weaponRecord.GetMeleeDamageFromCreature)
            {
                playMimicBloodDecal = (weaponComp.OverridenAmmo.ContentDescriptor as AmmoDescriptor).MeleeMakeBlood;

                var damage = weaponComp.Damage + CreatureData.MeleeDamage;
                damage += CreatureData.GetMeleeAddedFlatDamage();

                var overallDmgMult = CreatureData.OverallMeleeDamageMult(weapon, true);
                // Thrown attacks ignore the fire mode's damage multiplier.
                overallDmgMult *= input.IsThrow ? 1f : weaponComp.CurrentFireMode.DamageMult;

                var autoHit = input.AutoHit;
                bool autoCrit = input.AutoCrit;

                var critChanceBonus = enemy.CreatureData.GetIncomeCritChanceBonus() + CreatureData.GetCritChanceBonus();
                var critDamageBonus = CreatureData.GetCritDamageBonus();
                if (weaponRecord.IsImplicit)
                {
                    critChanceBonus += PerkSystem.GetPerkParameterSumFloat(CreatureData, "FBarehandCritChance");
                    critDamageBonus += PerkSystem.GetPerkParameterSumFloat(CreatureData, "FBarehandCritDmg");
                }

                if (input.IsThrow)
                {
                    critChanceBonus += PerkSystem.GetPerkParameterSumFloat(CreatureData, "FThrowCritChance");
                }

                // Backstab traits on the ammo add crit chance and crit damage only against targets
                // that can be backstabbed.
                if (enemy.CanBeBackstabbed)
                {
                    if (ItemTraitSystem.TryGetValue(weaponComp.OverridenAmmo.Traits, "FBackstabCritChance", out float backstabCritChance))
                    {
                        critChanceBonus += backstabCritChance;
                    }

                    if (ItemTraitSystem.TryGetValue(weaponComp.OverridenAmmo.Traits, "FBackstabCritDmg", out float backstabCritDmg))
                    {
                        critDamageBonus += backstabCritDmg;
                    }
                }

                dmgHit = DamageSystem.CalculateHitInfo(1,
                    CreatureData.GetMeleeAccuracyNorm(weapon),
                    enemy.CreatureData.GetDodge(_difficulty.Preset.EnemyDodgeMult), critChanceBonus,
                    damage, overallDmgMult, CreatureData.GetAttackWoundChanceBonus(),
                    0, 1, 0f,
                    autoCrit, autoHit, critDamageBonus, CreatureData.AttackWoundChanceMult, 
                    false, false, input.IsThrow);

                ItemTraitSystem.TryGetValue(weaponRecord.Traits, "BMutilate", out bool doAmp);
                ItemTraitSystem.TryGetValue(weaponComp.OverridenAmmo.Traits, "FDoWoundChance", out float woundChanceBonus);
                ItemTraitSystem.TryGetValue(weaponComp.OverridenAmmo.Traits, "FPainDamageMult", out float painMult);
                ItemTraitSystem.TryGetValue(weaponComp.OverridenAmmo.Traits, "FCorrosiveEffect", out float corrodeModifier);
                dmgHit.ampChanceBonus += CreatureData.GetAmputationChanceBonus();
                dmgHit.dangerPosition = CreatureData.Position;
                dmgHit.doAmpOnWound = doAmp;
                // Example: a 0.2 ammo trait and a 0.1 creature bonus multiply the hit's pain by
                // 1.3.
                dmgHit.painMult *= 1 + painMult + CreatureData.GetInflictPainMult();
                dmgHit.extraSkipAP = CreatureData.GetExtraPainSkipAP();
                dmgHit.weaponArmorPen += CreatureData.GetArmorPenetration();
                dmgHit.woundChanceBonus += woundChanceBonus;
                dmgHit.statusEffectId = StatusEffectsSystem.GetPrimaryStatusEffectId(dmgHit.info.damage, weaponComp);
                dmgHit.statusEffectDmgMult += CreatureData.GetStatusEffectOnHitMultBonus(dmgHit.statusEffectId);
                dmgHit.statusEffectChanceToApplyBonus += weaponComp.OverridenAmmo.ChanceToApply;
                dmgHit.statusEffectDmgModBonus += weaponComp.OverridenAmmo.StatusDamageModifier;
                dmgHit.statusEffectResistModBonus += weaponComp.OverridenAmmo.StatusResistModifier;
                dmgHit.usedWeapon = true;
                dmgHit.wasMeleeHit = true;
                dmgHit.corrosiveModifier = corrodeModifier;
                dmgHit.allowAmputation = weaponRecord.MeleeCanAmputate;
                dmgHit.woundBonus = new WoundBonus
                {
                    DotDamage = weaponRecord.DotWoundsDmgBonus,
                    FractureDamage = weaponRecord.FractureWoundDmgBonus,
                    PhysicalWoundDamage = dmgHit.isPhysical ? CreatureData.GetAddedPhysicalWoundDamageBonus() : 0
                };
                dmgHit.damageDealer = this;

                injureResult = enemy.Injure(dmgHit);
            }
            else
            {
                var damage = CreatureData.MeleeDamage;
                damage += CreatureData.GetMeleeAddedFlatDamage();

                dmgHit = DamageSystem.CalculateHitInfo(1,
                    CreatureData.GetMeleeAccuracyNorm(),
                    enemy.CreatureData.GetDodge(_difficulty.Preset.EnemyDodgeMult), enemy.CreatureData.GetIncomeCritChanceBonus() + CreatureData.GetCritChanceBonus(),
                    damage, CreatureData.OverallMeleeDamageMult(), CreatureData.GetAttackWoundChanceBonus(), 0, 1,
                    0f,
                    autoCrit: input.AutoCrit, critDamageBonus: CreatureData.GetCritDamageBonus(), woundChanceMult: CreatureData.AttackWoundChanceMult);

                dmgHit.ampChanceBonus += CreatureData.GetAmputationChanceBonus();
                dmgHit.dangerPosition = CreatureData.Position;
                dmgHit.weaponArmorPen += CreatureData.GetArmorPenetration();
                dmgHit.damageDealer = this;
                dmgHit.usedWeapon = false;
                dmgHit.wasMeleeHit = true;
                if (weaponComp != null)
                {
                    ItemTraitSystem.TryGetValue(weaponComp.OverridenAmmo.Traits, "FDoWoundChance", out float woundChanceBonus);
                    ItemTraitSystem.TryGetValue(weaponComp.OverridenAmmo.Traits, "FCorrosiveEffect", out float corrodeModifier);
                    dmgHit.woundChanceBonus += woundChanceBonus;
                    dmgHit.statusEffectId = StatusEffectsSystem.GetPrimaryStatusEffectId(dmgHit.info.damage, weaponComp);
                    dmgHit.statusEffectDmgMult += CreatureData.GetStatusEffectOnHitMultBonus(dmgHit.statusEffectId);
                    dmgHit.statusEffectChanceToApplyBonus += weaponComp.OverridenAmmo.ChanceToApply;
                    dmgHit.statusEffectDmgModBonus += weaponComp.OverridenAmmo.StatusDamageModifier;
                    dmgHit.statusEffectResistModBonus += weaponComp.OverridenAmmo.StatusResistModifier;
                    dmgHit.corrosiveModifier = corrodeModifier;
                }

                injureResult = enemy.Injure(dmgHit);
            }

            // Only landed hits run OnHit and wear the weapon by 1 plus IFragile.
            if (!dmgHit.wasMiss)
            {
                OnHit();

                //break melee weapon if it was

                var fragileBonus = 1;
                if (weaponComp != null && ItemTraitSystem.TryGetValue(weaponComp.Traits, "IFragile", out int traitFragile))
                {
                    fragileBonus += traitFragile;
                }

                breakComp?.Break(fragileBonus);
            }

            if (injureResult.WasAmputation) ActivateAmputationTrigger(false);
            PlayMeleeAttackSound(dmgHit.wasMiss);

            if (!dmgHit.wasMiss)
            {
                if (dmgHit.wasCrit) OnCrit();

                RaisePerkAction(PerkLevelUpActionType.MeleeHitOnEnemy);
                if (StatusEffectsSystem.HasAssociatedStatusEffect(dmgHit.info.damage))
                {
                    RaisePerkAction(PerkLevelUpActionType.HitWithStatusEffect);
                }
                if (MovementState == CreatureMovementState.Slow) RaisePerkAction(PerkLevelUpActionType.OnStealthAttack);
            }

            UI.Get<DungeonHudScreen>().RefreshWeapon();
            if (!dmgHit.wasMiss)
            {
                if (enemy.CreatureData.Health.Alive)
                {
                    float stunChance = 0;
                    int wpnStunDuration = 0;
                    if (weaponComp != null)
                    {
                        ItemTraitSystem.TryGetValue(weaponComp.Traits, "FStunChance", out stunChance);
                        ItemTraitSystem.TryGetValue(weaponComp.Traits, "IEnemyStunDuration", out wpnStunDuration);
                    }

                    // Unarmed crits set the stun chance to 1, which almost always passes the roll
                    // below.
                    if (weapon == null && dmgHit.wasCrit) stunChance = 1f;
                        
                    // The roll starts at 0.0001, so a stun chance of 0 never stuns. Immune targets
                    // and those ignoring stun are skipped.
                    if (!enemy.CreatureData.EffectsController.HasAnyEffect<WoundEffectStunImmune>() && !enemy.IgnoreStun && UnityEngine.Random.Range(0.0001f, 1f) < stunChance)
                    {
                        dmgHit.wasStun = true;
                        enemy.CreatureData.EffectsController.Add(new StunEffect(wpnStunDuration, true));
                    }
                }

                ProcessShakeAndDecalEnemy(enemy, 0f, enemy.Creature3dView.Descriptor.PutBlood && playMimicBloodDecal, enemy.CreatureData.Health.Alive);
                if (enemy.CreatureData.Health.Alive)
                {
                    // Throwback is tried only when unarmed, or with a melee weapon whose ammo has
                    // an FThrowbackChance trait.
                    if (weapon == null || weaponComp != null && weaponComp.Melee && ItemTraitSystem.TryGetValue(weaponComp.OverridenAmmo.Traits, "FThrowbackChance", out float _))
                    {
                        if (!enemy.CreatureData.IgnoreThrowback && !enemy.Creature3dView.ThrowBackInProgress && !enemy.CreatureData.IsEccolapsing && !enemy.CreatureData.EffectsController.HasAnyEffect<WoundEffectThrowbackImmune>())
                        {
                            float throwbackBonusChance = 0;
                            int throwbackBonusDistance = 0;

                            if (weaponComp != null)
                            {
                                ItemTraitSystem.TryGetValue(weaponComp.OverridenAmmo.Traits, "FThrowbackChance", out throwbackBonusChance);
                            }

                            if (weaponComp != null && ItemTraitSystem.TryGetValue(weaponComp.Traits, "BExtraKnockback", out bool extraKnockback))
                            {
                                throwbackBonusDistance++;
                            }

                            if (!input.IsThrow)
                            {
                                throwbackBonusChance += CreatureData.GetMeleeThrowbackChanceBonus();
                                throwbackBonusDistance += CreatureData.GetMeleeThrowBackDistanceBonus();
                            }
                            // The chance drops by the enemy's carried weight times 0.1 times the
                            // global multiplier. Example: 0.5 with weight 20 and multiplier 0.1
                            // leaves 0.3. A failed roll returns from the method here, skipping
                            // cleave and the hand-action event below.
                            if (UnityEngine.Random.Range(0.0001f, 1f) > throwbackBonusChance - enemy.CreatureData.GetItemsWeight() * 0.1f * Data.Global.BaseWeightAffectThrowbackMult) return;

                            if (TryResolveThrowbackCell(_mapGrid, CreatureData.Position, enemy.CreatureData.Position, throwbackBonusDistance, input.IsThrow,
                               out var toPosition))
                            {
                                enemy.ThrowBack(toPosition.X, toPosition.Y);
                                // A throwback zeroes the remaining melee attack count, ending the
                                // strike sequence.
                                _meleeAttacksCount = 0;
                            }
                        }
                    }
                }
            }

            // Cleave checks the 3x3 block around the target. A monster is also hit when it is
            // within one cell of the player on both axes and orthogonally next to the target.
            // Example: player (0,0), target (1,0) hits monsters at (1,1) and (1,-1), but not at
            // (2,0) or (0,1).
            if (weapon != null && ItemTraitSystem.TryGetValue(weaponComp.Traits, "BMeleeCleave", out bool meleeCleave) && !input.IsThrow && !input.IsSplash)
            {
                for (int xx = enemy.CreatureData.Position.X - 1; xx <= enemy.CreatureData.Position.X + 1; xx++)
                {
                    for (int yy = enemy.CreatureData.Position.Y - 1; yy <= enemy.CreatureData.Position.Y + 1; yy++)
                    {
                        var monster = _creatures.GetMonster(xx, yy);

                        if (monster == enemy || monster == null)
                        {
                            continue;
                        }

                        var xDist = Mathf.RoundToInt(Mathf.Abs(CreatureData.Position.X - xx));
                        var yDist = Mathf.RoundToInt(Mathf.Abs(CreatureData.Position.Y - yy));

                        if (xDist <= 1 && yDist <= 1)
                        {
                            xDist = Mathf.RoundToInt(Mathf.Abs(enemy.CreatureData.Position.X - xx));
                            yDist = Mathf.RoundToInt(Mathf.Abs(enemy.CreatureData.Position.Y - yy));

                            if (xDist + yDist <= 1)
                            {
                                input.IsSplash = true;
                                ProcessMeleeAttackOnEnemy(monster, out DamageHitInfo newDmgHit, input);
                            }
                        }                        
                    }
                }
            }
            CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
        }

        /// <summary>
        /// Melee strike on a map obstacle. A hit is built directly, with no dodge from the target,
        /// resist is applied, and the obstacle is injured. The weapon wears on a landed hit, barrel
        /// explosions are reported, and a fully broken obstacle is removed from the obstacle list.
        /// </summary>
        public override void ProcessMeleeAttackOnObj(MapObstacle mapObj, out DamageHitInfo dmgHit, BasePickupItem weapon)
        {
            var weaponComp = weapon?.Comp<WeaponComponent>();
            var weaponRecord = weapon?.Record<WeaponRecord>();
            var breakComp = weapon?.Comp<BreakableItemComponent>();

            dmgHit = null;
            bool brokenFully;
            if (weapon != null && weaponComp.Melee && !weaponRecord.GetMeleeDamageFromCreature)
            {
                dmgHit = new DamageHitInfo(1, CreatureData.OverallMeleeDamageMult(weapon),
                    weaponComp.Damage + CreatureData.MeleeDamage, CreatureData.GetMeleeAccuracyNorm(weapon),
                    CreatureData.GetCritChanceBonus(), 0, 1,
                    0f, false, false, 0f, false);

                dmgHit.ProcessResist(mapObj);
                // Obstacle-breaking progress needs a landed hit with damage left after resist on
                // an attackable obstacle.
                if (!dmgHit.wasMiss && dmgHit.finalDmg > 0 && mapObj.IsAttackable)
                {
                    ActivateBrokeObstacleTrigger();
                }
                mapObj.Injure(dmgHit, out brokenFully, CreatureData.Position, 0f);
            }
            else
            {
                dmgHit = new DamageHitInfo(1, 
                    CreatureData.OverallMeleeDamageMult(), CreatureData.MeleeDamage, 
                    CreatureData.GetMeleeAccuracyNorm(), CreatureData.GetCritChanceBonus(),
                    0, 1, 0f, false, 
                    false, 0f, false);

                dmgHit.ProcessResist(mapObj);
                if (!dmgHit.wasMiss && dmgHit.finalDmg > 0 && mapObj.IsAttackable)
                {
                    ActivateBrokeObstacleTrigger();
                }
                mapObj.Injure(dmgHit, out brokenFully, CreatureData.Position, 0f);
            }

            if (!dmgHit.wasMiss)
            {
                var fragileBonus = 1;
                if (weaponComp != null && ItemTraitSystem.TryGetValue(weaponComp.Traits, "IFragile", out int traitFragile))
                {
                    fragileBonus += traitFragile;
                }

                breakComp?.Break(fragileBonus);
            }

            var barrel = mapObj.GetComponent<Barrel>();
            if (barrel != null && barrel.IsExplosed)
            {
                ActivateBarrelExplosionTrigger();
            }

            PlayMeleeAttackSound(dmgHit.wasMiss);
            if (brokenFully)
            {
                _mapObstacles.Remove(mapObj);
            }
            

            UI.Get<DungeonHudScreen>().RefreshWeapon();
            CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
        }

        public override void OnQmorphStageChanged(QmorphosRecord record, bool stageDirty)
        {
            // Perk progress is raised only when the stage really changed; MercenaryOnPerkLevelUp
            // passes false to reapply the stage without counting it.
            if (stageDirty) RaisePerkAction(PerkLevelUpActionType.OnQmorphStageChanged);
            base.OnQmorphStageChanged(record, stageDirty);
            UI.Get<DungeonHudScreen>().RefreshHealth();
        }

        /// <summary>
        /// Runs once per action point and is skipped while an item is dragged or the inventory
        /// screen is open.
        /// </summary>
        private void ProcessBrokenBackpackOrVest()
        {
            if (UI.Drag.IsDragging || UI.IsShowing<InventoryScreen>()) return;

            if (!CreatureData.Inventory.BackpackSlot.Empty)
            {
                var backpackPickupItem = CreatureData.Inventory.BackpackSlot.First;
                var backpackRecord = backpackPickupItem.Record<BackpackRecord>();
                var breakComp = backpackPickupItem.Comp<BreakableItemComponent>();

                // A broken backpack that provides the servo arm takes the arm away. The current
                // weapon is swapped off it first, then the slot is resized to zero, with the floor
                // storage under the player passed to ResizeStorage.
                if (backpackRecord.AddServoArm && breakComp.IsBroken && CreatureData.Inventory.HasServoArm)
                {
                    var itemOnFloor = _itemsOnFloor.GetOrCreate(CreatureData.Position);
                    if (CreatureData.Inventory.CurrentSlotType == WeaponSlotType.ServoArm)
                    {
                        CreatureData.Inventory.SwapCurrentWeapon(false);
                        UI.Get<DungeonHudScreen>().RefreshWeapon();
                        Creature3dView.RefreshItemsRender(false);
                    }

                    CreatureData.Inventory.ResizeStorage(CreatureData.Inventory.ServoArmSlot, 0, 0, itemOnFloor.Storage);
                }

                // Each action point with a broken, non-empty backpack may drop one random item to
                // the floor, at the backpack's drop chance. A locked pick drops nothing that time;
                // the vest follows the same rule below.
                if (breakComp.IsBroken && CreatureData.Inventory.BackpackStore.Items.Count > 0 && UnityEngine.Random.Range(0f, 1f) < backpackRecord.DropChanceOnBroken)
                {
                    var item = CreatureData.Inventory.BackpackStore.Items[UnityEngine.Random.Range(0, CreatureData.Inventory.BackpackStore.Items.Count)];
                    if(!item.Locked)
                    {
                        CombatLogSystem.AddItemDroppedFromBackpackEntry(_raidMetadata, _combatLog, this, item.Id);
                        var itemOnFloor = _itemsOnFloor.GetOrCreate(CreatureData.Position);
                        itemOnFloor.Storage.AddItemAndReshuffle(item);
                    }
                }
            }
            if(!CreatureData.Inventory.VestSlot.Empty)
            {
                var vestPickupItem = CreatureData.Inventory.VestSlot.First;
                var vestRecord = vestPickupItem.Record<VestRecord>();
                var breakComp = vestPickupItem.Comp<BreakableItemComponent>();

                if (breakComp.IsBroken && CreatureData.Inventory.VestStore.Items.Count > 0 && UnityEngine.Random.Range(0f, 1f) < vestRecord.DropChanceOnBroken)
                {
                    var item = CreatureData.Inventory.VestStore.Items[UnityEngine.Random.Range(0, CreatureData.Inventory.VestStore.Items.Count)];
                    if (!item.Locked)
                    {
                        CombatLogSystem.AddItemDroppedFromBackpackEntry(_raidMetadata, _combatLog, this, item.Id);
                        var itemOnFloor = _itemsOnFloor.GetOrCreate(CreatureData.Position);
                        itemOnFloor.Storage.AddItemAndReshuffle(item);
                        UI.Get<DungeonHudScreen>().RefreshVest();
                    }
                }
            }
        }

        /// <summary>
        /// Redraws vest and weapon panels and the inventory drag view if open, then plays the
        /// reloading animation.
        /// </summary>
        private void RefreshVisualAfterReloadOperation()
        {
            UI.Get<DungeonHudScreen>().RefreshVest();
            UI.Get<DungeonHudScreen>().RefreshWeapon();
            if (UI.IsShowing<InventoryScreen>())
                UI.Get<InventoryScreen>().DragControllerRefreshCallback();

            Creature3dView.PlayAnimation(AnimationType.Reloading, false);
        }

        #region ability perk system

        private void WarCrimeProceed()
        {
            RefreshVisibleMonsters();
            // War-crime handling gets only monsters currently seen by the player, with the
            // mercenary's stun counts.
            CreatureSystem.WarCrimeProceed(_visibleCreatures, CreatureData.GetStunnedMonsterCount(), CreatureData.GetAppliedStunDuration());
        }

        private void RechargeOnReloadProceed()
        {
            CreatureSystem.RechargeOnReloadProceed(CreatureData, _creatures);
        }

        private void ConversionProceed()
        {
            RefreshVisibleMonsters();
            // Conversion is rolled against the currently seen monsters using the mercenary's
            // conversion chance.
            CreatureSystem.ConversionProceed(_visibleCreatures, Mercenary.CreatureData.GetConversionChance());
        }

        private void RevealProceed()
        {
        }

        private void RefreshVisibleMonsters()
        {
            _visibleCreatures.Clear();
            foreach (var monster in _creatures.Monsters)
            {
                if (monster.IsSeenByPlayer)
                    _visibleCreatures.Add(monster);
            }
        }

        #endregion

        #region level up perks Action actions

        /// <summary>
        /// Consumables can raise several actions at once; pills, for example, count as mouth meds,
        /// any meds and drugs. Other item classes raise nothing.
        /// </summary>
        public void ApplyLevelUpOnConsumeItem(ItemClass itemClass)
        {
            switch (itemClass)
            {
                case ItemClass.Food:
                    {
                        RaisePerkAction(PerkLevelUpActionType.EatingFood);
                        break;
                    }
                case ItemClass.Pills:
                    {
                        RaisePerkAction(PerkLevelUpActionType.EatingMouthMeds);
                        RaisePerkAction(PerkLevelUpActionType.UsingAnyMeds);
                        RaisePerkAction(PerkLevelUpActionType.UseDrugs);
                        break;
                    }
                case ItemClass.Syringe:
                    {
                        RaisePerkAction(PerkLevelUpActionType.UsingSyringeMeds);
                        RaisePerkAction(PerkLevelUpActionType.UsingAnyMeds);
                        RaisePerkAction(PerkLevelUpActionType.UseDrugs);
                        break;
                    }
                case ItemClass.Alcohol:
                    {
                        RaisePerkAction(PerkLevelUpActionType.UseDrugs);
                        RaisePerkAction(PerkLevelUpActionType.EatingFood);
                        break;
                    }
            }
        }

        public void ApplyLevelUpActionMelee(BasePickupItem weapon)
        {
            var weaponRecord = weapon.Record<WeaponRecord>();
            // Only weapons whose required ammo is BatteryCells raise the battery attack action on
            // a melee hit.
            if (weaponRecord.RequiredAmmo == "BatteryCells")
                RaisePerkAction(PerkLevelUpActionType.OnAttackWithBatteryAmmo);
        }

        /// <summary>
        /// Raises the ammo-type action, plus status-effect, fire or beam or plasma, launcher and
        /// stealth actions where they apply. ShotRangedWeapon is raised on every call. Bullets and
        /// Medium share one action, and battery cells raise two.
        /// </summary>
        public void ApplyLevelUpActionShot(BasePickupItem weapon)
        {
            var weaponRecord = weapon.Record<WeaponRecord>();
            var weaponComp = weapon.Comp<WeaponComponent>();

            var requiredAmmo = weaponRecord.RequiredAmmo;
            switch (requiredAmmo)
            {
                case "Shells":
                    RaisePerkAction(PerkLevelUpActionType.ShotShellsAmmo);
                    break;
                case "Bullets":
                case "Medium":
                    RaisePerkAction(PerkLevelUpActionType.Shot9mm42Ammo);
                    break;
                case "Heavy":
                    RaisePerkAction(PerkLevelUpActionType.ShotHeavyAmmo);
                    break;
                case "SuperHeavy":
                    RaisePerkAction(PerkLevelUpActionType.ShotSuperHeavyAmmo);
                    break;
                case "BatteryCells":
                    RaisePerkAction(PerkLevelUpActionType.ShotBatteryAmmo);
                    RaisePerkAction(PerkLevelUpActionType.OnAttackWithBatteryAmmo);
                    break;
            }

            if (StatusEffectsSystem.HasAssociatedStatusEffect(weaponComp.OverridenAmmo.DmgType))
            {
                RaisePerkAction(PerkLevelUpActionType.HitWithStatusEffect);
            }

            switch (weaponComp.OverridenAmmo.DmgType)
            {
                case "fire":
                case "beam":
                case "plasma":
                    RaisePerkAction(PerkLevelUpActionType.OnFireBeamAttack);
                    break;
            }

            if (weaponRecord.WeaponClass == WeaponClass.GrenadeLauncher) RaisePerkAction(PerkLevelUpActionType.ThrowGrenade);
            if (weaponRecord.WeaponClass == WeaponClass.RocketLauncher) RaisePerkAction(PerkLevelUpActionType.ThrowGrenade);

            if (MovementState == CreatureMovementState.Slow) RaisePerkAction(PerkLevelUpActionType.OnStealthAttack);
            RaisePerkAction(PerkLevelUpActionType.ShotRangedWeapon);
        }

        #endregion

        #region quasimorph mutation

        /// <summary>
        /// Both flags come from the shared mercenaries record, so they survive a reload through
        /// OnAfterLoad.
        /// </summary>
        public bool MutatedQuasimorph => _mercenaries.MutatedQuasimorph != null;
        public bool ChangedMercenary => _mercenaries.ChangedMercenary != null;

        /// <summary>
        /// Switches control to a quasimorph. The player's cell, facing and alliance are copied into
        /// its data before ConfigureMercenary binds it, and the current view is hidden and kept in
        /// _originalView. A new view is built from the quasimorph's look, and the state resets to
        /// Normal. LOS refresh and the visual effect are optional so OnAfterLoad can skip them.
        /// </summary>
        public override void MutateToQuasimorph(Mercenary mutatedMerc, bool updateLos, bool visualEffects)
        {
            mutatedMerc.CreatureData.Position = CreatureData.Position;
            mutatedMerc.CreatureData.LookDirection = CreatureData.LookDirection;
            mutatedMerc.CreatureData.CreatureAlliance = CreatureData.CreatureAlliance;
            _mercenaries.MutatedQuasimorph = mutatedMerc;
            Creature3dView.gameObject.SetActive(false);

            Mercenary.ClearDependencies();
            _originalView = Creature3dView;
            _mutatedView = CreatureFactory.Instance.CreateCreature3dView(transform,
               mutatedMerc.CreatureData.ActorId, mutatedMerc.CreatureData.SkinIndex, mutatedMerc.CreatureData.HairType, mutatedMerc.CreatureData.HairColorHex, false, false);

            ConfigureMercenary(_mercenaries.MutatedQuasimorph);
            Configure3dView(_mutatedView);
            MovementState = CreatureMovementState.Normal;

            if (updateLos) MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor,
                  _mapObstacles, _mapRenderer, _mapEntities,
                  _mapGrid, _fireController, _visibilities);

            if (visualEffects)
            {
                var ec = SingletonMonoBehaviour<MapEntityFactory>.Instance.CreateEccolapsePrefab();
                ec.transform.position = _mapRenderer.ConvertPosToWorld(CreatureData.Position, new Vector2(0, -0.06f));
                SingletonMonoBehaviour<SoundController>.Instance.PlaySound(ec.transform.position, SingletonMonoBehaviour<SoundsStorage>.Instance.EccolapseSoundBank);
            }
        }

        /// <summary>
        /// Same swap as MutateToQuasimorph for a substitute mercenary, recorded as
        /// ChangedMercenary, without the visual effect.
        /// </summary>
        public override void SetMercenary(Mercenary newMercenary, bool updateLos)
        {
            newMercenary.CreatureData.Position = CreatureData.Position;
            newMercenary.CreatureData.LookDirection = CreatureData.LookDirection;
            newMercenary.CreatureData.CreatureAlliance = CreatureData.CreatureAlliance;
            _mercenaries.ChangedMercenary = newMercenary;
            Creature3dView.gameObject.SetActive(false);

            Mercenary.ClearDependencies();
            _originalView = Creature3dView;
            _mutatedView = CreatureFactory.Instance.CreateCreature3dView(transform,
               newMercenary.CreatureData.ActorId, newMercenary.CreatureData.SkinIndex, newMercenary.CreatureData.HairType, newMercenary.CreatureData.HairColorHex, false, false);

            ConfigureMercenary(newMercenary);
            Configure3dView(_mutatedView);
            MovementState = CreatureMovementState.Normal;

            if (updateLos) MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor,
                _mapObstacles, _mapRenderer, _mapEntities,
                _mapGrid, _fireController, _visibilities);
        }

        /// <summary>
        /// Ends a quasimorph mutation. The mutation effect is read before MutatedQuasimorph is
        /// cleared, since it lives on that mercenary's effects. Then the mutated view is destroyed,
        /// the original view is restored and loaded if needed, and the raid mercenary is rebound
        /// with its localization id and implicit effects.
        /// </summary>
        public override void MutateBack()
        {
            var effect = _mercenaries.MutatedQuasimorph.CreatureData.EffectsController.First<MutatedToQuasimorph>();

            _mercenaries.MercenaryInRaid.CreatureData.LookDirection = CreatureData.LookDirection;
            _mercenaries.MercenaryInRaid.CreatureData.Position = CreatureData.Position;
            _mercenaries.MutatedQuasimorph = null;

            var ec = SingletonMonoBehaviour<MapEntityFactory>.Instance.CreateEccolapsePrefab();
            ec.transform.position = _mapRenderer.ConvertPosToWorld(CreatureData.Position, new Vector2(0, -0.06f));
            SingletonMonoBehaviour<SoundController>.Instance.PlaySound(ec.transform.position, SingletonMonoBehaviour<SoundsStorage>.Instance.EccolapseSoundBank);

            Destroy(_mutatedView.gameObject);
            _mutatedView = null;
            Creature3dView = _originalView;
            Creature3dView.gameObject.SetActive(true);
            if (!Creature3dView.IsAssetsLoaded) Creature3dView.LoadAssets();
            ConfigureMercenary(_mercenaries.MercenaryInRaid);
            CreatureData.LocalizationId = _mercenaries.MercenaryInRaid.ProfileId;
            AugmentationSystem.ConfigureImplicitEffects(CreatureData);
            MovementState = CreatureMovementState.Normal;

            Creature3dView.PlayAnimation(AnimationType.Idle);
            Creature3dView.UpdateDirection(CreatureData.LookDirection);
            UI.Get<DungeonHudScreen>().RefreshAllHud();

            MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor,
                  _mapObstacles, _mapRenderer, _mapEntities,
                  _mapGrid, _fireController, _visibilities);

            Creature3dView.RefreshItemsRender();
            CreatureData.EffectsController.RefreshVisualState();

            // Debuffs run after the raid mercenary is rebound, so the ultimate is read from it,
            // and pending debuff-delay effects are removed afterwards.
            ProcessUltimateDebuffs();
            CreatureData.EffectsController.RemoveAllEffects<UltimateDebuffDelay>();

            // A mutation effect flagged to kill when its duration ends sets health to 0 once the
            // mercenary is restored.
            if (effect.KillAfterDurationEnd)
            {
                CreatureData.Health.Value = 0;
            }
        }

        /// <summary>
        /// Reverses SetMercenary: the raid mercenary gets the current cell and facing, and the
        /// substitute view is destroyed in favour of the original. Unlike MutateBack, no effect
        /// plays, no ultimate debuffs run, and the localization id and implicit effects are left
        /// untouched.
        /// </summary>
        public override void SetOriginalMercenary()
        {
            var newMercenary = _mercenaries.MercenaryInRaid;
            newMercenary.CreatureData.LookDirection = CreatureData.LookDirection;
            newMercenary.CreatureData.Position = CreatureData.Position;
            _mercenaries.ChangedMercenary = null;
            Destroy(_mutatedView.gameObject);
            _mutatedView = null;
            Creature3dView = _originalView;
            Creature3dView.gameObject.SetActive(true);
            if (!Creature3dView.IsAssetsLoaded) Creature3dView.LoadAssets();
            ConfigureMercenary(newMercenary);
            MovementState = CreatureMovementState.Normal;

            Creature3dView.PlayAnimation(AnimationType.Idle);
            Creature3dView.UpdateDirection(CreatureData.LookDirection);
            UI.Get<DungeonHudScreen>().RefreshAllHud();

            MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor,
                  _mapObstacles, _mapRenderer, _mapEntities,
                  _mapGrid, _fireController, _visibilities);

            Creature3dView.RefreshItemsRender();
            CreatureData.EffectsController.RefreshVisualState();
        }

        #endregion
    }
}
