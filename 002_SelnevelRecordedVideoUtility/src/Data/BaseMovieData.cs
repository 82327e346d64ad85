/*
 * Holds the shared state of one recording, whether it is on the SD card or downloaded: codec,
 * recording type, hour offset, start and end times, and a list of images or clips keyed by ID and
 * timestamp. Subclasses fill ImageList. CalculateSpan then sorts the list and gives each entry its
 * offset from the earliest one. TotalTime and GetLocalDataTotalTime measure the spread between the
 * earliest and latest dates. GetInRangeImageIdList filters the list against an IndexData's
 * recording window and caches the result in a private list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Selnevel.RecordedVideoUtility.Tool;

namespace Selnevel.RecordedVideoUtility.Data
{
    /// <summary>
    ///録画映像のベースデータクラス
    /// </summary>
    public class BaseMovieData
    {

        /// <summary>
        /// JPEGかH.264の列挙型
        /// </summary>
        public enum CodecType
        {
            /// <summary>
            /// IndexData writes these numbers into its comma-separated text and casts them back in
            /// its string constructor, so renumbering changes how existing text decodes.
            /// </summary>
            JPEG = 0x01,
            H264 = 0x02
        }

        /// <summary>
        /// 録画タイプ
        /// デフォルトはOther
        /// </summary>
        public enum RecType
        {
            /// <summary>
            /// Like CodecType, these values travel as integers through IndexData's text form. OTHR
            /// and any undefined number get an empty label in IndexData.RecordTypeString.
            /// </summary>
            OTHR = 0x00,
            UPLD = 0x01,
            STRM = 0x02,
            EVNT = 0x03,
            MANL = 0x04,
            TIMR = 0x05,
            ONVF = 0x06
        };

        /// <summary>
        /// イメージのメタデータ
        /// </summary>
        public class ImageId
        {
            /// <summary>
            /// 識別子
            /// </summary>
            public string ID { get; set; }
            /// <summary>
            /// 時間
            /// </summary>
            public DateTime Date { get; set; }
            /// <summary>
            /// movieファイルの相対時間
            /// </summary>
            public long TimeSpan { get; set; }
            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="id">識別子</param>
            /// <param name="date">時間</param>
            /// <param name="timeSpan">movieファイルの相対時間</param>
            public ImageId(string id, DateTime date, long timeSpan)
            {
                ID = id;
                Date = date;
                TimeSpan = 0;
            }
        }

        /// <summary>
        /// 動画表示の有効範囲分(分)
        /// </summary>
        public static int VIDEO_VALID_TIME_RANGE = 120;

        /// <summary>
        /// 保存形式
        /// </summary>
        public CodecType Codec { get; set; }
        /// <summary>
        /// 録画アイテムの種類
        /// </summary>
        public RecType RecordType { get; set; }
        /// <summary>
        /// サマータイム加減分(2014/06/23:アプリがサマータイムに対応しないことが決まったため、LocalMovieDataクラスでは未使用となった)
        /// </summary>
        public int SummerTimeOffset { get; set; }
        /// <summary>
        /// タイムゾーン加減分
        /// </summary>
        public double DateOffset { get; set; }

        /// <summary>
        /// 合計動画時間を返却する
        /// </summary>
        public long TotalTime
        {
            // A tick is 100 ns, so dividing by 1,000,000 gives tenths of a second: images 10 s
            // apart yield 100. Min and Max throw InvalidOperationException on an empty ImageList,
            // whereas GetLocalDataTotalTime returns 0.
            get
            {
                long minTime = ImageList.Min(x => x.Date.Ticks);
                long maxTime = ImageList.Max(x => x.Date.Ticks);
                return (maxTime - minTime) / 1000000;
            }
        }
        /// <summary>
        /// 録画ファイルの開始時間
        /// </summary>
        public DateTime StartDate { get; set; }
        /// <summary>
        /// 録画ファイルの終了時間
        /// </summary>
        public DateTime LastDate { get; set; }

        /// <summary>
        /// Jpeg:ファイル名リスト
        /// H264:動画開始時間リスト
        /// </summary>
        public List<ImageId> ImageList { get; set; }

        /// <summary>
        /// 動画再生可能範囲
        /// </summary>
        private List<ImageId> EffectiveRangeImageIdList { get; set; }

        /// <summary>
        /// ダウンロード先フォルダ
        /// </summary>
        public string DownloadFolderPath { get; set; }

        /// <summary>
        /// コンストラクタ
        /// メンバー変数の初期化
        /// </summary>
        public BaseMovieData()
        {
            // イメージリスト(リストタイプで保持)
            ImageList = new List<ImageId>();
        }


        /// <summary>
        /// ファイルの相対時間を計算
        /// </summary>
        public void CalculateSpan()
        {
            // 空なら計算しない
            if (ImageList.Count == 0)
            {
                return;
            }

            // 時刻のソート
            ImageList.Sort((x, y) => x.Date.CompareTo(y.Date));

            //最小の時刻を取得
            long minTime = ImageList.Min(x => x.Date.Ticks);

            // The list is sorted first, so minTime is the first entry's ticks and every TimeSpan
            // is non-negative, in the same tenth-of-a-second units as TotalTime.
            foreach (ImageId element in ImageList)
            {
                element.TimeSpan = (element.Date.Ticks - minTime) / 1000000;
            }
        }

        /// <summary>
        /// Builds the playback list once and caches it. A non-empty cached list is returned as is,
        /// ignoring the indexData passed in, while an empty result is rebuilt on every call. An
        /// entry qualifies when the event time taken from its ID lies within the recording's start
        /// and end. The scan stops at the first entry past VIDEO_VALID_TIME_RANGE minutes, so
        /// ImageList must already be in date order.
        /// </summary>
        public List<ImageId> GetInRangeImageIdList(IndexData indexData)
        {
            if (EffectiveRangeImageIdList != null && EffectiveRangeImageIdList.Count > 0)
            {
                return EffectiveRangeImageIdList;
            }

            EffectiveRangeImageIdList = new List<ImageId>();
            for (int index = 0; index < ImageList.Count; index++)
            {
                ImageId element = ImageList[index];
                DateTime eventTime = element.ID.GetEventTime(indexData.RecStartDate);
                if (eventTime >= indexData.RecStartDate && eventTime <= indexData.RecLastDate)
                {
                    if (indexData.Codec == CodecType.JPEG)
                    {
                        // JPEG dates are compared against the start shifted by DateOffset hours.
                        // An image 121 minutes after that shifted start ends the scan, while one
                        // at exactly 120 minutes is kept.
                        TimeSpan span = element.Date - indexData.RecStartDate.AddHours(indexData.DateOffset);
                        if (span.TotalMinutes > VIDEO_VALID_TIME_RANGE)
                        {
                            break;
                        }
                        this.EffectiveRangeImageIdList.Add(element);
                    }
                    else
                    {
                        try
                        {
                            byte[] data;
                            // Each H.264 clip is read whole from the local download folder, under
                            // the name GetFileName builds, and its moov end time is compared with
                            // the unshifted start. Any exception, such as a missing file, drops
                            // only that entry and the loop continues.
                            FileInfo fileInfo = new FileInfo(System.IO.Path.Combine(indexData.LocalIndexData.DownloadFolderPath, LocalMovieData.GetFileName(element, false)));
                            using (var stream = fileInfo.OpenRead())
                            using (var reader = new System.IO.BinaryReader(stream))
                            using (var h264ComOutput = new Common.Tools.H264DataExtractor())
                            {

                                if (stream != null && reader != null)
                                {
                                    data = reader.ReadBytes((int)fileInfo.Length);
                                    h264ComOutput.AnalyzeMoov(data);
                                    TimeSpan span = h264ComOutput.VideoEndTime - indexData.RecStartDate;
                                    if (span.TotalMinutes > VIDEO_VALID_TIME_RANGE)
                                    {
                                        break;
                                    }
                                    EffectiveRangeImageIdList.Add(element);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return EffectiveRangeImageIdList;
        }

        /// <summary>
        /// Same measure as TotalTime but for any list. It returns 0 for a null or empty list
        /// instead of throwing, and a single entry also gives 0.
        /// </summary>
        public long GetLocalDataTotalTime(List<ImageId> imageIdList)
        {
            if (imageIdList == null || imageIdList.Count <= 0)
            {
                return 0;
            }

            long minTime = imageIdList.Min(x => x.Date.Ticks);
            long maxTime = imageIdList.Max(x => x.Date.Ticks);
            return (maxTime - minTime) / 1000000;
        }
    }
}
