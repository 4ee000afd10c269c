/*
 * Holds one mesh vertex as a position, normal, tangent and texture coordinate, built either from
 * vectors or from eleven separate floats.
 */
using OpenTK;

namespace MindTexPro
{
    public struct GLVertexData
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector3 tangent;
        public Vector2 texcoord;

        public GLVertexData(Vector3 pos, Vector3 norm, Vector3 tan, Vector2 texcoord)
        {
            position = pos;
            normal = norm;
            tangent = tan;
            this.texcoord = texcoord;
        }

        /// <summary>
        /// Takes the components grouped as position, then normal, then tangent, then u and v.
        /// </summary>
        public GLVertexData(float x, float y, float z, float nx, float ny, float nz, float tx, float ty, float tz, float u, float v)
        {
            position = new Vector3(x, y, z);
            normal = new Vector3(nx, ny, nz);
            tangent = new Vector3(tx, ty, tz);
            texcoord = new Vector2(u, v);
        }
    }
}
