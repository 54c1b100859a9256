// Stand-in for Unity's 2D physics, trigger-only: Collider2D, CircleCollider2D, ContactFilter2D, LayerMask and
// Physics2D (layer collision matrix and overlap queries). At each fixed step EngineLoop runs a trigger pass:
// each pair of enabled colliders on active objects, at least one a trigger, on layers not ignored, that
// overlap gets OnTriggerEnter2D on the first step, OnTriggerStay2D after, and OnTriggerExit2D when they part
// or one is disabled, deactivated or destroyed. The messages go to the MonoBehaviours on each collider's own
// GameObject (also disabled ones, as in Unity). Unity reports triggers only when one of the two has a
// Rigidbody2D; this stand-in does not require one (the scene adds none). Colliders on the same object, or on
// an object and its ancestor (one body in Unity), don't touch.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Every overlap test here treats a collider as a circle of WorldRadius around WorldCenter. A
    /// Collider2D that does not override WorldRadius has radius 0 and acts as a single point,
    /// unlike Unity, where each collider shape keeps its own outline. Simulate keeps the previous
    /// step's pairs in _contacts, ordered by instance id so each pair has one key, and compares
    /// them with the new set to choose enter, stay or exit.
    /// </summary>
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        internal Vector2 WorldCenter => transform.TransformPoint(offset);

        internal virtual float WorldRadius => 0f;

        internal bool IsLive => !Destroyed && EnabledValue && gameObject.activeInHierarchy;

        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            int count = 0;
            foreach (Collider2D other in Physics2D.LiveColliders())
            {
                if (count == results.Length)
                    break;
                if (other != this && (contactFilter.useTriggers || !other.isTrigger)
                    && (!contactFilter.useLayerMask || (contactFilter.layerMask.value & (1 << other.gameObject.layer)) != 0)
                    && Physics2D.Overlap(this, other))
                    results[count++] = other;
            }

            return count;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override float WorldRadius
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
            }
        }
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;

        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        private static readonly bool[,] Ignored = new bool[32, 32];
        private static HashSet<(Collider2D, Collider2D)> _contacts = new HashSet<(Collider2D, Collider2D)>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            Ignored[layer1, layer2] = ignore;
            Ignored[layer2, layer1] = ignore;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            var found = new List<Collider2D>();
            foreach (Collider2D collider in LiveColliders())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) != 0
                    && (collider.WorldCenter - point).sqrMagnitude < Square(radius + collider.WorldRadius))
                    found.Add(collider);
            }

            return found.ToArray();
        }

        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results,
            int layerMask = DefaultRaycastLayers)
        {
            int count = 0;
            Quaternion toBox = Quaternion.AngleAxis(-angle, Vector3.forward);
            foreach (Collider2D collider in LiveColliders())
            {
                if (count == results.Length || (layerMask & (1 << collider.gameObject.layer)) == 0)
                    continue;
                Vector2 local = toBox * (Vector3)(collider.WorldCenter - point);
                var nearest = new Vector2(Mathf.Clamp(local.x, -size.x / 2f, size.x / 2f),
                    Mathf.Clamp(local.y, -size.y / 2f, size.y / 2f));
                if ((local - nearest).sqrMagnitude < Square(collider.WorldRadius))
                    results[count++] = collider;
            }

            return count;
        }

        private static float Square(float f) => f * f;

        internal static List<Collider2D> LiveColliders()
        {
            var colliders = new List<Collider2D>();
            foreach (GameObject go in EngineLoop.Objects)
            {
                if (!go.Destroyed && go.activeInHierarchy)
                {
                    foreach (Component component in go.Components)
                    {
                        if (component is Collider2D collider && collider.IsLive)
                            colliders.Add(collider);
                    }
                }
            }

            return colliders;
        }

        internal static bool Overlap(Collider2D a, Collider2D b)
        {
            return (a.WorldCenter - b.WorldCenter).sqrMagnitude < Square(a.WorldRadius + b.WorldRadius);
        }

        private static bool OneBody(Transform a, Transform b)
        {
            for (Transform t = a; t != null; t = t.parent)
            {
                if (t == b)
                    return true;
            }

            for (Transform t = b.parent; t != null; t = t.parent)
            {
                if (t == a)
                    return true;
            }

            return false;
        }

        // The trigger pass of one fixed step.
        internal static void Simulate()
        {
            List<Collider2D> colliders = LiveColliders();
            var contacts = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if ((a.isTrigger || b.isTrigger) && !Ignored[a.gameObject.layer, b.gameObject.layer]
                        && !OneBody(a.transform, b.transform) && Overlap(a, b))
                        contacts.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
                }
            }

            HashSet<(Collider2D, Collider2D)> previous = _contacts;
            _contacts = contacts;
            foreach ((Collider2D a, Collider2D b) in contacts)
            {
                string message = previous.Contains((a, b)) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                Send(a, b, message);
                Send(b, a, message);
            }

            foreach ((Collider2D a, Collider2D b) in previous)
            {
                if (!contacts.Contains((a, b)))
                {
                    Send(a, b, "OnTriggerExit2D");
                    Send(b, a, "OnTriggerExit2D");
                }
            }
        }

        private static void Send(Collider2D target, Collider2D other, string message)
        {
            if (target.Destroyed || !target.gameObject.activeInHierarchy)
                return;
            foreach (Component component in target.gameObject.Components.ToArray())
            {
                if (component is MonoBehaviour behaviour && !behaviour.Destroyed)
                    EngineLoop.SendMessage(behaviour, message, other);
            }
        }

        internal static void Clear()
        {
            _contacts.Clear();
            System.Array.Clear(Ignored, 0, Ignored.Length);
        }
    }
}
