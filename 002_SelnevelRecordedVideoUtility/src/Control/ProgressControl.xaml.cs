/*
 * Drives a progress panel whose message, layout, indeterminate bar and cancel button depend on
 * ProgressType. Setting ProgressType first resets everything to defaults and then applies that
 * mode. SetProcessCount stores per-item step counts and sets the maximum to their sum, so the
 * appended text counts items rather than raw steps. ProgressValue then moves the bar and rebuilds
 * that text. For the two list/status update modes, a one-shot 30-second timer reveals a "takes
 * time" note on the UI thread. The cancel button raises Cancelled. Hiding the control discards the
 * step list, and showing it zeroes the bar.
 */
#region Using
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Selnevel.Common.Control;
using Selnevel.Common;
using System.Timers;
#endregion

namespace Selnevel.RecordedVideoUtility.Control
{
    public partial class ProgressControl : UserControl
    {
        #region Delegate宣言
        /// <summary>
        /// キャンセルボタン押下用通知デリゲート
        /// </summary>
        public delegate void CancelledDelegate();
        #endregion

        #region public変数宣言
        /// <summary>
        /// Raised with no arguments after the cancel button's own display changes are applied.
        /// </summary>
        public CancelledDelegate Cancelled;
        #endregion

        #region private変数宣言
        /// <summary>
        /// Holds the grid margin from the XAML, captured in the constructor. It is restored on
        /// every ProgressType change, since DownloadMovie overrides the margin with 8.
        /// </summary>
        private Thickness defaultMargin = new Thickness();
        /// <summary>
        /// The initial mode does not configure the display; the UI only changes when ProgressType
        /// is assigned.
        /// </summary>
        private Type progressType = Type.ConvertToMov;
        /// <summary>
        /// Steps per item, summed into the maximum. It is null when no breakdown is given, and is
        /// cleared when the control is hidden.
        /// </summary>
        private List<int> processCountList;
        /// <summary>
        /// Only changes the displayed text in UpdateMovieList mode.
        /// </summary>
        private int movieCount;
        private Timer takesTimeLabelvisibilityChangeTimer;
        #endregion

        #region enum宣言
        /// <summary>
        /// 進捗表示にて出力するメッセージの内容
        /// </summary>
        public enum Type
        {
            UpdateMovieList,        // 録画データ一覧取得中
            DownloadMovie,          // 録画データ転送中(滑らか)
            DeleteMovie,            // 録画データ削除中(滑らか)
            ConvertToMov,           // 録画データMOV変換中
            UpdateDownloadStatus,   // ダウンロードステータス更新中
            DeleteLocalImage,       // ローカル録画データイメージ削除中
            MoveLocalImage,         // ローカル録画データイメージ移行中
        }
        #endregion

        #region プロパティ定義
        public double ProgressMaximum
        {
            get
            {
                return Control_ProgressBar_Progress.Maximum;
            }
            set
            {
                // Changing the range zeros the value through ProgressValue, which also rewrites
                // the appended text. Set the range before reporting progress.
                Control_ProgressBar_Progress.Maximum = value;
                this.ProgressValue = 0;
            }
        }

        public double ProgressMinimum
        {
            get
            {
                return Control_ProgressBar_Progress.Minimum;
            }
            set
            {
                Control_ProgressBar_Progress.Minimum = value;
                this.ProgressValue = 0;
            }
        }

