// Stand-in for the engine: trigger colliders, Rigidbody and the trigger step of the fixed update.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }
    }

    public class Collider : Component
    {
        // The settings a scene or prefab stores are serialized fields, so Instantiate copies them.
        [SerializeField]
        bool m_enabled = true;
        [SerializeField]
        bool m_IsTrigger;

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public bool isTrigger
        {
            get { return m_IsTrigger; }
            set { m_IsTrigger = value; }
        }

        public Rigidbody attachedRigidbody
        {
            get { return gameObject.GetComponentInParent<Rigidbody>(true); }
        }

        /// <summary>The collider's local box: centre and size before the transform.</summary>
        internal virtual Bounds LocalBounds
        {
            // Colliders other than the box, sphere and capsule here get a zero-size box, so their
            // bounds collapse to the transform's position, unlike Unity, which uses the collider's
            // real shape.
            get { return new Bounds(Vector3.zero, Vector3.zero); }
        }

        /// <summary>
        /// The world box encloses the eight transformed corners of the local box, so a rotated
        /// sphere or capsule gets a larger box than the tight bounds Unity reports.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds;
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 c = local.center;
                Vector3 e = local.extents;
                Bounds world = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    world.Encapsulate(m.MultiplyPoint3x4(c + corner));
                }
                return world;
            }
        }

        /// <summary>
        /// The ray is tested against the world bounds box, not against the collider's shape as in
        /// Unity, and the normal comes from whichever box face lies nearest the hit point.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            Bounds b = bounds;
            float distance;
            if (!b.IntersectRay(ray, out distance) || distance > maxDistance)
            {
                return false;
            }
            Vector3 point = ray.GetPoint(distance);
            Vector3 local = point - b.center;
            Vector3 ext = b.extents;
            Vector3 normal;
            float dx = Mathf.Abs(Mathf.Abs(local.x) - ext.x);
            float dy = Mathf.Abs(Mathf.Abs(local.y) - ext.y);
            float dz = Mathf.Abs(Mathf.Abs(local.z) - ext.z);
            if (dx <= dy && dx <= dz)
            {
                normal = new Vector3(Mathf.Sign(local.x), 0.0f, 0.0f);
            }
            else if (dy <= dz)
            {
                normal = new Vector3(0.0f, Mathf.Sign(local.y), 0.0f);
            }
            else
            {
                normal = new Vector3(0.0f, 0.0f, Mathf.Sign(local.z));
            }
            hitInfo.point = point;
            hitInfo.normal = normal;
            hitInfo.distance = distance;
            hitInfo.collider = this;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField]
        Vector3 m_Center = Vector3.zero;
        [SerializeField]
        Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override Bounds LocalBounds
        {
            get { return new Bounds(center, size); }
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField]
        Vector3 m_Center = Vector3.zero;
        [SerializeField]
        float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override Bounds LocalBounds
        {
            get { return new Bounds(center, Vector3.one * (radius * 2.0f)); }
        }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField]
        Vector3 m_Center = Vector3.zero;
        [SerializeField]
        float m_Radius = 0.5f;
        [SerializeField]
        float m_Height = 2.0f;
        [SerializeField]
        int m_Direction = 1;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }
        /// <summary>0 = X, 1 = Y, 2 = Z.</summary>
        public int direction { get { return m_Direction; } set { m_Direction = value; } }

        internal override Bounds LocalBounds
        {
            get
            {
                Vector3 size = Vector3.one * (radius * 2.0f);
                float length = Mathf.Max(height, radius * 2.0f);
                if (direction == 0) size.x = length;
                else if (direction == 1) size.y = length;
                else size.z = length;
                return new Bounds(center, size);
            }
        }
    }

    public class Rigidbody : Component
    {
        [SerializeField]
        bool m_IsKinematic;
        [SerializeField]
        bool m_UseGravity = true;
        [SerializeField]
        bool m_DetectCollisions = true;
        [SerializeField]
        RigidbodyInterpolation m_Interpolate;

        /// <summary>
        /// These settings and velocity are only stored: the stub simulates no gravity or motion,
        /// and its trigger step never reads detectCollisions, unlike Unity.
        /// </summary>
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
        public bool detectCollisions { get { return m_DetectCollisions; } set { m_DetectCollisions = value; } }
        public Vector3 velocity { get; set; }
        public RigidbodyInterpolation interpolation { get { return m_Interpolate; } set { m_Interpolate = value; } }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        /// <summary>
        /// Moves the transform at once, whereas Unity applies MovePosition during the next physics
        /// step.
        /// </summary>
        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            transform.rotation = rot;
        }
    }

    public static class Physics
    {
        static HashSet<long> s_contacts = new HashSet<long>();
        static readonly Dictionary<long, KeyValuePair<Collider, Collider>> s_pairs = new Dictionary<long, KeyValuePair<Collider, Collider>>();

        internal static void Reset()
        {
            s_contacts.Clear();
            s_pairs.Clear();
        }

        static bool Live(Collider c)
        {
            return !Object.IsNull(c) && c.enabled && c.gameObject.activeInHierarchy;
        }

        /// <summary>Raises OnTriggerEnter/Stay/Exit where trigger bounds overlap and one side has a Rigidbody.</summary>
        internal static void Step()
        {
            List<Collider> all = new List<Collider>();
            foreach (Object o in PlayerLoop.LiveObjects(typeof(Collider), false))
            {
                Collider c = (Collider)o;
                if (c.enabled)
                {
                    all.Add(c);
                }
            }
            Bounds[] bounds = new Bounds[all.Count];
            Rigidbody[] bodies = new Rigidbody[all.Count];
            for (int i = 0; i < all.Count; i++)
            {
                bounds[i] = all[i].bounds;
                bodies[i] = all[i].attachedRigidbody;
            }
            HashSet<long> current = new HashSet<long>();
            List<long> entered = new List<long>();
            for (int i = 0; i < all.Count; i++)
            {
                if (bodies[i] == null)
                {
                    continue;
                }
                for (int j = 0; j < all.Count; j++)
                {
                    if (i == j || (bodies[j] != null && j < i) || bodies[j] == bodies[i])
                    {
                        continue;
                    }
                    // Pairs where neither collider is a trigger are skipped, so this stub sends
                    // none of the OnCollision messages Unity sends for touching solid colliders,
                    // and overlap is judged by bounds boxes rather than shapes.
                    if (!all[i].isTrigger && !all[j].isTrigger)
                    {
                        continue;
                    }
                    if (!bounds[i].Intersects(bounds[j]))
                    {
                        continue;
                    }
                    Collider a = all[i];
                    Collider b = all[j];
                    if (a.GetInstanceID() > b.GetInstanceID())
                    {
                        Collider t = a;
                        a = b;
                        b = t;
                    }
                    long key = ((long)a.GetInstanceID() << 32) | (uint)b.GetInstanceID();
                    if (current.Add(key))
                    {
                        s_pairs[key] = new KeyValuePair<Collider, Collider>(a, b);
                        if (!s_contacts.Contains(key))
                        {
                            entered.Add(key);
                        }
                    }
                }
            }
            foreach (long key in s_contacts)
            {
                if (!current.Contains(key))
                {
                    KeyValuePair<Collider, Collider> p = s_pairs[key];
                    Send(p.Key, p.Value, "OnTriggerExit");
                }
            }
            foreach (long key in current)
            {
                KeyValuePair<Collider, Collider> p = s_pairs[key];
                if (Live(p.Key) && Live(p.Value))
                {
                    Send(p.Key, p.Value, entered.Contains(key) ? "OnTriggerEnter" : "OnTriggerStay");
                }
            }
            foreach (long key in s_contacts)
            {
                if (!current.Contains(key))
                {
                    s_pairs.Remove(key);
                }
            }
            s_contacts = current;
        }

        static void Send(Collider a, Collider b, string message)
        {
            SendTo(a, b, message);
            SendTo(b, a, message);
        }

        static void SendTo(Collider self, Collider other, string message)
        {
            if (Object.IsNull(self) || Object.IsNull(other))
            {
                return;
            }
            Messages.SendToObject(self.gameObject, message, other);
            Rigidbody body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject)
            {
                Messages.SendToObject(body.gameObject, message, other);
            }
        }
    }
}
