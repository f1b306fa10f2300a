// Stand-in for UnityEngine's physics: box colliders at their transforms (axis-aligned), raycasts,
// layer masks and a character controller that stands on what is below it.
namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    /// <summary>A box of size (scaled by the transform) centred on its transform.</summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>
        /// Boxes here are always axis-aligned and ignore the transform's rotation, unlike a Unity
        /// BoxCollider, which turns with its transform; Unity's base Collider also has no size of
        /// its own.
        /// </summary>
        internal Vector3 min { get { return transform.position - Extents(); } }
        internal Vector3 max { get { return transform.position + Extents(); } }

        private Vector3 Extents()
        {
            Vector3 e = Vector3.Scale(size, transform.lossyScale) / 2;
            return new Vector3(System.Math.Abs(e.x), System.Math.Abs(e.y), System.Math.Abs(e.z));
        }

        internal bool Overlaps(Collider other)
        {
            Vector3 a = min, b = max, c = other.min, d = other.max;
            return a.x <= d.x && c.x <= b.x && a.y <= d.y && c.y <= b.y && a.z <= d.z && c.z <= b.z;
        }

        /// <summary>Distance along the ray to where it enters the box; a ray starting inside does not hit.</summary>
        internal float Enter(Ray ray)
        {
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            Vector3 lo = min, hi = max;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = axis == 0 ? ray.origin.x : axis == 1 ? ray.origin.y : ray.origin.z;
                float d = axis == 0 ? ray.direction.x : axis == 1 ? ray.direction.y : ray.direction.z;
                float l = axis == 0 ? lo.x : axis == 1 ? lo.y : lo.z;
                float h = axis == 0 ? hi.x : axis == 1 ? hi.y : hi.z;
                if (System.Math.Abs(d) < 1e-9f)
                {
                    if (o < l || o > h)
                        return float.PositiveInfinity;
                    continue;
                }
                float t1 = (l - o) / d, t2 = (h - o) / d;
                enter = System.Math.Max(enter, System.Math.Min(t1, t2));
                exit = System.Math.Min(exit, System.Math.Max(t1, t2));
            }
            return enter <= exit && enter >= 0 ? enter : float.PositiveInfinity;
        }
    }

    public class CharacterController : Collider
    {
        public bool isGrounded { get; private set; }

        /// <summary>Moves by motion; a move down stops on the top of a solid collider below.</summary>
        public void Move(Vector3 motion)
        {
            // Only a downward or level move is stopped, and only by the top of a box under the new
            // position; sideways and upward moves pass through everything and nothing is returned,
            // unlike Unity, which blocks in every direction, slides, and returns CollisionFlags.
            float half = (max.y - min.y) / 2, bottom = min.y;
            Vector3 p = transform.position + motion;
            isGrounded = false;
            if (motion.y <= 0)
                foreach (Collider c in Engine.Colliders())
                {
                    Vector3 lo = c.min, hi = c.max;
                    if (c == this || c.isTrigger || p.x < lo.x || p.x > hi.x || p.z < lo.z || p.z > hi.z)
                        continue;
                    if (hi.y <= bottom + 0.01f && hi.y >= p.y - half - 0.01f)
                    {
                        p.y = hi.y + half;
                        isGrounded = true;
                    }
                }
            transform.position = p;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        /// <summary>The nearest active collider on a layer of the mask, triggers included.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit { distance = float.PositiveInfinity };
            foreach (Collider c in Engine.Colliders())
            {
                float d = c.Enter(ray);
                if ((layerMask & 1 << c.gameObject.layer) != 0 && d <= maxDistance && d < hitInfo.distance)
                    hitInfo = new RaycastHit { collider = c, distance = d };
            }
            if (hitInfo.collider == null)
                hitInfo = new RaycastHit();
            return hitInfo.collider != null;
        }
    }
}
