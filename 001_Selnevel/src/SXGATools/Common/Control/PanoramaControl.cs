/*
 * Shows a camera's panorama image inside a clipped area, converting between camera angle units and
 * control pixels. Network callbacks (AdminGetCompleted, GetPanoramaImageCompleted and
 * GetPanoramaImageExcept, CameraInformationCompleted) parse their results and raise the delegate
 * chains wired in the constructor on the UI thread with Dispatcher.Invoke. Those handlers merge
 * the pan, tilt and zoom limits into movableAreaInfo, keep the visible area, the panorama view and
 * size, and the bitmap. Only once all six limits are known does SetClipCtrlRect fix
 * clipDegreeRect. SetImageCtrlMarginAndSize then places the image with DegreeToCtrl. Child
 * controls are built on Initialized from the control's Width and Height properties.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.IO;
using Selnevel.SXGATools.Common.NetWork.WVHttp;
using Selnevel.SXGATools.Common.NetWork.AdminSet;
using Selnevel.SXGATools.Common.Tools;

namespace Selnevel.SXGATools.Common.Control
{
    public class PanoramaControl : UserControl
    {
        public delegate void UpdateVisibleAreaInfoCompleted(VisibleAreaInfo info);
        public UpdateVisibleAreaInfoCompleted VisibleAreaInfoUpdated;

        public delegate void UpdatePanoramaImageCompleted(byte[] panoramaImageData);
        public UpdatePanoramaImageCompleted PanoramaImageUpdated;

        protected delegate void UpdateMovableAreaInfoCompleted(MovableAreaInfo info);
        protected UpdateMovableAreaInfoCompleted MovableAreaInfoUpdated;

        public delegate void UpdatePanoramaInfoCompleted(Rect panoramaView, Size panoramaImage);
        public UpdatePanoramaInfoCompleted PanoramaInfoUpdated;

        /// <summary>
        /// Uses int.MinValue to mark a limit that has not been received yet, so results that arrive
        /// in parts can be merged.
        /// </summary>
        protected class MovableAreaInfo : ICloneable
        {
            public int PanMin = int.MinValue;
            public int PanMax = int.MinValue;
            public int TiltMin = int.MinValue;
            public int TiltMax = int.MinValue;
            public int ZoomMin = int.MinValue;
            public int ZoomMax = int.MinValue;

            public VisibleAreaInfo VisibleArea
            {
                get 
                {
                    VisibleAreaInfo info = new VisibleAreaInfo();
                    // Widens the pan range by half of ZoomMax on each side and the tilt range by
                    // three eighths of it, with integer division rounded up. For example, PanMin
                    // -17000, PanMax 17000 and ZoomMax 6000 give Left -20000 and Right 20000;
                    // TiltMin -3000 and TiltMax 1000 give Top 3250 and Bottom -5250.
                    info.Left = PanMin - (ZoomMax + 1) / 2;
                    info.Right = PanMax + (ZoomMax + 1) / 2;
                    info.Top = TiltMax + (ZoomMax * 3 + 7) / 8;
                    info.Bottom = TiltMin - (ZoomMax * 3 + 7) / 8;
                    info.Tele = ZoomMin;
                    info.Wide = ZoomMax;
                    return info;
                }
            }

            public object Clone()
            {
                MovableAreaInfo info = new MovableAreaInfo();
                info.PanMin = this.PanMin;
                info.PanMax = this.PanMax;
                info.TiltMin = this.TiltMin;
                info.TiltMax = this.TiltMax;
                info.ZoomMin = this.ZoomMin;
                info.ZoomMax = this.ZoomMax;
                return info;
            }

            // 判断是否填充完全
            public bool IsFill
            {
                get
                {
                    // True only when every one of the six limits has been received;
                    // SetClipCtrlRect and SetImageCtrlMarginAndSize do nothing until then.
                    return !(this.PanMin == int.MinValue || this.PanMax == int.MinValue || this.TiltMin == int.MinValue
                        || this.TiltMax == int.MinValue || this.ZoomMin == int.MinValue || this.ZoomMax == int.MinValue);
                }
            }

            // 当前可移动区域角度信息是否为空
            public bool IsEmpty
            {
                get
                {
                    // True only when none of the limits has arrived; a partly filled object is
                    // neither empty nor filled.
                    return this.PanMin == int.MinValue && this.PanMax == int.MinValue && this.TiltMin == int.MinValue
                        && this.TiltMax == int.MinValue && this.ZoomMin == int.MinValue && this.ZoomMax == int.MinValue;
                }
            }
        }

        protected static readonly Color BACKGROUND_COLOR = Color.FromArgb(255, 50, 50, 50);
        protected static readonly Color BASE_LINE_COLOR = Color.FromArgb(255, 94, 94, 94);

        protected MovableAreaInfo movableAreaInfo = new MovableAreaInfo();
        protected VisibleAreaInfo visibleAreaInfo = new VisibleAreaInfo();

        /// <summary>
        /// infoParameters and infoTypes are parallel arrays. The result of
        /// GetLastCameraInformationArray is read by the same index, and CameraInformationCompleted
        /// switches on infoParameters[i], so any reorder must be made in both.
        /// </summary>
        protected static string[] infoParameters = new string[]
            {
                "c.1.zoom.limit.min",   "c.1.zoom.limit.max",   // Zoom min,max值
                "c.1.pan.limit.min",    "c.1.pan.limit.max",    // Pan min,max值
                "c.1.tilt.limit.min",   "c.1.tilt.limit.max",   // Tilt min,max值
                "c.1.panorama.1.view",                          // 全景图显示角度(left,top,right,bottom)
                "c.1.panorama.1.image",                         // 全景图显示大小(width,height)
            };

        protected static Type[] infoTypes = new Type[]
            {
                typeof(int), typeof(int),
                typeof(int), typeof(int),
                typeof(int), typeof(int),
                typeof(Rect), typeof(string)
            };

        protected BitmapSource panoramaBmp;

        protected const double BASE_LINE_THICKNESS = 1.0;
        protected Image Control_Image_ImageCtrl;
        protected Grid Control_Grid_ClipCtrl;

        protected Border Control_Border_BaseLineH;
        protected Border Control_Border_BaseLineV;

        protected Rect panoramaRect = Rect.Empty;
        protected Size panoramaSize = Size.Empty;

        protected Rect clipDegreeRect = Rect.Empty;
        protected Rect clipCtrlRect = Rect.Empty;

        public PanoramaControl()
        {
            // The handlers are attached when the control is built, so the child controls exist
            // before any data arrives on the UI thread.
            this.Initialized += new EventHandler(UserControl_Initialized);

            PanoramaImageUpdated += SetPanoramaImage;      // ImageCtrl大小及Margin属性设定

            // Multicast delegates run in the order they were added, so the limits are merged into
            // movableAreaInfo before SetClipCtrlRect reads them; swapping these two lines would
            // clip with stale limits.
            MovableAreaInfoUpdated += SetMovableAreaInfo;  // MovableAreaInfo属性赋值
            MovableAreaInfoUpdated += SetClipCtrlRect;     // 当前显示区域 裁剪ctrl

            PanoramaInfoUpdated += SetImageCtrlMarginAndSize; // 当前全景图角度、原图宽高信息

            VisibleAreaInfoUpdated += SetVisibleAreaInfo;     // 当前显示区域角度信息
        }

        protected virtual void UserControl_Initialized(object sender, EventArgs e)
        {
            // 当前显示区域裁剪信息
            clipDegreeRect = Rect.Empty;
            // Built from the Width and Height properties rather than the rendered size;
            // SetClipCtrlRect replaces it later.
            clipCtrlRect = new Rect(0, 0, this.Width, this.Height);

            // 性质子控件
            CreateChildControls();

            // 添加原点基准线
            Control_Grid_ClipCtrl.Children.Add(this.Control_Border_BaseLineH);
            // Added before the image, so the image draws over them; SetPanoramaImage hides them
            // whenever a bitmap is loaded.
            Control_Grid_ClipCtrl.Children.Add(this.Control_Border_BaseLineV);

            // 添加图像显示ctrl
            Control_Grid_ClipCtrl.Children.Add(this.Control_Image_ImageCtrl);

            // 添加全景图ctrl
            if (this.Content == null || !(this.Content is Panel))
            {
                UIElement content = this.Content as UIElement;
                this.Content = new Grid();

                if (null != content)
                {
                    (this.Content as Grid).Children.Add(content);
                }
            }
            (this.Content as Panel).Children.Insert(0, Control_Grid_ClipCtrl);
        }

        /// <summary>
        /// Reads items and values as parallel arrays, skipping any empty values and unknown items.
        /// Angles are multiplied by 100 and truncated, so "12.345" becomes 1234. A parse failure
        /// leaves that field at its default but still counts as set. The handler runs only when at
        /// least one known item carried a value; a failure code returns with no change.
        /// </summary>
        public virtual void AdminGetCompleted(AdminSetManager.Code code, string[] items, string[] values)
        {
            if (code != AdminSetManager.Code.Success)
            {
                return;
            }

            VisibleAreaInfo curInfo = new VisibleAreaInfo();
            bool isSetValue = false;

            for (int i = 0; i < items.Length; i++)
            {
                if (string.IsNullOrEmpty(values[i]))
                {
                    continue;
                }

                switch (items[i])
                {
                    case "db20-0":
                        // Only the exact string "1" enables it.
                        curInfo.IsApply = values[i] == "1";
                        isSetValue = true;
                        break;
                    case "db21-0":
                        try { curInfo.Top = (int)(DoubleForVBAdminTools.Parse(values[i]) * 100); } catch { }
                        isSetValue = true;
                        break;
                    case "db22-0":
                        try { curInfo.Bottom = (int)(DoubleForVBAdminTools.Parse(values[i]) * 100); } catch { }
                        isSetValue = true;
                        break;
                    case "db23-0":
                        try { curInfo.Left = (int)(DoubleForVBAdminTools.Parse(values[i]) * 100); } catch { }
                        isSetValue = true;
                        break;
                    case "db24-0":
                        try { curInfo.Right = (int)(DoubleForVBAdminTools.Parse(values[i]) * 100); } catch { }
                        isSetValue = true;
                        break;
                    case "db25-0":
                        try { curInfo.Tele = (int)(DoubleForVBAdminTools.Parse(values[i]) * 100); } catch { }
                        isSetValue = true;
                        break;
                    case "db26-0":
                        try { curInfo.Wide = (int)(DoubleForVBAdminTools.Parse(values[i]) * 100); } catch { }
                        isSetValue = true;
                        break;
                    default:
                        continue;
                }
            }

            if (isSetValue && VisibleAreaInfoUpdated != null)
            {
                // Dispatcher.Invoke blocks the calling thread until the handlers finish on the UI
                // thread.
                this.Dispatcher.Invoke(new UpdateVisibleAreaInfoCompleted(VisibleAreaInfoUpdated), curInfo);
            }
        }

        public virtual void GetPanoramaImageCompleted(byte[] panoramaImageData)
        {
            if (PanoramaImageUpdated != null)
            {
                this.Dispatcher.Invoke(new UpdatePanoramaImageCompleted(PanoramaImageUpdated), panoramaImageData);
            }
        }

        /// <summary>
        /// Only an HTTP 404 is treated as "no panorama": it passes null on, which clears the image
        /// and shows the base lines. Any other error leaves the current image in place.
        /// </summary>
        public virtual void GetPanoramaImageExcept(Exception exception)
        {
            if (exception is WebException)
            {
                HttpWebResponse rsp = (exception as WebException).Response as HttpWebResponse;
                if (rsp != null && rsp.StatusCode == HttpStatusCode.NotFound && PanoramaImageUpdated != null)
                {
                    GetPanoramaImageCompleted(null);
                }
            }
        }

        public virtual void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            CameraInformation.CameraOperator[] curOperator;
            // setParam lines up with infoParameters by index, and a null entry means that value
            // was not obtained.
            object[] setParam = cameraInfo.GetLastCameraInformationArray(infoParameters, infoTypes, out curOperator);

            // 可移动范围值
            MovableAreaInfo mvInfo = new MovableAreaInfo();
            // These locals hide the fields of the same name; the fields change only through the
            // PanoramaInfoUpdated handler.
            Rect panoramaRect = Rect.Empty;
            Size panoramaSize = Size.Empty;

            for (int i = 0; i < setParam.Length; i++)
            {
                // 避免 panorama.image/view 两个值中，取不到值造成的无用刷新，这里仅判断获取值情况，角度位置接下来再属性赋值判断
                if (setParam[i] == null)
                {
                    continue;
                }

                switch (infoParameters[i])
                {
                    // 可移动范围值
                    case "c.1.zoom.limit.min":
                        mvInfo.ZoomMin = (int)setParam[i];
                        break;
                    case "c.1.zoom.limit.max":
                        mvInfo.ZoomMax = (int)setParam[i];
                        break;
                    case "c.1.pan.limit.min":
                        mvInfo.PanMin = (int)setParam[i];
                        break;
                    case "c.1.pan.limit.max":
                        mvInfo.PanMax = (int)setParam[i];
                        break;
                    case "c.1.tilt.limit.min":
                        mvInfo.TiltMin = (int)setParam[i];
                        break;
                    case "c.1.tilt.limit.max":
                        mvInfo.TiltMax = (int)setParam[i];
                        break;

                    // 全景图可显示区域
                    case "c.1.panorama.1.view":
                        panoramaRect = (Rect)setParam[i];
                        break;
                    case "c.1.panorama.1.image":
                        {
                            string size = (string)setParam[i];
                            // A value such as "1920x480" splits into "1920" and "480", which
                            // become Size(1920, 480). int.Parse throws FormatException on a
                            // non-numeric part, and the exception leaves this method.
                            string[] sizeArray = size.Split(new string[] { ":", "x" }, StringSplitOptions.RemoveEmptyEntries);

                            if (sizeArray.Length >= 2 && sizeArray[0] != null && sizeArray[1] != null)
                            {
                                panoramaSize = new Size(int.Parse(sizeArray[0]), int.Parse(sizeArray[1]));
                            }
                        }
                        break;
                    default:
                        break;
                }
            }

            // Limits that were not received stay at int.MinValue, and SetMovableAreaInfo keeps the
            // stored values for those.
            if (!mvInfo.IsEmpty && MovableAreaInfoUpdated != null)
            {
                this.Dispatcher.Invoke(new UpdateMovableAreaInfoCompleted(MovableAreaInfoUpdated), mvInfo);
            }
            // Raised when either value arrived; the handler overwrites both fields, so if only the
            // size came, the stored view becomes Rect.Empty.
            if ((!panoramaRect.IsEmpty || !panoramaSize.IsEmpty) && PanoramaInfoUpdated != null)
            {
                this.Dispatcher.Invoke(new UpdatePanoramaInfoCompleted(PanoramaInfoUpdated), panoramaRect, panoramaSize);
            }
        }

        /// <summary>
        /// Overwrites only the limits present in info, so limits that arrive across several
        /// responses build up here.
        /// </summary>
        protected virtual void SetMovableAreaInfo(MovableAreaInfo info)
        {
            movableAreaInfo.PanMin = (info.PanMin != int.MinValue) ? info.PanMin : movableAreaInfo.PanMin;
            movableAreaInfo.PanMax = (info.PanMax != int.MinValue) ? info.PanMax : movableAreaInfo.PanMax;
            movableAreaInfo.TiltMin = (info.TiltMin != int.MinValue) ? info.TiltMin : movableAreaInfo.TiltMin;
            movableAreaInfo.TiltMax = (info.TiltMax != int.MinValue) ? info.TiltMax : movableAreaInfo.TiltMax;
            movableAreaInfo.ZoomMin = (info.ZoomMin != int.MinValue) ? info.ZoomMin : movableAreaInfo.ZoomMin;
            movableAreaInfo.ZoomMax = (info.ZoomMax != int.MinValue) ? info.ZoomMax : movableAreaInfo.ZoomMax;
        }

        protected virtual void SetVisibleAreaInfo(VisibleAreaInfo info)
        {
            this.visibleAreaInfo = (VisibleAreaInfo)info.Clone();
        }

        private void CreateChildControls()
        {
            // 原点定位基准线
            this.Control_Border_BaseLineH = new Border
            {
                VerticalAlignment = VerticalAlignment.Center,
                Height = 1.0,
                BorderThickness = new Thickness(1.0),
                BorderBrush = new SolidColorBrush(BASE_LINE_COLOR),
            };
            this.Control_Border_BaseLineV = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Width = 1.0,
                BorderThickness = new Thickness(1.0),
                BorderBrush = new SolidColorBrush(BASE_LINE_COLOR),
            };

            // 全景图显示
            this.Control_Image_ImageCtrl = new Image
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0),
                Width = this.Width,
                Height = this.Height,
                Stretch = Stretch.Fill,
                Source = panoramaBmp,
            };

            // 裁剪显示区域
            this.Control_Grid_ClipCtrl = new Grid
            {
                Width = this.Width,
                Height = this.Height,
                Background = new SolidColorBrush(BACKGROUND_COLOR),
                ClipToBounds = true,
            };
        }

        /// <summary>
        /// The parameter is not read; the merged movableAreaInfo field is used instead. When the
        /// limits change, the angle-to-pixel mapping changes too, so the image is laid out again
        /// with the stored panorama view and size.
        /// </summary>
        protected virtual void SetClipCtrlRect(MovableAreaInfo disused)
        {
            if (!movableAreaInfo.IsFill)
            {
                return;
            }

            VisibleAreaInfo info = movableAreaInfo.VisibleArea;
            // clipDegreeRect holds the full visible angle area that the clip grid stands for;
            // DegreeToCtrl and CtrlToDegree scale against it.
            clipDegreeRect = new Rect(info.Left, info.Top, info.Width, info.Height);

            clipCtrlRect = new Rect(0, 0, this.Width, this.Height);
            clipCtrlRect.Location = new Point((this.Width - clipCtrlRect.Width) / 2, 0);

            if (Control_Grid_ClipCtrl != null)
            {
                Control_Grid_ClipCtrl.Clip = new RectangleGeometry(clipCtrlRect);
            }

            SetImageCtrlMarginAndSize(panoramaRect, panoramaSize);
        }

        protected virtual void SetImageCtrlMarginAndSize(Rect panoramaView, Size panoramaImage)
        {
            // Stored before the IsFill check so that a later SetClipCtrlRect can reuse them once
            // the limits are complete.
            panoramaRect = panoramaView;
            panoramaSize = panoramaImage;

            if (!movableAreaInfo.IsFill)
            {
                return;
            }

            // Without both a view and a size, the image fills the whole clip area.
            Rect imageCtrl = clipCtrlRect;
            if (!panoramaRect.IsEmpty && !panoramaSize.IsEmpty)
            {
                imageCtrl = DegreeToCtrl(panoramaRect);
            }

            if (Control_Image_ImageCtrl != null)
            {
                // Only the left and top margins move the image; the right and bottom margins keep
                // their current values.
                Control_Image_ImageCtrl.Margin = new Thickness(imageCtrl.Left, imageCtrl.Top, Control_Image_ImageCtrl.Margin.Right, Control_Image_ImageCtrl.Margin.Bottom);
                Control_Image_ImageCtrl.Width = imageCtrl.Width;
                Control_Image_ImageCtrl.Height = imageCtrl.Height;
            }
        }

        /// <summary>
        /// A null argument clears the image; the base lines are shown only while there is no
        /// bitmap.
        /// </summary>
        protected virtual void SetPanoramaImage(byte[] panoramaImageData)
        {
            // 清空当前Source
            this.panoramaBmp = null;

            if (panoramaImageData != null)
            {
                BitmapImage bmp = new BitmapImage();

                bmp.BeginInit();
                bmp.StreamSource = new MemoryStream(panoramaImageData);
                bmp.EndInit();

                this.panoramaBmp = bmp;
            }

            // 是否显示基准线
            Visibility visibility = (this.panoramaBmp == null) ? Visibility.Visible : Visibility.Hidden;
            Control_Border_BaseLineH.Visibility = Control_Border_BaseLineV.Visibility = visibility;

            if (Control_Image_ImageCtrl != null)
            {
                Control_Image_ImageCtrl.Source = this.panoramaBmp;
            }
        }

        /// <summary>
        /// Angle space has Y pointing up, with Top as the upper edge and Height reaching downward,
        /// while control space has Y pointing down. With clipDegreeRect (-20000, 3250, 40000, 8500)
        /// and a 400x85 clip, both ratios are 0.01. Then degreeRect (-17000, 1000, 34000, 4000)
        /// maps to (30, 22.5, 340, 40). The result only means something after SetClipCtrlRect has
        /// set clipDegreeRect.
        /// </summary>
        public virtual Rect DegreeToCtrl(Rect degreeRect)
        {
            double ratioX = clipCtrlRect.Width / clipDegreeRect.Width;
            double ratioY = clipCtrlRect.Height / clipDegreeRect.Height;

            // 取裁剪控件的左边位置
            double left = clipCtrlRect.Left + (degreeRect.Left - clipDegreeRect.Left) * ratioX;
            // 裁剪控件坐标系Y轴方向是反的，取反
            double top = -(clipCtrlRect.Top + (degreeRect.Top - clipDegreeRect.Top) * ratioY);

            // 取裁剪控件的右边位置
            double right = clipCtrlRect.Left + (degreeRect.Left + degreeRect.Width - clipDegreeRect.Left) * ratioX;
            // 裁剪控件坐标系Y轴方向是反的，取反
            double bottom = -(clipCtrlRect.Top + (degreeRect.Top - degreeRect.Height - clipDegreeRect.Top) * ratioY);

            return new Rect(left, top, (right - left), (bottom - top));
        }

        public virtual Size DegreeToCtrl(Size degreeSize)
        {
            // Scales by the same ratios with no offset, for lengths rather than positions.
            double width = degreeSize.Width * clipCtrlRect.Width / clipDegreeRect.Width;
            double height = degreeSize.Height * clipCtrlRect.Height / clipDegreeRect.Height;

            return new Size(width, height);
        }

        /// <summary>
        /// The inverse of DegreeToCtrl, rounded to whole units. With the figures above, (30, 22.5,
        /// 340, 40) comes back as (-17000, 1000, 34000, 4000), and the height is top minus bottom,
        /// so it stays positive.
        /// </summary>
        public virtual Rect CtrlToDegree(Rect ctrlRect)
        {
            double ratioX = clipDegreeRect.Width / clipCtrlRect.Width;
            double ratioY = clipDegreeRect.Height / clipCtrlRect.Height;

            int left = (int)Math.Round(clipDegreeRect.Left + (ctrlRect.Left - clipCtrlRect.Left) * ratioX);
            int top = (int)Math.Round((clipDegreeRect.Top) - (ctrlRect.Top + clipCtrlRect.Top) * ratioY);
            int right = (int)Math.Round(clipDegreeRect.Left + (ctrlRect.Right - clipCtrlRect.Left) * ratioX);
            int bottom = (int)Math.Round((clipDegreeRect.Top) - (ctrlRect.Bottom + clipCtrlRect.Top) * ratioY);

            return new Rect(left, top, (right - left), (top - bottom));
        }
    }
}
