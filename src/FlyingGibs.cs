/*
 * Animates one gib flying from a start point to an end point: a shadow sprite slides straight
 * between them while the visible sprite follows a height curve picked by direction. GibsController
 * calls Initialize to set the path, sprites and a random duration. Update then advances on a
 * Timer, and once the duration has elapsed it snaps both parts to the end and passes this object
 * to the controller through BakeAndReleaseGibs. OnDisable clears the descriptor and both sprites,
 * so a disabled instance holds none of them.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class FlyingGibs : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer _flyingPart;
        
        [SerializeField]
        private SpriteRenderer _shadowPart;

        [SerializeField]
        private AnimationCurve _rightCurve;
        
        [SerializeField]
        private AnimationCurve _downCurve;
        
        [SerializeField]
        private AnimationCurve _upCurve;
        
        [SerializeField]
        private AnimationCurve _rightDownCurve;
        
        [SerializeField]
        private AnimationCurve _rightUpCurve;

        [SerializeField]
        private FrameAnimator _frameAnimator;

        [SerializeField]
        private FrameAnimator _shadowFrameAnimator;
        
        private GibsController _gibsController;
        private Vector3 _start;
        private Vector3 _end;
        private Direction _dir;
        private Timer _flyTimer = new Timer();
        private float _duration;
        private float _tileHeight;


        public SpriteRenderer FlyingPartRenderer => _flyingPart;
        public SpriteRenderer ShadowRenderer => _shadowPart;
        public Vector3 FinalPosition => _end;

        public GibsDescriptor Desc
        {
            get;
            private set;
        }

        public void Initialize(GibsController gibsController, Vector3 start, Vector3 end, Direction dir, float tileHeight, GibsDescriptor gibsDescriptor)
        {
            _gibsController = gibsController;
            Desc = gibsDescriptor;

            // The float overload of Random.Range includes both ends, so the duration can equal
            // either bound of FlyDurationRange.
            _duration = Random.Range(Desc.FlyDurationRange.x, Desc.FlyDurationRange.y);
            _start = start;
            _end = end;
            _dir = dir;
            _tileHeight = tileHeight;
            
            _shadowPart.transform.position = _start;
            _flyingPart.transform.position = _start;
            // An animator runs only when there is more than one frame; with exactly one, the
            // sprite is assigned directly, and an empty array throws at index 0.
            _frameAnimator.enabled = Desc.NormalSprites.Length > 1;
            _shadowFrameAnimator.enabled = Desc.ShadowSprites.Length > 1;
            // The integer overload excludes the maximum, hence the +1 so AnimationFramerateMax can
            // be drawn; both animators share the value so body and shadow frames stay in step.
            int framerate = Random.Range(Desc.AnimationFramerateMin, Desc.AnimationFramerateMax + 1);
            if (_frameAnimator.enabled)
            {
                _frameAnimator.SetSprites(Desc.NormalSprites);
                _frameAnimator.SetFramerate(framerate);
                _frameAnimator.Play();
            }
            else
            {
                _flyingPart.sprite = Desc.NormalSprites[0];
            }
            
            if (_shadowFrameAnimator.enabled)
            {
                _shadowFrameAnimator.SetSprites(Desc.ShadowSprites);
                _shadowFrameAnimator.SetFramerate(framerate);
                _shadowFrameAnimator.Play();
            }
            else
            {
                _shadowPart.sprite = Desc.ShadowSprites[0];
            }
            // In flight the body draws at order 2, above the shadow at -3; on landing the body
            // drops to -2 and stays above the shadow.
            _flyingPart.sortingOrder = 2;
            _shadowPart.sortingOrder = -3;
            _flyTimer.Start();
        }

        private void OnDisable()
        {
            Desc = null;
            ShadowRenderer.sprite = null;
            FlyingPartRenderer.sprite = null;
        }
        
        private void Update()
        {
            // Normalized progress, so 0.3 s into a 0.6 s flight gives 0.5.
            var time = _flyTimer.Time / _duration;
            if (_flyTimer.Time <= _duration)
            {
                _shadowPart.transform.position = Vector3.Lerp(_start, _end, time);
                var pos = Vector3.Lerp(_start, _end, time);
                switch (_dir)
                {
                    case Direction.Left:
                    case Direction.Right:
                        // Left and right flights measure height from the end's y plus a share of
                        // one tile; LerpUnclamped lets curve values above 1 rise past a full tile,
                        // so with curve 0.5 and tileHeight 1 the body is half a tile above end.y.
                        pos.y = _end.y + Mathf.LerpUnclamped(0, _tileHeight, _rightCurve.Evaluate(time));
                        break;
                    case Direction.LeftDown:
                    case Direction.RightDown:
                        // Other directions blend from start y to end y using 1 minus the curve, so
                        // a curve value of 1 keeps the body at start height and 0 puts it at end
                        // height.
                        pos.y = Mathf.LerpUnclamped(_start.y, _end.y, 1f - _rightDownCurve.Evaluate(time));
                        break;
                    case Direction.Down:
                        pos.y = Mathf.LerpUnclamped(_start.y, _end.y, 1f - _downCurve.Evaluate(time));
                        break;
                    case Direction.Up:
                        pos.y = Mathf.LerpUnclamped(_start.y, _end.y, 1f - _upCurve.Evaluate(time));
                        break;
                    case Direction.LeftUp:
                    case Direction.RightUp:
                        pos.y = Mathf.LerpUnclamped(_start.y, _end.y, 1f - _rightUpCurve.Evaluate(time));
                        break;
                }

                _flyingPart.transform.position = pos;
            }
            else
            {
                _flyingPart.sortingOrder = -2;
                _shadowPart.sortingOrder = -3;
                // Both parts are placed and re-sorted before the handover, so the controller
                // receives the gib in its landed state.
                _shadowPart.transform.position = _end;
                _flyingPart.transform.position = _end;
                _gibsController.BakeAndReleaseGibs(this);
            }
        }
    }
}
