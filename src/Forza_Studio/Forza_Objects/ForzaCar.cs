using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace ForzaStudio
{
    /// <summary>
    /// A car model read from a .carbin file.
    /// </summary>
    public class ForzaCar : ForzaObject
    {
        internal uint type;
        private ForzaCarPart[] parts;

        public ForzaCarPart[] Parts
        {
            get { return parts; }
        }

        public override ForzaVersion Version
        {
            get
            {
                return ForzaVersion.Forza3;
            }
        }

        public override int FaceCount
        {
            get
            {
                int count = 0;
                foreach (ForzaCarPart part in parts)
                {
                    count += part.FaceCount;
                }
                return count;
            }
        }

        public override int VertexCount
        {
            get
            {
                int count = 0;
                foreach (ForzaCarPart part in parts)
                {
                    count += part.VertexCount;
                }
                return count;
            }
        }

        public override int DegenerateCount
        {
            get
            {
                int count = 0;
                foreach (ForzaCarPart part in parts)
                {
                    count += part.DegenerateCount;
                }
                return count;
            }
        }

        public ForzaCar(string filename)
        {
            name = Path.GetFileNameWithoutExtension(filename);
            using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (EndianStream endianStream = new EndianStream(fileStream, true))
                {
                    stream = endianStream;
                    type = stream.ReadUInt32();
                    uint partCount = stream.ReadUInt32();
                    if (partCount > stream.Length - stream.Position)
                    {
                        throw new InvalidDataException("Count exceeds the remaining data.");
                    }
                    parts = new ForzaCarPart[partCount];
                    for (int i = 0; i < partCount; i++)
                    {
                        parts[i] = new ForzaCarPart(this);
                    }
                }
            }
        }

        public override void Draw(ref GraphicsDevice device)
        {
            foreach (ForzaCarPart part in parts)
            {
                part.Draw(ref device);
            }
        }

        public override void Dispose()
        {
            foreach (ForzaCarPart part in parts)
            {
                part.Dispose();
            }
        }
    }
}
