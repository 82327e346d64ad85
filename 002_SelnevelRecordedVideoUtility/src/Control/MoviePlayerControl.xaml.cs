/*
 * Displays recorded footage for a selected index entry, either as a series of JPEG stills or as
 * H.264 .mov files. The data is read from the host download folder when the entry was fully
 * downloaded, and fetched item by item from the camera otherwise. Assigning CurrentIndexData
 * starts a BackgroundWorker chosen by download state; it shows the first image or frame and then
 * hands off to a second worker that sizes the timeline slider. From then on every slider change
 * goes through Control_Slider_Timeline_ValueChanged, which loads or decodes what the new position
 * points at. JPEG playback is stepped by a DispatcherTimer, while H.264 playback is paced by the
 * decoder callback UpdateImage, which moves the slider itself. Fields such as isSliderInitialize,
 * downloadedTypeOfReproductionStart, isPlayH264, isFwd and the static frameStep and basetick tie
 * these paths together, and InitializeTimelineSlider must have run before slider changes render
 * anything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Diagnostics;
using Selnevel.Common.Tools;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Network;
using Selnevel.RecordedVideoUtility.Tool;
using Selnevel.RecordedVideoUtility.Tool.Mov;
using Microsoft.Win32;
namespace Selnevel.RecordedVideoUtility.Control
{
    public partial class MoviePlayerControl
    {
        /// <summary>
        /// Native window calls used only by the snapshot save error path. EnumWindows walks the
        /// top-level windows, and EnumerateWindowsForFileDialogError uses the other three to find a
        /// visible window whose parent is the main window's root and post it a close message.
        /// </summary>
        [DllImport("user32", EntryPoint = "EnumWindows", CharSet = CharSet.Auto)]
        private static extern int EnumWindows(EnumerateWindowsCallback lpEnumFunc, int lParam);
        [DllImport("user32", EntryPoint = "IsWindowVisible", CharSet = CharSet.Auto)]
        private static extern int IsWindowVisible(IntPtr hWnd);
        [DllImport("user32", EntryPoint = "GetAncestor", CharSet = CharSet.Auto)]
        private static extern IntPtr GetAncestor(IntPtr hwnd, int flags);
        [DllImport("user32", EntryPoint = "GetParent", CharSet = CharSet.Auto)]
        private static extern IntPtr GetParent(IntPtr hwnd);
        [DllImport("user32", EntryPoint = "PostMessage", CharSet = CharSet.Auto)]
        private static extern Boolean PostMessage(IntPtr hwnd, Int32 msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// Length limit applied by FileDialog_FileOk: a chosen save name of 260 characters or more
        /// is rejected and the dialog stays open.
        /// </summary>
        private const int MAX_PATH = 260;

        /// <summary>
        /// Callback shape for EnumWindows: a nonzero return keeps the enumeration going and zero
        /// stops it.
        /// </summary>
        private delegate int EnumerateWindowsCallback(IntPtr hWnd, int lParam);
        /// <summary>
        /// Raised with true from StartPlayerTimer and with false from StopPlayerTimer, each time
        /// only when a handler is attached.
        /// </summary>
        public delegate void PlayerStateChengedDelegate(bool isPlay);
        /// <summary>
        /// Raised from OperatePlayH264CheckBoxEnable. It passes true while the timer runs, while
        /// isPlayH264 is set, or while the decoder reports it is still decoding, and false
        /// otherwise.
        /// </summary>
        public delegate void LockH264DecoderStateDelegate(bool isLock);
        /// <summary>
        /// Raised from UpdateImageSource only when the shown image switches between the 4:3 and
        /// 16:9 proportions; SetControlSize then sizes the video grid by the new proportion.
        /// </summary>
        public delegate void ImageUpdatedDelegate();
        /// <summary>
        /// Parameterless hook invoked after the play timer starts or stops and after the selection
        /// workers finish preparing an entry; every call site checks it for null first.
        /// </summary>
        public delegate void OperateButtonEnableDelegate();

        /// <summary>
        /// Selection snapshot handed in through CurrentIndexData. Only a SelectedCount of exactly 1
        /// leads to playback. Counts above 1 only adjust which panels are visible, and a count of 0
        /// makes Control_Slider_Timeline_ValueChanged return at once.
        /// </summary>
        public class SelsectedIndexData
        {
            public IndexData IndexData { get; set; }
            public int SelectedCount { get; set; }

            public SelsectedIndexData()
            {
                IndexData = null;
                SelectedCount = 0;
            }
        }

        /// <summary>
        /// Steps the slider during JPEG playback only; its Tick handler returns at once for H.264.
        /// ControlTimer replaces the interval for each play or quick-play request.
        /// </summary>
        private DispatcherTimer playerTimer = new DispatcherTimer();
        public PlayerStateChengedDelegate PlayerStateChenged;
        public LockH264DecoderStateDelegate LockH264DecoderState;
        public ImageUpdatedDelegate ImageUpdated;
        public OperateButtonEnableDelegate OpeBtnEnable;

        /// <summary>
        /// Direction of the last move. In real-time mode it decides how a slider time maps to a
        /// frame: true picks the last frame starting at or before the time (FindLast), and false
        /// picks the first frame starting at or after it (Find with TimeSpan &gt; value - 1).
        /// </summary>
        private bool isFwd = true;
        /// <summary>
        /// Environment.TickCount value, in milliseconds, at which real-time playback last advanced.
        /// Because it is static, it is shared by every instance of the control, as is frameStep.
        /// </summary>
        private static long basetick = 0;
        /// <summary>
        /// Slider units added per tick: +1 or -1 for play and for frame-mode quick play, and +6 or
        /// -6 for quick play in real-time mode.
        /// </summary>
        private static int frameStep = 1;
        /// <summary>
        /// Set by the to-end and frame-back buttons so that the next SD-sourced H.264 file load
        /// writes its last frame. Control_Slider_Timeline_ValueChanged clears it after every pass
        /// that reaches its end, so it affects one load only.
        /// </summary>
        private bool isH264ToEnd = false;
        /// <summary>
        /// Entries currently being downloaded. OperateButtonEnable leaves the video panel disabled
        /// while the selected IndexData is in this list, matched by reference.
        /// </summary>
        public List<IndexData> DownloadingIndexDataList = new List<IndexData>();
        /// <summary>
        /// Filled by InitializeTimelineSlider with the SD image IDs, in list order, when the
        /// selection is partly downloaded.
        /// </summary>
        private List<String> idStringList = new List<string>();
        /// <summary>
        /// Worker for the current selection. The CurrentIndexData setter creates a fresh one with a
        /// handler chosen by download state; Stop cancels, disposes and clears it.
        /// </summary>
        private BackgroundWorker indexDataChengeProcessBackgroundWorker;
        /// <summary>
        /// Single reusable worker that sets the slider range from the local index. Its handlers are
        /// wired once in the constructor. The selection workers cancel it and wait until it is idle
        /// before starting it again, because a busy BackgroundWorker cannot be restarted.
        /// </summary>
        private BackgroundWorker setTimeLineSliderStateBackgroundWorker = new BackgroundWorker();
        private SelsectedIndexData currentIndexData = new SelsectedIndexData();

        /// <summary>
        /// Guards Control_Slider_Timeline_ValueChanged: no image is loaded until
        /// InitializeTimelineSlider has set the range and mode for the current selection.
        /// Initialize clears it again.
        /// </summary>
        private bool isSliderInitialize = false;
        /// <summary>
        /// Download state copied when the slider was initialised.
        /// Control_Slider_Timeline_ValueChanged reads this, not the live LocalExist, to choose
        /// between the local and SD index, so a download finishing mid-playback does not change
        /// what the slider positions refer to.
        /// </summary>
        private IndexData.DownloadedType downloadedTypeOfReproductionStart = IndexData.DownloadedType.NOTDOWNLOAD;

        /// <summary>
        /// Index of the last JPEG frame loaded from a local file.
        /// Control_Slider_Timeline_ValueChanged reloads only when the new frame index differs,
        /// which matters in real-time mode, where many slider values map to one frame. It starts at
        /// -1 so that index 0 loads the first time, and the workers reset it to 0 after showing the
        /// first image themselves.
        /// </summary>
        private int prevPos = 0;
        /// <summary>
        /// Aspect ratio of the last image shown. UpdateImageSource keeps it at either 16:9 or 4:3,
        /// and SetControlSize reads it.
        /// </summary>
        private Size showingImageProportion = new Size(16, 9);

        /// <summary>
        /// Created on demand with UpdateImage as its frame callback. Initialize and turning H.264
        /// decoding off both call StopDecode before dropping it.
        /// </summary>
        private H264DecoderManager h264DecoderManager = null;
        /// <summary>
        /// True between StartPlayerTimer and StopPlayerTimer for either codec. The H.264 code reads
        /// it to tell continuous playback (WriteFrameAdd and frame pacing in UpdateImage) apart
        /// from single-frame seeks.
        /// </summary>
        private bool isPlayH264 = false;

        /// <summary>
        /// Setting this property is how a new selection enters the control; the getter just returns
        /// the stored object.
        /// </summary>
        public SelsectedIndexData CurrentIndexData
        {
            get
            {
                return this.currentIndexData;
            }
            set
            {
                // Assignment and null test in one step: a null selection is stored but leaves the
                // UI as it was.
                if ((this.currentIndexData = value) == null)
                {
                    return;
                }

                Visibility visibleState = Visibility.Visible;
                // SelectedCount == 1 の場合は下記の処理で対応する
                if (currentIndexData.SelectedCount != 1)
                {
                    // For several selected H.264 entries the file counter shows dashes and the
                    // play-type radios are hidden; several JPEG entries keep them visible. Every
                    // count other than 1, including 0, returns here without starting a worker.
                    if (currentIndexData.SelectedCount > 1)
                    {
                        if (currentIndexData.IndexData.Codec == BaseMovieData.CodecType.H264)
                        {
                            this.Control_Label_FrameNumber.Content = string.Format((string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelFileNumberTitle"), "-", "-");
                            visibleState = Visibility.Hidden;
                        }
                    }
                    this.Control_Label_PlayType.Visibility
                        = this.Control_RadioButton_RealTime.Visibility
                        = this.Control_RadioButton_Frame.Visibility = visibleState;
                    return;
                }
                this.Control_Label_PlayType.Visibility
                    = this.Control_RadioButton_RealTime.Visibility
                    = this.Control_RadioButton_Frame.Visibility = visibleState;

                // True only when IsEnableH264Decode holds an explicit false; null counts as
                // enabled. In that case nothing is decoded. The control counts the downloaded .mov
                // files whose names match the pattern and shows that number, or warns when the
                // movie folder is missing.
                if (!IsEnableH264Decode.GetValueOrDefault() && IsEnableH264Decode.HasValue
                    && this.currentIndexData.IndexData.Codec == BaseMovieData.CodecType.H264)
                {
                    Control_TextBlock_h264Count.Text = string.Format((string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelH264Count"), 0);
                    if (this.currentIndexData.IndexData.LocalExist != IndexData.DownloadedType.NOTDOWNLOAD)
                    {
                        var path = Path.Combine(((App)System.Windows.Application.Current).HostDownloadFolderPath, UtilFunction.GetMoiveFolderName(this.currentIndexData.IndexData));
                        if (!Directory.Exists(path))
                        {
                            RecordedVideoUtilityMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundDownloadData);
                        }
                        else
                        {
                            int filesCount = 0;
                            Regex markResult = UtilFunction.GetFileNameRegex("mov");
                            string[] files = Directory.GetFiles(path, "*.mov");
                            foreach (string filePath in files)
                            {
                                if (markResult.IsMatch(System.IO.Path.GetFileName(filePath)))
                                {
                                    filesCount++;
                                }
                            }
                            Control_TextBlock_h264Count.Text = string.Format((string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelH264Count"), filesCount);
                        }
                    }
                    return;
                }

                // The download state picks the loader: COMPLETE reads local files, DOWNLOADPARTLY
                // has its own camera loader, and every other state uses the not-downloaded loader.
                // The selection travels as the first element of an object array.
                this.indexDataChengeProcessBackgroundWorker = new BackgroundWorker();
                indexDataChengeProcessBackgroundWorker.WorkerSupportsCancellation = true;

                if (currentIndexData.IndexData.LocalExist == IndexData.DownloadedType.COMPLETE)
                {
                    indexDataChengeProcessBackgroundWorker.DoWork += new DoWorkEventHandler(SelectionChangedDownloadedWorker);
                }
                else if (currentIndexData.IndexData.LocalExist == IndexData.DownloadedType.DOWNLOADPARTLY)
                {
                    indexDataChengeProcessBackgroundWorker.DoWork += new DoWorkEventHandler(SelectionChangedDownloadPartlyWorker);
                }
                else
                {
                    indexDataChengeProcessBackgroundWorker.DoWork += new DoWorkEventHandler(SelectionChangedNotDownloadWorker);
                }

                // Starts the load. A worker from an earlier selection is not touched here; Stop is
                // where such a worker gets cancelled.
                indexDataChengeProcessBackgroundWorker.RunWorkerAsync(new object[] { currentIndexData.IndexData });
            }
        }
        #region prop/value
        /// <summary>
        /// Nullable, so three states exist. Every test in this control treats only an explicit
        /// false as decoding off, and null behaves like true.
        /// </summary>
        public static readonly DependencyProperty IsEnableH264DecodeProperty
            = DependencyProperty.Register("IsEnableH264Decode", typeof(Nullable<bool>),typeof(MoviePlayerControl));
        public Nullable<bool> IsEnableH264Decode 
        { 
            get
            {
                return (Nullable<bool>)GetValue(IsEnableH264DecodeProperty);
            }
            set
            {
                SetValue(IsEnableH264DecodeProperty, value);
            
            // Turning decoding off while a decoder exists stops and discards it, so the next H.264
            // selection builds a new one.
            if (!IsEnableH264Decode.GetValueOrDefault() && IsEnableH264Decode.HasValue && this.h264DecoderManager != null)
                {
                this.h264DecoderManager.StopDecode();
                    this.h264DecoderManager = null;
                }
            }
        }
        #endregion
        /// <summary>
        /// Combined height of the title border and the player border; when the player border has no
        /// set Height (NaN), its rendered ActualHeight is used. The setter gives the player border
        /// whatever the title leaves: 500 with a title 30 high leaves 470.
        /// </summary>
        public double Height
        {
            get
            {
                return this.Control_Border_PlayMovieTitle.Height + (Double.IsNaN(this.Control_Border_PlayMovie.Height) ? this.Control_Border_PlayMovie.ActualHeight : this.Control_Border_PlayMovie.Height);
            }
            set
            {
                this.Control_Border_PlayMovie.Height = value - this.Control_Border_PlayMovieTitle.Height;
            }
        }

        /// <summary>
        /// Wires the slider-range worker and the play timer once for the control's lifetime.
        /// </summary>
        public MoviePlayerControl()
        {
            InitializeComponent();
            this.setTimeLineSliderStateBackgroundWorker.WorkerReportsProgress = true;
            this.setTimeLineSliderStateBackgroundWorker.WorkerSupportsCancellation = true;
            this.setTimeLineSliderStateBackgroundWorker.DoWork += new DoWorkEventHandler(this.SetTimeLineSliderStateFromLocalDataWorker);
            this.setTimeLineSliderStateBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.SetTimeLineSliderStateFromLocalDataCompleted);

            // 100,000,000 ticks is ten seconds; ControlTimer sets the real interval before each
            // start.
            this.playerTimer.Interval = new TimeSpan(100000000);
            this.playerTimer.Tick += new EventHandler(playerTimer_Tick);
            // -1 makes the first JPEG frame at index 0 count as a change.
            this.prevPos = -1;
            // Assigned rather than added, so this method is the slider's only value-change
            // handler.
            this.Control_Slider_Timeline.ValueChanged = Control_Slider_Timeline_ValueChanged;
            this.Control_Label_FrameNumber.Content = string.Format((string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelFrameNumberTitle"), "-", "-");
        }

        /// <summary>
        /// Returns the player to its empty state between selections. The decoder is stopped before
        /// it is dropped, and the lock state is announced again so listeners see that decoding has
        /// ended. The slider is zeroed after isSliderInitialize is already false, so no image load
        /// runs.
        /// </summary>
        public void Initialize()
        {
            if (this.h264DecoderManager != null)
            {
                this.h264DecoderManager.StopDecode();
                this.h264DecoderManager = null;
                this.OperatePlayH264CheckBoxEnable();
            }

            this.Control_Image_Video.Source = null;
            this.isSliderInitialize = false;
            this.Control_Slider_Timeline.Value = 0;
            this.Control_Grid_MovieControl.IsEnabled = false;
            this.Control_Label_RecTime.Content = (string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelRecTime");
            this.Control_Label_FrameNumber.Content = string.Format((string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelFrameNumberTitle"), "-", "-");
            this.Control_TextBlock_h264Count.Text = string.Format((string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelH264Count"), "-");
            this.Control_RadioButton_Frame.IsChecked = true;
        }
        /// <summary>
        /// Halts everything in flight: the play timer, the slider-range worker and the current
        /// selection worker. Cancellation is cooperative, so the workers stop only at their next
        /// CancellationPending check, but any messages already shown are hidden at once.
        /// </summary>
        public void Stop()
        {
            this.StopPlayerTimer();
            if (this.setTimeLineSliderStateBackgroundWorker.IsBusy)
            {
                this.setTimeLineSliderStateBackgroundWorker.CancelAsync();
            }

            if (indexDataChengeProcessBackgroundWorker != null && indexDataChengeProcessBackgroundWorker.IsBusy)
            {
                indexDataChengeProcessBackgroundWorker.CancelAsync();
                indexDataChengeProcessBackgroundWorker.Dispose();
                indexDataChengeProcessBackgroundWorker = null;
                RecordedVideoUtilityMessageBox.HideH264EULA();
                ((App)System.Windows.Application.Current).MsgBoxEx.HideAll();
            }
        }

        /// <summary>
        /// Decides whether fetched data still belongs to this recording, by how long after the
        /// recording start it ends. For JPEG, the capture time read from the image plus its
        /// timezone minutes is compared with RecStartDate shifted by DateOffset hours. For H.264,
        /// the video end time from the moov data is compared with the unshifted RecStartDate.
        /// Example: start 10:00, offset 9 and an image at 19:05 give 5 minutes. Only a gap above
        /// VIDEO_VALID_TIME_RANGE minutes fails, and negative gaps pass. An unreadable JPEG time
        /// returns false with Error_File.
        /// </summary>
        private bool CheckTimeRange(byte[] imageData, IndexData indexData, out RecordedVideoUtilityMessageBox.MessageCode messageCode)
        {
            messageCode = RecordedVideoUtilityMessageBox.MessageCode.None;
            TimeSpan result = TimeSpan.Zero;
            if (indexData.Codec == BaseMovieData.CodecType.JPEG)
            {
                DateTime datetime = DateTime.MinValue;
                Int16 timezone = 0;
                if (!JpegInformation.GetImageTime(imageData, ref datetime, ref timezone))
                {
                    messageCode = RecordedVideoUtilityMessageBox.MessageCode.Error_File;
                    return false;
                }
                datetime = datetime.AddMinutes(timezone);
                result = datetime - indexData.RecStartDate.AddHours(indexData.DateOffset);
            }
            else
            {
                using (H264DataExtractor dataExtractor = new H264DataExtractor())
                {
                    dataExtractor.AnalyzeMoov(imageData);
                    result = dataExtractor.VideoEndTime - indexData.RecStartDate;
                }
            }

            if (result.TotalMinutes > BaseMovieData.VIDEO_VALID_TIME_RANGE)
            {
                messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Confirms the camera session and the memory card before a camera fetch. A lost session
        /// shows the restart message and shuts the app down, and a card status other than None is
        /// shown with false returned. Any exception goes to NetworkExcept on the UI thread. The
        /// workers call this inside Dispatcher.Invoke.
        /// </summary>
        private bool CheckMemoryCardStatus()
        {
            try
            {
                if (!((App)System.Windows.Application.Current).CameraCommunicator.CheckSession())
                {
                    ((App)System.Windows.Application.Current).ShowMessageAndShutdown(RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart);
                    return false;
                }

                RecordedVideoUtilityMessageBox.MessageCode statusCode = ((App)System.Windows.Application.Current).CameraCommunicator.CheckSDCardStatus(false);
                if (statusCode != RecordedVideoUtilityMessageBox.MessageCode.None)
                {
                    RecordedVideoUtilityMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, statusCode);
                    return false;
                }
            }
            catch (Exception exception)
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    NetworkExcept(exception);
                }));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Switches the slider from frame indices to time units. H.264 defers to
        /// ChangeH264PlayType. For JPEG the maximum is recomputed from the chosen index and the
        /// thumb moves to the time of the frame that was showing.
        /// </summary>
        private void Control_RadioButton_RealTime_Checked(object sender, RoutedEventArgs e)
        {
            if (this.CurrentIndexData.IndexData == null)
            {
                return;
            }

            if (this.CurrentIndexData.IndexData.Codec == BaseMovieData.CodecType.H264)
            {
                ChangeH264PlayType(true);
                return;
            }

            int sliderIndex = 0;
            // Before the switch, the slider value was a frame index; it is read before Maximum
            // changes, which would pull it down.
            int prevValue = Control_Slider_Timeline.Value;
            // Fully downloaded: the range is the total time of the in-range local images. A single
            // image leaves nothing to scroll, so range and value are both 0.
            if (CurrentIndexData.IndexData.LocalExist == IndexData.DownloadedType.COMPLETE && CurrentIndexData.IndexData.LocalIndexData != null && CurrentIndexData.IndexData.LocalIndexData.ImageList.Count > 0)
            {
                List<BaseMovieData.ImageId> inRangeImageList = CurrentIndexData.IndexData.LocalIndexData.GetInRangeImageIdList(CurrentIndexData.IndexData);
                Control_Slider_Timeline.Maximum = (int)CurrentIndexData.IndexData.LocalIndexData.GetLocalDataTotalTime(inRangeImageList);
                if (inRangeImageList.Count == 1)
                {
                    Control_Slider_Timeline.Maximum = 0;
                    Control_Slider_Timeline.Value = 0;
                }
                else
                {
                    // The old frame index becomes that frame's start time. Moving forward adds 1,
                    // so that FindLast(TimeSpan <= value) in Control_Slider_Timeline_ValueChanged
                    // lands on the same frame; moving backward uses the start time itself, which
                    // Find(TimeSpan > value - 1) also maps back. Example: frame 3 starting at 12
                    // becomes 13 forward or 12 backward, and both resolve to frame 3 while frame 4
                    // starts after 13.
                    sliderIndex = prevValue;
                    if (sliderIndex == 0)
                    {
                        Control_Slider_Timeline.Value = 0;
                    }
                    else if (isFwd)
                    {
                        Control_Slider_Timeline.Value = (int)CurrentIndexData.IndexData.LocalIndexData.ImageList[sliderIndex].TimeSpan + 1;
                    }
                    else
                    {
                        Control_Slider_Timeline.Value = (int)CurrentIndexData.IndexData.LocalIndexData.ImageList[sliderIndex].TimeSpan;
                    }
                }
                Control_Label_FrameNumber.Content = string.Format((string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelFrameNumberTitle"), (sliderIndex + 1).ToString(), inRangeImageList.Count.ToString());
                // The local date is shown as stored, while the SD branch below adds DateOffset
                // hours before showing it.
                Control_Label_RecTime.Content = DateTimeUtility.GetDateTimeString(CurrentIndexData.IndexData.LocalIndexData.ImageList[sliderIndex].Date);
            }
            else if (CurrentIndexData.IndexData.LocalExist != IndexData.DownloadedType.COMPLETE && CurrentIndexData.IndexData.SDIndexData != null && CurrentIndexData.IndexData.SDIndexData.ImageList.Count > 0)
            {
                // Not fully downloaded: range and position come from the SD index instead, always
                // using the forward +1 rule.
                Control_Slider_Timeline.Maximum = (int)CurrentIndexData.IndexData.SDIndexData.TotalTime;

                if (CurrentIndexData.IndexData.SDIndexData.ImageList.Count == 1)
                {
                    Control_Slider_Timeline.Maximum = 0;
                    Control_Slider_Timeline.Value = 0;
                }
                else
                {
                    sliderIndex = prevValue;
                    if (sliderIndex == 0)
                    {
                        Control_Slider_Timeline.Value = 0;
                    }
                    else
                    {
                        Control_Slider_Timeline.Value = (int)CurrentIndexData.IndexData.SDIndexData.ImageList[sliderIndex].TimeSpan + 1;
                    }
                }
                Control_Label_FrameNumber.Content = string.Format((string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelFrameNumberTitle"), (sliderIndex + 1).ToString(), CurrentIndexData.IndexData.SDIndexData.ImageList.Count.ToString());
                DateTime newValue = CurrentIndexData.IndexData.SDIndexData.ImageList[sliderIndex].Date.AddHours(CurrentIndexData.IndexData.DateOffset);
                Control_Label_RecTime.Content = DateTimeUtility.GetDateTimeString(newValue);
            }
        }

        /// <summary>
        /// Switches the slider from time units back to frame indices. It picks the frame covering
        /// the current time with the same direction rule as real-time playback, after setting the
        /// range to the last frame index.
        /// </summary>
        private void Control_RadioButton_Frame_Checked(object sender, RoutedEventArgs e)
        {
            if (this.CurrentIndexData.IndexData == null)
            {
                return;
            }

            if (this.CurrentIndexData.IndexData.Codec == BaseMovieData.CodecType.H264)
            {
                ChangeH264PlayType(false);
                return;
            }

            int prevValue = Control_Slider_Timeline.Value;
            BaseMovieData.ImageId item = null;
            if (this.CurrentIndexData.IndexData.LocalExist == IndexData.DownloadedType.COMPLETE && CurrentIndexData.IndexData.LocalIndexData != null && CurrentIndexData.IndexData.LocalIndexData.ImageList.Count > 0)
            {
                List<BaseMovieData.ImageId> inRangeImageList = CurrentIndexData.IndexData.LocalIndexData.GetInRangeImageIdList(CurrentIndexData.IndexData);
                if (inRangeImageList != null && inRangeImageList.Count > 0)
                {
                    // Example: five in-range images give a range of 0 to 4. A time of 13 with
                    // frames starting at 0, 5, 12 and 20 maps forward to index 2.
                    Control_Slider_Timeline.Maximum = inRangeImageList.Count - 1;
                    if (isFwd)
                    {
                        item = CurrentIndexData.IndexData.LocalIndexData.ImageList.FindLast(x => x.TimeSpan <= prevValue);
                    }
                    else
                    {
                        item = CurrentIndexData.IndexData.LocalIndexData.ImageList.Find(x => x.TimeSpan > prevValue - 1);
                    }
                    Control_Slider_Timeline.Value = CurrentIndexData.IndexData.LocalIndexData.ImageList.IndexOf(item);
                    Control_Label_FrameNumber.Content = string.Format((string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelFrameNumberTitle"), (Control_Slider_Timeline.Value + 1).ToString(), inRangeImageList.Count.ToString());
                    Control_Label_RecTime.Content = DateTimeUtility.GetDateTimeString(CurrentIndexData.IndexData.LocalIndexData.ImageList[Control_Slider_Timeline.Value].Date);
                }
            }
            else if (this.CurrentIndexData.IndexData.LocalExist != IndexData.DownloadedType.COMPLETE && CurrentIndexData.IndexData.SDIndexData != null && CurrentIndexData.IndexData.SDIndexData.ImageList.Count > 0)
            {
                Control_Slider_Timeline.Maximum = CurrentIndexData.IndexData.SDIndexData.ImageList.Count - 1;
                // The SD branch always maps forward, whatever isFwd holds.
                item = CurrentIndexData.IndexData.SDIndexData.ImageList.FindLast(x => x.TimeSpan <= prevValue);
                Control_Slider_Timeline.Value = CurrentIndexData.IndexData.SDIndexData.ImageList.IndexOf(item);
                Control_Label_FrameNumber.Content = string.Format((string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelFrameNumberTitle"), (Control_Slider_Timeline.Value + 1).ToString(), CurrentIndexData.IndexData.SDIndexData.ImageList.Count.ToString());
                DateTime recordDate = CurrentIndexData.IndexData.SDIndexData.ImageList[Control_Slider_Timeline.Value].Date.AddHours(CurrentIndexData.IndexData.DateOffset);
                Control_Label_RecTime.Content = DateTimeUtility.GetDateTimeString(recordDate);
            }
        }

        /// <summary>
        /// H.264 mode change. The frame info and the offset within it are read at the current
        /// position before IsRealTime changes, because the decoder's frame numbering changes with
        /// the mode. ChangeSliderIndex then converts that same point into the new numbering after
        /// the range is reset to the new total.
        /// </summary>
        private void ChangeH264PlayType(bool isRealTime)
        {
            if (h264DecoderManager != null)
            {
                H264FrameInfo frameInfo = h264DecoderManager.GetFrameInfo(this.Control_Slider_Timeline.Value);
                int frameOffset = h264DecoderManager.GetFrameOffset(this.Control_Slider_Timeline.Value);

                h264DecoderManager.IsRealTime = isRealTime;

                this.Control_Slider_Timeline.Maximum = (int)h264DecoderManager.TotalFrameCount - 1;
                this.Control_Slider_Timeline.Value = h264DecoderManager.ChangeSliderIndex(frameInfo, frameOffset);
            }
        }

        /// <summary>
        /// Restarts the timer with a new step and interval. The interval is in 100 ns ticks. A
        /// negative value becomes Int32.MaxValue ticks, about 214.7 seconds; H.264 play uses this
        /// because its frames are advanced by the decoder callback, not by ticks.
        /// </summary>
        private void ControlTimer(int step, int interval)
        {
            StopPlayerTimer();
            MoviePlayerControl.frameStep = step;
            playerTimer.Interval = new TimeSpan(((interval >= 0) ? interval : Int32.MaxValue));
            StartPlayerTimer();
        }

        #region player operation methods
        /// <summary>
        /// Puts the control into playing state. It sets isPlayH264 and the overwrite checker's
        /// IsPlay flag for either codec, and calls OperatePlayButtonEnable last so that it sees the
        /// running timer and keeps the mode radios disabled.
        /// </summary>
        private void StartPlayerTimer()
        {
            if (!playerTimer.IsEnabled)
            {
                playerTimer.Start();
            }
            PlayPartsStyleReset();
            this.Control_Button_PlayAndStop.Style = (Style)FindResource("PlayAndStopButtonInPlay");
            if (this.PlayerStateChenged != null)
            {
                this.PlayerStateChenged(true);
            }
            if (this.OpeBtnEnable != null)
            {
                OpeBtnEnable();
            }
            this.Control_RadioButton_RealTime.IsEnabled = false;
            this.Control_RadioButton_Frame.IsEnabled = false;
            this.Control_Button_Snapshot.IsEnabled = false;
            this.isPlayH264 = true;
            OverwriteCheckerManager.GetInstance().IsPlay = true;
            OperatePlayButtonEnable();
        }

        /// <summary>
        /// Leaves playing state, but only if the timer is running; a call while stopped changes
        /// nothing, including isPlayH264 and the decoder. Otherwise styles, events, the decoder and
        /// the overwrite checker flag are reset before the buttons are recomputed.
        /// </summary>
        private void StopPlayerTimer()
        {
            if (!playerTimer.IsEnabled)
            {
                return;
            }
            playerTimer.Stop();
            PlayPartsStyleReset();
            if (this.PlayerStateChenged != null)
            {
                this.PlayerStateChenged(false);
            }
            isPlayH264 = false;
            if (this.h264DecoderManager != null)
            {
                this.h264DecoderManager.StopDecode();
            }
            OverwriteCheckerManager.GetInstance().IsPlay = false;
            if (this.OpeBtnEnable != null)
            {
                OpeBtnEnable();
            }
            OperatePlayButtonEnable();
        }
        /// <summary>
        /// Returns the three play buttons to their idle styles. The quick buttons test for their
        /// pressed style to ignore repeat clicks, so this reset is what makes them usable again.
        /// </summary>
        private void PlayPartsStyleReset()
        {
            this.Control_Button_PlayAndStop.Style = (Style)FindResource("PlayAndStopButton");
            this.Control_Button_QuickReverse.Style = (Style)FindResource("RWButton");
            this.Control_Button_QuickForward.Style = (Style)FindResource("FFButton");
        }
        #endregion

        /// <summary>
        /// Sets which panel shows and which outer buttons work for the current selection, starting
        /// from everything disabled and the video panel shown. A single H.264 entry with decoding
        /// off gets the external-player panel, usable once any files are local. Any other single
        /// entry gets the video panel unless it is still downloading, with mode radios only for
        /// complete downloads whose slider has a range. Several H.264 entries with decoding off get
        /// the external-player panel, disabled.
        /// </summary>
        public void OperateButtonEnable()
        {
            this.Control_Button_ExecPlayer.IsEnabled = false;
            this.Control_Button_OpenH264Folder.IsEnabled = false;
            this.Control_RadioButton_RealTime.IsEnabled = false;
            this.Control_RadioButton_Frame.IsEnabled = false;
            this.Control_Button_Snapshot.IsEnabled = false;
            this.Control_StackPanel_PlayVideo.Visibility = Visibility.Visible;
            this.Control_StackPanel_PlayH264.Visibility = Visibility.Hidden;
            this.Control_StackPanel_PlayVideo.IsEnabled = false;
            if (this.CurrentIndexData.SelectedCount == 1 && !IsEnableH264Decode.GetValueOrDefault() && IsEnableH264Decode.HasValue && this.CurrentIndexData.IndexData.Codec == BaseMovieData.CodecType.H264)
            {
                this.Control_StackPanel_PlayVideo.Visibility = Visibility.Hidden;
                this.Control_StackPanel_PlayH264.Visibility = Visibility.Visible;
                this.Control_StackPanel_PlayH264.IsEnabled = false;

                if (this.CurrentIndexData.IndexData.LocalExist == IndexData.DownloadedType.COMPLETE || this.CurrentIndexData.IndexData.LocalExist == IndexData.DownloadedType.DOWNLOADPARTLY)
                {
                    this.Control_StackPanel_PlayH264.IsEnabled = true;
                    this.Control_Button_ExecPlayer.IsEnabled = true;
                    // The folder button stays disabled when the folder path contains
                    // surrogate-pair characters.
                    this.Control_Button_OpenH264Folder.IsEnabled = !UtilFunction.IsSurrogatePairCharacters(Path.Combine(((App)System.Windows.Application.Current).HostDownloadFolderPath, UtilFunction.GetMoiveFolderName(this.CurrentIndexData.IndexData)));
                }
            }
            else if (this.CurrentIndexData.SelectedCount == 1)
            {
                if (this.DownloadingIndexDataList.Find(x => x == currentIndexData.IndexData) != null)
                {
                    return;
                }
                this.Control_StackPanel_PlayVideo.IsEnabled = true;
                if (this.CurrentIndexData.IndexData.LocalExist == IndexData.DownloadedType.COMPLETE)
                {
                    if (this.Control_Slider_Timeline.Maximum > 0)
                    {
                        this.Control_RadioButton_RealTime.IsEnabled = true;
                        this.Control_RadioButton_Frame.IsEnabled = true;
                    }
                }
                else
                {
                    this.Control_RadioButton_RealTime.IsEnabled = false;
                    this.Control_RadioButton_Frame.IsEnabled = false;
                }
                this.Control_Button_Snapshot.IsEnabled = true;
            }
            else if (this.CurrentIndexData.SelectedCount > 1)
            {
                if (!IsEnableH264Decode.GetValueOrDefault() && IsEnableH264Decode.HasValue && this.CurrentIndexData.IndexData.Codec == BaseMovieData.CodecType.H264)
                {
                    this.Control_StackPanel_PlayVideo.Visibility = Visibility.Hidden;
                    this.Control_StackPanel_PlayH264.Visibility = Visibility.Visible;
                    this.Control_StackPanel_PlayH264.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// プレイヤボタン操作可否設定
        /// </summary>
        private void OperatePlayButtonEnable()
        {
            // Enables every play control, then strips those that make no sense at the current
            // position. Each later block only turns controls off, except the H.264 special cases,
            // which turn some back on. The decoder lock state is announced again at the end.
            this.Control_Slider_Timeline.IsEnabled = true;
            this.Control_Button_ToTop.IsEnabled = true;
            this.Control_Button_FrameReverse.IsEnabled = true;
            this.Control_Button_QuickReverse.IsEnabled = true;
            this.Control_Button_PlayAndStop.IsEnabled = true;
            this.Control_Button_QuickForward.IsEnabled = true;
            this.Control_Button_FrameForword.IsEnabled = true;
            this.Control_Button_ToEnd.IsEnabled = true;
            this.Control_RadioButton_RealTime.IsEnabled = true;
            this.Control_RadioButton_Frame.IsEnabled = true;

            // A range of 0 means a single slider position. For a single H.264 entry the buttons
            // then follow frame progress within that one file: DisplayedFrameCount against
            // MovDataFrameLeng chooses between rewind only, full control mid-file, and forward
            // only before playing. With no decoder yet, play, frame forward and to-end stay
            // usable.
            if (this.Control_Slider_Timeline.Maximum == 0)
            {
                this.Control_Slider_Timeline.IsEnabled = false;
                this.Control_Button_ToTop.IsEnabled = false;
                this.Control_Button_FrameReverse.IsEnabled = false;
                this.Control_Button_QuickReverse.IsEnabled = false;
                this.Control_Button_PlayAndStop.IsEnabled = false;
                this.Control_Button_QuickForward.IsEnabled = false;
                this.Control_Button_FrameForword.IsEnabled = false;
                this.Control_Button_ToEnd.IsEnabled = false;
                this.Control_RadioButton_RealTime.IsEnabled = false;
                this.Control_RadioButton_Frame.IsEnabled = false;
                if (this.CurrentIndexData.SelectedCount == 1)
                {
                    if (this.CurrentIndexData.IndexData.Codec == BaseMovieData.CodecType.H264)
                    {
                        if (this.h264DecoderManager != null)
                        {
                            int movCountLength = this.h264DecoderManager.MovDataFrameLeng;
                            // マルチフレーム
                            if (movCountLength > 1)
                            {
                                // 再生終了後は巻き戻す事しかできない
                                if (this.h264DecoderManager.DisplayedFrameCount >= movCountLength)
                                {
                                    this.Control_Button_ToTop.IsEnabled = true;
                                    this.Control_Button_FrameReverse.IsEnabled = true;
                                }
                                // 再生途中なら最初からの再生、終了指定、一枚戻し・進め
                                else if (this.h264DecoderManager.DisplayedFrameCount > 1)
                                {
                                    this.Control_Button_PlayAndStop.IsEnabled = true;
                                    this.Control_Button_FrameReverse.IsEnabled = true;
                                    this.Control_Button_FrameForword.IsEnabled = true;
                                    this.Control_Button_ToEnd.IsEnabled = true;
                                    this.Control_Button_ToTop.IsEnabled = true;
                                }
                                // 未再生時は巻き戻しはできず終了指定、一枚戻し・進め
                                else
                                {
                                    this.Control_Button_PlayAndStop.IsEnabled = true;
                                    this.Control_Button_FrameForword.IsEnabled = true;
                                    this.Control_Button_ToEnd.IsEnabled = true;
                                }
                            }
                        }
                        else
                        {
                            this.Control_Button_PlayAndStop.IsEnabled = true;
                            this.Control_Button_FrameForword.IsEnabled = true;
                            this.Control_Button_ToEnd.IsEnabled = true;
                        }
                    }
                }
            }
            else if (this.Control_Slider_Timeline.Value == this.Control_Slider_Timeline.Minimum)
            {
                // At the first position nothing can go back. The exception is a single SD-sourced
                // H.264 entry already past its first displayed frame, because there the slider
                // counts files, and frames within the first file can still be revisited.
                this.Control_Button_ToTop.IsEnabled = false;
                this.Control_Button_FrameReverse.IsEnabled = false;
                this.Control_Button_QuickReverse.IsEnabled = false;
                // mov表示の場合
                if (this.CurrentIndexData.SelectedCount == 1 && this.CurrentIndexData.IndexData.Codec == BaseMovieData.CodecType.H264 &&
                    this.CurrentIndexData.IndexData.LocalExist != IndexData.DownloadedType.COMPLETE &&
                    this.h264DecoderManager != null && this.h264DecoderManager.DisplayedFrameCount > 1)
                {
                    this.Control_Button_ToTop.IsEnabled = true;
                    this.Control_Button_FrameReverse.IsEnabled = true;
                }
            }
            else if (this.Control_Slider_Timeline.Value == this.Control_Slider_Timeline.Maximum)
            {
                // At the last position nothing can go forward, except for an SD-sourced multi-file
                // H.264 entry whose last file still has frames not yet displayed.
                this.Control_Button_PlayAndStop.IsEnabled = false;
                this.Control_Button_QuickForward.IsEnabled = false;
                this.Control_Button_FrameForword.IsEnabled = false;
                this.Control_Button_ToEnd.IsEnabled = false;
                // mov表示の場合
                if (this.CurrentIndexData.SelectedCount == 1 && this.CurrentIndexData.IndexData.Codec == BaseMovieData.CodecType.H264 && this.CurrentIndexData.IndexData.LocalExist != IndexData.DownloadedType.COMPLETE
                    && this.CurrentIndexData.IndexData.SDIndexData.ImageList.Count != 1 && this.h264DecoderManager != null && this.h264DecoderManager.DisplayedFrameCount < this.h264DecoderManager.MovDataFrameLeng)
                {
                    this.Control_Button_PlayAndStop.IsEnabled = true;
                    this.Control_Button_FrameForword.IsEnabled = true;
                    this.Control_Button_ToEnd.IsEnabled = true;
                }
            }

            // Mode radios work only for complete downloads, and H.264 never gets quick play; both
            // rules override the position checks above.
            if (this.CurrentIndexData.SelectedCount == 1)
            {
                if (this.CurrentIndexData.IndexData.LocalExist != IndexData.DownloadedType.COMPLETE)
                {
                    this.Control_RadioButton_RealTime.IsEnabled = false;
                    this.Control_RadioButton_Frame.IsEnabled = false;
                }
                if (this.CurrentIndexData.IndexData.Codec == BaseMovieData.CodecType.H264)
                {
                    this.Control_Button_QuickReverse.IsEnabled = false;
                    this.Control_Button_QuickForward.IsEnabled = false;
                }
            }

            // The mode cannot change while the timer runs.
            if (playerTimer.IsEnabled)
            {
                this.Control_RadioButton_RealTime.IsEnabled = false;
                this.Control_RadioButton_Frame.IsEnabled = false;
            }
            OperatePlayH264CheckBoxEnable();
        }
        /// <summary>
        /// Reports through LockH264DecoderState whether playback or decoding is active. The lock
        /// holds while the timer runs, while isPlayH264 is set, or while the decoder is still
        /// working after playback stopped.
        /// </summary>
        public void OperatePlayH264CheckBoxEnable()
        {
            bool isPlay = false;
            if (playerTimer.IsEnabled || this.isPlayH264)
            {
                isPlay = true;
            }
            else if (this.h264DecoderManager != null && this.h264DecoderManager.IsDecodeProcess)
            {
                isPlay = true;
            }

            if (LockH264DecoderState != null)
            {
                LockH264DecoderState(isPlay);
            }
        }
        /// <summary>
        /// Rewinds to the first position. isFwd is cleared so that real-time mapping picks the
        /// frame starting at the new time. For SD-sourced multi-file H.264 the displayed frame
        /// count is zeroed, so the first file restarts at its first frame. Setting the value hands
        /// the rest to Control_Slider_Timeline_ValueChanged.
        /// </summary>
        private void Control_Button_ToTop_Click(object sender, RoutedEventArgs e)
        {
            StopPlayerTimer();
            InitializeTimelineSlider();
            isFwd = false;
            IndexData indexData = CurrentIndexData.IndexData;

            // mov表示の場合
            if (indexData.Codec == BaseMovieData.CodecType.H264 && indexData.LocalExist != IndexData.DownloadedType.COMPLETE && indexData.SDIndexData.ImageList.Count != 1 && h264DecoderManager != null)
            {
                h264DecoderManager.DisplayedFrameCount = 0;
            }
            
            Control_Slider_Timeline.Value = Control_Slider_Timeline.Minimum;
        }
        /// <summary>
        /// Jumps to the last position. For SD-sourced multi-file H.264, isH264ToEnd makes the load
        /// of the last file show its final frame.
        /// </summary>
        private void Control_Button_ToEnd_Click(object sender, RoutedEventArgs e)
        {
            StopPlayerTimer();
            InitializeTimelineSlider();
            isFwd = true;
            IndexData indexData = CurrentIndexData.IndexData;

            // mov表示の場合
            if (indexData.Codec == BaseMovieData.CodecType.H264 && indexData.LocalExist != IndexData.DownloadedType.COMPLETE
                && indexData.SDIndexData.ImageList.Count != 1)
            {
                this.isH264ToEnd = true;
            }

            Control_Slider_Timeline.Value = Control_Slider_Timeline.Maximum;
        }
        /// <summary>
        /// Steps one frame forward; how it does so depends on codec and source.
        /// </summary>
        private void Control_Button_FrameForword_Click(object sender, RoutedEventArgs e)
        {
            StopPlayerTimer();
            InitializeTimelineSlider();

            IndexData indexData = CurrentIndexData.IndexData;

            if (indexData.Codec == BaseMovieData.CodecType.JPEG)
            {
                // JPEG in real time: finds the frame under the current time, then jumps to the
                // start of the next one. The index is capped at Count - 2 so that i + 1 stays
                // valid; with five frames an index of 4 becomes 3, and the slider goes to the
                // start time of frame 4, the last.
                if (UtilFunction.IsTrue(Control_RadioButton_RealTime.IsChecked))
                {
                    // リアルタイムの場合は前後のフレームを参照しスライドバーの位置を更新
                    BaseMovieData.ImageId item = null;
                    if (isFwd)
                    {
                        item = indexData.LocalIndexData.ImageList.FindLast(x => x.TimeSpan <= Control_Slider_Timeline.Value);
                    }
                    else
                    {
                        item = indexData.LocalIndexData.ImageList.Find(x => x.TimeSpan > Control_Slider_Timeline.Value - 1);
                    }

                    int i = 0;
                    if (item != null)
                        i = indexData.LocalIndexData.ImageList.IndexOf(item);
                    if (i > indexData.LocalIndexData.ImageList.Count - 2)
                        i = indexData.LocalIndexData.ImageList.Count - 2;
                    this.isFwd = true;
                    Control_Slider_Timeline.Value = (int)indexData.LocalIndexData.ImageList[i + 1].TimeSpan;
                }
                else
                {
                    Control_Slider_Timeline.Value += 1;
                }
            }
            else if (indexData.LocalExist == IndexData.DownloadedType.COMPLETE || (indexData.LocalExist != IndexData.DownloadedType.COMPLETE && indexData.SDIndexData.ImageList.Count == 1))
            {
                // Local or single-file H.264: a free-time frame is left in one step, e.g.
                // FrameCount 5 at offset 2 moves 3. A free-time frame just ahead is skipped
                // together with the step onto it, moving FrameCount + 1.
                int prevFrame = Control_Slider_Timeline.Value;
                H264FrameInfo frameInfo = h264DecoderManager.GetFrameInfo(prevFrame);
                // 画像が切り替わるまで送る
                if (frameInfo != null && frameInfo.IsFreeTime)
                {
                    Control_Slider_Timeline.Value += (frameInfo.FrameCount - h264DecoderManager.GetFrameOffset(prevFrame));
                    return;
                }
                frameInfo = h264DecoderManager.GetFrameInfo(prevFrame + 1);
                if (frameInfo != null && frameInfo.IsFreeTime)
                {
                    Control_Slider_Timeline.Value += frameInfo.FrameCount + 1;
                }
                else
                {
                    Control_Slider_Timeline.Value += 1;
                }
            }
            else
            {
                // SD-sourced multi-file H.264: the slider counts files. While the current file has
                // undisplayed frames, the handler is run directly to decode the next frame without
                // moving the slider; at the file's end the slider moves to the next file.
                if (this.h264DecoderManager.DisplayedFrameCount < this.h264DecoderManager.MovDataFrameLeng)
                {
                    Control_Slider_Timeline_ValueChanged();
                }
                else
                {
                    Control_Slider_Timeline.Value += 1;
                }
            }
        }
        /// <summary>
        /// Steps one frame back, mirroring the forward handler.
        /// </summary>
        private void Control_Button_FrameReverse_Click(object sender, RoutedEventArgs e)
        {
            StopPlayerTimer();
            InitializeTimelineSlider();
            IndexData indexData = CurrentIndexData.IndexData;
            if (indexData.Codec == BaseMovieData.CodecType.JPEG)
            {
                // JPEG in real time: goes to the start of the previous frame. From frame 1 it goes
                // to 0. An index below 1, including no match, is raised to 1, and frame 3 goes to
                // the start time of frame 2.
                if (UtilFunction.IsTrue(Control_RadioButton_RealTime.IsChecked))
                {
                    // リアルタイムの場合は前後のフレームを参照しスライドバーの位置を更新
                    BaseMovieData.ImageId item = null;
                    if (isFwd)
                    {
                        item = indexData.LocalIndexData.ImageList.FindLast(x => x.TimeSpan <= Control_Slider_Timeline.Value);
                    }
                    else
                    {
                        item = indexData.LocalIndexData.ImageList.Find(x => x.TimeSpan > Control_Slider_Timeline.Value - 1);
                    }

                    int i = 0;

                    if (item != null)
                        i = indexData.LocalIndexData.ImageList.IndexOf(item);
                    isFwd = false;
                    if (1 == i)
                    {
                        Control_Slider_Timeline.Value = 0;
                    }
                    else
                    {
                        if (i < 1)
                            i = 1;
                        Control_Slider_Timeline.Value = (int)indexData.LocalIndexData.ImageList[i - 1].TimeSpan;
                    }
                }
                else
                {
                    Control_Slider_Timeline.Value -= 1;
                }
            }
            else if (indexData.LocalExist == IndexData.DownloadedType.COMPLETE || (indexData.LocalExist != IndexData.DownloadedType.COMPLETE && indexData.SDIndexData.ImageList.Count == 1))
            {
                // Local or single-file H.264: from inside a free-time frame it moves back past
                // that frame's start, e.g. offset 2 moves 3. If the previous frame is free-time,
                // the whole of it is skipped, moving FrameCount + 1.
                int prevFrame = Control_Slider_Timeline.Value;
                H264FrameInfo frameInfo = h264DecoderManager.GetFrameInfo(prevFrame);
                // 画像が切り替わるまで戻す
                if (frameInfo != null && frameInfo.IsFreeTime)
                {
                    Control_Slider_Timeline.Value -= (h264DecoderManager.GetFrameOffset(prevFrame) + 1);
                    return;
                }
                frameInfo = h264DecoderManager.GetFrameInfo(prevFrame - 1);
                if (frameInfo != null && frameInfo.IsFreeTime)
                {
                    Control_Slider_Timeline.Value -= (frameInfo.FrameCount + 1);
                }
                else
                {
                    Control_Slider_Timeline.Value -= 1;
                }
            }
            else
            {
                // SD-sourced multi-file H.264: past the first frame, the count is backed up by two
                // and the handler is run again to redraw. At the first frame of a later file it
                // moves to the previous file and asks for its last frame. At the first file it
                // restarts that file.
                if (this.h264DecoderManager.DisplayedFrameCount > 1)
                {
                    this.h264DecoderManager.DisplayedFrameCount = this.h264DecoderManager.DisplayedFrameCount - 2;
                    Control_Slider_Timeline_ValueChanged();
                }
                else if (Control_Slider_Timeline.Value > Control_Slider_Timeline.Minimum)
                {
                    this.isH264ToEnd = true;
                    Control_Slider_Timeline.Value -= 1;
                }
                else
                {
                    this.h264DecoderManager.DisplayedFrameCount = 0;
                    Control_Slider_Timeline_ValueChanged();
                }
            }
        }
        /// <summary>
        /// Starts fast forward; a click while already pressed is ignored. The interval is a third
        /// of the normal one: 3,333,333 ticks (about 0.33 s) per step in frame mode and 1,666,666
        /// ticks (about 0.17 s) in real time, where each tick also moves six times the elapsed
        /// units. The styles are set after ControlTimer because StartPlayerTimer resets them.
        /// </summary>
        private void Control_Button_QuickForward_Click(object sender, RoutedEventArgs e)
        {
            if (Control_Button_QuickForward.Style == (Style)base.FindResource("FFButtonPressed"))
            {
                return;
            }
            InitializeTimelineSlider();
            isFwd = true;
            int interval = getInterval() / 3;
            if (UtilFunction.IsTrue(Control_RadioButton_RealTime.IsChecked))
            {
                ControlTimer(6, interval);
            }
            else
            {
                ControlTimer(1, interval);
            }
            PlayPartsStyleReset();
            Control_Button_QuickForward.Style = (Style)base.FindResource("FFButtonPressed");
            Control_Button_PlayAndStop.Style = (Style)base.FindResource("PlayAndStopButtonInPlay");
            basetick = Environment.TickCount;
        }
        /// <summary>
        /// Fast reverse, with the same timing as fast forward but negative steps.
        /// </summary>
        private void Control_Button_QuickReverse_Click(object sender, RoutedEventArgs e)
        {
            if (Control_Button_QuickReverse.Style == (Style)base.FindResource("RWButtonPressed"))
            {
                return;
            }
            InitializeTimelineSlider();
            isFwd = false;
            int interval = getInterval() / 3;
            if (UtilFunction.IsTrue(Control_RadioButton_RealTime.IsChecked))
            {
                ControlTimer(-6, interval);
            }
            else
            {
                ControlTimer(-1, interval);
            }
            PlayPartsStyleReset();
            Control_Button_QuickReverse.Style = (Style)base.FindResource("RWButtonPressed");
            Control_Button_PlayAndStop.Style = (Style)base.FindResource("PlayAndStopButtonInPlay");
            basetick = Environment.TickCount;
        }
        /// <summary>
        /// Toggles play. JPEG ticks once per getInterval. H.264 starts the timer with the negative
        /// interval only to enter playing state; the frame counters are cleared and the handler is
        /// run once to begin decoding, after which UpdateImage keeps moving the slider. basetick is
        /// reset so the first real-time tick measures from now.
        /// </summary>
        private void Control_Button_PlayAndStop_Click(object sender, RoutedEventArgs e)
        {
            if (playerTimer.IsEnabled)
            {
                StopPlayerTimer();
                return;
            }
            isFwd = true;
            InitializeTimelineSlider();
            if (CurrentIndexData.IndexData.Codec == BaseMovieData.CodecType.JPEG)
            {
                ControlTimer(1, getInterval());
            }
            else
            {
                ControlTimer(1, -1);
                if (this.h264DecoderManager != null)
                {
                    this.h264DecoderManager.CountClear();
                }
                Control_Slider_Timeline_ValueChanged();
            }
            basetick = Environment.TickCount;
        }

        /// <summary>
        /// Normal tick length in 100 ns units: 10,000,000 (one second) per frame, or 5,000,000
        /// (half a second) in real-time mode.
        /// </summary>
        private int getInterval()
        {
            int interval = 1000 * 10000;
            if (UtilFunction.IsTrue(Control_RadioButton_RealTime.IsChecked))
            {
                interval = 500 * 10000;
            }
            return interval;
        }

        /// <summary>
        /// Sets the slider range and the file or frame counter once per selection; later calls
        /// return at once until Initialize clears the flag. It checks the frame-mode radio and
        /// records the download state that later slider changes read from.
        /// </summary>
        private void InitializeTimelineSlider()
        {
            if (this.isSliderInitialize) return;

            IndexData indexData = this.CurrentIndexData.IndexData;
            if (indexData == null)
            {
                return;
            }

            this.Control_RadioButton_Frame.IsChecked = true;
            this.downloadedTypeOfReproductionStart = indexData.LocalExist;

            // Complete download: JPEG uses the in-range images, either as total time or as a
            // count. H.264 uses the decoder's total frame count, so nothing is set until a decoder
            // exists.
            if (indexData.LocalExist == IndexData.DownloadedType.COMPLETE && !this.isSliderInitialize && indexData.LocalIndexData != null && indexData.LocalIndexData.ImageList.Count > 0)
            {
                if (indexData.Codec == BaseMovieData.CodecType.JPEG)
                {
                    List<BaseMovieData.ImageId> inRangeImageList = indexData.LocalIndexData.GetInRangeImageIdList(indexData);
                    if (inRangeImageList != null && inRangeImageList.Count > 0)
                    {
                        if (UtilFunction.IsTrue(Control_RadioButton_RealTime.IsChecked))
                        {
                            Control_Slider_Timeline.Maximum = (int)indexData.LocalIndexData.GetLocalDataTotalTime(inRangeImageList);
                        }
                        else
                        {
                            Control_Slider_Timeline.Maximum = inRangeImageList.Count - 1;
                        }
                        this.Control_Label_FrameNumber.Content = string.Format((string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelFrameNumberTitle"), "1", inRangeImageList.Count.ToString());
                    }
                }
                else if (h264DecoderManager != null)
                {
                    Control_Slider_Timeline.Maximum = (int)h264DecoderManager.TotalFrameCount - 1;
                    UpdateH264FileNumber(indexData);
                }
            }
            else if (indexData.LocalExist != IndexData.DownloadedType.COMPLETE && !this.isSliderInitialize && indexData.SDIndexData != null && indexData.SDIndexData.ImageList.Count > 0
                && !UtilFunction.IsTrue(Control_RadioButton_RealTime.IsChecked))
            {
                // SD source, applied only in frame mode: each slider step is one SD item, except
                // for a single H.264 file, whose frames become the steps.
                string labelContent = "Content_MoviePlayerControlLabelFrameNumberTitle";
                if (indexData.Codec == BaseMovieData.CodecType.H264)
                {
                    labelContent = "Content_MoviePlayerControlLabelFileNumberTitle";
                }
                if (indexData.LocalExist == IndexData.DownloadedType.DOWNLOADPARTLY)
                {
                    idStringList.Clear();
                    for (int i = 0; i < indexData.SDIndexData.ImageList.Count; i++)
                    {
                        idStringList.Insert(i, indexData.SDIndexData.ImageList[i].ID);
                    }
                }

                if (indexData.Codec == BaseMovieData.CodecType.H264 && indexData.SDIndexData.ImageList.Count == 1 && h264DecoderManager != null)
                {
                    Control_Slider_Timeline.Maximum = (int)h264DecoderManager.TotalFrameCount - 1;
                }
                else
                {
                    Control_Slider_Timeline.Maximum = indexData.SDIndexData.ImageList.Count - 1;
                }
                this.Control_Label_FrameNumber.Content = string.Format((string)((App)System.Windows.Application.Current).FindResource(labelContent), "1", indexData.SDIndexData.ImageList.Count.ToString());
            }

            OperatePlayButtonEnable();
            this.isSliderInitialize = true;
        }

        /// <summary>
        /// Shows the file counter for local H.264 at the current slider frame. The decoder maps the
        /// frame to its file index and then to a 1-based position among its video files. If that
        /// fails, the raw file index plus one is shown against the local image count; no frame info
        /// at all gives "1" of the count.
        /// </summary>
        private void UpdateH264FileNumber(IndexData indexData)
        {
            int fileCount = 0;
            H264FrameInfo frameInfo = h264DecoderManager.GetFrameInfo(Control_Slider_Timeline.Value);
            if (frameInfo != null)
            {
                fileCount = frameInfo.MovFileIndex;
                int sumFileCount = h264DecoderManager.GetVideoFileCount();
                if (sumFileCount > 0)
                {
                    int index = h264DecoderManager.GetVideoFileIndex(fileCount);
                    if (index > 0)
                    {
                        this.Control_Label_FrameNumber.Content = string.Format((string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelFileNumberTitle"), index.ToString(), sumFileCount.ToString());
                        return;
                    }
                }
            }
            fileCount++;
            this.Control_Label_FrameNumber.Content = string.Format((string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelFileNumberTitle"), fileCount.ToString(), indexData.LocalIndexData.ImageList.Count.ToString());
        }

        /// <summary>
        /// Opens the first matching .mov, by ascending name, with the program the shell associates
        /// with it. If no name matches, filePath stays empty and the start attempt lands in the
        /// catch, which shows the player-failed warning.
        /// </summary>
        private void Control_Button_PlayH264_Click(object sender, RoutedEventArgs e)
        {
            string path = Path.Combine(((App)System.Windows.Application.Current).HostDownloadFolderPath, UtilFunction.GetMoiveFolderName(this.CurrentIndexData.IndexData));
            if (!Directory.Exists(path))
            {
                RecordedVideoUtilityMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundDownloadData);
                return;
            }
            
            DirectoryInfo dir = new DirectoryInfo(path);
            FileInfo[] fileInfos = dir.GetFiles("*.mov");

            if (fileInfos.Length == 0)
            {
                RecordedVideoUtilityMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundDownloadData);
                return;
                
            }
            var sortFileInfos = fileInfos.OrderBy(x => x.Name).ToArray();

            string filePath = string.Empty;
            Regex markResult = UtilFunction.GetFileNameRegex("mov");
            foreach (FileInfo info in sortFileInfos)
            {
                if (markResult.IsMatch(info.Name) == true)
                {
                    filePath = info.FullName;
                    break;
                }
            }
            try
            {
                System.Diagnostics.Process.Start(filePath);
            }
            catch (System.Exception)
            {
                RecordedVideoUtilityMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_ExecPlayerFailed);
            }
        }

        /// <summary>
        /// Opens the movie folder in a new Explorer window; the /n switch asks for a new window and
        /// the path is quoted. A failure to start is ignored.
        /// </summary>
        private void Control_Button_OpenH264Folder_Click(object sender, RoutedEventArgs e)
        {
            string path = Path.Combine(((App)System.Windows.Application.Current).HostDownloadFolderPath, UtilFunction.GetMoiveFolderName(this.CurrentIndexData.IndexData));
            if (!Directory.Exists(path))
            {
                RecordedVideoUtilityMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundFolder);
                return;
            }

            ProcessStartInfo info = new ProcessStartInfo("explorer.exe", string.Format("/n,\"{0}\"", path));
            info.UseShellExecute = false;

            try
            {
                System.Diagnostics.Process.Start(info);
            }
            catch
            {
                // 何もしない
            }
        }

        /// <summary>
        /// Saves the shown picture as a JPEG file picked by the user. Tag holds either a local path
        /// or a camera image ID. The session is checked first, then the capture time for the
        /// default name is worked out, and then the dialog runs.
        /// </summary>
        private void Control_Button_Snapshot_Click(object sender, RoutedEventArgs e)
        {
            if (!(this.Control_Image_Video.Source is BitmapSource))
            {
                return;
            }

            string filePath = this.Control_Image_Video.Tag as string;

            if (string.IsNullOrEmpty(filePath)) // Control_Image_Video.TagにはImageIdかFilePathが格納されている。
            {
                return;
            }

            IndexData indexData = this.CurrentIndexData.IndexData;

            DateTime eventTime = DateTime.MinValue;
            short timeZone = 0;
            byte[] imageData = null;

            try
            {
                // A lost session ends here with the restart message and an app shutdown;
                // exceptions from the check go to NetworkExcept.
                if (!((App)System.Windows.Application.Current).CameraCommunicator.CheckSession())
                {
                    ((App)System.Windows.Application.Current).ShowMessageAndShutdown(RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart);
                    return;
                }
            }
            catch (System.Exception exception)
            {
                NetworkExcept(exception);
                return;
            }

            // JPEG: the time comes from the local file when Tag is an existing path; otherwise the
            // image is fetched again from the camera. If the time cannot be read, RecStartDate is
            // used. A complete download with no local file is reported as missing.
            if (indexData.Codec == BaseMovieData.CodecType.JPEG)
            {
                if (System.IO.File.Exists(filePath))
                {
                    if (JpegInformation.GetImageTime(filePath, ref eventTime, ref timeZone))
                    {
                        eventTime = eventTime.AddMinutes(timeZone);
                    }
                    else
                    {
                        eventTime = this.CurrentIndexData.IndexData.RecStartDate;
                    }
                }
                else
                {
                    if (indexData.LocalExist == IndexData.DownloadedType.COMPLETE)
                    {
                        RecordedVideoUtilityMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundDownloadData);
                        return;
                    }
                    try
                    {
                        switch (((App)System.Windows.Application.Current).CameraCommunicator.GetRecordFileData(indexData.SDIndexData.RecordType, indexData.Codec, filePath, ref imageData))
                        {
                            case CameraCommunicator.GetRecordFileDataResult.FileTypeChange:
                                CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage);
                                return;
                            case CameraCommunicator.GetRecordFileDataResult.ConnectingFailed:
                                CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Error_ConnectingCameraFailed);
                                return;
                        }
                    }
                    catch (Exception exception)
                    {
                        NetworkExcept(exception);
                        return;
                    }

                    if (JpegInformation.GetImageTime(imageData, ref eventTime, ref timeZone))
                    {
                        eventTime = eventTime.AddMinutes(timeZone);
                    }
                    else
                    {
                        eventTime = this.CurrentIndexData.IndexData.RecStartDate;
                    }
                }
            }
            else
            {
                // H.264: the time is that of the previously displayed frame, because UpdateImage
                // advances CurrentFrameCount after showing a frame; a one-frame list uses index 0.
                // DateOffset is in hours, hence the times 60 minutes. With no list the time stays
                // DateTime.MinValue.
                DateTime[] frameTimes = this.h264DecoderManager.GetFrameTimeList();
                if (frameTimes != null)
                {
                    int index = 0;
                    if (frameTimes.Length > 1)
                    {
                        index = Math.Max(this.h264DecoderManager.CurrentFrameCount - 1, 0);
                    }
                    if (frameTimes.Length > index)
                    {
                        eventTime = frameTimes[index].AddMinutes(indexData.DateOffset * 60);
                    }
                }
            }

            SaveFileDialog fileDialog = new SaveFileDialog();

            fileDialog.DefaultExt = "jpg";
            fileDialog.AddExtension = true;
            fileDialog.CheckPathExists = true;
            fileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            fileDialog.Filter = (string)((App)System.Windows.Application.Current).FindResource("Other_FileSaveDialog_Filter") + "|*.jpg";
            // H.264 names get milliseconds appended, so frames within the same second get distinct
            // names.
            fileDialog.FileName = UtilFunction.DateTimeToString(eventTime, (string)((App)System.Windows.Application.Current).FindResource("Format_Snapshot"));
            if (indexData.Codec == BaseMovieData.CodecType.H264)
            {
                fileDialog.FileName += eventTime.ToString("fff");
            }
            fileDialog.FileOk += new CancelEventHandler(this.FileDialog_FileOk);

            FileStream imageFileStream = null;
            string localPath = string.Empty;

            try
            {
                // ダイアログで OK ボタンが押された場合
                if (fileDialog.ShowDialog().Value)
                {
                    localPath = fileDialog.FileName;
                    if (!UtilFunction.IsValidFolder(localPath))
                    {
                        RecordedVideoUtilityMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Error_SaveFileFailed);
                        return;
                    }

                    // JPEG is saved byte for byte, either by copying the local file or by writing
                    // the fetched bytes; H.264 re-encodes the displayed bitmap with
                    // JpegBitmapEncoder.
                    if (indexData.Codec == BaseMovieData.CodecType.JPEG)
                    {
                        if (File.Exists(filePath))
                        {
                            File.Copy(filePath, localPath, true);
                        }
                        else
                        {
                            // Truncate empties an existing file; CreateNew is used otherwise.
                            imageFileStream = new FileStream(localPath, File.Exists(localPath) ? FileMode.Truncate : FileMode.CreateNew, FileAccess.Write);
                            imageFileStream.Write(imageData, 0, imageData.Length);
                            imageFileStream.Close();
                        }
                    }
                    else
                    {
                        MemoryStream imageMs = null;
                        var imageBitmap = this.Control_Image_Video.Source as BitmapSource;
                        if (imageBitmap != null)
                        {
                            JpegBitmapEncoder imageEncoder = new JpegBitmapEncoder();
                            imageMs = new MemoryStream();
                            imageEncoder.Frames.Add(BitmapFrame.Create(imageBitmap));
                            imageEncoder.Save(imageMs);
                        }
                        byte[] imageBytes = null;
                        if (imageMs != null)
                        {
                            imageBytes = imageMs.ToArray();
                        }
                        else
                        {
                            imageBytes = ((MemoryStream)((BitmapImage)this.Control_Image_Video.Source).StreamSource).ToArray();
                        }
                        imageFileStream = fileDialog.OpenFile() as FileStream;
                        imageFileStream.Write(imageBytes, 0, imageBytes.Length);
                        imageFileStream.Flush();
                        imageFileStream.Close();
                    }
                }
            }
            catch
            {
                // Any failure while saving closes a window under the main window, closes and
                // deletes the partly written file, and then reports the save error.
                EnumWindows(new EnumerateWindowsCallback(EnumerateWindowsForFileDialogError), 0);
                if (imageFileStream != null)
                {
                    try
                    {
                        imageFileStream.Close();
                        imageFileStream = null;
                    }
                    catch
                    {
                        imageFileStream.SetLength(0);
                        imageFileStream.Close();
                        imageFileStream = null;
                    }
                    if (File.Exists(localPath))
                    {
                        File.Delete(localPath);
                    }
                }
                RecordedVideoUtilityMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Error_SaveFileFailed);
            }
        }

        /// <summary>
        /// Keeps the dialog open with an error when the chosen full name is 260 characters or
        /// longer.
        /// </summary>
        private void FileDialog_FileOk(object sender, CancelEventArgs e)
        {
            FileDialog fileDialog = sender as FileDialog;
            if (fileDialog != null && fileDialog.FileName.Length >= MAX_PATH)
            {
                RecordedVideoUtilityMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Error_SaveFileFailed);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// EnumWindows callback. For a visible top-level window whose parent is the root of the
        /// main window (GetAncestor flag 2, GA_ROOT), it posts WM_CLOSE (0x0010) and returns 0, so
        /// only the first match is closed.
        /// </summary>
        private int EnumerateWindowsForFileDialogError(IntPtr hwnd, int lParam)
        {
            if (IsWindowVisible(hwnd) != 0)
            {
                if (GetParent(hwnd).Equals(GetAncestor(new WindowInteropHelper(((App)System.Windows.Application.Current).MainWindow).Handle, 2)))
                {
                    PostMessage(hwnd, 0x0010, new IntPtr(0), new IntPtr(0));
                    return 0;
                }
            }
            return 1;
        }

        /// <summary>
        /// After a slider drag, H.264 decoding is stopped and the counters are cleared, and paused
        /// SD-sourced multi-file H.264 takes back one displayed frame. Play resumes if the play
        /// button still shows its playing style, which ThumbMouseDown leaves in place; basetick is
        /// reset so the drag time is not counted as play time.
        /// </summary>
        private void Control_Slider_Timeline_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IndexData indexData = this.CurrentIndexData.IndexData;

            if (indexData.Codec == BaseMovieData.CodecType.H264 && h264DecoderManager != null)
            {
                h264DecoderManager.StopDecode();
                h264DecoderManager.CountClear();
                if (indexData.LocalExist != IndexData.DownloadedType.COMPLETE && !this.isPlayH264 && this.h264DecoderManager.DisplayedFrameCount > 0 && indexData.SDIndexData.ImageList.Count != 1)
                {
                    this.h264DecoderManager.DisplayedFrameCount -= 1;
                }
            }

            if (!playerTimer.IsEnabled && Control_Button_PlayAndStop.Style == (Style)FindResource("PlayAndStopButtonInPlay"))
            {
                basetick = Environment.TickCount;
                playerTimer.Start();
            }
        }

        /// <summary>
        /// Stops the timer directly, not through StopPlayerTimer, so the playing style, isPlayH264
        /// and the events stay as they are and mouse-up can resume play.
        /// </summary>
        private void Control_Slider_Timeline_ThumbMouseDown(object sender, DragStartedEventArgs e)
        {
            playerTimer.Stop();

            IndexData indexData = this.CurrentIndexData.IndexData;
            if (indexData.Codec == BaseMovieData.CodecType.H264 && this.h264DecoderManager != null)
            {
                this.h264DecoderManager.StopDecode();
            }
        }

        /// <summary>
        /// Advances JPEG playback by one tick's worth.
        /// </summary>
        private void playerTimer_Tick(object sender, EventArgs e)
        {
            if (this.CurrentIndexData.IndexData.Codec == BaseMovieData.CodecType.H264)
            {
                return;
            }

            // Real time adds one unit per whole 100 ms elapsed, times frameStep: 350 ms with step
            // 6 adds 3 × 6 = 18. The leftover 50 ms is dropped because basetick moves to now.
            if (UtilFunction.IsTrue(Control_RadioButton_RealTime.IsChecked))
            {
                long tick = Environment.TickCount;
                Control_Slider_Timeline.Value += (Int32)((tick - basetick) / 100) * frameStep;
                basetick = tick;
            }
            else
            {
                Control_Slider_Timeline.Value += frameStep;
            }

            // Stops once the value equals the bound in the direction of travel.
            if (frameStep > 0 && Control_Slider_Timeline.Value == Control_Slider_Timeline.Maximum)
            {
                StopPlayerTimer();
            }
            else if (frameStep < 0 && Control_Slider_Timeline.Value == Control_Slider_Timeline.Minimum)
            {
                StopPlayerTimer();
            }
        }

        /// <summary>
        /// Renders whatever the current slider position points to and updates the labels. It runs
        /// as the slider's value handler and is also called directly by the frame buttons and by
        /// play start. Nothing happens without a selection or before InitializeTimelineSlider. The
        /// local or SD index is chosen by the state recorded at initialisation.
        /// </summary>
        private void Control_Slider_Timeline_ValueChanged()
        {
            if (this.CurrentIndexData.SelectedCount == 0)
            {
                return;
            }
            if (!this.isSliderInitialize)
            {
                return;
            }

            BaseMovieData.ImageId image = null;
            IndexData indexData = this.CurrentIndexData.IndexData;
            BaseMovieData movieData = null;

            if (this.downloadedTypeOfReproductionStart == IndexData.DownloadedType.COMPLETE)
            {
                movieData = indexData.LocalIndexData;
            }
            else
            {
                movieData = indexData.SDIndexData;
            }

            int framePos = 0;
            bool isSkipImageSelect = false;
            if (indexData.Codec == BaseMovieData.CodecType.H264)
            {
                // Local H.264 or a single SD file: while playing with frames left, the decoder
                // callback is already drawing, so only the file counter and the back buttons are
                // updated. When paused or at the end, the frame lookup is skipped and the code
                // below decodes the frame at the slider value.
                if (this.downloadedTypeOfReproductionStart == IndexData.DownloadedType.COMPLETE || (indexData.LocalExist != IndexData.DownloadedType.COMPLETE && indexData.SDIndexData.ImageList.Count == 1))
                {
                    if (this.h264DecoderManager == null || !this.isPlayH264 || this.h264DecoderManager.CurrentFrameCount >= this.h264DecoderManager.EndFrameCount)
                    {
                        // アップダウンでvalueを上昇させる場合は
                        // 最終フレームの再生処理を行わない
                        isSkipImageSelect = true;
                    }
                    else
                    {
                        if (this.downloadedTypeOfReproductionStart == IndexData.DownloadedType.COMPLETE && indexData.LocalIndexData != null && indexData.LocalIndexData.ImageList.Count > 0)
                        {
                            UpdateH264FileNumber(indexData);
                        }

                        if (this.h264DecoderManager.CurrentFrameCount > 0)
                        {
                            this.Control_Button_FrameReverse.IsEnabled = true;
                            this.Control_Button_ToTop.IsEnabled = true;
                        }
                        return;
                    }
                }
            }

            if (!isSkipImageSelect)
            {
                // Real time maps the time to a frame by direction, and reaching the maximum flips
                // the direction to backward. Frame mode indexes the list directly. No match leaves
                // without drawing.
                if (UtilFunction.IsTrue(Control_RadioButton_RealTime.IsChecked))
                {
                    if (Control_Slider_Timeline.Value == 0)
                    {
                        image = movieData.ImageList[0];
                        isFwd = true;
                    }
                    else
                    {
                        if (isFwd)
                        {
                            image = movieData.ImageList.FindLast(x => x.TimeSpan <= Control_Slider_Timeline.Value);
                        }
                        else
                        {
                            image = movieData.ImageList.Find(x => x.TimeSpan > Control_Slider_Timeline.Value - 1);
                        }
                        if (Control_Slider_Timeline.Value == Control_Slider_Timeline.Maximum)
                        {
                            isFwd = false;
                        }
                    }
                }
                else
                {
                    image = movieData.ImageList[Control_Slider_Timeline.Value];
                }
                if (image == null)
                {
                    return;
                }
                framePos = movieData.ImageList.IndexOf(image);
            }

            // Counter text depends on the source. A complete JPEG download shows the frame's
            // position among the in-range images, and a never-downloaded JPEG its position in the
            // SD list. A partly downloaded JPEG shows slider value + 1 of maximum + 1, so value 0
            // and maximum 9 give 1 of 10. H.264 shows files, and a single SD file is always 1 of
            // 1.
            int minimunValue = Control_Slider_Timeline.Maximum + 1;
            int value = (Control_Slider_Timeline.Value + 1);
            if (this.CurrentIndexData.IndexData.Codec == BaseMovieData.CodecType.JPEG)
            {
                if (this.downloadedTypeOfReproductionStart == IndexData.DownloadedType.COMPLETE)
                {
                    Control_Label_FrameNumber.Content = string.Format((string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelFrameNumberTitle"), Convert.ToString(movieData.ImageList.IndexOf(image) + 1), movieData.GetInRangeImageIdList(indexData).Count.ToString());
                }
                else if(this.downloadedTypeOfReproductionStart == IndexData.DownloadedType.NOTDOWNLOAD)
                {
                    Control_Label_FrameNumber.Content = string.Format((string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelFrameNumberTitle"), Convert.ToString(movieData.ImageList.IndexOf(image) + 1), movieData.ImageList.Count.ToString());
                }
                else
                {
                    Control_Label_FrameNumber.Content = string.Format((string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelFrameNumberTitle"), value.ToString(), minimunValue.ToString());
                }
            }
            else if (this.downloadedTypeOfReproductionStart == IndexData.DownloadedType.COMPLETE && indexData.LocalIndexData != null && indexData.LocalIndexData.ImageList.Count > 0)
            {
                this.UpdateH264FileNumber(indexData);
            }
            else
            {
                Control_Label_FrameNumber.Content = string.Format((string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelFileNumberTitle"), (indexData.SDIndexData.ImageList.Count != 1 ? value : 1).ToString(), (indexData.SDIndexData.ImageList.Count != 1 ? minimunValue : 1).ToString());
            }

            if (this.downloadedTypeOfReproductionStart == IndexData.DownloadedType.COMPLETE || (indexData.LocalExist != IndexData.DownloadedType.COMPLETE && indexData.Codec == BaseMovieData.CodecType.H264 && indexData.SDIndexData.ImageList.Count == 1))
            {
                if (indexData.Codec == BaseMovieData.CodecType.JPEG)
                {
                    // A local JPEG is read from disk only when the frame index changed. Its
                    // capture time plus timezone minutes becomes the time label, and the path is
                    // stored in Tag for the snapshot.
                    if (framePos != prevPos)
                    {
                        String target = Path.Combine(((App)System.Windows.Application.Current).HostDownloadFolderPath, UtilFunction.GetMoiveFolderName(indexData));
                        string path = Path.Combine(target, LocalMovieData.GetFileName(image, true));
                        if (!File.Exists(path))
                        {
                            CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundDownloadData);
                            return;
                        }
                        BitmapImage loadedImage = new BitmapImage();
                        if (UtilFunction.LoadImage(path, ref loadedImage) == false)
                        {
                            CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Error_File);
                            return;
                        }
                        UpdateImageSource(loadedImage);
                        Control_Image_Video.Tag = path;
                        Int16 timeZone = 0;
                        DateTime dateTime = DateTime.MinValue;
                        if (!JpegInformation.GetImageTime(path, ref dateTime, ref timeZone))
                        {
                            CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Error_File);
                            return;
                        }
                        dateTime = dateTime.AddMinutes(timeZone);
                        Control_Label_RecTime.Content = DateTimeUtility.GetDateTimeString(dateTime);
                    }
                }
                else
                {
                    // Single SD file: its data is already loaded, so the frame at the slider value
                    // is written, continuing in sequence during play or seeking when paused.
                    if (indexData.LocalExist != IndexData.DownloadedType.COMPLETE && indexData.SDIndexData.ImageList.Count == 1)
                    {
                        bool isResult = true;
                        if (isPlayH264)
                        {
                            isResult = h264DecoderManager.WriteFrameAdd(Control_Slider_Timeline.Value);
                        }
                        else
                        {
                            isResult = h264DecoderManager.WriteSliderIndexFrame(Control_Slider_Timeline.Value);
                        }
                        if (!isResult)
                        {
                            CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Error_File);
                            return;
                        }
                    }
                    else
                    {
                        // Local H.264: the slider frame names its file index, and that file is
                        // read and handed to the decoder before the frame is written, so every
                        // pass here reloads the file.
                        H264FrameInfo frameInfo = h264DecoderManager.GetFrameInfo(Control_Slider_Timeline.Value);
                        image = movieData.ImageList[frameInfo.MovFileIndex];
                        string target = Path.Combine(((App)System.Windows.Application.Current).HostDownloadFolderPath, UtilFunction.GetMoiveFolderName(indexData));
                        string path = Path.Combine(target, LocalMovieData.GetFileName(image, false));
                        if (File.Exists(path))
                        {
                            FileInfo fi = new FileInfo(path);
                            using (FileStream fs = fi.OpenRead())
                            using (BinaryReader br = new BinaryReader(fs))
                            {
                                bool isResult = this.h264DecoderManager.AnalyzeData(br.ReadBytes((int)fi.Length), image.ID);
                                if (isResult)
                                {
                                    Control_Image_Video.Tag = path;
                                    if (isPlayH264)
                                    {
                                        isResult = h264DecoderManager.WriteFrameAdd(Control_Slider_Timeline.Value);
                                    }
                                    else
                                    {
                                        isResult = h264DecoderManager.WriteSliderIndexFrame(Control_Slider_Timeline.Value);
                                    }
                                }
                                if (!isResult)
                                {
                                    CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Error_File);
                                    return;
                                }
                            }
                        }
                        else
                        {
                            CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundDownloadData);
                            return;
                        }
                    }
                }
            }
            else
            {
                // Camera-sourced data. Any exception clears the screen without a message and is
                // then reported through NetworkExcept.
                try
                {
                    byte[] imageData = null;
                    // JPEG: after the session and card checks, the image is fetched by ID, checked
                    // with CheckTimeRange, decoded from memory, and its time is shown; the ID goes
                    // into Tag.
                    if (indexData.Codec == BaseMovieData.CodecType.JPEG)
                    {
                        if (!((App)System.Windows.Application.Current).CameraCommunicator.CheckSession())
                        {
                            ((App)System.Windows.Application.Current).ShowMessageAndShutdown(RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart);
                            return;
                        }

                        RecordedVideoUtilityMessageBox.MessageCode statusCode = ((App)System.Windows.Application.Current).CameraCommunicator.CheckSDCardStatus(false);
                        if (statusCode != RecordedVideoUtilityMessageBox.MessageCode.None)
                        {
                            CreateImageFailed(statusCode);
                            return;
                        }

                        switch (((App)System.Windows.Application.Current).CameraCommunicator.GetRecordFileData(indexData.SDIndexData.RecordType, indexData.Codec, image.ID, ref imageData))
                        {
                            case CameraCommunicator.GetRecordFileDataResult.Success:
                                RecordedVideoUtilityMessageBox.MessageCode messageCode = RecordedVideoUtilityMessageBox.MessageCode.None;
                                if (this.CheckTimeRange(imageData, indexData, out messageCode))
                                {
                                    try
                                    {
                                        BitmapImage bitmapImage = new BitmapImage();
                                        bitmapImage.BeginInit();
                                        bitmapImage.StreamSource = new MemoryStream(imageData);
                                        bitmapImage.EndInit();
                                        this.UpdateImageSource(bitmapImage);
                                    }
                                    catch
                                    {
                                        CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Error_File);
                                        return;
                                    }
                                    Int16 timeZone = 0;
                                    DateTime dateTime = DateTime.MinValue;
                                    Control_Image_Video.Tag = image.ID;
                                    if (!JpegInformation.GetImageTime(imageData, ref dateTime, ref timeZone))
                                    {
                                        CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Error_File);
                                        return;
                                    }
                                    dateTime = dateTime.AddMinutes(timeZone);
                                    Control_Label_RecTime.Content = DateTimeUtility.GetDateTimeString(dateTime);
                                }
                                else
                                {
                                    CreateImageFailed(messageCode);
                                    return;
                                }
                                break;
                            case CameraCommunicator.GetRecordFileDataResult.FileTypeChange:
                                CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage);
                                return;
                            case CameraCommunicator.GetRecordFileDataResult.ConnectingFailed:
                                CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Error_ConnectingCameraFailed);
                                return;
                        }
                    }
                    else
                    {
                        // SD-sourced multi-file H.264: the file is fetched again unless the
                        // decoder already holds this ID and the downloaded copy still exists.
                        bool isReDownload = false;

                        string target = string.Empty;
                        if (!string.IsNullOrEmpty(((App)System.Windows.Application.Current).HostDownloadFolderPath))
                        {
                            if (Directory.Exists(((App)System.Windows.Application.Current).HostDownloadFolderPath))
                            {
                                target = Path.Combine(((App)System.Windows.Application.Current).HostDownloadFolderPath, UtilFunction.GetMoiveFolderName(indexData));
                            }
                            else
                            {
                                try
                                {
                                    // A missing download folder is created here. If that fails,
                                    // target stays empty and only the decoder's loaded-ID test
                                    // decides whether to fetch again.
                                    Directory.CreateDirectory(((App)System.Windows.Application.Current).HostDownloadFolderPath);
                                    target = Path.Combine(((App)System.Windows.Application.Current).HostDownloadFolderPath, UtilFunction.GetMoiveFolderName(indexData));
                                }
                                catch
                                {
                                }
                            }
                        }

                        // The local name is "-HHmmss-ID.mov" in the movie folder; without a target
                        // folder the path stays empty.
                        string path = string.Empty;
                        string fileName = string.Empty;
                        if (!string.IsNullOrEmpty(target))
                        {
                            fileName = "-";
                            fileName += UtilFunction.DateTimeToString(image.Date, "HHmmss");
                            fileName += "-";
                            fileName += image.ID;
                            path = Path.Combine(target, fileName) + ".mov";
                        }

                        // mov情報が無い場合
                        if (!this.h264DecoderManager.IsLoaded(image.ID))
                        {
                            isReDownload = true;
                        }
                        // 時系列違いのファイルが作成検出
                        else if (!string.IsNullOrEmpty(target))
                        {
                            // The expected file name has the video start time, formatted with
                            // Format_Snapshot, inserted just after the last backslash before the
                            // dash: "folder\-101500-ID.mov" becomes
                            // "folder\<start>-101500-ID.mov".
                            int filePosition = path.LastIndexOf("\\-");
                            DateTime firstDateTime = this.h264DecoderManager.GetVideoStartTime();
                            string correctPath = path.Insert(filePosition + 1, UtilFunction.DateTimeToString(firstDateTime, (string)((App)System.Windows.Application.Current).FindResource("Format_Snapshot")));
                            if (!Directory.Exists(target) || !File.Exists(correctPath))
                            {
                                isReDownload = true;
                            }
                        }

                        bool isResult = true;
                        if (isReDownload)
                        {
                            if (!((App)System.Windows.Application.Current).CameraCommunicator.CheckSession())
                            {
                                ((App)System.Windows.Application.Current).ShowMessageAndShutdown(RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart);
                                return;
                            }

                            RecordedVideoUtilityMessageBox.MessageCode statusCode = ((App)System.Windows.Application.Current).CameraCommunicator.CheckSDCardStatus(false);
                            if (statusCode != RecordedVideoUtilityMessageBox.MessageCode.None)
                            {
                                CreateImageFailed(statusCode);
                                return;
                            }

                            // The default case covers success and any other result: the data is
                            // analysed and its end time checked. An unreadable end time fails. An
                            // end beyond the valid range deletes the local copy of that name and
                            // shows the overwritten warning.
                            CameraCommunicator.GetRecordFileDataResult result = ((App)System.Windows.Application.Current).CameraCommunicator.GetRecordFileData(indexData.SDIndexData.RecordType, indexData.Codec, image.ID, ref imageData);
                            switch(result)
                            {
                                case CameraCommunicator.GetRecordFileDataResult.FileTypeChange:
                                    CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage);
                                    return;
                                case CameraCommunicator.GetRecordFileDataResult.ConnectingFailed:
                                    CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Error_ConnectingCameraFailed);
                                    return;
                                default:
                                    isResult = h264DecoderManager.AnalyzeData(imageData, image.ID);
                                    if (isResult)
                                    {
                                        // 撮影時間確認
                                        DateTime eventTime = this.h264DecoderManager.GetVideoEndTime();
                                        if (eventTime == DateTime.MinValue)
                                        {
                                            isResult = false;
                                        }
                                        else
                                        {
                                            TimeSpan timeSpan = eventTime - indexData.RecStartDate;
                                            if (timeSpan.TotalMinutes > BaseMovieData.VIDEO_VALID_TIME_RANGE)
                                            {
                                                if (path != string.Empty)
                                                {
                                                    try
                                                    {
                                                        int filePosition = path.LastIndexOf("\\-");
                                                        DateTime firstDateTime = this.h264DecoderManager.GetVideoStartTime();
                                                        path = path.Insert(filePosition + 1, UtilFunction.DateTimeToString(firstDateTime, (string)((App)System.Windows.Application.Current).FindResource("Format_Snapshot")));
                                                        if (File.Exists(path))
                                                        {
                                                            File.Delete(path);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        // 取れないのでそのまま出力
                                                    }
                                                }

                                                CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage);
                                                return;
                                            }
                                        }
                                    }
                                    break;
                            }
                        }

                        // During play, frames are added in sequence. After a to-end or
                        // back-into-previous-file step the last frame is written; otherwise
                        // WriteNextFrame moves on.
                        if (isResult)
                        {
                            this.Control_Image_Video.Tag = image.ID;
                            if (isPlayH264)
                            {
                                isResult = h264DecoderManager.WriteFrameAdd();
                            }
                            else if (this.isH264ToEnd)
                            {
                                isResult = h264DecoderManager.WriteLastFrame();
                            }
                            else
                            {
                                isResult = h264DecoderManager.WriteNextFrame();
                            }
                        }

                        if (!isResult)
                        {
                            CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Error_File);
                            return;
                        }

                    }
                }
                catch (Exception exception)
                {
                    CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.None);
                    NetworkExcept(exception);
                    return;
                }
            }
            // Remembers the frame for the JPEG reload check, refreshes the buttons, and clears the
            // to-end request so that it affects one load only.
            prevPos = framePos;
            OperatePlayButtonEnable();
            this.isH264ToEnd = false;
        }

        /// <summary>
        /// Common failure path: stops playback, shows the message unless it is None, clears the
        /// picture and labels, and disables every play control until the buttons are next
        /// recomputed. The overwritten warning is guarded by a flag on App, so a second one is not
        /// shown while the first is open.
        /// </summary>
        private void CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode messageCode)
        {
            StopPlayerTimer();
            if (messageCode != RecordedVideoUtilityMessageBox.MessageCode.None)
            {
                if (messageCode == RecordedVideoUtilityMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage)
                {
                    if (!((App)System.Windows.Application.Current).IsShowOverWritingMessage)
                    {
                        ((App)System.Windows.Application.Current).IsShowOverWritingMessage = true;
                        RecordedVideoUtilityMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, messageCode);
                        ((App)System.Windows.Application.Current).IsShowOverWritingMessage = false;
                    }
                }
                else
                {
                    RecordedVideoUtilityMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, messageCode);
                }
            }
            Control_Image_Video.Source = null;
            Control_Label_RecTime.Content = (string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelRecTime");
            string labelContent = "Content_MoviePlayerControlLabelFrameNumberTitle";
            if (this.CurrentIndexData.SelectedCount == 1)
            {
                IndexData indexData = this.CurrentIndexData.IndexData;
                if (indexData.Codec == BaseMovieData.CodecType.H264)
                {
                    labelContent = "Content_MoviePlayerControlLabelFileNumberTitle";
                }
            }
            Control_Label_FrameNumber.Content = string.Format((string)((App)System.Windows.Application.Current).FindResource(labelContent), "-", "-");
            Control_Slider_Timeline.IsEnabled = false;
            Control_Button_ToTop.IsEnabled = false;
            Control_Button_FrameReverse.IsEnabled = false;
            Control_Button_QuickReverse.IsEnabled = false;
            Control_Button_PlayAndStop.IsEnabled = false;
            Control_Button_QuickForward.IsEnabled = false;
            Control_Button_FrameForword.IsEnabled = false;
            Control_Button_ToEnd.IsEnabled = false;
            Control_RadioButton_RealTime.IsEnabled = false;
            Control_RadioButton_Frame.IsEnabled = false;
            Control_Button_Snapshot.IsEnabled = false;
        }
        /// <summary>
        /// Shows a local JPEG as the first image and puts its path in Tag; the time label is set
        /// only when the capture time can be read.
        /// </summary>
        private bool DispJpegFirstImage(string filePath)
        {
            BitmapImage bitmapImage = new BitmapImage();
            if (!UtilFunction.LoadImage(filePath, ref bitmapImage))
            {
                return false;
            }
            UpdateImageSource(bitmapImage);
            Control_Image_Video.Tag = filePath;
            DateTime dateTime = DateTime.MinValue;
            Int16 timeZone = 0;
            if (!JpegInformation.GetImageTime(filePath, ref dateTime, ref timeZone))
            {
                return false;
            }
            dateTime = dateTime.AddMinutes(timeZone);
            if (dateTime != DateTime.MinValue)
            {
                Control_Label_RecTime.Content = DateTimeUtility.GetDateTimeString(dateTime);
            }
            return true;
        }

        /// <summary>
        /// Same as the path overload, but decodes the image bytes in memory; a decode failure
        /// returns false before anything is shown.
        /// </summary>
        private bool DispJpegFirstImage(byte[] imageData, string imageId)
        {
            try
            {
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = new MemoryStream(imageData);
                bitmapImage.EndInit();

                UpdateImageSource(bitmapImage);
            }
            catch
            {
                return false;
            }
            Control_Image_Video.Tag = imageId;

            DateTime dateTime = DateTime.MinValue;
            Int16 timeZone = 0;
            if (!JpegInformation.GetImageTime(imageData, ref dateTime, ref timeZone))
            {
                return false;
            }
            dateTime = dateTime.AddMinutes(timeZone);
            if (dateTime != DateTime.MinValue)
            {
                Control_Label_RecTime.Content = DateTimeUtility.GetDateTimeString(dateTime);
            }
            return true;
        }

        /// <summary>
        /// Creates the decoder on first use, loads the mov data and writes its first frame; false
        /// from either step is passed back to the caller.
        /// </summary>
        private bool DispH264FirstFrame(byte[] imageData, string imageId)
        {
            if (h264DecoderManager == null)
            {
                h264DecoderManager = new H264DecoderManager(UpdateImage);
            }
            if (!this.h264DecoderManager.AnalyzeData(imageData, imageId))
            {
                return false;
            }
            Control_Image_Video.Tag = imageId;

            return h264DecoderManager.WriteFirstFrame();
        }

        /// <summary>
        /// Shows a bitmap and tracks its proportion by cross-multiplying. A 640×480 image against
        /// 16:9 gives 16×480 = 7680 and 9×640 = 5760, which differ; because 640×3 = 480×4, the
        /// proportion becomes 4:3 and ImageUpdated fires. Any size that is not 4:3 counts as 16:9.
        /// </summary>
        private void UpdateImageSource(BitmapSource bitmapImage)
        {
            if (bitmapImage == null)
            {
                return;
            }
            Control_Image_Video.Source = bitmapImage;
            if (this.showingImageProportion.Width * bitmapImage.Height != this.showingImageProportion.Height * bitmapImage.Width)
            {
                if (bitmapImage.Width * 3 == bitmapImage.Height * 4)
                {
                    this.showingImageProportion.Width = 4;
                    this.showingImageProportion.Height = 3;
                }
                else
                {
                    this.showingImageProportion.Width = 16;
                    this.showingImageProportion.Height = 9;
                }
                if (ImageUpdated != null)
                {
                    ImageUpdated();
                }
            }
        }

        /// <summary>
        /// Decoder frame callback. It copies the native Bgr24 buffer, queues the display on the UI
        /// thread, sleeps to pace the frame, and then queues the step that advances the frame
        /// counter and the slider. Each queued action checks the captured DecodeId, so work from an
        /// earlier decode run is dropped.
        /// </summary>
        public void UpdateImage(DecodedImageInfo imageInfo)
        {
            if (imageInfo.imageBuffer == IntPtr.Zero)
            {
                return;
            }
            if (h264DecoderManager == null)
            {
                imageInfo.imageBuffer = IntPtr.Zero;
                return;
            }

            // The native buffer is copied first, so nothing after this touches decoder memory.
            Byte[] buff = new Byte[imageInfo.imageSize];
            try
            {
                Marshal.Copy(imageInfo.imageBuffer, buff, 0, imageInfo.imageSize);
                imageInfo.imageBuffer = IntPtr.Zero;
            }
            catch
            {
                return;
            }

            // ms間で表示 定位置はmsとする
            int interval = 6;
            // During play the wait is the frame duration minus the decode time, at least 6 ms: 33
            // ms and 10 ms give 23, so the two sleeps below total 23 ms. When paused the wait is
            // 6.
            if (this.isPlayH264)
            {
                interval = Math.Max((int)this.h264DecoderManager.GetFrameDuration() - imageInfo.decodeTime, 6);
            }

            // The id is captured now, so the queued actions can tell whether decoding was
            // restarted before they ran.
            long decodeId = this.h264DecoderManager.DecodeId;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.h264DecoderManager == null)
                {
                    return;
                }
                if (decodeId != this.h264DecoderManager.DecodeId)
                {
                    return;
                }
                if (this.CurrentIndexData.SelectedCount != 1)
                {
                    return;
                }
                IndexData indexData = this.CurrentIndexData.IndexData;
                if (indexData.Codec != BaseMovieData.CodecType.H264)
                {
                    return;
                }
                // The stride is bytes per row: the buffer size divided by the height.
                this.UpdateImageSource(BitmapSource.Create(imageInfo.width, imageInfo.height, 96, 96, PixelFormats.Bgr24, null, buff, imageInfo.imageSize / imageInfo.height));

                int frameCount = this.h264DecoderManager.CurrentFrameCount;
                DateTime[] frameTimes = this.h264DecoderManager.GetFrameTimeList();
                // The time label uses the current frame's time plus DateOffset hours.
                if (frameTimes != null && frameTimes.Length > frameCount)
                {
                    DateTime curr = frameTimes[frameCount].AddMinutes(indexData.DateOffset * 60);
                    this.Control_Label_RecTime.Content = DateTimeUtility.GetDateTimeString(curr);
                }

                // For SD-sourced multi-file H.264 during play, this counts the frames displayed in
                // the current file; past the first frame, going back becomes possible.
                if (indexData.LocalExist != IndexData.DownloadedType.COMPLETE && indexData.SDIndexData.ImageList.Count != 1 && this.isPlayH264)
                {
                    this.h264DecoderManager.DisplayedFrameCount += 1;

                    if (this.h264DecoderManager.DisplayedFrameCount > 1)
                    {
                        this.Control_Button_ToTop.IsEnabled = true;
                        this.Control_Button_FrameReverse.IsEnabled = true;
                    }
                }

                if (!this.isPlayH264)
                {
                    this.OperatePlayH264CheckBoxEnable();
                }
            }));

            System.Threading.Thread.Sleep(interval - 5);

            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (h264DecoderManager == null)
                    {
                        return;
                    }
                    if (decodeId != this.h264DecoderManager.DecodeId)
                    {
                        return;
                    }
                    if (this.CurrentIndexData.SelectedCount != 1)
                    {
                        return;
                    }

                    IndexData indexData = this.CurrentIndexData.IndexData;
                    if (indexData.Codec != BaseMovieData.CodecType.H264)
                    {
                        return;
                    }

                    // Runs after the pause and advances the frame counter.
                    int frameCount = this.h264DecoderManager.CurrentFrameCount;
                    frameCount++;
                    this.h264DecoderManager.CurrentFrameCount = frameCount;

                    // Local or single-file H.264, where the slider counts frames: each frame moves
                    // the slider by one. At the end frame, play moves on only if the slider has
                    // room; otherwise decoding and playback stop.
                    if (indexData.LocalExist == IndexData.DownloadedType.COMPLETE || (indexData.LocalExist != IndexData.DownloadedType.COMPLETE && indexData.SDIndexData.ImageList.Count == 1))
                    {
                        if (frameCount >= this.h264DecoderManager.EndFrameCount)
                        {
                            if (this.isPlayH264)
                            {
                                h264DecoderManager.StopDecode();
                            }

                            if (isPlayH264 && this.Control_Slider_Timeline.Maximum > this.Control_Slider_Timeline.Value)
                            {
                                this.Control_Slider_Timeline.Value += 1;
                            }
                            else
                            {
                                h264DecoderManager.StopDecode();
                                StopPlayerTimer();
                            }
                        }
                        else
                        {
                            this.Control_Slider_Timeline.Value += 1;
                        }
                    }
                    // 最終フレームの場合は止める
                    else if (frameCount >= this.h264DecoderManager.EndFrameCount)
                    {
                        h264DecoderManager.StopDecode();
                        // 最終フレームまで表示し終わった場合は再生を止める
                        if (isPlayH264)
                        {
                            if (this.Control_Slider_Timeline.Maximum == this.Control_Slider_Timeline.Value)
                            {
                                StopPlayerTimer();
                            }
                            else
                            {
                                this.Control_Slider_Timeline.Value += 1;
                            }
                        }
                    }
                    if (!this.isPlayH264)
                    {
                        this.OperatePlayH264CheckBoxEnable();
                    }
                }));
            
            // The final 5 ms completes the wait that is split around the second action.
            System.Threading.Thread.Sleep(5);
        }

        /// <summary>
        /// Refreshes the downloaded .mov count for a single H.264 entry with decoding off, as the
        /// CurrentIndexData setter does, but silently leaves 0 when the folder is missing. Every
        /// other selection shows "-".
        /// </summary>
        public void UpdateH264DownloadedCount()
        {
            this.Control_TextBlock_h264Count.Text = string.Format((string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelH264Count"), "-");
            if (this.currentIndexData.SelectedCount != 1)
            {
                return;
            }
            IndexData indexData = this.currentIndexData.IndexData;
            if (!IsEnableH264Decode.GetValueOrDefault() && IsEnableH264Decode.HasValue && this.currentIndexData.IndexData.Codec == BaseMovieData.CodecType.H264)
            {
                Control_TextBlock_h264Count.Text = string.Format((string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelH264Count"), 0);
                if (indexData.LocalExist != IndexData.DownloadedType.NOTDOWNLOAD)
                {
                    var path = Path.Combine(((App)System.Windows.Application.Current).HostDownloadFolderPath, UtilFunction.GetMoiveFolderName(indexData));
                    if (!Directory.Exists(path))
                    {
                        return;
                    }
                    int filesCount = 0;
                    Regex markResult = UtilFunction.GetFileNameRegex("mov");
                    string[] files = Directory.GetFiles(path, "*.mov");
                    foreach (string filePath in files)
                    {
                        if (markResult.IsMatch(System.IO.Path.GetFileName(filePath)))
                        {
                            filesCount++;
                        }
                    }
                    Control_TextBlock_h264Count.Text = string.Format((string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelH264Count"), filesCount);
                }
            }
        }

        /// <summary>
        /// Sizes the control within resource limits. The width is clamped between the minimum and a
        /// maximum that depends on 4:3 or 16:9, then made even, so 801 becomes 800 if within the
        /// limits. With the video panel visible, the video grid gets the width less its margins and
        /// a height from the proportion: 800 at 16:9 with no margins gives 450.
        /// </summary>
        public void SetControlSize(int ctrlWidth, int ctrlHeight)
        {
            int numerator = (int)this.showingImageProportion.Width;
            int denominator = (int)this.showingImageProportion.Height;

            int minimunWidth = (int)((App)System.Windows.Application.Current).FindResource("Width_MoviePlayerControlMinWidth");
            int maxWidth = (int)((App)System.Windows.Application.Current).FindResource("Width_MoviePlayerControlMaxWidthOf16by9");
            if ((numerator * 3) == (denominator * 4))
            {
                maxWidth = (int)((App)System.Windows.Application.Current).FindResource("Width_MoviePlayerControlMaxWidthOf4by3");
            }

            // 幅の制約
            ctrlWidth = Math.Min(Math.Max(ctrlWidth, minimunWidth), maxWidth);

            // 幅は偶数
            if (ctrlWidth % 2 != 0)
            {
                ctrlWidth -= 1;
            }

            this.Width = ctrlWidth;
            this.Height = ctrlHeight;

            if (this.Control_StackPanel_PlayVideo.Visibility == Visibility.Visible)
            {
                this.Control_Grid_Video.Width = ctrlWidth - (int)(this.Control_Grid_Video.Margin.Left + this.Control_Grid_Video.Margin.Right);
                this.Control_Grid_Video.Height = (int)this.Control_Grid_Video.Width * denominator / numerator;
            }
        }

        /// <summary>
        /// Turns a WebException into a user message, often followed by an app shutdown; other
        /// exception types are ignored. 401 and 407 mean the password changed, and 404 means the
        /// data is gone. A 200 response whose message starts with the status prefix followed by 501
        /// or 508 asks for a restart. A timeout also asks for a restart, and every other web
        /// failure not handled above ends with a connection error.
        /// </summary>
        private void NetworkExcept(Exception exception)
        {
            if (exception is WebException)
            {
                if (((WebException)exception).Response is HttpWebResponse)
                {
                    switch (((HttpWebResponse)((WebException)exception).Response).StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                        case HttpStatusCode.ProxyAuthenticationRequired:
                            ((App)System.Windows.Application.Current).ShowMessageAndShutdown(RecordedVideoUtilityMessageBox.MessageCode.Warning_PasswordChanged);
                            return;
                        case HttpStatusCode.NotFound:
                            RecordedVideoUtilityMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundSDData);
                            return;
                        case HttpStatusCode.OK:
                            if (((WebException)exception).Message.StartsWith("Livescope-Status:"))
                            {
                                switch (((WebException)exception).Message.Substring("Livescope-Status:".Length, 3))
                                {
                                    case "501":
                                    case "508":
                                        ((App)System.Windows.Application.Current).ShowMessageAndShutdown(RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart);
                                        return;
                                }
                            }
                            break;
                    }
                }

                // One fixed message text is also treated as missing data.
                if (exception.Message == "Exmem : File Not Found")
                {
                    RecordedVideoUtilityMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundSDData);
                    return;
                }

                WebExceptionStatus webExceptionStatus = ((WebException)exception).Status;
                if (webExceptionStatus == WebExceptionStatus.Timeout)
                {
                    ((App)System.Windows.Application.Current).ShowMessageAndShutdown(RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart);
                    return;
                }
                else
                {
                    ((App)System.Windows.Application.Current).ShowMessageAndShutdown(RecordedVideoUtilityMessageBox.MessageCode.Error_Connection);
                }
            }
        }

        /// <summary>
        /// Loads a fully downloaded entry off the UI thread, touching controls only through
        /// Dispatcher.Invoke and checking for cancellation between steps. It lists the folder's
        /// files with the codec's extension, keeps those matching the name pattern, and reloads the
        /// local image list when its count differs from the files found.
        /// </summary>
        private void SelectionChangedDownloadedWorker(object sender, DoWorkEventArgs args)
        {
            object[] objects = args.Argument as object[];
            BackgroundWorker worker = (BackgroundWorker)sender;
            if (objects == null || objects.Length < 1 || worker == null)
            {
                return;
            }
            IndexData indexData = objects[0] as IndexData;
            String target = Path.Combine(((App)System.Windows.Application.Current).HostDownloadFolderPath, UtilFunction.GetMoiveFolderName(indexData));
            string extension = (indexData.Codec == BaseMovieData.CodecType.JPEG) ? "jpg" : "mov";
            string filter = "*." + extension;

            if (!Directory.Exists(target))
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    RecordedVideoUtilityMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundDownloadData);
                }));
                return;
            }
            string[] filePathList = Directory.GetFiles(target, filter);

            // フィルタできなかったファイルを除外
            Regex markResult = UtilFunction.GetFileNameRegex(extension);
            List<string> filePathArray = new List<string>(filePathList.ToArray());
            foreach (string filePath in filePathList)
            {
                if (worker.CancellationPending)
                {
                    return;
                }
                if (!markResult.IsMatch(Path.GetFileName(filePath)))
                {
                    filePathArray.Remove(filePath);
                }
            }
            filePathList = filePathArray.ToArray();

            if (worker.CancellationPending)
            {
                return;
            }

            if (filePathList.Length < 1)
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    RecordedVideoUtilityMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundDownloadData);
                }));
                return;
            }

            if (worker.CancellationPending)
            {
                return;
            }

            this.Dispatcher.Invoke((Action)(() =>
            {
                if (indexData.Codec == BaseMovieData.CodecType.JPEG)
                {
                    this.Control_Label_FrameNumber.Content = string.Format((string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelFrameNumberTitle"), "1", filePathList.Length.ToString());
                }
                else
                {
                    this.Control_Label_FrameNumber.Content = string.Format((string)((App)System.Windows.Application.Current).FindResource("Content_MoviePlayerControlLabelFileNumberTitle"), "1", filePathList.Length.ToString());
                }
            }));

            if (worker.CancellationPending)
            {
                return;
            }

            List<BaseMovieData.ImageId> imageIdArray = indexData.LocalIndexData.ImageList;
            if (imageIdArray == null || imageIdArray.Count != filePathList.Length)
            {
                indexData.LocalIndexData.LoadImageList(worker);
                imageIdArray = indexData.LocalIndexData.ImageList;
            }
            if (worker.CancellationPending)
            {
                return;
            }

            if (indexData.Codec == BaseMovieData.CodecType.JPEG)
            {
                // JPEG: the first image whose event time, taken from its ID, is inside the
                // recording range gets shown. If that image was captured more than
                // VIDEO_VALID_TIME_RANGE minutes after the shifted start, nothing is shown and the
                // overwritten warning appears.
                int dispImageIndex = -1;
                for (int i = 0; i < imageIdArray.Count; i++)
                {
                    DateTime eventDate = UtilFunction.GetEventTime(imageIdArray[i].ID, indexData.RecStartDate);
                    if (eventDate >= indexData.RecStartDate && eventDate <= indexData.RecLastDate)
                    {
                        TimeSpan timeSpan = imageIdArray[i].Date - indexData.RecStartDate.AddHours(indexData.DateOffset);
                        if (timeSpan.TotalMinutes > BaseMovieData.VIDEO_VALID_TIME_RANGE)
                        {
                            break;
                        }

                        dispImageIndex = i;
                        break;
                    }
                }
                if (dispImageIndex == -1)
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage);
                    }));
                    return;
                }

                bool isDispResult = true;
                this.Dispatcher.Invoke((Action)(() =>
                {
                    if (!DispJpegFirstImage(Path.Combine(target, LocalMovieData.GetFileName(imageIdArray[dispImageIndex], true))))
                    {
                        CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Error_File);
                        isDispResult = false;
                    }
                }));
                if (!isDispResult)
                {
                    return;
                }
            }
            else
            {
                bool isDispResult = false;

                // H.264: each in-range file is read and analysed. The first good one shows its
                // first frame, and each good one registers its frames under its list index. A file
                // ending beyond the valid range stops the loop, keeping the files before it, and
                // any failure ends with an error. With no video files registered, the overwritten
                // warning is shown.
                for (int i = 0; i < imageIdArray.Count; i++)
                {
                    if (worker.CancellationPending)
                    {
                        return;
                    }

                    DateTime eventDate = UtilFunction.GetEventTime(imageIdArray[i].ID, indexData.RecStartDate);
                    if (eventDate < indexData.RecStartDate || eventDate > indexData.RecLastDate)
                    {
                        continue;
                    }
                    FileInfo fi = new FileInfo(Path.Combine(target, LocalMovieData.GetFileName(imageIdArray[i], false)));
                    using (FileStream fs = fi.OpenRead())
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        if (worker.CancellationPending)
                        {
                            return;
                        }

                        bool result = false;

                        if (h264DecoderManager == null)
                        {
                            h264DecoderManager = new H264DecoderManager(UpdateImage);
                        }
                        byte[] movData = br.ReadBytes((int)fi.Length);
                        result = this.h264DecoderManager.AnalyzeData(movData, imageIdArray[i].ID);
                        if (result)
                        {
                            if (h264DecoderManager == null)
                            {
                                return;
                            }
                            // 撮影時間確認
                            DateTime eventTime = this.h264DecoderManager.GetVideoEndTime();
                            if (eventTime == DateTime.MinValue)
                            {
                                result = false;
                            }
                            else
                            {
                                TimeSpan timeSpan = eventTime - indexData.RecStartDate;
                                if (timeSpan.TotalMinutes > BaseMovieData.VIDEO_VALID_TIME_RANGE)
                                {
                                    break;
                                }
                            }
                        }

                        // The first frame is drawn on the UI thread while analysis continues here;
                        // isDispResult keeps later files from drawing again.
                        if (result && !isDispResult)
                        {
                            this.Dispatcher.Invoke((Action)(() =>
                            {
                                this.DispH264FirstFrame(movData, imageIdArray[i].ID);
                            }));
                            isDispResult = true;
                        }

                        if (worker.CancellationPending)
                        {
                            return;
                        }

                        if (result)
                        {
                            if (h264DecoderManager != null)
                            {
                                result = h264DecoderManager.UpdateFrameInfo(i);
                            }
                            else
                            {
                                return;
                            }
                        }

                        if (worker.CancellationPending)
                        {
                            return;
                        }

                        if (!result)
                        {
                            this.Dispatcher.Invoke((Action)(() =>
                            {
                                CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Error_File);
                            }));
                            return;
                        }
                    }
                }
                if (this.h264DecoderManager.GetVideoFileCount() <= 0)
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage);
                    }));
                    return;
                }
            }

            // The range worker cannot start while busy, so a running one is cancelled and waited
            // for while pumping messages; it then sizes the slider for this entry.
            if (this.setTimeLineSliderStateBackgroundWorker.IsBusy)
            {
                this.setTimeLineSliderStateBackgroundWorker.CancelAsync();
                while (this.setTimeLineSliderStateBackgroundWorker.IsBusy)
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }

            if (worker.CancellationPending)
            {
                return;
            }
            prevPos = 0;
            this.setTimeLineSliderStateBackgroundWorker.RunWorkerAsync(new object[] { indexData });
        }

        /// <summary>
        /// Prepares a partly downloaded entry from the camera. It checks the card on the UI thread,
        /// fetches the first SD item, checks its time range and shows it, and then starts the range
        /// worker from local data.
        /// </summary>
        private void SelectionChangedDownloadPartlyWorker(object sender, DoWorkEventArgs args)
        {
            object[] objects = args.Argument as object[];
            BackgroundWorker worker = (BackgroundWorker)sender;
            if (objects == null || objects.Length < 1 || worker == null)
            {
                return;
            }
            IndexData indexData = objects[0] as IndexData;

            if (worker.CancellationPending)
            {
                return;
            }

            bool result = true;
            try
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    result = this.CheckMemoryCardStatus();
                }));
                if (!result)
                {
                    return;
                }

                // A 503 response is retried after 500 ms. The counter allows ten retries, so the
                // eleventh 503 is rethrown to the outer catch. Other exceptions go there at once
                // and are reported only if the worker was not cancelled.
                bool isLoop = true;
                int exceptionCount = 0;
                while (isLoop)
                {
                    if (worker.CancellationPending)
                    {
                        return;
                    }

                    try
                    {
                        byte[] imageData = null;
                        switch (((App)System.Windows.Application.Current).CameraCommunicator.GetRecordFileData(indexData.SDIndexData.RecordType, indexData.Codec, indexData.SDIndexData.ImageList[0].ID, ref imageData))
                        {
                            case CameraCommunicator.GetRecordFileDataResult.Success:
                                if (worker.CancellationPending)
                                {
                                    return;
                                }

                                this.Dispatcher.Invoke((Action)(() =>
                                {
                                    RecordedVideoUtilityMessageBox.MessageCode messageCode = RecordedVideoUtilityMessageBox.MessageCode.None;
                                    result = this.CheckTimeRange(imageData, indexData, out messageCode);
                                    if (result)
                                    {
                                        if (indexData.Codec == BaseMovieData.CodecType.JPEG)
                                        {
                                            result = this.DispJpegFirstImage(imageData, indexData.SDIndexData.ImageList[0].ID);
                                        }
                                        else
                                        {
                                            result = this.DispH264FirstFrame(imageData, indexData.SDIndexData.ImageList[0].ID) && h264DecoderManager != null && h264DecoderManager.UpdateFrameInfo(0);
                                        }
                                        if (!result)
                                        {
                                            CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Error_File);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        CreateImageFailed(messageCode);
                                        return;
                                    }
                                }));
                                if (!result)
                                {
                                    return;
                                }
                                break;
                            case CameraCommunicator.GetRecordFileDataResult.FileTypeChange:
                                this.Dispatcher.Invoke((Action)(() =>
                                {
                                    CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage);
                                }));
                                return;
                            case CameraCommunicator.GetRecordFileDataResult.ConnectingFailed:
                                this.Dispatcher.Invoke((Action)(() =>
                                {
                                    CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Error_ConnectingCameraFailed);
                                }));
                                return;
                        }
                        isLoop = false;
                    }
                    catch (WebException webEx)
                    {
                        if (webEx.Response is HttpWebResponse && ((HttpWebResponse)webEx.Response).StatusCode == HttpStatusCode.ServiceUnavailable)
                        {
                            if (exceptionCount++ < 10)
                            {
                                System.Threading.Thread.Sleep(500);
                                continue;
                            }
                        }
                        throw webEx;
                    }
                }
            }
            catch (Exception exp)
            {
                if (worker.CancellationPending)
                {
                    return;
                }
                this.Dispatcher.Invoke((Action)(() =>
                {
                    NetworkExcept(exp);
                }));
                return;
            }

            if (worker.CancellationPending)
            {
                return;
            }

            // Same hand-off to the range worker as in the downloaded case.
            if (this.setTimeLineSliderStateBackgroundWorker.IsBusy)
            {
                this.setTimeLineSliderStateBackgroundWorker.CancelAsync();
                while (this.setTimeLineSliderStateBackgroundWorker.IsBusy)
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }

            if (worker.CancellationPending)
            {
                return;
            }
            this.prevPos = 0;
            this.setTimeLineSliderStateBackgroundWorker.RunWorkerAsync(new object[] { indexData });
        }

        /// <summary>
        /// Prepares an entry with nothing downloaded, using the same fetch and retry as the partly
        /// downloaded case. Here the slider is initialised from the SD index on the UI thread and
        /// no range worker runs; the control grid is enabled at the end.
        /// </summary>
        private void SelectionChangedNotDownloadWorker(object sender, DoWorkEventArgs args)
        {
            object[] objects = args.Argument as object[];
            BackgroundWorker worker = (BackgroundWorker)sender;
            if (objects == null || objects.Length < 1 || worker == null)
            {
                return;
            }
            IndexData indexData = objects[0] as IndexData;

            try
            {
                bool result = true;

                this.Dispatcher.Invoke((Action)(() =>
                {
                    result = this.CheckMemoryCardStatus();
                }));
                if (!result)
                {
                    return;
                }

                bool isLoop = true;
                int exceptionCount = 0;
                while (isLoop)
                {
                    if (worker.CancellationPending)
                    {
                        return;
                    }

                    try
                    {
                        byte[] imageData = null;
                        switch (((App)System.Windows.Application.Current).CameraCommunicator.GetRecordFileData(indexData.SDIndexData.RecordType, indexData.Codec, indexData.SDIndexData.ImageList[0].ID, ref imageData))
                        {
                            case CameraCommunicator.GetRecordFileDataResult.Success:
                                if (worker.CancellationPending)
                                {
                                    return;
                                }

                                this.Dispatcher.Invoke((Action)(() =>
                                {
                                    RecordedVideoUtilityMessageBox.MessageCode messageCode = RecordedVideoUtilityMessageBox.MessageCode.None;
                                    result = this.CheckTimeRange(imageData, indexData, out messageCode);
                                    if (result)
                                    {
                                        if (indexData.Codec == BaseMovieData.CodecType.JPEG)
                                        {
                                            result = this.DispJpegFirstImage(imageData, indexData.SDIndexData.ImageList[0].ID);
                                        }
                                        else
                                        {
                                            result = this.DispH264FirstFrame(imageData, indexData.SDIndexData.ImageList[0].ID) && h264DecoderManager != null && h264DecoderManager.UpdateFrameInfo(0);
                                        }
                                        if (!result)
                                        {
                                            CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Error_File);
                                            return;
                                        }
                                        this.InitializeTimelineSlider();
                                    }
                                    else
                                    {
                                        CreateImageFailed(messageCode);
                                        return;
                                    }
                                }));
                                if (!result)
                                {
                                    return;
                                }
                                break;
                            case CameraCommunicator.GetRecordFileDataResult.FileTypeChange:
                                this.Dispatcher.Invoke((Action)(() =>
                                {
                                    CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage);
                                }));
                                return;
                            case CameraCommunicator.GetRecordFileDataResult.ConnectingFailed:
                                this.Dispatcher.Invoke((Action)(() =>
                                {
                                    CreateImageFailed(RecordedVideoUtilityMessageBox.MessageCode.Error_ConnectingCameraFailed);
                                }));
                                return;
                        }
                        isLoop = false;
                    }
                    catch (WebException webEx)
                    {
                        if (webEx.Response is HttpWebResponse && ((HttpWebResponse)webEx.Response).StatusCode == HttpStatusCode.ServiceUnavailable)
                        {
                            if (exceptionCount++ < 10)
                            {
                                System.Threading.Thread.Sleep(500);
                                continue;
                            }
                        }
                        throw webEx;
                    }
                }
            }
            catch (Exception exp)
            {
                if (worker.CancellationPending)
                {
                    return;
                }
                this.Dispatcher.Invoke((Action)(() =>
                {
                    NetworkExcept(exp);
                }));
                return;
            }
            this.Dispatcher.Invoke((Action)(() =>
            {
                this.Control_Grid_MovieControl.IsEnabled = true;
                if (this.OpeBtnEnable != null)
                {
                    OpeBtnEnable();
                }
            }));
        }

        /// <summary>
        /// Reads the local image list and sets the slider range. All of this runs inside
        /// Dispatcher.Invoke, so the worker thread only waits. The grid is disabled meanwhile, and
        /// any exception leaves the range as it was. The result is the IndexData, or a message code
        /// when the argument is unusable.
        /// </summary>
        private void SetTimeLineSliderStateFromLocalDataWorker(object sender, DoWorkEventArgs args)
        {
            object[] objects = args.Argument as object[];
            BackgroundWorker worker = (BackgroundWorker)sender;
            if (objects == null || objects.Length < 1 || worker == null)
            {
                args.Result = RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundDownloadData;
                return;
            }
            IndexData indexData = objects[0] as IndexData;
            this.Dispatcher.Invoke((Action)(() =>
            {
                this.Control_Grid_MovieControl.IsEnabled = false;
                try
                {
                    if (indexData.LocalIndexData.LoadImageList(worker) && this.Control_Slider_Timeline != null)
                    {
                        List<BaseMovieData.ImageId> imageIdArray = indexData.LocalIndexData.GetInRangeImageIdList(indexData);
                        // Real time uses the total time of the in-range images; frame mode uses
                        // the last index, never below 0.
                        if (this.Control_RadioButton_RealTime.IsChecked.GetValueOrDefault() && this.Control_RadioButton_RealTime.IsChecked.HasValue)
                        {
                            this.Control_Slider_Timeline.Maximum = (int)indexData.LocalIndexData.GetLocalDataTotalTime(imageIdArray);
                        }
                        else
                        {
                            this.Control_Slider_Timeline.Maximum = Math.Max(imageIdArray.Count - 1, 0);
                        }
                    }
                }
                catch
                {
                    // 何もしない
                }
                this.Control_Grid_MovieControl.IsEnabled = true;
            }));

            args.Result = indexData;
        }

        /// <summary>
        /// Unless cancelled, refreshes the outer buttons. The slider is initialised only if the
        /// result still matches the single current selection by start date, offset, codec and
        /// record type, so a result for an earlier selection is not applied. A message code result
        /// is shown instead.
        /// </summary>
        private void SetTimeLineSliderStateFromLocalDataCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            if (args.Cancelled)
            {
                return;
            }
            this.Dispatcher.Invoke((Action)(() =>
            {
                if (this.OpeBtnEnable != null)
                {
                    OpeBtnEnable();
                }
                if (args.Result is IndexData)
                {
                    if (this.currentIndexData.SelectedCount == 1)
                    {
                        IndexData indexData = (IndexData)args.Result;
                        IndexData compareValue = this.currentIndexData.IndexData;
                        if (indexData.RecStartDate == compareValue.RecStartDate && indexData.DateOffset == compareValue.DateOffset
                            && indexData.Codec == compareValue.Codec && indexData.RecordType == compareValue.RecordType)
                        {
                            this.InitializeTimelineSlider();
                        }
                    }
                }
                else if (args.Result is RecordedVideoUtilityMessageBox.MessageCode)
                {
                    RecordedVideoUtilityMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, (RecordedVideoUtilityMessageBox.MessageCode)args.Result);
                }
            }));
        }
    }
}
