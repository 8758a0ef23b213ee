using System;
using Microsoft.Xna.Framework.Graphics;

namespace ForzaStudio.Example
{
    /// <summary>
    /// Prints a model's parts and counts, draws it on the stand-in GraphicsDevice and prints what was drawn.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: ForzaStudio.Example FILE (a .carbin car or a .rmb.bin track part)");
                return 1;
            }
            ForzaObject model;
            try
            {
                if (args[0].EndsWith(".carbin"))
                {
                    model = new ForzaCar(args[0]);
                }
                else
                {
                    model = new ForzaTrackPart(args[0]);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
            using (model)
            {
                ForzaCar car = model as ForzaCar;
                ForzaTrackPart track = model as ForzaTrackPart;
                if (car != null)
                {
                    for (int i = 0; i < car.Parts.Length; i++)
                    {
                        Console.WriteLine("Part {0}", i);
                        foreach (ForzaCarSubPart subPart in car.Parts[i].SubParts)
                        {
                            Console.WriteLine("  LOD {0}: {1} faces, {2} vertices", subPart.Lod, subPart.FaceCount, subPart.VertexCount);
                        }
                    }
                }
                else
                {
                    Console.WriteLine("Track {0}, {1} {2}", track.TrackName, track.ObjectType, track.Name);
                    foreach (ForzaTrackSubPart subPart in track.Subparts)
                    {
                        Console.WriteLine("  {0}: {1} faces, {2} vertices", subPart.Name, subPart.FaceCount, subPart.VertexCount);
                    }
                }
                Console.WriteLine("Total: {0} faces, {1} vertices", model.FaceCount, model.VertexCount);
                GraphicsDevice device = new GraphicsDevice();
                model.Draw(ref device);
                Console.WriteLine("Drawn: {0} primitives", device.PrimitivesDrawn);
            }
            return 0;
        }
    }
}
