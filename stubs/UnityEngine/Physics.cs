// Stand-in for UnityEngine (Unity 3.5/4.0): plain box physics (colliders as world boxes, CharacterController, Physics queries,
// rigidbodies that fall, fly and stop at those boxes with the collision and trigger messages) and the joint holders; see README.md.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// All shapes are handled as axis-aligned world boxes: spheres, capsules, meshes and
    /// controllers become the box around them. Contacts, casts and overlaps can therefore land on
    /// corners where Unity's real shapes would leave a gap. Controllers and rigidbodies move one
    /// axis at a time and stop flat against faces, unlike Unity. Nothing bounces, slides along a
    /// slope, turns or pushes what it hits.
    /// </summary>
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    [Flags] public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }
    public enum ConfigurableJointMotion { Locked = 0, Limited = 1, Free = 2 }

    public class PhysicMaterial : Object { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger;
        public PhysicMaterial material { get; set; }
        internal readonly HashSet<Collider> ignored = new HashSet<Collider>(ReferenceEqualityComparer.Instance);
        // The Rigidbody on this object or the nearest parent.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent) { var r = t.GetComponent<Rigidbody>(); if (r != null) return r; }
                return null;
            }
        }
        // The world axis-aligned box of the collider.
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        // A local box (center, size) put into the world by the transform: position, rotation, lossy scale.
        internal Bounds WorldBox(Vector3 center, Vector3 size)
        {
            Vector3 s = transform.lossyScale; Quaternion q = transform.rotation;
            Vector3 ax = q * new Vector3(size.x * s.x / 2, 0, 0), ay = q * new Vector3(0, size.y * s.y / 2, 0), az = q * new Vector3(0, 0, size.z * s.z / 2);
            Vector3 e = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Bounds(transform.TransformPoint(center), e * 2);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero, size = Vector3.one;
        public override Bounds bounds => WorldBox(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero; public float radius = 0.5f;
        /// <summary>
        /// The sphere is treated as its box, scaled per axis by lossyScale; Unity keeps a true
        /// sphere and scales the radius by the largest axis.
        /// </summary>
        public override Bounds bounds => WorldBox(center, Vector3.one * 2 * radius);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero; public float radius = 0.5f, height = 2; public int direction = 1;
        public override Bounds bounds { get { var s = Vector3.one * 2 * radius; s[direction] = Math.Max(height, 2 * radius); return WorldBox(center, s); } }
    }

    public class MeshCollider : Collider
    {
        public bool convex; public Mesh sharedMesh;
        public override Bounds bounds
        {
            get
            {
                Mesh m = sharedMesh; if (m == null) { var f = GetComponent<MeshFilter>(); if (f != null) m = f.sharedMesh; }
                // Only the mesh's bounding box is used, convex or not; Unity collides with the
                // mesh's triangles themselves.
                return m == null ? base.bounds : WorldBox(m.bounds.center, m.bounds.size);
            }
        }
    }

    public class ControllerColliderHit
    {
        public CharacterController controller; public Collider collider;
        public Vector3 point, normal, moveDirection; public float moveLength;
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
    }

    public class CharacterController : Collider
    {
        /// <summary>
        /// stepOffset and slopeLimit are never read, so Move neither climbs steps nor slides on
        /// slopes, unlike Unity's controller, which does both.
        /// </summary>
        public float radius = 0.5f, height = 2, slopeLimit = 45, stepOffset = 0.3f;
        public Vector3 center = Vector3.zero;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }
        readonly HashSet<Collider> triggersInside = new HashSet<Collider>(ReferenceEqualityComparer.Instance);
        public override Bounds bounds => WorldBox(center, new Vector3(2 * radius, Math.Max(height, 2 * radius), 2 * radius));

        // Moves by motion one axis at a time (y, x, z), stopping at the face of any blocking collider; sends
        // OnControllerColliderHit for what stopped it, and OnTriggerEnter/OnTriggerExit for triggers entered and left.
        public CollisionFlags Move(Vector3 motion)
        {
            const float eps = 1e-4f;
            Vector3 start = transform.position, pos = start;
            Bounds box = bounds;
            var obstacles = new List<Collider>(); var boxes = new List<Bounds>();
            foreach (var c in Physics.Live())
                if (!c.isTrigger && Physics.Collides(this, c) && !Physics.Overlap(box, c.bounds, eps)) { obstacles.Add(c); boxes.Add(c.bounds); }
            var flags = CollisionFlags.None; var hits = new List<ControllerColliderHit>();
            foreach (int i in new[] { 1, 0, 2 })
            {
                float d = motion[i]; if (d == 0) continue;
                int hit = -1;
                for (int k = 0; k < boxes.Count; k++)
                {
                    Bounds b = boxes[k]; int j1 = (i + 1) % 3, j2 = (i + 2) % 3;
                    if (!(box.min[j1] < b.max[j1] - eps && box.max[j1] > b.min[j1] + eps && box.min[j2] < b.max[j2] - eps && box.max[j2] > b.min[j2] + eps)) continue;
                    if (d > 0 && box.max[i] <= b.min[i] + eps && box.max[i] + d > b.min[i]) { d = Math.Max(0, b.min[i] - box.max[i]); hit = k; }
                    else if (d < 0 && box.min[i] >= b.max[i] - eps && box.min[i] + d < b.max[i]) { d = Math.Min(0, b.max[i] - box.min[i]); hit = k; }
                }
                pos[i] += d; var bc = box.center; bc[i] += d; box.center = bc;
                if (hit < 0) continue;
                flags |= i != 1 ? CollisionFlags.Sides : motion.y < 0 ? CollisionFlags.Below : CollisionFlags.Above;
                Vector3 n = Vector3.zero; n[i] = motion[i] > 0 ? -1 : 1;
                Bounds hb = boxes[hit]; Vector3 p = box.center; p[i] = motion[i] > 0 ? box.max[i] : box.min[i];
                p = Vector3.Max(hb.min, Vector3.Min(hb.max, p));
                hits.Add(new ControllerColliderHit { controller = this, collider = obstacles[hit], point = p, normal = n, moveDirection = motion.normalized, moveLength = motion.magnitude });
            }
            transform.position = pos;
            collisionFlags = flags; isGrounded = (flags & CollisionFlags.Below) != 0;
            velocity = Time.deltaTime > 0 ? (pos - start) / Time.deltaTime : Vector3.zero;
            foreach (var h in hits) gameObject.SendMessage("OnControllerColliderHit", h, SendMessageOptions.DontRequireReceiver);
            UpdateTriggers();
            return flags;
        }

        void UpdateTriggers()
        {
            Bounds box = bounds; var now = new HashSet<Collider>(ReferenceEqualityComparer.Instance);
            foreach (var c in Physics.Live())
                if (c.isTrigger && Physics.Collides(this, c) && Physics.Overlap(box, c.bounds, 0)) now.Add(c);
            foreach (var c in new List<Collider>(triggersInside))
                if (!now.Contains(c))
                {
                    triggersInside.Remove(c);
                    if (c == null) continue;
                    gameObject.SendMessage("OnTriggerExit", c, SendMessageOptions.DontRequireReceiver);
                    c.gameObject.SendMessage("OnTriggerExit", this, SendMessageOptions.DontRequireReceiver);
                }
            foreach (var c in now)
                if (triggersInside.Add(c))
                {
                    gameObject.SendMessage("OnTriggerEnter", c, SendMessageOptions.DontRequireReceiver);
                    c.gameObject.SendMessage("OnTriggerEnter", this, SendMessageOptions.DontRequireReceiver);
                }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal; public float distance; public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public struct ContactPoint { public Vector3 point, normal; public Collider thisCollider, otherCollider; }

    public class Collision
    {
        public ContactPoint[] contacts = new ContactPoint[0];
        public Collider collider; public Vector3 relativeVelocity;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = -1;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static readonly int[] ignoreLayers = new int[32]; // bit b of ignoreLayers[a]: layers a and b do not collide

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { ignoreLayers[layer1] |= 1 << layer2; ignoreLayers[layer2] |= 1 << layer1; }
            else { ignoreLayers[layer1] &= ~(1 << layer2); ignoreLayers[layer2] &= ~(1 << layer1); }
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (ignoreLayers[layer1] & (1 << layer2)) != 0;
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) { collider1.ignored.Add(collider2); collider2.ignored.Add(collider1); }
            else { collider1.ignored.Remove(collider2); collider2.ignored.Remove(collider1); }
        }

        // A physics step: every awake, non-kinematic body on an active object moves (after FixedUpdate, once a frame).
        internal static void Simulate(float dt)
        {
            if (dt <= 0) return;
            List<Collider> live = null;
            foreach (var o in Object.FindObjectsOfType(typeof(Rigidbody)))
            {
                var rb = (Rigidbody)o;
                if (rb.isKinematic || rb.destroyed || !rb.gameObject.activeInHierarchy || (rb.sleeping && rb.velocity == Vector3.zero)) continue;
                rb.Step(dt, live ??= Live());
            }
        }

        // Enabled colliders on active objects.
        internal static List<Collider> Live()
        {
            var list = new List<Collider>();
            foreach (var o in Object.FindObjectsOfType(typeof(Collider)))
                if (o is Collider c && c.enabled && c.gameObject.activeInHierarchy) list.Add(c);
            return list;
        }
        // Whether the mover a is stopped by (or triggers) b: another object outside a's own hierarchy, layers colliding, pair not ignored.
        internal static bool Collides(Collider a, Collider b)
        {
            for (Transform t = b.transform; t != null; t = t.parent) if (t == a.transform) return false;
            if (GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) || a.ignored.Contains(b)) return false;
            var rb = b.attachedRigidbody; return rb == null || rb.detectCollisions;
        }
        internal static bool Overlap(Bounds a, Bounds b, float eps)
        {
            for (int i = 0; i < 3; i++) if (!(a.min[i] < b.max[i] - eps && a.max[i] > b.min[i] + eps)) return false;
            return true;
        }
        static Vector3 Closest(Bounds b, Vector3 p) => Vector3.Max(b.min, Vector3.Min(b.max, p));
        static bool InMask(Collider c, int mask) => (mask & (1 << c.gameObject.layer)) != 0;

        // Every collider whose box the box of half size `half` (or, with a radius, the sphere of that radius), moved from
        // origin along direction for up to distance, touches, nearest first. A ray (half zero) ignores the boxes it starts
        // in; a cast reports them at distance 0.
        static RaycastHit[] Cast(Vector3 origin, Vector3 direction, Vector3 half, float distance, int mask, bool ray, float radius = 0)
        {
            var list = new List<RaycastHit>(); Vector3 dir = direction.normalized;
            foreach (var c in Live())
            {
                if (!InMask(c, mask)) continue;
                Bounds b = c.bounds, g = new Bounds(b.center, b.size + half * 2);
                float Gap(float s) => (Closest(b, origin + dir * s) - (origin + dir * s)).magnitude;
                if (g.Contains(origin) && (radius == 0 || Gap(0) <= radius))
                {
                    if (!ray) list.Add(new RaycastHit { collider = c, point = Closest(b, origin), normal = -dir, distance = 0 });
                    continue;
                }
                if (!g.IntersectRay(new Ray(origin, dir), out float t) || t > distance) continue;
                if (radius > 0) // the box g holds the sphere's sweep; its first point within radius of the box, if any
                {
                    float lo = t, hi = t + g.size.magnitude;
                    for (int i = 0; i < 40; i++) { float m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3; if (Gap(m1) <= Gap(m2)) hi = m2; else lo = m1; }
                    float mid = (lo + hi) / 2;
                    if (Gap(mid) > radius) continue;
                    for (lo = t, hi = mid; hi - lo > 1e-4f;) { float m = (lo + hi) / 2; if (Gap(m) > radius) lo = m; else hi = m; }
                    if (hi > distance) continue;
                    Vector3 centre = origin + dir * hi, touch = Closest(b, centre);
                    list.Add(new RaycastHit { collider = c, point = touch, normal = (centre - touch).normalized, distance = hi });
                    continue;
                }
                Vector3 at = origin + dir * t, n = Vector3.zero; int axis = 0; float best = -1;
                for (int i = 0; i < 3; i++)
                {
                    float r = g.extents[i] > 0 ? Math.Abs(at[i] - g.center[i]) / g.extents[i] : float.MaxValue;
                    if (r > best) { best = r; axis = i; }
                }
                n[axis] = at[axis] >= g.center[axis] ? 1 : -1;
                list.Add(new RaycastHit { collider = c, point = ray ? at : Closest(b, at), normal = n, distance = t });
            }
            list.Sort((x, y) => x.distance.CompareTo(y.distance));
            return list.ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = Cast(origin, direction, Vector3.zero, distance, layerMask, true);
            hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
            return hits.Length > 0;
        }
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers) =>
            Cast(start, end - start, Vector3.zero, (end - start).magnitude, layerMask, true).Length > 0;
        public static RaycastHit[] RaycastAll(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(ray.origin, ray.direction, Vector3.zero, distance, layerMask, true);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, direction, Vector3.zero, distance, layerMask, true);
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(ray.origin, ray.direction, Vector3.one * radius, distance, layerMask, false, radius);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, direction, Vector3.one * radius, distance, layerMask, false, radius);
        /// <summary>
        /// The capsule is swept as the box around it: radius only widens the box, the ends are not
        /// rounded, and radius is not passed on to the rounded test that sphere casts get, unlike
        /// Unity's capsule sweep.
        /// </summary>
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            Vector3 d = point2 - point1, half = new Vector3(Math.Abs(d.x) / 2 + radius, Math.Abs(d.y) / 2 + radius, Math.Abs(d.z) / 2 + radius);
            return Cast((point1 + point2) / 2, direction, half, distance, layerMask, false);
        }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            var list = new List<Collider>();
            foreach (var c in Live())
                if (InMask(c, layerMask) && (Closest(c.bounds, position) - position).sqrMagnitude <= radius * radius) list.Add(c);
            return list.ToArray();
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic, useGravity = true, detectCollisions = true;
        public Vector3 velocity, angularVelocity, centerOfMass, inertiaTensor = Vector3.one;
        public Quaternion inertiaTensorRotation = Quaternion.identity;
        /// <summary>
        /// Step never applies angularVelocity, angularDrag or maxAngularVelocity, so bodies never
        /// turn, unlike Unity.
        /// </summary>
        public float mass = 1, drag, angularDrag = 0.05f, maxAngularVelocity = 7, sleepVelocity = 0.14f, sleepAngularVelocity = 0.14f;
        public RigidbodyConstraints constraints;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: velocity += force * Time.fixedDeltaTime / mass; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                default: velocity += force; break;
            }
        }
        // A push away from the explosion (lowered by upwardsModifier), fading linearly to nothing at radius.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0, ForceMode mode = ForceMode.Force)
        {
            Vector3 p = transform.TransformPoint(centerOfMass), d = p - (explosionPosition - new Vector3(0, upwardsModifier, 0));
            float dist = (p - explosionPosition).magnitude;
            if (explosionRadius > 0 && dist > explosionRadius) return;
            AddForce(d.normalized * explosionForce * (explosionRadius > 0 ? 1 - dist / explosionRadius : 1), mode);
        }
        public void Sleep() { velocity = Vector3.zero; angularVelocity = Vector3.zero; sleeping = true; }
        public bool IsSleeping() => sleeping || (velocity.magnitude < sleepVelocity && angularVelocity.magnitude < sleepAngularVelocity);
        public void WakeUp() { sleeping = false; }

        internal bool sleeping;
        internal readonly HashSet<Collider> touching = new HashSet<Collider>(ReferenceEqualityComparer.Instance), inside = new HashSet<Collider>(ReferenceEqualityComparer.Instance);

        // The body's own solid colliders (on it and its children, not under another body), and their joint box.
        List<Collider> Own(bool triggers)
        {
            var list = new List<Collider>();
            foreach (var c in GetComponentsInChildren<Collider>())
                if (c.enabled && c.isTrigger == triggers && !(c is CharacterController) && c.attachedRigidbody == this) list.Add(c);
            return list;
        }

        // One step of dt: gravity and drag change the velocity, then the body moves one axis at a time (y, x, z), stopping at
        // the face of any solid collider it may collide with (walls, floors, creatures, other bodies); the speed into that
        // face is lost, and on a floor the sliding slows. OnCollisionEnter/Exit go to both sides as touches start and end,
        // OnTriggerEnter/Exit as the body's box enters and leaves triggers. A body at rest on something sleeps until its
        // velocity is set again.
        internal void Step(float dt, List<Collider> live)
        {
            if (sleeping && velocity == Vector3.zero) return;
            sleeping = false;
            if (useGravity) velocity += Physics.gravity * dt;
            if (drag > 0) velocity *= Math.Max(0, 1 - drag * dt);
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) velocity.x = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) velocity.y = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) velocity.z = 0;
            var own = Own(false);
            Vector3 motion = velocity * dt, before = velocity;
            var now = new HashSet<Collider>(ReferenceEqualityComparer.Instance);
            bool grounded = false;
            if (own.Count == 0) transform.position += motion;
            else
            {
                const float eps = 1e-4f;
                Bounds box = own[0].bounds;
                foreach (var c in own) box.Encapsulate(c.bounds);
                var obstacles = new List<Collider>(); var boxes = new List<Bounds>();
                foreach (var c in live)
                {
                    if (c.isTrigger || c.attachedRigidbody == this) continue;
                    bool may = false;
                    foreach (var o in own) may |= Physics.Collides(o, c);
                    if (!may) continue;
                    Bounds b = c.bounds;
                    if (Physics.Overlap(box, b, eps)) continue;    // already inside it: no face to stop at
                    obstacles.Add(c); boxes.Add(b);
                }
                Vector3 move = Vector3.zero;
                foreach (int i in new[] { 1, 0, 2 })
                {
                    float d = motion[i];
                    int j1 = (i + 1) % 3, j2 = (i + 2) % 3;
                    for (int k = 0; k < boxes.Count; k++)
                    {
                        Bounds b = boxes[k];
                        if (!(box.min[j1] < b.max[j1] - eps && box.max[j1] > b.min[j1] + eps && box.min[j2] < b.max[j2] - eps && box.max[j2] > b.min[j2] + eps)) continue;
                        // touching a face, or reaching it in this step
                        if (d >= 0 && box.max[i] <= b.min[i] + eps && box.max[i] + d >= b.min[i] - eps && (d > 0 || i == 1)) { d = Math.Max(0, b.min[i] - box.max[i]); Touch(k, i, +1); }
                        else if (d <= 0 && box.min[i] >= b.max[i] - eps && box.min[i] + d <= b.max[i] + eps) { d = Math.Min(0, b.max[i] - box.min[i]); Touch(k, i, -1); }
                    }
                    move[i] = d; var bc = box.center; bc[i] += d; box.center = bc;

                    void Touch(int k, int axis, int side)
                    {
                        if ((side > 0 && motion[axis] < 0) || (side < 0 && motion[axis] > 0)) return;
                        now.Add(obstacles[k]);
                        if (axis == 1 && side < 0) grounded = true;
                        // Speed into the face is dropped with no bounce, and the other body's
                        // velocity is left as it was; Unity exchanges momentum between the two by
                        // mass.
                        if (motion[axis] != 0) velocity[axis] = 0;
                    }
                }
                transform.position += move;
                if (grounded)
                {
                    // Floor friction is a fixed slowdown of 8 per second whatever the
                    // PhysicMaterial, which is never read; Unity mixes the two materials'
                    // friction.
                    float slow = Math.Max(0, 1 - 8 * dt);
                    velocity.x *= slow; velocity.z *= slow;
                    if (new Vector3(velocity.x, 0, velocity.z).magnitude < sleepVelocity) { velocity = Vector3.zero; angularVelocity = Vector3.zero; sleeping = true; }
                }
            }
            // Only Enter and Exit are sent; Unity also sends OnCollisionStay on every step of
            // contact.
            foreach (var c in new List<Collider>(touching))
                if (!now.Contains(c)) { touching.Remove(c); if (c != null) Tell(c, "OnCollisionExit", before); }
            foreach (var c in now)
                if (touching.Add(c)) Tell(c, "OnCollisionEnter", before);
            UpdateTriggers(live);
        }

        void Tell(Collider other, string message, Vector3 v)
        {
            var orb = other.attachedRigidbody;
            Vector3 rel = v - (orb != null ? orb.velocity : Vector3.zero);
            var own = Own(false);
            Collider mine = own.Count > 0 ? own[0] : null;
            gameObject.SendMessage(message, new Collision { collider = other, relativeVelocity = rel,
                contacts = new[] { new ContactPoint { point = Vector3.Max(other.bounds.min, Vector3.Min(other.bounds.max, transform.position)), thisCollider = mine, otherCollider = other } } }, SendMessageOptions.DontRequireReceiver);
            // The Collision sent to the other side has no contacts, and the contact built above
            // has no normal; Unity fills in both.
            if (other != null && mine != null && !other.gameObject.destroyed)
                other.gameObject.SendMessage(message, new Collision { collider = mine, relativeVelocity = -rel }, SendMessageOptions.DontRequireReceiver);
        }

        void UpdateTriggers(List<Collider> live)
        {
            var own = Own(false); own.AddRange(Own(true));
            var now = new HashSet<Collider>(ReferenceEqualityComparer.Instance);
            foreach (var o in own)
                foreach (var c in live)
                    if (c.isTrigger != o.isTrigger || c.isTrigger)
                        if (c.attachedRigidbody != this && Physics.Collides(o, c) && Physics.Overlap(o.bounds, c.bounds, 0)) now.Add(c);
            // As with collisions, no OnTriggerStay is ever sent, unlike Unity.
            foreach (var c in new List<Collider>(inside))
                if (!now.Contains(c))
                {
                    inside.Remove(c);
                    if (c == null) continue;
                    gameObject.SendMessage("OnTriggerExit", c, SendMessageOptions.DontRequireReceiver);
                    if (own.Count > 0) c.gameObject.SendMessage("OnTriggerExit", own[0], SendMessageOptions.DontRequireReceiver);
                }
            foreach (var c in now)
                if (inside.Add(c))
                {
                    gameObject.SendMessage("OnTriggerEnter", c, SendMessageOptions.DontRequireReceiver);
                    if (own.Count > 0 && !c.gameObject.destroyed) c.gameObject.SendMessage("OnTriggerEnter", own[0], SendMessageOptions.DontRequireReceiver);
                }
        }
    }

    public struct JointSpring { public float spring, damper, targetPosition; }
    public struct SoftJointLimit { public float limit, spring, damper, bounciness; }

    /// <summary>
    /// Joints only hold their settings: no step reads them, so connected bodies move freely, unlike
    /// Unity, which constrains them.
    /// </summary>
    public class Joint : Component { public Vector3 axis = Vector3.right, anchor; public Rigidbody connectedBody; }
    public class HingeJoint : Joint { public JointSpring spring; public bool useSpring; }
    public class CharacterJoint : Joint { public SoftJointLimit highTwistLimit, lowTwistLimit, swing1Limit, swing2Limit; }
    public class ConfigurableJoint : Joint
    {
        public SoftJointLimit linearLimit, lowAngularXLimit, highAngularXLimit, angularYLimit, angularZLimit;
        public ConfigurableJointMotion xMotion, yMotion, zMotion, angularXMotion, angularYMotion, angularZMotion;
    }
    /// <summary>
    /// No step reads force or relativeForce, unlike Unity, which adds them to the body on every
    /// physics step.
    /// </summary>
    public class ConstantForce : Behaviour { public Vector3 force, relativeForce; }
    public class Cloth : Component { public bool enabled { get; set; } = true; }
}
