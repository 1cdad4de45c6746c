/*
 * Base behaviour for a creature's visual states. Awake caches the Creature3dView on the same
 * object, Show and Hide only flip a flag, and subclasses choose which of the view's two frame
 * animators their effects use by overriding IsOverlay.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class BaseCreatureVisualState : MonoBehaviour
    {
        [SerializeField] protected Vector3 _visualEffectOffset;
        [SerializeField] protected int _framerate;
        
        protected Creature3dView _creatureView;
        protected bool _isShowed;

        public virtual CreatureVisualState VisualState => CreatureVisualState.None;
        
        protected virtual bool IsOverlay => false;

        /// <summary>
        /// Returns the overlay animator when IsOverlay is true, otherwise the visual-effect
        /// animator. It relies on Awake having already cached _creatureView.
        /// </summary>
        protected FrameAnimator Fx()
        {
            return IsOverlay ? _creatureView.OverlayEffectAnimator : _creatureView.VisualEffectAnimator;
        }

        public virtual void Show()
        {
            _isShowed = true;
        }

        public virtual void Hide()
        {
            _isShowed = false;
        }
        
        protected void Awake()
        {
            _creatureView = GetComponent<Creature3dView>();
        }
        
        /// <summary>
        /// Sets the chosen animator's local position, so the offset is relative to that animator's
        /// parent.
        /// </summary>
        protected void RefreshSpriteTransform(Vector3 position)
        {
            Fx().transform.localPosition = position;
        }
    }
}
