/*
 * Abstract base for every creature that acts on the map grid. It holds the saved CreatureData
 * (stats, health, inventory, effects) and a Creature3dView that plays animations; ConfigureData
 * and then Configure3dView subscribe this object to their events. Animated actions such as moving,
 * melee, throwback, shooting and grenade throws start view animations or coroutines, and the
 * animation callbacks or the coroutine's end commit position changes and clear IsProcessing, which
 * marks the current action as still running. Incoming damage runs Injure → ProcessDamage →
 * TryAddWound, and a lethal health change reaches OnDead and then the ProcessDeath coroutine. Most
 * trigger and hook methods are empty virtuals that subclasses fill in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MELLAFEN
{
    /// <summary>
    /// The class is shared by every creature kind and is saved through CreatureData. Its animated
    /// paths share the fields _animDestPos, _posBeforeMove and _meleeAttacksCount, so only one
    /// move, throwback or melee sequence per creature can be in flight without them overwriting
    /// each other.
    /// </summary>
    public abstract class Creature: MonoBehaviour, ITurnable, IHighlighted, IAfterLoad, IWrapTypeOnSave
    {
        #region Services

        /// <summary>
        /// Nothing in this class assigns these readonly fields; they are filled from outside
        /// through the Inject attribute, and every method below assumes they are already set when
        /// it runs.
        /// </summary>
        [Inject(false)] protected readonly PerkFactory _perkFactory;
        [Inject(false)] protected readonly RaidMetadata _raidMetadata;
        [Inject(false)] protected readonly Mercenaries _mercenaries;
        [Inject(false)] protected readonly Missions _missions;
        [Inject(false)] protected readonly StoryTriggers _storyTriggers;
        [Inject(false)] protected readonly MagnumProgression _magnumSpaceship;
        [Inject(false)] protected readonly MapGrid _mapGrid;
        [Inject(false)] protected readonly MapRenderer _mapRenderer;
        [Inject(false)] protected readonly MapController _mapController;
        [Inject(false)] protected readonly MapObstacles _mapObstacles;
        [Inject(false)] protected readonly MapEntities _mapEntities;
        [Inject(false)] protected readonly Scenarios _scenarios;
        [Inject(false)] protected readonly Creatures _creatures;
        [Inject(false)] protected readonly Factions _factions;
        [Inject(false)] protected readonly ItemsOnFloor _itemsOnFloor;
        [Inject(false)] protected readonly Entities _entities;
        [Inject(false)] protected readonly QmorphosController _qmorphosController;
        [Inject(false)] protected readonly TurnController _turnController;
        [Inject(false)] protected readonly FireController _fireController;
        [Inject(false)] protected readonly ToxicController _toxicController;
        [Inject(false)] protected readonly EnvironmentManager _environmentManager;
        [Inject(false)] protected readonly PlayerCommandQueue _commandQueue;
        [Inject(false)] protected readonly GibsController _gibsController;
        [Inject(false)] protected readonly LocationMetadata _locationMetadata;
        [Inject(false)] protected readonly Statistics _statistics;
        [Inject(false)] protected readonly Difficulty _difficulty;
        [Inject(false)] protected readonly GameCamera _gameCamera;
        [Inject(false)] protected readonly CombatLog _combatLog;
        [Inject(false)] protected readonly Visibilities _visibilities;
        #endregion
    
        /// <summary>
        /// Holds the per-hit action of the current animated melee sequence. ProcessMeleeAttack
        /// replaces it with plain assignment, and MeleeAttackAnimationOnHitFrameReached invokes it
        /// once per swing at the animation's hit frame.
        /// </summary>
        event Action _meleeAttackFinishedCallback;
        /// <summary>
        /// Assigned in ConfigureData. Nearly every member reads it, so it must be set before
        /// Configure3dView, OnAfterLoad or any action runs.
        /// </summary>
        [Save] public CreatureData CreatureData;

        public Creature3dView Creature3dView { get; protected set; }
        /// <summary>
        /// Subclasses can turn off corpse placement. ProcessDeath also requires the view
        /// descriptor's PutCorpse, and when either is false a Monster drops its inventory onto the
        /// floor instead.
        /// </summary>
        protected virtual bool _putCorpse => true;

        public float ShootDelayTime { get; set; }
        public virtual bool IgnoreStun => false;
        public virtual bool CanBeBackstabbed => false;
        public virtual bool ApRefundGranted => false;

        /// <summary>
        /// Saved with the creature and exposed read-only through ActionPointsProcessed. This class
        /// itself never changes the value.
        /// </summary>
        [Save] protected int _actionPointsProcessed;
        [Save] public bool IsInfiniteAmmo;

        /// <summary>
        /// Count of animations run outside the 3D view's own tracking, such as the warp sequence.
        /// While it is above zero, IsAnimationInProgress reports true.
        /// </summary>
        protected int _externalAnimationsPlaying;
        /// <summary>
        /// Swings left in the current melee sequence. InitAttackCount sets it, and the animated
        /// loop counts it down. Callbacks set it to 0 to stop further swings, and
        /// MeleeAttackAnimationOnFinished only clears IsProcessing once it reaches 0.
        /// </summary>
        protected int _meleeAttacksCount;
        protected bool _isProcessing;
        protected VoiceBank _voiceBank;

        /// <summary>
        /// Direction.Center means no danger has been recorded. ProcessActionPoint resets it,
        /// ProcessDamage sets it toward the attacker, and ProcessDeath falls back to the look
        /// direction when it is still Center.
        /// </summary>
        protected Direction _lastDangerDirection;

        /// <summary>
        /// Start cell of an animated move, kept so that the move-finished callback can spread
        /// liquid from it to the new cell.
        /// </summary>
        private CellPosition _posBeforeMove;
        /// <summary>
        /// Target cell shared by the animated move and throwback paths. The animation-started
        /// callbacks commit the creature to this cell.
        /// </summary>
        private CellPosition _animDestPos;
        private bool _moveSpendTurn;

        /// <summary>
        /// -1 means no phrase sound is playing. OnDead interrupts the sound when this holds any
        /// other id and then resets it.
        /// </summary>
        protected int _phraseSoundId = -1;
        /// <summary>
        /// Incremented by Move before the step sound is chosen and reset in NextTurnStarted. A
        /// FirstTilePerTurn voice bank plays footsteps only when this is exactly 1.
        /// </summary>
        private int _stepsCountThisTurn;
        /// <summary>
        /// Reusable scratch list for BreakEquipment. It is cleared before and after each use, so no
        /// item is carried over between hits.
        /// </summary>
        private readonly List<BreakableItemComponent> _itemsToBreak = new List<BreakableItemComponent>(3);

        #region ### Steps ###

        /// <summary>
        /// Runs when the walk animation starts. It commits the logical position to _animDestPos
        /// right away, so map queries during the animation already see the creature in its new
        /// cell.
        /// </summary>
        protected virtual void MoveToPosAnimationOnStarted()
        {
            CreatureSystem.UpdatePosition(_mapRenderer, this, _animDestPos);
        }

        /// <summary>
        /// Runs when the walk animation ends. Liquid is spread from _posBeforeMove into the cell
        /// now held in CreatureData.Position, on-move wound effects apply through OnMoved, and then
        /// fire and toxic cells damage the creature.
        /// </summary>
        protected virtual void MoveToPosAnimationOnFinished()
        {
            if (Creature3dView.Descriptor.InteractWithBloodTrail)
            {
                _mapRenderer.PropagateLiquidFromPrevCell(
                    Creature3dView.Descriptor.Blood, _posBeforeMove.X, _posBeforeMove.Y,
                    CreatureData.Position.X, CreatureData.Position.Y);
            }
            OnMoved();
            // Fire and toxic damage apply only when GetContendersCountInQueue(this, true) returns
            // more than zero. The same check is repeated in the instant branch of Move.
            var movedToAnotherNode = _turnController.GetContendersCountInQueue(this, true) > 0;
            if (movedToAnotherNode && _fireController.HasFire(CreatureData.Position))
            {
                _fireController.BurnCreature(this);
            }
            if (movedToAnotherNode && _toxicController.HasToxic(CreatureData.Position))
            {
                _toxicController.DamageCreature(this);
            }
        }
        #endregion
        #region ### Attack ###
        /// <summary>
        /// Each hit frame of an animated swing runs the callback set by ProcessMeleeAttack, so
        /// damage lands in sync with the animation rather than when the swing starts.
        /// </summary>
        protected void MeleeAttackAnimationOnHitFrameReached()
        {
            _meleeAttackFinishedCallback?.Invoke();
        }
    
        /// <summary>
        /// The animated loop decrements _meleeAttacksCount before each swing, so the count is 0
        /// only when the last swing finishes or when a callback stopped the sequence. Only then is
        /// the action marked complete.
        /// </summary>
        protected virtual void MeleeAttackAnimationOnFinished()
        {
            if (_meleeAttacksCount == 0)
            {
                IsProcessing = false;
            }
        }
        #endregion
        #region ### Throwback ###
        /// <summary>
        /// Commits the pushed position as the throwback animation starts, then runs the OnThrowBack
        /// hook.
        /// </summary>
        protected void ThrowBackAnimationOnStarted()
        {
            CreatureSystem.UpdatePosition(_mapRenderer, this, _animDestPos);
            OnThrowBack();
        }

        /// <summary>
        /// After the throwback lands, a creature that cannot fly and ended on a Deep cell dies from
        /// falling. This mirrors the instant branch of ThrowBack.
        /// </summary>
        protected void ThrowBackAnimationOnFinished()
        {
            var contComesToDeep = _mapGrid.GetCell(CreatureData.Position).Type == MapCellType.Deep;
            var cantFly = !CreatureData.CanFly;
            if (contComesToDeep && cantFly)
            {
                CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.FallingDown;
                // Invulnerability is cleared before health is set to 0, so a fall into a Deep cell
                // is not blocked by an invulnerability effect.
                CreatureData.Health.SetInvulnerability(false);
                CreatureData.Health.Value = 0;
            }
            IsProcessing = false;
        }
        #endregion
        #region ### General ###

        /// <summary>
        /// True while the creature's current action is still running. Move, throwback callbacks,
        /// melee completion, grenade and shooting coroutines, ultimates and death all set it back
        /// to false to hand control on.
        /// </summary>
        public virtual bool IsProcessing
        {
            get => _isProcessing;
            set => _isProcessing = value;
        }

        /// <summary>
        /// Combines the view's own animation flag with _externalAnimationsPlaying, so
        /// coroutine-driven sequences such as warping also count as animation in progress.
        /// </summary>
        public virtual bool IsAnimationInProgress
        {
            get
            {
                var dest = Creature3dView.AnimationInProgress ||
                           _externalAnimationsPlaying > 0;
                return dest;
            }
        }
        public int ActionPointsProcessed => _actionPointsProcessed;
        /// <summary>
        /// Reads the isSeen flag of the map cell the creature currently stands on. Sounds, corpse
        /// timing, VFX and flying numbers are gated on it.
        /// </summary>
        public bool IsSeenByPlayer => _mapGrid.GetCell(CreatureData.Position).isSeen;
        public virtual int ActionPointsLeft { get; }
        public virtual ObstacleType DefaultPassMask { get; }
        /// <summary>
        /// Setting the movement state also refreshes animation speed and the starvation rate,
        /// because both depend on it.
        /// </summary>
        public CreatureMovementState MovementState
        {
            get => CreatureData.MovementState;
            set
            {
                CreatureData.MovementState = value;
                RefreshAnimationsSpeed();
                CreatureSystem.RefreshStarvationDelta(CreatureData);
            }
        }

        /// <summary>
        /// Binds a CreatureData to this creature. ClearDependencies runs on any previous data and
        /// on the new data before this object's handlers are attached to effects, health,
        /// starvation and inventory events. The starvation delta and voice bank are then derived
        /// from the new data. Configure3dView relies on the data set here, so this method must run
        /// first.
        /// </summary>
        public virtual void ConfigureData(CreatureData creatureData)
        {
            if (CreatureData != null) // if configure aplied to already existing creature data 
            {
                CreatureData.ClearDependencies();
            }
        
            CreatureData = creatureData;
            CreatureData.ClearDependencies();
            CreatureData.EffectsController.Initialize(this);
            CreatureData.EffectsController.EffectCreated += EffectsControllerOnEffectCreated;
            CreatureData.EffectsController.EffectRemoved += EffectsControllerOnEffectRemoved;
            CreatureData.Health.OnValueChanged += HealthOnValueChanged;
            CreatureData.Health.Killed += OnDead;
            CreatureData.Starvation.OnValueChanged +=StarvationOnValueChanged;

            var inventory = CreatureData.Inventory;
            // The inventory is given the map controller before its change events are subscribed,
            // so that it can reach items on the floor.
            inventory.InitializeItemsOnFloor(_mapController);
            inventory.OnBodyEquipmentSlotChanged += InventoryOnBodyEquipmentSlotChanged;
            inventory.OnWeaponChanged += InventoryOnWeaponChanged;
            inventory.OnWeightChanged += InventoryOnWeightChanged;
            inventory.OnWeaponSwaped += InventoryOnWeaponSwaped;
            CreatureSystem.RefreshStarvationDelta(CreatureData);
            // A voice bank is resolved from the data's bank id and gender. If none is found,
            // _voiceBank stays null and the sound methods log an error instead of playing.
            ConfigureVoice(CreatureData.VoiceBank, CreatureData.Gender);
        }

        /// <summary>
        /// Attaches the view and subscribes to its animation events, which drive the move, melee
        /// and throwback completion logic. It reads CreatureData.LookDirection and Inventory, so
        /// ConfigureData has to have run already.
        /// </summary>
        public virtual void Configure3dView(Creature3dView creature3dView)
        {
            Creature3dView = creature3dView;
            Creature3dView.VisualRefreshed += CreatureViewOnVisualRefreshed;
            Creature3dView.MoveToPositionAnimation.OnStarted += MoveToPosAnimationOnStarted;
            Creature3dView.MoveToPositionAnimation.OnFinished += MoveToPosAnimationOnFinished;
            Creature3dView.MeleeAttackAnimation.OnHitFrameReached += MeleeAttackAnimationOnHitFrameReached;
            Creature3dView.MeleeAttackAnimation.OnFinished += MeleeAttackAnimationOnFinished;
            Creature3dView.ThrowBackAnimation.OnStarted += ThrowBackAnimationOnStarted;
            Creature3dView.ThrowBackAnimation.OnFinished += ThrowBackAnimationOnFinished;
            Creature3dView.UpdateDirection(CreatureData.LookDirection);
            Creature3dView.ConfigureInventory(CreatureData.Inventory);
            Creature3dView.RefreshItemsRender(false);
            RefreshAnimationsSpeed();
        }
        

        public virtual void RefreshAnimationsSpeed()
        {
        }

        /// <summary>
        /// After loading a save, the world transform is rebuilt from the saved cell position, and
        /// the view is reset to idle facing the saved direction.
        /// </summary>
        public virtual void OnAfterLoad()
        {
            transform.position = _mapRenderer.GetCreatureWorldPos(CreatureData.Position);
            Creature3dView.UpdateDirection(CreatureData.LookDirection);
            Creature3dView.PlayAnimation(AnimationType.Idle);
        }

        public virtual void ResetActionPointsProcessed()
        {
        }

        /// <summary>
        /// Rescales the quasimorph damage, resist and max-health modifiers for a new stage record.
        /// The creature's effect multiplier scales how far each record value moves away from
        /// neutral, after Difficulty has adjusted the values.
        /// </summary>
        public virtual void OnQmorphStageChanged(QmorphosRecord record, bool stageDirty)
        {
            var effectScale = CreatureData.GetQmorphEffectMult();
            var affected = Math.Abs(effectScale) >= Mathf.Epsilon;
            // A creature with a near-zero multiplier and no ScaleQuasimorphStats flag takes no
            // quasimorph bonuses. Its damage multiplier goes back to 1 and its resist bonus to 0.
            var applyQmorphosToRegularMonsters = !affected && !CreatureData.ScaleQuasimorphStats;
            
            if (applyQmorphosToRegularMonsters)
            {
                CreatureData.QmorphDamageMult = 1.0f;
                CreatureData.QmorphResistBonus = 0;
                CreatureData.RefreshResists();
                return;
            }

            // A near-zero multiplier on a creature that does have ScaleQuasimorphStats is treated
            // as full strength, 1.
            if (!affected)
                effectScale = 1;
            
            var resistsBonus = record.AllResistBonus;
            var damageMult = record.DamageMult;
            var healthMult = record.HealthMult;
            // Difficulty adjusts the three record values in place before they are scaled.
            CreatureSystem.GetQmorphEffectValues(_difficulty, ref resistsBonus, ref damageMult, ref healthMult);
            
            // Worked example with a multiplier of 0.5, a damage multiplier of 1.4 and a resist
            // bonus of 10: the result is a damage multiplier of 1 + 0.4 × 0.5 = 1.2 and a resist
            // bonus of round(5) = 5.
            CreatureData.QmorphDamageMult = 1 + (damageMult - 1) * effectScale;
            CreatureData.QmorphResistBonus = Mathf.RoundToInt(resistsBonus * effectScale);
            CreatureData.RefreshResists();

            var woundMaxHealthMod = CreatureData.EffectsController.SumEffectsValue<WoundEffectMaxHealth>(w => w.MaxHealthPenalty);
            var maxHealthBonus = CreatureData.GetMaxHealthBonus();
            var health = CreatureData.Health.Value;
            var oldMaxHealth = CreatureData.Health.MaxValue;
            // Max health is rebuilt from base health plus wound penalties plus bonuses, then
            // scaled. For example, (100 − 10 + 20) × (1 + 0.5 × (1.2 − 1)) = 110 × 1.1 = 121.
            var calibratedMaxHealth = Mathf.RoundToInt((CreatureData.BaseHealth + woundMaxHealthMod + maxHealthBonus) * (1 + effectScale * (healthMult - 1)));
            // Health is adjusted only when the computed max differs from the current max. The old
            // max and the current value are passed so that AdjustHealthForQmorph can rescale from
            // them.
            if (calibratedMaxHealth != oldMaxHealth)
            {
                CreatureData.Health.AdjustHealthForQmorph(calibratedMaxHealth, oldMaxHealth, health);
            }
        }

        public virtual Inventory CloneInventoryForCorpse()
        {
            return null;
        }
        public virtual void ForceNextTurnMoveState(CreatureMovementState movementState)
        {
            // disabled
        }

        /// <summary>
        /// The player's sounds are flagged ForceMono, and every sound is placed at the creature's
        /// world position.
        /// </summary>
        public SoundContext GetSoundContext()
        {
            return new SoundContext() {WorldPos = transform.position, ForceMono = this is Player};
        }

        /// <summary>
        /// The voice bank id is looked up as is for Gender.None, or with the suffix _male or
        /// _female. A gender outside these three cases leaves the record null and takes the error
        /// path.
        /// </summary>
        protected void ConfigureVoice(string voiceBankId, Gender gender)
        {
            ConfigTableRecord record = null;
            switch (gender)
            {
                case Gender.None:
                    record = Data.VoiceBanks.GetRecord(voiceBankId);
                    break;
                case Gender.Male:
                    record = Data.VoiceBanks.GetRecord(voiceBankId + "_male");
                    break;
                case Gender.Female:
                    record = Data.VoiceBanks.GetRecord(voiceBankId + "_female");
                    break;
            }

            if (record == null)
            {
                Debug.LogError($"No appropriated voice bank with id {voiceBankId}, gender {gender}, actor id {CreatureData.ActorId}, creature id {CreatureData.MobClassId}. Please report this to the developers.");
                return;
            }

            _voiceBank = record.ContentDescriptor as VoiceBank;
        }

        protected virtual void CreatureViewOnVisualRefreshed()
        {
            
        }
        #endregion
        #region ### Inventory ###

        /// <summary>
        /// Equipment on the body affects both rendering and resists, so both are refreshed.
        /// </summary>
        protected virtual void InventoryOnBodyEquipmentSlotChanged()
        {
            Creature3dView.RefreshItemsRender(false);
            CreatureData.RefreshResists();
        }

        protected virtual void InventoryOnWeaponChanged()
        {
            Creature3dView.RefreshItemsRender(false);
            CreatureSystem.UpdateLookAngle(this);
        }

        /// <summary>
        /// Swapping weapons removes the ramp-up and overclock effects that OnTryHit adds from
        /// weapon traits, so they do not carry over to the other weapon.
        /// </summary>
        protected virtual void InventoryOnWeaponSwaped()
        {
            CreatureData.EffectsController.RemoveAllEffects<RampUpShotEffect>();
            CreatureData.EffectsController.RemoveAllEffects<OverclockEffect>();
            CreatureSystem.UpdateLookAngle(this);
        }

        protected virtual void InventoryOnWeightChanged()
        {
        }
        #endregion
        #region ### Ultimate ###

        protected virtual Perk GetUltimate() { return null; }
        
        /// <summary>
        /// An ultimate is available only when no UltimateCooldown effect is active and the subclass
        /// returns a perk from GetUltimate.
        /// </summary>
        public virtual bool HasUltimatePerk()
        {
            return !CreatureData.EffectsController.HasAnyEffect<UltimateCooldown>() && GetUltimate() != null;
        }

        /// <summary>
        /// Starts an ultimate. It adds an UltimateActivation effect carrying the target, shows the
        /// cast VFX and plays the perk's usage sound. Because ProcessActionPoint returns early
        /// while that effect exists, the creature gives up its action points until
        /// FinishUltimateActivation runs. It returns false without side effects when no ultimate is
        /// available.
        /// </summary>
        public virtual bool ActivateUltimatePerk(CellPosition target)
        {
            if (!HasUltimatePerk())
            {
                return false;
            }

            var ultimatePerk = GetUltimate();
            
            var foundCreature = _creatures.GetCreature(target.X, target.Y);
            
            var perkRecord = Data.Perks.GetRecord(ultimatePerk.PerkId);
            var pd = perkRecord.ContentDescriptor as PerkDescriptor;
            
            // For perks with the BMakeAlly parameter, the target cell is reused to carry a
            // creature id. X becomes the UniqueId of the creature on the target cell, or -1 if the
            // cell is empty, and Y is 0.
            if (ultimatePerk.HasParameter("BMakeAlly"))
            {
                target = new CellPosition(foundCreature == null ? -1 : foundCreature.CreatureData.UniqueId, 0);
            }
            
            CreatureData.EffectsController.Add(new UltimateActivation(1, target), true);
            
            Creature3dView.UltimateCastEffectView.SetActive(true);
            
            SingletonMonoBehaviour<SoundController>.Instance.PlaySound(GetSoundContext(), pd.UsageSound);

            IsProcessing = false;
            return true;
        }
        
        /// <summary>
        /// Resolves an ultimate that is already active. It adds a one-step usage delay, the
        /// cooldown and a debuff delay, refreshes the player HUD, hides the cast VFX, logs the use
        /// and runs UltimateSystem.ProcessUltimate with the stored target.
        /// </summary>
        public virtual void FinishUltimateActivation(CellPosition target)
        {
            var ultimatePerk = GetUltimate();
            var cooldownPerkParameter = ultimatePerk.Get("ICooldown");
            // The cooldown is (1 + ICooldown) scaled by the quasimorph cooldown multiplier. For
            // example, ICooldown 4 with a multiplier of 0.8 gives round(5 × 0.8) = 4.
            var cooldown = Mathf.RoundToInt((1 + cooldownPerkParameter.IntVal) * CreatureData.GetQmorphCooldownMult());
            
            CreatureData.EffectsController.Add(new UltimateUsageDelay(1), true);
            CreatureData.EffectsController.Add(new UltimateCooldown(cooldown), true);
            CreatureData.EffectsController.Add(new UltimateDebuffDelay(1 + ultimatePerk.Get("IDebuffDelay").IntVal), true);

            if (this is Player)
            {
                UI.Get<DungeonHudScreen>().RefreshUltimatePerk();
            }
            
            Creature3dView.UltimateCastEffectView.SetActive(false);
            
            CombatLogSystem.AddUltimateUsedEntry(_raidMetadata, _combatLog, this, ultimatePerk.PerkId);
            UltimateSystem.ProcessUltimate(_raidMetadata, _turnController, _fireController, _mapController, _mapGrid, _visibilities,  _mapRenderer, _mapObstacles, _mapEntities, _creatures, _itemsOnFloor, _difficulty,  _perkFactory, this, target, ultimatePerk, _gameCamera);
            IsProcessing = false;
        }
        
        // Quasimorph-specific
        public virtual void MutateToQuasimorph(Mercenary mutatedMerc, bool updateLos, bool visualEffects)
        {
        }
        
        public virtual void SetMercenary(Mercenary mercenary, bool updateLos)
        {
        }
        
        // Traitor-related
        public virtual void BecameTraitor()
        {
        }

        // Traitor-related
        public virtual void MutateBack()
        {            
        }

        // Traitor-related
        public virtual void SetOriginalMercenary()
        {
        }

        // Ultimate-related
        public virtual void ProcessUltimateDebuffs()
        {            
        }
        #endregion
        #region ### Actions ###

        /// <summary>
        /// Turns to face the neighbouring cell in the given direction from the current cell, by
        /// delegating to the cell-position overload.
        /// </summary>
        public bool ChangeDirection(Direction direction, bool playAnim = true,bool updateLos = true, bool markActionFlag = false)
        {
            var x = CreatureData.Position.X;
            var y = CreatureData.Position.Y;
            CellPosition.ChangePositionByDir(direction, ref x, ref y);
            var res = ChangeDirection(new CellPosition(x, y), playAnim, updateLos, markActionFlag);
            return res;
        }

        /// <summary>
        /// Sets LookDirection toward dirPos and returns whether it changed. Only the player
        /// refreshes fog and minimap on a turn, and only when updateLos is true. The markActionFlag
        /// argument is not used in this base version.
        /// </summary>
        public virtual bool ChangeDirection(CellPosition dirPos, bool playAnim = true, bool updateLos = true, bool markActionFlag = false)
        {
            // CalcDirection is taken relative to the creature's own cell, so passing the
            // creature's own position yields the direction computed for a zero offset.
            var dir = CreatureData.Position.CalcDirection(dirPos);
            var changed = dir != CreatureData.LookDirection;
            CreatureData.LookDirection = dir;
            if (playAnim)
            {
                Creature3dView.UpdateDirection(CreatureData.LookDirection);
                Creature3dView.PlayAnimation(AnimationType.Idle);
                
            }
            Creature3dView.UpdateDirection(CreatureData.LookDirection);

            if (updateLos)
            {
                if (this is Player)
                {
                    MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor, _mapObstacles, _mapRenderer, _mapEntities, 
                        _mapGrid, _fireController, _visibilities);
                }
            }
            
            return changed;
        }

        public bool IsAlly(Creature other)
        {
            return other != null && CreatureData.IsAlly(other.CreatureData);
        }

        public bool CanMove()
        {
            return !CreatureData.Immobile && !CreatureData.Rooted;
        }
        #endregion
        #region ### Wounds ###
        /// <summary>
        /// Decides what a damaging hit does to the body. Invulnerable creatures, creatures immune
        /// to the damage type and creatures without wound slots get nothing. Otherwise a wound roll
        /// and an amputation check run, the hit's status effect is tried, and a slot is chosen. The
        /// hit then becomes a minor wound, an amputation or a normal wound.
        /// </summary>
        public void TryAddWound(DamageHitInfo hitInfo, string woundSlotId = null)
        {
            if (CreatureData.Health.Invulnerability 
                || CreatureData.HasDamageTypeImmune(hitInfo.info.damage) // Wound Immune
                || WoundSystem.HasWoundImmuneByDamage(CreatureData, hitInfo.info.damage) // Wound Immune
                || CreatureData.WoundSlotMap.Count == 0)
            {
                return;
            }

            // The wound lands when the roll in [0,1] is at most the chance computed from final
            // damage and bonuses. For example, a chance of 0.3 with a roll of 0.25 produces a
            // wound.
            var probe = Random.Range(0f, 1f);
            var baseChance =
                WoundSystem.CalculateWoundChance(CreatureData, hitInfo.finalDmg, hitInfo.woundChanceBonus,
                    hitInfo.woundChanceMult);
            var isWound = probe <= baseChance;
            // Amputation needs allowAmputation on the hit, and it is checked before the slot is
            // known. The wound roll is passed in, so AmputationSystem can tie amputation to
            // whether a wound landed.
            var amputationTriggered = hitInfo.allowAmputation && AmputationSystem.ShouldTriggerAmputation(this,
                hitInfo.finalDmg,
                hitInfo.ampChanceBonus, hitInfo.doAmpOnWound, isWound);

            // The status effect is tried on every hit that passes the early checks, before any
            // slot is chosen, so it can apply even when no wound follows.
            StatusEffectsSystem.TryApplyStatusEffectOnHit(hitInfo.statusEffectId, hitInfo.dirtyDmg, hitInfo.info.damage,
                this, hitInfo.statusEffectDmgMult, hitInfo.statusEffectChanceToApplyBonus, hitInfo.statusEffectDmgModBonus,
                hitInfo.statusEffectResistModBonus);

            var amputatedSlots = AmputationSystem.GetAmputatedSlots(CreatureData.EffectsController);
            if (woundSlotId == null)
            {
                // A random slot is used only when the caller did not name one, and
                // already-amputated slots are passed in. For the player, whether amputation was
                // triggered is also passed to the selection.
                woundSlotId = WoundSystem.GetRandomizedSlot(CreatureData.WoundSlotMap, amputatedSlots,
                    amputationTriggered && this is Player);
            }

            // A null slot here means no slot could be chosen, so the hit adds no wound.
            if (woundSlotId == null)
            {
                return;
            }

            // Wounds in the slot are unfixated before the amputation check, so even a hit on an
            // amputated slot still unfixates them.
            WoundSystem.UnfixateAllWoundsInSlot(woundSlotId,CreatureData.EffectsController);
            if (amputatedSlots.Contains(woundSlotId))
            {
                return;
            }

            var woundTypeId = WoundSystem.GetWoundTypeIdByDmgType(hitInfo.info.damage);
            if (string.IsNullOrEmpty(woundTypeId))
            {
                Debug.LogError($"Wound of {woundTypeId} and damage {hitInfo.info.damage} is missing!");
                return;
            }

            // A failed wound roll still adds a minor wound, unless one already exists or the
            // creature is immune to wounds from this damage type.
            if (!isWound)
            {
                if (WoundSystem.HasMinorWound(CreatureData.EffectsController) || WoundSystem.HasWoundImmuneByDamage(CreatureData, hitInfo.info.damage))
                {
                    return;
                }
                CombatLogSystem.AddWoundReceivedEntry(_raidMetadata, _combatLog, this, woundSlotId, hitInfo.info.damage, WoundCategory.Minor);
                WoundSystem.AddWound(woundSlotId, woundTypeId, this, WoundCategory.Minor, default);
                return;
            }

            // Amputation takes priority over a normal wound. The implant drop chance is the sum of
            // WoundEffectImplantDropChance values, and the attacker's infliction triggers fire
            // only if Amputate reports success.
            if (amputationTriggered)
            {
                CombatLogSystem.AddWoundReceivedEntry(_raidMetadata, _combatLog, this, woundSlotId, hitInfo.info.damage, WoundCategory.Amputation);
                var dropChange =
                    CreatureData.EffectsController.SumEffectsValue<WoundEffectImplantDropChance>(w => w.Value);
                if (AmputationSystem.Amputate(_magnumSpaceship, _mapRenderer, _mapGrid, _itemsOnFloor, this,
                        woundSlotId,
                        hitInfo.info.damage, dropChange, hitInfo.woundBonus))
                {
                    ActivateAmputationTrigger(true);
                    if (hitInfo.damageDealer != null)
                    {
                        hitInfo.damageDealer.ActivateWoundInflictionTrigger();
                        if (hitInfo.isPhysical)
                        {
                            hitInfo.damageDealer.ActivatePhysicalWoundInflictionTrigger();
                        }
                        else
                        {
                            hitInfo.damageDealer.ActivateElementalWoundInflictionTrigger();
                        }
                        if (hitInfo.wasMeleeHit)
                        {
                            hitInfo.damageDealer.ActivateMeleeWoundInflictionTrigger();
                        }
                        else
                        {
                            hitInfo.damageDealer.ActivateRangedWoundInflictionTrigger();
                        }
                    }

                    // The item render is refreshed only for a living creature, so the lost limb's
                    // equipment disappears from view.
                    if (CreatureData.Health.Alive)
                    {
                        Creature3dView.RefreshItemsRender(false);
                    }
                }
            }
            else
            {
                if (hitInfo.damageDealer != null)
                {
                    hitInfo.damageDealer.ActivateWoundInflictionTrigger();
                    if (hitInfo.wasMeleeHit)
                    {
                        hitInfo.damageDealer.ActivateMeleeWoundInflictionTrigger();
                    }
                    else
                    {
                        hitInfo.damageDealer.ActivateRangedWoundInflictionTrigger();
                    }
                }
                // The hit is marked as a wound so that callers can show the wound's damage type,
                // as the animated melee path does with its flying damage.
                hitInfo.wasWound = true;
                hitInfo.woundDmgType = hitInfo.info.damage;
                
                CombatLogSystem.AddWoundReceivedEntry(_raidMetadata, _combatLog, this, woundSlotId, hitInfo.info.damage, WoundCategory.Normal);
                WoundSystem.AddWound(woundSlotId, woundTypeId, this, WoundCategory.Normal, hitInfo.woundBonus);
            }
        }
        #endregion
        #region ### Turn ###

        /// <summary>
        /// At the start of each turn, wounds get a chance to resolve and the per-turn step counter
        /// resets for footstep sounds.
        /// </summary>
        public virtual void NextTurnStarted()
        {
            WoundSystem.TryToResolveWounds(CreatureData);
            _stepsCountThisTurn = 0;
        }

        /// <summary>
        /// Effects tick once per action point. While an ultimate is activating or its usage delay
        /// runs, the action point is given up at once by clearing IsProcessing.
        /// </summary>
        public virtual void ProcessActionPoint()
        {
            _lastDangerDirection = Direction.Center;
            CreatureData.EffectsController.ProcessActionPoint();
            if (CreatureData.EffectsController.HasAnyEffect<UltimateActivation>()
                || CreatureData.EffectsController.HasAnyEffect<UltimateUsageDelay>())
            {
                IsProcessing = false;
                return;
            }

        }
        #endregion
        #region ### Events ###

        /// <summary>
        /// A normal wound strips the slot's augmentation bonus effects, while an amputation strips
        /// all of the slot's augmentation effects.
        /// </summary>
        public virtual void OnWoundAdded(BodyPartWound bodyPartWound)
        {
            switch (bodyPartWound.WoundCategory)
            {
                case WoundCategory.Normal:
                    AugmentationSystem.RemoveBonusEffects(CreatureData.EffectsController, bodyPartWound.WoundSlotId);
                    break;
                case WoundCategory.Amputation:
                    AugmentationSystem.RemoveAllEffects(CreatureData.EffectsController, bodyPartWound.WoundSlotId);
                    break;
            }

            // A head wound can set off a cortex_bomb implant. The summed auto-trigger chance is
            // compared with a roll, so a total of 0.2 fires on about one wound in five.
            if (bodyPartWound.WoundSlotRecord.SlotType == "Head")
            {
                if (CreatureData.ImplantActivesMap.TryGetValue("cortex_bomb", out var ability))
                {
                    var autoTriggerChance =
                        CreatureData.EffectsController.SumEffectsValue<WoundEffectCortexAutoTrigger>(w => w.Value);
                    if (autoTriggerChance >= Random.Range(0f, 1f))
                    {
                        ActiveAbilitySystem.ProcessAbility(this, ability, CreatureData.Position, _mapGrid, _mapRenderer,
                            _turnController,
                            _mapController, _mapObstacles, _mapEntities, _creatures, _itemsOnFloor, _fireController, _visibilities,
                            _entities, _raidMetadata, _magnumSpaceship, _combatLog, _difficulty, _perkFactory);
                        IsProcessing = false;
                    }
                }
            }
        }

        public virtual void OnWoundUnFixated()
        {
        }

        protected virtual void OnDestroy()
        {
            CreatureData.ClearDependencies();
        }

        public virtual void Highlight(bool val, bool destroyable = false)
        {
        }

        /// <summary>
        /// On death the death bank is played, otherwise the injure bank. A missing voice bank is
        /// logged and nothing is played.
        /// </summary>
        public void PlayInjureSound(bool isDead)
        {
            if (_voiceBank == null)
            {
                Debug.LogError($"No appropriated voice bank with id {CreatureData.VoiceBank}, gender {CreatureData.Gender}, actor id {CreatureData.ActorId}, creature id {CreatureData.MobClassId}. Please report this to the developers.");
                return;
            }
            SingletonMonoBehaviour<SoundController>.Instance.PlaySound(GetSoundContext(), isDead ? _voiceBank.DeathSoundBank : _voiceBank.InjureSoundBank);
        }

        public void PlayVomitSound()
        {
            if (_voiceBank == null)
            {
                Debug.LogError($"No appropriated voice bank with id {CreatureData.VoiceBank}, gender {CreatureData.Gender}, actor id {CreatureData.ActorId}, creature id {CreatureData.MobClassId}. Please report this to the developers.");
                return;
            }
            SingletonMonoBehaviour<SoundController>.Instance.PlaySound(GetSoundContext(), _voiceBank.VomitSoundBank);
        }

        /// <summary>
        /// Applies one hit and reports whether it caused a new amputation. The attacked trigger
        /// fires with false first, and with true only when the hit is not a miss, not an immune
        /// damage type and the creature is not invulnerable. Those three cases return an empty
        /// result without damage.
        /// </summary>
        public virtual InjureResult Injure(DamageHitInfo hitInfo, bool playSounds = true, bool putBloodOnFloor = true)
        {
            ActivateAttackedTrigger(false);
            
            if (CreatureData.IsEccolapsing)
            {
                // While the creature is eccolapsing, damage is forced to 0, but the hit still
                // counts and still runs the triggers and feedback below.
                hitInfo.finalDmg = 0;
            }

            if (hitInfo.wasMiss || CreatureData.HasDamageTypeImmune(hitInfo.info.damage) || CreatureData.Health.Invulnerability)
            {
                return new InjureResult();
            }
            
            ActivateAttackedTrigger(true);

            OnReceiveHit();
            // Amputations are counted before and after the damage, because ProcessDamage can
            // amputate through TryAddWound and returns no flag itself.
            int amputationCountBefore = 0;
            foreach (var effect in CreatureData.EffectsController.Effects)
            {
                if (effect is BodyPartWound bodyPartWound && bodyPartWound.IsAmputation)
                {
                    amputationCountBefore++;
                }
            }
            ProcessDamage(hitInfo);
            ProcessHitFeedback(playSounds, putBloodOnFloor, hitInfo.dangerPosition);

            int amputationCountAfter = 0;
            foreach (var effect in CreatureData.EffectsController.Effects)
            {
                if (effect is BodyPartWound bodyPartWound && bodyPartWound.IsAmputation)
                {
                    amputationCountAfter++;
                }
            }

            // Any nonzero change in the amputation count marks the result as an amputation. Going
            // from 1 to 2 amputations gives a delta of 1.
            var delta = amputationCountAfter - amputationCountBefore;
            var result = new InjureResult()
            {
                WasAmputation = delta != 0,
            };

            _creatures.RaiseMonsterInjured(CreatureData, hitInfo, result);

            return result;
        }
        

        /// <summary>
        /// A negative change, which is damage, shows a flying damage number when the creature is
        /// seen. Changes under one of the four wound death reasons also show a number even when not
        /// negative. Every change is passed to the pain threshold.
        /// </summary>
        protected virtual void HealthOnValueChanged(int obj)
        {
            if (IsSeenByPlayer)
            {
                if (obj < 0 || CreatureData.Health.ReasonOfDeath == HealthInfo.DeathReason.WoundActionDamage
                    || CreatureData.Health.ReasonOfDeath == HealthInfo.DeathReason.WoundEatDamage
                    || CreatureData.Health.ReasonOfDeath == HealthInfo.DeathReason.WoundMoveDamage
                    || CreatureData.Health.ReasonOfDeath == HealthInfo.DeathReason.WoundDotDamage
                   )
                {
                    UI.Get<DungeonHudScreen>().AddFlyingDamage(this, obj, false);
                }
            }
            CreatureData.PainThreshold.OnDamageGained(obj);
        }

        /// <summary>
        /// Handles the Killed event of health. It may consume a second chance, may queue a death
        /// explosion, stops the current phrase, starts the death coroutine and removes the creature
        /// from the turn order.
        /// </summary>
        protected virtual void OnDead()
        {
            // When the creature has a second chance and no SecondChance effect yet, the first
            // death only adds that effect and returns. Nothing after this point runs in that case.
            if (CreatureData.HasSecondChance && !CreatureData.EffectsController.HasAnyEffect<SecondChance>())
            {
                CreatureData.EffectsController.Add(new SecondChance());
                return;
            }

            // An unknown (None) death reason suppresses the death explosion.
            if (CreatureData.DeathExplosionDamage > 0 && CreatureData.Health.ReasonOfDeath != HealthInfo.DeathReason.None)            {
                var explData = new ExplosionEntity.ExplosionParameters()
                {
                    Damage = CreatureData.DeathExplosionDamage,
                    DamageType = CreatureData.DeathExplosionDamageType,
                    Radius = CreatureData.DeathExplosionRadius,
                    GainDmgToCreature = true,
                };
                var explosionEntity = SingletonMonoBehaviour<ExplosionFactory>.Instance.CreateExplosion(CreatureData.Position, explData);
                // The explosion entity is inserted into the turn queue to resolve as an upcoming
                // turn step rather than at once.
                _turnController.InsertNext(explosionEntity, 1);
            }

            if (_phraseSoundId != -1)
            {
                SingletonMonoBehaviour<SoundController>.Instance.InterruptSound(_phraseSoundId);
                _phraseSoundId = -1;
            }

            // ShootDelayTime delays death visuals, drops and corpse placement, so they can wait
            // for the attacker's shot.
            StartCoroutine(ProcessDeath(ShootDelayTime));
            _turnController.RemoveContender(this);
        }

        protected virtual void StarvationOnValueChanged(int obj)
        {
            UI.Get<DungeonHudScreen>().RefreshStarvation();
        }
        #endregion
        #region ### Damage ###

        protected virtual void ProcessDamage(DamageHitInfo hitInfo)
        {
            _lastDangerDirection = CreatureData.Position.CalcDirection(hitInfo.dangerPosition);
            // pierces damage calc
            var dmgType = Data.DamageTypes.GetRecord(hitInfo.info.damage);
            
            // apply armor
            var resist = DamageSystem.CalculateMinimalResist(this, dmgType);
            // Damage after resist comes from the minimal resist against this damage type, the
            // hit's resist modifier and the weapon's armor penetration.
            var dmgAdd = DamageSystem.CalculateDamage(hitInfo.finalDmg, resist, 1, hitInfo.resistModifier,
                hitInfo.weaponArmorPen);
            // Every shield effect can absorb part of the damage in turn, each receiving what the
            // previous one let through.
            foreach (var effect in CreatureData.EffectsController)
            {
                if (effect is IShieldEffect shieldEffect)
                {
                    dmgAdd = shieldEffect.ApplyDamage(dmgAdd);
                }
            }

            hitInfo.finalDmg = dmgAdd;
            // Absorb triggers fire whenever any resist applied, even if shields or armor reduced
            // the damage to 0.
            if (resist > 0)
            {
                ActivateDmgAbsorbedTrigger();
                if (dmgType.IsPhysical)
                {
                    ActivatePhysicalDmgAbsorbedTrigger();
                }
                else
                {
                    ActivateElementalDmgAbsorbedTrigger();
                }
            }

            // Only damage that gets through breaks equipment or causes wounds.
            if (dmgAdd > 0)
            {
                BreakEquipment(dmgAdd, hitInfo.corrosiveModifier);
                TryAddWound(hitInfo);
            }

            CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.ReceiveDamage;
            // The pain multiplier and extra skipped action points from the hit are set only around
            // the health change, so the health-change handlers of this hit see them. They are then
            // reset to 1 and 0 so that other damage sources use neutral values.
            CreatureData.PainThreshold.DamageMult = hitInfo.painMult;
            CreatureData.PainThreshold.ExtraSkipAP = hitInfo.extraSkipAP;
            CreatureData.Health.Value -= dmgAdd;
            CreatureData.PainThreshold.ExtraSkipAP = 0;
            CreatureData.PainThreshold.DamageMult = 1f;

            // The creature turns toward the attacker's position, which also refreshes the player's
            // line of sight.
            ChangeDirection(hitInfo.dangerPosition, false, true);

            if (CreatureData.Health.Alive)
            {
                Creature3dView.UpdateDirection(CreatureData.Position.CalcDirection(hitInfo.dangerPosition));
            }

            // Kills by the player raise perk actions: always AnyKill, IdleKill for creatures that
            // can be backstabbed, and AnyThrowKill for thrown hits.
            if (CreatureData.Health.Dead && hitInfo.damageDealer is Player)
            {
                _creatures.Player.RaisePerkAction(PerkLevelUpActionType.AnyKill);
                if (CanBeBackstabbed)
                {
                    _creatures.Player.RaisePerkAction(PerkLevelUpActionType.IdleKill);
                }

                if (hitInfo.wasThrown)
                {
                    _creatures.Player.RaisePerkAction(PerkLevelUpActionType.AnyThrowKill);
                }
            }
        }

        /// <summary>
        /// Damages one random non-weapon item that has a breakable component. For example, damage
        /// 10 with a corrosive modifier of 0.5 gives round(10 × 1.5) = 15. Resists are then
        /// refreshed, because armor state feeds them.
        /// </summary>
        protected void BreakEquipment(int damage, float modifier)
        {
            _itemsToBreak.Clear();
            // Look for a breakable item outside of weapon slots
            foreach (var itemStorage in CreatureData.Inventory.Slots)
            {
                if (!itemStorage.Empty)
                {
                    var breakableItemComponent = itemStorage.First.Comp<BreakableItemComponent>();
                    // Weapon slots are skipped; weapon wear is handled per shot in
                    // ProcessShooting.
                    if (itemStorage.Source != ItemStorageSource.WeaponSlot && breakableItemComponent != null)
                    {
                        _itemsToBreak.Add(breakableItemComponent);
                    }
                }
            }
            
            if (_itemsToBreak.Count == 0)
            {
                _itemsToBreak.Clear();
                return;
            }

            var itemToBreak = _itemsToBreak[Random.Range(0, _itemsToBreak.Count)];
            var totalDamage = Mathf.RoundToInt(damage * (1 + modifier));
            itemToBreak.Break(totalDamage);
            _itemsToBreak.Clear();
            CreatureData.RefreshResists();
        }
        #endregion
        #region ### Death ###

        /// <summary>
        /// Runs the death sequence. Drops, corpse and blood are skipped for Deep cells,
        /// EccolapseBack deaths and Illusions. The kill is registered at once, and visuals change
        /// after delay seconds, when the view is hidden. A seen creature then plays the death
        /// animation, and an unseen one has its renderers disabled.
        /// </summary>
        protected virtual IEnumerator ProcessDeath(float delay)
        {
            var mapCell = _mapGrid.GetCell(CreatureData.Position);
            var ignoreDropAndBlood = mapCell.Type == MapCellType.Deep || CreatureData.Health.ReasonOfDeath == HealthInfo.DeathReason.EccolapseBack
                                     || CreatureData.CreatureClass == CreatureClass.Illusion;

            if (_lastDangerDirection == Direction.Center)
            {
                _lastDangerDirection = CreatureData.LookDirection;
            }

            Creature3dView.Highlight(false, false);

            if (!ignoreDropAndBlood)
            {
                var deathClipLen = 0f;
                var deathKeyFrames = Creature3dView.AnimatorController.Preset.keyFramesList.Find(k => k.AnimationType == AnimationType.Death);
                if (deathKeyFrames.Keyframes.Length > 0)
                {
                    // The death clip length is frame count / (framerate × global time scale). For
                    // example, 12 frames at 24 fps with a scale of 1 gives 0.5 s.
                    deathClipLen = deathKeyFrames.Keyframes.Length * (1f / (deathKeyFrames.Framerate * SingletonMonoBehaviour<GameSettings>.Instance.AnimationsGlobalTimeScale()));
                }

                // drop items
                if (_putCorpse && Creature3dView.Descriptor.PutCorpse)
                {
                    // A seen creature's corpse waits for the death clip to end; an unseen one
                    // appears after the shot delay alone.
                    if (IsSeenByPlayer)
                    {
                        MapObstacleSystem.SpawnCorpse(_mapObstacles, this, _lastDangerDirection, delay + deathClipLen);
                    }
                    else
                    {
                        MapObstacleSystem.SpawnCorpse(_mapObstacles, this, _lastDangerDirection, delay);
                    }
                }
                else
                {
                    // Without a corpse, only monsters drop items on the floor, and implicit
                    // weapons are skipped.
                    if (this is Monster)
                    {
                        foreach (var itemStorage in CreatureData.Inventory.Slots)
                        {
                            if (itemStorage.Empty == false)
                            {
                                var item = itemStorage.First;
                                var weapon = item.Record<WeaponRecord>();
                                if (weapon != null && weapon.IsImplicit)
                                {
                                    // do not spawn implicit weapons
                                    continue;
                                }
                                ItemOnFloorSystem.SpawnItem(_itemsOnFloor, _mapGrid, item, CreatureData.Position, delay);
                            }
                        }

                        foreach (var additionalStorage in CreatureData.Inventory.Storages)
                        {
                            // The index is stepped back after each spawn, so the same index is
                            // read again. The loop ends only once the storage's Items count falls
                            // to 0.
                            for (int i = 0; i < additionalStorage.Items.Count; i++)
                            {
                                var item = additionalStorage.Items[i];
                                ItemOnFloorSystem.SpawnItem(_itemsOnFloor, _mapGrid, item, CreatureData.Position, delay);
                                i--;
                            }
                        }
                    }
                }
            }

            if (IsProcessing)
            {
                IsProcessing = false;
            }
            // The kill is registered before the wait, and KillMonster gets one second more than
            // the death delay.
            CreatureSystem.KillMonster(_statistics, _scenarios, _raidMetadata, _creatures, _qmorphosController, _combatLog,
                _locationMetadata, this, delay + 1.0f);

            yield return new WaitForSeconds(delay);
            Creature3dView.HideVisualState();
            
            if (!ignoreDropAndBlood)
            {
                // A burning creature leaves no corpse blood and no blood trails.
                var removeBloodEffect = CreatureData.EffectsController.HasAnyEffect<BurningEffect>();
                
                //Add corpse blood
                if (Creature3dView.Descriptor.PutCorpse && Creature3dView.Descriptor.PutBlood && !removeBloodEffect)
                {
                    _mapRenderer.PutCorpseBlood(
                        CreatureData.Position.X, CreatureData.Position.Y, 
                        Creature3dView.Descriptor.Blood, 0.0f);
                }

                //Add blood on nearby tiles
                if (Creature3dView.Descriptor.PutBloodCorners && !removeBloodEffect)
                {
                    // Trails are placed on the four orthogonal neighbours, each pointing away from
                    // the corpse cell.
                    _mapRenderer.PutBloodTrail(CreatureData.Position.X, CreatureData.Position.Y - 1, Direction.Down, Creature3dView.Descriptor.Blood);
                    _mapRenderer.PutBloodTrail(CreatureData.Position.X, CreatureData.Position.Y + 1, Direction.Up, Creature3dView.Descriptor.Blood);
                    _mapRenderer.PutBloodTrail(CreatureData.Position.X - 1, CreatureData.Position.Y, Direction.Left, Creature3dView.Descriptor.Blood);
                    _mapRenderer.PutBloodTrail(CreatureData.Position.X + 1, CreatureData.Position.Y, Direction.Right, Creature3dView.Descriptor.Blood);
                }
            }

            if (IsSeenByPlayer)
            {
                Creature3dView.PlayDamageFade();
                Creature3dView.UpdateDirection(_lastDangerDirection);
                Creature3dView.PlayAnimation(AnimationType.Death);
                Creature3dView.FadeOutShadow();
                if (Creature3dView.Descriptor.DeathBloodAnimSprites.Length > 0)
                {
                    var deathBloodAnimationView = SingletonMonoBehaviour<MapEntityFactory>.Instance.CreateDeathBloodAnimationView();
                    deathBloodAnimationView.transform.position = _mapRenderer.ConvertPosToWorld(CreatureData.Position, new Vector2(0f, -0.12f));
                    deathBloodAnimationView.Show(Creature3dView.Descriptor.DeathBloodAnimSprites, Creature3dView.Descriptor.DeathAnimFrameRate);
                }
            }
            else
            {
                // Unseen creatures skip the death animation: renderers are disabled and the
                // animator stopped.
                Creature3dView.EnableAllRenderers(false);
                Creature3dView.AnimatorController.Stop();
            }
        }
        #endregion        
        #region ### Activities ###

        public virtual void ActivateAttackedTrigger(bool wasHit)
        {
        }

        public virtual void ActivateDodgedTrigger()
        {
        }

        public virtual void ActivateCanibalizmTrigger()
        {
        }

        public virtual void ActivateAmputationTrigger(bool victim)
        {
        }

        public virtual void ActivateWoundInflictionTrigger()
        {
        }

        public virtual void ActivatePhysicalWoundInflictionTrigger()
        {
        }

        public virtual void ActivateElementalWoundInflictionTrigger()
        {
        }

        public virtual void ActivateMeleeWoundInflictionTrigger()
        {
        }

        public virtual void ActivateRangedWoundInflictionTrigger()
        {
        }

        public virtual void ActivateMeleeKillTrigger()
        {
        }

        public virtual void ActivateRangeKillTrigger()
        {
        }

        public virtual void ActivateReloadTrigger()
        {
        }

        public virtual void ActivateExplosionKillTrigger()
        {
        }

        public virtual void ActivateExplosionHitTrigger()
        {
        }

        public virtual void ActivateBarrelExplosionTrigger()
        {
        }

        public virtual void ActivateBrokeObstacleTrigger()
        {
        }

        public virtual void ActivateDmgAbsorbedTrigger()
        {
        }

        public virtual void ActivatePhysicalDmgAbsorbedTrigger()
        {
        }

        public virtual void ActivateElementalDmgAbsorbedTrigger()
        {
        }

        public virtual void ActivateOnAllyDeathTrigger()
        {
        }

        public virtual void ActivatePutFireTrigger()
        {
        }

        public virtual void ActivateTakeBurnTrigger()
        {
        }

        public virtual void ActivateLastBulletTrigger()
        {
        }
        
        public virtual void ActivateFirstBulletTrigger()
        {
        }

        public virtual void ActivateBelowAmmoTrigger(PerkLevelUpActionType actionType)
        {
        }
        
        /// <summary>
        /// In this base version there is never a redirect target; melee attacks use the target's
        /// override to hit a different creature.
        /// </summary>
        public virtual bool TryPickDirectChannelRedirectTarget(out Creature newTarget)
        {
            newTarget = null;
            return false;
        }
        #endregion
        #region ### Move ###

        /// <summary>
        /// Moves one step to (x, y). It turns toward the cell, counts the step and triggers mines
        /// there. Instant moves commit at once and apply the move effects. Animated moves store the
        /// start and destination, and the move-animation callbacks finish the work. IsProcessing is
        /// cleared at once when moveSpendTurn is true, even for animated moves.
        /// </summary>
        public void Move(int x, int y, bool instant = false, bool moveSpendTurn = true)
        {
            ChangeDirection(new CellPosition(x, y), false, true);
            // The step counter is incremented before PlayStep, so the first step of a turn sees
            // the value 1.
            _stepsCountThisTurn++;
            MapEntitiesSystem.TriggerMines(_mapEntities, new CellPosition(x, y));
            if (instant)
            {
                Creature3dView.PlayAnimation(AnimationType.Idle);
                Creature3dView.UpdateDirection(CreatureData.LookDirection);
                _mapRenderer.PropagateLiquidFromPrevCell(
                    Creature3dView.Descriptor.Blood,
                    CreatureData.Position.X,
                    CreatureData.Position.Y,
                    x,
                    y);
                // Visibility is read before the position changes, so a step that leaves a seen
                // cell is still audible.
                var prevCellIsSeen = IsSeenByPlayer;
                CreatureSystem.UpdatePosition(_mapRenderer, this, new CellPosition(x, y), true);
                PlayStep(CreatureData.Position, prevCellIsSeen);
                OnMoved();
                var movedToAnotherNode = _turnController.GetContendersCountInQueue(this, true) > 0;
                if (movedToAnotherNode && _fireController.HasFire(CreatureData.Position))
                {
                    _fireController.BurnCreature(this);
                }
                if (movedToAnotherNode && _toxicController.HasToxic(CreatureData.Position))
                {
                    _toxicController.DamageCreature(this);
                }
            }
            else
            {
                // The animated path changes no logical position here. MoveToPosAnimationOnStarted
                // commits _animDestPos, and MoveToPosAnimationOnFinished uses _posBeforeMove for
                // liquid spread.
                _posBeforeMove = CreatureData.Position;
                _animDestPos = new CellPosition(x, y);
                PlayStep(_animDestPos, IsSeenByPlayer);
                OnStartMoved(_animDestPos);
                Creature3dView.PlayMoveToPosAnimation(_animDestPos);
                Creature3dView.UpdateDirection(CreatureData.LookDirection);
                Creature3dView.PlayAnimation(AnimationType.Walk);
            }

            if (moveSpendTurn)
            {
                IsProcessing = false;
            }
        }

        /// <summary>
        /// Plays one footstep when the start or destination cell is seen. Deep enough liquid
        /// overrides the floor material, and otherwise the material comes from the cell's surface
        /// tileset, defaulting to Metal.
        /// </summary>
        void PlayStep(CellPosition position, bool prevCellIsSeen)
        {
            var stepTo = _mapGrid.GetCell(position);
            if (!(prevCellIsSeen || stepTo.isSeen))
                return;

            if (_voiceBank == null)
            {
                Debug.LogError($"No appropriated voice bank with id {CreatureData.VoiceBank}, gender {CreatureData.Gender}, actor id {CreatureData.ActorId}, creature id {CreatureData.MobClassId}. Please report this to the developers.");
                return;
            }

            // With FirstTilePerTurn, only the first step of a turn makes a sound.
            if (_voiceBank.StepPlayMode == StepPlayMode.FirstTilePerTurn)
            {
                if (_stepsCountThisTurn != 1)
                {
                    return;
                }
            }

            // A liquid level at or above the tileset's sound threshold plays the liquid sound
            // whatever the floor material.
            if (stepTo.LiquidLevel >= BloodTileset.LiquidSoundStartLevel)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlaySound(GetSoundContext(), _voiceBank.LiquidWalkSoundBank);
                return;
            }

            var matType = SurfaceMaterialType.Metal;
            if (Data.Tilesets.GetByShortId(stepTo.GetTilesetId(1)) is SurfaceTileset tileSet)
            {
                matType = tileSet.MaterialType;
            }

            switch (matType)
            {
                case SurfaceMaterialType.Metal:
                    SingletonMonoBehaviour<SoundController>.Instance.PlaySound(GetSoundContext(), _voiceBank.MetalWalkSoundBank);
                    break;
                case SurfaceMaterialType.Liquid:
                    SingletonMonoBehaviour<SoundController>.Instance.PlaySound(GetSoundContext(), _voiceBank.LiquidWalkSoundBank);
                    break;
                case SurfaceMaterialType.Ground:
                    SingletonMonoBehaviour<SoundController>.Instance.PlaySound(GetSoundContext(), _voiceBank.GroundWalkSoundBank);
                    break;
                case SurfaceMaterialType.Virtual:
                    SingletonMonoBehaviour<SoundController>.Instance.PlaySound(GetSoundContext(), _voiceBank.VirtualWalkSoundBank);
                    break;
            }
        }
        #endregion
        #region ### Melee ###
        /// <summary>
        /// One swing plus the rounded sum of multi-hit wound effects. A sum of 1.4 gives 1 + 1 = 2
        /// swings.
        /// </summary>
        protected virtual void InitAttackCount()
        {
            _meleeAttacksCount = 1;
            var add = Mathf.RoundToInt(CreatureData.EffectsController.SumEffectsValue<WoundEffectMultiHit>(w => w.Value));
            _meleeAttacksCount += add;
        }

        #endregion
        #region ### Actions ###

        public void ThrowGrenade(BallisticPath ballisticPath, BasePickupItem item, bool instant = false)
        {
            StartCoroutine(ProcessThrowGrenade(ballisticPath, item, instant));
        }

        /// <summary>
        /// Plays the throw, removes one grenade from its stack or from its storage, and spawns a
        /// grenade entity along copies of the path and ricochet indexes. The waits of 0.35 s before
        /// the spawn and 0.15 s after it are scaled by the animation speed setting and skipped when
        /// instant.
        /// </summary>
        protected virtual IEnumerator ProcessThrowGrenade(BallisticPath ballisticPath, BasePickupItem grenade, bool instant)
        {
            Creature3dView.RefreshItemsRender(true);
            Creature3dView.PlayAnimation(AnimationType.Attack);

            var positions = new List<CellPosition>(ballisticPath.Path);
            var ricochetIndexes = new List<int>(ballisticPath.RicochetIndexes);

            if (!instant)
            {
                yield return new WaitForSeconds(0.35f * SingletonMonoBehaviour<GameSettings>.Instance.AnimationsGlobalTimeScaleMult());
            }

            // Stacked grenades lose one count; the last one is removed from its storage.
            if (grenade.StackCount > 1)
            {
                grenade.StackCount--;
            }
            else
            {
                grenade.Storage?.Remove(grenade);
            }

            var ge = SingletonMonoBehaviour<MapEntityFactory>.Instance.CreateGrenade(this, grenade,
                positions, ricochetIndexes, CreatureData.GrenadeDamageMult, instant);
            MapEntitiesSystem.SpawnEntity(_turnController, _mapEntities, _creatures, ge);
            if (!instant)
            {
                yield return new WaitForSeconds(0.15f * SingletonMonoBehaviour<GameSettings>.Instance.AnimationsGlobalTimeScaleMult());
            }
            Creature3dView.RefreshItemsRender(false);
            IsProcessing = false;
        }
        
        public void MeleeAttack(int x, int y, Creature target, bool instant = false)
        {
            MeleeAttack(x, y, target, CreatureData.Inventory.CurrentWeapon, instant);
        }
        
        /// <summary>
        /// Station visits ignore melee. Instant mode resolves all swings in one loop and stops
        /// after a kill. Animated mode runs one callback per hit frame through ProcessMeleeAttack
        /// and sets _meleeAttacksCount to 0 on a kill to stop later swings.
        /// </summary>
        public void MeleeAttack(int x, int y, Creature target, BasePickupItem weapon, bool instant = false)
        {
            if (_raidMetadata.StationVisit)
            {
                return;
            }
            ChangeDirection(new CellPosition(x, y), false, true);
            if (instant)
            {
                InitAttackCount();
                for (int i = 0; i < _meleeAttacksCount; i++)
                {
                    var input = new MeleeAttackInput()
                    {
                        IsThrow = false,
                        Instant = true
                    };
                    // used only for negative kind of effects like trap etc
                    var beneficiary = target; 
                    // The target may redirect the hit to another creature. Logging, damage and the
                    // kill check then use that creature.
                    if (target.TryPickDirectChannelRedirectTarget(out var garlandTarget))
                    {
                        beneficiary = garlandTarget;
                    }
                    var logEntry = CombatLogSystem.BeginAddMeleeAttackEntry(_raidMetadata, _combatLog, this, beneficiary, weapon);

                    ProcessMeleeAttackOnEnemy(beneficiary, out var dmgHit, input, weapon);

                    CombatLogSystem.FinishMeleeAttackLogEntry(_combatLog, logEntry, dmgHit);
                    if (beneficiary.CreatureData.Health.Dead)
                    {
                        ActivateMeleeKillTrigger();
                        break;
                    }
                }
            }
            else
            {
                StartCoroutine(ProcessMeleeAttack(x, y, () =>
                {
                    var input = new MeleeAttackInput()
                    {
                        IsThrow = false
                    };
                    // used only for negative kind of effects like trap etc
                    var beneficiary = target; 
                    if (target.TryPickDirectChannelRedirectTarget(out var garlandTarget))
                    {
                        beneficiary = garlandTarget;
                    }
                    var logEntry = CombatLogSystem.BeginAddMeleeAttackEntry(_raidMetadata, _combatLog, this, beneficiary, weapon);
                    ProcessMeleeAttackOnEnemy(beneficiary, out var dmgHit, input, weapon);
                    CombatLogSystem.FinishMeleeAttackLogEntry(_combatLog, logEntry, dmgHit);
                    if (beneficiary.IsSeenByPlayer)
                    {
                        // The flying number uses the logged final damage and is skipped for 0. A
                        // wounding hit passes its wound damage type, otherwise an empty string.
                        if (logEntry.FinalDmg > 0)
                        {
                            UI.Get<DungeonHudScreen>().AddFlyingDamage(beneficiary, logEntry.FinalDmg, dmgHit.wasCrit, dmgHit.wasWound ? dmgHit.woundDmgType : string.Empty);
                        }
                    }

                    if (beneficiary.CreatureData.Health.Dead)
                    {
                        ActivateMeleeKillTrigger();
                        _meleeAttacksCount = 0; // To interrupt next melee attack sequence
                    }
                }));
            }
        }

        public void MeleeAttack(int x, int y, MapObstacle obj, bool instant = false)
        {
            MeleeAttack(x, y, obj, CreatureData.Inventory.CurrentWeapon, instant);
        }
        
        /// <summary>
        /// Same sequence as the creature overload, against an obstacle. Swings stop when the
        /// obstacle's health reaches exactly 0.
        /// </summary>
        public void MeleeAttack(int x, int y, MapObstacle obj, BasePickupItem weapon, bool instant)
        {
            if (_raidMetadata.StationVisit)
            {
                return;
            }
            ChangeDirection(new CellPosition(x, y), false, true);
            if (instant)
            {
                InitAttackCount();
                for (int i = 0; i < _meleeAttacksCount; i++)
                {
                    ProcessMeleeAttackOnObj(obj, out var dmgHit, weapon);
                    if (obj.ObstacleHealth.Health == 0)
                    {
                        break;
                    }
                }
            }
            else
            {
                StartCoroutine(ProcessMeleeAttack(x, y, () =>
                {
                    ProcessMeleeAttackOnObj(obj, out var dmgHit, weapon);
                    if (obj.ObstacleHealth.Health == 0)
                    {
                        _meleeAttacksCount = 0; // To interrupt next melee attack sequence
                    }
                }));
            }
        }

        public void MeleeAttackDoor(Door door, bool instant = false)
        {
            MeleeAttackDoor(door, instant, CreatureData.Inventory.CurrentWeapon);
        }
        
        /// <summary>
        /// Same sequence against a door, facing the door's cell. Swings stop once the door's state
        /// is Remains.
        /// </summary>
        public void MeleeAttackDoor(Door door, bool instant, BasePickupItem weapon)
        {
            if (_raidMetadata.StationVisit)
            {
                return;
            }
            
            ChangeDirection(door.MapObstacle.Position, false, true);
            if (instant)
            {
                InitAttackCount();
                for (int i = 0; i < _meleeAttacksCount; i++)
                {
                    ProcessMeleeAttackOnDoor(door, weapon);
                    if (door.State == Door.DoorState.Remains)
                    {
                        break;
                    }
                }
            }
            else
            {
                StartCoroutine(ProcessMeleeAttack(door.MapObstacle.Position.X, door.MapObstacle.Position.Y, () =>
                {
                    ProcessMeleeAttackOnDoor(door, weapon);
                    if (door.State == Door.DoorState.Remains)
                    {
                        _meleeAttacksCount = 0; // To interrupt next melee attack sequence
                    }
                }));                
            }
        }

        /// <summary>
        /// Plays swings until _meleeAttacksCount reaches 0. The counter is decremented before each
        /// animation, so MeleeAttackAnimationOnFinished sees 0 on the last one. The loop waits
        /// frame by frame while the view's animation runs, and the hit-frame callback can cut the
        /// loop short by setting the count to 0.
        /// </summary>
        IEnumerator ProcessMeleeAttack(int x, int y, Action processCallback)
        {
            _meleeAttackFinishedCallback = processCallback; 
            InitAttackCount();
            while (_meleeAttacksCount > 0)
            {
                _meleeAttacksCount--;
                Creature3dView.PlayMeleeAttackAnimation(new CellPosition(x, y));
                Creature3dView.UpdateDirection(CreatureData.Position.CalcDirection(new CellPosition(x, y)));
                Creature3dView.PlayAnimation(AnimationType.Attack);

                while (Creature3dView.AnimationInProgress)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            Creature3dView.PlayAnimation(AnimationType.Idle);
        }
        #endregion
        #region ### Warping ###

        /// <summary>
        /// Root effects are cancelled by setting their duration to 0, then the warp coroutine
        /// starts. StartCoroutine runs the coroutine up to its first yield, so for an unseen
        /// creature the position already changes before this fog refresh.
        /// </summary>
        public virtual void WarpToLocation(CellPosition targetCell)
        {
            foreach (var effect in CreatureData.EffectsController)
            {
                if (effect is RootEffect)
                {
                    effect.Duration = 0;
                }
            }
            
            StartCoroutine(ProcessWarping(targetCell));
            MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor,
                _mapObstacles, _mapRenderer, _mapEntities, _mapGrid, _fireController, _visibilities);
        }

        /// <summary>
        /// A seen creature plays warp-out, moves, refreshes fog and plays warp-in, waiting for each
        /// VFX. An unseen one moves with no VFX. The external animation counter holds
        /// IsAnimationInProgress true for the whole sequence.
        /// </summary>
        IEnumerator ProcessWarping(CellPosition targetCell)
        {
            bool playVfx = IsSeenByPlayer;
            _externalAnimationsPlaying++;
            if (playVfx)
            {
                Creature3dView.AddVisualState(CreatureVisualState.WarpOut);
                yield return WaitVfxEnd();
            }

            CreatureSystem.UpdatePosition(_mapRenderer, this, targetCell, true);
            MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor,
                _mapObstacles, _mapRenderer, _mapEntities, _mapGrid, _fireController, _visibilities);

            if (playVfx)
            {
                Creature3dView.AddVisualState(CreatureVisualState.WarpIn);
                yield return WaitVfxEnd();
            }
            _externalAnimationsPlaying--;
        }

        /// <summary>
        /// Waits one frame so a new overlay can start, then waits while it plays, then waits one
        /// more frame.
        /// </summary>
        protected IEnumerator WaitVfxEnd()
        {
            var fx = Creature3dView.OverlayEffectAnimator;
            // sprite change could be applied with one frame delay
            yield return null;
            while (fx.IsPlaying)
            {
                yield return null;
            }
            yield return null;
        }
        #endregion
        #region ### Shooting ###
        public virtual bool Shoot(int x, int y, bool instant = false)
        {
            return true;
        }

        /// <summary>
        /// Ends the move in the animator and applies on-move wound effects. Both move paths call
        /// it.
        /// </summary>
        protected virtual void OnMoved()
        {
            var vfxController = Creature3dView.AnimatorController;
            vfxController.EndMove();
            ApplyOnMoveEffects();
        }
        
        void ApplyOnMoveEffects()
        {
            var effectsController = CreatureData.EffectsController;
            
            // Move damage sums only wound effects that are not asleep. A positive total fades the
            // view and sets WoundMoveDamage as the death reason before health drops.
            var damage = Mathf.RoundToInt(
                effectsController.SumEffectsValue<WoundEffectMoveDamage>(w => w.IsSleep ? 0 : w.Value));
            if (damage > 0)
            {
                Creature3dView.PlayDamageFade();
                CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.WoundMoveDamage;
                CreatureData.Health.Value -= damage;
            }

            // A nonzero sum of recovery effects is passed as a rounded value to the implant
            // recovery call.
            var ampMult = Mathf.RoundToInt(effectsController.SumEffectsValue<WoundEffectImplantMoveRecovery>(
                w => w.Value));
            if (ampMult != 0)
            {
                ActiveAbilitySystem.ImplantAdditionalGlobalRecovery(effectsController, ampMult);
            }

            var overheatProb = effectsController.SumEffectsValue<WoundEffectOverheat>(w => w.Value);
            // The overheat sum acts as a probability per move. A hit adds burning, with a 50/50
            // choice between the strong and weak fire durations.
            if (overheatProb > 0 && Random.Range(0f, 1f) < overheatProb)
            {
                var fireDuration = Random.value < 0.5f ? Data.Global.StrongFireDuration : Data.Global.WeakFireDuration;
                CreatureData.EffectsController.Add(new BurningEffect(fireDuration));
                CombatLogSystem.AddCreatureOverheatEntry(_raidMetadata, _combatLog, _creatures.Player);
            }

            if (effectsController.HasAnyEffect<WoundEffectAcidStep>())
            {
                // Acid-step wounds leave 3 units of toxic liquid on the creature's cell after each
                // move.
                _mapRenderer.AddLiquid(CreatureData.Position.X, CreatureData.Position.Y, 3,LiquidType.Toxic);
            }
        }

        protected virtual void OnStartMoved(CellPosition position)
        {
        }

        /// <summary>
        /// Fires the below-ammo trigger for each listed threshold crossed by one shot. Percentages
        /// use integer division, so with MaxAmmo 30, going from 10 to 7 rounds gives 33% to 23%,
        /// crossing any threshold from 24 to 33. Weapons without ammo or with a max of 0 are
        /// ignored.
        /// </summary>
        void RaiseAmmoBelowThresholdIfCrossed(
            WeaponComponent weapon,
            int before,
            int after)
        {
            if (weapon == null || !weapon.RequireAmmo || weapon.MaxAmmo <= 0)
                return;

            var previousPercent = before * 100 / weapon.MaxAmmo;
            var newPercent      = after  * 100 / weapon.MaxAmmo;

            foreach (var (threshold, actionType) in FirearmSystem.AmmoThresholdsDesc)
            {
                if (previousPercent >= threshold && newPercent < threshold)
                    ActivateBelowAmmoTrigger(actionType);
            }
        }


        /// <summary>
        /// Runs a full ranged attack. It computes the shot and ammo counts, spends ammo, turns,
        /// plays the fire animation and then fires shootingCastCount shots of bulletCastCount
        /// projectiles each, wearing the weapon per shot. It then waits for all ballistic entities
        /// to resolve, or steps them at once in instant mode, before ending the range animation.
        /// </summary>
        protected IEnumerator ProcessShooting(int x, int y, BasePickupItem currentWeapon, float additionalDelayAfterShot, bool instant = false)
        {
            var weapon = currentWeapon.Record<WeaponRecord>();
            var weaponComponent = currentWeapon.Comp<WeaponComponent>();
            var weaponDescriptor = currentWeapon.View<WeaponDescriptor>();
            // Grenade launchers always cast one projectile per shot; other weapons use
            // BulletCastsPerShot.
            var bulletCastCount = weapon.WeaponClass == WeaponClass.GrenadeLauncher ? 1 : weaponComponent.BulletCastsPerShot;

            var rampUpValue = Mathf.RoundToInt(CreatureData.EffectsController.SumEffectsValue<RampUpShotEffect>(w => w.AmmoValue));
            var extraProjectileThrough = Mathf.RoundToInt(CreatureData.EffectsController.SumEffectsValue<WoundEffectAddedProjectile>(w => w.Value));
            var shootingCastCount = weaponComponent.CurrentFireMode.WeaponCastsCount + rampUpValue;
            var currentAmmo = weaponComponent.CurrentFireMode.AmmoPerShot + rampUpValue;
            // When AmmoPerShot exceeds WeaponCastsCount, added projectiles do not raise the shot
            // count or ammo need. For example, 3 casts, 3 ammo per shot, ramp-up 1 and extra 1
            // give 5 casts and 5 ammo needed.
            var addCastCount = weaponComponent.CurrentFireMode.AmmoPerShot > weaponComponent.CurrentFireMode.WeaponCastsCount;
            if (!addCastCount)
            {
                shootingCastCount += extraProjectileThrough;
                currentAmmo += extraProjectileThrough;
            }
            
            if (weaponComponent.RequireAmmo)
            {
                if (weaponComponent.CurrentAmmo == weaponComponent.MaxAmmo)
                {
                    this.ActivateFirstBulletTrigger();
                }

                var ammoBefore = weaponComponent.CurrentAmmo;
                
                // With too little ammo, shots drop by the shortfall. Needing 5 with 2 loaded gives
                // 5 − (5 − 2) = 2 shots.
                if (weaponComponent.CurrentAmmo < currentAmmo)
                {
                    shootingCastCount -= currentAmmo - weaponComponent.CurrentAmmo;
                }

                // For BatteryCells weapons, the summed FEnergySaving perk value is the chance that
                // this attack spends no ammo.
                var isEnergyBatterySaved = false;
                if (weapon.RequiredAmmo == "BatteryCells")
                {
                    var perkProbBattery = PerkSystem.GetPerkParameterSumFloat(CreatureData, "FEnergySaving",
                        WeaponClass.None, WeaponSubClass.None);
                    isEnergyBatterySaved = Random.Range(0f, 1f) < perkProbBattery;
                }
                // SpendAmmo receives the ramp-up plus added-projectile count, or 0 when
                // AmmoPerShot exceeds WeaponCastsCount. Infinite ammo and battery saving skip the
                // call entirely.
                var add = addCastCount ? 0 : rampUpValue + extraProjectileThrough;
                if (!IsInfiniteAmmo && !isEnergyBatterySaved)
                {
                    weaponComponent.SpendAmmo(add);
                }

                var ammoAfter = weaponComponent.CurrentAmmo;
                RaiseAmmoBelowThresholdIfCrossed(weaponComponent, ammoBefore, ammoAfter);
            }

            var breakableItemComponent = currentWeapon.Comp<BreakableItemComponent>();
            
            var direction = CreatureData.Position.CalcDirection(new CellPosition(x, y));
            if (CreatureData.LookDirection != direction)
            {
                ChangeDirection(new CellPosition(x, y));
            }

            if (!instant)
            {
                Creature3dView.PlayAnimation(AnimationType.Fire);
                Creature3dView.PlayRangeAttackAnimation();
                yield return new WaitForSeconds(Creature3dView.AnimatorController.Preset.meleeAttackMoveDelay * SingletonMonoBehaviour<GameSettings>.Instance.AnimationsGlobalTimeScaleMult());
            }

            // Multi-projectile weapons split damage evenly, so 8 pellets deal 1/8 each. The
            // creature's overall ranged multiplier for this weapon then applies.
            var damageMult = 1f;
            if (bulletCastCount > 1)
            {
                damageMult *= 1f / bulletCastCount;
            }
            damageMult *= CreatureData.OverallRangeDamageMult(currentWeapon);

            var activateHfg = weaponDescriptor.HasHFGOVerlay;
            if (activateHfg)
                _environmentManager.TransitToHFG();

            // Per-shot weapon wear is 1 plus the IFragile trait value, plus the summed overheat
            // effect values when the weapon has the IOverheatDurability trait.
            ItemTraitSystem.TryGetValue<int>(weaponComponent.Traits, "IFragile", out var fragileDmg);
            var overheatDmg = 0;
            if (ItemTraitSystem.TryGetValue<int>(weaponComponent.Traits, "IOverheatDurability", out _))
            {
                overheatDmg = Mathf.RoundToInt(CreatureData.EffectsController.SumEffectsValue<OverheatEffect>(w => w.Value));
            }

            // The shot loop stops early if the shooter dies mid-burst or the weapon breaks after a
            // shot.
            for (int i = 0; i < shootingCastCount; i++)
            {
                if (CreatureData.Health.Dead)
                {
                    break;
                }
                var wasSoundPlayed = false;
                var wasMuzzlePlayed = false;
                var wasCartridgePlayed = false;

                var totalBreakDamage = 1 + fragileDmg + overheatDmg;
                breakableItemComponent.Break(totalBreakDamage);
                
                // Within one shot, the sound, muzzle flash and shell play only for the first
                // projectile. Muzzle and shell also require the creature to be seen.
                for (int c = 0; c < bulletCastCount; c++)
                {
                    if (!wasSoundPlayed && !instant)
                    {
                        SingletonMonoBehaviour<SoundController>.Instance.PlaySound(GetSoundContext(), weaponDescriptor.RandomAttackSoundBank);
                        wasSoundPlayed = true;
                    }

                    if (!wasMuzzlePlayed)
                    {
                        var muzzles = weaponDescriptor.Muzzles;
                        if (muzzles.Length > 0)
                        {
                            if (IsSeenByPlayer)
                            {
                                FirearmSystem.SpawnMuzzle(Creature3dView, _mapRenderer, muzzles[Random.Range(0, muzzles.Length)], weaponDescriptor.Grip, CreatureData.Position, CreatureData.LookDirection);
                            }
                        }
                        wasMuzzlePlayed = true;
                    }
                    
                    if (!wasCartridgePlayed)
                    {
                        if (IsSeenByPlayer)
                        {
                            FirearmSystem.SpawnShell(_gibsController, CreatureData.Position.X, CreatureData.Position.Y, currentWeapon);
                        }
                        wasCartridgePlayed = true;
                    }
                    InstantShoot(x, y, damageMult, currentWeapon, !instant, instant, out var wasHitOnEnemy, out var delayAfterShot);

                    //Delay between shooting cast (for example plasma nade launcher)
                    if (!instant && delayAfterShot > 0f)
                    {
                        yield return new WaitForSeconds(delayAfterShot * SingletonMonoBehaviour<GameSettings>.Instance.AnimationsGlobalTimeScaleMult());
                    }
                    
                    if (this is Player)
                    {
                        UI.Get<DungeonHudScreen>().RefreshWeapon();
                    }
                }
                // Wait before next one bullet shot if this is Rapid Shooting
                if (!instant)
                {                
                    yield return new WaitForSeconds(weaponComponent.CurrentFireMode.DelayInSecsBetweenShots * SingletonMonoBehaviour<GameSettings>.Instance.AnimationsGlobalTimeScaleMult());
                }

                if (breakableItemComponent.IsBroken)
                {
                    break;
                }
            }
            // The extra post-shot delay is skipped when the shooter is dead, in instant mode, or
            // when the next turn entity is an explosion.
            if (CreatureData.Health.Dead == false && (_turnController.NextProcessable is ExplosionEntity) == false &&
                !instant)
            {
                yield return new WaitForSeconds(additionalDelayAfterShot + (0.15f * SingletonMonoBehaviour<GameSettings>.Instance.AnimationsGlobalTimeScaleMult()));
            }
            IsProcessing = false;
            // The last-bullet trigger runs only when this shot emptied an ammo-using weapon; every
            // shot then waits for its projectiles and ends its range attack animation.
            if (weaponComponent.RequireAmmo && weaponComponent.CurrentAmmo == 0)
            {
                ActivateLastBulletTrigger();
                while (!instant && Creature3dView.AnimatorController.IsPlaying && Creature3dView.AnimatorController.CurrentAnimationType == AnimationType.Fire)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            var projectilesCount = 0;
            // In instant mode, ballistic and hit systems are stepped with a fixed delta of 0.1
            // until no Ballistic entity remains. The override is then switched off so normal
            // frames use real time.
            if (instant)
            {
                // process in instant mode projectiles
                BallisticSystem.IsOverridenDeltaTime = true;
                BallisticSystem.OverridenDeltaTime = 0.1f;
                do
                {
                    BallisticSystem.Update(_entities, _mapGrid, _creatures, _mapObstacles);
                    TileSpreadSystem.Update(_entities, _fireController, _creatures, _mapRenderer);
                    CollisionSystem.Update(_entities);
                    HitResolveSystem.Update(_entities, _creatures, _statistics, _difficulty, _mapGrid, _mapRenderer, _mapObstacles);
                    DamageSystem.Update(_entities, _creatures, _mapGrid, _mapController, _fireController, _mapRenderer, _mapObstacles,
                        _itemsOnFloor, _visibilities, _mapEntities, _raidMetadata, _combatLog);
                    OnHitEffectSystem.Update(_entities, _mapGrid, _creatures, _fireController);
                    CleanupSystem.Update(_entities);
                    
                    projectilesCount = 0;
                    _entities.Filter().ForEach<Ballistic>((int id, ref Ballistic ballistic) =>
                    {
                        projectilesCount++;
                    });
                } while (projectilesCount > 0);
                BallisticSystem.IsOverridenDeltaTime = false;
            }
            else
            {
                // In animated mode, the coroutine waits one frame at a time until every Ballistic
                // entity is gone.
                do
                {
                    projectilesCount = 0;
                    _entities.Filter().ForEach<Ballistic>((int id, ref Ballistic ballistic) =>
                    {
                        projectilesCount++;
                    });
                    if (projectilesCount > 0)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                } while (projectilesCount > 0);
            }

            // Any knockback still in progress is scheduled for destroy once the attack has
            // resolved.
            _entities.Filter().ForEach<KnockbackInProgress>((int e, ref KnockbackInProgress k) => { _entities.ScheduleDestroy(e); });
            if (instant == false)
            {
                Creature3dView.PlayAnimation(AnimationType.Idle);
                Creature3dView.RangeAttackAnimation.ForceFinish();
            }
         }

        /// <summary>
        /// Fires one projectile toward the target. Flamethrowers spawn flame projectiles out to
        /// weapon range plus bonus, grenade launchers retrace a ballistic path and launch along it,
        /// and every other class spawns a ballistic entity with runtime data plus a visual bullet
        /// when not instant. Only the grenade-launcher path sets delayAfterShot; wasHitOnEnemy
        /// stays false here.
        /// </summary>
        public virtual void InstantShoot(int targetX, int targetY,
            float overallDmgMult, BasePickupItem weaponItem, bool playSound, bool instant,
            out bool wasHitOnEnemy, out float delayAfterShot)
        {
            var weaponComp = weaponItem.Comp<WeaponComponent>();
            var weaponRecord = weaponItem.Record<WeaponRecord>();
            
            // Grenade launchers get no ammo projectile id; a weapon record's OverrideProjectileId
            // replaces the id for any class.
            var projectileId = weaponRecord.WeaponClass == WeaponClass.GrenadeLauncher ? null : weaponComp.OverridenAmmo.ProjectileId;
            if (!string.IsNullOrEmpty(weaponRecord.OverrideProjectileId))
            {
                projectileId = weaponRecord.OverrideProjectileId;
            }
            wasHitOnEnemy = false;
            delayAfterShot = 0;

            var dest = new CellPosition(targetX, targetY);

            // Cover between the shooter and the target changes both the scatter angle and
            // projectile data.
            var isShotFromCover = FirearmSystem.IsShotFromCover(
                _mapGrid,
                _mapObstacles,
                CreatureData.Position,
                dest);
            var scatterAngle = CreatureData.GetScatterAngle(weaponItem, isShotFromCover);
            switch (weaponRecord.WeaponClass)
            {
                case WeaponClass.Flamethrower:
                    var flamerProjectileRecord = Data.Projectiles.GetRecord(projectileId);
                    var bulletFlamer =
                        ((ProjectileDescriptor) flamerProjectileRecord.ContentDescriptor).Bullet;
                    var muzzleFlamer = Creature3dView.GetMuzzleRoot();
                    var dist = weaponComp.Range + CreatureData.GetFirearmRangeBonus(weaponRecord);
                    FirearmSystem.SpawnFlamerProjectiles(_entities, _mapGrid, CreatureData, flamerProjectileRecord,
                        muzzleFlamer.position, dest, scatterAngle, dist, flamerProjectileRecord.Speed, bulletFlamer, isShotFromCover);
                    break;
                case WeaponClass.GrenadeLauncher:
                    // retrace path because rads and ammo modifies trajectory
                    var bp = new BallisticPath();
                    var finalPath = FirearmSystem.GetShootPath(_mapRenderer, _mapGrid, this, bp,
                        weaponItem, dest, out delayAfterShot);
                    var notVisible = !FirearmSystem.IsSeenTrajectory(finalPath, _mapGrid);
                    FirearmSystem.InstantShootLauncher(_turnController, _creatures, _mapEntities, weaponItem,
                        finalPath, this, CreatureData.GrenadeDamageMult, notVisible);
                    break;
                default:
                    var ammoProjectileRecord = Data.Projectiles.GetRecord(projectileId);
                    var bulletAmmo =
                        ((ProjectileDescriptor) ammoProjectileRecord.ContentDescriptor).Bullet;
                    var muzzleAmmo = Creature3dView.GetMuzzleRoot();
                    // If runtime data cannot be built, an error is logged and no projectile is
                    // spawned for this cast.
                    if (!BallisticSystem.TryCreateProjRuntimeData(CreatureData, ammoProjectileRecord,
                            out var projectileData, isShotFromCover))
                    {
                        Debug.LogError("Creating Projectile Runtime Data failed. Stop processing ballistic.");
                        break;
                    }

                    var entity = FirearmSystem.SpawnBallisticProjectile(_entities, _mapGrid, CreatureData,
                        muzzleAmmo.position,
                        dest, scatterAngle, ammoProjectileRecord.Speed);

                    _entities.Add(entity, projectileData);

                    if (instant == false)
                    {
                        var bulletFactory = SingletonMonoBehaviour<BulletFactory>.Instance;
                        bulletFactory.SpawnBullet(muzzleAmmo.position, CreatureData.Position,
                            bulletAmmo, entity);
                    }

                    break;
            }
        }

        /// <summary>
        /// Finds where a push or pull leaves an enemy. Starting from the enemy, it moves one unit
        /// step at a time for up to 1 + bonusRange steps and stops at a missing cell, a blocking
        /// object, a non-floor surface or a door. For example, a push from (2,2) on an enemy at
        /// (3,2) with bonusRange 1 tries (4,2) and then (5,2).
        /// </summary>
        protected bool TryResolveThrowbackCell(
            MapGrid grid,
            CellPosition source,
            CellPosition enemyPos,
            int bonusRange,
            bool isPull,
            out CellPosition finalPos)
        {
            int maxRange = 1 + bonusRange;

            // For a push the offset is reduced to unit steps, so each step moves the enemy one
            // cell.
            var dx = Math.Sign(enemyPos.X - source.X);
            var dy = Math.Sign(enemyPos.Y - source.Y);

            if (isPull)
            {
                // A pull reverses the push vector and reduces it to unit steps. Example: source
                // (2,2), enemy (5,2) gives dx=1 for a push but dx=-1 for a pull.
                dx = -(dx != 0 ? Math.Sign(dx) : 0);
                dy = -(dy != 0 ? Math.Sign(dy) : 0);
            }

            // finalPos keeps the last open cell reached. If the first step is blocked, it stays at
            // its default value.
            var candidate = enemyPos;
            finalPos = default;
            for (int step = 1; step <= maxRange; step++)
            {
                var nx = candidate.X + dx;
                var ny = candidate.Y + dy;

                var cell = grid.GetCell(nx, ny, true);
                if (cell == null ||
                    cell.IsObjBlockPass ||
                    !cell.IsFloorSurfaceType ||
                    cell.IsDoor)
                {
                    break;
                }

                candidate = new CellPosition(nx, ny);
                finalPos = candidate;
            }

            // Success is reported as finalPos differing from the default CellPosition.
            return !finalPos.Equals(default);
        }

        /// <summary>
        /// Pushes this creature into the cell (x, y). The target must exist, be passable under the
        /// reduced obstacle mask or be Deep, be free of creatures and not be a door. Mines there
        /// are triggered. Instant mode commits at once and resolves a fall into a Deep cell;
        /// animated mode plays the throwback, and its callbacks do the same work.
        /// </summary>
        public void ThrowBack(int x, int y, float delay = 0f, bool instant = false)
        {
            var meCell = _mapGrid.GetCell(CreatureData.Position);
            var dstCell = _mapGrid.GetCell(x, y);
            if (dstCell == null) { return; }
            // Walls, low walls, covers, fences, floor and jumpers are removed from the blocking
            // mask, so a pushed creature passes obstacles that would stop a normal step.
            var blockPassMask = MapCell.AllObstacles;
            blockPassMask &= ~ObstacleType.Jumper;
            blockPassMask &= ~ObstacleType.Floor;
            blockPassMask &= ~ObstacleType.Fence;
            blockPassMask &= ~ObstacleType.Cover;
            blockPassMask &= ~ObstacleType.LowWall;
            blockPassMask &= ~ObstacleType.Wall;
            // Falling from higher ground onto low ground that is not a ladder is blocked by
            // fences. Otherwise, Deep cells are removed from the blocking mask so the creature can
            // be pushed into them.
            if (dstCell.Type == MapCellType.LowGround && !dstCell.IsLowGroundLadder
                && (meCell.Type != MapCellType.LowGround || meCell.IsLowGroundLadder))
            {
                blockPassMask |= ObstacleType.Fence;
            }
            else
            {
                blockPassMask &= ~ObstacleType.Deep;
            }

            var passable = _mapGrid.IsPassable(meCell, dstCell, (int) blockPassMask);
            var busy = _creatures.GetCreature(x, y) != null;
            // An impassable cell still accepts the creature when it is Deep; an occupied cell
            // never does.
            if ((!passable && dstCell.Type != MapCellType.Deep) || busy)
            {
                return;
            }

            if (dstCell.IsDoor)
            {
                return;
            }

            _animDestPos = new CellPosition(x, y);
            MapEntitiesSystem.TriggerMines(_mapEntities, new CellPosition(x, y));
            if (instant)
            {
                // In instant mode the creature is moved here first, so this checks the target
                // cell.
                CreatureSystem.UpdatePosition(_mapRenderer, this, _animDestPos, true);
                OnThrowBack();
                var contComesToDeep = _mapGrid.GetCell(CreatureData.Position).Type == MapCellType.Deep;
                var cantFly = !CreatureData.CanFly;
                if (contComesToDeep && cantFly)
                {
                    CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.FallingDown;
                    CreatureData.Health.SetInvulnerability(false);
                    CreatureData.Health.Value = 0;
                }
                IsProcessing = false;
            }
            else
            {
                // The creature faces opposite to its travel direction while being thrown back.
                Creature3dView.UpdateDirection(CellPosition.InvertDirection(CreatureData.Position.CalcDirection(_animDestPos)));
                Creature3dView.PlayThrowbackAnimation(_animDestPos, delay);
                Creature3dView.PlayAnimation(AnimationType.TakeHit);
            }
        }

        /// <summary>
        /// Options for one melee hit passed to subclasses. The base code here sets only IsThrow and
        /// Instant.
        /// </summary>
        public struct MeleeAttackInput
        {
            public bool IsThrow;
            public bool AutoHit;
            public bool AutoCrit;
            public bool IsSplash;
            public bool Instant;
        }
        /// <summary>
        /// Wraps a melee hit on a creature with the current weapon in a begin and finish pair of
        /// combat log entries.
        /// </summary>
        public void ProcessMeleeAttackOnEnemy(Creature enemy, out DamageHitInfo dmgHit, MeleeAttackInput input)
        {
            var logEntry = CombatLogSystem.BeginAddMeleeAttackEntry(_raidMetadata, _combatLog, this, enemy, CreatureData.Inventory.CurrentWeapon);
            ProcessMeleeAttackOnEnemy(enemy, out dmgHit, input, CreatureData.Inventory.CurrentWeapon);
            CombatLogSystem.FinishMeleeAttackLogEntry(_combatLog, logEntry, dmgHit);
        }
        
        public virtual void ProcessMeleeAttackOnEnemy(Creature enemy, out DamageHitInfo dmgHit, MeleeAttackInput input, BasePickupItem weapon)
        {
            dmgHit = null;
        }

        public void ProcessMeleeAttackOnObj(MapObstacle mapObj, out DamageHitInfo dmgHit)
        {
            ProcessMeleeAttackOnObj(mapObj, out dmgHit, CreatureData.Inventory.CurrentWeapon);
        }

        public virtual void ProcessMeleeAttackOnObj(MapObstacle mapObj, out DamageHitInfo dmgHit, BasePickupItem weapon)
        {
            dmgHit = null;
        }

        public void ProcessMeleeAttackOnDoor(Door door)
        {
            ProcessMeleeAttackOnDoor(door, CreatureData.Inventory.CurrentWeapon);
        }

        public virtual void ProcessMeleeAttackOnDoor(Door door, BasePickupItem weapon)
        {
            IsProcessing = false;
        }
        
        /// <summary>
        /// Any effect change recomputes the incoming damage multiplier on health; creation is also
        /// reported to the creature registry.
        /// </summary>
        protected void EffectsControllerOnEffectCreated(BaseEffect obj)
        {
            CreatureData.Health.DamageMultiplier = CreatureData.GetIncomeDmgMult();
            _creatures.RaiseEffectCreated(this, obj);
        }

        protected void EffectsControllerOnEffectRemoved(BaseEffect obj)
        {
            CreatureData.Health.DamageMultiplier = CreatureData.GetIncomeDmgMult();
        }

        public virtual void ActivateImplant(Perk ability, CellPosition targetCell)
        {
        }

        protected virtual void OnThrowBack()
        {
        }
        #endregion
        #region ### Hit feedback ###

        /// <summary>
        /// Feedback runs only for creatures alive now or alive before the hit, and it is delayed by
        /// the given time.
        /// </summary>
        public void ProcessHitFeedback(int damage, bool wasMiss, bool wasCrit, Direction dir, float delay,
            bool wasAliveBefore)
        {
            if (CreatureData.Health.Alive || wasAliveBefore)
            {
                StartCoroutine(DelayedHitFeedback(damage, wasMiss, wasCrit, wasAliveBefore, dir, delay));
            }
        }
        
        /// <summary>
        /// After the delay, a non-miss plays crit handling, an injure or death sound depending on
        /// health at that moment, and a hit animation only if still alive.
        /// </summary>
        IEnumerator DelayedHitFeedback(int damage, bool wasMiss, bool wasCrit, bool wasAliveBefore, Direction dir, float delay)
        {
            yield return new WaitForSeconds(delay);
            if (wasMiss == false)
            {
                if (wasCrit)
                {
                    OnCrit();
                }
                PlayInjureSound(CreatureData.Health.Dead);
                if (CreatureData.Health.Alive)
                {
                    Creature3dView.PlayAnimation(AnimationType.TakeHit);
                }
            }
        }
        #endregion
        #region ### Decals ###
        /// <summary>
        /// Blood and shake land on the cell one step past the target, along the direction from this
        /// creature to the target. A positive delay defers both through a coroutine.
        /// </summary>
        public void ProcessShakeAndDecalEnemy(Creature target, float delay, bool putDecalOnFloor, bool shake, float shakeDuration = 0.25f, float shakeStrength = 0.1f)
        {
            var bloodDecalStepX = target.CreatureData.Position.X;
            var bloodDecalStepY = target.CreatureData.Position.Y;
            CellPosition.ChangePositionByDir(CreatureData.Position.CalcDirection(target.CreatureData.Position), ref bloodDecalStepX, ref bloodDecalStepY);
            if (delay > 0f)
            {
                StartCoroutine(ProcessDelayedShakeAndDecal(target, delay, putDecalOnFloor,
                    bloodDecalStepX, bloodDecalStepY, shake, shakeDuration, shakeStrength));
            }
            else
            {
                if (putDecalOnFloor)
                {
                    _mapRenderer.PutBloodTrail(bloodDecalStepX, bloodDecalStepY, CreatureData.Position.CalcDirection(bloodDecalStepX, bloodDecalStepY),
                        target.Creature3dView.Descriptor.Blood);
                }

                // A shake already in progress on the target is not restarted.
                if (shake && target.Creature3dView.InjureShakeInProgress == false)
                {
                    target.Shake(bloodDecalStepX, bloodDecalStepY, shakeDuration: shakeDuration, shakeStrength: shakeStrength);
                }
            }
        }

        IEnumerator ProcessDelayedShakeAndDecal(Creature target, float delay, bool putDecalOnFloor, int bloodDecalStepX, int bloodDecalStepY, bool shake, float shakeDuration = 0.25f, float shakeStrength = 0.1f)
        {
            yield return new WaitForSeconds(delay);
            if (putDecalOnFloor)
            {
                _mapRenderer.PutBloodTrail(bloodDecalStepX, bloodDecalStepY, CreatureData.Position.CalcDirection(
                        bloodDecalStepX, bloodDecalStepY),
                    target.Creature3dView.Descriptor.Blood);
            }

            if (shake && target.Creature3dView.InjureShakeInProgress == false)
            {
                target.Shake(bloodDecalStepX, bloodDecalStepY, shakeDuration: shakeDuration, shakeStrength: shakeStrength);
            }
        }
        #endregion
        #region ### Other ###
        public virtual void OnCrit()
        {
        }

        public virtual void OnHit()
        {
        }

        public virtual void OnBlindHit()
        {
        }

        /// <summary>
        /// Each weapon trait present adds its matching effect when a hit is attempted. The unwieldy
        /// effect takes 1 as its second constructor argument, and the other three take 2.
        /// </summary>
        protected virtual void OnTryHit()
        {
            var weaponComp = CreatureData.Inventory.CurrentWeapon.Comp<WeaponComponent>();
            if (ItemTraitSystem.TryGetValue<float>(weaponComp.Traits,"FUnwieldyMult", out var unwieldyMult))
            {
                CreatureData.EffectsController.Add(new UnwieldyEffect(unwieldyMult, 1));
            }
            if (ItemTraitSystem.TryGetValue<int>(weaponComp.Traits, "IOverclockDamage", out var overclockBonus))
            {
                CreatureData.EffectsController.Add(new OverclockEffect(overclockBonus, 2));
            }
            if (ItemTraitSystem.TryGetValue<int>(weaponComp.Traits, "IOverheatDurability", out var overheatDmg))
            {
                CreatureData.EffectsController.Add(new OverheatEffect(overheatDmg, 2));
            }
            if (ItemTraitSystem.TryGetValue<int>(weaponComp.Traits, "IRampUpProjectiles", out var rampUpDmg))
            {
                CreatureData.EffectsController.Add(new RampUpShotEffect(rampUpDmg, 2));
            }
        }

        /// <summary>
        /// Noise-generator wounds create a noise entity at the creature's cell each time a hit
        /// lands.
        /// </summary>
        protected virtual void OnReceiveHit()
        {
            if (CreatureData.EffectsController.HasAnyEffect<WoundEffectNoiseGenerator>())
            {
                var e = _entities.CreateEntity();
                var noiseComp = new PropagatesNoise()
                {
                    NoiseType = NoiseType.Vomiting,
                    Position = CreatureData.Position,
                };
                _entities.Add(e, noiseComp);
            }
        }

        protected virtual void OnDodge()
        {
            ActivateDodgedTrigger();
        }

        public virtual void Shake(int destX, int destY, float shakeDuration = 0.25f, float shakeStrength = 0.1f)
        {
            Creature3dView.Shake(CreatureData.Position, destX, destY);
        }

        /// <summary>
        /// Post-damage feedback for Injure. Sound needs playSounds and visibility, blood on the
        /// floor needs putBloodOnFloor and a descriptor that allows blood, and the hit animation
        /// needs the creature to be alive and seen.
        /// </summary>
        void ProcessHitFeedback(bool playSounds, bool putBloodOnFloor, CellPosition dangerPosition)
        {
            if (playSounds && IsSeenByPlayer)
            {
                PlayInjureSound(CreatureData.Health.Dead);
            }

            if (putBloodOnFloor && Creature3dView.Descriptor.PutBlood)
            {
                _mapRenderer.AddLiquid(CreatureData.Position.X, CreatureData.Position.Y, 1, Creature3dView.Descriptor.Blood);
            }

            if (CreatureData.Health.Alive && IsSeenByPlayer)
            {
                Creature3dView.PlayDamageFade();
                Creature3dView.UpdateDirection(CreatureData.Position.CalcDirection(dangerPosition));
                Creature3dView.PlayAnimation(AnimationType.TakeHit);
            }
        }
        #endregion
    }
}
