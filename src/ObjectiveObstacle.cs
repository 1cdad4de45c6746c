/*
 * Reports a map obstacle's destruction to the raid win condition at most once. Both the destroy
 * callback and the health-change callback check the ObstacleHealth on the same object. The first
 * time health is zero or below, they set a saved flag and pass the obstacle's name.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class ObjectiveObstacle : MapObstacleComponent
    {
        [Inject(false)]
        private readonly RaidMetadata _raidMetadata;

        [SerializeField] 
        private string _objectiveId;
        
        /// <summary>
        /// Saved, so a reloaded objective that was already counted is not reported again.
        /// </summary>
        [Save]
        private bool _objectiveCounted;

        private ObstacleHealth _obstacleHealth;

        public bool IsDestroyed => _objectiveCounted;

        public string ObjectiveId => _objectiveId;

        public override bool IsInteractable => false;

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            // Needs an ObstacleHealth on the same GameObject, since both callbacks read it.
            _obstacleHealth = GetComponent<ObstacleHealth>();
        }

        public override void OnMapObstacleDestroyed()
        {
            base.OnMapObstacleDestroyed();
            // The flag check keeps the destroy and health-change paths from both counting the same
            // obstacle.
            if (!_objectiveCounted && _obstacleHealth.Health <= 0)
            {
                _objectiveCounted = true;
                _raidMetadata.WinCondition.ProcessObstacleDestroyed(_mapObstacle.name);
            }
        }

        public override void OnMapObstacleHealthChanged(float delay)
        {
            base.OnMapObstacleHealthChanged(delay);
            if (!_objectiveCounted && _obstacleHealth.Health <= 0)
            {
                _objectiveCounted = true;
                _raidMetadata.WinCondition.ProcessObstacleDestroyed(_mapObstacle.name);
            }
        }
    }
}
