/*
 * An endless effect that tracks a creature's pain. Damage raises CurrentLevel through
 * OnDamageGained, and each processed action point lowers it by Delta plus the creature's pain
 * regen. When a turn starts with CurrentLevel at or above MaxLevel, the creature may be stunned.
 * IsIgnorePain lets one damage event add no pain, and ExtraSkipAP lengthens the pain stun.
 */
namespace MELLAFEN;

public class PainThreshold : BaseEffect
{
    [Inject(false)]
    private readonly RaidMetadata _raidMetadata;

    [Inject(false)]
    private readonly CombatLog _combatLog;

    [Save]
    public int CurrentLevel { get; private set; }

    [Save]
    public int MaxLevel { get; private set; }

    [Save]
    public int Delta { get; private set; }

    /// <summary>
    /// Gives the level as a percentage of MaxLevel, so 30 of 40 gives 75. It can exceed 100 because
    /// OnDamageGained does not clamp.
    /// </summary>
    public int Percent => UnityEngine.Mathf.RoundToInt((float)CurrentLevel / (float)MaxLevel * 100f);

    public int ExtraSkipAP { get; set; }

    public bool IsIgnorePain { get; set; }

    public float DamageMult { get; set; } = 1f;

    private float EffectsIncomeModifier =>
        _creature.CreatureData.EffectsController.SumEffectsValue<WoundEffectPainThresholdModifier>(
            (WoundEffectPainThresholdModifier w) => w.PainModValue
        );

    private int EffectsRegenLevel => _creature.CreatureData.GetPainRegen();

    public PainThreshold()
    {
    }

    public PainThreshold(int maxLevel, int regen)
    {
        MaxLevel = maxLevel;
        CurrentLevel = 0;
        Delta = regen;
        Endless = true;
    }

    public void Reinitialize(int maxLevel, int regen)
    {
        MaxLevel = maxLevel;
        // Unlike the constructor, which starts at 0, Reinitialize starts pain at the new maximum.
        CurrentLevel = maxLevel;
        Delta = regen;
    }

    public void SetLevelForDebugPurposes(int val)
    {
        CurrentLevel = val;
    }

    public void RefreshMaxLevel(int newMaxLevel)
    {
        // A non-positive maximum becomes 1, keeping the divisions here and in Percent away from
        // zero.
        if (newMaxLevel <= 0)
        {
            newMaxLevel = 1;
        }

        // The ratio is taken before MaxLevel changes and reapplied only when the maximum shrinks.
        // For example, 30 of 60 shrinking to 40 gives 20, while a growing maximum keeps the
        // absolute level. The final clamp holds the level to 0..MaxLevel.
        float num = (float)CurrentLevel / (float)MaxLevel;
        int maxLevel = MaxLevel;
        MaxLevel = newMaxLevel;
        if (newMaxLevel < maxLevel)
        {
            CurrentLevel = UnityEngine.Mathf.RoundToInt((float)newMaxLevel * num);
        }

        CurrentLevel = UnityEngine.Mathf.Clamp(CurrentLevel, 0, MaxLevel);
    }

    public void ChangeCurrentLevel(int val)
    {
        CurrentLevel = UnityEngine.Mathf.Clamp(CurrentLevel + val, 0, MaxLevel);
    }

    public void OnDamageGained(int dmg, float mult = 1f)
    {
        // A set IsIgnorePain swallows exactly one damage event, then resets.
        if (IsIgnorePain)
        {
            IsIgnorePain = false;
        }
        else if (
            dmg > 0
            && !WoundSystem.HasAnyStun(_creature.CreatureData.EffectsController)
            && !_creature.CreatureData.EffectsController.HasAnyEffect<NeuroRelaxantBuff>()
        )
        {
            // Pain gained is the global multiplier × damage × caller multiplier × (DamageMult +
            // wound modifier sum), rounded. With a global multiplier of 1, 10 damage × 1 × (1 +
            // 0.5) gives 15. Nothing is added for non-positive damage, during any stun, or while a
            // NeuroRelaxantBuff is present.
            int num = UnityEngine.Mathf.RoundToInt(
                Data.Global.PainThresholdGlobalDmgMult
                    * (float)dmg
                    * mult
                    * (DamageMult + EffectsIncomeModifier)
            );
            CurrentLevel += num;
        }
    }

    public override void ProcessActionPoint()
    {
        // Base processing runs on every action point, while the reaction runs only at turn start.
        // The reaction is checked before this point's decay, so a level pushed up by damage is
        // tested before it falls.
        base.ProcessActionPoint();
        if (_creature != null && IsTurnStart)
        {
            PainReaction();
        }

        if (_creature == null)
        {
            return;
        }

        // Each action point removes Delta plus the creature's pain regen, floored at 0. For
        // example, level 12 with Delta 5 and regen 3 becomes 4.
        CurrentLevel -= Delta + EffectsRegenLevel;
        if (CurrentLevel < 0)
        {
            CurrentLevel = 0;
        }
    }

    private void PainReaction()
    {
        if (CurrentLevel >= MaxLevel)
        {
            // A player raises the limit-break perk action even when the stun is ignored or blocked
            // by immunity. CurrentLevel is not reset here.
            if (_creature is Player player)
            {
                player.RaisePerkAction(PerkLevelUpActionType.OnPainLimitBreak);
            }

            if (!_creature.IgnoreStun && !_creature.CreatureData.EffectsController.HasAnyEffect<WoundEffectStunImmune>())
            {
                CombatLogSystem.AddPainStunEntry(_raidMetadata, _combatLog, _creature);
                // The stun lasts 1 plus ExtraSkipAP.
                _creature.CreatureData.EffectsController.Add(new StunEffect(1 + ExtraSkipAP));
            }
        }
    }
}
