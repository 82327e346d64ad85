/*
 * Checks that MOV clips survive a round trip and that a decoder manager plays and seeks them
 * correctly. A sample H.264 clip is parsed with H264DataExtractor, its frames are rewritten with
 * MovConvertor, and the new file is parsed again and compared field by field; JPEG stills take the
 * same path through the MP4V type. The decoder tests give H264DecoderManager a callback that
 * copies each picture, then poll IsDecodeProcess until a run ends before checking what arrived.
 * The last test builds a two-clip frame table and checks slider positions in frame mode and in
 * real-time mode, where a gap between clips becomes a free-time run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Selnevel.Common.Tools;
using Selnevel.RecordedVideoUtility.Tool.Mov;
using Xunit;

namespace Selnevel.Tests
{
    public class VideoTests
    {
        private static byte[] ReadData(string name)
        {
            // Paths are resolved against the app domain's base directory, not the working
            // directory, so the Data folder has to sit beside the test assembly.
            return File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name));
        }

        private static H264DataExtractorBase.Frame[] GetFrames(byte[] mov, H264DataExtractor extractor)
        {
            H264DataExtractorBase.Frame[] frames;
            // AnalyzeMoov runs before GetVideoFrame, and a false from either fails the test. The
            // extractor keeps its parsed state, so callers can read sizes, counts and times from
            // it afterwards.
            Assert.True(extractor.AnalyzeMoov(mov));
            Assert.True(extractor.GetVideoFrame(out frames));
            return frames;
        }

        /// <summary>Writes the clip's frames, starting at start, with MovConvertor.</summary>
        private static byte[] Convert(H264DataExtractorBase.Frame[] frames, DateTime start, List<long> addMaxSizes)
        {
            // GetTempFileName creates an empty file. The finally block deletes it even when an
            // assertion throws, and only after its bytes have been read back.
            string path = Path.GetTempFileName();
            try
            {
                var convertor = new MovConvertor();
                Assert.True(convertor.CreateVideoFile(path, MovConvertor.VideoType.H264));
                foreach (var frame in frames)
                {
                    // Every frame gets the same start time, 540 and camera name, so the only
                    // timing that differs from frame to frame is frame.Duration.
                    Assert.True(convertor.AddImage(frame.Data, frame.CodecInformation, start, 540, frame.Duration, frame.IsKeyFrame, "cam01"));
                    // GetAddMaxSize is sampled after each frame only when a list is given.
                    // FrameTableMapsSliderToClipsAndFreeTime passes null to skip this.
                    addMaxSizes?.Add(convertor.GetAddMaxSize());
                }
                convertor.Close();
                return File.ReadAllBytes(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ConvertsH264FramesToMovThatReadsBack()
        {
            // The 250 ms in the start time checks that VideoStartTime round-trips below whole
            // seconds.
            var start = new DateTime(2024, 1, 5, 10, 30, 15, 250);
            var sizes = new List<long>();
            using (var source = new H264DataExtractor())
            using (var result = new H264DataExtractor())
            {
                var frames = GetFrames(ReadData("H264Clip.mov"), source);
                var written = GetFrames(Convert(frames, start, sizes), result);

                Assert.Equal(source.TotalVideoFrameCount, result.TotalVideoFrameCount);
                Assert.Equal(source.TotalVideoBlockCount, result.TotalVideoBlockCount);
                Assert.Equal(source.VideoSizeWidth, result.VideoSizeWidth);
                Assert.Equal(source.VideoSizeHeight, result.VideoSizeHeight);
                Assert.Equal(start, result.VideoStartTime);
                Assert.Equal(frames.Select(x => x.Data), written.Select(x => x.Data));
                Assert.Equal(frames.Select(x => x.IsKeyFrame), written.Select(x => x.IsKeyFrame));
                // Data and key-frame flags must match exactly, but durations may differ by up to
                // 0.02 either way on each frame.
                Assert.All(frames.Zip(written, (x, y) => y.Duration - x.Duration), x => Assert.InRange(x, -0.02, 0.02));
                byte[] sps, pps, writtenSps, writtenPps;
                Assert.True(source.GetSPSPPS(out sps, out pps));
                Assert.True(result.GetSPSPPS(out writtenSps, out writtenPps));
                Assert.Equal(sps, writtenSps);
                Assert.Equal(pps, writtenPps);

                // What can still be added shrinks by each frame.
                for (int i = 1; i < sizes.Count; i++)
                {
                    Assert.Equal(sizes[i - 1] - frames[i].Data.Length, sizes[i]);
                }
                Assert.True(sizes[0] < uint.MaxValue);
            }
        }

        [Fact]
        public void ConvertsJpegImagesToMotionJpegMov()
        {
            var images = new[] { ReadData("Exif.jpg"), ReadData("NoExif.jpg") };
            var start = new DateTime(2024, 1, 5, 1, 0, 0, 7);
            string path = Path.GetTempFileName();
            try
            {
                var convertor = new MovConvertor();
                Assert.True(convertor.CreateVideoFile(path, MovConvertor.VideoType.MP4V));
                Assert.True(convertor.AddImage(images[0], null, start, -300, 2000, false, "cam01"));
                Assert.True(convertor.AddImage(images[1], null, start.AddSeconds(2), -300, 1, false, "cam01"));
                // Three bytes are not a JPEG, so AddImage must return false. The check below that
                // exactly the two images come back shows that the failed add wrote nothing.
                Assert.False(convertor.AddImage(new byte[] { 1, 2, 3 }, null, start, -300, 1, false, "cam01"));
                convertor.Close();

                using (var result = new H264DataExtractor())
                {
                    var frames = GetFrames(File.ReadAllBytes(path), result);
                    Assert.Equal(images, frames.Select(x => x.Data));
                    Assert.Equal(new[] { 2000.0, 1.0 }, frames.Select(x => Math.Round(x.Duration, 3)));
                    // Each motion-JPEG frame reads back as a key frame even though AddImage was
                    // given false for it.
                    Assert.All(frames, x => Assert.True(x.IsKeyFrame));
                    Assert.Equal(start, result.VideoStartTime);
                    // AddImage is never given a size, so the 16 by 16 read back here can only come
                    // from the images themselves.
                    Assert.Equal(16, result.VideoSizeWidth);
                    Assert.Equal(16, result.VideoSizeHeight);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>Records the decoder's pictures (BGR24 bytes) and waits for a run to end.</summary>
        private class Pictures
        {
            /// <summary>
            /// Images and Infos are appended together under the lock on Images, so the same index
            /// in each belongs to the same picture. Take clears only Images, so Infos keeps every
            /// picture of the test, and Infos[0] stays the first one.
            /// </summary>
            public readonly List<byte[]> Images = new List<byte[]>();
            public readonly List<DecodedImageInfo> Infos = new List<DecodedImageInfo>();
            /// <summary>
            /// Milliseconds the callback sleeps after each picture. A nonzero value slows a run
            /// down enough for StopDecode to land in the middle of it.
            /// </summary>
            public int Delay;

            public void Add(DecodedImageInfo info)
            {
                var image = new byte[info.imageSize];
                // The picture's imageSize bytes are copied into a managed array, so the stored
                // image no longer depends on imageBuffer.
                Marshal.Copy(info.imageBuffer, image, 0, info.imageSize);
                lock (Images)
                {
                    Images.Add(image);
                    Infos.Add(info);
                }
                Thread.Sleep(Delay);
            }

            public List<byte[]> Take(H264DecoderManager manager)
            {
                // Polls every 10 ms, at most 1000 times (about ten seconds), then asserts that the
                // run has ended. A stuck decoder therefore fails the test instead of hanging it.
                for (int i = 0; i < 1000 && manager.IsDecodeProcess; i++)
                {
                    Thread.Sleep(10);
                }
                Assert.False(manager.IsDecodeProcess);
                lock (Images)
                {
                    // Copying and clearing happen under the same lock, so the next Take returns
                    // only pictures that arrive after this one.
                    var images = Images.ToList();
                    Images.Clear();
                    return images;
                }
            }
        }

        [Fact]
        public void DecoderManagerShowsAndPlaysFramesInOrderAndStops()
        {
            Assert.True(H264DecControl.LoadDecLib());
            byte[] clip = ReadData("H264Clip.mov");
            var pictures = new Pictures();
            var manager = new H264DecoderManager(pictures.Add);
            int width, height, count;
            using (var extractor = new H264DataExtractor())
            {
                count = GetFrames(clip, extractor).Length;
                width = (int)extractor.VideoSizeWidth;
                height = (int)extractor.VideoSizeHeight;
            }

            Assert.True(manager.AnalyzeData(clip, "E0000000001"));
            Assert.True(manager.IsLoaded("E0000000001"));
            // AnalyzeData followed by UpdateFrameInfo(0) builds the frame table that
            // WriteFirstFrame and the later calls rely on.
            Assert.True(manager.UpdateFrameInfo(0));
            Assert.True(manager.WriteFirstFrame());
            var first = pictures.Take(manager);
            Assert.Single(first);
            Assert.Equal(width, pictures.Infos[0].width);
            Assert.Equal(height, pictures.Infos[0].height);
            // Three bytes per pixel match BGR24; a 640 by 480 clip, for example, gives 921600.
            Assert.Equal(width * height * 3, pictures.Infos[0].imageSize);

            // Played from the start, every frame comes once, in order: frame i as shown alone.
            Assert.True(manager.WriteFrameAdd(0));
            Assert.Equal(0, manager.CurrentFrameCount);
            Assert.Equal(count, manager.EndFrameCount);
            var played = pictures.Take(manager);
            Assert.Equal(count, played.Count);
            // Frame 0 from playback must equal the picture WriteFirstFrame produced, and each
            // later frame must equal the same frame sought alone with WriteSliderIndexFrame.
            // Seeking and playing have to agree.
            Assert.Equal(first[0], played[0]);
            for (int i = 1; i < count; i++)
            {
                Assert.True(manager.WriteSliderIndexFrame(i));
                Assert.Equal(played[i], pictures.Take(manager).Single());
            }
            // The first and last frames must differ, otherwise the per-frame comparisons above
            // would prove little.
            Assert.NotEqual(played[0], played[count - 1]);

            // StopDecode ends a run: no more pictures, and the run's ID is no longer current.
            pictures.Delay = 100;
            Assert.True(manager.WriteFrameAdd(0));
            long decodeId = manager.DecodeId;
            // With a 100 ms delay per picture, the run is still in progress when the first picture
            // shows up here.
            while (pictures.Images.Count == 0)
            {
                Thread.Sleep(5);
            }
            manager.StopDecode();
            Assert.NotEqual(decodeId, manager.DecodeId);
            // One or two pictures are accepted: the one already seen plus at most one more in
            // flight when StopDecode was called.
            Assert.InRange(pictures.Take(manager).Count, 1, 2);
        }

        [Fact]
        public void DecoderManagerKeepsStepPositionWhenTheSameClipIsAnalysedAgain()
        {
            Assert.True(H264DecControl.LoadDecLib());
            byte[] clip = ReadData("H264Clip.mov");
            var pictures = new Pictures();
            var manager = new H264DecoderManager(pictures.Add);
            Assert.True(manager.AnalyzeData(clip, "R0000000001"));
            Assert.True(manager.UpdateFrameInfo(0));
            Assert.True(manager.WriteSliderIndexFrame(2));
            byte[] third = pictures.Take(manager).Single();

            // A recording only on the camera is fetched and analysed again before each step.
            Assert.True(manager.WriteNextFrame());
            pictures.Take(manager);
            Assert.True(manager.WriteNextFrame());
            pictures.Take(manager);
            // Analysing the same ID again keeps the step position: the next step shows the same
            // picture as slider index 2, and DisplayedFrameCount is 3. A new ID resets the count
            // to 0.
            Assert.True(manager.AnalyzeData(clip, "R0000000001"));
            Assert.True(manager.WriteNextFrame());
            Assert.Equal(third, pictures.Take(manager).Single());
            Assert.Equal(3, manager.DisplayedFrameCount);

            Assert.True(manager.AnalyzeData(clip, "R0000000002"));
            Assert.Equal(0, manager.DisplayedFrameCount);
        }

        [Fact]
        public void FrameTableMapsSliderToClipsAndFreeTime()
        {
            byte[] clip = ReadData("H264Clip.mov");
            H264DataExtractorBase.Frame[] frames;
            DateTime start, end;
            using (var extractor = new H264DataExtractor())
            {
                frames = GetFrames(clip, extractor);
                start = extractor.VideoStartTime;
                end = extractor.VideoEndTime;
            }
            int count = frames.Length;
            // The mean frame duration becomes the unit for the gap. Because it is passed to
            // AddMilliseconds, durations are treated as milliseconds here.
            double unit = frames.Sum(x => x.Duration) / count;
            // The second clip starts 10 frame durations (and a bit) after the first ends.
            byte[] later = Convert(frames, end.AddMilliseconds(unit * 10.5), null);

            // There is no callback, because this test only reads the frame table and never
            // decodes.
            var manager = new H264DecoderManager(null);
            Assert.True(manager.AnalyzeData(clip, "E0000000001"));
            Assert.True(manager.UpdateFrameInfo(0));
            Assert.True(manager.AnalyzeData(later, "E0000000003"));
            Assert.True(manager.UpdateFrameInfo(2));
            Assert.Equal(2, manager.GetVideoFileCount());
            Assert.Equal(2, manager.GetVideoFileIndex(2));
            Assert.Equal(0, manager.GetVideoFileIndex(1));

            // Frame mode: the clips' frames back to back.
            Assert.Equal((uint)(2 * count), manager.TotalFrameCount);
            Assert.Equal(0, manager.GetFrameInfo(count - 1).MovFileIndex);
            Assert.Equal(count - 1, manager.GetFrameInfo(count - 1).FrameCount);
            Assert.Equal(2, manager.GetFrameInfo(count).MovFileIndex);
            Assert.Equal(0, manager.GetFrameInfo(count).FrameCount);
            // One position past the last frame of both clips returns null.
            Assert.Null(manager.GetFrameInfo(2 * count));

            // Real time: the gap is a free-time run of 10 positions, shown with the first clip.
            H264FrameInfo lastFrame = manager.GetFrameInfo(count - 1);
            manager.IsRealTime = true;
            Assert.Equal((uint)(2 * count + 10), manager.TotalFrameCount);
            H264FrameInfo freeTime = manager.GetFrameInfo(count + 3);
            Assert.True(freeTime.IsFreeTime);
            Assert.Equal(10, freeTime.FrameCount);
            Assert.Equal(0, freeTime.MovFileIndex);
            // Every position in the free-time run returns the same object, and GetFrameOffset
            // gives the position within that run: count + 3 gives 3.
            Assert.Same(freeTime, manager.GetFrameInfo(count));
            Assert.Same(freeTime, manager.GetFrameInfo(count + 9));
            Assert.Equal(3, manager.GetFrameOffset(count + 3));
            Assert.Equal(2, manager.GetFrameInfo(count + 10).MovFileIndex);
            Assert.Equal(0, manager.GetFrameInfo(count + 10).FrameCount);
            // ChangeSliderIndex turns a frame info and an offset back into a slider position.
            // Offset 3 of the run is count + 3, and offset 0 of the first clip's last frame is
            // count - 1.
            Assert.Equal(count + 3, manager.ChangeSliderIndex(freeTime, 3));
            Assert.Equal(count - 1, manager.ChangeSliderIndex(lastFrame, 0));
            // The run's durations add up to the whole 10.5-unit gap, within 1, even though the run
            // has only 10 positions.
            Assert.InRange(freeTime.GetFrameDurationList().Sum(), unit * 10.5 - 1, unit * 10.5 + 1);

            // Back in frame mode a free-time position goes to the frame shown during it.
            manager.IsRealTime = false;
            // Without real time the run's positions are gone, so offset 3 maps to count - 1, the
            // first clip's last frame. The first frame of the second clip is at count again.
            Assert.Equal(count - 1, manager.ChangeSliderIndex(freeTime, 3));
            Assert.Equal(count, manager.ChangeSliderIndex(manager.GetFrameInfo(count), 0));
        }
    }
}
