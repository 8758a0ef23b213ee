/*
 * Reads one drawable section of a track object from the parent's stream: a name, a skipped 64-byte
 * block and a 16-bit strip index buffer in which 65535 marks a strip break. ProcessData then
 * counts faces and distinct vertices. It copies the referenced vertices from the parent's pool
 * into a compact local array with renumbered indices, and expands the strips into the triangle
 * list that Draw submits.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Collections;

namespace ForzaStudio
{
    /// <summary>
    /// Internal structure class, do not use.
    /// Use the ForzaTrack class instead.
    /// </summary>
    public class ForzaTrackSubPart : ForzaObject
    {
        private ForzaTrackPart parent;
        private int[] indices;
        private ForzaVertex[] vertices;
        private VertexDeclaration vertexDeclaration;

        public ForzaTrackPart Parent { get { return parent; } }
        public string Name { get { return name; } }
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

        public int[] Indices
        {
            get { return indices; }
        }

        public ForzaVertex[] Vertices
        {
            get { return vertices; }
        }

        public override ForzaVersion Version
        {
            get
            {
                return ForzaVersion.Unknown;
            }
        }

        /// <summary>
        /// Reads from the parent's stream at its current position and leaves the stream just past
        /// this section. ProcessData must follow before Draw, since the vertex array stays null
        /// until then.
        /// </summary>
        public ForzaTrackSubPart(ForzaTrackPart parent) : base(parent.Stream)
        {
            this.parent = parent;
            stream = parent.Stream;
            int nameLength = Stream.ReadInt32();
            CheckCount(nameLength, 1);
            name = stream.ReadASCII(nameLength);
            Stream.Position += 64;
            stream.ReadUInt32();
            uint indexCount = stream.ReadUInt32();
            uint degenSeparator = stream.ReadUInt32();
            // Each index is two bytes, hence element size 2.
            CheckCount(indexCount, 2);
            this.indices = new int[indexCount];
            for (int i = 0; i < indexCount; i++)
            {
                this.indices[i] = stream.ReadUInt16();
            }

            stream.ReadUInt32();
            stream.ReadUInt32();
            stream.ReadUInt32();
        }

        private void CheckCount(long count, long elementSize)
        {
            if (count < 0 || count * elementSize > stream.Length - stream.Position)
            {
                throw new InvalidDataException("Count exceeds the remaining data.");
            }
        }

        /// <summary>
        /// Counts come first because GenerateVertices sizes its array from VertexCount. The
        /// renumbered indices then feed the triangle list, which replaces Indices with FaceCount *
        /// 3 entries and no markers.
        /// </summary>
        public void ProcessData(ref ForzaVertex[] vertices)
        {
            faceCount = GetFaceCount(Indices);
            vertexCount = GetVertexCount(Indices);
            GenerateVertices(ref vertices, ref indices);
            indices = GenerateTriangleList(Indices, FaceCount);
        }

        /// <summary>
        /// Slides a three-index window along the strip: each position whose third index is not
        /// 65535 counts a triangle and steps by one, while a marker jumps past it. Example:
        /// 0,1,2,3,65535,4,5,6 counts 3 faces. Fewer than three indices give 0.
        /// </summary>
        private int GetFaceCount(int[] indices)
        {
            int loop = 0;
            int numFaces = 0;
            while (loop < indices.Length - 2)
            {
                if (indices[loop + 2] != 65535)
                {
                    loop++;
                    numFaces++;
                    continue;
                }
                loop += 3;
            }
            return numFaces;
        }

        /// <summary>
        /// Counts distinct index values other than 65535; e.g. 7,3,7,9 gives 3.
        /// </summary>
        private int GetVertexCount(int[] indices)
        {
            Hashtable hash = new Hashtable();
            foreach (int index in indices)
            {
                if (index != 65535)
                {
                    hash[index] = 0;
                }
            }
            return hash.Count;
        }

        /// <summary>
        /// Writes one triangle per counted face, alternating the winding so that 0,1,2,3 gives
        /// (0,1,2) then (2,1,3). The winding resets after each marker. Unlike the car version,
        /// triangles with repeated indices are written as they are.
        /// </summary>
        private int[] GenerateTriangleList(int[] indices, int faceCount)
        {
            int[] triangleList = new int[faceCount * 3];
            bool flip = true;

            int loop = 0;
            int listLoop = 0;
            while (loop < (indices.Length - 2))
            {
                int index3 = indices[loop + 2];
                if (index3 != 65535)
                {
                    int index1 = indices[loop];
                    int index2 = indices[loop + 1];
                    loop++;
                    if (flip)
                    {
                        triangleList[listLoop] = index1;
                        triangleList[listLoop + 1] = index2;
                        triangleList[listLoop + 2] = index3;
                    }
                    else
                    {
                        triangleList[listLoop] = index2;
                        triangleList[listLoop + 1] = index1;
                        triangleList[listLoop + 2] = index3;
                    }
                    listLoop += 3;
                    flip = !flip;
                    continue;
                }
                flip = true;
                loop += 3;
            }
            return triangleList;
        }

        /// <summary>
        /// Numbers each distinct source index in order of first appearance and hands a new array
        /// back through the ref parameter, keeping 65535 markers. Example: 7,3,7,9 becomes 0,1,0,2,
        /// with local vertices copied from source entries 7, 3 and 9. Throws InvalidDataException
        /// if the pool is null or any referenced index lies outside it.
        /// </summary>
        private void GenerateVertices(ref ForzaVertex[] vertices, ref int[] indices)
        {
            int length = indices.Length;
            this.vertices = new ForzaVertex[VertexCount];

            int[] newIndices = new int[length];
            int uniqueIndices = 0;
            Hashtable indexTable = new Hashtable();
            for (int i = 0; i < length; i++)
            {
                int index = indices[i];
                if (index != 65535)
                {
                    if (indexTable[index] == null)
                    {
                        indexTable[index] = uniqueIndices;
                        uniqueIndices++;
                    }
                    newIndices[i] = (int)indexTable[index];
                }
                else
                {
                    newIndices[i] = 65535;
                }
            }
            indices = newIndices;
            foreach (DictionaryEntry entry in indexTable)
            {
                int key = (int)entry.Key;
                if (vertices == null || key < 0 || key >= vertices.Length)
                {
                    throw new InvalidDataException("Vertex index out of range.");
                }
                this.vertices[(int)entry.Value] = vertices[key];
            }
        }

        /// <summary>
        /// The declaration is built once with the first device passed in and reused afterwards.
        /// VertexCount matches the length of Vertices, and Indices must already be a triangle list.
        /// </summary>
        public override void Draw(ref GraphicsDevice device)
        {
            if (vertexDeclaration == null)
            {
                vertexDeclaration = new VertexDeclaration(device, ForzaVertex.VertexElements);
            }
            device.VertexDeclaration = vertexDeclaration;
            device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, Vertices, 0, VertexCount, Indices, 0, FaceCount);
        }

        /// <summary>
        /// Drops the arrays and releases the declaration if Draw created one.
        /// </summary>
        public override void Dispose()
        {
            indices = null;
            vertices = null;
            if (vertexDeclaration != null)
            {
                vertexDeclaration.Dispose();
            }
        }
    }
}
