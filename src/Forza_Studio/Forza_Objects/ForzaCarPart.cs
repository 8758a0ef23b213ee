/*
 * Reads one car mesh part from the parent car's shared stream. The part has a header with a
 * position and a bounding box, a name, a vertex pool, and its sub-parts, each of which reads its
 * own section from the same stream in turn. A second vertex block may then replace the pool. The
 * final pool is stretched so its extent matches the header box and is shifted by the header
 * position. Each sub-part then takes the vertices it references, and the part sums their face and
 * vertex counts. Drawing and disposal are handed to the sub-parts in array order.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace ForzaStudio
{
    /// <summary>
    /// Internal structure class, do not use.
    /// Use the ForzaCar class instead.
    /// </summary>
    public class ForzaCarPart : ForzaObject
    {
        private ForzaCar parent;
        private ForzaCarSubPart[] subParts;

        public ForzaCar Parent
        {
            get { return parent; }
        }

        public ForzaCarSubPart[] SubParts
        {
            get { return subParts; }
        }


        public override int FaceCount
        {
            get
            {
                return faceCount;
            }
        }

        public override int VertexCount
        {
            get
            {
                return vertexCount;
            }
        }

        public override int DegenerateCount
        {
            get
            {
                return degenerateCount;
            }
        }

        public override ForzaVersion Version
        {
            get
            {
                return parent.Version;
            }
        }

        /// <summary>
        /// The parent's stream must be positioned at the start of this part. Every read advances
        /// that shared stream, so the values below are consumed strictly in file order, and the
        /// stream ends just past this part for the next reader.
        /// </summary>
        public ForzaCarPart(ForzaCar parent)
            : base(parent.Stream)
        {
            this.parent = parent;
            stream = parent.Stream;
            
            // Parents of type 2 or 3 carry one extra leading 32-bit value, which is skipped.
            if (parent.type == 2 || parent.type == 3)
            {
                stream.ReadUInt32();
            }
            float X = stream.ReadSingle();
            float Y = stream.ReadSingle();
            float Z = stream.ReadSingle();
            float minX = stream.ReadSingle();
            float minY = stream.ReadSingle();
            float minZ = stream.ReadSingle();
            float maxX = stream.ReadSingle();
            float maxY = stream.ReadSingle();
            float maxZ = stream.ReadSingle();
            // Header extent per axis, used below as the target size of the vertex cloud; e.g. minX
            // -2 and maxX 2 give scaleX 4.
            float scaleX = maxX - minX;
            float scaleY = maxY - minY;
            float scaleZ = maxZ - minZ;
            stream.ReadSingle();
            stream.ReadSingle();
            stream.ReadSingle();
            stream.ReadSingle();
            stream.ReadSingle();
            stream.ReadUInt32();
            stream.ReadUInt32();
            // Skips this many 16-byte entries as one block; a count of 0 skips nothing.
            uint unknownCount = stream.ReadUInt32();
            if (unknownCount > 0)
            {
                stream.Position += unknownCount * 16;
            }
            stream.ReadUInt32();
            // These 16-bit entries are skipped, not kept; the indices that get drawn come from the
            // sub-parts.
            uint indexCount = stream.ReadUInt32();
            if (indexCount > 0)
            {
                stream.Position += indexCount * 2;
            }
            stream.ReadUInt32();
            stream.ReadUInt32();
            stream.ReadUInt32();

            // The name length is a single byte, so names here are at most 255 characters.
            byte length = stream.ReadByte();
            name = stream.ReadASCII(length);

            stream.ReadUInt32();

            uint vertexCount = stream.ReadUInt32();
            uint vertexSize = stream.ReadUInt32();
            // Element size 1 only rejects a count larger than the bytes left, although each vertex
            // actually takes vertexSize bytes.
            CheckCount(vertexCount, 1);
            ForzaVertex[] vertices = null;
            // With a count of 0 the pool stays null; if no second block follows, any sub-part that
            // references a vertex throws in its remapping.
            if (vertexCount > 0)
            {
                vertices = new ForzaVertex[vertexCount];
                for (int i = 0; i < vertexCount; i++)
                {
                    vertices[i] = new ForzaVertex(ForzaVersion.Forza3, ForzaObjectType.Car, stream, vertexSize);
                }
            }
            stream.ReadUInt32();

            // Sub-parts must be built here, between the two vertex blocks, because each
            // constructor reads its header and indices from the current stream position.
            uint subObjectCount = stream.ReadUInt32();
            CheckCount(subObjectCount, 1);
            subParts = new ForzaCarSubPart[subObjectCount];
            for (int i = 0; i < subObjectCount; i++)
            {
                subParts[i] = new ForzaCarSubPart(this);
            }

            stream.ReadUInt32();

            // A non-empty second block replaces the pool read above; with a count of 0 the first
            // pool is kept.
            int vertexCount2 = stream.ReadInt32();
            uint vertexSize2 = stream.ReadUInt32();
            CheckCount(vertexCount2, 1);
            if (vertexCount2 > 0)
            {
                vertices = new ForzaVertex[vertexCount2];
                for (int i = 0; i < vertexCount2; i++)
                {
                    vertices[i] = new ForzaVertex(ForzaVersion.Forza3, ForzaObjectType.Car, stream, vertexSize2);
                }
            }

            // Measures the pool's actual extent, then scales each axis by header extent divided by
            // measured extent and adds X, Y, Z. Example: scaleX 4 with vertices spanning 0..1
            // gives factor 4, so x 0.5 becomes 2 plus X. An axis with zero measured extent gets
            // factor 0 and collapses onto the position. Any exception inside is caught, and
            // loading continues with the positions as they are.
            if(vertexCount2 > 0 || vertexCount > 0)
            {
                try{
                    // Find bounds of the data
                    float minXBound = float.MaxValue;
                    float minYBound = float.MaxValue;
                    float minZBound = float.MaxValue;
                    float maxXBound = float.MinValue;
                    float maxYBound = float.MinValue;
                    float maxZBound = float.MinValue;
                    foreach (ForzaVertex vertex in vertices)
                    {
                        if (vertex.position.X < minXBound) { minXBound = vertex.position.X; }
                        if (vertex.position.Y < minYBound) { minYBound = vertex.position.Y; }
                        if (vertex.position.Z < minZBound) { minZBound = vertex.position.Z; }
                        if (vertex.position.X > maxXBound) { maxXBound = vertex.position.X; }
                        if (vertex.position.Y > maxYBound) { maxYBound = vertex.position.Y; }
                        if (vertex.position.Z > maxZBound) { maxZBound = vertex.position.Z; }
                    }
                    float scaleXBound = maxXBound - minXBound;
                    float scaleYBound = maxYBound - minYBound;
                    float scaleZBound = maxZBound - minZBound;

                    float scaleX2 = scaleXBound != 0 ? scaleX / scaleXBound : 0;
                    float scaleY2 = scaleYBound != 0 ? scaleY / scaleYBound : 0;
                    float scaleZ2 = scaleZBound != 0 ? scaleZ / scaleZBound : 0;

                    // Scale the model to fit the bounds
                    for (int i = 0; i < vertices.Length; i++)
                    {
                        vertices[i].position *= new Microsoft.Xna.Framework.Vector3(scaleX2, scaleY2, scaleZ2);
                        vertices[i].position += new Microsoft.Xna.Framework.Vector3(X, Y, Z);
                    }
                }
                catch (Exception) { };
            }

            stream.ReadUInt32();
            stream.ReadByte();
            stream.ReadUInt32();
            // Skips a block whose byte length is the product of the two values just read.
            uint unk1 = stream.ReadUInt32();
            uint unk2 = stream.ReadUInt32();
            stream.Position += unk1 * unk2;
            stream.ReadUInt32();
            // Skips unkCnt2 pairs of 16-bit values, 4 bytes per pair.
            uint unkCnt2 = stream.ReadUInt32();
            stream.ReadUInt32();
            for (int i = 0; i < unkCnt2; i++)
            {
                stream.ReadUInt16();
                stream.ReadUInt16();
            }
            

            // Process data
            foreach (ForzaCarSubPart subPart in subParts)
            {
                // Runs only once the final pool is known; each sub-part copies the vertices its
                // indices reference and rewrites its indices into a triangle list.
                subPart.ProcessData(ref vertices);
                faceCount += subPart.FaceCount;
                // The constructor's local vertexCount shadows the field, so the field must be
                // named through this.
                this.vertexCount += subPart.VertexCount;
            }
        }

        /// <summary>
        /// Throws InvalidDataException when count is negative or count times elementSize exceeds
        /// the bytes between Position and Length; e.g. 40 bytes left with count 50 and size 1
        /// throws. Unsigned counts widen to long, so only signed counts can fail the negative test.
        /// </summary>
        private void CheckCount(long count, long elementSize)
        {
            if (count < 0 || count * elementSize > stream.Length - stream.Position)
            {
                throw new InvalidDataException("Count exceeds the remaining data.");
            }
        }

        /// <summary>
        /// Scales a signed 16-bit value into a float; e.g. 16256 gives 0.5.
        /// </summary>
        private float BoundShortToFloat(short value)
        {
            return value / 32512.0f;
        }

        /// <summary>
        /// Draws each sub-part in array order with the same device.
        /// </summary>
        public override void Draw(ref GraphicsDevice device)
        {
            foreach (ForzaCarSubPart subPart in subParts)
            {
                subPart.Draw(ref device);
            }
        }

        /// <summary>
        /// Every exception raised here is caught, including the one from a null array when
        /// construction did not finish, so disposal never throws out of this method.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                foreach (ForzaCarSubPart subPart in subParts)
                {
                    subPart.Dispose();
                }
            }
            catch { }
        }
    }
}
