// Stand-in for XNA Framework 3.1's Microsoft.Xna.Framework.Graphics: only the members Forza Studio calls.
// No renderer is rebuilt: the GraphicsDevice draws nothing and counts the primitives it is asked to draw.
namespace Microsoft.Xna.Framework.Graphics
{
    public enum PrimitiveType
    {
        TriangleList
    }

    public enum VertexElementFormat
    {
        Vector3
    }

    public enum VertexElementMethod
    {
        Default
    }

    public enum VertexElementUsage
    {
        Position
    }

    public struct VertexElement
    {
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
        }
    }

    public class VertexDeclaration : System.IDisposable
    {
        private bool isDisposed;

        public VertexDeclaration(GraphicsDevice device, VertexElement[] elements)
        {
        }

        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        public void Dispose()
        {
            isDisposed = true;
        }
    }

    public class GraphicsDevice
    {
        private int primitivesDrawn;

        public VertexDeclaration VertexDeclaration;

        public int PrimitivesDrawn
        {
            get { return primitivesDrawn; }
        }

        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices, int[] indexData, int indexOffset, int primitiveCount) where T : struct
        {
            primitivesDrawn += primitiveCount;
        }
    }
}
