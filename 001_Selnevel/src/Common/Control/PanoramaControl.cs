/*
 * Shows a camera panorama picture inside a clipped area sized to the camera's pan, tilt and zoom
 * range, and draws a centred cross of base lines when no picture is shown. Camera limits, the
 * panorama view and size, admin settings and picture bytes arrive through public callback methods,
 * which pass their results to the UI thread with Dispatcher.Invoke through delegate fields that
 * the constructor binds to the Set methods. Those Set methods share the stored limits, view
 * rectangle, picture, crop flag and two clip rectangles, one in angle units and one in control
 * pixels. Each Set method returns early until the data it needs has been stored, and later calls
 * pick up what was stored before. Child controls exist only after the Initialized event, which is
 * why the Set methods test them for null. DegreeToCtrl and CtrlToDegree map between angle units
 * and control pixels through the two clip rectangles, so they give usable results only once
 * SetClipCtrlRect has filled them.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.Tools;
using System.IO;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// 全景的基类
    /// </summary>
    public class PanoramaControl : UserControl
    {
        /// <summary>
        /// 基线粗细
        /// </summary>
        protected const double BASE_LINE_THICKNESS = 1.0;

        /// <summary>
        /// 背景颜色
        /// </summary>
        protected static readonly Color BACKGROUND_COLOR = Color.FromArgb(0xFF, 0x32, 0x32, 0x32);
        /// <summary>
        /// 基线颜色
        /// </summary>
        protected static readonly Color BASE_LINE_COLOR = Color.FromArgb(0xFF, 0x5E, 0x5E, 0x5E);
        /// <summary>
        /// 可移动范围信息类
        /// </summary>
        protected class MovableAreaInfo : ICloneable
        {
            /// <summary>
            /// 计算当前信息对应的可视范围
            /// </summary>
            public VisibleAreaInfo VisibleArea
            {
                get
                {
                    // Reads the fields as they are, so the result is meaningful only when IsFill
                    // is true; SetClipCtrlRect checks that first.
                    VisibleAreaInfo info = new VisibleAreaInfo();
                    // Half the widest zoom, rounded up for a non-negative ZoomMax: ZoomMax 6000
                    // gives 6001 / 2 = 3000, so PanMin -17000 gives Left -20000 and PanMax 17000
                    // gives Right 20000.
                    info.Left = PanMin - (ZoomMax + 1) / 2;                             //向上取整
                    info.Right = PanMax + (ZoomMax + 1) / 2;                            //向上取整
                    // The vertical margin depends on IsHD: three eighths of ZoomMax when it is
                    // false, nine thirty-seconds otherwise, both rounded up by adding the divisor
                    // minus one before integer division. A null IsHD takes the second branch.
                    if (IsHD == false)
                    {
                        // ZoomMax 6000 gives (18000 + 7) / 8 = 2250, so TiltMax 9000 yields Top
                        // 11250 and TiltMin -9000 yields Bottom -11250; Top is the larger value.
                        info.Top = TiltMax + (ZoomMax * 3 + 7) / 8;                     //向上取整
                        info.Bottom = TiltMin - (ZoomMax * 3 + 7) / 8;                  //向上取整
                    }
                    else
                    {
                        // ZoomMax 6000 gives (54000 + 31) / 32 = 1688, which is 1687.5 rounded up.
                        info.Top = TiltMax + (ZoomMax * 9 + 31) / 32;                   //向上取整
                        info.Bottom = TiltMin - (ZoomMax * 9 + 31) / 32;                //向上取整
                    }
                    // The zoom limits are carried over unchanged, ZoomMin as Tele and ZoomMax as
                    // Wide.
                    info.Tele = ZoomMin;
                    info.Wide = ZoomMax;
                    return info;
                }
            }
            /// <summary>
            /// 拷贝
            /// </summary>
            public object Clone()
            {
                // Field-by-field copy; all seven fields are value types or a nullable bool, so the
                // copy shares no state with this instance.
                MovableAreaInfo info = new MovableAreaInfo();
                info.PanMin = PanMin;
                info.PanMax = PanMax;
                info.TiltMin = TiltMin;
                info.TiltMax = TiltMax;
                info.ZoomMin = ZoomMin;
                info.ZoomMax = ZoomMax;
                info.IsHD = IsHD;
                return info;
            }
            /// <summary>
            /// 判断信息是否已经填满
            /// </summary>
            public bool IsFill
            {
                get
                {
                    // int.MinValue marks a limit that has not arrived, and null marks an unknown
                    // IsHD, so true means all seven values are known. A limit that really equals
                    // int.MinValue would read as missing.
                    return PanMin != int.MinValue && PanMax != int.MinValue && TiltMin != int.MinValue && TiltMax != int.MinValue
                            && ZoomMin != int.MinValue && ZoomMax != int.MinValue && IsHD != null;
                }
            }

            /// <summary>
            /// 判断信息是否是空的
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    // True only when nothing at all has been set. A partly filled instance is
                    // neither empty nor full, and CameraInformationCompleted still passes it on so
                    // SetMovableAreaInfo can merge the fields it has.
                    return PanMin == int.MinValue && PanMax == int.MinValue && TiltMin == int.MinValue && TiltMax == int.MinValue
                            && ZoomMin == int.MinValue && ZoomMax == int.MinValue && IsHD == null;
                }
            }

            /// <summary>
            /// Panning的最小值
            /// </summary>
            public int PanMin = int.MinValue;
            /// <summary>
            /// Panning的最大值
            /// </summary>
            public int PanMax = int.MinValue;
            /// <summary>
            /// Tilting的最小值
            /// </summary>
            public int TiltMin = int.MinValue;
            /// <summary>
            /// Tilting的最大值
            /// </summary>
            public int TiltMax = int.MinValue;
            /// <summary>
            /// Zooming的最小值
            /// </summary>
            public int ZoomMin = int.MinValue;
            /// <summary>
            /// Zooming的最大值
            /// </summary>
            public int ZoomMax = int.MinValue;
            /// <summary>
            /// HD与否
            /// </summary>
            public bool? IsHD = null;
        }

        /// <summary>
        /// 互动的代理
        /// </summary>
        /// <param name="info">访问范围信息</param>
        protected delegate void UpdateMovableAreaInfoCompleted(MovableAreaInfo info);
        /// <summary>
        /// 更新全景图的代理
        /// </summary>
        /// <param name="panoramaImageData">全景图局部数据</param>
        public delegate void UpdatePanoramaImageCompleted(byte[] panoramaImageData);
        /// <summary>
        /// 更新可视范围信息类
        /// </summary>
        /// <param name="info">访问范围信息</param>
        public delegate void UpdateVisibleAreaInfoCompleted(VisibleAreaInfo info);
        /// <summary>
        /// 更新全景信息信息类
        /// </summary>
        /// <param name="panoramaView">全景图局部区域</param>
        /// <param name="panoramaImage">全景图大小</param>
        public delegate void UpdatePanoramaInfoCompleted(Rect panoramaView, Size panoramaImage);

        /// <summary>
        /// 更新可视范围信息类完成代理
        /// </summary>
        public UpdateVisibleAreaInfoCompleted VisibleAreaInfoUpdated;
        /// <summary>
        /// 更新全景图完成委托
        /// </summary>
        public UpdatePanoramaImageCompleted PanoramaImageUpdated;
        /// <summary>
        /// 互动完成代理
        /// </summary>
        protected UpdateMovableAreaInfoCompleted MovableAreaInfoUpdated;
        /// <summary>
        /// 更新全景图信息完成代理
        /// </summary>
        public UpdatePanoramaInfoCompleted PanoramaInfoUpdated;

        /// <summary>
        /// 取得信息的参数
        /// </summary>
        protected static string[] infoParameters = new string[] {
            "v.list",
            "c.1.zoom.limit.min", "c.1.zoom.limit.max",
            "c.1.pan.limit.min", "c.1.pan.limit.max",
            "c.1.tilt.limit.min", "c.1.tilt.limit.max",
            "c.1.panorama.1.view", "c.1.panorama.1.image"
        };
        /// <summary>
        /// 取得信息类型
        /// </summary>
        protected static Type[] infoTypes = new Type[] {
            typeof(string),
            typeof(int), typeof(int),
            typeof(int), typeof(int),
            typeof(int), typeof(int),
            typeof(Rect), typeof(string)
        };
        /// <summary>
        /// 全景图
        /// </summary>
        protected BitmapSource panoramaBmp = null;
        /// <summary>
        /// 全景图控件
        /// </summary>
        protected System.Windows.Controls.Image Control_Image_ImageCtrl = null;
        /// <summary>
        /// 裁剪控件
        /// </summary>
        protected Grid Control_Grid_ClipCtrl = null;
        /// <summary>
        /// 横向基线控件
        /// </summary>
        protected Border Control_Border_BaseLineH = null;
        /// <summary>
        /// 纵向基线控件
        /// </summary>
        protected Border Control_Border_BaseLineV = null;
        /// <summary>
        /// 可移动范围信息类
        /// </summary>
        protected MovableAreaInfo movableAreaInfo = new MovableAreaInfo();
        /// <summary>
        /// 全景可视范围信息类
        /// </summary>
        protected VisibleAreaInfo visibleAreaInfo = new VisibleAreaInfo();
        /// <summary>
        /// 全景可视范围
        /// </summary>
        protected Rect panoramaRect = Rect.Empty;
        /// <summary>
        /// 全景图大小
        /// </summary>
        protected Size panoramaSize = Size.Empty;
        /// <summary>
        /// 裁剪的角度区域
        /// </summary>
        protected Rect clipDegreeRect = Rect.Empty;
        /// <summary>
        /// 裁剪后的控件
        /// </summary>
        protected Rect clipCtrlRect = Rect.Empty;
        /// <summary>
        /// 图像是否已裁剪大小
        /// true为已裁剪，否则false
        /// </summary>
        protected bool isSizeCut = false;
        /// <summary>
        /// 原始控件宽
        /// </summary>
        private double orginalWidth = int.MinValue;

        /// <summary>
        /// 构造函数
        /// </summary>
        public PanoramaControl()
        {
            //初始化设置
            Initialized += new EventHandler(UserControl_Initialized);
            //更新访问范围委托绑定函数
            this.PanoramaImageUpdated += new UpdatePanoramaImageCompleted(this.SetPanoramaImage);
            //更新可动范围信息委托绑定函数
            this.MovableAreaInfoUpdated += new UpdateMovableAreaInfoCompleted(this.SetMovableAreaInfo);
            //更新裁剪范围区域
            this.MovableAreaInfoUpdated += new UpdateMovableAreaInfoCompleted(this.SetClipCtrlRect);
            //更新全景图信息委托绑定函数
            this.PanoramaInfoUpdated += new UpdatePanoramaInfoCompleted(this.SetImageCtrlMarginAndSize);
            //更新可视范围绑定函数
            this.VisibleAreaInfoUpdated += new UpdateVisibleAreaInfoCompleted(this.SetVisibleAreaInfo);
        }

        /// <summary>
        /// 事件响应函数
        /// </summary>
        protected virtual void UserControl_Initialized(object sender, EventArgs e)
        {
            // Kept as the base width that SetImageCtrlMarginAndSize rescales from in CameraReal
            // non-HD mode, so repeated updates do not compound.
            orginalWidth = this.Width;
            //裁剪区域设置为空
            this.clipDegreeRect = Rect.Empty;
            //更新裁剪控件区域
            this.clipCtrlRect = new Rect(0, 0, this.Width, this.Height);
            //创建子控件
            this.CreateChildControls();

            //添加裁剪控件
            this.Control_Grid_ClipCtrl.Children.Add(this.Control_Border_BaseLineH);
            this.Control_Grid_ClipCtrl.Children.Add(this.Control_Border_BaseLineV);
            // The image is added after the two base lines, so within the Grid it is drawn above
            // them.
            this.Control_Grid_ClipCtrl.Children.Add(this.Control_Image_ImageCtrl);

            // Content that is not a Panel is wrapped in a new Grid that keeps the old
            // content as its child. Null content gives an empty Grid. The clip grid then goes in
            // at index 0, behind the existing content.
            if (this.Content == null || !(this.Content is Panel))
            {
                //不是Panel对象，则创建网格作为child，使用原有控件作为child的孩子
                UIElement content = this.Content as UIElement;
                // The old content is saved in a local first, because replacing Content releases
                // it, and only after that can it become a child of the new Grid.
                this.Content = new Grid();

                if (content != null)
                {
                    ((Grid)this.Content).Children.Add(content);
                }
            }
            ((Panel)this.Content).Children.Insert(0, this.Control_Grid_ClipCtrl);
        }

        /// <summary>
        /// 摄像机选项状态回调函数
        /// 此回调，在另外的线程上运行的，不可以直接来改变UI的状态。需要使用Invoke方法
        /// </summary>
        /// <param name="code">取得结果代码</param>
        /// <param name="items">摄像机选项名</param>
        /// <param name="values">选项值</param>
        public virtual void AdminGetCompleted(AdminSetManager.Code code, string[] items, string[] values)
        {
            // Any result other than Ok drops the whole reply without touching the stored
            // visible-area info.
            if (code != AdminSetManager.Code.Ok)
            {
                return;
            }

            // A new info object is built per reply; fields whose keys are missing or empty keep
            // whatever VisibleAreaInfo starts with.
            VisibleAreaInfo info = new VisibleAreaInfo();
            bool infoFillFlag = false;
            // items and values are paired by index, so values must be at least as long as items.
            for (int i = 0; i < items.Length; i++)
            {
                // Null or empty values are skipped and do not count towards infoFillFlag.
                if (string.IsNullOrEmpty(values[i]))
                {
                    continue;
                }

                // Keys not listed below are ignored.
                switch (items[i])
                {
                    case "db20-0":      //Panoramaの有効
                        // Only the exact string "1" turns the panorama on; any other non-empty
                        // value turns it off.
                        info.IsApply = values[i] == "1";
                        infoFillFlag = true;
                        break;

                    case "db21-0":      //Panorama－上方向位置
                        try
                        {
                            // The parsed number is scaled by 100 and truncated toward zero by the
                            // int cast, so a value parsing to 12.345 becomes 1234 and -12.345
                            // becomes -1234.
                            info.Top = (int)(DoubleForVBAdminTools.Parse(values[i]) * 100);
                        }
                        catch { }
                        // The flag is set even when parsing threw and the field was left
                        // unchanged, so a reply holding only unparsable numbers still dispatches
                        // an info object.
                        infoFillFlag = true;
                        break;

                    case "db22-0":      //Panorama－下方向位置
                        try
                        {
                            // Same scaling as Top: a parsed -30.5 is stored as -3050.
                            info.Bottom = (int)(DoubleForVBAdminTools.Parse(values[i]) * 100);
                        }
                        catch { }
                        infoFillFlag = true;
                        break;

                    case "db23-0":      //Panorama－左方向位置
                        try
                        {
                            // Same scaling, stored in Left.
                            info.Left = (int)(DoubleForVBAdminTools.Parse(values[i]) * 100);
                        }
                        catch { }
                        infoFillFlag = true;
                        break;

                    case "db24-0":      //Panorama－右方向位置
                        try
                        {
                            // Same scaling, stored in Right.
                            info.Right = (int)(DoubleForVBAdminTools.Parse(values[i]) * 100);
                        }
                        catch { }
                        infoFillFlag = true;
                        break;

                    case "db25-0":      //Panorama－Wide端位置
                        try
                        {
                            // This key fills the Tele field.
                            info.Tele = (int)(DoubleForVBAdminTools.Parse(values[i]) * 100);
                        }
                        catch { }
                        infoFillFlag = true;
                        break;

                    case "db26-0":      //Panorama－Tele端位置
                        try
                        {
                            // This key fills the Wide field.
                            info.Wide = (int)(DoubleForVBAdminTools.Parse(values[i]) * 100);
                        }
                        catch { }
                        infoFillFlag = true;
                        break;
                }
            }

            // Dispatches only when at least one known key had a non-empty value.
            if (infoFillFlag && this.VisibleAreaInfoUpdated != null)
            {
                // Dispatcher.Invoke runs the bound handlers on the UI thread and blocks this
                // callback's thread until they return; the constructor binds SetVisibleAreaInfo
                // here.
                this.Dispatcher.Invoke(this.VisibleAreaInfoUpdated, new object[] { info });
            }
        }

        /// <summary>
        /// 查看图像回调
        /// </summary>
        /// <param name="panoramaImageData"></param>
        public virtual void GetPanoramaImageCompleted(byte[] panoramaImageData)
        {
            // A null array is passed on as well; SetPanoramaImage treats it as no picture and
            // shows the base lines.
            if (this.PanoramaImageUpdated != null)
            {
                // The hand-off to the UI thread is synchronous, so the caller waits until
                // SetPanoramaImage has returned.
                this.Dispatcher.Invoke(this.PanoramaImageUpdated, new object[] { panoramaImageData });
            }
        }

        /// <summary>
        /// 取得图像发生异常事件的回调函数
        /// </summary>
        /// <param name="exception">异常对象</param>
        public virtual void GetPanoramaImageExcept(Exception exception)
        {
            // Only an HTTP 404 reply becomes an empty picture. Any other exception, or a
            // WebException without an HTTP response, is ignored and leaves the current picture on
            // screen.
            WebException webEx = exception as WebException;
            if (webEx != null)
            {
                HttpWebResponse response = webEx.Response as HttpWebResponse;
                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        if (this.PanoramaImageUpdated != null)
                        {
                            // Reuses the normal completion path with null, so the control falls
                            // back to the base lines.
                            this.GetPanoramaImageCompleted(null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 取得摄像机信息完成的回调函数
        /// </summary>
        /// <param name="cameraInfo">摄像机信息</param>
        public virtual void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            object[] values;
            CameraInformation.CameraOperator[] operators;
            // infoParameters and infoTypes are parallel arrays. The switch below reads
            // infoParameters[i] for values[i], so the returned array must hold one value per
            // parameter, in the same order and typed as infoTypes lists.
            values = cameraInfo.GetLastCameraInformationArray(PanoramaControl.infoParameters,
                PanoramaControl.infoTypes, out operators);

            // These locals shadow the fields of the same names; the fields change only through the
            // dispatched handlers.
            MovableAreaInfo movableAreaInfo = new MovableAreaInfo();
            Rect panoramaRect = Rect.Empty;
            Size panoramaSize = Size.Empty;
            for (int i = 0; i < values.Length; i++)
            {
                // A null entry is skipped, leaving the matching local at its unset marker.
                if (values[i] == null)
                {
                    continue;
                }

                switch (PanoramaControl.infoParameters[i])
                {
                    case "v.list":      //可视功能查询
                        // The camera is treated as non-HD only when the list contains
                        // "jpg:1280x960"; any other list gives IsHD true.
                        movableAreaInfo.IsHD = !((string)values[i]).Contains("jpg:1280x960");
                        break;

                    case "c.1.zoom.limit.min":       //取得Zoom的移动范围
                        // The cast relies on the value being a boxed int, as requested through
                        // infoTypes.
                        movableAreaInfo.ZoomMin = (int)values[i];
                        break;
                    case "c.1.zoom.limit.max":
                        movableAreaInfo.ZoomMax = (int)values[i];
                        break;
                    case "c.1.pan.limit.min":        //取得Pan的移动范围
                        movableAreaInfo.PanMin = (int)values[i];
                        break;
                    case "c.1.pan.limit.max":
                        movableAreaInfo.PanMax = (int)values[i];
                        break;
                    case "c.1.tilt.limit.min":       //取得Tilt的移动范围
                        // Clamped to -9000..9000, so a reported 12000 becomes 9000 and -10000
                        // becomes -9000; TiltMax gets the same clamp.
                        movableAreaInfo.TiltMin = Math.Max(Math.Min((int)values[i], 9000), -9000);                                 //上下角度只取到-90°到90°之间
                        break;
                    case "c.1.tilt.limit.max":
                        movableAreaInfo.TiltMax = Math.Max(Math.Min((int)values[i], 9000), -9000);                                 //上下角度只取到-90°到90°之间
                        break;

                    case "c.1.panorama.1.view":      //全景图的局部区域
                        // A view in angle units whose Top is the upper tilt and whose Top - Height
                        // is the lower one; the tilt checks in the Set methods read it that way.
                        panoramaRect = (Rect)values[i];
                        break;
                    case "c.1.panorama.1.image":     //全景图的全部区域
                        // Splits on both ":" and "x" and drops empty pieces, so "640x480" gives
                        // {"640", "480"} and Size(640, 480).
                        string[] sizes = ((string)values[i]).Split(new string[] { ":", "x" }, StringSplitOptions.RemoveEmptyEntries);
                        if (sizes.Length >= 2 && sizes[0] != null && sizes[1] != null)
                        {
                            panoramaSize = new Size(int.Parse(sizes[0]), int.Parse(sizes[1]));
                        }
                        break;
                }
            }

            // A partly filled info is still sent, because SetMovableAreaInfo merges only the
            // fields that are set.
            if (!movableAreaInfo.IsEmpty && this.MovableAreaInfoUpdated != null)
            {
                // Limits are dispatched before the panorama view, so when
                // SetImageCtrlMarginAndSize receives the new view, the merged limits and clip
                // rectangles are already in place.
                this.Dispatcher.Invoke(this.MovableAreaInfoUpdated, new object[] { movableAreaInfo });
            }

            // Sent when either part is known; an empty part still overwrites the stored one in
            // SetImageCtrlMarginAndSize.
            if (!panoramaRect.IsEmpty || !panoramaSize.IsEmpty)
            {
                if (this.PanoramaInfoUpdated != null)
                {
                    this.Dispatcher.Invoke(this.PanoramaInfoUpdated, new object[] { panoramaRect, panoramaSize });
                }
            }
        }

        /// <summary>
        /// 设置可移动信息
        /// </summary>
        /// <param name="info">可移动范围信息类</param>
        protected virtual void SetMovableAreaInfo(MovableAreaInfo info)
        {
            // Merges field by field. A field still at int.MinValue in the incoming info leaves the
            // stored value alone: with PanMin 100 stored, an incoming unset PanMin keeps 100,
            // while an incoming -17000 replaces it.
            movableAreaInfo.PanMin = info.PanMin == int.MinValue ? movableAreaInfo.PanMin : info.PanMin;
            movableAreaInfo.PanMax = info.PanMax == int.MinValue ? movableAreaInfo.PanMax : info.PanMax;
            movableAreaInfo.TiltMin = info.TiltMin == int.MinValue ? movableAreaInfo.TiltMin : info.TiltMin;
            movableAreaInfo.TiltMax = info.TiltMax == int.MinValue ? movableAreaInfo.TiltMax : info.TiltMax;
            movableAreaInfo.ZoomMin = info.ZoomMin == int.MinValue ? movableAreaInfo.ZoomMin : info.ZoomMin;
            movableAreaInfo.ZoomMax = info.ZoomMax == int.MinValue ? movableAreaInfo.ZoomMax : info.ZoomMax;
            // A null IsHD likewise keeps the stored value.
            movableAreaInfo.IsHD = info.IsHD == null ? movableAreaInfo.IsHD : info.IsHD;
        }

        /// <summary>
        /// 设置全景图的可视范围信息
        /// </summary>
        /// <param name="info">全景图的可视范围信息</param>
        protected virtual void SetVisibleAreaInfo(VisibleAreaInfo info)
        {
            // Replaces the stored info with the object returned by info.Clone(); this class only
            // stores it.
            this.visibleAreaInfo = (VisibleAreaInfo)info.Clone();
        }

        #region 取得全景图
        /// <summary>
        /// 创建控件
        /// </summary>
        private void CreateChildControls()
        {
            //创建横向基线控件
            this.Control_Border_BaseLineH = new Border();
            // Centred vertically, one line high and stretched across by default, this border forms
            // the horizontal arm of the cross shown when no picture is displayed.
            this.Control_Border_BaseLineH.VerticalAlignment = VerticalAlignment.Center;
            this.Control_Border_BaseLineH.Height = BASE_LINE_THICKNESS;
            this.Control_Border_BaseLineH.BorderThickness = new Thickness(BASE_LINE_THICKNESS);
            this.Control_Border_BaseLineH.BorderBrush = new SolidColorBrush(BASE_LINE_COLOR);
            //创建纵向基线控件
            this.Control_Border_BaseLineV = new Border();
            // The vertical arm of the cross, centred horizontally and one line wide.
            this.Control_Border_BaseLineV.HorizontalAlignment = HorizontalAlignment.Center;
            this.Control_Border_BaseLineV.Width = BASE_LINE_THICKNESS;
            this.Control_Border_BaseLineV.BorderThickness = new Thickness(BASE_LINE_THICKNESS);
            this.Control_Border_BaseLineV.BorderBrush = new SolidColorBrush(BASE_LINE_COLOR);
            //创建全景图控件
            this.Control_Image_ImageCtrl = new System.Windows.Controls.Image();
            // Anchored at the top-left, so the margin set in SetImageCtrlMarginAndSize moves it
            // from that corner.
            this.Control_Image_ImageCtrl.HorizontalAlignment = HorizontalAlignment.Left;
            this.Control_Image_ImageCtrl.VerticalAlignment = VerticalAlignment.Top;
            this.Control_Image_ImageCtrl.Margin = new Thickness(0);
            // Sized from the control at initialization; Stretch.Fill then scales the picture to
            // this box without keeping its aspect ratio.
            this.Control_Image_ImageCtrl.Width = this.Width;
            this.Control_Image_ImageCtrl.Height = this.Height;
            this.Control_Image_ImageCtrl.Stretch = Stretch.Fill;
            // panoramaBmp is still null here unless a picture was set earlier.
            this.Control_Image_ImageCtrl.Source = this.panoramaBmp;
            //创建裁剪控件
            this.Control_Grid_ClipCtrl = new Grid();
            this.Control_Grid_ClipCtrl.Width = this.Width;
            this.Control_Grid_ClipCtrl.Height = this.Height;
            this.Control_Grid_ClipCtrl.Background = new SolidColorBrush(BACKGROUND_COLOR);
            // ClipToBounds keeps a picture larger than the grid from drawing outside it; the Clip
            // geometry set later narrows the area further.
            this.Control_Grid_ClipCtrl.ClipToBounds = true;
        }

        /// <summary>
        /// 设置裁剪控件的范围
        /// </summary>
        /// <param name="disused">移动范围信息</param>
        protected virtual void SetClipCtrlRect(MovableAreaInfo disused)
        {
            // Bound after SetMovableAreaInfo on the same delegate, so the stored limits are
            // already merged when this runs. It reads the field, ignores its parameter, and does
            // nothing until all seven values are known.
            if (!movableAreaInfo.IsFill)        //发送信息为0的场合
            {
                return;

            }
            //更新裁剪的角度区域
            VisibleAreaInfo info = movableAreaInfo.VisibleArea;
            // Angle rectangle with the upper tilt edge as Top; in the earlier example it has Left
            // -20000 and Top 11250. The Rect constructor throws if Width or Height is negative.
            this.clipDegreeRect = new Rect(info.Left, info.Top, info.Width, info.Height);
            // The pixel clip covers the whole control from its top-left corner.
            this.clipCtrlRect = new Rect(0, 0, this.Width, this.Height);
            // Because the rect is as wide as the control, this centring leaves x at 0.
            this.clipCtrlRect.Location = new Point((this.Width - clipCtrlRect.Width) / 2, 0);
            //更新裁剪控件的区域范围
            if (this.Control_Grid_ClipCtrl != null)
            {
                // Clips the grid to the pixel rectangle once the child controls exist.
                this.Control_Grid_ClipCtrl.Clip = new RectangleGeometry(this.clipCtrlRect);
            }
            // Re-runs the layout with the view and size stored earlier, since they may have
            // arrived before the limits were complete.
            this.SetImageCtrlMarginAndSize(this.panoramaRect, this.panoramaSize);
        }

        /// <summary>
        /// 设置全景图控件的起始点坐标和大小
        /// </summary>
        /// <param name="panoramaView">全景图局部区域</param>
        /// <param name="panoramaImage">全景图大小</param>
        protected virtual void SetImageCtrlMarginAndSize(Rect panoramaView, Size panoramaImage)
        {
            // Stored before any early return, so SetClipCtrlRect and SetPanoramaImage can use the
            // latest values later.
            this.panoramaRect = panoramaView;
            this.panoramaSize = panoramaImage;

            // The tilt check runs only when both the view and all limits are known.
            if (!panoramaView.IsEmpty && movableAreaInfo.IsFill)
            {
                //当上角度的最小值和最大值不包含在摄像机的水平角度可视信息时，只想设置全景可视区域范围, 即清空数据
                if (!(panoramaView.Top - panoramaView.Height <= movableAreaInfo.TiltMin && movableAreaInfo.TiltMin <= panoramaView.Top &&
                    panoramaView.Top - panoramaView.Height <= movableAreaInfo.TiltMax && movableAreaInfo.TiltMax <= panoramaView.Top))
                {
                    // Both TiltMin and TiltMax must lie between Top - Height and Top of the view.
                    // With Top 0 and Height 9000 the allowed range is -9000..0, so a TiltMax of
                    // 1000 clears the picture and stops here.
                    ClearImageControl();
                    return;
                }
            }

            // Nothing below runs until all limits are known.
            if (!movableAreaInfo.IsFill)
            {
                return;
            }
            // Cropping and resizing need both the view and the full picture size.
            if (!this.panoramaRect.IsEmpty && !this.panoramaSize.IsEmpty)
            {
                // When the default video size setting reads CameraReal, only non-HD cameras are
                // handled, by narrowing the control and trimming the picture's sides; HD cameras
                // in this mode are left unchanged. Every other setting trims the picture's top and
                // bottom instead.
                if ((DefaultVideoSizeSet.DefaultVideoSizeType)DefaultVideoSizeSet.GetDefaultVideoSizeSet() == DefaultVideoSizeSet.DefaultVideoSizeType.CameraReal)
                {
                    if (movableAreaInfo.IsHD == false)
                    {
                        double panMin = movableAreaInfo.PanMin - movableAreaInfo.ZoomMax / 2;
                        // ZoomMax / 2 is integer division before conversion to double. Example:
                        // PanMin -17000 and ZoomMax 6000 give panMin -20000. A view Left of -22000
                        // gives (-22000 + 20000) / -20000 = 0.1, so with an orginalWidth of 400 the
                        // width becomes 400 - 40 = 360 on every update. Dividing by a negative
                        // panMin flips the sign.
                        this.Width = orginalWidth - (int)(orginalWidth * (panoramaView.Left - panMin) / panMin);
                        // For a positive width, rounds an odd value up to the next even one, so
                        // 361 becomes 362.
                        this.Width += (int)this.Width % 2;
                        // The clip rect follows the new width; as before, the centring leaves x at
                        // 0.
                        this.clipCtrlRect = new Rect(0, 0, this.Width, this.Height);
                        this.clipCtrlRect.Location = new Point((this.Width - clipCtrlRect.Width) / 2, 0);
                        // The image and the clip grid take the same new width, so the picture
                        // fills the narrowed area.
                        Control_Image_ImageCtrl.Width = this.Width;
                        Control_Grid_ClipCtrl.Width = this.Width;
                        Control_Grid_ClipCtrl.Clip = new RectangleGeometry(this.clipCtrlRect);
                        // isSizeCut is set before cropping, so the crop is applied at most once per picture.
                        // SetPanoramaImage clears the flag when a new picture arrives.
                        if (this.panoramaBmp != null && !this.isSizeCut)
                        {
                            this.isSizeCut = true;
                            // Half of the width ratio is trimmed from each side: the ratio 0.1
                            // from the example above gives 0.05.
                            double percent = (panoramaView.Left - panMin) / panMin / 2;

                            // With a negative panMin, a view Left greater than panMin gives a
                            // negative ratio, which is clamped to 0 so nothing is trimmed.
                            if (percent < 0)
                                percent = 0;
                            BitmapImage convertedBitmap = new BitmapImage();
                            convertedBitmap.BeginInit();
                            // Decodes again from the bytes of the current picture's memory stream,
                            // which requires panoramaBmp to be a BitmapImage built on a
                            // MemoryStream, as SetPanoramaImage makes it.
                            convertedBitmap.StreamSource = new MemoryStream((((BitmapImage)this.panoramaBmp).StreamSource as MemoryStream).ToArray());
                            // With a 1000-pixel-wide picture and a ratio of 0.05, the source
                            // starts at x 50 and is 900 pixels wide, cutting 50 from each side at
                            // full height.
                            convertedBitmap.SourceRect =
                                new Int32Rect((int)(this.panoramaBmp.PixelWidth * percent), 0,
                                    this.panoramaBmp.PixelWidth - (int)(this.panoramaBmp.PixelWidth * percent * 2), this.panoramaBmp.PixelHeight);
                            convertedBitmap.EndInit();
                            // The cropped picture replaces panoramaBmp, so any further crop would
                            // start from it; isSizeCut stops that until a new picture arrives.
                            this.panoramaBmp = convertedBitmap;
                            Control_Image_ImageCtrl.Source = this.panoramaBmp;
                        }
                    }
                }
                else if (this.panoramaBmp != null && !this.isSizeCut)
                {
                    // The same once-per-picture guard as in the CameraReal branch.
                    this.isSizeCut = true;
                    int min = 0;
                    int max = this.panoramaBmp.PixelHeight;
                    // Upper edge of the reachable area: TiltMax plus three eighths of ZoomMax in
                    // integer arithmetic, so TiltMax 0 with ZoomMax 6000 gives 2250.
                    double tiltMax = movableAreaInfo.TiltMax + movableAreaInfo.ZoomMax * 3 / 8;
                    // Height of the reachable area in tilt units: TiltMax 0, TiltMin -9000 and
                    // ZoomMax 6000 give 9000 + 4500 = 13500.
                    int height = Math.Abs(movableAreaInfo.TiltMax - movableAreaInfo.TiltMin + movableAreaInfo.ZoomMax * 3 / 4);
                    // Rows above the reachable area are cut when the view's Top is higher: view
                    // Top 9000, Height 18000 and a 360-pixel picture give round(360 * 6750 /
                    // 18000) = 135 rows.
                    if (panoramaView.Top - tiltMax > 0)
                    {
                        min = (int)Math.Round(panoramaBmp.PixelHeight * ((panoramaView.Top - tiltMax) / panoramaView.Height));
                    }
                    // Height to keep when the view is taller than the reachable area: (18000 -
                    // 13500) / 18000 of 360 is 90, which leaves 270.
                    if (panoramaView.Height - height > 0)
                    {
                        max = panoramaBmp.PixelHeight - (int)Math.Round(panoramaBmp.PixelHeight * ((panoramaView.Height - height) / panoramaView.Height));
                    }
                    // Caps the kept height so the rectangle ends inside the picture; in the
                    // example 360 - 135 = 225 is less than 270, so rows 135 to 359 are kept.
                    max = Math.Min(panoramaBmp.PixelHeight - min, max);
                    BitmapImage convertedBitmap = new BitmapImage();
                    convertedBitmap.BeginInit();
                    convertedBitmap.StreamSource = new MemoryStream((((BitmapImage)this.panoramaBmp).StreamSource as MemoryStream).ToArray());
                    // max is used as the height of the source rectangle, not as an end row.
                    convertedBitmap.SourceRect = new Int32Rect(0, min, this.panoramaBmp.PixelWidth, max);
                    convertedBitmap.EndInit();
                    this.panoramaBmp = convertedBitmap;
                    Control_Image_ImageCtrl.Source = this.panoramaBmp;
                }
            }
            // Skipped before initialization, when the child controls do not exist yet.
            if (this.Control_Border_BaseLineH != null && this.Control_Border_BaseLineV != null && this.Control_Image_ImageCtrl != null)
            {
                //不存在摄像机全景图信息时，需要显示基线图
                if (this.Control_Image_ImageCtrl.Source != null)
                {
                    // A picture is present, so the cross is hidden.
                    this.Control_Border_BaseLineH.Visibility = this.Control_Border_BaseLineV.Visibility = Visibility.Hidden;
                }
                else
                {
                    // With no picture, the empty image is placed over the pixel clip rectangle and
                    // the cross is shown.
                    this.Control_Image_ImageCtrl.Margin = new Thickness(this.clipCtrlRect.Left, this.clipCtrlRect.Top, this.Control_Image_ImageCtrl.Margin.Right, this.Control_Image_ImageCtrl.Margin.Bottom);
                    this.Control_Image_ImageCtrl.Width = this.clipCtrlRect.Width;
                    this.Control_Image_ImageCtrl.Height = this.clipCtrlRect.Height;
                    this.Control_Border_BaseLineH.Visibility = this.Control_Border_BaseLineV.Visibility = Visibility.Visible;
                }
                // The image control is made visible in both cases, which reverses the hiding done
                // in SetPanoramaImage when the view or angle clip was missing.
                this.Control_Image_ImageCtrl.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 设置全景图
        /// </summary>
        /// <param name="panoramaImageData">全景图局部数据</param>
        protected virtual void SetPanoramaImage(byte[] panoramaImageData)
        {
            // The same tilt check as in SetImageCtrlMarginAndSize, made against the stored view;
            // when the limits fall outside it, the new picture is dropped and the display cleared.
            if (!panoramaRect.IsEmpty && movableAreaInfo.IsFill)
            {
                //当上角度的最小值和最大值不包含在摄像机的水平角度可视信息时，只想设置全景可视区域范围, 即清空数据
                if (!(panoramaRect.Top - panoramaRect.Height <= movableAreaInfo.TiltMin && movableAreaInfo.TiltMin <= panoramaRect.Top &&
                    panoramaRect.Top - panoramaRect.Height <= movableAreaInfo.TiltMax && movableAreaInfo.TiltMax <= panoramaRect.Top))
                {
                    ClearImageControl();
                    return;
                }
            }
            //清空上次的数据
            this.panoramaBmp = null;
            // Clearing the flag lets the new picture be cropped once, either below or later in
            // SetImageCtrlMarginAndSize.
            this.isSizeCut = false;
            //不为空的场合设置全景图
            if (panoramaImageData != null)
            {
                // The whole byte array becomes the decoder's stream; a crop below decodes the same
                // bytes again through a new stream.
                BitmapImage bmpimg = new BitmapImage();
                bmpimg.BeginInit();
                bmpimg.StreamSource = new MemoryStream(panoramaImageData);
                bmpimg.EndInit();

                //查看区域不为空时取得水平角度的可视范围信息
                if (!panoramaRect.IsEmpty && movableAreaInfo.IsFill && !isSizeCut)
                {
                    // Set even for an HD camera in CameraReal mode, where nothing is cropped, so
                    // SetImageCtrlMarginAndSize will not crop that picture either.
                    isSizeCut = true;
                    if ((DefaultVideoSizeSet.DefaultVideoSizeType)DefaultVideoSizeSet.GetDefaultVideoSizeSet() == DefaultVideoSizeSet.DefaultVideoSizeType.CameraReal)
                    {
                        if (movableAreaInfo.IsHD == false)
                        {
                            // The same widened pan minimum and trim ratio as in
                            // SetImageCtrlMarginAndSize, using the stored view instead of a passed
                            // one.
                            double panMin = movableAreaInfo.PanMin - movableAreaInfo.ZoomMax / 2;
                            double percent = (panoramaRect.Left - panMin) / panMin / 2;

                            if (percent < 0)
                                percent = 0;

                            BitmapImage bmpimgSmall = new BitmapImage();
                            bmpimgSmall.BeginInit();
                            bmpimgSmall.StreamSource = new MemoryStream(panoramaImageData);
                            // Trims the same share from both sides at full height.
                            bmpimgSmall.SourceRect =
                                new Int32Rect((int)(bmpimg.PixelWidth * percent), 0,
                                    bmpimg.PixelWidth - (int)(bmpimg.PixelWidth * percent * 2), bmpimg.PixelHeight);
                            bmpimgSmall.EndInit();
                            // The cropped clone replaces the full picture.
                            bmpimg = bmpimgSmall.Clone();
                        }
                    }
                    else
                    {
                        // The same vertical crop as in SetImageCtrlMarginAndSize, computed on the
                        // stored view and the freshly decoded picture.
                        int min = 0;
                        int max = bmpimg.PixelHeight;
                        double tiltMax = movableAreaInfo.TiltMax + movableAreaInfo.ZoomMax * 3 / 8;
                        int height = Math.Abs(movableAreaInfo.TiltMax - movableAreaInfo.TiltMin + movableAreaInfo.ZoomMax * 3 / 4);
                        if (panoramaRect.Top - tiltMax > 0)
                        {
                            min = (int)Math.Round(bmpimg.PixelHeight * ((panoramaRect.Top - tiltMax) / panoramaRect.Height));
                        }
                        if (panoramaRect.Height - height > 0)
                        {
                            max = bmpimg.PixelHeight - (int)Math.Round(bmpimg.PixelHeight * ((panoramaRect.Height - height) / panoramaRect.Height));
                        }
                        // Keeps the rectangle inside the picture.
                        max = Math.Min(bmpimg.PixelHeight - min, max);
                        BitmapImage bmpimgSmall = new BitmapImage();
                        bmpimgSmall.BeginInit();
                        bmpimgSmall.StreamSource = new MemoryStream(panoramaImageData);
                        bmpimgSmall.SourceRect = new Int32Rect(0, min, bmpimg.PixelWidth, max);
                        bmpimgSmall.EndInit();
                        bmpimg = bmpimgSmall.Clone();
                    }
                }
                // Stored whether or not it was cropped; a null array leaves panoramaBmp null.
                this.panoramaBmp = bmpimg;
            }
            if (this.Control_Border_BaseLineH != null && this.Control_Border_BaseLineV != null && this.Control_Image_ImageCtrl != null)
            {
                //不存在摄像机全景图信息时，需要显示基线图
                if (this.panoramaBmp == null)
                {
                    // No picture: show the cross and an empty image.
                    this.Control_Border_BaseLineH.Visibility = this.Control_Border_BaseLineV.Visibility = Visibility.Visible;
                    this.Control_Image_ImageCtrl.Source = null;
                    this.Control_Image_ImageCtrl.Visibility = Visibility.Visible;
                }
                else
                {
                    // The picture is shown only when the view is known and SetClipCtrlRect has set
                    // the angle clip. Otherwise the cross is shown, and the picture is kept as
                    // Source but hidden until a later SetImageCtrlMarginAndSize call reaches its
                    // visibility step.
                    if (!this.panoramaRect.IsEmpty && !this.clipDegreeRect.IsEmpty)
                    {
                        this.Control_Border_BaseLineH.Visibility = this.Control_Border_BaseLineV.Visibility = Visibility.Hidden;
                        this.Control_Image_ImageCtrl.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.Control_Border_BaseLineH.Visibility = this.Control_Border_BaseLineV.Visibility = Visibility.Visible;
                        this.Control_Image_ImageCtrl.Visibility = Visibility.Hidden;
                    }
                    // Source is assigned in both cases.
                    this.Control_Image_ImageCtrl.Source = this.panoramaBmp;
                }
            }
        }

        /// <summary>
        /// 清空图片显示控件
        /// </summary>
        private void ClearImageControl()
        {
            // Used when the tilt limits fall outside the panorama view. Only the controls change;
            // panoramaBmp and the stored rectangles stay as they are.
            if (this.Control_Border_BaseLineH != null && this.Control_Border_BaseLineV != null && this.Control_Image_ImageCtrl != null)
            {
                this.Control_Border_BaseLineH.Visibility = this.Control_Border_BaseLineV.Visibility = Visibility.Visible;
                this.Control_Image_ImageCtrl.Source = null;
                this.Control_Image_ImageCtrl.Visibility = Visibility.Visible;
            }
        }
        #endregion

        /// <summary>
        /// 角度区域坐标转换成控件坐标
        /// </summary>
        /// <returns>控件坐标区域</returns>
        public virtual Rect DegreeToCtrl(Rect degreeRect)
        {
            //控件坐标和角度坐标的比值
            double rateWidth = this.clipCtrlRect.Width / this.clipDegreeRect.Width;
            // Pixels per angle unit in each direction; both clip rectangles must have been set by
            // SetClipCtrlRect, otherwise the ratios come from empty rectangles.
            double rateHeight = this.clipCtrlRect.Height / this.clipDegreeRect.Height;

            // The left edge grows to the right in both systems, so it is a plain offset and scale.
            double ctrlLeft = this.clipCtrlRect.Left + (degreeRect.Left - this.clipDegreeRect.Left) * rateWidth;
            // Angle Top grows upward while pixel y grows downward, hence the negation. Take a 400
            // by 200 pixel clip and an angle clip with Left -20000, Top 11250, Width 40000 and
            // Height 22500: an angle Top of 0 maps to y 100.
            double ctrlTop = -(this.clipCtrlRect.Top + (degreeRect.Top - this.clipDegreeRect.Top) * rateHeight);

            double ctrlRight = this.clipCtrlRect.Left + (degreeRect.Left + degreeRect.Width - this.clipDegreeRect.Left) * rateWidth;
            // The lower edge in angles is Top - Height. In the same example, an angle rect with
            // Left -10000, Top 0, Width 20000 and Height 11250 becomes pixel Rect(100, 100, 200,
            // 100).
            double ctrlBottom = -(this.clipCtrlRect.Top + (degreeRect.Top - degreeRect.Height - this.clipDegreeRect.Top) * rateHeight);

            return new Rect(ctrlLeft, ctrlTop, ctrlRight - ctrlLeft, ctrlBottom - ctrlTop);
        }

        /// <summary>
        /// 角度区域大小转换成控件大小
        /// </summary>
        /// <param name="degreeSize">控件坐标区域大小</param>
        /// <returns>角度坐标区域大小</returns>
        public virtual Size DegreeToCtrl(Size degreeSize)
        {
            //控件坐标和角度坐标的比值
            double rateWidth = this.clipCtrlRect.Width / this.clipDegreeRect.Width;
            // Scales by the same ratios with no offset or flip: in the example above, 20000 by
            // 11250 angle units becomes 200 by 100 pixels.
            double rateHeight = this.clipCtrlRect.Height / this.clipDegreeRect.Height;

            return new Size(degreeSize.Width * rateWidth, degreeSize.Height * rateHeight);
        }

        /// <summary>
        /// 控件坐标区域转换成角度坐标区域
        /// </summary>
        /// <param name="ctrlRect">控件坐标区域</param>
        /// <returns>角度坐标区域</returns>
        public virtual Rect CtrlToDegree(Rect ctrlRect)
        {
            //控件坐标和角度坐标的比值
            double rateWidth = clipDegreeRect.Width / clipCtrlRect.Width;
            // Inverse ratios, in angle units per pixel.
            double rateHeight = clipDegreeRect.Height / clipCtrlRect.Height;

            // Results are rounded to whole angle units.
            int degreeLeft = (int)Math.Round(clipDegreeRect.Left + (ctrlRect.Left - clipCtrlRect.Left) * rateWidth);
            // Downward pixel y becomes an upward angle Top: in the example, pixel Rect(100, 100,
            // 200, 100) gives Top 11250 - 100 * 112.5 = 0.
            int degreeTop = (int)Math.Round(clipDegreeRect.Top - (ctrlRect.Top + clipCtrlRect.Top) * rateHeight);

            int degreeRight = (int)Math.Round(clipDegreeRect.Left + (ctrlRect.Right - clipCtrlRect.Left) * rateWidth);
            int degreeBottom = (int)Math.Round(clipDegreeRect.Top - (ctrlRect.Bottom + clipCtrlRect.Top) * rateHeight);

            // Height is Top minus Bottom because the angle Top is the larger value; the example
            // gives Rect(-10000, 0, 20000, 11250), the inverse of DegreeToCtrl.
            return new Rect(degreeLeft, degreeTop, degreeRight - degreeLeft, degreeTop - degreeBottom);
        }
    }
}
