/*
 * Base for behaviours placed beside a MapObstacle. The obstacle collects them, initializes each,
 * and calls these virtual hooks for rendering, visual refresh, highlight and health changes; the
 * base versions do nothing. By default a component counts as interactable and does not make attack
 * its primary action.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class MapObstacleComponent : MonoBehaviour, IWrapTypeOnSave
    {
        public virtual bool IsInteractable
        {
            get
            {
                return true;
            }
        }

        public virtual bool AttackAsPrimaryAction
        {
            get
            {
                return false;
            }
        }

        public MapObstacle MapObstacle
        {
            get
            {
                return this._mapObstacle;
            }
        }

        /// <summary>
        /// Initialize is the full setup path, while SetObstacle only links the owner, as the editor
        /// setup does.
        /// </summary>
        public virtual void Initialize(MapObstacle mapObstacle)
        {
            this._mapObstacle = mapObstacle;
        }

        public virtual void SetObstacle(MapObstacle mapObstacle)
        {
            this._mapObstacle = mapObstacle;
        }

        public virtual void SetRendering(bool isRendering) 
        { 
        }

        public virtual void RefreshVisual() 
        {

        }

        public virtual void DoInteraction()
        {
        }

        public virtual void OnMapObstacleDestroyed()
        {
        }

        public virtual void OnMapObstacleHealthChanged(float delay)
        {
        }

        public virtual void Highlight(bool val)
        {
        }

        public virtual void SetOutlineBorder(bool val)
        {
        }

        protected MapObstacle _mapObstacle;
    }
}
