// Stand-in for the engine's (Unity's) physics: axis-aligned box colliders, bodies moved by their
// velocity and stopped by solid colliders (no gravity), ray and sphere queries, and trigger messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A shape that blocks bodies or, as a trigger, reports what enters and leaves it.</summary>
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>The world box: its lowest and highest corners.</summary>
        internal abstract (Vector3 min, Vector3 max) Box();

        /// <summary>The body on this object or the nearest parent.</summary>
        internal Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }

    /// <summary>An axis-aligned box; rotation and scale are ignored.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1, 1, 1);

        internal override (Vector3 min, Vector3 max) Box()
        {
            Vector3 middle = transform.position + center;
            return (middle - size / 2, middle + size / 2);
        }
    }

    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange,
    }

    /// <summary>A body that moves by its velocity each frame unless kinematic; its mass is one.</summary>
    public class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
        public bool isKinematic { get; set; }

        /// <summary>Pushes the body away from the point, weaker with distance, none past the radius.</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            Vector3 away = transform.position - explosionPosition;
            if (away.magnitude <= explosionRadius)
            {
                Vector3 direction = (away.normalized + Vector3.up * upwardsModifier).normalized;
                linearVelocity += direction * explosionForce * (1 - away.magnitude / explosionRadius);
            }
        }
    }

    /// <summary>What a ray hit.</summary>
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    /// <summary>Queries over the colliders of the scene, and the physics step of each frame.</summary>
    public static class Physics
    {
        static readonly Dictionary<(int, int), (Collider, Collider)> touching = new Dictionary<(int, int), (Collider, Collider)>();

        static List<Collider> Colliders() =>
            Engine.SceneObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<Collider>()).Where(c => c.enabled).ToList();

        static bool InMask(Collider c, int layerMask) => (layerMask & (1 << c.gameObject.layer)) != 0;

        /// <summary>The nearest box within the distance and mask; a box the ray starts inside is not hit.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            direction = direction.normalized;
            float nearest = float.MaxValue;
            foreach (Collider c in Colliders().Where(c => InMask(c, layerMask)))
            {
                (Vector3 min, Vector3 max) = c.Box();
                float enter = 0, exit = float.MaxValue;
                bool inside = true;
                for (int axis = 0; axis < 3; axis++)
                {
                    inside &= origin[axis] > min[axis] && origin[axis] < max[axis];
                    if (Math.Abs(direction[axis]) < 1e-6f)
                    {
                        if (origin[axis] < min[axis] || origin[axis] > max[axis])
                        {
                            exit = -1;
                        }
                        continue;
                    }
                    float t1 = (min[axis] - origin[axis]) / direction[axis];
                    float t2 = (max[axis] - origin[axis]) / direction[axis];
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (!inside && enter <= exit && enter <= maxDistance && enter < nearest)
                {
                    nearest = enter;
                    hitInfo = new RaycastHit { collider = c };
                }
            }
            return hitInfo.collider != null;
        }

        public static bool CheckSphere(Vector3 position, float radius) => CheckSphere(position, radius, ~0);

        public static bool CheckSphere(Vector3 position, float radius, int layerMask) =>
            Colliders().Any(c => InMask(c, layerMask) && Distance(c, position) < radius);

        static float Distance(Collider c, Vector3 point)
        {
            (Vector3 min, Vector3 max) = c.Box();
            Vector3 offset = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                offset[axis] = Math.Max(min[axis] - point[axis], Math.Max(0, point[axis] - max[axis]));
            }
            return offset.magnitude;
        }

        static bool Overlap(Collider a, Collider b)
        {
            (Vector3 aMin, Vector3 aMax) = a.Box();
            (Vector3 bMin, Vector3 bMax) = b.Box();
            for (int axis = 0; axis < 3; axis++)
            {
                if (aMin[axis] >= bMax[axis] || bMin[axis] >= aMax[axis])
                {
                    return false;
                }
            }
            return true;
        }

        internal static void Reset() => touching.Clear();

        /// <summary>Moves the bodies, then sends the trigger messages of what began or stopped overlapping.</summary>
        internal static void Step()
        {
            List<Collider> colliders = Colliders();
            foreach (Rigidbody body in Engine.SceneObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<Rigidbody>()).ToList())
            {
                if (!body.isKinematic)
                {
                    Move(body, colliders);
                }
            }

            var now = new Dictionary<(int, int), (Collider, Collider)>();
            foreach (Collider a in colliders.Where(c => c.attachedRigidbody != null))
            {
                foreach (Collider b in colliders)
                {
                    if (a != b && a.attachedRigidbody != b.attachedRigidbody && (a.isTrigger || b.isTrigger) && Overlap(a, b))
                    {
                        now[(Math.Min(a.id, b.id), Math.Max(a.id, b.id))] = (a, b);
                    }
                }
            }
            foreach (var pair in now.Where(p => !touching.ContainsKey(p.Key)).ToList())
            {
                Tell(pair.Value, "OnTriggerEnter");
            }
            // A pair is left only when both colliders are still there and enabled; one that vanished says nothing.
            foreach (var pair in touching.Where(p => !now.ContainsKey(p.Key) && colliders.Contains(p.Value.Item1) && colliders.Contains(p.Value.Item2)).ToList())
            {
                Tell(pair.Value, "OnTriggerExit");
            }
            touching.Clear();
            foreach (var pair in now)
            {
                touching.Add(pair.Key, pair.Value);
            }
        }

        static void Move(Rigidbody body, List<Collider> colliders)
        {
            List<Collider> own = body.gameObject.components.OfType<Collider>().Where(c => c.enabled && !c.isTrigger).ToList();
            List<GameObject> hierarchy = body.gameObject.Tree().ToList();
            List<Collider> solid = colliders.Where(c => !c.isTrigger && !hierarchy.Contains(c.gameObject)).ToList();
            for (int axis = 0; axis < 3; axis++)
            {
                Vector3 step = Vector3.zero;
                step[axis] = body.linearVelocity[axis] * Time.deltaTime;
                if (step[axis] == 0)
                {
                    continue;
                }
                body.transform.position += step;
                if (own.Any(c => solid.Any(s => Overlap(c, s))))
                {
                    body.transform.position -= step;
                }
            }
        }

        static void Tell((Collider, Collider) pair, string message)
        {
            Send(pair.Item1, pair.Item2, message);
            Send(pair.Item2, pair.Item1, message);
        }

        /// <summary>To the scripts on the collider's object and, where different, on its body's object.</summary>
        static void Send(Collider to, Collider other, string message)
        {
            var targets = new List<GameObject> { to.gameObject };
            Rigidbody body = to.attachedRigidbody;
            if (body != null && body.gameObject != to.gameObject)
            {
                targets.Add(body.gameObject);
            }
            foreach (MonoBehaviour mb in targets.SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList())
            {
                Engine.Send(mb, message, other);
            }
        }
    }
}
