/*
 * Counts down a turn duration, adding the Frozen visual state and a combat log entry when the
 * effect is added. Adding passes true to ToggleParentStatusEffectProgression for the parent wound.
 * Removal passes false, and so does each turn start once the countdown has reached zero; that
 * expiry branch also sets the parent wound's progression level to AfterProgressionLevel.
 */
namespace MELLAFEN
{
	public class WoundEffectFrozenStun : WoundEffect, IEffectWithVisualState
	{
		/// <summary>
		/// Injected services that this class uses only in AddLogEntry.
		/// </summary>
		[Inject(false)] protected readonly RaidMetadata _raidMetadata;
		[Inject(false)] protected readonly CombatLog _combatLog;
		
		[Save]
		public int DurationValue { get; set; }

		public override string LocalizedDesc => EffectTag;

		public virtual CreatureVisualState CreatureVisualState => CreatureVisualState.Frozen;

		/// <summary>The parent wound's progression level when the stun is over.</summary>
		protected virtual int AfterProgressionLevel => Data.Global.FrozenStunAfterProgressionLevel;

		public override float ViewValue => DurationValue;

		public WoundEffectFrozenStun()
		{
		}

		public WoundEffectFrozenStun(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			DurationValue = UnityEngine.Mathf.RoundToInt(value);
			Endless = true;
		}

		public override void ProcessActionPoint()
		{
			if (!IsTurnStart)
			{
				return;
			}
			
			base.ProcessActionPoint();
			
			if (DurationValue > 0)
			{
				// With DurationValue 2, turn starts leave 1 and then 0, and the third turn start
				// runs the expiry branch, which repeats on every later turn start.
				DurationValue--;
			}
			else
			{
				StatusEffectsSystem.ChangeProgressionLevel(
					ParentWoundId,
					AfterProgressionLevel,
					_creature.CreatureData.EffectsController,
					true);
				
				StatusEffectsSystem.ToggleParentStatusEffectProgression(
					_creature.CreatureData.EffectsController,
					ParentWoundId,
					false);
			}
		}
		
		public override void OnAdded()
		{
			base.OnAdded();
			if (_creature != null)
			{
				_creature.Creature3dView.AddVisualState(CreatureVisualState);
			}
			
			StatusEffectsSystem.ToggleParentStatusEffectProgression(
				_creature.CreatureData.EffectsController,
				ParentWoundId,
				true);
			
			AddLogEntry();
		}

		/// <summary>
		/// Subclasses may override this to write a different log entry.
		/// </summary>
		protected virtual void AddLogEntry()
		{
			CombatLogSystem.AddFrozenStunEntry(_raidMetadata, _combatLog, _creature);
		}
		
		public override void OnRemoved()
		{
			base.OnRemoved();
			StatusEffectsSystem.ToggleParentStatusEffectProgression(
				_creature.CreatureData.EffectsController,
				ParentWoundId,
				false);
		}
	}
}
