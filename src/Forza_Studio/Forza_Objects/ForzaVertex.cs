using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ForzaStudio
{
    /// <summary>
    /// One vertex of a model: its position, read from a vertex block.
    /// </summary>
    public struct ForzaVertex
    {
        public Vector3 position;

        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0)
        };

        public ForzaVertex(ForzaVersion version, ForzaObjectType type, EndianStream stream, uint size)
        {
            long end = stream.Position + size;
            if (type == ForzaObjectType.Car)
            {
                // SHORT4N: x, y, z and a scale w
                float x = stream.ReadInt16() / 32767.0f;
                float y = stream.ReadInt16() / 32767.0f;
                float z = stream.ReadInt16() / 32767.0f;
                float w = stream.ReadInt16() / 32767.0f;
                position = new Vector3(x * w, y * w, z * w);
            }
            else
            {
                position = new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
            }
            stream.Position = end;
        }
    }
}
