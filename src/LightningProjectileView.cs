/*
 * Draws a lightning shot as a chain of LightningRenderer bolts that follow its Ballistic entity
 * across ricochets. Initialize draws the first bolt from the shot's start to where its ray hits a
 * wall. Whenever the ricochet count rises, Update adds a new bolt from the previous endpoint, and
 * each frame it grows the newest bolt by elapsed time over its fly duration. When the entity is
 * gone, dead or has reached its maximum, Update ends every bolt's animation and removes the
 * projectile.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class LightningProjectileView : ProjectileView
    {
        [SerializeField] private List<Sprite> _startSegments;
        [SerializeField] private List<Sprite> _regularSegments1;
        [SerializeField] private List<Sprite> _regularSegments2;
        [SerializeField] private List<Sprite> _regularSegments3;
        [SerializeField] private List<Sprite> _endSegments;
        [SerializeField] private float _delayBetweenFrames = 0.02f;
        [SerializeField] private int _regularSegments1Count = 4;
        [SerializeField] private int _regularSegments2Count = 1;
        [SerializeField] private int _regularSegments3Count = 1;

        /// <summary>
        /// Entity whose Ballistic data Update polls every frame.
        /// </summary>
        [SerializeField] private int _entityId;

        private readonly List<LightningRenderer> _renderers = new List<LightningRenderer>();

        /// <summary>
        /// Endpoint of the newest bolt, in world space and as a cell; the next ricochet bolt starts
        /// from these.
        /// </summary>
        private Vector3 _lastDestination;
        private CellPosition _lastDestinationPos;
        /// <summary>
        /// Ballistic seen in the previous frame; comparing its ricochet count with the current one
        /// detects a new bounce.
        /// </summary>
        private Ballistic _lastBallistic;
        private float _currentFlyDuration;
        /// <summary>
        /// Fraction of the newest bolt drawn so far.
        /// </summary>
        private float _currentProgress;

        public override void Initialize(Vector2 tileSize, Vector3 bulletStartWorldPos, CellPosition shooterPos, int entityId)
        {
            base.Initialize(tileSize, bulletStartWorldPos, shooterPos, entityId);

            // Without a Ballistic, the projectile is left with no bolts.
            if (!_entities.TryGet(entityId, out Ballistic ballistic))
            {
                Debug.LogError("No ballistic entity!");
                return;
            }

            _entityId = entityId;
            _lastDestinationPos = CalculateDestination(ballistic, shooterPos, out var flyDuration, out var destination);
            _currentProgress = 0;
            _currentFlyDuration = flyDuration;
            _lastDestination = destination;
            // Drops bolts from an earlier use before the first one of this shot is drawn.
            _renderers.Clear();

            CreateRender(flyDuration, bulletStartWorldPos, destination);
        }

        protected override void Update()
        {
            if (!_entities.TryGet(_entityId, out Ballistic ballistic) || !_entities.IsAlive(_entityId) || ballistic.ReachedMax)
            {
                foreach (var lightningRenderer in _renderers)
                {
                    lightningRenderer.EndAnimation();
                }

                BulletFactory.Instance.KillBullet(this);
                return;
            }

            if (_lastBallistic.CurrentRicochets < ballistic.CurrentRicochets)
            {
                // Before the next bolt starts, the current one is drawn to full length so no gap
                // is left at the bounce point.
                _renderers[_renderers.Count - 1].UpdateVisuals(1);
                // The next ray is traced from the previous destination cell, and the new bolt
                // starts at the previous world endpoint, so bolts join end to end.
                var destinationCell = CalculateDestination(ballistic, _lastDestinationPos, out var flyDuration, out var destination);
                _lastDestinationPos = destinationCell;
                _currentProgress = 0;
                _currentFlyDuration = flyDuration;
                CreateRender(flyDuration, _lastDestination, destination);
                _lastDestination = destination;
            }

            // Progress grows by elapsed time over fly duration: with a 0.5 second flight and 0.02
            // second frames, it rises 0.04 per frame and reaches 1 after 25 frames; UpdateVisuals
            // clamps anything above 1.
            _currentProgress += Time.deltaTime / _currentFlyDuration;
            _renderers[_renderers.Count - 1].UpdateVisuals(_currentProgress);
            _lastBallistic = ballistic;
        }

        private void CreateRender(float flyDuration, Vector3 startPoint, Vector3 endPoint)
        {
            // Each bolt comes from the factory and shares this view's sprite lists and repeat
            // counts.
            var lightningRenderer = BulletFactory.Instance.GetLightningRenderer();
            lightningRenderer.Initialize(flyDuration, _regularSegments1Count, _regularSegments2Count,
                _regularSegments3Count, _startSegments, _regularSegments1, _regularSegments2, _regularSegments3,
                _endSegments, startPoint, endPoint);
            _renderers.Add(lightningRenderer);
        }
    }
}
