/*
 * Describes one recording as shown to the user. It combines an SD-card copy (SDIndexData) and a
 * downloaded copy (LocalIndexData) with summary fields that round-trip through an eight-field
 * comma-separated line. The string constructor parses that line, ToString writes it, and
 * SetProperties later overwrites the time, codec, type and offset from whichever copy GetBaseData
 * picks. The display properties turn these values into text from the WPF application's resources.
 * GetDownloadableImageIdList works out which SD images have no matching local image.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Selnevel.Common.Tools;
using Selnevel.RecordedVideoUtility.Tool;
using System.Windows;

namespace Selnevel.RecordedVideoUtility.Data
{
    public class IndexData
    {
        /// <summary>
        /// ローカルにあるか
        /// </summary>
        public enum DownloadedType
        {
            /// <summary>
            /// 完了
            /// </summary>
            COMPLETE = 1,
            /// <summary>
            /// 無し
            /// </summary>
            NOTDOWNLOAD = 2,
            /// <summary>
            /// 中断
            /// </summary>
            DOWNLOADPARTLY = 3
        }

        /// <summary>
        /// 操作状態
        /// </summary>
        public enum OperateState
        {
            /// <summary>
            /// 通常
            /// </summary>
            Normal = 0,
            /// <summary>
            /// ダウンロード中
            /// </summary>
            Downloading = 1,
            /// <summary>
            /// Of these states, only Downloading is read in this class, where it replaces the label
            /// in LocalExistString.
            /// </summary>
            Deleting = 2,
            MovingLocalImage = 3,
            RemovingLocalImage = 4
        }

        /// <summary>
        /// 録画開始日
        /// </summary>
        public DateTime RecStartDate { get; set; }
        /// <summary>
        /// 録画終了日
        /// </summary>
        public DateTime RecLastDate { get; set; }
        /// <summary>
        /// DateTimeのオフセット値
        /// </summary>
        public double DateOffset { get; set; }
        /// <summary>
        /// 保存形式
        /// </summary>
        public BaseMovieData.CodecType Codec { get; set; }
        /// <summary>
        /// 録画タイプ
        /// </summary>
        public BaseMovieData.RecType RecordType { get; set; }
        /// <summary>
        /// SDカード内に存在するか
        /// </summary>
        public bool SDCardExist { get; set; }
        /// <summary>
        /// PCに取りこんでいるか
        /// </summary>
        public DownloadedType LocalExist { get; set; }
        /// <summary>
        /// SDカード内のファイル数
        /// </summary>
        public int SDCardImageNumber { get; set; }
        /// <summary>
        /// ダウンロードできるファイル情報
        /// </summary>
        public List<BaseMovieData.ImageId> DownloadableImageIdList  
        {
            get
            {
                return downloadableImageIdList;
            }
            set
            {
                downloadableImageIdList = value;
            }
        }
        /// <summary>
        /// SD内にある録画ファイルのデータ
        /// </summary>
        public SDMoiveData SDIndexData { get; set; }
        /// <summary>
        /// ローカルにある録画ファイルのデータ
        /// </summary>
        public LocalMovieData LocalIndexData { get; set; }
        /// <summary>
        /// 録画日表示用文字列
        /// </summary>
        public string RecDateString
        {
            get
            {
                BaseMovieData selectData = GetBaseData();
                if (selectData != null)
                {
                    // Both ends are shifted by DateOffset hours before display, so with an offset
                    // of -5 a stored 15:00 shows as 10:00. The end uses only the Format_DayTime
                    // pattern.
                    DateTime startTime = selectData.StartDate.AddHours(selectData.DateOffset);
                    DateTime endTime = selectData.LastDate.AddHours(selectData.DateOffset);
                    return string.Format((string)((App)Application.Current).FindResource("Format_DateTimeSplit"),
                        startTime.GetDateTimeString(), endTime.ToString((string)((App)Application.Current).FindResource("Format_DayTime")));
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// コーデック表示用文字列
        /// </summary>
        public string CodecString
        {
            get
            {
                BaseMovieData selectData = GetBaseData();
                if (selectData != null)
                {
                    // Any codec other than JPEG, including an undefined number cast in by the
                    // string constructor, is labelled H.264.
                    return (string)((App)Application.Current).FindResource(selectData.Codec == BaseMovieData.CodecType.JPEG ?
                        "Other_FormatJpeg" : "Other_FormatH264");
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// タイプ表示用文字列
        /// </summary>
        public string RecordTypeString
        {
            get
            {
                BaseMovieData selectData = GetBaseData();
                if (selectData != null)
                {
                    string typeString = string.Empty;
                    // OTHR and any value without a case leave the label empty.
                    switch (selectData.RecordType)
                    {
                        case BaseMovieData.RecType.MANL:
                            typeString = (string)((App)Application.Current).FindResource("Other_TypeManual");
                            break;
                        case BaseMovieData.RecType.EVNT:
                            typeString = (string)((App)Application.Current).FindResource("Other_TypeEvent");
                            break;
                        case BaseMovieData.RecType.STRM:
                            typeString = (string)((App)Application.Current).FindResource("Other_TypeStream");
                            break;
                        case BaseMovieData.RecType.UPLD:
                            typeString = (string)((App)Application.Current).FindResource("Other_TypeUpload");
                            break;
                        case BaseMovieData.RecType.TIMR:
                            typeString = (string)((App)Application.Current).FindResource("Other_TypeTimer");
                            break;
                        case BaseMovieData.RecType.ONVF:
                            typeString = (string)((App)Application.Current).FindResource("Other_TypeONVIF");
                            break;
                        default:
                            typeString = string.Empty;
                            break;
                    }
                    return typeString;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// SD表示用文字列
        /// </summary>
        public string SDExistString 
        { 
            get
            {
                string exitString = string.Empty;
                if (SDCardExist)
                {
                    exitString = (string)((App)Application.Current).FindResource("Other_DataExist");
                }
                else
                {
                    exitString = (string)((App)Application.Current).FindResource("Other_DataNotExist");
                }
                return exitString;
            }
        }
        /// <summary>
        /// ローカル表示用文字列
        /// </summary>
        public string LocalExistString
        {
            get
            {
                string exitString = string.Empty;
                // A LocalExist value outside the three members leaves the label empty. An active
                // download then overrides whatever label was chosen.
                switch (LocalExist)
                {
                    case DownloadedType.COMPLETE:
                        exitString = (string)((App)Application.Current).FindResource("Other_DownloadComplete");
                        break;
                    case DownloadedType.DOWNLOADPARTLY:
                        exitString = (string)((App)Application.Current).FindResource("Other_DownloadPartly");
                        break;
                    case DownloadedType.NOTDOWNLOAD:
                        exitString = (string)((App)Application.Current).FindResource("Other_NonDownload");
                        break;
                }
                if (CurrentOperateState == OperateState.Downloading)
                {
                    exitString = (string)((App)Application.Current).FindResource("Other_Downloading");
                }

                return exitString;
            }
        }

        public OperateState CurrentOperateState { get; set; }

        public bool IsOverwrite { get; set; }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public IndexData()
        {
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="data">カンマ区切りの情報が欲しい</param>
        public IndexData(string data)
            : this()
        {
            // Expects at least eight fields in this order: start and end as yyyyMMddHHmmss, hour
            // offset, codec number, record type number, SD flag, download state and SD image
            // count. With fewer fields every property keeps its default, and fields beyond the
            // eighth are ignored. A null string throws from Split, and Convert throws
            // FormatException on a non-numeric number field.
            string[] dataSpilt = data.Split(',');
            if (dataSpilt != null && dataSpilt.Length >= 8)
            {
                // An unreadable start falls back to DateTime.MinValue and an unreadable end to
                // DateTime.MaxValue, which leaves the window open on that side for range checks.
                DateTime startTime = DateTime.MinValue;
                if (dataSpilt[0].DateTimeTryParseExact("yyyyMMddHHmmss", System.Globalization.DateTimeStyles.None, out startTime))
                {
                    this.RecStartDate = startTime;
                }
                else
                {
                    this.RecStartDate = DateTime.MinValue;
                }
                DateTime endTime = DateTime.MaxValue;
                if (dataSpilt[1].DateTimeTryParseExact("yyyyMMddHHmmss", System.Globalization.DateTimeStyles.None, out endTime))
                {
                    this.RecLastDate = endTime;
                }
                else
                {
                    this.RecLastDate = DateTime.MaxValue;
                }
                // Invariant culture keeps '.' as the decimal separator, matching ToString, so
                // "5.5" reads as 5.5 hours under any locale.
                this.DateOffset = Convert.ToDouble(dataSpilt[2], System.Globalization.CultureInfo.InvariantCulture);
                // The enum casts do not validate, so 9 becomes an undefined CodecType or RecType
                // rather than an error.
                this.Codec = (BaseMovieData.CodecType)Convert.ToInt32(dataSpilt[3]);
                this.RecordType = (BaseMovieData.RecType)Convert.ToInt32(dataSpilt[4]);
                bool existFlag = false;
                // bool.TryParse accepts the "True"/"False" text that ToString writes, and anything
                // else counts as not on the card.
                if (bool.TryParse(dataSpilt[5], out existFlag))
                {
                    this.SDCardExist = existFlag;
                }
                else
                {
                    this.SDCardExist = false;
                }
                // DownloadedType has no member for 0, so 0 reads as NOTDOWNLOAD. Other numbers are
                // cast unchecked, so 3 gives DOWNLOADPARTLY.
                this.LocalExist = Convert.ToInt32(dataSpilt[6]) == 0 ? DownloadedType.NOTDOWNLOAD : (DownloadedType)Convert.ToInt32(dataSpilt[6]);
                this.SDCardImageNumber = Convert.ToInt32(dataSpilt[7]);
            }
        }

        /// <summary>
        /// Prefers the SD copy over the local copy and returns null when neither is set, in which
        /// case the display properties return empty text and SetProperties changes nothing.
        /// </summary>
        private BaseMovieData GetBaseData()
        {
            BaseMovieData selectData = null;
            if (SDIndexData != null)
            {
                selectData = SDIndexData;
            }
            else if (LocalIndexData != null)
            {
                selectData = LocalIndexData;
            }
            return selectData;
        }

        public override string ToString()
        {
            // Writes the eight fields in the order the string constructor reads them, with
            // LocalExist as its number, so NOTDOWNLOAD goes out as 2 and comes back unchanged.
            string data = string.Format("{0},{1},{2}", RecStartDate.DateTimeToString("yyyyMMddHHmmss"), RecLastDate.DateTimeToString("yyyyMMddHHmmss"),
                DateOffset.ToString(System.Globalization.CultureInfo.InvariantCulture));
            data = string.Format("{0},{1},{2}", data, Convert.ToString((int)Codec), Convert.ToString((int)RecordType));
            data = string.Format("{0},{1},{2}", data, SDCardExist.ToString(), Convert.ToString((int)LocalExist));
            data = string.Format("{0},{1}", data, SDCardImageNumber.ToString());
            return data;
        }

        /// <summary>
        /// 表示用のプロパティを設定
        /// </summary>
        public void SetProperties()
        {
            // Overwrites the parsed start, end, codec, type and offset with the chosen copy's
            // values. SDCardExist, LocalExist and SDCardImageNumber are left as they were.
            BaseMovieData selectData = GetBaseData();
            if (selectData != null)
            {
                //日付設定からデータの抜き出しを行う
                this.RecStartDate = selectData.StartDate;
                this.RecLastDate = selectData.LastDate;
                this.Codec = selectData.Codec;
                this.RecordType = selectData.RecordType;
                this.DateOffset = selectData.DateOffset;
            }
        }
        /// <summary>
        /// ダウンロード可能な画像ファイル名リスト
        /// </summary>
        private List<BaseMovieData.ImageId> downloadableImageIdList = new List<BaseMovieData.ImageId>();

        /// <summary>
        /// Rebuilds the list from scratch. It stays empty without SD data; otherwise it starts with
        /// every SD image and loses one entry for each local image whose ID and time match.
        /// RecStartDate supplies the day used for matching, so it must be set before this call.
        /// </summary>
        public void GetDownloadableImageIdList()
        {
            DownloadableImageIdList.Clear();
            if (SDIndexData == null)
            {
                return;
            }
            //サーバ情報
            DownloadableImageIdList.AddRange(SDIndexData.ImageList);
            //PC情報
            if (LocalIndexData != null)
            {
                foreach (BaseMovieData.ImageId item in LocalIndexData.ImageList)
                {
                    // Once every SD image has been matched, the remaining local images cannot
                    // remove anything.
                    if (this.DownloadableImageIdList.Count == 0)
                    {
                        break;
                    }
                    // The local ID is split on '-'. Its last part is compared with the SD ID, and
                    // its second part, if present, is taken as HHmmss; otherwise the local image's
                    // own time is used. For a local ID "a-103000-7", the SD entry with ID "7"
                    // dated 10:30:00 on the recording's start day is removed.
                    string ltrimId = item.ID.Split('-').Last();
                    string time = item.ID.Split('-').Length > 1 ? item.ID.Split('-')[1] : item.Date.DateTimeToString("HHmmss");
                    DateTime ltrimDate;
                    (this.RecStartDate.DateTimeToString("yyyyMMdd") + time).DateTimeTryParseExact("yyyyMMddHHmmss", System.Globalization.DateTimeStyles.None, out ltrimDate);
                    // Find returns only the first match, so when the SD list has duplicates only
                    // one is removed per local image.
                    BaseMovieData.ImageId findresult = this.DownloadableImageIdList.Find(x => { return x.ID.CompareTo(ltrimId) == 0 && x.Date.CompareTo(ltrimDate) == 0; });
                    if (findresult != null)
                    {
                        DownloadableImageIdList.Remove(findresult);
                    }
                }
            }
        }
    }
}
