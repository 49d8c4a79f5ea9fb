// Stand-in for the Unity engine (UnityEngine): the least of its physics that lets a player drive.
// Each fixed step an active, non-kinematic rigidbody's object moves by its velocity. Then each
// enabled box or sphere collider of such a body (on the body's object or below it) meets each
// other enabled box or sphere collider not of the same body, by axis-aligned world bounds (those
// of a turned box enclose it as turned), and the messages go out as in the engine, to the scripts
// on both colliders' objects and on their bodies' objects: OnTriggerEnter/Stay/Exit with the
// other collider where either is a trigger, OnCollisionEnter with a Collision otherwise. Layers
// set apart in ProjectSettings never meet.
// No forces, masses, friction or collision response.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    static class Physics
    {
        // A collider as this step finds it: its body and its world bounds.
        sealed class Shape { public Collider collider; public Rigidbody body; public Vector3 min, max; }
        sealed class Pair { public Shape a, b; }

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
            List<GameObject> live = GameObject.Live.ToList();
            foreach (Rigidbody r in live.Select(g => g.GetComponent<Rigidbody>()).Where(Moving).ToList())
                r.transform.position += r.velocity * dt;
            List<Shape> shapes = live.SelectMany(g => g.components.OfType<Collider>())
                .Where(c => c.enabled && (c is BoxCollider || c is SphereCollider)).Select(Measure).ToList();
            Dictionary<long, Pair> now = new Dictionary<long, Pair>();
            for (int i = 0; i < shapes.Count; i++)
                for (int j = 0; j < shapes.Count; j++)
                {
                    Shape a = shapes[i], b = shapes[j];
                    if (!Moving(a.body) || a.body == b.body || Moving(b.body) && j < i) continue;
                    if (Application.ignoredLayers.Contains(Application.LayerToName(a.collider.gameObject.layer) + "|" + Application.LayerToName(b.collider.gameObject.layer))) continue;
                    if (a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y && a.min.z <= b.max.z && b.min.z <= a.max.z)
                        now[((long)a.collider.GetInstanceID() << 32) + b.collider.GetInstanceID()] = new Pair { a = a, b = b };
                }
            foreach (KeyValuePair<long, Pair> p in now)
            {
                bool trigger = p.Value.a.collider.isTrigger || p.Value.b.collider.isTrigger;
                if (!touching.ContainsKey(p.Key)) Send(p.Value, trigger ? "OnTriggerEnter" : "OnCollisionEnter");
                else if (trigger) Send(p.Value, "OnTriggerStay");
            }
            foreach (KeyValuePair<long, Pair> p in touching)
                if (!now.ContainsKey(p.Key) && (p.Value.a.collider.isTrigger || p.Value.b.collider.isTrigger)) Send(p.Value, "OnTriggerExit");
            touching = now;
        }

        // World bounds. Box: the axis-aligned bounds enclosing the box of center and size times the
        // lossy scale, turned as its object is; sphere: center and radius times the largest scale.
        static Shape Measure(Collider c)
        {
            Transform t = c.transform;
            Vector3 s = t.lossyScale, center, half;
            BoxCollider box = c as BoxCollider;
            if (box != null)
            {
                center = t.TransformPoint(box.center);
                Vector3 e = Vector3.Scale(box.size, s) * 0.5f;
                Quaternion q = t.rotation;
                half = Abs(q * new Vector3(e.x, 0, 0)) + Abs(q * new Vector3(0, e.y, 0)) + Abs(q * new Vector3(0, 0, e.z));
            }
            else
            {
                SphereCollider sphere = (SphereCollider)c;
                center = t.TransformPoint(sphere.center);
                float r = Mathf.Abs(sphere.radius) * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
                half = new Vector3(r, r, r);
            }
            return new Shape { collider = c, body = Body(c), min = center - half, max = center + half };
        }

        static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }

        static void Send(Pair p, string message)
        {
            Send(p.a, p.b, message);
            Send(p.b, p.a, message);
        }

        // To the scripts on the collider's object and on its body's object.
        static void Send(Shape self, Shape other, string message)
        {
            object argument = other.collider;
            if (message == "OnCollisionEnter")
            {
                Vector3 point = (Vector3.Max(self.min, other.min) + Vector3.Min(self.max, other.max)) * 0.5f;
                Vector3 normal = ((self.min + self.max) - (other.min + other.max)).normalized;
                argument = new Collision
                {
                    collider = other.collider,
                    relativeVelocity = (self.body != null ? self.body.velocity : Vector3.zero) - (other.body != null ? other.body.velocity : Vector3.zero),
                    contacts = new[] { new ContactPoint(point, normal, self.collider, other.collider) }
                };
            }
            GameObject go = self.collider.gameObject;
            PlayerLoop.Send(go, message, argument);
            if (self.body != null && self.body.gameObject != go) PlayerLoop.Send(self.body.gameObject, message, argument);
        }
    }
}
