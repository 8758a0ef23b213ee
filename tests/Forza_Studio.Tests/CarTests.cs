using System.IO;
using Microsoft.Xna.Framework;
using Xunit;

namespace ForzaStudio.Tests
{
    public class CarTests
    {
        private static void AssertPosition(float x, float y, float z, Vector3 position)
        {
            Assert.Equal(x, position.X);
            Assert.Equal(y, position.Y);
            Assert.Equal(z, position.Z);
        }

        [Fact]
        public void LoadsCar()
        {
            ForzaCar car = new ForzaCar(ModelWriter.Save("car.carbin", ModelFiles.Car(2)));
            Assert.Equal(2, car.Parts.Length);
            ForzaCarPart body = car.Parts[0];
            Assert.Equal(2, body.SubParts.Length);

            ForzaCarSubPart strip = body.SubParts[0];
            Assert.Equal(0, strip.Lod);
            Assert.Equal(0.5f, strip.XUVOffset);
            Assert.Equal(2f, strip.XUVScale);
            Assert.Equal(0.25f, strip.YUVOffset);
            Assert.Equal(4f, strip.YUVScale);
            Assert.Equal(new int[] { 0, 1, 2, 2, 1, 3, 0, 2, 3 }, strip.Indices);
            Assert.Equal(2, strip.TriangleStrips.Count);
            Assert.Equal(new int[] { 0, 1, 2, 3 }, strip.TriangleStrips[0]);
            Assert.Equal(new int[] { 0, 2, 3 }, strip.TriangleStrips[1]);
            AssertPosition(8, -2, -2, strip.Vertices[0].position);
            Assert.Equal(3, strip.FaceCount);
            Assert.Equal(4, strip.VertexCount);

            ForzaCarSubPart wide = body.SubParts[1];
            Assert.Equal(1, wide.Lod);
            Assert.Equal(new int[] { 0, 1, 2, 0, 2, 3 }, wide.Indices);
            AssertPosition(8, 2, -2, wide.Vertices[0].position);
            Assert.Equal(5, body.FaceCount);
            Assert.Equal(8, body.VertexCount);

            ForzaCarSubPart wheel = car.Parts[1].SubParts[0];
            AssertPosition(-1, -1, -1, wheel.Vertices[0].position);
            Assert.Equal(3, car.Parts[1].FaceCount);
            Assert.Equal(4, car.Parts[1].VertexCount);
            Assert.Equal(8, car.FaceCount);
            Assert.Equal(12, car.VertexCount);

            // A body flat in z: its z is the part's, not a division by a zero extent.
            ForzaCar flat = new ForzaCar(ModelWriter.Save("flat.carbin", ModelFiles.Car(2, 0)));
            AssertPosition(8, -2, 0, flat.Parts[0].SubParts[0].Vertices[0].position);
        }

        [Fact]
        public void ReadsCarRules()
        {
            ForzaCar type2 = new ForzaCar(ModelWriter.Save("type2.carbin", ModelFiles.Car(2)));
            ForzaCar type1 = new ForzaCar(ModelWriter.Save("type1.carbin", ModelFiles.Car(1)));
            Assert.Equal(type2.FaceCount, type1.FaceCount);
            Assert.Equal(type2.VertexCount, type1.VertexCount);
            Assert.Equal(type2.Parts[0].SubParts[1].Indices, type1.Parts[0].SubParts[1].Indices);
            AssertPosition(8, 2, -2, type1.Parts[0].SubParts[1].Vertices[0].position);

            // A strip 0 1 2 2 3: the two degenerate triangles stay in the list as zeros.
            ForzaCarSubPart wheel = type2.Parts[1].SubParts[0];
            Assert.Equal(new int[] { 0, 1, 2, 0, 0, 0, 0, 0, 0 }, wheel.Indices);
            Assert.Equal(3, wheel.FaceCount);
        }

        [Fact]
        public void RefusesPartCountBeyondData()
        {
            string path = ModelWriter.Save("huge.carbin", new ModelWriter().U32(2, 1000).ToArray());
            Assert.Throws<InvalidDataException>(() => new ForzaCar(path));
        }
    }
}
