/*
 * Takes the owner to a corpse chosen with SetCorpse and tries to bring it back. Each action point
 * either steps toward the corpse cell or, once adjacent, tries every resurrect kit in the
 * inventory until UseResurrectKit succeeds. It then joins the revived monster to the owner's group
 * and consumes that kit. The state reports IsDone after that attempt, when no corpse was set, or
 * when the cell no longer holds a corpse. CantMove flags routing or move failures, and OnExit
 * clears _hasCorpse, so SetCorpse must run before each new entry.
 */
using UnityEngine;

namespace MELLAFEN
{
	public class Revive : AIState, ICantMoveState
	{
		/// <summary>
		/// Saved together with _hasCorpse so a revive in progress survives loading.
		/// </summary>
		[Save]
		private CellPosition _corpsePosition;

		[Save]
		private bool _hasCorpse;

		[Inject(false)]
		private Creatures _creatures;

		[Inject(false)]
		private PerkFactory _perkFactory;

		[Inject(false)]
		private Difficulty _difficulty;

		[Inject(false)]
		private TurnController _turnController;
		
		[Inject(false)]
		private MapObstacles _mapObstacles;
		
		[Inject(false)]
		private TurnDebugLogger _turnLogger;
		
		[Inject(false)]
		private RaidMetadata _raidMetadata;

		[Inject(false)]
		private MapGrid _mapGrid;

		public override string Name => "Revive";

		public override string UIName => "Idle";

		public bool IsDone { get; private set; }
		
		public bool CantMove { get; private set; }

		private AiBehaviour _aiBehaviour;
		private Monster _owner;

		public override void Initialize(AiBehaviour behaviour)
		{
			base.Initialize(behaviour);
			_owner = behaviour.Monster;
			_aiBehaviour = behaviour;
		}

		public override string GetDebugInfo()
		{
			return $"Corpse position: {_corpsePosition}; Has Corpse {_hasCorpse}";
		}

		public override void OnEnter(IAIEvent aiEvent = null)
		{
			base.OnEnter(aiEvent);
			IsDone = false;
			CantMove = false;
			AiNotificationSystem.Play(_owner, _owner.HandNotificationComponent, _owner.BehaviourNotifications);
		}

		public override void OnReturnEnter()
		{
			AiNotificationSystem.Play(_owner, _owner.HandNotificationComponent, _owner.BehaviourNotifications);
		}

		public override bool ProcessActionPoint()
		{
			_turnLogger.StartTurn(_owner);
			if (!_hasCorpse)
			{
				Debug.LogError("In revive state without corpse!");
				IsDone = true;
				return true;
			}

			var monsterPos = _owner.CreatureData.Position;
			if (_corpsePosition.IsAdjacent(monsterPos))
			{
				_turnLogger.Log(_owner, "Trying to revive monster");
				var cell = _mapGrid.GetCell(_corpsePosition);
				// Pooled list, handed back below once the kit loop ends.
				var elixirs = UnityEngine.Pool.CollectionPool<System.Collections.Generic.List<BasePickupItem>, BasePickupItem>.Get();

				ItemInteractionSystem.GetAllResurrectKits(_owner.CreatureData.Inventory, elixirs);
				foreach (var elixir in elixirs)
				{
					if (ItemInteractionSystem.UseResurrectKit(
						_perkFactory,
						_difficulty,
						_turnController,
						_creatures,
						_raidMetadata,
						_mapObstacles,
						elixir,
						_owner,
						cell,
						out var revivedMonster))
					{
						_turnLogger.Log(_owner, "Monster successfuly revived!");
						revivedMonster.ConfigureAIGroup(_owner.GroupIndex);
						// Only the kit that worked is consumed, and break stops any further
						// attempts.
						ItemInteractionSystem.ConsumeItem(elixir);
						break;
					}
				}
				UnityEngine.Pool.CollectionPool<System.Collections.Generic.List<BasePickupItem>, BasePickupItem>.Release(elixirs);
				// The attempt ends the state even if no kit was found or none succeeded.
				IsDone = true;
				return true;
			}

			// Checked only while the owner is away from the corpse, so walking stops if the corpse
			// was removed.
			if (!HasCorpses())
			{
				IsDone = true;
				return true;
			}

			var xNext = 0;
			var yNext = 0;
			var wasMove = false;
			var wasAttack = false;
			// The route search uses the default pass mask plus objects and monsters.
			var mask = _owner.DefaultPassMask | ObstacleType.Obj | ObstacleType.Monster;
			if(!_aiBehaviour.GetNextPosToTarget(ref xNext, ref yNext, _corpsePosition, true, mask, default))
			{
				_turnLogger.Log(_owner, "Cant found route");
				CantMove = true;
				return true;
			}
				
			if(!_aiBehaviour.MoveToPosition(xNext, yNext, ref wasMove, ref wasAttack, false, true, false, true))
			{
				_turnLogger.Log(_owner, "Cant move");
				CantMove = true;
				return true;
			}
				
			CantMove = false;

			_turnLogger.Log(_owner, $"Going to corpse at {_corpsePosition}");
			return true;
		}

		private bool HasCorpses()
		{
			// try/finally returns the pooled list on both return paths.
			var obstacles = UnityEngine.Pool.CollectionPool<System.Collections.Generic.List<MapObstacle>, MapObstacle>.Get();
			try
			{
				_mapObstacles.TryGetObstaclesAt(_corpsePosition, obstacles);
				foreach (var mapObstacle in obstacles)
				{
					if (mapObstacle.CorpseStorage != null)
					{
						return true;
					}
				}
				return false;
			}
			finally
			{
				UnityEngine.Pool.CollectionPool<System.Collections.Generic.List<MapObstacle>, MapObstacle>.Release(obstacles);
			}
		}

		public override void OnExit()
		{
			base.OnExit();
			IsDone = false;
			CantMove = false;
			_hasCorpse = false;
			AiNotificationSystem.Stop(_owner.HandNotificationComponent);
		}

		public void SetCorpse(CorpseStorage corpseStorage)
		{
			// Only the position is stored, so a corpse moved later is not followed.
			_corpsePosition = corpseStorage.MapObstacle.Position;
			_hasCorpse = true;
		}
	}
}
