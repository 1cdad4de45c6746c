/*
 * Draws one straight lightning bolt as a row of pooled LightingSegment sprites spaced evenly
 * between two points. Initialize lays the segments out hidden and transparent, sets the frame
 * delay from the fly duration and starts the start animation. That animation flickers the first
 * segment through the start sprites, then keeps re-randomizing every segment with the first
 * regular set. UpdateVisuals fades segments in from start to end as progress grows. EndAnimation
 * replaces the start animation with a closing sequence that ends by returning the renderer to the
 * factory, and OnDisable hands every segment back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class LightningRenderer : MonoBehaviour
    {
        [Inject] private MapRenderer _mapRenderer;
        [Inject] private MapGrid _mapGrid;

        /// <summary>
        /// Segments run in order from the start point to the end point: index 0 sits at the start
        /// and the last index at the end.
        /// </summary>
        private List<LightingSegment> _segments = new List<LightingSegment>();
        private Coroutine _startAnimationCoroutine;

        private float _delayBetweenFrames;
        private List<Sprite> _startSegments;
        private List<Sprite> _regularSegments1;
        private List<Sprite> _regularSegments2;
        private List<Sprite> _regularSegments3;
        private List<Sprite> _endSegments;
        private int _regularSegments1Count = 4;
        private int _regularSegments2Count = 1;
        private int _regularSegments3Count = 1;

        /// <summary>
        /// Becomes true once the start sprites have played and the first regular frame has been
        /// drawn.
        /// </summary>
        public bool IsFullyRendered { get; private set; }

        /// <summary>
        /// Returns every segment to the factory and empties the list, so a reused renderer does not
        /// keep segments from its previous bolt.
        /// </summary>
        private void OnDisable()
        {
            foreach (var lightingSegment in _segments)
            {
                lightingSegment.SpriteRenderer.enabled = false;
                BulletFactory.Instance.ReturnLightingSegment(lightingSegment);
            }
            
            _segments.Clear();
        }

        public void Initialize(float flyDuration, int regularSegments1Count, int regularSegments2Count, int regularSegments3Count, List<Sprite> startSegments,
            List<Sprite> regularSegments1, List<Sprite> regularSegments2, List<Sprite> regularSegments3, List<Sprite> endSegments, Vector3 startPos, Vector3 endPos)
        {
            IsFullyRendered = false;
            _regularSegments1Count = regularSegments1Count;
            _regularSegments2Count = regularSegments2Count;
            _regularSegments3Count = regularSegments3Count;
            _startSegments = startSegments;
            _regularSegments1 = regularSegments1;
            _regularSegments2 = regularSegments2;
            _regularSegments3 = regularSegments3;
            _endSegments = endSegments;
            
            _segments.Clear();
            // Segments are about 0.28 units wide and the count is rounded up: a distance of 1.0
            // gives 4 segments, centered at fractions 0.125, 0.375, 0.625 and 0.875 of the way.
            var distance = Vector2.Distance(startPos, endPos);
            var widthOfSegment = 0.28f;
            var numberOfChunks = Mathf.CeilToInt(distance / widthOfSegment);
            var delta = 1f / numberOfChunks;
            var delta2 = delta * 0.5f;

            for (int i = 0; i < numberOfChunks; i++)
            {
                var lightingSegment = BulletFactory.Instance.GetLightingSegment();
                var position = Vector3.Lerp(startPos, endPos, delta2);
                lightingSegment.transform.position = position;
                // LookRotation with forward as the view axis turns each segment's local up toward
                // the start point, aligning it with the bolt.
                lightingSegment.transform.rotation = Quaternion.LookRotation(Vector3.forward, startPos - endPos);
                delta2 += delta;
                
                _segments.Add(lightingSegment);
                // Segments start hidden and, after the next loop, fully transparent; the
                // coroutines enable them by visibility and UpdateVisuals raises their alpha.
                lightingSegment.SpriteRenderer.enabled = false;
            }
            
            foreach (var lightingSegment in _segments)
            {
                lightingSegment.SpriteRenderer.color = lightingSegment.SpriteRenderer.color.WithA(0);
            }
            
            // The flight time is spread over one initial wait plus every animation frame: a 0.6
            // second flight with 2 start sprites, counts of 4, 1 and 1, and 3 end sprites gives 12
            // frames of 0.05 seconds each.
            var totalSegmentsCount = 1 + _startSegments.Count + _regularSegments1Count + _regularSegments2Count + _regularSegments3Count + _endSegments.Count;
            _delayBetweenFrames = flyDuration / totalSegmentsCount;
            _startAnimationCoroutine = StartCoroutine(ProcessStartAnimation());
        }

        public void UpdateVisuals(float progress)
        {
            // A disabled or inactive renderer ignores progress.
            if (!enabled || !gameObject.activeSelf)
            {
                return;
            }

            // Finds the segment now being revealed and how far it is in: with 4 segments and
            // progress 0.6, each slot is 0.25, the index is 2 and that segment reaches alpha 0.4,
            // while segments 0 and 1 become opaque.
            progress = Mathf.Clamp01(progress);
            var singleSeconds = 1f / _segments.Count;
            var activeSegmentIndex = (int)(progress / singleSeconds);
            // At progress 1 the index would equal the count, so it is clamped to the last segment;
            // the next step forces its fraction to 1 because the remainder would be 0.
            activeSegmentIndex = Mathf.Clamp(activeSegmentIndex, 0, _segments.Count - 1);
            var segment = _segments[activeSegmentIndex];
            var smoothProgress = progress % singleSeconds / singleSeconds;
            smoothProgress = progress >= 1 ? 1 : smoothProgress;
            // Alpha only rises here, so a smaller progress value never fades a segment back out.
            segment.SpriteRenderer.color = segment.SpriteRenderer.color.WithA(Mathf.Max(segment.SpriteRenderer.color.a, smoothProgress));
            
            for (int i = 0; i < activeSegmentIndex; i++)
            {
                var segment2 = _segments[i];
                segment2.SpriteRenderer.color = segment2.SpriteRenderer.color.WithA(1);
            }
        }

        public void EndAnimation()
        {
            // Stopping the endless start loop first keeps it from overwriting the closing sprites.
            StopCoroutine(_startAnimationCoroutine);
            StartCoroutine(ProcessEndAnimation());
        }

        private IEnumerator ProcessStartAnimation()
        {
            // This first wait matches the extra frame counted in Initialize's delay.
            yield return new WaitForSeconds(_delayBetweenFrames);

            foreach (var sprite in _startSegments)
            {
                // Only the first segment shows the start sprites, and it is enabled only if its
                // position is visible.
                _segments[0].Initialize(sprite);
                _segments[0].SpriteRenderer.enabled = VisibilitySystem.IsVisible(_mapGrid, _mapRenderer, _segments[0].transform.position);
                yield return new WaitForSeconds(_delayBetweenFrames);
            }

            // Runs until EndAnimation stops it or the object is disabled.
            while (true)
            {
                RandomizeAllSegments(_regularSegments1);
                IsFullyRendered = true;
                yield return new WaitForSeconds(_delayBetweenFrames);
            }
        }

        private IEnumerator ProcessEndAnimation()
        {
            for (var i = 0; i < _regularSegments2Count; i++)
            {
                RandomizeAllSegments(_regularSegments2);
                yield return new WaitForSeconds(_delayBetweenFrames);
            }

            for (var i = 0; i < _regularSegments3Count; i++)
            {
                RandomizeAllSegments(_regularSegments3);
                yield return new WaitForSeconds(_delayBetweenFrames);
            }

            // Hides every segment, then shows only the last one, if visible, so the end sprites
            // play at the bolt's endpoint.
            foreach (var lightingSegment in _segments)
            {
                lightingSegment.SpriteRenderer.enabled = false;
            }

            _segments[_segments.Count - 1].SpriteRenderer.enabled = VisibilitySystem.IsVisible(_mapGrid, _mapRenderer, _segments[_segments.Count - 1].transform.position);

            foreach (var sprite in _endSegments)
            {
                _segments[_segments.Count - 1].Initialize(sprite);
                yield return new WaitForSeconds(_delayBetweenFrames);
            }

            // Hands the renderer back to the factory after the last end frame.
            BulletFactory.Instance.ReturnLightningRenderer(this);
        }

        private void RandomizeAllSegments(List<Sprite> sprites)
        {
            foreach (var lightingSegment in _segments)
            {
                // Visibility is rechecked on every frame, so segments appear or hide as the map's
                // seen cells change.
                lightingSegment.SpriteRenderer.enabled = VisibilitySystem.IsVisible(_mapGrid, _mapRenderer, lightingSegment.transform.position);
                lightingSegment.Initialize(sprites[Random.Range(0, sprites.Count)]);
            }
        }
    }
}
