// Stand-in for the Unity engine, written for this project from its callers: colliders, the character
// controller on a flat ground at y = 0, trigger messages, ray casts and navigation. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        /// <summary>The world-space axis-aligned box around the collider.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), hi = -lo;
                for (int corner = 0; corner < 8; corner++)
                {
                    var local = new Vector3((corner & 1) == 0 ? -0.5f : 0.5f, (corner & 2) == 0 ? -0.5f : 0.5f, (corner & 4) == 0 ? -0.5f : 0.5f);
                    Vector3 world = transform.TransformPoint(center + Vector3.Scale(size, local));
                    lo = Vector3.Min(lo, world);
                    hi = Vector3.Max(hi, world);
                }
                return new Bounds((lo + hi) / 2f, hi - lo);
            }
        }
    }

    public class CharacterController : Collider
    {
        [NonSerialized] HashSet<Collider> touching = new HashSet<Collider>();

        public bool isGrounded { get; private set; }

        /// <summary>Moves the object; the ground at y = 0 stops it. Entering or leaving a trigger's
        /// bounds sends OnTriggerEnter or OnTriggerExit to both objects.</summary>
        public void Move(Vector3 motion)
        {
            // Only the plane y = 0 stops the motion, and other colliders are passed through,
            // unlike Unity, which stops or slides the controller along any solid collider.
            Vector3 next = transform.position + motion;
            isGrounded = next.y <= 0f;
            if (isGrounded) next.y = 0f;
            transform.position = next;

            var inside = new HashSet<Collider>(Object.FindObjectsOfType<Collider>()
                .Where(c => c.isTrigger && c.enabled && c.gameObject != gameObject && c.bounds.Contains(next)));
            foreach (Collider trigger in inside.Except(touching).ToList()) Touch(trigger, "OnTriggerEnter");
            foreach (Collider trigger in touching.Except(inside).ToList()) Touch(trigger, "OnTriggerExit");
            touching = inside;
        }

        void Touch(Collider trigger, string message)
        {
            Engine.SendToObject(trigger.gameObject, message, this);
            Engine.SendToObject(gameObject, message, trigger);
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider.transform;
    }

    public struct LayerMask
    {
        int mask;

        public static implicit operator int(LayerMask layerMask) => layerMask.mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { mask = intVal };

        /// <summary>
        /// Only these built-in names are known, so GetMask adds no bit for a user-defined layer,
        /// where Unity would include it.
        /// </summary>
        static readonly string[] builtInLayers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        /// <summary>The bits of the named layers; a name that is not a built-in layer adds none.</summary>
        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(n => Array.IndexOf(builtInLayers, n)).Where(i => i >= 0).Aggregate(0, (m, i) => m | 1 << i);
    }

    public static class Physics
    {
        /// <summary>Every active, enabled collider on a layer of the mask whose bounds the ray enters
        /// within maxDistance.</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            // Each hit holds only its collider, while Unity's hits also carry point, normal and
            // distance.
            Vector3 d = direction.normalized;
            return Object.FindObjectsOfType<Collider>()
                .Where(c => c.enabled && (layerMask & 1 << c.gameObject.layer) != 0)
                .Where(c => Enters(c.bounds, origin, d, out float t) && t <= maxDistance)
                .Select(c => new RaycastHit { collider = c }).ToArray();
        }

        static bool Enters(Bounds box, Vector3 origin, Vector3 d, out float enter)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            float[] o = { origin.x, origin.y, origin.z }, dir = { d.x, d.y, d.z };
            float[] lo = { box.min.x, box.min.y, box.min.z }, hi = { box.max.x, box.max.y, box.max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dir[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) { enter = 0; return false; }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / dir[i], t2 = (hi[i] - o[i]) / dir[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            enter = near;
            return near <= far && near >= 0;
        }
    }
}

namespace UnityEngine.AI
{
    /// <summary>Walks its object straight toward the destination at speed over the flat ground.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float angularSpeed = 120f;
        public bool updateRotation = true;
        [NonSerialized] Vector3 destination;

        public bool hasPath { get; private set; }
        public Vector3 velocity { get; private set; }

        public float remainingDistance
        {
            get
            {
                if (!hasPath) return 0f;
                Vector3 to = destination - transform.position;
                to.y = 0;
                return to.magnitude;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!enabled || !gameObject.activeInHierarchy)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent.");
                return false;
            }
            destination = target;
            hasPath = true;
            return true;
        }

        public void ResetPath()
        {
            hasPath = false;
            velocity = Vector3.zero;
        }

        internal void Move(float deltaTime)
        {
            if (!hasPath || deltaTime <= 0f)
            {
                velocity = Vector3.zero;
                return;
            }
            // The agent never turns: angularSpeed and updateRotation are not read here, whereas
            // Unity rotates the object along its path.
            Vector3 from = transform.position;
            float distance = remainingDistance, step = speed * deltaTime;
            Vector3 next = new Vector3(destination.x, from.y, destination.z);
            if (distance > step) next = from + (next - from) / distance * step;
            else hasPath = false;
            velocity = (next - from) / deltaTime;
            transform.position = next;
        }
    }

    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>The ground at y = 0 is all walkable: the nearest point is straight below or above.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0f, sourcePosition.z) };
            return Math.Abs(sourcePosition.y) <= maxDistance;
        }
    }
}
