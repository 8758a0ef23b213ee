/*
 * Reads one drawable section of a car part from the shared stream: UV offsets and scales, a name,
 * a level-of-detail value and an index buffer stored as triangle strips. Once the part has its
 * final vertex pool, ProcessData counts faces and distinct vertices. It then copies only the
 * referenced vertices into a local array and renumbers the indices to match. Finally it splits the
 * strips into lists and expands them into the triangle list that Draw submits. Strip breaks are
 * marked by 16777215 throughout, and 16-bit 65535 values are rewritten to that marker when read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ForzaStudio
{
    /// <summary>
    /// Internal structure class, do not use.
    /// Use the ForzaCar class instead.
    /// </summary>
    public class ForzaCarSubPart : ForzaObject
    {
        private ForzaCarPart parent;
        private int[] indices;
        private ForzaVertex[] vertices;
        /// <summary>
        /// Level-of-detail value as read from the header; nothing here filters on it.
        /// </summary>
        private int lod;

        private int indexSize;
        private int indexCount;
        /// <summary>
        /// Strips of local indices split at markers, filled by ProcessData and null before it.
        /// </summary>
        private List<List<int>> triangleStrips;
        /// <summary>
        /// Created on the first Draw and released in Dispose.
        /// </summary>
        private VertexDeclaration vertexDeclaration;

        public float XUVOffset;
        public float XUVScale;
        public float YUVOffset;
        public float YUVScale;

        public ForzaCarPart Parent
        {
            get { return parent; }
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

        public int[] Indices
        {
            get { return indices; }
        }

        public int Lod
        {
            get { return lod; }
        }

        public ForzaVertex[] Vertices
        {
            get { return vertices; }
        }

        public List<List<int>> TriangleStrips
        {
            get { return triangleStrips; }
        }

        public override ForzaVersion Version
        {
            get
            {
                return parent.Version;
            }
        }

        /// <summary>
        /// Reads this sub-part's header and index buffer from the parent's stream at its current
        /// position. The stream is left just past them for the next sub-part or the part's second
        /// vertex block. No vertex data is read here, so ProcessData must run before Draw, whose
        /// vertex array is null until then.
        /// </summary>
        public ForzaCarSubPart(ForzaCarPart parent)
            : base(parent.Stream)
        {
            this.parent = parent;
            stream = parent.Stream;

            stream.ReadUInt32();
            stream.ReadByte();
            XUVOffset = stream.ReadSingle();
            XUVScale = stream.ReadSingle();
            YUVOffset = stream.ReadSingle();
            YUVScale = stream.ReadSingle();
            stream.ReadSingle();
            stream.ReadSingle();
            stream.ReadSingle();
            stream.ReadSingle();
            stream.ReadInt32();
            stream.ReadInt32();
            stream.ReadInt32();
            stream.ReadInt32();
            stream.ReadInt32();
            stream.ReadInt32();
            stream.ReadInt32();
            stream.ReadInt32();
            stream.ReadUInt32();


            // Unlike the part's one-byte name length, this is a signed 32-bit length, so it is
            // checked before the string is read.
            int length = stream.ReadInt32();
            CheckCount(length, 1);
            name = stream.ReadASCII(length);

            lod = stream.ReadInt32();
            stream.ReadUInt32();
            stream.ReadUInt32();
            stream.ReadUInt32();
            stream.ReadUInt32();
            stream.ReadUInt32();
            stream.ReadUInt32();
            stream.ReadUInt32();

            stream.ReadSingle();
            stream.ReadSingle();
            stream.ReadSingle();
            stream.ReadSingle();

            stream.ReadSingle();
            stream.ReadSingle();
            stream.ReadSingle();
            stream.ReadSingle();

            stream.ReadUInt32();

            indexCount = stream.ReadInt32();
            indexSize = stream.ReadInt32();
            // Bytes per index are 4 or 2; any other indexSize is checked as 1 byte per index.
            CheckCount(indexCount, indexSize == 4 ? 4 : (indexSize == 2 ? 2 : 1));
            indices = ReadIndices(indexCount);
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
        /// Order matters here. The counts come first because GenerateVertices sizes its array from
        /// VertexCount. GenerateVertices then renumbers the indices in place, so the strips, the
        /// triangle list and GenerateQuads all work on local indices into Vertices. The triangle
        /// list replaces indices, so afterwards Indices holds FaceCount * 3 entries with no
        /// markers.
        /// </summary>
        public void ProcessData(ref ForzaVertex[] vertices)
        {
            faceCount = GetFaceCount(Indices);
            vertexCount = GetVertexCount(Indices);
            GenerateVertices(ref vertices, ref indices);
            triangleStrips = GenerateTriangleStrips(Indices);
            indices = GenerateTriangleList(Indices, FaceCount);
            GenerateQuads();
        }

        /// <summary>
        /// Slides a three-index window along the strip: each position whose third index is not a
        /// marker counts one triangle and steps by one, while a marker jumps the window past it.
        /// Example: 0,1,2,3,M,4,5,6 counts (0,1,2), (1,2,3) and (4,5,6), giving 3. Triangles with
        /// repeated indices are still counted, and fewer than three indices give 0.
        /// </summary>
        private int GetFaceCount(int[] indices)
        {
            int loop = 0;
            int numFaces = 0;
            while (loop < indices.Length - 2)
            {
                if (indices[loop + 2] != 16777215)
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
        /// Counts distinct index values, ignoring markers; e.g. 7,3,7,9 gives 3.
        /// </summary>
        private int GetVertexCount(int[] indices)
        {
            Hashtable hash = new Hashtable();
            foreach (int index in indices)
            {
                if (index != 16777215)
                {
                    hash[index] = 0;
                }
            }
            return hash.Count;
        }

        /// <summary>
        /// 16-bit values of 65535 become 16777215, so both widths share one strip marker, while
        /// 32-bit values are kept as read. For any other indexSize nothing is read and the array
        /// stays all zeros.
        /// </summary>
        private int[] ReadIndices(int count)
        {
            int[] indices = new int[count];
            int value = 0;
            if (indexSize == 2)
            {
                for (int i = 0; i < indices.Length; i++)
                {
                    value = stream.ReadUInt16();
                    if (value == 65535)
                    {
                        value = 16777215;
                    }
                    indices[i] = value;
                }
            }
            else if (indexSize == 4)
            {
                for (int i = 0; i < indices.Length; i++)
                {
                    indices[i] = stream.ReadInt32();
                }
            }
            return indices;
        }

        /// <summary>
        /// Gives each distinct source index a local number in order of first appearance and
        /// rewrites the caller's array in place, leaving markers as they are. Example: 7,3,7,9
        /// becomes 0,1,0,2, with local vertices copied from source entries 7, 3 and 9. Throws
        /// InvalidDataException if the pool is null or any referenced index falls outside it.
        /// </summary>
        private void GenerateVertices(ref ForzaVertex[] vertices, ref int[] indices)
        {
            int length = indices.Length;
            this.vertices = new ForzaVertex[VertexCount];

            int uniqueIndices = 0;
            Hashtable indexTable = new Hashtable();
            for (int i = 0; i < length; i++)
            {
                int index = indices[i];
                if (index != 16777215)
                {
                    if (indexTable[index] == null)
                    {
                        indexTable[index] = uniqueIndices;
                        uniqueIndices++;
                    }
                    indices[i] = (int)indexTable[index];
                }
            }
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
        /// Starts with one empty list and opens a new one at each marker; e.g. 0,1,2,M,3,4,5 gives
        /// [0,1,2] and [3,4,5]. A leading, trailing or doubled marker leaves an empty strip.
        /// </summary>
        private List<List<int>> GenerateTriangleStrips(int[] indices)
        {
            List<List<int>> list = new List<List<int>>();
            list.Add(new List<int>());

            int numStrips = 0;
            foreach (int index in indices)
            {
                if (index == 16777215)
                {
                    list.Add(new List<int>());
                    numStrips++;
                    continue;
                }
                list[numStrips].Add(index);
            }
            return list;
        }

        /// <summary>
        /// Walks the same window as GetFaceCount and writes one triangle per counted face. The
        /// winding alternates so that strip triangles keep one facing, for example 0,1,2,3 gives
        /// (0,1,2) then (2,1,3), and it resets to the first order after each marker. A triangle
        /// with a repeated index is not written, but its three slots are still reserved. Those
        /// slots stay 0,0,0, which keeps the output aligned with faceCount.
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
                if (index3 != 16777215)
                {
                    int index1 = indices[loop];
                    int index2 = indices[loop + 1];
                    loop++;
                    if ((index1 != index2) && (index2 != index3) && (index1 != index3))
                    {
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
        /// Walks every strip and classifies each position. Where four or more indices remain, it
        /// takes the four corners, forms the closed loop of edges and the normal of the first two
        /// edges. If any edge's dot product with that normal falls below 1e-8, it counts a quad and
        /// steps by two. Otherwise the triangle at j counts as degenerate when two of its indices
        /// match, or as normal, and the walk steps by one. Strips with fewer than three indices add
        /// nothing. It needs triangleStrips and Vertices, so it runs last in ProcessData.
        /// </summary>
        private void GenerateQuads()
        {
            int degen = 0;
            int norm = 0;
            foreach (List<int> strip in triangleStrips)
            {
                int quadCount = 0;
                int degenCount = 0;
                int normCount = 0;
                int j = 0;
                while (j < strip.Count)
                {
                    int count = strip.Count - j;
                    if (count < 3)
                    {
                        break;
                    }
                    if (count > 3)
                    {
                        Vector3[] corners = new Vector3[] { Vertices[strip[j]].position, Vertices[strip[j + 1]].position, Vertices[strip[j + 2]].position, Vertices[strip[j + 3]].position };
                        Vector3 edgeA = corners[0] - corners[1];
                        Vector3 edgeB = corners[1] - corners[2];
                        Vector3 edgeC = corners[2] - corners[3];
                        Vector3 edgeD = corners[3] - corners[0];
                        Vector3 normal = Vector3.Cross(edgeA, edgeB);
                        float dotA = Vector3.Dot(edgeA, normal);
                        float dotB = Vector3.Dot(edgeB, normal);
                        float dotC = Vector3.Dot(edgeC, normal);
                        float dotD = Vector3.Dot(edgeD, normal);
                        if ((dotA < 1E-08f) || (dotB < 1E-08f) || (dotC < 1E-08f) || (dotD < 1E-08f))
                        {
                            j += 2;
                            quadCount++;
                            if (count == 4)
                            {
                                break;
                            }
                            continue;
                        }
                    }
                    if (((strip[j] == strip[j + 1]) || (strip[j + 1] == strip[j + 2])) || (strip[j] == strip[j + 2]))
                    {
                        j++;
                        degenCount++;
                    }
                    else
                    {
                        j++;
                        normCount++;
                    }
                    if (count == 3)
                    {
                        break;
                    }
                }
                degen += quadCount;
                norm += normCount;
            }
            // With norm 0 this float division yields infinity or NaN rather than throwing.
            float ratio = (float)degen / norm;
        }

        /// <summary>
        /// The declaration is built once with the first device passed in and reused afterwards.
        /// FaceCount triangles are drawn from Indices, which ProcessData must already have turned
        /// into a plain triangle list.
        /// </summary>
        public override void Draw(ref GraphicsDevice device)
        {
            if (vertexDeclaration == null)
            {
                vertexDeclaration = new VertexDeclaration(device, ForzaVertex.VertexElements);
            }
            device.VertexDeclaration = vertexDeclaration;
            device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, Vertices, 0, Vertices.Length, Indices, 0, FaceCount);
        }

        /// <summary>
        /// Drops the index and vertex arrays and releases the declaration if Draw created one.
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
