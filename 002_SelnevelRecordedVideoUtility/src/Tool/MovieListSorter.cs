using System;
using System.Collections.Generic;

using Selnevel.RecordedVideoUtility.Control;
using Selnevel.RecordedVideoUtility.Data;

namespace Selnevel.RecordedVideoUtility.Tool
{
    /// <summary>
    /// Orders list rows by one column, rows equal in that column by recording start.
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

        public MovieListSorter(MovieListViewColumn.ColumnDataType type, SortDirection direction)
        {
            this.type = type;
            this.direction = direction;
        }

        public int Compare(IndexData x, IndexData y)
        {
            int result = 0;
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
            return direction == SortDirection.Descend ? -result : result;
        }
    }
}
