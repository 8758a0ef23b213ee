using System;
using Microsoft.Xna.Framework.Graphics;

namespace ForzaStudio
{
    /// <summary>
    /// Base class of every model and model part read from a Forza file.
    /// </summary>
    public abstract class ForzaObject : IDisposable
    {
        protected EndianStream stream;
        protected string name;
        protected int faceCount;
        protected int vertexCount;
        protected int degenerateCount;

        public EndianStream Stream
        {
            get { return stream; }
        }

        public abstract ForzaVersion Version { get; }
        public abstract int FaceCount { get; }
        public abstract int VertexCount { get; }
        public abstract int DegenerateCount { get; }

        protected ForzaObject()
        {
        }

        protected ForzaObject(EndianStream stream)
        {
            this.stream = stream;
        }

        public abstract void Draw(ref GraphicsDevice device);

        public abstract void Dispose();
    }
}
