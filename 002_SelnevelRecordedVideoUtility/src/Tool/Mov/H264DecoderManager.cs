/*
 * Parses one H.264 .mov clip at a time into per-frame sample data, keeps a table that maps slider
 * positions to frames and to free-time gaps between clips, and decodes ranges of frames on a
 * background thread that hands each picture to the callback. AnalyzeData replaces the current
 * clip, and UpdateFrameInfo appends that clip to the frame table. The Write* methods turn the
 * displayed count or a slider position into a frame range and start a decode run. Each run owns a
 * native decoder built from the clip's SPS/PPS, decodes from the nearest key frame at or before
 * the first wanted frame, and matches pictures to output slots. syncObject guards the frame table,
 * the slider table and the current run, while StopDecode or a new start flags the old run as
 * stopped and increments the decode ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Selnevel.Common.Tools;

namespace Selnevel.RecordedVideoUtility.Tool.Mov
{
    /// <summary>
    /// H.264動画 (.mov) のデコードと、スライダー位置とフレームの対応 (フレーム情報) の管理
    /// </summary>
    public class H264DecoderManager
    {
        /// <summary>
        /// 解析した動画ファイル1つ分のデータ
        /// </summary>
        private class MovData
        {
            public string ImageId;
            public byte[] Sps;
            public byte[] Pps;
            /// <summary>
            /// Byte count of the length prefix in front of each NAL unit in a sample, read from
            /// avcC by GetNalLengthSize; ToAnnexB relies on it to split samples.
            /// </summary>
            public int NalLengthSize;
            /// <summary>
            /// Raw sample bytes in file order; IsKeyFrames, Durations and FrameTimes are parallel
            /// arrays of the same length.
            /// </summary>
            public byte[][] Frames;
            public bool[] IsKeyFrames;
            public double[] Durations;
            /// <summary>
            /// Cumulative display times built in AnalyzeData; EndTime comes from the extractor and
            /// is not derived from these.
            /// </summary>
            public DateTime[] FrameTimes;
            public DateTime StartTime;
            public DateTime EndTime;
        }

        /// <summary>
        /// 1回のデコード処理 (出力k番目に動画のFrameIndexes[k]番目のフレームをDurations[k] ms表示する)
        /// </summary>
        private class DecodeRun
        {
            public H264DecoderManager Owner;
            public long Id;
            public MovData Mov;
            public IntPtr Decoder;
            /// <summary>
            /// Output slot k shows clip frame FrameIndexes[k]. The values never decrease, being
            /// either consecutive or one index repeated, so Output can walk them forward as
            /// pictures arrive.
            /// </summary>
            public int[] FrameIndexes;
            public double[] Durations;
            /// <summary>
            /// Decode joins this thread before doing any work; each run waits on its own
            /// predecessor in turn, so the runs form a chain.
            /// </summary>
            public Thread PreviousThread;
            /// <summary>
            /// Set from other threads by StopDecode or StartDecode and polled in the decode loops;
            /// volatile makes the flag visible to the decode thread without a lock.
            /// </summary>
            public volatile bool IsStopped;
        }

        // The decode run of the calling decoder thread, so that a callback reads its own run's ID.
        [ThreadStatic]
        private static DecodeRun threadDecodeRun;

        /// <summary>
        /// Four-byte Annex B start code that ToAnnexB puts before each NAL unit, because
        /// H264DecDecode expects start-code framing.
        /// </summary>
        private static readonly byte[] START_CODE = { 0, 0, 0, 1 };

        /// <summary>
        /// Invoked on the decode thread, not on the thread that started decoding; it may be null,
        /// which Output checks.
        /// </summary>
        private readonly Action<DecodedImageInfo> callback;
        private readonly object syncObject = new object();

        /// <summary>
        /// Replaced whole by AnalyzeData and read without the lock, so readers copy it to a local
        /// before use.
        /// </summary>
        private MovData movData = null;
        /// <summary>
        /// The newest run, guarded by syncObject. Only this run is flagged by StopDecode; older
        /// runs have already been flagged by the start that replaced them.
        /// </summary>
        private DecodeRun decodeRun = null;
        private Thread decodeThread = null;
        /// <summary>
        /// Incremented by every StartDecode and StopDecode with Interlocked. A run keeps the value
        /// it received at start.
        /// </summary>
        private long decodeId = 0;
        /// <summary>
        /// Duration of the first frame of the run just started, then of each frame as Output hands
        /// it to the callback.
        /// </summary>
        private double frameDuration = 0;
        /// <summary>
        /// Times for the positions being played: the clip's own FrameTimes array, or one time per
        /// free-time position.
        /// </summary>
        private DateTime[] frameTimeList = null;

        // The frame table: every frame, and in between clips a free-time run.
        private List<H264FrameInfo> frameInfoList = new List<H264FrameInfo>();
        /// <summary>
        /// File indexes in the order they were added. Nothing rejects repeats, so IndexOf finds the
        /// first.
        /// </summary>
        private List<int> movFileIndexList = new List<int>();
        /// <summary>
        /// The clip appended last; its EndTime and mean duration size the free time before the next
        /// clip.
        /// </summary>
        private MovData lastAddedMovData = null;
        private int lastAddedMovFileIndex = 0;

        // Slider positions of the table entries shown in the current mode.
        private bool isRealTime = false;
        /// <summary>
        /// Dirty flag set when the table or the mode changes, and cleared by UpdateSliderTable.
        /// </summary>
        private bool isSliderTableChanged = true;
        /// <summary>
        /// Ascending indexes into frameInfoList of the entries visible in the current mode.
        /// </summary>
        private List<int> sliderEntries = new List<int>();
        /// <summary>
        /// First slider position of each visible entry, parallel to sliderEntries and ascending, so
        /// it can be binary-searched.
        /// </summary>
        private List<int> sliderStarts = new List<int>();
        private int sliderCount = 0;

        /// <summary>
        /// The callback may be null, in which case decoding still runs but nothing receives the
        /// pictures.
        /// </summary>
        public H264DecoderManager(Action<DecodedImageInfo> callback)
        {
            this.callback = callback;
        }

        #region property

        /// <summary>
        /// リアルタイム再生 (クリップ間の空き時間もスライダーの位置として持つ) かどうか
        /// </summary>
        public bool IsRealTime
        {
            get
            {
                // Read without the lock, so it can be stale while another thread is setting it.
                return this.isRealTime;
            }
            set
            {
                lock (this.syncObject)
                {
                    this.isRealTime = value;
                    // The next read rebuilds the table with or without the free-time entries.
                    this.isSliderTableChanged = true;
                }
            }
        }

        /// <summary>
        /// スライダーの位置の数
        /// </summary>
        public uint TotalFrameCount
        {
            get
            {
                lock (this.syncObject)
                {
                    // Rebuilds the table first if it is dirty, so the count matches the current
                    // mode.
                    UpdateSliderTable();
                    return (uint)this.sliderCount;
                }
            }
        }

        /// <summary>
        /// 解析した動画のフレーム数
        /// </summary>
        public int MovDataFrameLeng
        {
            get
            {
                MovData mov = this.movData;
                // Returns 0 when nothing is analysed; WriteLastFrame then asks StartFrameDecode
                // for -1..0, which is rejected.
                return (mov == null) ? 0 : mov.Frames.Length;
            }
        }

        /// <summary>
        /// 表示中 (次に表示を進める) フレームの番号
        /// </summary>
        public int CurrentFrameCount { get; set; }

        /// <summary>
        /// 今回のデコードで表示する最後のフレームの次の番号
        /// </summary>
        public int EndFrameCount { get; private set; }

        /// <summary>
        /// 解析した動画で表示したフレームの数
        /// </summary>
        public int DisplayedFrameCount { get; set; }

        /// <summary>
        /// デコード処理中かどうか
        /// </summary>
        public bool IsDecodeProcess
        {
            get
            {
                // Copied to a local because StartDecode can replace the field on another thread
                // between the null check and IsAlive.
                Thread thread = this.decodeThread;
                return thread != null && thread.IsAlive;
            }
        }

        /// <summary>
        /// デコード処理の識別子 (デコードの開始・停止ごとに変わる)
        /// </summary>
        public long DecodeId
        {
            get
            {
                DecodeRun run = threadDecodeRun;
                // The Owner check makes a decode thread of one manager read another manager's
                // current ID rather than its own run's.
                if (run != null && run.Owner == this)
                {
                    return run.Id;
                }
                // From any other thread, or outside a run, this is the latest value, which moves
                // on with every start and stop.
                return Interlocked.Read(ref this.decodeId);
            }
        }

        #endregion

        #region mov data

        /// <summary>
        /// 動画ファイルを解析し、以後のデコード対象にする
        /// </summary>
        /// <param name="data">動画ファイル (.mov) のデータ</param>
        /// <param name="imageId">動画のID</param>
        /// <returns>解析できたかどうか (失敗時は前の動画のまま)。同じIDの動画なら表示済みのフレーム数を保つ</returns>
        public bool AnalyzeData(byte[] data, string imageId)
        {
            using (H264DataExtractor extractor = new H264DataExtractor())
            {
                byte[] sps = null;
                byte[] pps = null;
                H264DataExtractorBase.Frame[] frames = null;
                // Fails when moov cannot be parsed, neither SPS/PPS form is found, there are no
                // frames, or any frame is null; movData and DisplayedFrameCount are left unchanged
                // in that case.
                if (!extractor.AnalyzeMoov(data)
                    || !(extractor.GetSPSPPS(out sps, out pps) || extractor.GetSPSPPSOtherFormat(out sps, out pps))
                    || !extractor.GetVideoFrame(out frames) || frames.Length == 0 || frames.Any(x => x == null))
                {
                    return false;
                }

                // NalLengthSize is taken from the first frame's codec information only.
                MovData mov = new MovData
                {
                    ImageId = imageId,
                    Sps = sps,
                    Pps = pps,
                    NalLengthSize = GetNalLengthSize(frames[0].CodecInformation),
                    Frames = new byte[frames.Length][],
                    IsKeyFrames = new bool[frames.Length],
                    Durations = new double[frames.Length],
                    FrameTimes = new DateTime[frames.Length],
                    StartTime = extractor.VideoStartTime,
                    EndTime = extractor.VideoEndTime,
                };
                // Frame times run on from the start time with its milliseconds.
                DateTime time = mov.StartTime;
                // Example: a start of 10:00:00.000 with durations 33.3 and 33.4 gives frame times
                // .000 and .0333, and the next frame would start at .0667.
                for (int i = 0; i < frames.Length; i++)
                {
                    mov.Frames[i] = frames[i].Data;
                    mov.IsKeyFrames[i] = frames[i].IsKeyFrame;
                    mov.Durations[i] = frames[i].Duration;
                    mov.FrameTimes[i] = time;
                    time = time.AddMilliseconds(frames[i].Duration);
                    frames[i].Dispose();
                }

                // The clip already loaded, analysed again, keeps its position; a new clip starts at 0.
                if (!IsLoaded(imageId))
                {
                    // Checked before movData is replaced; after the assignment below, IsLoaded
                    // would always be true.
                    this.DisplayedFrameCount = 0;
                }
                this.movData = mov;
                return true;
            }
        }

        /// <summary>
        /// 指定IDの動画を解析済みかどうか
        /// </summary>
        public bool IsLoaded(string imageId)
        {
            // Plain string equality, so a null ID matches a clip analysed with a null ID.
            MovData mov = this.movData;
            return mov != null && mov.ImageId == imageId;
        }

        /// <summary>
        /// 解析した動画の開始時刻 (GMT)。未解析なら DateTime.MinValue
        /// </summary>
        public DateTime GetVideoStartTime()
        {
            MovData mov = this.movData;
            return (mov == null) ? DateTime.MinValue : mov.StartTime;
        }

        /// <summary>
        /// 解析した動画の終了時刻 (GMT)。未解析なら DateTime.MinValue
        /// </summary>
        public DateTime GetVideoEndTime()
        {
            MovData mov = this.movData;
            return (mov == null) ? DateTime.MinValue : mov.EndTime;
        }

        /// <summary>
        /// 表示しているフレームの時刻 (GMT) の一覧。CurrentFrameCount番目が表示中のフレーム
        /// </summary>
        public DateTime[] GetFrameTimeList()
        {
            // Null until the first decode start; set by StartFrameDecode and StartFreeTimeDecode.
            return this.frameTimeList;
        }

        /// <summary>
        /// 表示しているフレームの表示時間 (ms)
        /// </summary>
        public double GetFrameDuration()
        {
            // Written on the decode thread by Output, so a reader on another thread sees the
            // latest picture's duration.
            return this.frameDuration;
        }

        /// <summary>
        /// 表示フレーム数をクリアする
        /// </summary>
        public void CountClear()
        {
            // DisplayedFrameCount is left as it is.
            this.CurrentFrameCount = 0;
            this.EndFrameCount = 0;
        }

        #endregion

        #region frame info

        /// <summary>
        /// 解析した動画のフレームをフレーム情報に追加する。前の動画との間の空き時間はフリータイムとして追加する
        /// </summary>
        /// <param name="movFileIndex">動画ファイルの番号</param>
        /// <returns>追加できたかどうか</returns>
        public bool UpdateFrameInfo(int movFileIndex)
        {
            // Works on the clip analysed last. Each call appends its frames again, with no check
            // for a clip or file index added before.
            MovData mov = this.movData;
            if (mov == null)
            {
                return false;
            }
            lock (this.syncObject)
            {
                if (this.lastAddedMovData != null)
                {
                    // The gap is cut into positions of the previous clip's mean frame duration; the
                    // last position takes the rest.
                    double gap = (mov.StartTime - this.lastAddedMovData.EndTime).TotalMilliseconds;
                    double unit = this.lastAddedMovData.Durations.Sum() / this.lastAddedMovData.Durations.Length;
                    // Example: a previous clip with a mean duration of 100 ms and a 350 ms gap
                    // gives count 3, with durations 100, 100 and 150. A gap shorter than one unit,
                    // or a negative one, gives count below 1 and no entry.
                    int count = (unit > 0) ? (int)(gap / unit) : 0;
                    if (count >= 1)
                    {
                        // Tagged with the previous file's index, since free-time playback shows
                        // the last frame of the analysed clip that precedes the gap.
                        H264FrameInfo freeTime = new H264FrameInfo
                        {
                            IsFreeTime = true,
                            FrameCount = count,
                            StartTime = this.lastAddedMovData.EndTime,
                            EndTime = mov.StartTime,
                            MovFileIndex = this.lastAddedMovFileIndex,
                        };
                        for (int i = 0; i < count; i++)
                        {
                            freeTime.AddDuration((i < count - 1) ? unit : gap - unit * (count - 1));
                        }
                        this.frameInfoList.Add(freeTime);
                    }
                }

                for (int i = 0; i < mov.Frames.Length; i++)
                {
                    // FrameCount here holds the frame's index within its clip, and the Write*
                    // methods pass it to StartFrameDecode as that index.
                    H264FrameInfo frameInfo = new H264FrameInfo
                    {
                        FrameCount = i,
                        StartTime = mov.FrameTimes[i],
                        EndTime = mov.FrameTimes[i].AddMilliseconds(mov.Durations[i]),
                        MovFileIndex = movFileIndex,
                    };
                    frameInfo.AddDuration(mov.Durations[i]);
                    this.frameInfoList.Add(frameInfo);
                }
                this.movFileIndexList.Add(movFileIndex);
                this.lastAddedMovData = mov;
                this.lastAddedMovFileIndex = movFileIndex;
                this.isSliderTableChanged = true;
            }
            return true;
        }

        /// <summary>
        /// スライダー位置のフレーム情報。範囲外はnull
        /// </summary>
        public H264FrameInfo GetFrameInfo(int sliderIndex)
        {
            // Returns null for a position out of range, which includes an empty table.
            lock (this.syncObject)
            {
                int entry = FindSliderEntry(sliderIndex);
                return (entry < 0) ? null : this.frameInfoList[this.sliderEntries[entry]];
            }
        }

        /// <summary>
        /// スライダー位置の、フレーム情報 (フリータイム) の先頭からの位置
        /// </summary>
        public int GetFrameOffset(int sliderIndex)
        {
            lock (this.syncObject)
            {
                int entry = FindSliderEntry(sliderIndex);
                // Example: with slider starts 0, 1, 2 and 5, position 4 is in the entry starting
                // at 2, so the offset is 2. For a frame entry the offset is always 0.
                return (entry < 0) ? 0 : sliderIndex - this.sliderStarts[entry];
            }
        }

        /// <summary>
        /// フレーム情報 (とフリータイム内の位置) の、現在の再生方法でのスライダー位置
        /// </summary>
        public int ChangeSliderIndex(H264FrameInfo frameInfo, int offset)
        {
            lock (this.syncObject)
            {
                // An entry that is not found in the table gives slider position 0.
                int index = this.frameInfoList.IndexOf(frameInfo);
                if (index < 0)
                {
                    return 0;
                }
                // Without free time, a free-time position goes to the frame shown during it, the
                // last frame before it.
                if (frameInfo.IsFreeTime && !this.isRealTime)
                {
                    // A free-time entry is appended after the previous clip's frames and before
                    // the next clip's, so the entry before it is that previous clip's last frame.
                    index--;
                }
                UpdateSliderTable();
                // sliderEntries is ascending, so BinarySearch finds the entry's slot in the
                // visible list.
                int entry = this.sliderEntries.BinarySearch(index);
                if (entry < 0)
                {
                    return 0;
                }
                // The offset is clamped to 0..FrameCount-1. For example, offset 5 in a
                // three-position free time gives start + 2.
                return this.sliderStarts[entry] + ((this.frameInfoList[index].IsFreeTime) ? Math.Min(Math.Max(offset, 0), this.frameInfoList[index].FrameCount - 1) : 0);
            }
        }

        /// <summary>
        /// フレーム情報に追加した動画ファイルの数
        /// </summary>
        public int GetVideoFileCount()
        {
            lock (this.syncObject)
            {
                return this.movFileIndexList.Count;
            }
        }

        /// <summary>
        /// 動画ファイルが追加した中で何番目 (1から) か。追加していなければ0
        /// </summary>
        public int GetVideoFileIndex(int movFileIndex)
        {
            lock (this.syncObject)
            {
                return this.movFileIndexList.IndexOf(movFileIndex) + 1;
            }
        }

        /// <summary>
        /// Callers hold syncObject. Example: with the table [f0, f1, free(3), f2], real time gives
        /// entries 0, 1, 2, 3 with starts 0, 1, 2, 5 and count 6; otherwise it gives entries 0, 1,
        /// 3 with starts 0, 1, 2 and count 3.
        /// </summary>
        private void UpdateSliderTable()
        {
            if (!this.isSliderTableChanged)
            {
                return;
            }
            this.sliderEntries.Clear();
            this.sliderStarts.Clear();
            int position = 0;
            for (int i = 0; i < this.frameInfoList.Count; i++)
            {
                H264FrameInfo frameInfo = this.frameInfoList[i];
                if (frameInfo.IsFreeTime && !this.isRealTime)
                {
                    continue;
                }
                this.sliderEntries.Add(i);
                this.sliderStarts.Add(position);
                // A free-time run takes one position per duration, a frame one.
                position += frameInfo.IsFreeTime ? frameInfo.FrameCount : 1;
            }
            this.sliderCount = position;
            this.isSliderTableChanged = false;
        }

        private int FindSliderEntry(int sliderIndex)
        {
            UpdateSliderTable();
            if (sliderIndex < 0 || sliderIndex >= this.sliderCount)
            {
                return -1;
            }
            int entry = this.sliderStarts.BinarySearch(sliderIndex);
            // With no exact match, ~entry is the first start above the position, and the entry
            // before it contains the position. For example, starts 0, 1, 2, 5 and position 4 give
            // ~3, so entry 2.
            return (entry >= 0) ? entry : ~entry - 1;
        }

        #endregion

        #region decode

        /// <summary>
        /// 解析した動画の最初のフレームを表示する
        /// </summary>
        public bool WriteFirstFrame()
        {
            // The count is set even when the decode cannot start.
            this.DisplayedFrameCount = 1;
            return StartFrameDecode(0, 1);
        }

        /// <summary>
        /// 解析した動画の、表示済みの次のフレームを表示する
        /// </summary>
        public bool WriteNextFrame()
        {
            // Example: with 10 frames and a displayed count of 3, frame 3 is shown and the count
            // becomes 4. A count of 10 shows frame 9 again.
            int index = Math.Max(Math.Min(this.DisplayedFrameCount, this.MovDataFrameLeng - 1), 0);
            this.DisplayedFrameCount = index + 1;
            return StartFrameDecode(index, index + 1);
        }

        /// <summary>
        /// 解析した動画の最後のフレームを表示する
        /// </summary>
        public bool WriteLastFrame()
        {
            int length = this.MovDataFrameLeng;
            this.DisplayedFrameCount = length;
            // When nothing is analysed, the length is 0 and the range -1..0 is rejected.
            return StartFrameDecode(length - 1, length);
        }

        /// <summary>
        /// 解析した動画を、表示済みの次のフレームから最後まで再生する
        /// </summary>
        public bool WriteFrameAdd()
        {
            int length = this.MovDataFrameLeng;
            // Plays to the end without moving DisplayedFrameCount.
            return StartFrameDecode(Math.Max(Math.Min(this.DisplayedFrameCount, length - 1), 0), length);
        }

        /// <summary>
        /// スライダー位置から、その動画 (フリータイム) の最後まで再生する
        /// </summary>
        public bool WriteFrameAdd(int sliderIndex)
        {
            H264FrameInfo frameInfo = GetFrameInfo(sliderIndex);
            if (frameInfo == null)
            {
                return false;
            }
            if (frameInfo.IsFreeTime)
            {
                // Plays from the position's offset to the end of the free time.
                return StartFreeTimeDecode(frameInfo, GetFrameOffset(sliderIndex), frameInfo.FrameCount);
            }
            // Uses the analysed clip, whichever file the entry came from.
            return StartFrameDecode(frameInfo.FrameCount, this.MovDataFrameLeng);
        }

        /// <summary>
        /// スライダー位置のフレームを1枚表示する
        /// </summary>
        public bool WriteSliderIndexFrame(int sliderIndex)
        {
            H264FrameInfo frameInfo = GetFrameInfo(sliderIndex);
            if (frameInfo == null)
            {
                return false;
            }
            if (frameInfo.IsFreeTime)
            {
                int offset = GetFrameOffset(sliderIndex);
                return StartFreeTimeDecode(frameInfo, offset, offset + 1);
            }
            return StartFrameDecode(frameInfo.FrameCount, frameInfo.FrameCount + 1);
        }

        /// <summary>
        /// デコードを止める
        /// </summary>
        public void StopDecode()
        {
            // Only flags the run; it does not wait. The decode thread stops after its current
            // decode call and frees its own decoder.
            lock (this.syncObject)
            {
                if (this.decodeRun != null)
                {
                    this.decodeRun.IsStopped = true;
                }
                // The ID moves on even when no run exists.
                Interlocked.Increment(ref this.decodeId);
            }
        }

        /// <summary>
        /// 解析した動画の start から end の前までのフレームをデコードして表示する
        /// </summary>
        private bool StartFrameDecode(int start, int end)
        {
            MovData mov = this.movData;
            // start < end also guarantees that durations has at least one element for StartDecode.
            if (mov == null || start < 0 || start >= end || end > mov.Frames.Length)
            {
                return false;
            }
            this.frameTimeList = mov.FrameTimes;
            // Slot k shows frame start + k for that frame's own duration.
            return StartDecode(mov, start, end, Enumerable.Range(start, end - start).ToArray(), mov.Durations.Skip(start).Take(end - start).ToArray());
        }

        /// <summary>
        /// フリータイムの start から end の前までの位置に、解析した動画 (フリータイムの前の動画) の最後のフレームを表示する
        /// </summary>
        private bool StartFreeTimeDecode(H264FrameInfo frameInfo, int start, int end)
        {
            MovData mov = this.movData;
            if (mov == null || start < 0 || start >= end || end > frameInfo.FrameCount)
            {
                return false;
            }
            // One time for each free-time position, offset from the end of the previous clip.
            this.frameTimeList = Enumerable.Range(0, frameInfo.FrameCount).Select(x => frameInfo.StartTime.AddMilliseconds(frameInfo.GetOffsetTime(x))).ToArray();
            // Every slot holds the clip's last frame, so Output emits that single picture once per
            // requested position.
            return StartDecode(mov, start, end, Enumerable.Repeat(mov.Frames.Length - 1, end - start).ToArray(), frameInfo.GetFrameDurationList().Skip(start).Take(end - start).ToArray());
        }

        /// <summary>
        /// The decoder is created outside the lock. Any exception, such as the native library
        /// failing to bind, is reported as false. Once the decoder is stored in the run, the decode
        /// thread owns it and frees it.
        /// </summary>
        private bool StartDecode(MovData mov, int start, int end, int[] frameIndexes, double[] durations)
        {
            IntPtr decoder = IntPtr.Zero;
            try
            {
                decoder = H264DecControl.H264DecCreate(mov.Sps, mov.Sps.Length, mov.Pps, mov.Pps.Length);
            }
            catch (Exception)
            {
                return false;
            }
            if (decoder == IntPtr.Zero)
            {
                return false;
            }

            lock (this.syncObject)
            {
                // The run before is stopped; the new thread waits for it, so pictures stay in order.
                if (this.decodeRun != null)
                {
                    this.decodeRun.IsStopped = true;
                }
                // Each run gets a fresh ID, so a picture from an older run can be told apart.
                this.decodeRun = new DecodeRun
                {
                    Owner = this,
                    Id = Interlocked.Increment(ref this.decodeId),
                    Mov = mov,
                    Decoder = decoder,
                    FrameIndexes = frameIndexes,
                    Durations = durations,
                    PreviousThread = this.decodeThread,
                };
                // CurrentFrameCount and EndFrameCount describe this run from the moment it is
                // started.
                this.CurrentFrameCount = start;
                this.EndFrameCount = end;
                this.frameDuration = durations[0];
                this.decodeThread = new Thread(Decode);
                // A background thread does not keep the process alive.
                this.decodeThread.IsBackground = true;
                this.decodeThread.Start(this.decodeRun);
            }
            return true;
        }

        /// <summary>
        /// デコードスレッド: キーフレームから順にデコードし、表示するフレームごとにコールバックを呼ぶ
        /// </summary>
        private void Decode(object state)
        {
            DecodeRun run = (DecodeRun)state;
            // Lets DecodeId inside the callback return this run's ID; it is cleared again in
            // finally.
            threadDecodeRun = run;
            try
            {
                if (run.PreviousThread != null)
                {
                    run.PreviousThread.Join();
                    run.PreviousThread = null;
                }

                MovData mov = run.Mov;
                int keyFrame = run.FrameIndexes[0];
                // Example: a first wanted frame of 7 with key frames at 0 and 5 starts decoding at
                // 5; pictures 5 and 6 are decoded but not shown. With no earlier key frame,
                // decoding starts at 0.
                while (keyFrame > 0 && !mov.IsKeyFrames[keyFrame])
                {
                    keyFrame--;
                }

                // Pictures come out in order, counted from the key frame.
                int pictureIndex = keyFrame;
                // Number of output slots already handed to the callback.
                int output = 0;
                DecodedImageInfo imageInfo = new DecodedImageInfo();
                // Stops at the end of the clip, once every slot is emitted, or when the run is
                // stopped. A negative (error) result only skips that access unit.
                for (int i = keyFrame; i < mov.Frames.Length && output < run.FrameIndexes.Length && !run.IsStopped; i++)
                {
                    byte[] accessUnit = ToAnnexB(mov.Frames[i], mov.NalLengthSize);
                    if (H264DecControl.H264DecDecode(run.Decoder, accessUnit, accessUnit.Length, ref imageInfo) == 1)
                    {
                        output = Output(run, pictureIndex++, output, imageInfo);
                    }
                }
                // Pictures the decoder still holds.
                while (output < run.FrameIndexes.Length && !run.IsStopped && H264DecControl.H264DecDecode(run.Decoder, null, 0, ref imageInfo) == 1)
                {
                    output = Output(run, pictureIndex++, output, imageInfo);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    H264DecControl.H264DecFree(run.Decoder);
                }
                catch (Exception)
                {
                }
                threadDecodeRun = null;
            }
        }

        /// <summary>
        /// Returns the new slot count. The loop covers repeated indexes, such as free time, by
        /// calling the callback with the same picture for each matching slot; a picture with no
        /// matching slot is skipped.
        /// </summary>
        private int Output(DecodeRun run, int pictureIndex, int output, DecodedImageInfo imageInfo)
        {
            while (output < run.FrameIndexes.Length && run.FrameIndexes[output] == pictureIndex && !run.IsStopped)
            {
                // Set before the callback so that GetFrameDuration inside the callback reports
                // this picture's duration.
                this.frameDuration = run.Durations[output];
                if (this.callback != null)
                {
                    this.callback(imageInfo);
                }
                output++;
            }
            return output;
        }

        /// <summary>
        /// 長さ付きのNALユニット (mov のサンプル) を開始コード付きにする
        /// </summary>
        private static byte[] ToAnnexB(byte[] sample, int nalLengthSize)
        {
            // Example: with a 4-byte prefix, 00 00 00 05 followed by five bytes becomes 00 00 00
            // 01 followed by the same five bytes. A zero length or one running past the sample
            // ends the conversion, keeping what was done so far.
            List<byte> accessUnit = new List<byte>(sample.Length + 16);
            int position = 0;
            while (position + nalLengthSize <= sample.Length)
            {
                int length = 0;
                for (int i = 0; i < nalLengthSize; i++)
                {
                    // Big-endian length of nalLengthSize bytes.
                    length = (length << 8) | sample[position + i];
                }
                position += nalLengthSize;
                if (length <= 0 || length > sample.Length - position)
                {
                    break;
                }
                accessUnit.AddRange(START_CODE);
                accessUnit.AddRange(new ArraySegment<byte>(sample, position, length));
                position += length;
            }
            return accessUnit.ToArray();
        }

        /// <summary>
        /// サンプルエントリのavcCからNALユニットの長さのバイト数を取得する (既定は4)
        /// </summary>
        private static int GetNalLengthSize(byte[] codecInformation)
        {
            if (codecInformation != null)
            {
                // i points at the "avcC" type; i+4..i+7 are the version, profile, compatibility
                // and level bytes, and the low two bits of i+8 are the length size minus one. The
                // loop bound keeps i+8 in range. Example: 0xFF gives 4.
                for (int i = 0; i + 8 < codecInformation.Length; i++)
                {
                    if (Encoding.ASCII.GetString(codecInformation, i, 4) == "avcC")
                    {
                        return (codecInformation[i + 8] & 0x03) + 1;
                    }
                }
            }
            return 4;
        }

        #endregion
    }
}
