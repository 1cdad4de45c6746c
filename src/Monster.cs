/*
 * Runs an AI-controlled creature inside a turn system that counts action points per turn.
 * `ProcessActionPoint` hands each point to the attached `AiBehaviour`, and the `IsProcessing`
 * setter counts a point as spent when processing switches off; `ActionPointsLeft` is derived from
 * that count. Visibility is recomputed from the map cell's seen state after moves, throwbacks and
 * view refreshes. That pass sets the spotted flags and the off-screen signal that `ShowSignal`
 * computes. Melee attacks build a `DamageHitInfo` from weapon and creature stats and apply it,
 * while `Mutate` and `OnAfterLoad` rebuild data, view and behaviour in a fixed order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    public class Monster : Creature
    {
        /// <summary>
        /// Shared by every monster. When set, `UpdateVisibility()` treats each live, non-hidden
        /// monster as seen whatever its map cell says.
        /// </summary>
        public static bool DebugShowAlwaysMonsters = false;

        /// <summary>
        /// -1 means the monster belongs to no AI group; `Mutate` and `BecameTraitor` both reset it
        /// to -1 through `ConfigureAIGroup`.
        /// </summary>
        [Save] public int GroupIndex { get; private set; } = -1;
        [Save] public bool IsLeader { get; private set; }
        /// <summary>
        /// Passed on to `AiBehaviourSystem.ConfigureBehaviour` each time a behaviour is attached.
        /// </summary>
        [Inject(allowNull: false)] private AIFactory _aiFactory;
        /// <summary>
        /// Base points per turn before bonuses. `GetActualActionPoints` adds perk and effect
        /// bonuses on top, and `ProcessActionPoint` inserts only the surplus over this value as
        /// extra turns.
        /// </summary>
        [Save] public int ActionPoints { get; set; } = 1;
        [Save] public bool IsTransferable { get; set; }

        /// <summary>
        /// Each of the eight notification components is saved with the monster. Each has its view
        /// bound and `MaxTurnsLeft` set in `Configure3dView`, and is aged once per turn on the
        /// monster's first action point.
        /// </summary>
        [Save] public AiNotification AlertNotificationComponent { get; private set; } = new();
        [Save] public AiNotification InvestigateNotificationComponent { get; private set; } = new();
        [Save] public AiNotification SeekGiftNotificationComponent { get; private set; } = new();
        [Save] public AiNotification SuppressedNotificationComponent { get; private set; } = new();
        [Save] public AiNotification PanicNotificationComponent { get; private set; } = new();
        [Save] public AiNotification HandNotificationComponent { get; private set; } = new();
        [Save] public AiNotification SurrenderNotificationComponent { get; private set; } = new();
        [Save] public AiNotification ImplantUsageNotificationComponent { get; private set; } = new();

        /// <summary>
        /// Cache for `BehaviourNotifications`; stays null until the getter first runs.
        /// </summary>
        private List<AiNotification> _behaviourNotifications;

        /// <summary>
        /// The main notification icons: seven of the eight components, every one but Suppressed,
        /// which goes in `SecondaryNotifications` instead. The list is built from the component
        /// objects held at first access and is not rebuilt afterwards, and the getter never returns
        /// null.
        /// </summary>
        public List<AiNotification> BehaviourNotifications
        {
            get
            {
                if (_behaviourNotifications == null)
                {
                    _behaviourNotifications = new List<AiNotification>
                    {
                        AlertNotificationComponent,
                        InvestigateNotificationComponent,
                        SeekGiftNotificationComponent,
                        SurrenderNotificationComponent,
                        HandNotificationComponent,
                        PanicNotificationComponent,
                        ImplantUsageNotificationComponent
                    };
                }

                return _behaviourNotifications;
            }
        }

        /// <summary>
        /// Icons that are shifted sideways by `RefreshNotificationOffsets` when a main icon is
        /// showing. `InitializeNotificationsList` fills it with only the Suppressed component.
        /// </summary>
        public List<AiNotification> SecondaryNotifications;

        /// <summary>
        /// Set only through `ConfigureBehaviour`, which also binds the behaviour to this monster.
        /// </summary>
        [Save] private AiBehaviour _behaviour;

        public AiBehaviour Behaviour => _behaviour;

        /// <summary>
        /// Cyborg-class creatures ignore stun regardless of behaviour; every other monster defers
        /// to its behaviour.
        /// </summary>
        public override bool IgnoreStun =>
            CreatureData.CreatureClass == CreatureClass.Cyborg || Behaviour.IgnoreStun;

        public override bool CanBeBackstabbed => _behaviour.CanBeBackstabbed;

        public override ObstacleType DefaultPassMask => _behaviour.DefaultPassMask;

        /// <summary>
        /// Set by `UpdateVisibility(bool)` whenever the monster is rendered as seen, and cleared at
        /// the start of every `ProcessActionPoint`, so it reflects sightings within the current
        /// action point; `ShowSignal` falls back to it.
        /// </summary>
        [Save] private bool _isSpotedByPlayer;
        /// <summary>
        /// Once set it never clears, so the `NoticeHiddenEnemy` perk action is raised at most once
        /// per monster.
        /// </summary>
        [Save] private bool _wasSpotedBefore;
        /// <summary>
        /// Guards `ShowSignal` so the player's `HasSpottedEnemyThisAP` flag is set only once per
        /// reveal rather than on every read.
        /// </summary>
        [Save] private bool _wasSpottedThisAp;
        /// <summary>
        /// Ensures the first-appearance voice line is attempted only the first time the monster is
        /// seen after processing a point.
        /// </summary>
        [Save] private bool _firstAppeared;
        /// <summary>
        /// Not saved. While true, `UpdateVisibility()` returns early, so `ProcessHideForTime` can
        /// keep the model hidden even if the cell is seen.
        /// </summary>
        private bool _isHideForTime;
        /// <summary>
        /// Last value of `ShowSignal` as computed in `UpdateVisibility(bool)`; read by
        /// `IsSensorRevealed`.
        /// </summary>
        private bool _isRevealed;

        private float _delayAnimationUntilTime = -1;

        /// <summary>
        /// Decides whether an off-screen signal marks this monster, and has side effects on
        /// spotting flags, so every read may change state. Checks run in order: visible monsters
        /// need no signal; a `Spotted` effect or the player's revealing-eye wound forces it; then a
        /// range check against the player's reveal range; otherwise the stored spotted state.
        /// Example: range 5, distance 4, player able to spot, monster not yet spotted: returns
        /// true, and on the first such read it flags the player's `HasSpottedEnemyThisAP` unless
        /// the monster is an ally.
        /// </summary>
        public bool ShowSignal
        {
            get
            {
                if (IsSeenByPlayer)
                {
                    // Clearing here lets a later range reveal, after the monster leaves view, flag
                    // the player again.
                    _wasSpottedThisAp = false;
                    return false;
                }

                if (CreatureData.EffectsController.HasAnyEffect<Spotted>() || _creatures.Player != null && _creatures.Player.CreatureData.EffectsController.HasAnyEffect<WoundEffectRevealingEye>())
                {
                    return true;
                }

                if (!_isSpotedByPlayer && _creatures.Player != null && _creatures.Player.IsAbleToSpotAnEnemy())
                {
                    var range = _creatures.Player.CreatureData.GetEnemyRevealRange();
                    if (_creatures.Player.CreatureData.Position.Distance(CreatureData.Position) <= range)
                    {
                        if (!_wasSpottedThisAp && !IsAlly(_creatures.Player))
                        {
                            _creatures.Player.HasSpottedEnemyThisAP = true;
                            _wasSpottedThisAp = true;
                        }

                        return true;
                    }
                }

                // When the monster is not spotted this resets the per-point flag to false, so the
                // next range reveal counts as a new sighting.
                _wasSpottedThisAp = _isSpotedByPlayer;
                return _isSpotedByPlayer;
            }
        }

        /// <summary>
        /// Counts a processed action point only on a true-to-false transition. Setting false while
        /// already false does nothing, so early returns that set false repeatedly cannot
        /// over-count.
        /// </summary>
        public override bool IsProcessing
        {
            get { return _isProcessing; }
            set
            {
                var isProcessing = _isProcessing;
                _isProcessing = value;
                if (value == false && value != isProcessing)
                {
                    _actionPointsProcessed++;
                }
            }
        }

        /// <summary>
        /// Example: 3 actual points with 1 processed leaves 2. If more points were processed than
        /// are now available, for instance after a buff ended mid-turn with 3 processed and 2
        /// actual, the result is clamped to 0.
        /// </summary>
        public override int ActionPointsLeft
        {
            get
            {
                var value = GetActualActionPoints();
                return Mathf.Clamp(value - _actionPointsProcessed, 0, value);
            }
        }

        /// <summary>
        /// True only when the last computed signal was shown and the player currently carries the
        /// reveal-sensor wound effect.
        /// </summary>
        public bool IsSensorRevealed => _isRevealed && _creatures.Player.CreatureData.EffectsController.HasAnyEffect<WoundEffectRevealSensor>();

        /// <summary>
        /// Builds the secondary list on start unless an earlier call to
        /// `RefreshNotificationOffsets` already did.
        /// </summary>
        private void Start()
        {
            if (!IsNotificationsListInitialized())
            {
                InitializeNotificationsList();
            }
        }

        /// <summary>
        /// Because the `BehaviourNotifications` getter builds its list on demand and never yields
        /// null, this in effect checks only `SecondaryNotifications`.
        /// </summary>
        private bool IsNotificationsListInitialized()
        {
            return BehaviourNotifications != null && SecondaryNotifications != null;
        }

        /// <summary>
        /// Replaces `SecondaryNotifications` with a new list holding only the Suppressed component.
        /// </summary>
        private void InitializeNotificationsList()
        {
            SecondaryNotifications = new List<AiNotification> {SuppressedNotificationComponent};
        }

        /// <summary>
        /// After the base call, binds each notification component to the matching view from the
        /// `Creature3dView` property and gives all eight a one-turn lifetime. It runs again
        /// whenever a new view is created, as in `OnAfterLoad` and `Mutate`, so components always
        /// point at the current view.
        /// </summary>
        public override void Configure3dView(Creature3dView creature3dView)
        {
            base.Configure3dView(creature3dView);
            AlertNotificationComponent.View = Creature3dView.AlertNotificationView;
            InvestigateNotificationComponent.View = Creature3dView.InvestigateNotificationView;
            SuppressedNotificationComponent.View = Creature3dView.SuppressedNotificationView;
            SeekGiftNotificationComponent.View = Creature3dView.SeekGiftNotificationView;
            HandNotificationComponent.View = Creature3dView.HandNotificationView;
            PanicNotificationComponent.View = Creature3dView.PanicNotificationView;
            SurrenderNotificationComponent.View = Creature3dView.SurrenderNotificationView;
            ImplantUsageNotificationComponent.View = Creature3dView.ImplantUsageNotificationView;

            AlertNotificationComponent.MaxTurnsLeft = 1;
            InvestigateNotificationComponent.MaxTurnsLeft = 1;
            SuppressedNotificationComponent.MaxTurnsLeft = 1;
            SeekGiftNotificationComponent.MaxTurnsLeft = 1;
            HandNotificationComponent.MaxTurnsLeft = 1;
            PanicNotificationComponent.MaxTurnsLeft = 1;
            SurrenderNotificationComponent.MaxTurnsLeft = 1;
            ImplantUsageNotificationComponent.MaxTurnsLeft = 1;
        }

        /// <summary>
        /// Lays out secondary icons relative to the main ones. If any main icon is visible, each
        /// visible secondary icon gets the next slot starting at 1, using the view's X offset;
        /// hidden ones keep their previous offset. Example: Alert visible and Suppressed visible
        /// gives Suppressed slot 1. If no main icon is visible, every secondary icon is reset to
        /// slot 0 with zero offset.
        /// </summary>
        public void RefreshNotificationOffsets()
        {
            if (!IsNotificationsListInitialized())
            {
                InitializeNotificationsList();
            }

            // A single visible main icon is enough; the loop stops at the first one.
            var visibleMainNotificationFound = false;

            foreach (var mainNotification in BehaviourNotifications)
            {
                if (mainNotification.View.IsVisibleNow)
                {
                    visibleMainNotificationFound = true;
                    break;
                }
            }

            if (visibleMainNotificationFound)
            {
                var offsetIndex = 1;
                foreach (var secondaryNotification in SecondaryNotifications)
                {
                    if (secondaryNotification.View.IsVisibleNow)
                    {
                        secondaryNotification.View.SetOffsetIndex(offsetIndex, Creature3dView.NotificationIconXOffset);
                        offsetIndex++;
                    }
                }
            }
            else
            {
                foreach (var secondaryNotification in SecondaryNotifications)
                {
                    secondaryNotification.View.SetOffsetIndex(0, 0);
                }
            }
        }

        /// <summary>
        /// Rebuilds runtime state after a save is loaded. Data is configured first, then a new view
        /// is created from that data's actor, skin and hair values, then the saved behaviour is
        /// re-attached, resists and effect visuals are refreshed, and the monster is registered
        /// with the turn controller once per actual action point. Only after that does the base
        /// load run and the HUD start tracking the monster's bar.
        /// </summary>
        public override void OnAfterLoad()
        {
            ConfigureData(CreatureData);
            var viewFactory = SingletonMonoBehaviour<CreatureFactory>.Instance;
            Configure3dView(viewFactory.CreateCreature3dView(transform, CreatureData.ActorId, CreatureData.SkinIndex, CreatureData.HairType, CreatureData.HairColorHex));
            ConfigureBehaviour(Behaviour);
            CreatureData.RefreshResists();
            CreatureData.EffectsController.RefreshVisualState();
            // Example: base 1 point plus a 1-point ally perk gives 2, so the monster is added as a
            // contender twice.
            var actor = GetActualActionPoints();
            for (var i = 0; i < actor; i++)
            {
                _turnController.AddContender(this);
            }

            base.OnAfterLoad();
            var hudScreen = UI.Get<DungeonHudScreen>();
            hudScreen.TrackMonsterBar(this);
        }

        /// <summary>
        /// A group index of -1 with the default `isLeader` of false detaches the monster from any
        /// AI group.
        /// </summary>
        public void ConfigureAIGroup(int groupIndex, bool isLeader = false)
        {
            GroupIndex = groupIndex;
            IsLeader = isLeader;
        }

        /// <summary>
        /// The field is assigned first because `ConfigureMonster` and
        /// `AiBehaviourSystem.ConfigureBehaviour` both reach the behaviour through the `Behaviour`
        /// property.
        /// </summary>
        public void ConfigureBehaviour(AiBehaviour aiBehaviour)
        {
            _behaviour = aiBehaviour;
            Behaviour.ConfigureMonster(this);
            AiBehaviourSystem.ConfigureBehaviour(this, Behaviour, _aiFactory, _creatures, _mapObstacles, _mapGrid);
        }

        /// <summary>
        /// Mutate - will change the monster instantly to the mutated monster ahead of time, nothing happens after the mutation
        /// </summary>
        public void Mutate(string mutateMobClassId, string mutatedBodyTypeId, CreatureAlliance alliance)
        {
            // Inventory, position and look direction are captured before `ConfigureData` installs
            // freshly generated data for the new mob class, then copied onto it. Everything else
            // comes from the generated data: health, pain, starvation, appearance and AI preset.
            // The monster also gets a new unique id, the given alliance, no AI group and normal
            // movement.
            var inventory = CreatureData.Inventory;
            var position = CreatureData.Position;
            var direction = CreatureData.LookDirection;

            ConfigureData(CreatureSystem.GenerateMonster(_difficulty, mutateMobClassId, string.Empty, mutatedBodyTypeId, false));
            var mobClass = Data.MobClasses.GetRecord(mutateMobClassId);
            CreatureData.UniqueId = _raidMetadata.NextIdCounter;
            CreatureData.Inventory = inventory;
            CreatureData.CreatureAlliance = alliance;
            CreatureData.Position = position;
            CreatureData.LookDirection = direction;
            // The old view's game object is destroyed before the new view is created under the
            // same transform, so only one view remains attached.
            Destroy(Creature3dView.gameObject);
            var viewFactory = SingletonMonoBehaviour<CreatureFactory>.Instance;
            var newView = viewFactory.CreateCreature3dView(transform, CreatureData.ActorId, CreatureData.SkinIndex, CreatureData.HairType, CreatureData.HairColorHex);
            Configure3dView(newView);
            ConfigureAIGroup(-1);
            MovementState = CreatureMovementState.Normal;

            // Example: `BaseHealth` 40 with a difficulty `EnemyHealth` multiplier of 1.25 gives 50
            // max health, rounded to the nearest integer.
            var derivedMaxHealth = Mathf.RoundToInt(CreatureData.BaseHealth * _difficulty.Preset.EnemyHealth);
            CreatureData.Health.Reinitialize(derivedMaxHealth);
            CreatureData.PainThreshold.Reinitialize(CreatureData.PainThresholdLimit, CreatureData.PainThresholdRegen);
            CreatureData.Starvation.Reinitialize(CreatureData.StarvationLimit);

            // Behaviour is created from the new mob class's AI preset only after the view and
            // stats are in place. Then the position is re-registered on the map, visibility
            // recomputed, and the current Qmorph stage re-applied so the new behaviour receives
            // it.
            ConfigureBehaviour(viewFactory.CreateBehaviour(this, mobClass.AiPresetId));
            CreatureSystem.UpdatePosition(_mapRenderer, this, CreatureData.Position, true);
            UpdateVisibility();
            CreatureData.EffectsController.RefreshVisualState();
            OnQmorphStageChanged(_qmorphosController.Now, false);
        }

        /// <summary>
        /// Raises `_externalAnimationsPlaying` for the whole duration of the base grenade throw
        /// coroutine, and lowers it once that coroutine completes.
        /// </summary>
        protected override IEnumerator ProcessThrowGrenade(BallisticPath ballisticPath, BasePickupItem grenade, bool instant)
        {
            _externalAnimationsPlaying++;
            yield return StartCoroutine(base.ProcessThrowGrenade(ballisticPath, grenade, instant));
            _externalAnimationsPlaying--;
        }

        /// <summary>
        /// Builds a corpse inventory by moving items out of the monster's own inventory, so the
        /// source slots end up empty. The corpse uses an endless backpack with the same dimensions
        /// and mirrors any disabled weapon or equipment slots. Items from slots that drop on death
        /// are placed with `TakeOrEquip`, and breakable ones have their condition multiplied by the
        /// difficulty's killed-mob factor. Storage contents go into the backpack at cell zero.
        /// Items that fail to transfer are only logged, having already been removed from their
        /// source.
        /// </summary>
        public override Inventory CloneInventoryForCorpse()
        {
            var inventory = new Inventory(CreatureData.Inventory.BackpackStore.Width, CreatureData.Inventory.BackpackStore.Height, 0, Inventory.BackpackMode.Endless);
            if (CreatureData.Inventory.WeaponSlotsDisabled)
            {
                inventory.DisableWeaponSlots();
            }

            if (CreatureData.Inventory.EquipmentSlotsDisabled)
            {
                inventory.DisableEquipmentSlots();
            }

            foreach (var original in CreatureData.Inventory.Slots.Where(s => CreatureData.Inventory.IsStorageDropsOnDeath(s)))
            {
                while (!original.Empty)
                {
                    var item = original.First;
                    original.Remove(item);

                    var breakable = item.Comp<BreakableItemComponent>();
                    // Example: an item at condition 80 with a `KilledMobsItemsCondition` of 0.5
                    // passes through `MultiplyCondition(0.5)`; only breakable items are affected.
                    breakable?.MultiplyCondition(_difficulty.Preset.KilledMobsItemsCondition);
                    if (!inventory.TakeOrEquip(item, true, false))
                    {
                        Debug.LogWarning($"Failing to transfer item {item.Id} from slot {original.Source}");
                    }
                }
            }

            foreach (var original in CreatureData.Inventory.Storages)
            {
                while (!original.Empty)
                {
                    var item = original.First;
                    original.Remove(item);
                    if (!inventory.BackpackStore.TryPutItem(item, CellPosition.Zero))
                    {
                        Debug.LogWarning($"Failing to transfer item {item.Id} from slot {original.Source} to corpse backpack.");
                    }
                }
            }

            // Extra loot is rolled only when the player has a positive corpse-drop bonus and this
            // monster is not the player's ally. Each bonus point is one roll, so a bonus of 2
            // makes two independent rolls, and any roll may produce nothing.
            var additDrop = _creatures.Player.CreatureData.GetAdditionalCorpseDropBonus();

            if (additDrop > 0 && !IsAlly(_creatures.Player))
            {
                MobClassRecord mobClass = Data.MobClasses.GetRecord(CreatureData.MobClassId);

                if (mobClass.AdditItemClasses.Count > 0)
                {
                    // Tech level defaults to 1 and is replaced by the faction's current level only
                    // when the faction id is set and the faction is found.
                    var techLevel = 1;

                    if (!string.IsNullOrEmpty(CreatureData.FactionId))
                    {
                        var faction = _factions.Get(CreatureData.FactionId);
                        if (faction != null)
                        {
                            techLevel = faction.CurrentTechLevel;
                        }
                    }

                    for (var i = 0; i < additDrop; i++)
                    {

                        // Candidates are item records whose item class is a key in the mob's
                        // `AdditItemClasses`, each paired with the value mapped to its class. The
                        // third argument lazily builds a description of the allowed classes, and
                        // the whitelist, tech level and faction narrow the pool further.
                        var resultId = ItemDropSystem.Randomize(
                            record => record.PrimaryRecord is ItemRecord itemRecord && mobClass.AdditItemClasses.ContainsKey(itemRecord.ItemClass),
                            record => mobClass.AdditItemClasses[(record.PrimaryRecord as ItemRecord).ItemClass],
                            () =>
                                $"Item classes [{String.Join(", ", mobClass.AdditItemClasses.Select(s => $"'{s}'"))}]",
                            mobClass.ItemCategoriesWhitelist, techLevel, CreatureData.FactionId);

                        if (!string.IsNullOrEmpty(resultId))
                        {
                            var addItem = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(resultId);
                            var breakable = addItem.Comp<BreakableItemComponent>();
                            // Extra items get a random condition within the mob class's percent
                            // range; the result of placing the item in the backpack is not
                            // checked.
                            breakable?.RandomizeCondition(mobClass.ItemConditionPercent.Min, mobClass.ItemConditionPercent.Max);
                            inventory.BackpackStore.TryPutItem(addItem, CellPosition.Zero);
                        }
                    }
                }
            }
            return inventory;
        }

        /// <summary>
        /// Resists are refreshed after taking the item so any newly equipped item's resistances
        /// apply.
        /// </summary>
        public void AddItem(BasePickupItem item)
        {
            CreatureData.Inventory.TakeOrEquip(item, true, true);
            CreatureData.RefreshResists();
        }

        /// <summary>
        /// Dead monsters are always unhighlighted, whatever is requested. The HUD bar is focused
        /// only when highlighting on and only if the HUD tracks a bar for this monster.
        /// </summary>
        public override void Highlight(bool val, bool destroyable = false)
        {
            if (CreatureData.Health.Dead)
            {
                val = false;
            }

            Creature3dView.Highlight(val, IsAlly(_creatures.Player));
            if (val && UI.Get<DungeonHudScreen>().TryGetMonsterBar(this, out var monsterBarHint))
            {
                monsterBarHint.Focused = true;
            }
        }

        /// <summary>
        /// Starts the new turn with no points counted as processed, so `ActionPointsLeft` returns
        /// the full actual count again.
        /// </summary>
        public override void NextTurnStarted()
        {
            base.NextTurnStarted();
            _actionPointsProcessed = 0;
        }

        /// <summary>
        /// Sums the base points with: the player's `IAllyAddedAP` perk value when this monster is
        /// in the player alliance and a player exists, the rounded total of `WoundEffectAddedAP`
        /// values, and the rounded total of adrenaline AP. Example: base 1, perk 1, wounds 0.6
        /// (rounds to 1), no adrenaline gives 3.
        /// </summary>
        public int GetActualActionPoints()
        {
            var extraTurn = ActionPoints;

            if (_creatures.Player != null && CreatureData.CreatureAlliance == CreatureAlliance.PlayerAlliance)
            {
                extraTurn += PerkSystem.GetPerkParameterSumInt(_creatures.Player.CreatureData, "IAllyAddedAP");
            }

            extraTurn += Mathf.RoundToInt(CreatureData.EffectsController.SumEffectsValue<WoundEffectAddedAP>(w => w.Value));

            //Адреналин
            extraTurn += Mathf.RoundToInt(CreatureData.EffectsController.SumEffectsValue<AdrenalinInjectionBuff>(b => b.AddedAp));

            return extraTurn;
        }

        /// <summary>
        /// Handles one action point. The spotted flag is cleared so visibility is re-evaluated from
        /// scratch for this point.
        /// </summary>
        public override void ProcessActionPoint()
        {
            if (_isSpotedByPlayer)
            {
                _isSpotedByPlayer = false;
            }

            // On the first point of a turn, only the surplus over the base is inserted as extra
            // turns. Example: 3 actual points with a base of 1 inserts this monster for 2 more
            // turns.
            var firstProcessedNow = _actionPointsProcessed == 0;
            if (firstProcessedNow)
            {
                var extraTurn = GetActualActionPoints() - ActionPoints;
                if (extraTurn > 0)
                {
                    _turnController.InsertNext(this, extraTurn);
                }
            }

            base.ProcessActionPoint();

            // Dead or stunned monsters end their point immediately through `IsProcessing`, which
            // counts it as spent. Stunned ones that the player can see, with an enabled animator,
            // play the wait animation and idle.
            if (CreatureData.Health.Dead)
            {
                IsProcessing = false;
                return;
            }

            if (WoundSystem.HasAnyStun(CreatureData.EffectsController))
            {
                IsProcessing = false;
                if (IsSeenByPlayer && Creature3dView.AnimatorController.enabled)
                {
                    Creature3dView.PlayWaitAnimation();
                    Creature3dView.PlayAnimation(AnimationType.Idle);
                }

                return;
            }

            // Visibility is recomputed right after the behaviour acts, because the behaviour may
            // have moved or turned the monster.
            _behaviour.ProcessActionPoint();
            UpdateVisibility();

            if (IsSeenByPlayer && !_firstAppeared)
            {
                PlayFirstAppearanceSound();
                _firstAppeared = true;
            }

            // Notifications age only on the first point of a turn, so monsters with several points
            // do not expire their icons early.
            if (firstProcessedNow)
            {
                AiNotificationSystem.ProcessTurn(AlertNotificationComponent);
                AiNotificationSystem.ProcessTurn(InvestigateNotificationComponent);
                AiNotificationSystem.ProcessTurn(SuppressedNotificationComponent);
                AiNotificationSystem.ProcessTurn(SeekGiftNotificationComponent);
                AiNotificationSystem.ProcessTurn(SurrenderNotificationComponent);
                AiNotificationSystem.ProcessTurn(PanicNotificationComponent);
                AiNotificationSystem.ProcessTurn(HandNotificationComponent);
                AiNotificationSystem.ProcessTurn(ImplantUsageNotificationComponent);
            }
        }

        /// <summary>
        /// Used by callers outside the turn-start path to restore the full count of points left.
        /// </summary>
        public override void ResetActionPointsProcessed()
        {
            _actionPointsProcessed = 0;
        }

        /// <summary>
        /// Maps the movement state to the global monster move time scale; any other state leaves
        /// the current scale unchanged.
        /// </summary>
        public override void RefreshAnimationsSpeed()
        {
            switch (MovementState)
            {
                case CreatureMovementState.Slow:
                    Creature3dView.AnimatorController.MoveTimeScale = Data.Global.MonsterSlowMoveTimeScale;
                    break;

                case CreatureMovementState.Normal:
                    Creature3dView.AnimatorController.MoveTimeScale = Data.Global.MonsterNormalMoveTimeScale;
                    break;

                case CreatureMovementState.Run:
                    Creature3dView.AnimatorController.MoveTimeScale = Data.Global.MonsterRunMoveTimeScale;
                    break;

                default: return;
            }
        }

        /// <summary>
        /// Skips dead monsters and those in a timed hide. A monster counts as seen if its cell is
        /// seen, if the debug flag is on, or while a move animation is in progress, so it stays
        /// rendered mid-move.
        /// </summary>
        public void UpdateVisibility()
        {
            if (CreatureData.Health.Dead || _isHideForTime)
            {
                return;
            }

            var cell = _mapGrid.GetCell(CreatureData.Position, false);
            UpdateVisibility(cell.isSeen || DebugShowAlwaysMonsters || Creature3dView.MoveToPosInProgress);
        }

        /// <summary>
        /// Hides the model for the given number of seconds; see `ProcessHideForTime`.
        /// </summary>
        public void HideForTime(float duration)
        {
            StartCoroutine(ProcessHideForTime(duration));
        }

        /// <summary>
        /// Only behaviours that allow it can turn traitor; the monster then joins the Traitors
        /// alliance and leaves its AI group.
        /// </summary>
        public override void BecameTraitor()
        {
            if (_behaviour.CanBeTraitor)
            {
                CreatureData.CreatureAlliance = CreatureAlliance.Traitors;
                ConfigureAIGroup(-1);
            }
        }

        /// <summary>
        /// The behaviour is told whether the facing actually changed.
        /// </summary>
        public override bool ChangeDirection(CellPosition dirPos, bool playAnim = true, bool updateLos = true, bool markActionFlag = true)
        {
            var isChanged = base.ChangeDirection(dirPos, playAnim, updateLos, markActionFlag);
            Behaviour.OnChangedDirection(isChanged);
            return isChanged;
        }

        /// <summary>
        /// Processing is ended only when `ProcessAbility` reports success; otherwise the method
        /// returns leaving `IsProcessing` as it was.
        /// </summary>
        public override void ActivateImplant(Perk ability, CellPosition targetCell)
        {
            base.ActivateImplant(ability, targetCell);
            if (!ActiveAbilitySystem.ProcessAbility(this, ability, targetCell, _mapGrid, _mapRenderer,
                _turnController, _mapController, _mapObstacles, _mapEntities, _creatures, _itemsOnFloor, _fireController, _visibilities,
                _entities, _raidMetadata, _magnumSpaceship, _combatLog, _difficulty, _perkFactory))
            {
                return;
            }

            IsProcessing = false;
        }

        /// <summary>
        /// Refuses to fire, returning false, without a current weapon, its weapon component or
        /// record, with a melee weapon, or when the weapon cannot attack. Otherwise it faces the
        /// target without a turn animation and starts the shooting coroutine. It returns true at
        /// once, before the shot resolves.
        /// </summary>
        public override bool Shoot(int x, int y, bool instant = false)
        {
            var weapon = CreatureData.Inventory.CurrentWeapon;
            var weaponComponent = weapon?.Comp<WeaponComponent>();
            var weaponRecord = weapon?.Record<WeaponRecord>();
            if (weapon == null || weaponComponent == null || weaponRecord == null || weaponRecord.IsMelee || !weaponComponent.CanAttack)
            {
                return false;
            }

            OnTryHit();

            ChangeDirection(new CellPosition(x, y), false);
            StartCoroutine(ProcessShooting(x, y, CreatureData.Inventory.CurrentWeapon, 0, instant));
            return true;
        }

        /// <summary>
        /// The view and move-animation hooks below all re-run the visibility pass, so renderers and
        /// signals follow the model's current state.
        /// </summary>
        protected override void CreatureViewOnVisualRefreshed()
        {
            UpdateVisibility();
        }

        protected override void MoveToPosAnimationOnStarted()
        {
            base.MoveToPosAnimationOnStarted();
            UpdateVisibility();
        }

        protected override void MoveToPosAnimationOnFinished()
        {
            base.MoveToPosAnimationOnFinished();
            UpdateVisibility();
        }

        /// <summary>
        /// Misses, damage-type immunity and invulnerability are reported to the behaviour as missed
        /// damage, but the base `Injure` still runs in every case.
        /// </summary>
        public override InjureResult Injure(DamageHitInfo hitInfo, bool playSounds = true, bool putBloodOnFloor = true)
        {
            if (hitInfo.wasMiss || CreatureData.HasDamageTypeImmune(hitInfo.info.damage) || CreatureData.Health.Invulnerability)
            {
                _behaviour.OnMissedDamage(hitInfo.damageDealer, hitInfo.dangerPosition);
            }

            return base.Injure(hitInfo, playSounds, putBloodOnFloor);
        }

        /// <summary>
        /// The behaviour reacts to damage only if the monster survived, the hit was not silenced,
        /// and the monster did not damage itself.
        /// </summary>
        protected override void ProcessDamage(DamageHitInfo hitInfo)
        {
            base.ProcessDamage(hitInfo);
            if (!CreatureData.Health.Dead && !hitInfo.silenceDmg && hitInfo.damageDealer != this)
            {
                _behaviour.OnGainedDamage(hitInfo.damageDealer, hitInfo.dangerPosition);
            }
        }

        /// <summary>
        /// Fires the player's ally-death trigger only when a player exists and this monster was
        /// allied to the player.
        /// </summary>
        protected override void OnDead()
        {
            base.OnDead();

            var player = _creatures?.Player;
            if (player == null)
            {
                return;
            }

            if (CreatureData.IsAlly(player.CreatureData))
            {
                player.ActivateOnAllyDeathTrigger();
            }
        }

        /// <summary>
        /// Re-runs visibility after being thrown back, since the monster's cell has changed.
        /// </summary>
        protected override void OnThrowBack()
        {
            base.OnThrowBack();
            UpdateVisibility();
        }

        /// <summary>
        /// Resolves one melee strike on a creature. Weapon damage is added to the creature's melee
        /// damage only for a working, unbroken melee weapon that does not draw its damage from the
        /// creature; otherwise creature damage alone is used. Ammo is spent where required, and the
        /// weapon breaks on the last cast of its fire mode. The hit is then rolled against the
        /// enemy's progression dodge and applied. Sounds play if either side is visible, and a
        /// landed hit can stun and throw back the enemy.
        /// </summary>
        public override void ProcessMeleeAttackOnEnemy(Creature enemy, out DamageHitInfo dmgHit,
            MeleeAttackInput input, BasePickupItem weapon)
        {
            var weaponRecord = weapon?.Record<WeaponRecord>();
            var weaponComp = weapon?.Comp<WeaponComponent>();
            var breakableComp = weapon?.Comp<BreakableItemComponent>();
            DmgInfo dmg;
            if (weapon != null)
            {
                if (weaponRecord.IsMelee && weaponComp.CanAttack && !breakableComp.IsBroken && !weaponRecord.GetMeleeDamageFromCreature)
                {
                    dmg = weaponComp.Damage + CreatureData.MeleeDamage;
                }
                else
                {
                    dmg = CreatureData.MeleeDamage;
                }
            }
            else
            {
                dmg = CreatureData.MeleeDamage;
            }


            dmg += CreatureData.GetMeleeAddedFlatDamage();

            var enemyDodge = DamageSystem.GetProgressionDodge(enemy, _statistics, _difficulty);
            if (weapon != null && weaponComp != null)
            {
                if (weaponComp.RequireAmmo)
                {
                    weaponComp.SpendAmmo();
                }

                // Example: a fire mode with 3 casts breaks the weapon when `_meleeAttacksCount` is
                // 2. The break strength is 1 plus the weapon's `IFragile` value, so an `IFragile`
                // of 2 gives strength 3.
                if (_meleeAttacksCount == weaponComp.CurrentFireMode.WeaponCastsCount - 1)
                {
                    var breakStrength = 1;
                    if(ItemTraitSystem.TryGetValue(weaponComp.Traits, "IFragile", out int fragilePropertyValue))
                    {
                        breakStrength += fragilePropertyValue;
                    }
                    breakableComp.Break(breakStrength);
                }
            }

            dmgHit = DamageSystem.CalculateHitInfo(
                1,
                CreatureData.GetMeleeAccuracyNorm(weapon),
                enemyDodge,
                enemy.CreatureData.GetIncomeCritChanceBonus() + CreatureData.GetCritChanceBonus(),
                dmg,
                CreatureData.OverallMeleeDamageMult(),
                CreatureData.GetAttackWoundChanceBonus(),
                0, 1, 0,
                input.AutoCrit, false, CreatureData.GetCritDamageBonus(),
                CreatureData.AttackWoundChanceMult, false, false);
            dmgHit.damageDealer = this;
            dmgHit.dangerPosition = CreatureData.Position;
            dmgHit.weaponArmorPen = dmgHit.weaponArmorPen + CreatureData.GetArmorPenetration();
            dmgHit.usedWeapon = false;
            
            OnTryHit();

            // Ammo-derived bonuses (extra wound chance, corrosive effect, status effect chance and
            // modifiers) and amputation apply only when a weapon component exists; without one the
            // hit is marked as not using a weapon.
            if (weaponComp != null)
            {
                ItemTraitSystem.TryGetValue(weaponComp.OverridenAmmo.Traits, "FDoWoundChance", out float extraWoundChance);
                ItemTraitSystem.TryGetValue(weaponComp.OverridenAmmo.Traits, "FCorrosiveEffect", out float corrosiveEffectProperty);
                dmgHit.statusEffectId = StatusEffectsSystem.GetPrimaryStatusEffectId(dmgHit.info.damage, weaponComp);
                dmgHit.statusEffectDmgMult += CreatureData.GetStatusEffectOnHitMultBonus(dmgHit.statusEffectId);
                dmgHit.statusEffectChanceToApplyBonus += weaponComp.OverridenAmmo.ChanceToApply;
                dmgHit.statusEffectDmgModBonus += weaponComp.OverridenAmmo.StatusDamageModifier;
                dmgHit.statusEffectResistModBonus += weaponComp.OverridenAmmo.StatusResistModifier;
                dmgHit.woundChanceBonus += extraWoundChance;
                dmgHit.usedWeapon = true;
                dmgHit.wasMeleeHit = weaponComp.Melee;
                dmgHit.corrosiveModifier = corrosiveEffectProperty;
                dmgHit.allowAmputation = weaponComp.WeaponRecord.MeleeCanAmputate;
            }

            enemy.Injure(dmgHit);
            if (IsSeenByPlayer || enemy.IsSeenByPlayer)
            {
                if (weapon == null)
                {
                    if (_voiceBank == null)
                    {
                        Debug.LogError($"No appropriated voice bank with id {CreatureData.VoiceBank}, gender {CreatureData.Gender}, actor id {CreatureData.ActorId}, creature id {CreatureData.MobClassId}. Please report this to the developers.");
                    }
                    else
                    {
                        SoundController.Instance.PlaySound(GetSoundContext(), _voiceBank.MeleeAttackSoundBank);
                    }
                }
                else
                {
                    var descriptor = weapon.View<WeaponDescriptor>();
                    var bank = dmgHit.wasMiss ? descriptor.RandomDryShotSoundBank : descriptor.RandomAttackSoundBank;
                    SoundController.Instance.PlaySound(GetSoundContext(), bank);
                }
            }

            if (!dmgHit.wasMiss)
            {
                ProcessShakeAndDecalEnemy(enemy, 0, enemy.Creature3dView.Descriptor.PutBlood, enemy.CreatureData.Health.Alive);

                // The stun roll range starts above zero, so a 0.25 chance stuns on rolls up to
                // 0.25. Living enemies that ignore stun, are stun-immune or are already stunned
                // are skipped.
                if (enemy.CreatureData.Health.Alive && CreatureData.MeleeStunChance > 0 && UnityEngine.Random.Range(0.0001f, 1.0f) <= CreatureData.MeleeStunChance
                    && !enemy.IgnoreStun && !enemy.CreatureData.EffectsController.HasAnyEffect<WoundEffectStunImmune>() && !enemy.CreatureData.EffectsController.HasAnyEffect<StunEffect>())
                {
                    dmgHit.wasStun = true;
                    enemy.CreatureData.EffectsController.Add(new StunEffect(CreatureData.MeleeStunDuration, true));
                }

                var ignoredThrowback = enemy.CreatureData.IgnoreThrowback || enemy.CreatureData.EffectsController.HasAnyEffect<WoundEffectThrowbackImmune>() || enemy.CreatureData.IsEccolapsing;
                if (enemy.CreatureData.Health.Alive && !ignoredThrowback && !enemy.Creature3dView.ThrowBackInProgress)
                {
                    // The throwback chance is reduced by the enemy's carried weight. Example: a
                    // chance of 0.5, weight 2 and a global multiplier of 1 give a threshold of 0.5
                    // - 0.2 = 0.3; a roll above that returns without throwback.
                    var meleeThrowBackChance = CreatureData.MeleeThrowbackChance;
                    if (UnityEngine.Random.Range(0.0001f, 1.0f) > meleeThrowBackChance - enemy.CreatureData.GetItemsWeight() * 0.1f * Data.Global.BaseWeightAffectThrowbackMult)
                    {
                        return;
                    }

                    var meleeThrowBackDistance = CreatureData.GetMeleeThrowBackDistanceBonus();
                    // One extra cell of knockback is added when the weapon has the
                    // `BExtraKnockback` trait.
                    if (weaponComp != null && ItemTraitSystem.TryGetValue(weaponComp.Traits, "BExtraKnockback", out bool hasExtraKnockback))
                    {
                        meleeThrowBackDistance += 1;
                    }

                    if (TryResolveThrowbackCell(_mapGrid, CreatureData.Position, enemy.CreatureData.Position, meleeThrowBackDistance, false, out var throwBackCell))
                    {
                        // Only non-player enemies can be thrown back instantly. The melee attack
                        // count resets after a successful throwback.
                        var instant = input.Instant && enemy is not Player;
                        enemy.ThrowBack(throwBackCell.X, throwBackCell.Y, 0, instant);
                        _meleeAttacksCount = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Damages a door using creature melee damage, plus weapon damage when a weapon is held
        /// that does not draw damage from the creature; unlike creature attacks, there is no melee,
        /// can-attack or broken check. The roll spans `minDmg` to `maxDmg + 1`, is scaled by the
        /// melee multiplier, rounded and passed as a short. Sound plays if the monster or the
        /// door's cell is visible.
        /// </summary>
        public override void ProcessMeleeAttackOnDoor(Door door, BasePickupItem weapon)
        {
            base.ProcessMeleeAttackOnDoor(door, weapon);
            var weaponRecord = weapon?.Record<WeaponRecord>();
            var dmg = weapon != null && !weaponRecord.GetMeleeDamageFromCreature ? weapon.Comp<WeaponComponent>().Damage + CreatureData.MeleeDamage : CreatureData.MeleeDamage;
            var totalDmg = Mathf.RoundToInt(UnityEngine.Random.Range(dmg.minDmg, dmg.maxDmg + 1) * CreatureData.OverallMeleeDamageMult());
            door.ReceiveDamage((short)totalDmg);
            if (IsSeenByPlayer || _mapGrid.GetCell(door.MapObstacle.Position, true).isSeen)
            {
                if (weapon == null)
                {
                    if (_voiceBank == null)
                    {
                        Debug.LogError($"No appropriated voice bank with id {CreatureData.VoiceBank}, gender {CreatureData.Gender}, actor id {CreatureData.ActorId}, creature id {CreatureData.MobClassId}. Please report this to the developers.");
                        return;
                    }

                    SoundController.Instance.PlaySound(GetSoundContext(), _voiceBank.MeleeAttackSoundBank);
                }
                else
                {
                    var descriptor = weapon.View<WeaponDescriptor>();
                    SoundController.Instance.PlaySound(GetSoundContext(), descriptor.RandomAttackSoundBank);
                }
            }
        }

        /// <summary>
        /// Mirrors the creature melee path against a map obstacle. The damage rules, ammo spending
        /// and break-on-last-cast are the same. There is no dodge, no auto-crit, no amputation and
        /// no stun or throwback, and a destroyed obstacle is removed from `_mapObstacles`.
        /// </summary>
        public override void ProcessMeleeAttackOnObj(MapObstacle mapObj, out DamageHitInfo dmgHit, BasePickupItem weapon)
        {
            base.ProcessMeleeAttackOnObj(mapObj, out dmgHit, weapon);
            var weaponRecord = weapon?.Record<WeaponRecord>();
            var weaponComp = weapon?.Comp<WeaponComponent>();
            var breakableComp = weapon?.Comp<BreakableItemComponent>();
            DmgInfo dmg;
            if (weapon != null)
            {
                if (weaponRecord.IsMelee && weaponComp.CanAttack && !breakableComp.IsBroken && !weaponRecord.GetMeleeDamageFromCreature)
                {
                    dmg = weaponComp.Damage + CreatureData.MeleeDamage;
                }
                else
                {
                    dmg = CreatureData.MeleeDamage;
                }
            }
            else
            {
                dmg = CreatureData.MeleeDamage;
            }

            dmg += CreatureData.GetMeleeAddedFlatDamage();

            if (weapon != null && weaponComp != null)
            {
                if (weaponComp.RequireAmmo)
                {
                    weaponComp.SpendAmmo();
                }

                if (_meleeAttacksCount == weaponComp.CurrentFireMode.WeaponCastsCount - 1)
                {
                    var breakStrength = 1;
                    if(ItemTraitSystem.TryGetValue(weaponComp.Traits, "IFragile", out int fragilePropertyValue))
                    {
                        breakStrength += fragilePropertyValue;
                    }
                    breakableComp.Break(breakStrength);
                }
            }            
            dmgHit = DamageSystem.CalculateHitInfo(1, CreatureData.GetMeleeAccuracyNorm(weapon), 0,
                CreatureData.GetCritChanceBonus(), dmg, CreatureData.OverallMeleeDamageMult(), CreatureData.GetAttackWoundChanceBonus(),
                0, 1, 0, false, false, CreatureData.GetCritDamageBonus(),
                CreatureData.AttackWoundChanceMult, false, false);
            dmgHit.damageDealer = this;
            dmgHit.dangerPosition = CreatureData.Position;
            dmgHit.weaponArmorPen = dmgHit.weaponArmorPen + CreatureData.GetArmorPenetration();
            if (weaponComp != null)
            {
                ItemTraitSystem.TryGetValue(weaponComp.OverridenAmmo.Traits, "FDoWoundChance", out float extraWoundChance);
                dmgHit.statusEffectId = StatusEffectsSystem.GetPrimaryStatusEffectId(dmgHit.info.damage, weaponComp);
                dmgHit.statusEffectDmgMult += CreatureData.GetStatusEffectOnHitMultBonus(dmgHit.statusEffectId);
                dmgHit.woundChanceBonus += extraWoundChance;
                dmgHit.statusEffectChanceToApplyBonus += weaponComp.OverridenAmmo.ChanceToApply;
                dmgHit.statusEffectDmgModBonus += weaponComp.OverridenAmmo.StatusDamageModifier;
                dmgHit.statusEffectResistModBonus += weaponComp.OverridenAmmo.StatusResistModifier;
            }

            mapObj.Injure(dmgHit, out var destroyed, CreatureData.Position);
            if (IsSeenByPlayer || _mapGrid.GetCell(mapObj.Position, true).isSeen)
            {
                if (weapon == null)
                {
                    if (_voiceBank == null)
                    {
                        Debug.LogError($"No appropriated voice bank with id {CreatureData.VoiceBank}, gender {CreatureData.Gender}, actor id {CreatureData.ActorId}, creature id {CreatureData.MobClassId}. Please report this to the developers.");
                    }
                    else
                    {
                        SoundController.Instance.PlaySound(GetSoundContext(), _voiceBank.MeleeAttackSoundBank);
                    }
                }
                else
                {
                    var descriptor = weapon.View<WeaponDescriptor>();

                    SoundController.Instance.PlaySound(GetSoundContext(), descriptor.RandomAttackSoundBank);
                }
            }

            if (destroyed)
            {
                _mapObstacles.Remove(mapObj);
            }
        }

        /// <summary>
        /// Swaps in a new inventory and rebinds it to floor items and to the view, then redraws the
        /// carried items.
        /// </summary>
        public void SetInventory(Inventory inventory)
        {
            CreatureData.Inventory = inventory;
            inventory.InitializeItemsOnFloor(_mapController);
            Creature3dView.ConfigureInventory(inventory);
            Creature3dView.RefreshItemsRender(false);
        }

        /// <summary>
        /// Copies the given health values into the existing health object rather than replacing it.
        /// </summary>
        public void SetHealth(HealthInfo healthInfo)
        {
            CreatureData.Health.Copy(healthInfo);
        }

        /// <summary>
        /// Installs an effects controller, initialises it for this monster and subscribes the
        /// monster's created and removed handlers to it.
        /// </summary>
        public void SetEffectsController(EffectsController effectsController)
        {
            CreatureData.EffectsController = effectsController;
            effectsController?.Initialize(this);
            CreatureData.EffectsController.EffectCreated += EffectsControllerOnEffectCreated;
            CreatureData.EffectsController.EffectRemoved += EffectsControllerOnEffectRemoved;
        }

        /// <summary>
        /// While the wait runs, `_isHideForTime` makes every `UpdateVisibility()` call return
        /// early, so the model stays hidden. Afterwards the flag clears and visibility is
        /// recomputed from the map.
        /// </summary>
        private IEnumerator ProcessHideForTime(float duration)
        {
            _isHideForTime = true;
            UpdateVisibility(false);
            yield return new WaitForSeconds(duration);
            _isHideForTime = false;
            UpdateVisibility();
        }

        /// <summary>
        /// Monsters whose descriptor asks for it shake the camera around the player's position on
        /// each move, but only while the player can see them.
        /// </summary>
        protected override void OnMoved()
        {
            base.OnMoved();
            if (IsSeenByPlayer)
            {
                if (Creature3dView.Descriptor.ShakeCameraOnMove)
                {
                    var player = _creatures.Player;
                    player.Shake(player.CreatureData.Position.X, player.CreatureData.Position.Y, shakeDuration: 0.45f, shakeStrength: 0.05f);
                }
            }
        }

        /// <summary>
        /// Attempts the appearance voice line. The chance is the voice bank's appearance chance
        /// scaled by the current Qmorph stage's `ReplicChanceMult`. Example: 0.4 × 0.5 = 0.2, so
        /// rolls from 0.001 to 0.2 speak, provided the sound controller also allows a voice. The
        /// played sound id is stored in `_phraseSoundId`.
        /// </summary>
        public void PlayFirstAppearanceSound()
        {
            if (_voiceBank == null)
            {
                return;
            }

            var chanceOfTalk = _voiceBank.AppearanceChance;

            if (_voiceBank.AppearanceSoundBank == null)
            {
                return;
            }

            var t = UnityEngine.Random.Range(0.001f, 1f);

            chanceOfTalk *= _qmorphosController.Now.ReplicChanceMult;

            if (t <= chanceOfTalk && SoundController.Instance.TryPlayVoice())
            {
                if (_voiceBank == null)
                {
                    Debug.LogError($"No appropriated voice bank with id {CreatureData.VoiceBank}, gender {CreatureData.Gender}, actor id {CreatureData.ActorId}, creature id {CreatureData.MobClassId}. Please report this to the developers.");
                    return;
                }

                _phraseSoundId = SoundController.Instance.PlaySound(GetSoundContext(), _voiceBank.AppearanceSoundBank);
            }
        }

        /// <summary>
        /// Only the first skull found in the backpack counts: if its perk cannot be used by Baron
        /// the result is null, even when later skulls could be.
        /// </summary>
        protected override Perk GetUltimate()
        {
            foreach (var item in CreatureData.Inventory.BackpackStore.Items)
            {
                if (item.Is<SkullRecord>())
                {
                    var skullRecord = item.Record<SkullRecord>();
                    var perkRecord = Data.Perks.GetRecord(skullRecord.PerkId);
                    return skullRecord.CanBaronUse ? _perkFactory.CreatePerk(perkRecord) : null;
                }
            }
            return null;
        }

        /// <summary>
        /// Toggles all renderers. When the monster is seen and a player exists, it marks the
        /// monster spotted and raises the hidden-enemy perk action on the first sighting of a
        /// non-ally. It then refreshes the signal and the sleep visual. `ShowSignal` is read twice
        /// here and its side effects run on each read.
        /// </summary>
        private void UpdateVisibility(bool isSeen)
        {
            if (Creature3dView == null)
            {
                Debug.LogError("no creature 3d view for " + CreatureData);
                return;
            }

            Creature3dView.EnableAllRenderers(isSeen);

            if (isSeen && _creatures.Player != null)
            {
                _isSpotedByPlayer = true;
                if (!_wasSpotedBefore && !IsAlly(_creatures.Player))
                {
                    _creatures.Player.RaisePerkAction(PerkLevelUpActionType.NoticeHiddenEnemy);
                }

                _wasSpotedBefore = true;
            }

            Creature3dView.RefreshSignalState(ShowSignal, IsAlly(_creatures.Player));
            _isRevealed = ShowSignal;
            if (Behaviour.IsSleeping)
            {
                Creature3dView.AddVisualState(CreatureVisualState.Sleep);
            }
            else
            {
                Creature3dView.RemoveVisualState(CreatureVisualState.Sleep);
            }
        }

        /// <summary>
        /// The base reacts to the new stage first; then the behaviour is notified.
        /// </summary>
        public override void OnQmorphStageChanged(QmorphosRecord record, bool stageDirty)
        {
            base.OnQmorphStageChanged(record, stageDirty);
            Behaviour.OnQmorphosStageChanged();
        }
    }
}
