using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace ForzaStudio.Tests
{
    public class DrawTests
    {
        [Fact]
        public void DrawsAndReleasesModels()
        {
            ForzaCar car = new ForzaCar(ModelWriter.Save("drawn.carbin", ModelFiles.Car(2)));
            ForzaTrackPart track = new ForzaTrackPart("maple001.rmb.bin", new EndianStream(new MemoryStream(
                ModelFiles.TrackPart(4, new ushort[] { 0, 1, 2, 3 }, new ushort[] { 3, 1, 2 })), true));
            foreach (ForzaObject model in new ForzaObject[] { car, track })
            {
                GraphicsDevice device = new GraphicsDevice();
                model.Draw(ref device);
                VertexDeclaration declaration = device.VertexDeclaration;
                Assert.NotNull(declaration);
                // The next frame draws with the same declaration, and Dispose releases it.
                model.Draw(ref device);
                Assert.Same(declaration, device.VertexDeclaration);
                Assert.Equal(2 * model.FaceCount, device.PrimitivesDrawn);
                model.Dispose();
                Assert.True(declaration.IsDisposed);
            }
            foreach (ForzaCarPart part in car.Parts)
            {
                foreach (ForzaCarSubPart subPart in part.SubParts)
                {
                    Assert.Null(subPart.Indices);
                    Assert.Null(subPart.Vertices);
                }
            }
            foreach (ForzaTrackSubPart subPart in track.Subparts)
            {
                Assert.Null(subPart.Indices);
                Assert.Null(subPart.Vertices);
            }
        }
    }
}
