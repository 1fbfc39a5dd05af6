// Stand-in for the Unity engine's physics and gizmos (Unity engine): colliders as plain state. No physics
// world runs, so a raycast hits nothing; gizmos draw nothing.
namespace UnityEngine
{
    public partial struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public partial struct RaycastHit
    {
        public Vector3 point { get; set; }
    }

    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public partial class BoxCollider : Collider
    {
    }

    public partial class Collider2D : Behaviour
    {
    }

    public partial class CircleCollider2D : Collider2D
    {
    }

    public partial class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }

    public sealed partial class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
