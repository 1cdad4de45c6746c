/*
 * A timed marker buff with a red, non-blinking view of its remaining duration. Its base processing
 * runs only at turn start on an attached creature. When it is added to or removed from the player,
 * the dungeon HUD's weapon display is refreshed so the display matches the effect's presence.
 */
namespace MELLAFEN;

public class HeavyWeaponEffect : Buff, IEffectWithView
{
    public float ViewValue => (float)Duration;

    public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;

    public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;

    public bool Show => true;

    public bool IsRedView => true;

    public bool BlinkOnChange => false;

    public HeavyWeaponEffect()
    {
    }

    public HeavyWeaponEffect(int duration)
    {
        Duration = duration;
        OriginalDuration = duration;
    }

    public override void ProcessActionPoint()
    {
        if (!(_creature == null) && IsTurnStart)
        {
            base.ProcessActionPoint();
        }
    }

    public override void OnAdded()
    {
        base.OnAdded();
        if (!(_creature == null) && _creature is Player)
        {
            UI.Get<DungeonHudScreen>().RefreshWeapon();
        }
    }

    public override void OnRemoved()
    {
        base.OnRemoved();
        if (!(_creature == null) && _creature is Player)
        {
            UI.Get<DungeonHudScreen>().RefreshWeapon();
        }
    }
}