        public double ProgressValue
        {
            get
            {
                return Control_ProgressBar_Progress.Value;
            }
            set
            {
                Control_ProgressBar_Progress.Value = value;
                // In delete mode, cancel is disabled once the bar is full, since there is nothing
                // left to cancel.
                if (Type.DeleteMovie == progressType)
                {
                    if (Control_ProgressBar_Progress.Value >= Control_ProgressBar_Progress.Maximum)
                    {
                        Control_Button_Cancel.IsEnabled = false;
                    }
                }
                string valueString = value.ToString();
                // Without a step list, the text is the raw value over the maximum truncated to an
                // integer. For example, 5 and 10.0 give "5" and "10".
                string maximumString = ((int)this.ProgressMaximum).ToString();
                // Maps a step value to the item containing it by walking cumulative sums. With
                // counts [3,2,4] (maximum 9), value 4 passes 3, stops at 5 on the second item, and
                // shows "2" of "3". Value 0 shows "1". A value above the total never breaks out,
                // so the raw value is shown.
                if ((null != processCountList) && (0 < processCountList.Count))
                {
                    maximumString = processCountList.Count.ToString();
                    int count = 0;
                    for (int i = 0; i < processCountList.Count; i++)
                    {
                        count += processCountList[i];
                        if (count >= value)
                        {
                            valueString = (i + 1).ToString();
                            break;
                        }
                    }
                }
                // The resource is used as a format string with the item or step text and the total
                // as arguments.
                Control_Label_MessageAppend.Content = string.Format((string)((App)Application.Current).FindResource("Content_ProgressControlLabelMessageAppend_Format"), valueString, maximumString);
            }
        }
        public int MovieCount
        {
            get
            {
                return this.movieCount;
            }
            set
            {
                this.movieCount = value;
                switch (progressType)
                {
                    case Type.UpdateMovieList:
                        // Once cancel is clicked the button is hidden and the canceling message is
                        // shown. This check keeps later count updates from overwriting that
                        // message.
                        if (Visibility.Visible == Control_Button_Cancel.Visibility)
                        {
                            // The same resource serves as plain text in the ProgressType setter
                            // and as a format string with the count here.
                            Control_Label_Message.Content = string.Format((string)((App)Application.Current).FindResource("Content_ProgressControlLabelMessage_Updating"), this.movieCount);
                        }
                        break;
                }
            }
        }
        public Type ProgressType
        {
            get
            {
                return progressType;
            }
            set
            {
                progressType = value;
                // Stops a pending reveal from the previous mode so the note does not appear under
                // the new message.
                takesTimeLabelvisibilityChangeTimer.Stop();
                Control_Grid_Content.Margin = defaultMargin;
                Control_Label_MessageAppend.Visibility = Visibility.Visible;
                Control_Label_MessageAppend.Content = string.Empty;
                Control_ProgressBar_Progress.IsIndeterminate = false;
                // Hidden rather than Collapsed keeps the note's layout space reserved, so the
                // panel does not shift when it appears.
                Control_TextBlock_TakesTime.Visibility = Visibility.Hidden;
                Control_TextBlock_TakesTime.Text = string.Empty;
                Control_Button_Cancel.Visibility = Visibility.Visible;
                Control_Button_Cancel.IsEnabled = true;
                switch (progressType)
                {
                    case Type.UpdateMovieList:
                        Control_Label_Message.Content = (string)((App)Application.Current).FindResource("Content_ProgressControlLabelMessage_Updating");
                        Control_Label_MessageAppend.Visibility = Visibility.Hidden;
                        // No total is known while the list is being fetched, so the bar only
                        // animates.
                        Control_ProgressBar_Progress.IsIndeterminate = true;
                        Control_TextBlock_TakesTime.Text = (string)((App)Application.Current).FindResource("Content_ProgressControlLabelMessage_TakesTimeToGetVideoList");
                        // The note becomes visible 30 seconds later unless another ProgressType
                        // assignment stops the timer first.
                        takesTimeLabelvisibilityChangeTimer.Start();
                        break;
                    case Type.DownloadMovie:
                        Control_Grid_Content.Margin = new Thickness(8);
                        Control_Label_Message.Content = (string)((App)Application.Current).FindResource("Content_ProgressControlLabelMessage_Downloading");
                        break;
                    case Type.DeleteMovie:
                        Control_Label_Message.Content = (string)((App)Application.Current).FindResource("Content_ProgressControlLabelMessage_Deleting");
                        break;
                    case Type.ConvertToMov:
                        Control_Label_Message.Content = (string)((App)Application.Current).FindResource("Content_ProgressControlLabelMessage_MovConverting");
                        break;
                    case Type.UpdateDownloadStatus:
                        Control_Label_Message.Content = (string)((App)Application.Current).FindResource("Content_ProgressControlLabelMessage_DownloadStateUpdating");
                        Control_Label_MessageAppend.Visibility = Visibility.Hidden;
                        Control_TextBlock_TakesTime.Text = (string)((App)Application.Current).FindResource("Content_ProgressControlLabelMessage_TakesTimeToUpdateDownloadState");
                        takesTimeLabelvisibilityChangeTimer.Start();
                        break;
                    case Type.DeleteLocalImage:
                        Control_Label_Message.Content = (string)((App)Application.Current).FindResource("Content_ProgressControlLabelMessage_LocalImageDeleting");
                        break;
                    case Type.MoveLocalImage:
                        Control_Label_Message.Content = (string)((App)Application.Current).FindResource("Content_ProgressControlLabelMessage_LocalImageMoving");
                        break;
                }
            }
        }
        #endregion

