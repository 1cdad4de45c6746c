using UnityEngine;
using UnityEngine.Serialization;

namespace MELLAFEN
{
    /// <summary>
    /// Shows a shot as a Beam from muzzle to destination and returns itself to the factory once the
    /// beam expires.
    /// </summary>
    public class BeamProjectileView : ProjectileView
    { 
        [SerializeField] private Beam _beam;
        [SerializeField] private float _duration;
        
        public override void Initialize(Vector2 tileSize, Vector3 bulletStartWorldPos, CellPosition shooterPos, int entityId)
        {
            base.Initialize(tileSize, bulletStartWorldPos, shooterPos, entityId);
            if (!_entities.TryGet<Ballistic>(entityId, out var ballistiс))
            {
                Debug.LogError("No ballistic found!");
                return;
            }

            CaculateDestination(ballistiс, shooterPos, out var flyDuration, out var destination);
            // The beam is given a fixed 10 s duration here and no self-destroy; the _duration
            // field and flyDuration are not used.
            _beam.Initialize(bulletStartWorldPos, destination, 10f, false);
        }

        protected override void Update()
        {
            if (_beam.IsExpired)
                SingletonMonoBehaviour<BulletFactory>.Instance.KillBullet(this);
                
            base.Update();
        }
    }
}
