using System.IO;
using Xunit;

namespace ForzaStudio.Tests
{
    public class TrackPartTests
    {
        private static readonly ushort[] Leaves = new ushort[] { 0, 1, 2, 3, 65535, 3, 2, 1 };
        private static readonly ushort[] Trunk = new ushort[] { 3, 1, 2 };

        private static void AssertTreePart(ForzaTrackPart part)
        {
            Assert.Equal("maple", part.TrackName);
            Assert.Equal("tree", part.ObjectType);
            Assert.Equal("oak_big", part.Name);
            Assert.Equal(2, part.Subparts.Length);
            Assert.Equal("leaves", part.Subparts[0].Name);
            Assert.Equal(new int[] { 0, 1, 2, 2, 1, 3, 3, 2, 1 }, part.Subparts[0].Indices);
            Assert.Equal(3, part.Subparts[0].FaceCount);
            Assert.Equal(4, part.Subparts[0].VertexCount);
            Assert.Equal("trunk", part.Subparts[1].Name);
            Assert.Equal(new int[] { 0, 1, 2 }, part.Subparts[1].Indices);
            Assert.Equal(1f, part.Subparts[1].Vertices[0].position.X);
            Assert.Equal(1f, part.Subparts[1].Vertices[0].position.Y);
            Assert.Equal(5f, part.Subparts[1].Vertices[0].position.Z);
            Assert.Equal(4, part.FaceCount);
            Assert.Equal(7, part.VertexCount);
        }

        [Fact]
        public void LoadsTrackPartFromFile()
        {
            string path = ModelWriter.Save("maple001.rmb.bin", ModelFiles.TrackPart(4, Leaves, Trunk));
            AssertTreePart(new ForzaTrackPart(path));
        }

        [Fact]
        public void LoadsTrackPartFromStream()
        {
            MemoryStream data = new MemoryStream(ModelFiles.TrackPart(4, Leaves, Trunk));
            AssertTreePart(new ForzaTrackPart("maple001.rmb.bin", new EndianStream(data, true)));
        }

        private static ForzaTrackPart Read(byte[] bytes)
        {
            return new ForzaTrackPart("maple001.rmb.bin", new EndianStream(new MemoryStream(bytes), true));
        }

        [Fact]
        public void RefusesBrokenTrackParts()
        {
            Assert.Throws<InvalidDataException>(() => Read(ModelFiles.TrackPart(1000, Leaves, Trunk)));
            InvalidDataException outOfRange = Assert.Throws<InvalidDataException>(
                () => Read(ModelFiles.TrackPart(4, Leaves, new ushort[] { 3, 1, 9 })));
            Assert.Equal("Vertex index out of range.", outOfRange.Message);
            byte[] bytes = ModelFiles.TrackPart(4, Leaves, Trunk);
            byte[] cut = new byte[bytes.Length - 6];
            System.Array.Copy(bytes, cut, cut.Length);
            Assert.Throws<EndOfStreamException>(() => Read(cut));
        }
    }
}
