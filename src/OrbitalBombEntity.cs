/*
 * A delayed strike on one cell. The delay counter drops once at each turn start, and the first
 * action point that finds it at zero or below creates an explosion with the stored damage times
 * the multiplier and the stored radius. That explosion is inserted next in the turn controller and
 * the bomb kills itself. The frag grenade's explosion descriptor supplies only the visuals and
 * sound, while the blast parameters, fire spread included, are built here.
 */
using UnityEngine;

namespace MELLAFEN;

public class OrbitalBombEntity : BaseEntity
{
    [Inject(false)]
    private readonly MapRenderer _mapRenderer;

    [Save]
    private bool _forceTriggered;

    [Save]
    private int _delayToStrike;

    [Save]
    private int _damage;
    
    [Save]
    private float _dmgMult;
    [Save]
    private int _radius;

    private OrbitalBombEntityView _entityView;

    private Coroutine _tickCoroutine;

    /// <summary>
    /// Creates only the view; OnAfterLoad places it at the saved Position.
    /// </summary>
    public OrbitalBombEntity()
    {
        _entityView = SingletonMonoBehaviour<MapEntityFactory>.Instance.CreateOrbitalBombView();
    }

    public OrbitalBombEntity(CellPosition strikePosition, int delayToStrike, int damage, int radius, float dmgMult = 1)
    {
        Position = strikePosition;
        _delayToStrike = delayToStrike;
        _damage = damage;
        _dmgMult = dmgMult;
        _radius = radius;
        _entityView = SingletonMonoBehaviour<MapEntityFactory>.Instance.CreateOrbitalBombView();
        _entityView.pos = Position;
        _entityView.Refresh();
        _entityView.transform.position = _entityView.RefreshPosition(_entityView.pos.X, _entityView.pos.Y);
    }

    /// <summary>
    /// A delay of 2 reaches 0 after two turn starts; until then each action point ends with no
    /// effect.
    /// </summary>
    public override void NextTurnStarted()
    {
        base.NextTurnStarted();
        _delayToStrike--;
    }

    public override void ProcessActionPoint()
    {
        base.ProcessActionPoint();
        // Zero or below strikes, so a delay that overshoots past zero still fires.
        if (_delayToStrike > 0)
        {
            IsProcessing = false;
            return;
        }

        var fragGrenadeRecord = Data.Items.GetSimpleRecord<GrenadeRecord>("frag_grenade");
        var explosionDescriptor = Data.Explosions.GetRecord(fragGrenadeRecord.Explosion).ContentDescriptor as ExplosionDescriptor;
        // Damage 30 with a multiplier of 1.5 gives 45; damage type, throwback and the fire chances
        // are fixed here and not taken from the grenade record.
        var explosionParams = new ExplosionEntity.ExplosionParameters
        {
            Damage = Mathf.RoundToInt(_damage * _dmgMult),
            Radius = _radius,
            DamageType = "explosion",
            GainDmgToCreature = true,
            GainDmgToLocation = true,
            Throwback = true,
            PropagateFire = true,
            PropagateFireChance = 0.1f,
            LargeFireChance = 0.2f
        };
        var explosion = SingletonMonoBehaviour<ExplosionFactory>.Instance.CreateExplosion(Position, explosionParams,
            explosionDescriptor.explosion, _entityView.ExplosionSpot + explosionDescriptor.visualExplosionOffset,
            explosionDescriptor.visualExplosionDelay, explosionDescriptor.explosionSoundBank, explosionDescriptor.clearGibsRadiusInPixels);
        _turnController.InsertNext(explosion);
        Kill();
    }

    /// <summary>
    /// Returns the pooled view to the factory only while both the factory and the view still exist.
    /// </summary>
    public override void FreeResources()
    {
        base.FreeResources();
        if (SingletonMonoBehaviour<MapEntityFactory>.Instance != null && _entityView != null)
        {
            SingletonMonoBehaviour<MapEntityFactory>.Instance.ReturnItem(_entityView);
        }
        if (_tickCoroutine != null && SingletonMonoBehaviour<DungeonGameMode>.Instance != null)
        {
            SingletonMonoBehaviour<CoroutineRunner>.Instance.StopCoroutine(_tickCoroutine);
        }
        _entityView = null;
    }

    public override void OnAfterLoad()
    {
        base.OnAfterLoad();
        _entityView.pos = Position;
        _entityView.Refresh();
        _entityView.transform.position = _entityView.RefreshPosition(_entityView.pos.X, _entityView.pos.Y);
    }
}
