/*
 * Extends a GridViewColumn with a DataType tag and a SortDirection dependency property. Every
 * change to SortDirection passes through OnSortDirectionChanged, which swaps the header's Style
 * between three application resources: plain, up arrow and down arrow. ResetSortDirectionArrow is
 * public so that other code can clear a column's arrow directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Selnevel.RecordedVideoUtility.Tool;

namespace Selnevel.RecordedVideoUtility.Control
{
    /// <summary>
    /// 録画映像一覧のヘッダの拡張クラスGridViewColumnです
    /// </summary>
    public class MovieListViewColumn : GridViewColumn
    {
        /// <summary>
        /// データ型
        /// </summary>
        public enum ColumnDataType
        {
            /// <summary>
            /// 録画日時
            /// </summary>
            RecDate,

            /// <summary>
            /// 形式
            /// </summary>
            Codec,

            /// <summary>
            /// 種別
            /// </summary>
            Type,

            /// <summary>
            /// カメラ内
            /// </summary>
            SDCard,

            /// <summary>
            /// 端末内
            /// </summary>
            Local
        }

        /// <summary>
        /// DependencyProperty
        /// </summary>
        public static readonly DependencyProperty SortDirectionProperty = DependencyProperty.Register(
            "SortDirection", typeof(MovieListSorter.SortDirection?), typeof(MovieListViewColumn),
            new FrameworkPropertyMetadata(null, OnSortDirectionChanged));

        /// <summary>
        /// データ型
        /// </summary>
        public ColumnDataType DataType { get; set; }

        /// <summary>
        /// ソート
        /// </summary>
        public MovieListSorter.SortDirection? SortDirection
        {
            // Going through the dependency property is what triggers OnSortDirectionChanged; under
            // standard WPF behaviour, assigning the value it already holds raises no callback.
            get { return (MovieListSorter.SortDirection?)GetValue(SortDirectionProperty); }
            set { SetValue(SortDirectionProperty, value); }
        }

        /// <summary>
        /// SortDirection変更時処理
        /// </summary>
        /// <param name="o">イベント発生対象</param>
        /// <param name="e">イベント情報</param>
        private static void OnSortDirectionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // The header is always reset to the plain style first, and the arrow is applied only
            // when the new value is non-null.
            MovieListViewColumn column = o as MovieListViewColumn;
            ResetSortDirectionArrow(column);

            if (e.NewValue != null)
            {
                setSortDirectionArrow(column);
            }
        }

        /// <summary>
        /// ソート方向情報ようのスタイルを解除する
        /// </summary>
        /// <param name="column">カラム情報</param>
        public static void ResetSortDirectionArrow(MovieListViewColumn column)
        {
            // Header is expected to be a GridViewColumnHeader instance; any other header content
            // makes this null, and the next line would then throw.
            GridViewColumnHeader header = column.Header as GridViewColumnHeader;            
            header.Style = GetColumnHeaderStyle(null);
        }

        /// <summary>
        /// ソート方向情報を設定する
        /// </summary>
        /// <param name="column">カラム情報</param>
        private static void setSortDirectionArrow(MovieListViewColumn column)
        {
            GridViewColumnHeader header = column.Header as GridViewColumnHeader;

            // Ascend maps to the up-arrow style and Descend to the down-arrow style. Any other
            // value, including null, falls back to the plain style.
            if (null != column.SortDirection && MovieListSorter.SortDirection.Ascend == column.SortDirection)
            {                
                header.Style = GetColumnHeaderStyle(true);
            }
            else if (null != column.SortDirection && MovieListSorter.SortDirection.Descend == column.SortDirection)
            {  
                header.Style = GetColumnHeaderStyle(false);
            }
            else
            {
                header.Style = GetColumnHeaderStyle(null);
            }
        }

        /// <summary>
        /// スタイルを取得する
        /// </summary>
        /// <param name="columnHeaderStatus">カラムヘッダのステータス</param>
        /// <returns>スタイル情報</returns>
        private static Style GetColumnHeaderStyle(bool? columnHeaderStatus)
        {
            // Fixed reference value: true selects the Up style, false selects the Down style, and
            // null skips both and returns the plain style.
            bool ColumnHeaderAscend = true;

            if (columnHeaderStatus != null)
            {
                if (ColumnHeaderAscend != columnHeaderStatus)
                {                    
                    // Requires the running Application to be App and the key to exist in its
                    // resources; FindResource throws when the key is missing.
                    return (Style)((App)Application.Current).FindResource("GridViewColumnHeaderDown_RVUtil");
                }
                else if (ColumnHeaderAscend == columnHeaderStatus)
                {
                    return (Style)((App)Application.Current).FindResource("GridViewColumnHeaderUp_RVUtil");
                }
            }

            return (Style)((App)Application.Current).FindResource("GridViewColumnHeader_RVUtil");
        }
    }
}
