using System;
using System.IO;
using System.Text;

namespace ForzaStudio.Tests
{
    /// <summary>
    /// Writes the small big-endian model files that the tests read.
    /// </summary>
    internal class ModelWriter
    {
        private MemoryStream data = new MemoryStream();

        private ModelWriter Put(byte[] bytes, bool ordered)
        {
            if (ordered && BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            data.Write(bytes, 0, bytes.Length);
            return this;
        }

        public ModelWriter U32(params uint[] values)
        {
            foreach (uint value in values)
            {
                Put(BitConverter.GetBytes(value), true);
            }
            return this;
        }

        public ModelWriter U16(params ushort[] values)
        {
            foreach (ushort value in values)
            {
                Put(BitConverter.GetBytes(value), true);
            }
            return this;
        }

        public ModelWriter I16(params short[] values)
        {
            foreach (short value in values)
            {
                Put(BitConverter.GetBytes(value), true);
            }
            return this;
        }

        public ModelWriter F(params float[] values)
        {
            foreach (float value in values)
            {
                Put(BitConverter.GetBytes(value), true);
            }
            return this;
        }

        public ModelWriter Byte(byte value)
        {
            return Put(new byte[] { value }, false);
        }

        public ModelWriter Zeros(int count)
        {
            return Put(new byte[count], false);
        }

        public ModelWriter Text(string text)
        {
            return Put(Encoding.ASCII.GetBytes(text), false);
        }

        public byte[] ToArray()
        {
            return data.ToArray();
        }

        public static string Save(string fileName, byte[] bytes)
        {
            string folder = Path.Combine(Path.GetTempPath(), "ForzaStudio.Tests");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, fileName);
            File.WriteAllBytes(path, bytes);
            return path;
        }
    }

    internal static class ModelFiles
    {
        // A track part "Tree_oak_big" with four vertices at z = 5 and the sub-parts "leaves" and "trunk".
        public static byte[] TrackPart(uint vertexCount, ushort[] leaves, ushort[] trunk)
        {
            ModelWriter w = new ModelWriter().Zeros(176).U32(12).Text("Tree_oak_big").U32(0, vertexCount, 16);
            w.F(0, 0, 5).Zeros(4).F(1, 0, 5).Zeros(4).F(0, 1, 5).Zeros(4).F(1, 1, 5).Zeros(4);
            w.U32(0, 2, 0, 0);
            TrackSubPart(w, "leaves", leaves);
            TrackSubPart(w, "trunk", trunk);
            return w.ToArray();
        }

        private static void TrackSubPart(ModelWriter w, string name, ushort[] indices)
        {
            w.U32((uint)name.Length).Text(name).Zeros(64).U32(0, (uint)indices.Length, 65535).U16(indices).U32(0, 0, 0);
        }

        // A car of two parts: "body" (position (10, 0, 0), box -2..2, vertices in the first block)
        // with a 16-bit strip sub-part and a 32-bit one, and "wheel" (box -1..1, vertices in the second block).
        public static byte[] Car(uint type)
        {
            return Car(type, 32767);
        }

        // The same car, with z of the body's vertices at -bodyZ or bodyZ: 0 makes it flat.
        public static byte[] Car(uint type, short bodyZ)
        {
            ModelWriter w = new ModelWriter().U32(type, 2);
            CarPartStart(w, type, 10, 2, bodyZ, 2);
            CarSubPart(w, 0, 2, 0, 1, 2, 3, 65535, 0, 2, 3);
            CarSubPart(w, 1, 4, 3, 2, 1, 65535, 3, 1, 0);
            CarPartEnd(w, -1);
            CarPartStart(w, type, 0, 1, -1, 1);
            CarSubPart(w, 0, 2, 0, 1, 2, 2, 3);
            CarPartEnd(w, 32767);
            return w.ToArray();
        }

        private static void CarPartStart(ModelWriter w, uint type, float x, float box, short firstBlockZ, uint subPartCount)
        {
            if (type == 2 || type == 3)
            {
                w.U32(0);
            }
            w.F(x, 0, 0, -box, -box, -box, box, box, box, 0, 0, 0, 0, 0).U32(0, 0, 0, 0, 0, 0, 0, 0).Byte(4).Text("body").U32(0);
            CarVertices(w, firstBlockZ);
            w.U32(0, subPartCount);
        }

        private static void CarPartEnd(ModelWriter w, short secondBlockZ)
        {
            w.U32(0);
            CarVertices(w, secondBlockZ);
            w.U32(0).Byte(0).U32(0, 0, 0, 0, 0, 0);
        }

        // Four SHORT4N vertices (-1, -1, -z), (1, 1, z), (1, -1, z) and (-1, 1, -z), z in 32767ths;
        // none when z is -1.
        private static void CarVertices(ModelWriter w, short z)
        {
            if (z < 0)
            {
                w.U32(0, 8);
                return;
            }
            w.U32(4, 8).I16(-32767, -32767, (short)-z, 32767, 32767, 32767, z, 32767);
            w.I16(32767, -32767, z, 32767, -32767, 32767, (short)-z, 32767);
        }

        private static void CarSubPart(ModelWriter w, int lod, int indexSize, params int[] indices)
        {
            w.U32(0).Byte(0).F(0.5f, 2, 0.25f, 4).Zeros(52).U32(4).Text("mesh").U32((uint)lod).Zeros(64);
            w.U32((uint)indices.Length, (uint)indexSize);
            foreach (int index in indices)
            {
                if (indexSize == 2)
                {
                    w.U16((ushort)index);
                }
                else
                {
                    w.U32((uint)(index == 65535 ? 16777215 : index));
                }
            }
            w.U32(0);
        }
    }
}
