using System;
using System.Collections.Generic;

namespace Selnevel.RecordedVideoUtility.Data
{
    /// <summary>
    ///保存形式設定画面のデータ
    /// </summary>
    public class FilterSettingData
    {
        /// <summary>
        /// 開始日
        /// </summary>
        public DateTime? StartDate { get; set; }
        /// <summary>
        /// 終了日
        /// </summary>
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// 保存形式
        /// </summary>
        public List<BaseMovieData.CodecType> Codec { get; set; }
        /// <summary>
        /// 録画種別
        /// </summary>
        public List<BaseMovieData.RecType>  RecordType { get; set; }
        /// <summary>
        /// SDカード内の存在
        /// </summary>
        public bool? ExistInCamera { get; set; }
        /// <summary>
        /// 本体ダウンロード状況
        /// </summary>
        public List<IndexData.DownloadedType> Download { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FilterSettingData()
        {
            // Null dates and an empty ExistInCamera mean that condition is not set.
            StartDate = null;
            EndDate = null;
            // Empty lists are created so callers can add to them without null checks.
            Codec = new List<BaseMovieData.CodecType>();
            RecordType = new List<BaseMovieData.RecType>();
            ExistInCamera = null;
            Download = new List<IndexData.DownloadedType>();
        }
    }
}
