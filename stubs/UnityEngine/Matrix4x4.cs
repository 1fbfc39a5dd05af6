// Stand-in for UnityEngine.Matrix4x4 (Unity engine): an affine transform matrix.
namespace UnityEngine
{
    public partial struct Matrix4x4
    {
        internal System.Numerics.Matrix4x4 m;

        internal Matrix4x4(System.Numerics.Matrix4x4 m) { this.m = m; }

        public Vector3 MultiplyPoint3x4(Vector3 point)
        {
            System.Numerics.Vector3 r = System.Numerics.Vector3.Transform(new System.Numerics.Vector3(point.x, point.y, point.z), m);
            return new Vector3(r.X, r.Y, r.Z);
        }
    }
}