        #region コンストラクタ/デストラクタ
        public ProgressControl()
        {
            InitializeComponent();
            takesTimeLabelvisibilityChangeTimer = new Timer();
            // AutoReset false makes the timer fire once per Start.
            takesTimeLabelvisibilityChangeTimer.AutoReset = false;
            takesTimeLabelvisibilityChangeTimer.Interval = 30000;
            takesTimeLabelvisibilityChangeTimer.Elapsed +=
                new ElapsedEventHandler((sender,e) =>
                {
                    ((Timer)sender).Stop();
                    // System.Timers.Timer raises Elapsed on a thread-pool thread, so the UI change
                    // must be marshalled to the control's Dispatcher.
                    this.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            Control_TextBlock_TakesTime.Visibility = Visibility.Visible;
                        }));
                });
            // Read after InitializeComponent so the margin from the XAML is what gets restored.
            defaultMargin = Control_Grid_Content.Margin;
        }
        #endregion

        #region public メソッド
        /// <summary>
        /// Hiding the button also stops MovieCount from updating the message in UpdateMovieList
        /// mode.
        /// </summary>
        public void SetCancelButtonVisibility(Visibility visibility)
        {
            Control_Button_Cancel.Visibility = visibility;
        }

        /// <summary>
        /// Null or empty input is ignored, keeping any earlier list and maximum. For example,
        /// [3,2,4] sets the maximum to 9, which also zeros the value.
        /// </summary>
        public void SetProcessCount(List<int> countList)
        {
            if( (null != countList) && (0 < countList.Count) )
            {
                // Stores the caller's list itself, not a copy, so the Clear on hide empties the
                // caller's list too.
                processCountList = countList;
                int total = 0;
                for (int i = 0; i < countList.Count; i++)
                {
                    total += countList[i];
                }
                this.ProgressMaximum = total;
            }
        }
        #endregion

        #region private メソッド
        /// <summary>
        /// キャンセルボタンクリック時のハンドラ
        /// </summary>
        /// <param name="sender">キャンセルボタン</param>
        /// <param name="e">送信イベントハンドラ</param>
        private void Control_Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            switch (progressType)
            {
                // Only list updating shows a canceling message and hides the button so it cannot
                // be clicked again. Every mode then notifies.
                case Type.UpdateMovieList:
                    Control_Label_Message.Content = (string)((App)Application.Current).FindResource("Content_ProgressControlLabelMessage_CancelingUpdate");
                    Control_Button_Cancel.Visibility = Visibility.Hidden;
                    break;
            }
            if (null != Cancelled)
            {
                Cancelled();
            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // 表示状態
            if (Visibility.Visible == this.Visibility)
            {
                // Sets the bar directly instead of through ProgressValue, so the appended text is
                // not rebuilt.
                Control_ProgressBar_Progress.Value = 0;
            }
            else
            {
                if (null != processCountList)
                {
                    processCountList.Clear();
                    processCountList = null;
                }
            }
        }
        #endregion
    }
}
