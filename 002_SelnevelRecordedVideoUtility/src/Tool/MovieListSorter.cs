/*
 * Orders IndexData rows for the movie list by one chosen column, and falls back to the recording
 * start date when two rows have equal values in that column. The column and the direction are
 * fixed when the sorter is built. Each Compare call reads only those two fields and the two rows.
 */
using System;
using System.Collections.Generic;

using Selnevel.RecordedVideoUtility.Control;
using Selnevel.RecordedVideoUtility.Data;

namespace Selnevel.RecordedVideoUtility.Tool
{
    /// <summary>
    /// 一覧の行を1つの列で並べ替える。その列の値が等しい行は録画開始日時の順にする
    /// </summary>
    public class MovieListSorter : IComparer<IndexData>
    {
        /// <summary>
        /// ソート方向
        /// </summary>
        public enum SortDirection
        {
            Ascend,
            Descend
        }

        private readonly MovieListViewColumn.ColumnDataType type;
        private readonly SortDirection direction;

        /// <summary>
        /// 並べ替える列と方向を指定して初期化する
        /// </summary>
        /// <param name="type">並べ替える列</param>
        /// <param name="direction">ソート方向</param>
        public MovieListSorter(MovieListViewColumn.ColumnDataType type, SortDirection direction)
        {
            this.type = type;
            this.direction = direction;
        }

        /// <summary>
        /// 列の値で比較し、等しければ録画開始日時で比較する。降順の場合は結果を逆にする
        /// </summary>
        /// <param name="x">比較する行</param>
        /// <param name="y">比較する行</param>
        /// <returns>x が前なら負、y が前なら正、同じなら0</returns>
        public int Compare(IndexData x, IndexData y)
        {
            int result = 0;
            // Columns that have no case here leave result at 0, so those rows are ordered by start
            // date alone.
            switch (type)
            {
                case MovieListViewColumn.ColumnDataType.Codec:
                    result = x.Codec.CompareTo(y.Codec);
                    break;
                case MovieListViewColumn.ColumnDataType.Type:
                    result = x.RecordType.CompareTo(y.RecordType);
                    break;
                case MovieListViewColumn.ColumnDataType.SDCard:
                    result = x.SDCardExist.CompareTo(y.SDCardExist);
                    break;
                case MovieListViewColumn.ColumnDataType.Local:
                    result = x.LocalExist.CompareTo(y.LocalExist);
                    break;
            }
            if (result == 0)
            {
                result = x.RecStartDate.CompareTo(y.RecStartDate);
            }
            // The sign is flipped after the tie-break, so descending order also reverses the
            // dates: two rows with the same codec that started at 10:00 and 11:00 come out with
            // 11:00 first.
            return direction == SortDirection.Descend ? -result : result;
        }
    }
}
