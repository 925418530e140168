// Stand-in for Unity.Mathematics: the quaternion the scripts name (quaternion.identity), which turns
// into a UnityEngine.Quaternion where one is wanted.
#pragma warning disable CS8981 // the library's own lower-case type name
namespace Unity.Mathematics
{
    public struct quaternion
    {
        private readonly float x, y, z, w;

        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        public quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static implicit operator UnityEngine.Quaternion(quaternion q)
        {
            return new UnityEngine.Quaternion(q.x, q.y, q.z, q.w);
        }
    }
}
