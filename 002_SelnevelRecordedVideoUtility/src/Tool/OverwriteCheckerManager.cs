/*
 * Tracks, for each recording type, how many recorded images are held and which IDs carry the
 * newest timestamp, so that it can warn before older recordings get overwritten. Callers feed
 * counts in through UpdateImageInfo and DeleteImageInfo while images are browsed. A dispatcher
 * timer then re-checks every type every 600 seconds. When a type's held count plus the seconds
 * since the timer started could pass the storage limit, the camera is asked for files newer than
 * the last known time. Any not-yet-known IDs are raised through OverwriteEvent. The call order is
 * initialize, then StartOverwriteChecker; IsPlay suppresses camera traffic during playback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.RecordedVideoUtility.Data;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Globalization;
using Selnevel.RecordedVideoUtility.Network.WVData;
using System.Windows;
using Selnevel.RecordedVideoUtility;

namespace Selnevel.RecordedVideoUtility.Tool
{
    public class OverwriteCheckerManager
    {
        /// <summary>
        /// 保存できる最大データ数
        /// </summary>
        private const long MAX_IMAGE_COUNT = 0x7fffffff;

        /// <summary>
        /// タイマーのチェック間隔。600秒
        /// </summary>
        private const long CHECK_INTERVAL = 6000000000;

        #region プロパティ

        /// <summary>
        /// 画像再生フラグ（再生中はカメラに通信しない）
        /// </summary>
        public bool IsPlay { get; set; }

        #endregion プロパティ

        #region 内部クラス

        /// <summary>
        /// 動画種別毎の最新情報格納クラス
        /// </summary>
        private class LastRecInfo
        {
            /// <summary>
            /// 録画データ数
            /// </summary>
            public int ImageCount { get; set; }

            /// <summary>
            /// 最終動画録画時刻（1分間に複数録画された場合を考慮して、秒までの値）
            /// </summary>
            public DateTime LastRecTime { get; set; }

            /// <summary>
            /// 最終動画IDリスト
            /// </summary>
            public List<string> LastRecImageIdList { get; set; }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public LastRecInfo()
            {
                // Starting with ImageCount 0, LastRecTime at DateTime.MinValue and an empty list
                // makes the first UpdateImageInfo always pass the time comparison.
                Init();
            }

            /// <summary>
            /// 初期化
            /// </summary>
            public void Init()
            {
                this.ImageCount = 0;
                this.LastRecTime = DateTime.MinValue;
                // The existing list instance is cleared rather than replaced when one exists.
                if (LastRecImageIdList == null)
                {
                    LastRecImageIdList = new List<string>();
                }
                else
                {
                    LastRecImageIdList.Clear();
                }
            }
        }

        #endregion 内部クラス

        #region 変数・プロパティ

        /// <summary>
        /// インスタンス
        /// </summary>
        private static OverwriteCheckerManager manager;

        /// <summary>
        /// 各種別の最終データ情報リスト
        /// </summary>
        private Dictionary<BaseMovieData.RecType, LastRecInfo> recInfoList;

        /// <summary>
        /// 上書きチェックタイマー
        /// </summary>
        private DispatcherTimer overwriteCheckerTimer;

        /// <summary>
        /// タイマー開始時刻
        /// </summary>
        private DateTime timerStartTime = DateTime.MinValue;

        /// <summary>
        /// 脱落予想データ通知デリゲート
        /// </summary>
        /// <param name="imageIdList"></param>
        public delegate void OverwriteDelegate(List<BaseMovieData.ImageId> imageIdList);

        /// <summary>
        /// 脱落予想データ通知イベント
        /// </summary>
        public OverwriteDelegate OverwriteEvent;

        #endregion 変数・プロパティ

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private OverwriteCheckerManager()
        {
            recInfoList = new Dictionary<BaseMovieData.RecType, LastRecInfo>();
            // One entry is created per enum value, so later indexing by any RecType never misses a
            // key.
            foreach (BaseMovieData.RecType type in Enum.GetValues(typeof(BaseMovieData.RecType)))
            {
                recInfoList.Add(type, new LastRecInfo());
            }
        }

        /// <summary>
        /// インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static OverwriteCheckerManager GetInstance()
        {
            // Lazy creation with no locking; every caller shares this one instance and its
            // per-type state.
            if (manager == null)
            {
                manager = new OverwriteCheckerManager();
            }
            return manager;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void initialize()
        {
            // A timer that exists but is stopped is not nulled here; the new timer created below
            // replaces the reference either way.
            if (overwriteCheckerTimer != null && overwriteCheckerTimer.IsEnabled)
            {
                this.overwriteCheckerTimer.Stop();
                this.overwriteCheckerTimer = null;
            }

            // Resets the counts, last times and last-ID lists of every type, so previously
            // reported image totals are forgotten.
            foreach (BaseMovieData.RecType type in Enum.GetValues(typeof(BaseMovieData.RecType)))
            {
                recInfoList[type].Init();
            }

            App app = (App)Application.Current;

            // The timer is created asynchronously on the application's dispatcher thread, where
            // DispatcherTimer ticks run. Until that delegate executes, overwriteCheckerTimer may
            // still be null or the old instance, and StartOverwriteChecker does nothing while it
            // is null.
            app.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.overwriteCheckerTimer = new DispatcherTimer();
                this.overwriteCheckerTimer.Interval = new TimeSpan(CHECK_INTERVAL);
                this.overwriteCheckerTimer.Tick += new EventHandler(OverwriteCheckerTimer_Tick);
            }));
            System.Threading.Thread.Sleep(200); // タイマー設定が落ち着くまでちょっと待つ
        }

        /// <summary>
        /// 画像情報更新
        /// 再生で画像リスト更新時に呼び出す
        /// </summary>
        /// <param name="type"></param>
        /// <param name="imageList"></param>
        public void UpdateImageInfo(BaseMovieData.RecType type, List<BaseMovieData.ImageId> imageList)
        {
            // An empty or null batch changes neither the count nor the last-time record.
            if (imageList == null || imageList.Count <= 0)
            {
                return;
            }

            LastRecInfo recInfo = recInfoList[type];
            // Counts accumulate across calls; there is no de-duplication, so passing the same
            // images twice counts them twice.
            recInfo.ImageCount += imageList.Count;

            // 時刻は同時刻に複数撮影される場合もあるので、SS単位で比較する
            DateTime lastTime = imageList.Max(x => x.Date);

            // 同秒で撮影されている画像を取得
            List<BaseMovieData.ImageId> lastTimeImageList = imageList.FindAll(
                delegate(BaseMovieData.ImageId x) { return x.Date.CompareTo(lastTime) == 0; }
                );

            // Only a batch whose newest time is equal to or later than the stored one replaces the
            // record. For example, with a stored time of 10:00:05 and a batch whose newest image
            // is also 10:00:05, the stored ID list is replaced by the batch's 10:00:05 IDs rather
            // than merged. A batch ending at 10:00:04 leaves it untouched.
            if (recInfo.LastRecTime <= lastTime)
            {
                recInfo.LastRecTime = lastTime;

                recInfo.LastRecImageIdList.Clear();
                for (int i = 0; i < lastTimeImageList.Count; i++)
                {
                    recInfo.LastRecImageIdList.Add(lastTimeImageList[i].ID);
                }
            }
        }

        /// <summary>
        /// 画像情報削除
        /// </summary>
        /// <param name="type"></param>
        /// <param name="deleteImageCount"></param>
        public void DeleteImageInfo(BaseMovieData.RecType type, int deleteImageCount)
        {
            // Zero or negative deletions are ignored, and the count is floored at 0 so it never
            // goes negative.
            if (deleteImageCount > 0)
            {
                LastRecInfo recInfo = recInfoList[type];
                recInfo.ImageCount -= deleteImageCount;
                if (recInfo.ImageCount < 0)
                {
                    recInfo.ImageCount = 0;
                }
            }
        }

        /// <summary>
        /// 上書きチェッカータイマー開始
        /// </summary>
        public void StartOverwriteChecker()
        {
            // Starting only when stopped keeps timerStartTime from being reset by repeated calls.
            // If initialize's dispatcher work has not yet created the timer, this call is a no-op.
            if (this.overwriteCheckerTimer != null && !this.overwriteCheckerTimer.IsEnabled)
            {
                this.overwriteCheckerTimer.Start();
                this.timerStartTime = DateTime.Now;
            }
        }

        /// <summary>
        /// 上書きチェッカータイマーTick
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OverwriteCheckerTimer_Tick(object sender, EventArgs e)
        {
            // During playback the whole check is skipped for this tick; the next chance comes 600
            // seconds later.
            if (IsPlay)
            {
                return;
            }

            bool isCheckdSession = false;
            foreach (BaseMovieData.RecType type in Enum.GetValues(typeof(BaseMovieData.RecType)))
            {
                LastRecInfo recInfo = recInfoList[type];

                // Elapsed seconds since start act as an upper bound on images added meanwhile. For
                // example, with ImageCount 2,147,000,000 and 483,648 seconds elapsed, the sum
                // equals MAX_IMAGE_COUNT and the type is still skipped; one more second triggers
                // the camera query.
                long afterSeconds = (long)(DateTime.Now - this.timerStartTime).TotalSeconds;
                if (afterSeconds + recInfo.ImageCount <= MAX_IMAGE_COUNT)
                {
                    // 上限を超えそうもない。終了
                    continue;
                }

                // The session and SD-card checks run at most once per tick, and only once some
                // type is near the limit. A failure on either one breaks out of the loop, so the
                // remaining types are not checked this tick.
                if (!isCheckdSession)
                {
                    App app = (App)Application.Current;
                    if (!app.CameraCommunicator.CheckSession())
                    {   // セッションがなくなっていた場合は、終了
                        break;
                    }
                    if (app.CameraCommunicator.CheckSDCardStatus(false) != RecordedVideoUtilityMessageBox.MessageCode.None)
                    {   // SDカードが正常でない場合は、終了する
                        break;
                    }

                    isCheckdSession = true;   // セッションチェック済み
                }

                // 動画情報リストを取得する
                List<BaseMovieData.ImageId> retList = GetAddImageIdList(type, recInfo.LastRecTime);
                // A null result also covers a failed camera query, since GetAddImageIdList
                // swallows exceptions.
                if (retList == null || retList.Count <= 0)
                {   // 動画がない
                    continue;
                }

                List<BaseMovieData.ImageId> sendImageIdList = new List<BaseMovieData.ImageId>();

                // 最終録画時刻と同じ動画は同じものがあるか調べる
                for (int i = 0; i < retList.Count; i++)
                {
                    // The camera query starts at LastRecTime inclusive, so files stamped exactly
                    // at that second may already be counted. Only those whose ID is in
                    // LastRecImageIdList are dropped; later-timed files are always kept.
                    if (recInfo.LastRecTime.CompareTo(retList[i].Date) == 0)
                    {
                        if (!String.IsNullOrEmpty(recInfo.LastRecImageIdList.Find(x => x == retList[i].ID)))
                        {   // 同じものは通知しない
                            continue;
                        }
                    }
                    sendImageIdList.Add(retList[i]);
                }

                // The event fires only when the new files would push the total past the limit. The
                // internal count is not updated here, so the same files can be reported again on
                // later ticks.
                if (sendImageIdList.Count + recInfo.ImageCount > MAX_IMAGE_COUNT
                    && OverwriteEvent != null)
                {
                    // 脱落するものがあるので、脱落予想通知へデータを送る
                    OverwriteEvent.Invoke(sendImageIdList);
                }
            }
        }

        /// <summary>
        /// 最終保存時刻以降の情報リストを返す
        /// </summary>
        /// <param name="recType"></param>
        /// <param name="fromDate"></param>
        /// <returns></returns>
        private List<BaseMovieData.ImageId> GetAddImageIdList(BaseMovieData.RecType recType, DateTime fromDate)
        {
            List<string> contents = null;
            try
            {
                // STRM files come from a separate list call. Every other type maps to an
                // ExFileType letter, and any type not listed in the switch is queried as Other.
                if (recType == BaseMovieData.RecType.STRM)
                {
                    App app = (App)Application.Current;
                    // The upper bound of ten years after fromDate is simply a far-future end for
                    // the range query.
                    app.CameraCommunicator.GetFileListExMem(out contents, fromDate, fromDate.AddYears(10), null);
                }
                else
                {
                    ExFileParameter.ExFileType nowExFileType = ExFileParameter.ExFileType.Other;
                    switch (recType)
                    {
                        case BaseMovieData.RecType.UPLD:
                            nowExFileType = ExFileParameter.ExFileType.U;
                            break;
                        case BaseMovieData.RecType.EVNT:
                            nowExFileType = ExFileParameter.ExFileType.E;
                            break;
                        case BaseMovieData.RecType.MANL:
                            nowExFileType = ExFileParameter.ExFileType.M;
                            break;
                        case BaseMovieData.RecType.TIMR:
                            nowExFileType = ExFileParameter.ExFileType.T;
                            break;
                        case BaseMovieData.RecType.ONVF:
                            nowExFileType = ExFileParameter.ExFileType.O;
                            break;
                    }
                    App app = (App)Application.Current;
                    contents = app.CameraCommunicator.GetExFileList(new ExFileParameter { type = nowExFileType, fromDate = fromDate, toDate = fromDate.AddYears(10) }, null);
                }
            }
            catch
            { }

            // Any exception from either camera call leaves contents null, which ends up as a null
            // return just like an empty list.
            if (contents == null || contents.Count <= 0)
            {
                return null;
            }

            // Lines that do not match this header pattern are skipped. The ID and the 14-digit
            // timestamp are then taken from the upper-cased line by the first match of each
            // expression below.
            Regex headerReg = new Regex(@"^[E|M|U|T|O|R][0-9]{10} JPEG|H264 [0-9]{14} 0|1$");  // ヘッダチェック用正規表現
            Regex idReg = new Regex(@"[E|M|U|T|O|R][0-9]{10}");  // ID抽出用正規表現
            Regex timeReg = new Regex(@"[0-9]{14}");  // 時間抽出用正規表現

            DateTime tempDate = DateTime.MinValue;

            List<BaseMovieData.ImageId> retList = new List<BaseMovieData.ImageId>();

            foreach (string content in contents)
            {
                try
                {
                    if (!headerReg.IsMatch(content))
                    {   // IDフォーマット外
                        continue;
                    }

                    // Lines whose 14 digits do not parse as yyyyMMddHHmmss are dropped silently,
                    // as is any line that throws during extraction.
                    if (UtilFunction.DateTimeTryParseExact(
                        timeReg.Match(content.ToUpper()).Value,
                        "yyyyMMddHHmmss",
                        DateTimeStyles.None,
                        out tempDate
                        ))
                    {
                        // The third constructor argument is passed as 0 for every entry.
                        retList.Add(
                            new BaseMovieData.ImageId(
                                idReg.Match(content.ToUpper()).Value,
                                tempDate,
                                0
                                )
                            );
                    }
                }
                catch
                {
                }
            }

            return retList;
        }

        #endregion コンストラクタ
    }
}
