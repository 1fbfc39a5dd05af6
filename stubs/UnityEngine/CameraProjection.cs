// Stand-in for the Unity engine's screen/world mapping (Unity engine): cameras project orthographically
// (orthographicSize is half the screen height in world units) along their rotation; an overlay canvas
// (no camera) maps screen points to world points one to one.
namespace UnityEngine
{
    public partial class Camera
    {
        float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var local = new Vector3((position.x - Screen.width * 0.5f) * UnitsPerPixel, (position.y - Screen.height * 0.5f) * UnitsPerPixel, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(local.x / UnitsPerPixel + Screen.width * 0.5f, local.y / UnitsPerPixel + Screen.height * 0.5f, local.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 screen = WorldToScreenPoint(position);
            return new Vector3(screen.x / Screen.width, screen.y / Screen.height, screen.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            position.z = nearClipPlane;
            return new Ray(ScreenToWorldPoint(position), transform.rotation * Vector3.forward);
        }
    }

    public sealed partial class RectTransformUtility
    {
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            // Unity intersects the screen ray with the rectangle's plane and can return false;
            // this stub maps the point as above, sets z to the rect's z and always returns true.
            worldPoint = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            worldPoint.z = rect.position.z;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world;
            ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world);
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }
}
