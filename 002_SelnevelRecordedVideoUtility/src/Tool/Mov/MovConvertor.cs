/*
 * Writes a QuickTime movie with a single video track. CreateVideoFile writes ftyp and an mdat
 * header with a placeholder size, each AddImage appends one sample's bytes and records its offset,
 * size, duration and sample entry, and Close builds moov from those records and patches the mdat
 * size. The calls must go CreateVideoFile, then any number of AddImage calls, then Close; without
 * an open stream, AddImage returns false and Close does nothing. Identical sample entries are
 * stored once and referred to by index. The creation milliseconds, time zone and host name go into
 * a free box inside moov.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Selnevel.RecordedVideoUtility.Tool.Mov
{
    /// <summary>
    /// 画像・映像フレームからQuickTimeの.movファイルを作成する
    /// </summary>
    public class MovConvertor
    {
        /// <summary>
        /// 動画の種類 (MP4V: JPEG画像をMotion-JPEGのサンプルとして格納、H264: H.264のフレームを格納)
        /// </summary>
        public enum VideoType
        {
            MP4V,
            H264
        }

        // Sample durations are counted at 90 kHz, the movie header in milliseconds.
        private const uint MEDIA_TIME_SCALE = 90000;
        private const uint MOVIE_TIME_SCALE = 1000;

        // MOV times count seconds from 1904-01-01.
        private static readonly DateTime BASE_TIME = new DateTime(1904, 1, 1, 0, 0, 0);

        /// <summary>
        /// Offset is the absolute file position of the sample's bytes, Delta its duration in 90 kHz
        /// units, and EntryIndex a zero-based index into sampleEntries.
        /// </summary>
        private class Sample
        {
            public long Offset;
            public int Size;
            public uint Delta;
            public int EntryIndex;
            public bool IsKeyFrame;
        }

        private FileStream fileStream = null;
        private long fileSize = 0;
        /// <summary>
        /// File position of the mdat size field, patched by Close.
        /// </summary>
        private long mdatPosition = 0;
        private VideoType videoType = VideoType.H264;
        private List<Sample> samples = new List<Sample>();
        private List<byte[]> sampleEntries = new List<byte[]>();
        /// <summary>
        /// Running sum of the requested durations in ms; totalDuration is the sum of the deltas
        /// already assigned, in 90 kHz units.
        /// </summary>
        private double totalMilliSeconds = 0;
        private long totalDuration = 0;
        private DateTime creationTime = DateTime.MinValue;
        private double timeZoneMinutes = 0;
        private string hostName = string.Empty;
        private int width = 0;
        private int height = 0;

        public MovConvertor()
        {
        }

        /// <summary>
        /// 書き込んだバイト数
        /// </summary>
        public long FileSize
        {
            get { return this.fileSize; }
        }

        /// <summary>
        /// 動画ファイルを作成する
        /// </summary>
        /// <param name="path">作成するファイルのパス</param>
        /// <param name="type">動画の種類</param>
        /// <returns>作成できたかどうか</returns>
        public bool CreateVideoFile(string path, VideoType type)
        {
            try
            {
                // FileMode.Create replaces any existing file.
                this.fileStream = new FileStream(path, FileMode.Create, FileAccess.Write);
                this.videoType = type;
                Write(Box("ftyp", Encoding.ASCII.GetBytes("qt  "), UInt32(0x00000200), Encoding.ASCII.GetBytes("qt  ")));
                // The mdat size is written by Close, once the samples are known.
                this.mdatPosition = this.fileSize;
                Write(UInt32(0));
                Write(Encoding.ASCII.GetBytes("mdat"));
                return true;
            }
            catch
            {
                // Frees the stream so a failed create leaves the converter closed.
                if (this.fileStream != null)
                {
                    this.fileStream.Close();
                    this.fileStream = null;
                }
                return false;
            }
        }

        /// <summary>
        /// 追加できる残りのバイト数 (サンプルの位置が32ビットに収まる範囲)
        /// </summary>
        public long GetAddMaxSize()
        {
            // Example: after 100 bytes, 4294967195 bytes remain before a sample offset would
            // exceed 32 bits.
            return Math.Max(uint.MaxValue - this.fileSize, 0);
        }

        /// <summary>
        /// 1画像 (1フレーム) を追加する
        /// </summary>
        /// <param name="data">JPEG画像、またはH.264のフレーム</param>
        /// <param name="codecInfo">H.264のサンプルエントリ (avc1)。JPEGはnull</param>
        /// <param name="time">撮影時刻 (GMT)。最初の画像の時刻を作成日時とする</param>
        /// <param name="timeZoneMinutes">時差 (分)</param>
        /// <param name="duration">表示時間 (ms)</param>
        /// <param name="isKeyFrame">キーフレームかどうか</param>
        /// <param name="hostName">カメラのホスト名</param>
        /// <returns>追加できたかどうか</returns>
        public bool AddImage(byte[] data, byte[] codecInfo, DateTime time, double timeZoneMinutes, double duration, bool isKeyFrame, string hostName)
        {
            // Rejects data that would push bytes past the 32-bit offsets stored in stco.
            if (this.fileStream == null || data == null || data.Length > GetAddMaxSize())
            {
                return false;
            }

            byte[] entry = (this.videoType == VideoType.H264) ? codecInfo : CreateJpegSampleEntry(data);
            // A visual sample entry holds its width and height at bytes 32-35.
            if (entry == null || entry.Length < 36)
            {
                return false;
            }
            // Linear search by content, so a repeated avc1 entry reuses its index.
            int entryIndex = this.sampleEntries.FindIndex(x => x.SequenceEqual(entry));
            if (entryIndex < 0)
            {
                this.sampleEntries.Add(entry);
                entryIndex = this.sampleEntries.Count - 1;
            }

            if (this.samples.Count == 0)
            {
                // Only the first sample sets the creation time, time zone, host name and size;
                // later entries with other sizes do not change them.
                this.creationTime = time;
                this.timeZoneMinutes = timeZoneMinutes;
                this.hostName = hostName ?? string.Empty;
                this.width = (entry[32] << 8) | entry[33];
                this.height = (entry[34] << 8) | entry[35];
            }

            // The running total is rounded, so the sample times do not drift from the durations.
            this.totalMilliSeconds += Math.Max(duration, 0);
            // Example: 33.33 ms per frame gives totals of 3000 and 5999 units, so the deltas are
            // 3000 and 2999, and their sum always equals the rounded total. Negative durations
            // count as 0.
            long endDuration = (long)Math.Round(this.totalMilliSeconds * MEDIA_TIME_SCALE / 1000);
            Sample sample = new Sample
            {
                Offset = this.fileSize,
                Size = data.Length,
                Delta = (uint)(endDuration - this.totalDuration),
                EntryIndex = entryIndex,
                IsKeyFrame = isKeyFrame || this.videoType == VideoType.MP4V,
            };
            this.totalDuration = endDuration;

            try
            {
                Write(data);
            }
            catch (IOException)
            {
                return false;
            }
            // Recorded only after the write succeeds, so a failed sample is left out of moov.
            this.samples.Add(sample);
            return true;
        }

        /// <summary>
        /// 動画情報 (moov) を書き込み、ファイルを閉じる
        /// </summary>
        public void Close()
        {
            if (this.fileStream == null)
            {
                return;
            }
            try
            {
                // Taken before moov is appended: the 8-byte header plus all sample bytes. With no
                // samples it is 8.
                long mdatSize = this.fileSize - this.mdatPosition;
                Write(CreateMoov());
                this.fileStream.Position = this.mdatPosition;
                // Seeks back over the placeholder written by CreateVideoFile; the size is
                // truncated to 32 bits.
                this.fileStream.Write(UInt32((uint)mdatSize), 0, 4);
            }
            finally
            {
                // Closed even if writing moov throws, and the converter then counts as closed.
                this.fileStream.Close();
                this.fileStream = null;
            }
        }

        private void Write(byte[] data)
        {
            // fileSize advances after each write and so is the offset of the next byte, which
            // becomes the next sample's Offset.
            this.fileStream.Write(data, 0, data.Length);
            this.fileSize += data.Length;
        }

        private byte[] CreateMoov()
        {
            // Seconds since BASE_TIME; a time at or before it gives 0.
            uint creation = (this.creationTime > BASE_TIME) ? (uint)(this.creationTime - BASE_TIME).TotalSeconds : 0;
            uint movieDuration = (uint)Math.Round(this.totalMilliSeconds * MOVIE_TIME_SCALE / 1000);
            byte[] matrix = UInt32(0x00010000, 0, 0, 0, 0x00010000, 0, 0, 0, 0x40000000);

            byte[] mvhd = FullBox("mvhd", 0, UInt32(creation, creation, MOVIE_TIME_SCALE, movieDuration, 0x00010000), UInt16(0x0100), new byte[10], matrix, new byte[24], UInt32(2));
            // Width and height go in the upper 16 bits of their fields.
            byte[] tkhd = FullBox("tkhd", 0x000003, UInt32(creation, creation, 1, 0, movieDuration), new byte[8], UInt16(0, 0, 0, 0), matrix, UInt32((uint)this.width << 16, (uint)this.height << 16));
            // The media duration is in 90 kHz units and equals the sum of the sample deltas.
            byte[] mdhd = FullBox("mdhd", 0, UInt32(creation, creation, MEDIA_TIME_SCALE, (uint)this.totalDuration), UInt16(0, 0));
            byte[] hdlr = FullBox("hdlr", 0, Encoding.ASCII.GetBytes("mhlrvide"), new byte[12], PascalString("VideoHandler", 0));
            byte[] vmhd = FullBox("vmhd", 0x000001, UInt16(0x0040, 0x8000, 0x8000, 0x8000));
            byte[] dataHdlr = FullBox("hdlr", 0, Encoding.ASCII.GetBytes("dhlrurl "), new byte[12], PascalString("DataHandler", 0));
            byte[] dinf = Box("dinf", FullBox("dref", 0, UInt32(1), FullBox("url ", 0x000001)));

            List<byte[]> stbl = new List<byte[]>();
            // Entries are stored in first-use order; stsc refers to them by 1-based number.
            stbl.Add(FullBox("stsd", 0, UInt32((uint)this.sampleEntries.Count), Concat(this.sampleEntries)));

            // Runs of equal durations.
            List<uint> timeToSample = new List<uint>();
            for (int i = 0; i < this.samples.Count; i++)
            {
                if (i > 0 && this.samples[i].Delta == this.samples[i - 1].Delta)
                {
                    // Count-2 is the count of the current run. Example: deltas 3000, 3000, 2999
                    // give [2, 3000, 1, 2999], which is two entries.
                    timeToSample[timeToSample.Count - 2]++;
                }
                else
                {
                    timeToSample.Add(1);
                    timeToSample.Add(this.samples[i].Delta);
                }
            }
            stbl.Add(FullBox("stts", 0, UInt32((uint)timeToSample.Count / 2), UInt32(timeToSample.ToArray())));

            // Without stss every sample is a key frame (Motion-JPEG).
            if (this.videoType == VideoType.H264)
            {
                // Sample numbers are 1-based.
                uint[] keyFrames = Enumerable.Range(0, this.samples.Count).Where(x => this.samples[x].IsKeyFrame).Select(x => (uint)x + 1).ToArray();
                stbl.Add(FullBox("stss", 0, UInt32((uint)keyFrames.Length), UInt32(keyFrames)));
            }

            // One sample per chunk; a new stsc entry wherever the sample entry changes.
            List<uint> sampleToChunk = new List<uint>();
            for (int i = 0; i < this.samples.Count; i++)
            {
                if (i == 0 || this.samples[i].EntryIndex != this.samples[i - 1].EntryIndex)
                {
                    // Each entry is first chunk, samples per chunk and 1-based entry number.
                    // Example: entries 0, 0, 1 give [1, 1, 1, 3, 1, 2].
                    sampleToChunk.Add((uint)i + 1);
                    sampleToChunk.Add(1);
                    sampleToChunk.Add((uint)this.samples[i].EntryIndex + 1);
                }
            }
            stbl.Add(FullBox("stsc", 0, UInt32((uint)sampleToChunk.Count / 3), UInt32(sampleToChunk.ToArray())));
            // A fixed size of 0 means the table lists every sample's own size.
            stbl.Add(FullBox("stsz", 0, UInt32(0, (uint)this.samples.Count), UInt32(this.samples.Select(x => (uint)x.Size).ToArray())));
            stbl.Add(FullBox("stco", 0, UInt32((uint)this.samples.Count), UInt32(this.samples.Select(x => (uint)x.Offset).ToArray())));

            byte[] minf = Box("minf", vmhd, dataHdlr, dinf, Box("stbl", stbl.ToArray()));
            byte[] trak = Box("trak", tkhd, Box("mdia", mdhd, hdlr, minf));

            // The milliseconds of the creation time, the time zone and the host name:
            // "CRTM", milliseconds (uint16), time zone minutes (int16), host name (UTF-8).
            short timeZone = (short)Math.Round(this.timeZoneMinutes);
            // The cast stores negative minutes in two's complement; for example, -300 is written
            // as 0xFED4. The host name carries no length and runs to the end of the box.
            byte[] free = Box("free", Encoding.ASCII.GetBytes("CRTM"), UInt16((ushort)this.creationTime.Millisecond, (ushort)timeZone), Encoding.UTF8.GetBytes(this.hostName));

            return Box("moov", mvhd, trak, free);
        }

        /// <summary>
        /// JPEG画像のサンプルエントリ (Photo - JPEG) を作成する。画像サイズが読めなければnull
        /// </summary>
        private static byte[] CreateJpegSampleEntry(byte[] jpeg)
        {
            // Returns null when no frame size can be found, so AddImage rejects that image.
            int jpegWidth = 0;
            int jpegHeight = 0;
            if (!GetJpegSize(jpeg, out jpegWidth, out jpegHeight))
            {
                return null;
            }
            // reserved, data reference index, version, revision, vendor, temporal and spatial
            // quality, size, 72 dpi, data size, frame count, compressor name, depth, color table.
            return Box("jpeg", new byte[6], UInt16(1, 0, 0), UInt32(0, 0, 0x200), UInt16((ushort)jpegWidth, (ushort)jpegHeight),
                UInt32(0x00480000, 0x00480000, 0), UInt16(1), PascalString("Photo - JPEG", 32), UInt16(24, 0xFFFF));
        }

        /// <summary>
        /// JPEG画像のフレームヘッダ (SOFn) から幅と高さを取得する
        /// </summary>
        private static bool GetJpegSize(byte[] jpeg, out int jpegWidth, out int jpegHeight)
        {
            jpegWidth = 0;
            jpegHeight = 0;
            // The data must start with the SOI marker.
            if (jpeg.Length < 4 || jpeg[0] != 0xFF || jpeg[1] != 0xD8)
            {
                return false;
            }
            int position = 2;
            // Each segment starts with 0xFF. Its big-endian length counts the two length bytes, so
            // the next segment is at position + 2 + length.
            while (position + 4 <= jpeg.Length && jpeg[position] == 0xFF)
            {
                byte marker = jpeg[position + 1];
                if (marker == 0xFF)
                {
                    // Skips 0xFF fill bytes before a marker.
                    position++;
                    continue;
                }
                // SOF0-SOF15 carry the frame size; C4 (DHT), C8 and CC (DAC) are other segments.
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    // Needs the marker, length, precision, height and width: 9 bytes from the
                    // segment start.
                    if (position + 9 > jpeg.Length)
                    {
                        return false;
                    }
                    jpegHeight = (jpeg[position + 5] << 8) | jpeg[position + 6];
                    jpegWidth = (jpeg[position + 7] << 8) | jpeg[position + 8];
                    return true;
                }
                if (marker == 0xDA)
                {
                    // The scan data follows SOS, so no frame header is searched for beyond it.
                    return false;
                }
                position += 2 + ((jpeg[position + 2] << 8) | jpeg[position + 3]);
            }
            return false;
        }

        private static byte[] Box(string type, params byte[][] contents)
        {
            byte[] content = Concat(contents);
            // The size includes the 8-byte header. Example: 12 bytes of content give a size of 20.
            return Concat(new byte[][] { UInt32((uint)content.Length + 8), Encoding.ASCII.GetBytes(type), content });
        }

        private static byte[] FullBox(string type, uint flags, params byte[][] contents)
        {
            // Version 0 with 24 bits of flags.
            return Box(type, UInt32(flags), Concat(contents));
        }

        private static byte[] Concat(IEnumerable<byte[]> parts)
        {
            return parts.SelectMany(x => x).ToArray();
        }

        private static byte[] UInt32(params uint[] values)
        {
            // Big-endian, four bytes per value.
            byte[] bytes = new byte[values.Length * 4];
            for (int i = 0; i < values.Length; i++)
            {
                bytes[i * 4] = (byte)(values[i] >> 24);
                bytes[i * 4 + 1] = (byte)(values[i] >> 16);
                bytes[i * 4 + 2] = (byte)(values[i] >> 8);
                bytes[i * 4 + 3] = (byte)values[i];
            }
            return bytes;
        }

        private static byte[] UInt16(params ushort[] values)
        {
            byte[] bytes = new byte[values.Length * 2];
            for (int i = 0; i < values.Length; i++)
            {
                bytes[i * 2] = (byte)(values[i] >> 8);
                bytes[i * 2 + 1] = (byte)values[i];
            }
            return bytes;
        }

        /// <summary>
        /// 長さ1バイト + 文字列。fieldSizeが0でなければその長さに0で埋める
        /// </summary>
        private static byte[] PascalString(string text, int fieldSize)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            // Example: "Photo - JPEG" with fieldSize 32 gives a 32-byte field starting with 12;
            // with fieldSize 0 it gives 13 bytes.
            byte[] field = new byte[Math.Max(fieldSize, bytes.Length + 1)];
            field[0] = (byte)bytes.Length;
            bytes.CopyTo(field, 1);
            return field;
        }
    }
}
