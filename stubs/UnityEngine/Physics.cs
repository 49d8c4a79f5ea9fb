// Stand-in for the Unity engine (UnityEngine): the least of its physics that lets a player drive.
// Each fixed step an active, non-kinematic rigidbody's object moves by its velocity. Then each
// enabled box or sphere collider of such a body (on the body's object or below it) meets each
// other enabled box or sphere collider not of the same body, by axis-aligned world bounds, and the
// messages go out as in the engine, to the scripts on both colliders' objects and on their
// bodies' objects: OnTriggerEnter/Stay/Exit with the other collider where either is a trigger,
// OnCollisionEnter with a Collision otherwise. Layers set apart in ProjectSettings never meet.
// No forces, masses, friction or collision response.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    static class Physics
    {
        sealed class Pair { public Collider a, b; }

        static Dictionary<long, Pair> touching = new Dictionary<long, Pair>();

        internal static void Reset() { touching.Clear(); }

        // The nearest rigidbody on the collider's object or above it.
        static Rigidbody Body(Collider c)
        {
            for (Transform t = c.transform; t != null; t = t.parentT)
            {
                Rigidbody r = t.gameObject.GetComponent<Rigidbody>();
                if (r != null) return r;
            }
            return null;
        }

        static bool Moving(Rigidbody r) { return r != null && !r.isKinematic; }

        internal static void Simulate(float dt)
        {
            List<GameObject> live = GameObject.scene.Where(g => !g.destroyed && g.activeInHierarchy).ToList();
            foreach (Rigidbody r in live.Select(g => g.GetComponent<Rigidbody>()).Where(Moving).ToList())
                r.transform.position += r.velocity * dt;
            List<Collider> colliders = live.SelectMany(g => g.components.OfType<Collider>())
                .Where(c => c.enabled && (c is BoxCollider || c is SphereCollider)).ToList();
            List<Rigidbody> bodies = colliders.Select(Body).ToList();
            Dictionary<long, Pair> now = new Dictionary<long, Pair>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = 0; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if (!Moving(bodies[i]) || bodies[i] == bodies[j] || Moving(bodies[j]) && j < i) continue;
                    if (Application.ignoredLayers.Contains(Application.LayerToName(a.gameObject.layer) + "|" + Application.LayerToName(b.gameObject.layer))) continue;
                    Vector3 minA, maxA, minB, maxB;
                    Bounds(a, out minA, out maxA);
                    Bounds(b, out minB, out maxB);
                    if (minA.x <= maxB.x && minB.x <= maxA.x && minA.y <= maxB.y && minB.y <= maxA.y && minA.z <= maxB.z && minB.z <= maxA.z)
                        now[((long)a.GetInstanceID() << 32) + b.GetInstanceID()] = new Pair { a = a, b = b };
                }
            foreach (KeyValuePair<long, Pair> p in now)
            {
                bool trigger = p.Value.a.isTrigger || p.Value.b.isTrigger;
                if (!touching.ContainsKey(p.Key)) Send(p.Value, trigger ? "OnTriggerEnter" : "OnCollisionEnter");
                else if (trigger) Send(p.Value, "OnTriggerStay");
            }
            foreach (KeyValuePair<long, Pair> p in touching)
                if (!now.ContainsKey(p.Key) && (p.Value.a.isTrigger || p.Value.b.isTrigger)) Send(p.Value, "OnTriggerExit");
            touching = now;
        }

        // Box: center and size times the lossy scale; sphere: center and radius times the largest scale.
        static void Bounds(Collider c, out Vector3 min, out Vector3 max)
        {
            Transform t = c.transform;
            Vector3 s = t.lossyScale, center, half;
            BoxCollider box = c as BoxCollider;
            if (box != null)
            {
                center = t.TransformPoint(box.center);
                half = Vector3.Scale(box.size, s) * 0.5f;
                half = new Vector3(Mathf.Abs(half.x), Mathf.Abs(half.y), Mathf.Abs(half.z));
            }
            else
            {
                SphereCollider sphere = (SphereCollider)c;
                center = t.TransformPoint(sphere.center);
                float r = Mathf.Abs(sphere.radius) * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
                half = new Vector3(r, r, r);
            }
            min = center - half;
            max = center + half;
        }

        static void Send(Pair p, string message)
        {
            Send(p.a, p.b, message);
            Send(p.b, p.a, message);
        }

        // To the scripts on the collider's object and on its body's object.
        static void Send(Collider self, Collider other, string message)
        {
            object argument = other;
            Rigidbody body = Body(self), otherBody = Body(other);
            if (message == "OnCollisionEnter")
            {
                Vector3 minA, maxA, minB, maxB;
                Bounds(self, out minA, out maxA);
                Bounds(other, out minB, out maxB);
                Vector3 point = (Vector3.Max(minA, minB) + Vector3.Min(maxA, maxB)) * 0.5f;
                Vector3 normal = ((minA + maxA) - (minB + maxB)).normalized;
                argument = new Collision
                {
                    collider = other,
                    relativeVelocity = (body != null ? body.velocity : Vector3.zero) - (otherBody != null ? otherBody.velocity : Vector3.zero),
                    contacts = new[] { new ContactPoint(point, normal, self, other) }
                };
            }
            PlayerLoop.Send(self.gameObject, message, argument);
            if (body != null && body.gameObject != self.gameObject) PlayerLoop.Send(body.gameObject, message, argument);
        }
    }
}
