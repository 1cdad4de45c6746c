// Stand-in for the engine's 2D physics: box colliders answer ray and point queries; nothing is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }

        /// <summary>World-space box of the collider; false when it has no extent.</summary>
        internal virtual bool GetWorldBox(out Vector2 min, out Vector2 max)
        {
            // Only BoxCollider2D overrides this, so every other kind of collider is skipped by the
            // ray and point queries, unlike Unity, which tests every collider shape.
            min = max = Vector2.zero;
            return false;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override bool GetWorldBox(out Vector2 min, out Vector2 max)
        {
            Vector3 scale = transform.lossyScale;
            // Rotation is ignored, so the box stays axis-aligned; in Unity a box collider turns
            // with its transform.
            var half = new Vector2(Math.Abs(size.x * scale.x) / 2f, Math.Abs(size.y * scale.y) / 2f);
            var center = (Vector2)transform.position + new Vector2(offset.x * scale.x, offset.y * scale.y);
            min = center - half;
            max = center + half;
            return true;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Vector2 point { get; set; }
        public float distance { get; set; }
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;

        public ContactFilter2D NoFilter()
        {
            useTriggers = true;
            return this;
        }
    }

    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            List<RaycastHit2D> hits = Cast(origin, direction, float.PositiveInfinity);
            return hits.Count > 0 ? hits[0] : default;
        }

        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, List<RaycastHit2D> results, float distance)
        {
            // The contact filter is ignored, so layers, depth and triggers are not filtered,
            // unlike Unity, which applies them to the results.
            results.Clear();
            results.AddRange(Cast(origin, direction, distance));
            return results.Count;
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
        {
            return Cast(origin, direction, float.PositiveInfinity).ToArray();
        }

        /// <summary>Enabled colliders crossed by the ray, nearest first; a zero direction asks which contain the origin.</summary>
        private static List<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 dir = direction.sqrMagnitude > 0f ? direction.normalized : Vector2.zero;
            foreach (Collider2D collider in Object.FindObjectsOfType<Collider2D>())
            {
                if (!collider.isActiveAndEnabled || !collider.GetWorldBox(out Vector2 min, out Vector2 max))
                    continue;
                if (Enter(origin.x, dir.x, min.x, max.x, out float nearX, out float farX)
                    && Enter(origin.y, dir.y, min.y, max.y, out float nearY, out float farY))
                {
                    float near = Math.Max(0f, Math.Max(nearX, nearY));
                    if (near <= Math.Min(farX, farY) && near <= distance)
                        hits.Add(new RaycastHit2D { collider = collider, point = origin + dir * near, distance = near });
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        /// <summary>Distances along one axis between which the ray is inside the slab [min, max].</summary>
        private static bool Enter(float origin, float dir, float min, float max, out float near, out float far)
        {
            if (dir == 0f)
            {
                near = float.NegativeInfinity;
                far = float.PositiveInfinity;
                return origin >= min && origin <= max;
            }
            float t1 = (min - origin) / dir;
            float t2 = (max - origin) / dir;
            near = Math.Min(t1, t2);
            far = Math.Max(t1, t2);
            return true;
        }
    }
}
