/*
 * A placed mine that counts down to activation and, once active, explodes at an action point when
 * any creature stands within one cell or a forced trigger is set. While inactive,
 * ProcessActionPoint spends one action point per turn of delay, then starts the activation
 * animation and an endless tick-sound coroutine. Once active, it builds an explosion from the
 * item's record, scales its damage by the multiplier, inserts it next in the turn controller and
 * kills itself. The saved flags and item let OnAfterLoad rebuild the view and restart the tick
 * sound for an active mine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN;

public class MineEntity : BaseEntity
{
    [Inject(false)]
    private readonly MapRenderer _mapRenderer;

    [Inject(false)]
    private readonly MapGrid _mapGrid;

    [Save]
    private bool _mineActivated;

    [Save]
    private bool _forceTriggered;

    [Save]
    private bool _isPlayerOwner;

    [Save]
    private float _dmgMult;
    [Save]
    private int _delayToActivation;

    [Save]
    private BasePickupItem _mineItem;

    private MineEntityView _entityView;

    private Coroutine _tickCoroutine;

    /// <summary>
    /// Creates only the view; OnAfterLoad later reads Position and _mineItem, so both must be
    /// filled before it runs.
    /// </summary>
    public MineEntity()
    {
        _entityView = SingletonMonoBehaviour<MapEntityFactory>.Instance.CreateMineView();
    }

    /// <summary>
    /// The delay comes from the device record's TurnsToActivation; dmgMult scales the explosion
    /// damage, and isPlayerOwner becomes the explosion's player-fire flag.
    /// </summary>
    public MineEntity(BasePickupItem item, CellPosition minePosition, float dmgMult = 1, bool isPlayerOwner = false)
    {
        _mineItem = item;
        _dmgMult = dmgMult;
        _isPlayerOwner = isPlayerOwner;
        _delayToActivation = item.Record<PlaceableDeviceRecord>().TurnsToActivation;
        Position = minePosition;
        _entityView = SingletonMonoBehaviour<MapEntityFactory>.Instance.CreateMineView();
        _entityView.pos = Position;
        _entityView.Refresh(item.View<PlaceableDeviceDescriptor>().ActivationSprites);
        _entityView.transform.position = _entityView.RefreshPosition(_entityView.pos.X, _entityView.pos.Y);
    }

    public override void OnAfterLoad()
    {
        base.OnAfterLoad();
        _entityView.pos = Position;
        _entityView.Refresh(_mineItem.View<PlaceableDeviceDescriptor>().ActivationSprites);
        _entityView.transform.position = _entityView.RefreshPosition(_entityView.pos.X, _entityView.pos.Y);
        _entityView.PlayActivationAnimation(_mineActivated);
        if (_mineActivated)
        {
            _tickCoroutine = SingletonMonoBehaviour<CoroutineRunner>.Instance.StartCoroutine(ProcessPlayTickSound());
        }
    }

    /// <summary>
    /// Has no effect before activation, so a thrown item landing on a mine that is still arming
    /// does not set it off; the flag is acted on at the mine's next action point.
    /// </summary>
    public void ForceTrigger()
    {
        if (!_mineActivated) return;
        _forceTriggered = true;
    }

    public void TryTrigger(CellPosition triggerPos)
    {
        if (CellPosition.Distance(Position, triggerPos) <= 1)
        {
            ForceTrigger();
        }
    }

    public void ForceActivate()
    {
        if (_mineActivated) return;
        _mineActivated = true;
        _entityView.PlayActivationAnimation(_mineActivated);
    }

    /// <summary>
    /// Returns the pooled view and stops the endless tick loop; the null checks let this run when
    /// either singleton no longer exists.
    /// </summary>
    public override void FreeResources()
    {
        base.FreeResources();
        if (SingletonMonoBehaviour<MapEntityFactory>.Instance != null && _entityView != null)
        {
            SingletonMonoBehaviour<MapEntityFactory>.Instance.ReturnItem(_entityView);
        }
        if (_tickCoroutine != null && SingletonMonoBehaviour<CoroutineRunner>.Instance != null)
        {
            SingletonMonoBehaviour<CoroutineRunner>.Instance.StopCoroutine(_tickCoroutine);
        }
        _entityView = null;
        _mineItem = null;
    }

    public override void ProcessActionPoint()
    {
        if (_mineActivated)
        {
            bool trigger = false;
            // Scans the 3x3 block centred on the mine, including its own cell; the break leaves
            // only the inner loop, which does not change the result.
            for (int x = Position.X - 1; x <= Position.X + 1; x++)
            {
                for (int y = Position.Y - 1; y <= Position.Y + 1; y++)
                {
                    if (_creatures.GetCreature(x, y) != null)
                    {
                        trigger = true;
                        break;
                    }
                }
                
            }
            // With no creature nearby and no forced trigger, the action point ends without an
            // explosion.
            if (!trigger && !_forceTriggered)
            {
                IsProcessing = false;
                return;
            }
            
            string explosionId = _mineItem.Record<PlaceableDeviceRecord>().Explosion;
            var record = Data.Explosions.GetRecord(explosionId);
            var explosionDescriptor = record.ContentDescriptor as ExplosionDescriptor;
            var explosionParams = record.Parameters;
            // Record damage 40 with a multiplier of 1.25 gives 50; RoundToInt rounds halves to the
            // even integer, so 2.5 becomes 2.
            explosionParams.Damage = Mathf.RoundToInt(explosionParams.Damage * _dmgMult);
            explosionParams.IsPlayerFire = _isPlayerOwner;
            var explosion = SingletonMonoBehaviour<ExplosionFactory>.Instance.CreateExplosion(Position, explosionParams,
                explosionDescriptor.explosion, _entityView.explosionSpot.transform.position + explosionDescriptor.visualExplosionOffset,
                explosionDescriptor.visualExplosionDelay, explosionDescriptor.explosionSoundBank, explosionDescriptor.clearGibsRadiusInPixels);
            // The explosion is inserted next in the turn controller, and the mine then kills
            // itself; the blast's visual spot is the view's explosionSpot plus the descriptor
            // offset.
            _turnController.InsertNext(explosion);
            Kill();
        }
        else
        {
            // Countdown: TurnsToActivation 2 spends two action points lowering it to 0, then
            // activates on the third.
            if (_delayToActivation == 0)
            {
                _mineActivated = true;
                // ProcessActivation clears IsProcessing after 0.15 s, so the turn waits for the
                // activation animation.
                SingletonMonoBehaviour<CoroutineRunner>.Instance.StartCoroutine(ProcessActivation());
                _tickCoroutine = SingletonMonoBehaviour<CoroutineRunner>.Instance.StartCoroutine(ProcessPlayTickSound());
            }
            else
            {
                _delayToActivation--;
                EndTurn();
            }
        }
    }

    /// <summary>
    /// The view is shown only when the cell exists and has been seen.
    /// </summary>
    public override void UpdateVisibility()
    {
        var cell = _mapGrid.GetCell(Position);
        _entityView.UpdateVisibility(cell != null && cell.isSeen);
    }

    private IEnumerator ProcessActivation()
    {
        _entityView.PlayActivationAnimation(_mineActivated);
        yield return new WaitForSeconds(0.15f);
        IsProcessing = false;
    }

    /// <summary>
    /// Loops until FreeResources stops the coroutine, playing the device's tick sound at the mine's
    /// world position every 0.8 s.
    /// </summary>
    private IEnumerator ProcessPlayTickSound()
    {
        while (true)
        {
            var placeableDescriptor = _mineItem.View<PlaceableDeviceDescriptor>();
            var ctx = new SoundContext()
            {
                WorldPos = _mapRenderer.ConvertPosToWorld(Position, Vector2.zero)
            };
            SingletonMonoBehaviour<SoundController>.Instance.PlaySound(ctx, placeableDescriptor.TickSB);
            yield return new WaitForSeconds(0.8f);
        }
    }
}
