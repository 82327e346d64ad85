using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Selnevel.Common.Tools;
using Xunit;

namespace Selnevel.Tests
{
    // Data/H264Clip.mov (ftyp, wide, mdat at 28, moov at 4480 to the end) was made once with Debian 12's
    // ffmpeg 5.1 and libx264 0.164:
    //   ffmpeg -f lavfi -i testsrc2=size=64x48:rate=10 -frames:v 12 -c:v libx264 -profile:v baseline
    //     -pix_fmt yuv420p -x264-params keyint=5:min-keyint=5:scenecut=0
    //     -metadata creation_time=2024-01-05T10:30:15Z H264Clip.mov
    // The expected values are what ffprobe -show_streams -show_packets says, and the avcC box's bytes.
    public class H264DataExtractorTests
    {
        private static readonly byte[] Clip = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "H264Clip.mov"));
        private static readonly DateTime Start = new DateTime(2024, 1, 5, 10, 30, 15);
        // ffprobe packet pos and size, key frames at 0, 5 and 10
        private static readonly long[] PacketPos = { 36, 1735, 1782, 1839, 1880, 1915, 3119, 3154, 3200, 3279, 3360, 4426 };
        private static readonly int[] PacketSize = { 1699, 47, 57, 41, 35, 1204, 35, 46, 79, 81, 1066, 54 };

        [Fact]
        public void AnalyzeMoovReadsTimesCountsAndSize()
        {
            using (var extractor = new H264DataExtractor())
            {
                Assert.True(extractor.AnalyzeMoov(Clip));
                Assert.Equal(Start, extractor.VideoStartTime);
                Assert.Equal(Start.AddSeconds(1.2), extractor.VideoEndTime);
                Assert.Equal(10240u, extractor.VideoTimeScale);
                Assert.Equal(12288u, extractor.VideoDuration);
                Assert.Equal(12u, extractor.TotalVideoFrameCount);
                Assert.Equal(3u, extractor.TotalVideoBlockCount);
                Assert.Equal(64, extractor.VideoSizeWidth);
                Assert.Equal(48, extractor.VideoSizeHeight);
            }
        }

        [Fact]
        public void AnalyzeMoovAddsMillisecondsOfCrtmFreeBoxOnly()
        {
            byte[] crtm = Box("free", Encoding.ASCII.GetBytes("CRTM"), new byte[] { 0x00, 0xFA, 0x02, 0x1C }, Encoding.UTF8.GetBytes("camera"));
            byte[] other = Box("free", Encoding.ASCII.GetBytes("XXXX"), new byte[] { 0x00, 0xFA });
            using (var extractor = new H264DataExtractor())
            {
                Assert.True(extractor.AnalyzeMoov(WithBoxInMoov(crtm)));
                Assert.Equal(Start.AddMilliseconds(250), extractor.VideoStartTime);
                H264DataExtractorBase.Frame[] frames;
                Assert.True(extractor.GetVideoFrame(out frames));
                Assert.Equal(extractor.VideoStartTime, frames[0].Time);
                Assert.True(extractor.AnalyzeMoov(WithBoxInMoov(other)));
                Assert.Equal(Start, extractor.VideoStartTime);
            }
        }

        [Fact]
        public async Task GetSPSPPSReturnsTheAvcCParameterSets()
        {
            // The other copies' avcC sizes read 103 and 104 (00 00 00 67, 00 00 00 68), as longer
            // sets give, so the scan meets 0x67 or 0x68 after two zero bytes before the sets.
            foreach (byte[] data in new[] { Clip, WithAvcCSize(0x67), WithAvcCSize(0x68) })
            {
                using (var extractor = new H264DataExtractor())
                {
                    Assert.True(extractor.AnalyzeMoov(data));
                    byte[] sps = null, pps = null;
                    Task<bool> scan = Task.Run(() => extractor.GetSPSPPS(out sps, out pps));
                    Assert.Same(scan, await Task.WhenAny(scan, Task.Delay(10000)));
                    Assert.True(await scan);
                    Assert.Equal("6742c00ad9047b011000000300100000030140f1226480", Hex(sps));
                    Assert.Equal("68cb83cb20", Hex(pps));
                }
            }
        }

        [Fact]
        public void GetVideoFrameReturnsTheClipSamples()
        {
            // The second buffer's stco offset points past the data, as in a clip cut out of a
            // stream: the samples are then read back to back from mdat. The third holds the
            // samples in two chunks with other data between them.
            byte[] cut = (byte[])Clip.Clone();
            int stco = IndexOf(cut, "stco");
            cut[stco + 12] = 0x7F;
            foreach (byte[] data in new[] { Clip, cut, InTwoChunks() })
            {
                using (var extractor = new H264DataExtractor())
                {
                    Assert.True(extractor.AnalyzeMoov(data));
                    H264DataExtractorBase.Frame[] frames;
                    Assert.True(extractor.GetVideoFrame(out frames));
                    Assert.Equal(12, frames.Length);
                    for (int i = 0; i < frames.Length; i++)
                    {
                        Assert.Equal(Clip.Skip((int)PacketPos[i]).Take(PacketSize[i]), frames[i].Data);
                        Assert.Equal(i % 5 == 0, frames[i].IsKeyFrame);
                        Assert.Equal(100, frames[i].Duration, 6);
                        Assert.Equal(Start.AddMilliseconds(100 * i), frames[i].Time, TimeSpan.FromMilliseconds(1));
                        Assert.Equal("avc1", Encoding.ASCII.GetString(frames[i].CodecInformation, 4, 4));
                        Assert.Equal(0x95, frames[i].CodecInformation.Length);
                    }
                }
            }
        }

        [Fact]
        public void AnalyzeMoovFailsWithoutMoovAndOnTruncatedMoov()
        {
            using (var extractor = new H264DataExtractor())
            {
                Assert.False(extractor.AnalyzeMoov(null));
                Assert.False(extractor.AnalyzeMoov(Clip.Take(4480).ToArray()));
                Assert.True(extractor.AnalyzeMoov(Clip));
                Assert.False(extractor.AnalyzeMoov(Clip.Take(Clip.Length - 10).ToArray()));
                Assert.Equal(0u, extractor.TotalVideoFrameCount);
            }
        }

        [Fact]
        public void AnalyzeMoofAndIsMdatReadAFragment()
        {
            byte[] moof = Box("moof",
                Box("mfhd", new byte[] { 0, 0, 0, 0, 0, 0, 0, 1 }),
                Box("traf",
                    Box("tfhd", new byte[] { 0, 2, 0, 0, 0, 0, 0, 1 }),
                    Box("trun", new byte[] { 0, 0, 0, 1, 0, 0, 0, 5, 0, 0, 0, 0x70 })));
            byte[] mdat = Box("mdat", Clip.Skip(36).Take(1699).ToArray());
            using (var extractor = new H264DataExtractor())
            {
                uint sampleCount = 0;
                Assert.True(extractor.AnalyzeMoof(moof, ref sampleCount));
                Assert.Equal(5u, sampleCount);
                Assert.False(extractor.AnalyzeMoof(moof.Concat(mdat).ToArray(), ref sampleCount));
                Assert.False(extractor.AnalyzeMoof(mdat, ref sampleCount));
                Assert.True(extractor.IsMdat(mdat));
                Assert.False(extractor.IsMdat(moof));
            }
        }

        // The clip with its samples in two chunks of six and 20 bytes of other data between
        // them: stsc gives six samples a chunk, stco ends (at 5266) with the second chunk's
        // offset, and the boxes around them grow (no size's low byte carries).
        private static byte[] InTwoChunks()
        {
            int split = (int)PacketPos[6];
            byte[] data = Clip.Take(split).Concat(Enumerable.Repeat((byte)0xAA, 20)).Concat(Clip.Skip(split).Take(5266 - split))
                .Concat(new byte[] { 0, 0, (byte)((split + 20) >> 8), (byte)(split + 20) }).Concat(Clip.Skip(5266)).ToArray();
            foreach (string type in new[] { "mdat", "moov", "trak", "mdia", "minf", "stbl", "stco" })
            {
                data[IndexOf(data, type) - 1] += (byte)(type == "mdat" ? 20 : 4);
            }
            data[IndexOf(data, "stsc") + 19] = 6;
            data[IndexOf(data, "stco") + 11] = 2;
            return data;
        }

        private static byte[] WithAvcCSize(byte size)
        {
            byte[] data = (byte[])Clip.Clone();
            data[IndexOf(data, "avcC") - 1] = size;
            return data;
        }

        private static byte[] Box(string type, params byte[][] payloads)
        {
            int size = 8 + payloads.Sum(p => p.Length);
            return new byte[] { (byte)(size >> 24), (byte)(size >> 16), (byte)(size >> 8), (byte)size }
                .Concat(Encoding.ASCII.GetBytes(type)).Concat(payloads.SelectMany(p => p)).ToArray();
        }

        // The clip with the box appended to its moov, the last box of the file.
        private static byte[] WithBoxInMoov(byte[] box)
        {
            byte[] moov = Box("moov", Clip.Skip(4488).ToArray(), box);
            return Clip.Take(4480).Concat(moov).ToArray();
        }

        private static int IndexOf(byte[] data, string type)
        {
            byte[] tag = Encoding.ASCII.GetBytes(type);
            return Enumerable.Range(0, data.Length - 4).First(i => data.Skip(i).Take(4).SequenceEqual(tag));
        }

        private static string Hex(byte[] data)
        {
            return string.Concat(data.Select(b => b.ToString("x2")));
        }
    }
}
