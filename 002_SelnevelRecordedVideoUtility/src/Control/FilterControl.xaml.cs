/*
 * Backs a collapsible filter panel for the recorded-video list, covering an optional start and end
 * date, format, record type, camera-presence and download-state filters. Each date checkbox or
 * group radio button enables its editor, and every such change reruns OperateApplyButtonEnabled so
 * that Apply is disabled whenever a narrowing group has no box ticked. Clicking Apply only raises
 * the Apply event; subscribers then call GetFilterSetting to read the current UI state into a
 * FilterSettingData. The control keeps no filter state of its own apart from the subscribed
 * handler list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Selnevel.Common.Control;

using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Tool;

namespace Selnevel.RecordedVideoUtility.Control
{
    /// <summary>
    /// FilterControl.xaml の相互作用ロジック
    /// </summary>
    public partial class FilterControl : UserControl
    {
        /// <summary>
        /// Handler signature for Apply; the sender passed is this control, not the Apply button.
        /// </summary>
        public delegate void ApplyDelegate(object sender, RoutedEventArgs e);
        /// <summary>
        /// Backing multicast delegate for Apply, read by Control_Button_Apply_Click and replaced
        /// only through the compare-and-swap loops below.
        /// </summary>
        private ApplyDelegate applyHandlers;
        /// <summary>
        /// Delegates are immutable, so each add or remove builds a new combined delegate and swaps
        /// it in atomically, which keeps a subscription made on one thread from being lost to
        /// another.
        /// </summary>
        public event ApplyDelegate Apply
        {
            add
            {
                ApplyDelegate store = applyHandlers;
                ApplyDelegate comparand;
                do
                {
                    comparand = store;
                    ApplyDelegate wantBeStore = comparand;
                    wantBeStore += value;
                    // CompareExchange returns the value actually found in applyHandlers; if it differs from
                    // comparand another thread won, and the loop rebuilds from that fresh value.
                    store = System.Threading.Interlocked.CompareExchange(ref applyHandlers, wantBeStore, comparand);
                } while (store != comparand);
            }
            // Same retry loop as add; removing a handler that is not subscribed leaves the list
            // unchanged and still exits on the first pass.
            remove
            {
                ApplyDelegate store = applyHandlers;
                ApplyDelegate comparand;
                do
                {
                    comparand = store;
                    ApplyDelegate wantBeStore = comparand;
                    wantBeStore -= value;
                    store = System.Threading.Interlocked.CompareExchange(ref applyHandlers, wantBeStore, comparand);
                } while (store != comparand);
            }
        }

        /// <summary>
        /// Mirrors the panel toggle button. Setting it from code does not raise the button's Click,
        /// so Control_ToggleButton_Filter_Click does not run and the panel's visibility is left as
        /// it was.
        /// </summary>
        public bool? IsChecked
        {
            get
            {
                return Control_ToggleButton_Filter.IsChecked;
            }
            set
            {
                Control_ToggleButton_Filter.IsChecked = value;
            }
        }

        /// <summary>
        /// Both year spinners start on the current year, passed as its decimal string.
        /// </summary>
        public FilterControl()
        {
            InitializeComponent();
            // 初期値は現在の年
            Control_YearDateTimeEditSpinControl_StartDate.Year = DateTime.Now.Year.ToString();
            Control_YearDateTimeEditSpinControl_EndDate.Year = DateTime.Now.Year.ToString();
        }

        /// <summary>
        /// 拡大縮小ボタンクリック時の処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void Control_ToggleButton_Filter_Click(object sender, RoutedEventArgs e)
        {
            // The panel is shown only when IsChecked is true; false or an indeterminate null
            // collapses it.
            Control_Border_Filter.Visibility = Control_ToggleButton_Filter.IsChecked.GetValueOrDefault() && Control_ToggleButton_Filter.IsChecked.HasValue ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 開始日時のチェックボックスクリック時の処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void Control_CheckBox_StartDate_Click(object sender, RoutedEventArgs e)
        {
            // A null IsChecked leaves the date editor's enabled state untouched, but the Apply
            // button state is still recalculated.
            CheckBox checkBox = sender as CheckBox;
            if (checkBox.IsChecked != null)
            {
                Control_YearDateTimeEditSpinControl_StartDate.IsEnabled = (bool)checkBox.IsChecked;
            }
            OperateApplyButtonEnabled();
        }

        /// <summary>
        /// 終了日時のチェックボックスクリック時の処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void Control_CheckBox_EndDate_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox.IsChecked != null)
            {
                Control_YearDateTimeEditSpinControl_EndDate.IsEnabled = (bool)checkBox.IsChecked;
            }
            OperateApplyButtonEnabled();
        }

        /// <summary>
        /// クリック時の処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void Control_RadioButton_Format_Checked(object sender, RoutedEventArgs e)
        {
            // The null check matters because Checked can fire while the XAML is still loading,
            // before this grid has been created.
            if (Control_Grid_Format != null)
            {
                // Only the narrowing radio button enables the format grid; checking any other
                // radio in the same group disables it.
                Control_Grid_Format.IsEnabled = sender == Control_RadioButton_RecFormat;
            }
            OperateApplyButtonEnabled();
        }

        /// <summary>
        /// クリック時の処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void Control_RadioButton_Type_Checked(object sender, RoutedEventArgs e)
        {
            if (Control_Grid_Type != null)
            {
                // Same pattern as the format group: only the RecType radio button enables the type
                // checkboxes.
                Control_Grid_Type.IsEnabled = sender == Control_RadioButton_RecType;
            }
            OperateApplyButtonEnabled();
        }

        /// <summary>
        /// クリック時の処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void Control_RadioButton_State_Checked(object sender, RoutedEventArgs e)
        {
            if (Control_Grid_State != null)
            {
                // Same pattern again for the download-state checkboxes.
                Control_Grid_State.IsEnabled = sender == Control_RadioButton_State;
            }
            OperateApplyButtonEnabled();
        }

        /// <summary>
        /// 形式のチェックボックスクリック時の処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void Control_FilterCheckBox_Click(object sender, RoutedEventArgs e)
        {
            OperateApplyButtonEnabled();
        }

        /// <summary>
        /// 適用ボタンクリック時の処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void Control_Button_Apply_Click(object sender, RoutedEventArgs e)
        {
            // Copying applyHandlers to a local before the null test would avoid a race with a concurrent
            // remove; here the field is read twice.
            if (applyHandlers != null)
            {
                applyHandlers(this, e);
            }
        }

        /// <summary>
        /// フィルタ設定を取得する
        /// </summary>
        /// <param name="setting">取得したフィルタ設定</param>
        /// <returns>取得時の結果</returns>
        public bool GetFilterSetting(out FilterSettingData setting)
        {
            // A fresh object is built on each call, so nothing carries over from an earlier
            // result.
            setting = new FilterSettingData();
            // 開始日時
            if (UtilFunction.IsTrue(Control_CheckBox_StartDate.IsChecked))
            {
                // An unchecked date box leaves that bound unset, which means no limit on that
                // side.
                setting.StartDate = Control_YearDateTimeEditSpinControl_StartDate.DateTime;
            }
            // 終了日時
            if (UtilFunction.IsTrue(Control_CheckBox_EndDate.IsChecked))
            {
                setting.EndDate = Control_YearDateTimeEditSpinControl_EndDate.DateTime;
            }
            // 開始日時と終了日時が選択される場合はチェックを行う
            if (UtilFunction.IsTrue(Control_CheckBox_StartDate.IsChecked) && UtilFunction.IsTrue(Control_CheckBox_EndDate.IsChecked))
            {
                // 開始日時＞終了日時の場合は、フィルタ条件なしの戻り値
                if (DateTime.Compare((DateTime)setting.StartDate, (DateTime)setting.EndDate) > 0)
                {
                    setting.StartDate = null;
                    setting.EndDate = null;
                    return false;
                }
            }
            // 形式は絞り込む場合
            if (UtilFunction.IsTrue(Control_RadioButton_RecFormat.IsChecked))
            {
                // JPEGが選択される場合
                if (UtilFunction.IsTrue(Control_CheckBox_Jpeg.IsChecked))
                {
                    setting.Codec.Add(BaseMovieData.CodecType.JPEG);
                }
                // H.264が選択される場合
                if (UtilFunction.IsTrue(Control_CheckBox_H264.IsChecked))
                {
                    setting.Codec.Add(BaseMovieData.CodecType.H264);
                }
            }
            // 種別
            if (UtilFunction.IsTrue(Control_RadioButton_RecType.IsChecked))
            {
                // Each ticked box adds its own record type, so ticking, say, Manual and Timer
                // yields a two-item list.
                if (UtilFunction.IsTrue(Control_CheckBox_Upload.IsChecked))
                {
                    setting.RecordType.Add(BaseMovieData.RecType.UPLD);
                }
                if (UtilFunction.IsTrue(Control_CheckBox_Stream.IsChecked))
                {
                    setting.RecordType.Add(BaseMovieData.RecType.STRM);
                }
                if (UtilFunction.IsTrue(Control_CheckBox_Manual.IsChecked))
                {
                    setting.RecordType.Add(BaseMovieData.RecType.MANL);
                }
                if (UtilFunction.IsTrue(Control_CheckBox_Timer.IsChecked))
                {
                    setting.RecordType.Add(BaseMovieData.RecType.TIMR);
                }
                if (UtilFunction.IsTrue(Control_CheckBox_Event.IsChecked))
                {
                    setting.RecordType.Add(BaseMovieData.RecType.EVNT);
                }
                if (UtilFunction.IsTrue(Control_CheckBox_ONVIF.IsChecked))
                {
                    setting.RecordType.Add(BaseMovieData.RecType.ONVF);
                }
            }
            //SD カード上に
            if (UtilFunction.IsTrue(Control_RadioButton_Exist.IsChecked))
            {
                setting.ExistInCamera = true;
            }

            //SD カード上に
            if (UtilFunction.IsTrue(Control_RadioButton_NotExist.IsChecked))
            {
                setting.ExistInCamera = false;
            }

            // 再生
            if (UtilFunction.IsTrue(Control_RadioButton_State.IsChecked))
            {
                // Download states are collected only when the State radio button is chosen, one
                // entry per ticked box.
                if (UtilFunction.IsTrue(Control_CheckBox_DownloadComplete.IsChecked))
                {
                    setting.Download.Add(IndexData.DownloadedType.COMPLETE);
                }
                if (UtilFunction.IsTrue(Control_CheckBox_NonDownload.IsChecked))
                {
                    setting.Download.Add(IndexData.DownloadedType.NOTDOWNLOAD);
                }
                if (UtilFunction.IsTrue(Control_CheckBox_PartlyDownloadPartly.IsChecked))
                {
                    setting.Download.Add(IndexData.DownloadedType.DOWNLOADPARTLY);
                }

            }
            // True means the setting is usable. The only false case is a reversed date range.
            return true;
        }

        /// <summary>
        /// 適用ボタンの有効無効を制御する
        /// </summary>
        private void OperateApplyButtonEnabled()
        {
            // Starts enabled, and each group can only turn it off, so the groups are checked
            // independently. For example, with RecType narrowing chosen and all six type boxes
            // clear, Apply is disabled even if the format choices are valid. Date choices never
            // affect this result.
            bool bIsEnabled = true;
            // 詳細フィルタで形式は絞込みを選択、JPEG/H.264が両方ともチェックなしの場合、無効
            if (Control_RadioButton_RecFormat != null && UtilFunction.IsTrue(Control_RadioButton_RecFormat.IsChecked))
            {
                // JPEGがチェックなし＋H.264がチェックなし
                if (!UtilFunction.IsTrue(Control_CheckBox_H264.IsChecked) && !UtilFunction.IsTrue(Control_CheckBox_Jpeg.IsChecked))
                {
                    bIsEnabled = false;
                }
            }
            // 詳細フィルタで手動番号は絞り込むを選択、手動/ イベント/ ストリーム/ タイマー/ アップロードがが全部チェックなしの場合、無効
            if (Control_RadioButton_RecType != null && UtilFunction.IsTrue(Control_RadioButton_RecType.IsChecked))
            {
                if (!UtilFunction.IsTrue(Control_CheckBox_Manual.IsChecked) && !UtilFunction.IsTrue(Control_CheckBox_Event.IsChecked)
                    && !UtilFunction.IsTrue(Control_CheckBox_Stream.IsChecked) && !UtilFunction.IsTrue(Control_CheckBox_Timer.IsChecked)
                    && !UtilFunction.IsTrue(Control_CheckBox_Upload.IsChecked) && !UtilFunction.IsTrue(Control_CheckBox_ONVIF.IsChecked))
                {
                    bIsEnabled = false;
                }
            }
            // 詳細フィルタで再生状態は絞込みを選択、未ダウンロード/ ダウンロード完了/ ダウンロード途中が全部チェックなしの場合、無効
            if (Control_RadioButton_State != null && UtilFunction.IsTrue(Control_RadioButton_State.IsChecked))
            {
                // 未ダウンロードがチェックなし＋ダウンロード完了がチェックなし＋ダウンロード途中がチェックなし
                if (!UtilFunction.IsTrue(Control_CheckBox_NonDownload.IsChecked) && !UtilFunction.IsTrue(Control_CheckBox_DownloadComplete.IsChecked)
                && !UtilFunction.IsTrue(Control_CheckBox_PartlyDownloadPartly.IsChecked))
                {
                    bIsEnabled = false;
                }
            }
            // 適用ボタンの有効/無効
            if (Control_Button_Apply != null)
            {
                // The Apply button itself may not exist yet during loading, in which case the
                // computed state is dropped.
                Control_Button_Apply.IsEnabled = bIsEnabled;
            }
        }
    }
}
