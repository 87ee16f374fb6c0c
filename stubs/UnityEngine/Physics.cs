// A stand-in for the game engine (see README.md): plain box physics. Each collider is a box from its
// position and scale, rotation left out; bodies fall, rest on what they land on, roll down a tilted
// box and report contacts and triggers. Not the engine's own code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyConstraints
    {
        FreezePosition = 14
    }

    public class Collider : Component
    {
        public bool isTrigger;

        /// <summary>
        /// Unity's bounds enclose the collider's real, rotated shape; this stub ignores rotation
        /// and builds the box from position, lossy scale and Size, so a MeshCollider is a unit box
        /// whatever its sharedMesh.
        /// </summary>
        public Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.Scale(transform.lossyScale, Size)); }
        }

        internal virtual Vector3 Size
        {
            get { return new Vector3(1, 1, 1); }
        }
    }

    /// <summary>Its box is 2r x h x 2r.</summary>
    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 1;

        internal override Vector3 Size
        {
            get { return new Vector3(radius * 2, height, radius * 2); }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        public RigidbodyConstraints constraints;
        [NonSerialized] internal HashSet<Collider> touching = new HashSet<Collider>();
        [NonSerialized] internal HashSet<Collider> inside = new HashSet<Collider>();

        public Quaternion rotation
        {
            get { return transform.rotation; }
        }

        /// <summary>
        /// This stub sets the transform at once; Unity applies MoveRotation during the next physics
        /// step.
        /// </summary>
        public void MoveRotation(Quaternion rot)
        {
            transform.rotation = rot;
        }
    }

    public static class Physics
    {
        private const float Skin = 0.01f;

        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        public static bool Raycast(Ray ray)
        {
            return Raycast(ray, out RaycastHit hit);
        }

        /// <summary>The nearest solid box on the ray, leaving out boxes that hold its origin.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            // Unity also fills point, distance, normal and collider and, by default, hits
            // triggers; this stub sets only hitInfo.transform and always skips triggers.
            hitInfo = default;
            float nearest = float.PositiveInfinity;
            foreach (Collider c in Solids())
            {
                float distance = Distance(ray, c.bounds);
                if (distance > 0 && distance < nearest)
                {
                    nearest = distance;
                    hitInfo.transform = c.transform;
                }
            }
            return hitInfo.transform != null;
        }

        // Slab test: the distance to the box's near face, or -1 when the ray misses it or starts in it.
        private static float Distance(Ray ray, Bounds box)
        {
            float near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            float[] origin = { ray.origin.x, ray.origin.y, ray.origin.z };
            float[] direction = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] min = { box.min.x, box.min.y, box.min.z };
            float[] max = { box.max.x, box.max.y, box.max.z };
            for (int i = 0; i < 3; i++)
            {
                if (direction[i] == 0)
                {
                    if (origin[i] < min[i] || origin[i] > max[i])
                    {
                        return -1;
                    }
                    continue;
                }
                float t1 = (min[i] - origin[i]) / direction[i];
                float t2 = (max[i] - origin[i]) / direction[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near <= far ? near : -1;
        }

        private static List<Collider> Colliders()
        {
            return Object.FindObjectsOfType<Collider>().ToList();
        }

        private static IEnumerable<Collider> Solids()
        {
            return Colliders().Where(c => !c.isTrigger);
        }

        /// <summary>
        /// Unity also sends OnTriggerExit and OnCollisionExit and resolves contacts from every
        /// side; this stub sends only the Enter messages and stops a body only when it lands on a
        /// box from above.
        /// </summary>
        internal static void Step(float dt)
        {
            List<Collider> colliders = Colliders();
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                Collider own = body.GetComponent<Collider>();
                if (body.isKinematic || own == null || body.constraints == RigidbodyConstraints.FreezePosition)
                {
                    continue;
                }
                Move(body, own, colliders.Where(c => !c.isTrigger && c != own).ToList(), dt);
                foreach (Collider trigger in colliders.Where(c => c.isTrigger && c != own))
                {
                    bool overlaps = own.bounds.Intersects(trigger.bounds);
                    if (overlaps && body.inside.Add(trigger))
                    {
                        Host.SendAll(trigger.gameObject, "OnTriggerEnter", own);
                        Host.SendAll(body.gameObject, "OnTriggerEnter", trigger);
                    }
                    else if (!overlaps)
                    {
                        body.inside.Remove(trigger);
                    }
                }
            }
        }

        // Falls under gravity unless it rests on a box; resting on a tilted box it rolls downhill.
        // A box that it would enter from above stops its fall and holds it on top.
        private static void Move(Rigidbody body, Collider own, List<Collider> solids, float dt)
        {
            Bounds before = own.bounds;
            Collider support = solids.FirstOrDefault(c => Math.Abs(before.min.y - c.bounds.max.y) <= Skin && Across(before, c.bounds));
            float g = -gravity.y;
            if (support == null)
            {
                body.velocity += gravity * dt;
            }
            else
            {
                Vector3 tilt = support.transform.rotation.eulerAngles;
                body.velocity += new Vector3(-g * Sin(tilt.z), 0, g * Sin(tilt.x)) * dt;
            }
            body.transform.position += body.velocity * dt;
            Bounds after = own.bounds;
            Collider landed = solids
                .Where(c => before.min.y >= c.bounds.max.y - Skin && after.min.y < c.bounds.max.y && Across(after, c.bounds))
                .OrderByDescending(c => c.bounds.max.y)
                .FirstOrDefault();
            if (landed != null)
            {
                body.transform.position += new Vector3(0, landed.bounds.max.y - after.min.y, 0);
                body.velocity = new Vector3(body.velocity.x, 0, body.velocity.z);
            }
            Collider contact = landed ?? support;
            if (contact == null)
            {
                body.touching.Clear();
            }
            else if (body.touching.Add(contact))
            {
                body.touching.RemoveWhere(c => c != contact);
                Host.SendAll(body.gameObject, "OnCollisionEnter", new Collision { gameObject = contact.gameObject });
                Host.SendAll(contact.gameObject, "OnCollisionEnter", new Collision { gameObject = body.gameObject });
            }
        }

        private static bool Across(Bounds a, Bounds b)
        {
            return a.min.x < b.max.x && a.max.x > b.min.x && a.min.z < b.max.z && a.max.z > b.min.z;
        }

        private static float Sin(float degrees)
        {
            return (float)Math.Sin(degrees * Math.PI / 180);
        }
    }
}
