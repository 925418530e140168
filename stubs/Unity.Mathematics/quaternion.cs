// Stand-in for Unity.Mathematics: the quaternion the scripts name (quaternion.identity).
namespace Unity.Mathematics
{
    public struct quaternion
    {
        public float x, y, z, w;

        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        public quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }
}
