/*
 * Holds metadata for one H.264 frame: a random identifier, the frame's position, its capture start
 * and end times, the index of its source file, a free-time flag, and an ordered list of playback
 * durations. Durations are appended through AddDuration, and GetOffsetTime sums them to give the
 * start time of a chosen entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.RecordedVideoUtility.Tool.Mov
{
    public class H264FrameInfo
    {
        /// <summary>
        /// フレームごとに固有に割り当てられたUniqueID.
        /// 統合処理時に生成.
        /// 分解処理時は動画フレームから取得可能.
        /// </summary>
        public Guid UniqueID
        {
            get; private set;
        }

        /// <summary>
        /// .MOV全体でフレームが何フレーム目であるか.
        /// 統合処理時に生成.
        /// 分解処理時は動画フレームから取得可能.
        /// </summary>
        public int FrameCount { get; set; }

        /// <summary>
        /// フレームの撮影開始時刻.
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// フレームの撮影終了時刻.
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// 自身のフレーム情報は入力ファイル何番目のファイルから取得したかを表す
        /// </summary>
        public int MovFileIndex { get; set; }

        /// <summary>
        /// フリータイムかどうか
        /// </summary>
        public bool IsFreeTime { get; set; }

        /// <summary>
        /// フレームの再生時刻.
        /// </summary>
        private List<double> frameDurationList = new List<double>();

        public H264FrameInfo()
        {
            // Each instance gets a fresh random Guid, and the private setter means code outside
            // the class can't reassign it.
            this.UniqueID = System.Guid.NewGuid();
        }

        /// <summary>
        /// フレームの再生時刻を追加
        /// </summary>
        /// <param name="duration"></param>
        public void AddDuration(double duration)
        {
            this.frameDurationList.Add(duration);
        }

        /// <summary>
        /// 再生時刻リストを取得
        /// </summary>
        /// <returns></returns>
        public List<double> GetFrameDurationList()
        {
            // Returns the internal list itself rather than a copy, so any change a caller makes to
            // it alters later GetOffsetTime results.
            return this.frameDurationList;
        }

        /// <summary>
        /// 指定インデックスのフレームの再生開始時刻を取得
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public double GetOffsetTime(int index)
        {
            double offsetTime = 0;
            // An index equal to or past the count returns 0 instead of throwing, and a negative
            // index skips the loop, so it also gives 0.
            if (index >= this.frameDurationList.Count)
            {
                return offsetTime;
            }

            // Sums the durations before the index. With durations [0.5, 0.25, 0.5] and index 2,
            // the result is 0.5 + 0.25 = 0.75, and index 0 gives 0.
            for (int i = 0; i < index; i++)
            {
                offsetTime += this.frameDurationList[i];
            }
            return offsetTime;
        }
    }
}
