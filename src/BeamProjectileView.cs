/*
 * Shows a projectile as a beam that spans from the muzzle to the shot's destination at once,
 * instead of a moving bullet. Initialize computes the destination and flight time from the
 * entity's Ballistic and hands them to a child Beam. Update returns the view to BulletFactory once
 * that beam reports it has expired.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace MELLAFEN
{
    public class BeamProjectileView : ProjectileView
    { 
        [SerializeField] private Beam _beam;
        /// <summary>
        /// Extra time, in seconds, that the beam stays on after the computed flight time.
        /// </summary>
        [SerializeField] private float _duration;
        
        public override void Initialize(Vector2 tileSize, Vector3 bulletStartWorldPos, CellPosition shooterPos, int entityId)
        {
            base.Initialize(tileSize, bulletStartWorldPos, shooterPos, entityId);
            if (!_entities.TryGet<Ballistic>(entityId, out var ballistic))
            {
                Debug.LogError("No ballistic found!");
                // With no ballistic the beam is never initialized, and the view simply returns.
                return;
            }

            CalculateDestination(ballistic, shooterPos, out var flyDuration, out var destination);
            // The beam lasts for the flight time plus the configured _duration, with no self-destroy.
            _beam.Initialize(bulletStartWorldPos, destination, flyDuration + _duration, false);
        }

        protected override void Update()
        {
            // The Beam is created without self-destroy, so this check is what ends the projectile.
            // base.Update still runs in the same frame after KillBullet.
            if (_beam.IsExpired)
                SingletonMonoBehaviour<BulletFactory>.Instance.KillBullet(this);
                
            base.Update();
        }
    }
}
