/*
 * Loads one track object from its own file or from a given stream. It derives a track name from
 * the file name and skips a fixed header. The stored name is split into a lowercase type prefix
 * and the rest. A shared vertex pool is read next, then each sub-part is read and processed in
 * turn against it. Face, vertex and degenerate counts are summed from the sub-parts on every
 * access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace ForzaStudio
{
    /// <summary>
    /// Internal structure class, do not use.
    /// Use the ForzaTrack class instead.
    /// </summary>
    public class ForzaTrackPart : ForzaObject
    {
        public string Name { get { return name; } }
        public ForzaTrackSubPart[] Subparts;
        public string TrackName;
        public string ObjectType;

        public override ForzaVersion Version
        {
            get
            {
                return ForzaVersion.Unknown;
            }
        }

        /// <summary>
        /// Recomputed from the sub-parts on each read, as are the face and degenerate counts below.
        /// </summary>
        public override int VertexCount
        {
            get
            {
                int count = 0;
                foreach (ForzaTrackSubPart subPart in Subparts)
                {
                    count += subPart.VertexCount;
                }
                return count;
            }
        }

        public override int FaceCount
        {
            get
            {
                int count = 0;
                foreach (ForzaTrackSubPart subPart in Subparts)
                {
                    count += subPart.FaceCount;
                }
                return count;
            }
        }

        public override int DegenerateCount
        {
            get
            {
                int count = 0;
                foreach (ForzaTrackSubPart subPart in Subparts)
                {
                    count += subPart.DegenerateCount;
                }
                return count;
            }
        }

        /// <summary>
        /// Uses filename as given, so any directory part stays in the track name. The name keeps
        /// only what comes before the three characters that precede the first '.'; e.g. "Abc001.x"
        /// gives "Abc". A name with no '.' or with a '.' in its first three characters makes Remove
        /// throw.
        /// </summary>
        public ForzaTrackPart(string filename, EndianStream stream) : base(stream)
        {
            this.Initialize(filename.Remove(filename.IndexOf('.') - 3), stream);
        }

        /// <summary>
        /// Opens the file for reading while allowing other readers and writers. It applies the same
        /// name rule to the file name without its directory, and closes both streams once
        /// Initialize returns.
        /// </summary>
        public ForzaTrackPart(string filename)
        {
            using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (EndianStream endianStream = new EndianStream(fileStream, true))
                {
                    string shortName = Path.GetFileName(filename);
                    this.Initialize(shortName.Remove(shortName.IndexOf('.') - 3), endianStream);
                }
            }
        }

        private void Initialize(string trackName, EndianStream stream)
        {
            this.stream = new EndianStream(stream, true);
            this.TrackName = trackName;
            // Skips a fixed 176-byte header that precedes the name.
            Stream.Position += 176;
            int length = Stream.ReadInt32();
            name = Stream.ReadASCII(length);
            // Example: "Road_Left01" gives ObjectType "road" and name "Left01". A name without '_'
            // makes the Substring call throw, since the prefix is then the whole name.
            ObjectType = name.Split('_')[0].ToLower();
            name = name.Substring(ObjectType.Length + 1);
            Stream.ReadUInt32();
            uint vertexCount = Stream.ReadUInt32();
            uint vertexSize = Stream.ReadUInt32();
            // Element size 1 only rejects a count larger than the bytes left; each vertex takes
            // vertexSize bytes.
            CheckCount(vertexCount, 1);
            ForzaVertex[] vertices = new ForzaVertex[vertexCount];
            for (int i = 0; i < vertexCount; i++)
            {
                vertices[i] = new ForzaVertex(ForzaVersion.Forza3, ForzaObjectType.TrackObject, this.Stream, vertexSize);
            }
            Stream.ReadUInt32();
            uint subObjectCount = Stream.ReadUInt32();
            Stream.ReadUInt32();
            Stream.ReadUInt32();
            CheckCount(subObjectCount, 1);
            this.Subparts = new ForzaTrackSubPart[subObjectCount];
            for (int i = 0; i < subObjectCount; i++)
            {
                // Each sub-part reads its section and is processed against the shared pool
                // straight away. ProcessData reads nothing from the stream, so interleaving it
                // with the reads keeps the stream order intact.
                Subparts[i] = new ForzaTrackSubPart(this);
                Subparts[i].ProcessData(ref vertices);
            }
        }

        /// <summary>
        /// Throws InvalidDataException when count is negative or count times elementSize exceeds
        /// the bytes left in the stream.
        /// </summary>
        private void CheckCount(long count, long elementSize)
        {
            if (count < 0 || count * elementSize > stream.Length - stream.Position)
            {
                throw new InvalidDataException("Count exceeds the remaining data.");
            }
        }

        public override void Draw(ref GraphicsDevice device)
        {
            foreach (ForzaTrackSubPart subPart in Subparts)
            {
                subPart.Draw(ref device);
            }
        }

        public override void Dispose()
        {
            // Disposes sub-parts in array order.
            foreach (ForzaTrackSubPart subPart in Subparts)
            {
                subPart.Dispose();
            }
        }
    }
}
