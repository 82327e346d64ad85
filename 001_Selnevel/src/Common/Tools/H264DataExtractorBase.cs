using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// Reads the boxes of an MP4/QuickTime clip: box lookup, the track tables of the moov box and
    /// the free box carrying the milliseconds of the creation time.
    /// </summary>
    public abstract class H264DataExtractorBase : IDisposable
    {
        #region Public Methed
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public virtual void Dispose()
        {
        }
        #endregion Public Methed
        #region Protected Methed
        /// <summary>
        /// Seeks the box of the specified type among the boxes that start at the specified offset.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="from">The offset of the first box.</param>
        /// <param name="boxType">The four-character box type.</param>
        /// <returns>The offset just after the box type, or -1 when the box is not found.</returns>
        protected long Seek(byte[] data, long from, string boxType)
        {
            return Seek(data, from, data.Length, boxType);
        }

        /// <summary>
        /// Analyzes the trak atoms of the moov atom into the tracks, the video track first.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="moovPos">The offset just after the moov box type.</param>
        /// <param name="fileData">The file data.</param>
        /// <returns><c>true</c> if a video track was read; otherwise, <c>false</c>.</returns>
        protected bool AnalyzeTRAKAtom(byte[] data, long moovPos, ref FileData fileData)
        {
            long moovEnd = GetBoxEnd(data, moovPos);
            // A moov box that runs past the end of the data belongs to a truncated file.
            if (moovEnd > data.Length)
            {
                return false;
            }
            List<Track> tracks = new List<Track>();
            int videoTrackCount = 0;
            for (long trakPos = Seek(data, moovPos, moovEnd, "trak"); trakPos >= 0; trakPos = Seek(data, GetBoxEnd(data, trakPos), moovEnd, "trak"))
            {
                bool isVideo;
                Track track = AnalyzeTrack(data, trakPos, out isVideo);
                if (track == null)
                {
                    return false;
                }
                tracks.Insert(isVideo ? videoTrackCount++ : tracks.Count, track);
            }
            fileData.Tracks = tracks.ToArray();
            return videoTrackCount > 0;
        }

        /// <summary>
        /// Analyzes the free atom of the moov atom for the milliseconds of the creation time.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="moovPos">The offset just after the moov box type.</param>
        /// <param name="fileData">The file data.</param>
        protected void AnalyzeFREEAtom(byte[] data, long moovPos, ref FileData fileData)
        {
            long moovEnd = GetBoxEnd(data, moovPos);
            for (long position = Seek(data, moovPos, moovEnd, "free"); position >= 0; position = Seek(data, GetBoxEnd(data, position), moovEnd, "free"))
            {
                // The payload is "CRTM", the milliseconds (uint16), the time-zone offset in minutes
                // (int16) and the host name; a free box without the tag is ignored.
                if (position + 6 <= moovEnd && Encoding.ASCII.GetString(data, (int)position, 4) == "CRTM")
                {
                    fileData.CreationMilliSecondSection = ReadUInt16(data, position + 4);
                    return;
                }
            }
        }
        #endregion Protected Methed
        #region Private Methed
        /// <summary>
        /// Seeks the box of the specified type among the boxes from the specified offset to the end.
        /// </summary>
        private static long Seek(byte[] data, long from, long end, string boxType)
        {
            for (long position = from; position >= 0 && position + 8 <= end; )
            {
                if (Encoding.ASCII.GetString(data, (int)position + 4, 4) == boxType)
                {
                    return position + 8;
                }
                long size = ReadUInt32(data, position);
                // A size of 1 means a 64-bit size follows the type; a size of 0 means the box runs
                // to the end, so no box follows it.
                if (size == 1 && position + 16 <= end)
                {
                    size = (long)ReadUInt64(data, position + 8);
                }
                if (size < 8)
                {
                    break;
                }
                position += size;
            }
            return -1;
        }

        /// <summary>
        /// Gets the end offset of the box whose type ends at the specified offset.
        /// </summary>
        private static long GetBoxEnd(byte[] data, long position)
        {
            long size = ReadUInt32(data, position - 8);
            if (size == 1)
            {
                return position - 8 + (long)ReadUInt64(data, position);
            }
            return size == 0 ? data.Length : position - 8 + size;
        }

        /// <summary>
        /// Analyzes one trak atom.
        /// </summary>
        private static Track AnalyzeTrack(byte[] data, long trakPos, out bool isVideo)
        {
            isVideo = false;
            long trakEnd = GetBoxEnd(data, trakPos);
            long tkhd = Seek(data, trakPos, trakEnd, "tkhd");
            long mdia = Seek(data, trakPos, trakEnd, "mdia");
            if (tkhd < 0 || mdia < 0)
            {
                return null;
            }
            long mdiaEnd = GetBoxEnd(data, mdia);
            long mdhd = Seek(data, mdia, mdiaEnd, "mdhd");
            long hdlr = Seek(data, mdia, mdiaEnd, "hdlr");
            long minf = Seek(data, mdia, mdiaEnd, "minf");
            long stbl = minf < 0 ? -1 : Seek(data, minf, GetBoxEnd(data, minf), "stbl");
            if (mdhd < 0 || hdlr < 0 || stbl < 0)
            {
                return null;
            }
            long stblEnd = GetBoxEnd(data, stbl);
            long stsd = Seek(data, stbl, stblEnd, "stsd");
            long stts = Seek(data, stbl, stblEnd, "stts");
            long stss = Seek(data, stbl, stblEnd, "stss");
            long stsz = Seek(data, stbl, stblEnd, "stsz");
            long stsc = Seek(data, stbl, stblEnd, "stsc");
            long stco = Seek(data, stbl, stblEnd, "stco");
            bool isChunkOffset64 = stco < 0;
            if (isChunkOffset64)
            {
                stco = Seek(data, stbl, stblEnd, "co64");
            }
            if (stsd < 0 || stts < 0 || stsz < 0 || stsc < 0 || stco < 0)
            {
                return null;
            }
            isVideo = Encoding.ASCII.GetString(data, (int)hdlr + 8, 4) == "vide";

            Track track = new Track();
            // The mdhd times count seconds from 1904-01-01 00:00:00, with 64-bit fields in version 1.
            ulong creationTime;
            if (data[mdhd] == 1)
            {
                creationTime = ReadUInt64(data, mdhd + 4);
                track.TimeScale = ReadUInt32(data, mdhd + 20);
                track.Duration = (uint)ReadUInt64(data, mdhd + 24);
            }
            else
            {
                creationTime = ReadUInt32(data, mdhd + 4);
                track.TimeScale = ReadUInt32(data, mdhd + 12);
                track.Duration = ReadUInt32(data, mdhd + 16);
            }
            track.CreationTime = new DateTime(1904, 1, 1).AddSeconds(creationTime);

            // Each sample entry is kept whole from its size field.
            long stsdEnd = GetBoxEnd(data, stsd);
            long entryPos = stsd + 8;
            for (uint i = ReadUInt32(data, stsd + 4); i > 0; i--)
            {
                long entrySize = ReadUInt32(data, entryPos);
                if (entrySize < 8 || entryPos + entrySize > stsdEnd)
                {
                    return null;
                }
                byte[] entry = new byte[entrySize];
                Array.Copy(data, entryPos, entry, 0, entrySize);
                track.CodecInformations.Add(entry);
                entryPos += entrySize;
            }

            // The size is the 16.16 fixed-point width and height of tkhd, or else the width and
            // height of the visual sample entry.
            long sizePos = tkhd + (data[tkhd] == 1 ? 88 : 76);
            track.VideoSize = new Size(ReadUInt32(data, sizePos) / 65536.0, ReadUInt32(data, sizePos + 4) / 65536.0);
            if (isVideo && track.VideoSize.Width == 0 && track.CodecInformations.Count > 0)
            {
                track.VideoSize = new Size(ReadUInt16(track.CodecInformations[0], 32), ReadUInt16(track.CodecInformations[0], 34));
            }

            // stsz: a common sample size, the sample count, then one size per sample when the
            // common size is 0.
            uint sampleSize = ReadUInt32(data, stsz + 4);
            track.SampleCount = ReadUInt32(data, stsz + 8);
            track.Samples = new Sample[track.SampleCount];
            for (uint i = 0; i < track.SampleCount; i++)
            {
                track.Samples[i] = new Sample
                {
                    SampleSize = sampleSize != 0 ? sampleSize : ReadUInt32(data, stsz + 12 + 4 * i),
                    IsKeyFrame = stss < 0,
                };
            }

            // stts: runs of (sample count, delta).
            long index = 0;
            for (uint i = 0, count = ReadUInt32(data, stts + 4); i < count; i++)
            {
                uint delta = ReadUInt32(data, stts + 12 + 8 * i);
                for (uint j = ReadUInt32(data, stts + 8 + 8 * i); j > 0 && index < track.SampleCount; j--)
                {
                    track.Samples[index++].Delta = delta;
                }
            }

            // stss: the 1-based numbers of the key frames; without it every sample is a key frame.
            track.KeyFrameCount = track.SampleCount;
            if (stss >= 0)
            {
                track.KeyFrameCount = ReadUInt32(data, stss + 4);
                for (uint i = 0; i < track.KeyFrameCount; i++)
                {
                    uint number = ReadUInt32(data, stss + 8 + 4 * i);
                    if (number >= 1 && number <= track.SampleCount)
                    {
                        track.Samples[number - 1].IsKeyFrame = true;
                    }
                }
            }

            // stsc: runs of (first chunk, samples per chunk, 1-based sample description index)
            // that map the samples to the chunk offsets of stco or co64.
            uint chunkCount = ReadUInt32(data, stco + 4);
            track.IsCorrectChunkOffset = true;
            index = 0;
            for (uint i = 0, count = ReadUInt32(data, stsc + 4); i < count; i++)
            {
                long stscEntry = stsc + 8 + 12 * i;
                uint lastChunk = i + 1 < count ? ReadUInt32(data, stscEntry + 12) - 1 : chunkCount;
                uint samplesPerChunk = ReadUInt32(data, stscEntry + 4);
                int descriptionIndex = (int)ReadUInt32(data, stscEntry + 8) - 1;
                for (uint chunk = ReadUInt32(data, stscEntry); chunk <= lastChunk; chunk++)
                {
                    long chunkOffset = isChunkOffset64 ? (long)ReadUInt64(data, stco + 8 + 8 * (chunk - 1)) : ReadUInt32(data, stco + 8 + 4 * (chunk - 1));
                    long sampleEnd = chunkOffset;
                    for (uint j = 0; j < samplesPerChunk && index < track.SampleCount; j++, index++)
                    {
                        track.Samples[index].ChunkOffset = chunkOffset;
                        track.Samples[index].SampleDescriptionIndex = descriptionIndex;
                        sampleEnd += track.Samples[index].SampleSize;
                        // Offsets that point past the data come from a clip cut out of a stream.
                        if (sampleEnd > data.Length)
                        {
                            track.IsCorrectChunkOffset = false;
                        }
                    }
                }
            }
            return track;
        }

        /// <summary>
        /// Reads a big-endian 16-bit value.
        /// </summary>
        private static ushort ReadUInt16(byte[] data, long position)
        {
            return (ushort)(data[position] << 8 | data[position + 1]);
        }

        /// <summary>
        /// Reads a big-endian 32-bit value.
        /// </summary>
        private static uint ReadUInt32(byte[] data, long position)
        {
            return (uint)ReadUInt16(data, position) << 16 | ReadUInt16(data, position + 2);
        }

        /// <summary>
        /// Reads a big-endian 64-bit value.
        /// </summary>
        private static ulong ReadUInt64(byte[] data, long position)
        {
            return (ulong)ReadUInt32(data, position) << 32 | ReadUInt32(data, position + 4);
        }
        #endregion Private Methed
        #region Nested Class
        /// <summary>
        /// The analysed file: its data, its tracks and the milliseconds of its creation time.
        /// </summary>
        protected class FileData : IDisposable
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="FileData" /> class.
            /// </summary>
            public FileData()
            {
                CreationMilliSecondSection = int.MinValue;
            }

            /// <summary>Gets or sets the data.</summary>
            public byte[] Data { get; set; }
            /// <summary>Gets or sets the tracks, the video track first.</summary>
            public Track[] Tracks { get; set; }
            /// <summary>Gets or sets the milliseconds of the creation time; int.MinValue when the file has none.</summary>
            public int CreationMilliSecondSection { get; set; }

            /// <summary>
            /// Releases unmanaged and - optionally - managed resources.
            /// </summary>
            public void Dispose()
            {
                Data = null;
                Tracks = null;
            }
        }

        /// <summary>
        /// One track of the moov atom.
        /// </summary>
        protected class Track
        {
            /// <summary>Gets or sets the time scale (units per second).</summary>
            public uint TimeScale { get; set; }
            /// <summary>Gets or sets the duration in time scale units.</summary>
            public uint Duration { get; set; }
            /// <summary>Gets or sets the creation time.</summary>
            public DateTime CreationTime { get; set; }
            /// <summary>Gets or sets the sample count.</summary>
            public uint SampleCount { get; set; }
            /// <summary>Gets or sets the key frame count.</summary>
            public uint KeyFrameCount { get; set; }
            /// <summary>Gets or sets the samples.</summary>
            public Sample[] Samples { get; set; }
            /// <summary>Gets the sample entries of stsd, each from its size field.</summary>
            public List<byte[]> CodecInformations { get; } = new List<byte[]>();
            /// <summary>Gets or sets the video size.</summary>
            public Size VideoSize { get; set; }
            /// <summary>Gets or sets a value indicating whether the chunk offsets point inside the data.</summary>
            public bool IsCorrectChunkOffset { get; set; }
        }

        /// <summary>
        /// One sample of a track.
        /// </summary>
        protected class Sample
        {
            /// <summary>Gets or sets the offset of the chunk holding the sample.</summary>
            public long ChunkOffset { get; set; }
            /// <summary>Gets or sets the sample size.</summary>
            public uint SampleSize { get; set; }
            /// <summary>Gets or sets the 0-based sample description index.</summary>
            public int SampleDescriptionIndex { get; set; }
            /// <summary>Gets or sets the duration in time scale units.</summary>
            public uint Delta { get; set; }
            /// <summary>Gets or sets a value indicating whether the sample is a key frame.</summary>
            public bool IsKeyFrame { get; set; }
        }

        /// <summary>
        /// One video frame.
        /// </summary>
        public class Frame : IDisposable
        {
            /// <summary>Gets or sets the data.</summary>
            public byte[] Data { get; set; }
            /// <summary>Gets or sets the time.</summary>
            public DateTime Time { get; set; }
            /// <summary>Gets or sets the duration in milliseconds.</summary>
            public double Duration { get; set; }
            /// <summary>Gets or sets a value indicating whether the frame is a key frame.</summary>
            public bool IsKeyFrame { get; set; }
            /// <summary>Gets or sets the sample entry of the frame.</summary>
            public byte[] CodecInformation { get; set; }

            /// <summary>
            /// Releases unmanaged and - optionally - managed resources.
            /// </summary>
            public void Dispose()
            {
                Data = null;
                CodecInformation = null;
            }
        }
        #endregion Nested Class
    }
}
