// Stand-in for the engine's physics: one step a frame moves each rigidbody's sphere under gravity and
// its forces, holds it up on solid boxes, and reports each new overlap as a collision or a trigger.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1;
        internal Vector3 force;
        internal List<Collider> touching = new List<Collider>();

        /// <summary>A force over the next step.</summary>
        public void AddForce(Vector3 f) => force += f;
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    /// <summary>A box that turns and scales with its object.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;

        public Vector3 ClosestPoint(Vector3 point)
        {
            var centre = transform.TransformPoint(center);
            var half = Transform.Scale(transform.lossyScale, size) / 2;
            var d = Transform.Turn(point - centre, -transform.angle);
            d = new Vector3(Clamp(d.x, half.x), Clamp(d.y, half.y), Clamp(d.z, half.z));
            return centre + Transform.Turn(d, transform.angle);
        }

        static float Clamp(float v, float half) => Math.Clamp(v, -Math.Abs(half), Math.Abs(half));
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    public class Collision
    {
        internal Collider collider;
        public ContactPoint[] contacts;
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        internal static void Step(List<GameObject> live)
        {
            var boxes = live.SelectMany(g => g.components.OfType<BoxCollider>()).ToList();
            foreach (var body in live.Select(g => g.GetComponent<Rigidbody>()).Where(b => b).ToList())
            {
                // The radius is used as set, not scaled by the object's scale as in Unity.
                float dt = Time.deltaTime, r = body.GetComponent<SphereCollider>().radius;
                body.velocity += (gravity + body.force / body.mass) * dt;
                body.force = Vector3.zero;
                body.transform.position += body.velocity * dt;
                var now = new List<Collider>();
                var events = new List<(BoxCollider box, Vector3 point)>();
                foreach (var box in boxes)
                {
                    var c = body.transform.position;
                    var q = box.ClosestPoint(c);
                    float dist = (c - q).magnitude;
                    if (dist > r + 0.001f)
                        continue;
                    now.Add(box);
                    if (!box.isTrigger)
                    {
                        // Pushed out along the way from the box to the centre; the speed into the box is lost.
                        var n = dist > 1e-5f ? (c - q) / dist : Vector3.up;
                        body.transform.position = q + n * r;
                        float into = body.velocity.x * n.x + body.velocity.y * n.y + body.velocity.z * n.z;
                        if (into < 0)
                            body.velocity -= n * into;
                    }
                    if (!body.touching.Contains(box))
                        events.Add((box, q));
                }
                body.touching = now;
                // Only the rigidbody's own scripts get OnCollisionEnter or OnTriggerEnter, and no
                // Stay or Exit messages are sent. Unity tells both objects and sends Stay and Exit
                // too.
                foreach (var (box, point) in events)
                    foreach (var m in body.gameObject.components.OfType<MonoBehaviour>().ToArray())
                        if (box.isTrigger)
                            Engine.Call(m, "OnTriggerEnter", box);
                        else
                            Engine.Call(m, "OnCollisionEnter", new Collision { collider = box, contacts = new[] { new ContactPoint { point = point } } });
            }
        }
    }
}
