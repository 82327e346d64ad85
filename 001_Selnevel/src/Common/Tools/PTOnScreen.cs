/*
 * Converts between a click position on the camera image and camera pan/tilt angles, with angles
 * held as integers in hundredths of a degree. The constructor stores the image size and the
 * movable ranges. SetCamParam then records the current pan, tilt, zoom and stabilizer factor, and
 * SetClickXY records the clicked pixel, before ConvertPixelsToDeg runs. That method searches
 * pan/tilt offsets around the current direction, rotates the view vector with quaternions, and
 * projects each candidate back to pixels with ConvertDegToPixels, keeping the one that lands
 * nearest the click. The result is stored in angle_pan and angle_tilt and read back, wrapped
 * toward the movable range, through GetAnglePan and GetAngleTilt.
 */
using System;

using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// 管理图像的绝对存在范围。
    /// </summary>
    public class PTOnScreen
    {
        #region 常数宣告
        //距离分辨率(deg 100)
        private const int RESOLUTION_PER_DEGREE = 100;

        //CCD焦点点X从旋转中心的偏移量
        private const int DELTA_CCD_Y = 0;

        //CCD焦点点Y从旋转中心的偏移量
        private const int DELTA_CCD_Z = 0;

        //修正用绝对角度 Angle_Pan: Unit=0.01deg
        private const int TILT_REVISION = 0;

        //计算用的常数(Tanget返回值)
        private const int TAN_VALUE_PRECISION = 10000;

        //计算用的常数(atan返回值)
        private const int ATAN_VALUE_PRECISION = 1000;

        //光学防抖倍率
        private const double MAG_ISON1 = 1.2;
        /// <summary>
        /// Stabilizer factors chosen in SetCamParam. They scale the projected pixel offsets in
        /// ConvertDegToPixels, so with factor 2.0 the same angle lands twice as far from the image
        /// center.
        /// </summary>
        private const double MAG_ISON2 = 2.0;
        #endregion

        #region 字段参考
        //图像宽度
        private int img_width;

        //图像高度
        private int img_height;

        //画像X中心
        private int img_center_x;

        //画像Y中心
        private int img_center_y;

        //点击点X坐标值
        private int click_x;

        //点击点Y坐标值
        private int click_y;

        //目标camera水平角度(deg 100, centi-degree)
        private int angle_pan;

        //目标camera垂直角度(deg 100, centi-degree)
        private int angle_tilt;

        //当前camera水平角度(deg 100, centi-degree)
        private int cam_pan;

        //当前camera垂直角度(deg 100, centi-degree)
        private int cam_tilt;

        //当前camera焦点距离(mm 10)
        private int cam_zoom;

        //水平角度最小值
        private int min_cam_pan;

        //水平角度最大值
        private int max_cam_pan;

        //垂直角度最小值
        private int min_cam_tilt;

        //垂直角度最大值
        private int max_cam_tilt;

        //小焦点距离值
        private int min_cam_zoom;

        //大焦点距离值
        private int max_cam_zoom;

        //小焦点区域大小值
        private int cam_wide_max;

        //画像到中心之间的距离最大值;
        private int dx_limit;

        //光学防抖倍率
        private double mag;
        #endregion

        #region 私有方法
        //值输入。
        //角度 0.01 度，        <-180--180>
        //值输出。
        //sin(输入角度) * 10000 最大值为10000
        private int Sin10000(int deg100)
        {
            // Converts hundredths of a degree to radians and returns the sine scaled by 10000,
            // truncated toward zero; for example 9000 gives 10000 and 0 gives 0.
            return (int)(Math.Sin(deg100 * (Math.PI / 180 / RESOLUTION_PER_DEGREE)) * TAN_VALUE_PRECISION);
        }

        //值输入。
        //角度 0.01 度，          <-180--180>
        //值输出。
        //cos(输入角度) * 10000 最大值为10000
        private int Cos10000(int deg100)
        {
            // Uses the same scaling as Sin10000; Cos10000(0) is 10000, which the constructor uses
            // as the unrotated factor.
            return (int)(Math.Cos(deg100 * (Math.PI / 180 / RESOLUTION_PER_DEGREE)) * TAN_VALUE_PRECISION);
        }

        //求出atan(val10000 / 10000)*1000。
        //表示对象面水平方向上求出角度的用函数。
        private int ATan100000(int val10000)
        {
            // Unlike the other helpers, the result is in thousandths of a degree: an input of
            // 10000 means a ratio of 1 and gives about 45000, that is 45 degrees.
            return (int)(Math.Atan((double)(val10000 / 10000.0)) * 180 * ATAN_VALUE_PRECISION / Math.PI);
        }
        #endregion

        /// <summary>
        /// 初始化画面类。
        /// </summary>
        /// <param name="imgWidth">画像宽度</param>
        /// <param name="imgHeight">画像高度</param>
        /// <param name="minPan">水平角度下限</param>
        /// <param name="maxPan">水平角度上限</param>
        /// <param name="minTilt">垂直角度下限</param>
        /// <param name="maxTilt">垂直角度上限</param>
        /// <param name="minZoom">焦点距离下限</param>
        /// <param name="maxZoom">焦点距离上限</param>
        public PTOnScreen(int imgWidth, int imgHeight,
            int minPan, int maxPan, int minTilt, int maxTilt, int minZoom, int maxZoom)
        {
            img_width = imgWidth;
            img_height = imgHeight;
            // These are integer halves, so for an odd width the center is rounded down. The click
            // point starts at this center until SetClickXY changes it.
            img_center_x = img_width / 2;
            img_center_y = img_height / 2;

            click_x = img_center_x;
            click_y = img_center_y;

            min_cam_pan = minPan;
            max_cam_pan = maxPan;
            min_cam_tilt = minTilt;
            max_cam_tilt = maxTilt;
            min_cam_zoom = minZoom;
            max_cam_zoom = maxZoom;
            // Half the largest zoom value, used as an angle in hundredths of a degree in the limit
            // below.
            cam_wide_max = max_cam_zoom / 2;

            //距离画面最大值计算
            int wide_cos10000 = Cos10000(cam_wide_max);
            int wide_sin10000 = Sin10000(cam_wide_max);
            int delta_y_cos10000 = Cos10000(0);
            int delta_y_sin10000 = Sin10000(0);
            int delta_z_cos10000 = Cos10000(cam_wide_max);
            // With Cos10000(0) = 10000 and Sin10000(0) = 0, this reduces to Cos10000(cam_wide_max)
            // squared divided by 10000. Example: maxZoom 6000 gives cam_wide_max 3000 (30 degrees)
            // and cosine 8660, so dx_limit = 8660 * 10000 * 8660 / 1e8 = 7499. ConvertDegToPixels
            // with checking on then rejects any target whose depth value d is not above this.
            dx_limit = (int)(((double)wide_cos10000 * delta_y_cos10000 * delta_z_cos10000 + (double)wide_sin10000 * delta_y_sin10000 * TAN_VALUE_PRECISION) / 100000000.0);
        }

        /// <summary>
        /// 返回水平角度的目标值。
        /// </summary>
        /// <returns>水平角度目标值</returns>
        public int GetAnglePan()
        {
            // Inside the range, the target is returned as is. Below the minimum, a full turn is
            // added only when that brings it nearer the range than its current shortfall, and the
            // result is clamped to the maximum; above the maximum, the mirror case subtracts a
            // turn. Example: with range 0..34000, a target of -3000 becomes 33000. In all other
            // out-of-range cases the value is returned unchanged.
            int tmpAnglePan = angle_pan;
            //可动范围内调整
            if (tmpAnglePan < min_cam_pan)
            {
                if (min_cam_pan - tmpAnglePan > tmpAnglePan + 36000 - max_cam_pan)
                {
                    tmpAnglePan += 36000;
                    if (tmpAnglePan > max_cam_pan)
                    {
                        tmpAnglePan = max_cam_pan;
                    }
                }
            }
            else if (tmpAnglePan > max_cam_pan)
            {
                if (tmpAnglePan - max_cam_pan > min_cam_pan - (tmpAnglePan - 36000))
                {
                    tmpAnglePan -= 36000;
                    if (tmpAnglePan < min_cam_pan)
                    {
                        tmpAnglePan = min_cam_pan;
                    }
                }
            }
            return tmpAnglePan;
        }

        /// <summary>
        /// 返回垂直角的目标值。
        /// </summary>
        /// <returns>垂直角度目标值</returns>
        public int GetAngleTilt()
        {
            // Applies the same full-turn wrapping and clamping as GetAnglePan to the tilt target
            // and the tilt range.
            int tmpAngleTilt = angle_tilt;

            //可动范围内调整
            if (tmpAngleTilt < min_cam_tilt)
            {
                if (min_cam_tilt - tmpAngleTilt > tmpAngleTilt + 36000 - max_cam_tilt)
                {
                    tmpAngleTilt += 36000;
                    if (tmpAngleTilt > max_cam_tilt)
                    {
                        tmpAngleTilt = max_cam_tilt;
                    }
                }
            }
            else if (tmpAngleTilt > max_cam_tilt)
            {
                if (tmpAngleTilt - max_cam_tilt > min_cam_tilt - (tmpAngleTilt - 36000))
                {
                    tmpAngleTilt -= 36000;
                    if (tmpAngleTilt < min_cam_tilt)
                    {
                        tmpAngleTilt = min_cam_tilt;
                    }
                }
            }
            return tmpAngleTilt;
        }

        /// <summary>
        /// 设置相机的水平角度、垂直角度、焦点距离等参数。
        /// </summary>
        /// <param name="pan">目标的水平角度</param>
        /// <param name="tilt">目标的垂直角度</param>
        /// <param name="zoom">目标的焦点距离</param>
        /// <param name="isType">光学防抖的状态</param>
        /// <returns>设置成功返回true,反之返回false。</returns>
        public bool SetCamParam(int pan, int tilt, int zoom, ControlCameraParameter.ISType isType = ControlCameraParameter.ISType.off)
        {
            // Each input is clamped into its own range, so an out-of-range value is stored as the
            // nearest limit; for example pan 20000 with a maximum of 17000 is stored as 17000. No
            // input is refused, so the method always returns true.
            int tmpPan = pan;
            int tmpTilt = tilt;
            int tmpZoom = zoom;
            //可动范围确认
            if (tmpPan < min_cam_pan)
            {
                tmpPan = min_cam_pan;
            }
            else if (tmpPan > max_cam_pan)
            {
                tmpPan = max_cam_pan;
            }
            if (tmpTilt < min_cam_tilt)
            {
                tmpTilt = min_cam_tilt;
            }
            else if (tmpTilt > max_cam_tilt)
            {
                tmpTilt = max_cam_tilt;
            }
            if (tmpZoom < min_cam_zoom)
            {
                tmpZoom = min_cam_zoom;
            }
            else if (tmpZoom > max_cam_zoom)
            {
                tmpZoom = max_cam_zoom;
            }

            cam_pan = tmpPan;
            cam_tilt = tmpTilt;
            cam_zoom = tmpZoom;

            // Any other stabilizer state, including off, uses factor 1.
            switch (isType)
            {
                case ControlCameraParameter.ISType.on1:
                    //光学防抖开启时的倍率
                    mag = MAG_ISON1;
                    break;
                case ControlCameraParameter.ISType.on2:
                    //光学防抖开启时的倍率
                    mag = MAG_ISON2;
                    break;
                default:
                    //1倍率
                    mag = 1;
                    break;
            }
            return true;
        }

        /// <summary>
        /// 把画像中的点击坐标值, 写到该类内部变量上.
        /// </summary>
        /// <param name="x">画像坐标x</param>
        /// <param name="y">画像坐标y</param>
        /// <returns>返回true表示设置成功，反之返回false表示设置失败。</returns>
        public bool SetClickXY(int x, int y)
        {
            //画像坐标有效性确认.
            if (x < 0 || y < 0 || x >= img_width || y >= img_height)
            {
                // Coordinates must lie in 0..width-1 and 0..height-1; a rejected point leaves the
                // previous click in place.
                return false;
            }
            click_x = x;
            click_y = y;
            return true;
        }

        #region 内部类

        /// <summary>
        /// 偏转数据。
        /// </summary>
        private class PanTiltData
        {
            /// <summary>
            /// Pan
            /// </summary>
            public double Pan { get; set; }

            /// <summary>
            /// Tilt
            /// </summary>
            public double Tilt { get; set; }
        }

        /// <summary>
        /// XYZ坐标的结构体。
        /// </summary>
        private class XYZData
        {
            /// <summary>
            /// A direction in the frame used by PanTiltToXYZ: X points toward pan 0, Y toward pan
            /// 90 and Z straight up.
            /// </summary>
            public double X { get; set; }

            public double Y { get; set; }

            public double Z { get; set; }
        }

        /// <summary>
        /// 四元数行列。
        /// </summary>
        private class QuaternionData
        {
            /// <summary>
            /// 实数。
            /// </summary>
            public double Scalar { get; set; }

            /// <summary>
            /// 向量。
            /// </summary>
            public double Vector1 { get; set; }

            /// <summary>
            /// 向量。
            /// </summary>
            public double Vector2 { get; set; }

            /// <summary>
            /// 向量。
            /// </summary>
            public double Vector3 { get; set; }
        }

        #endregion

        #region 相机坐标转换

        /// <summary>
        /// 返回平取角度的转换。
        /// </summary>
        /// <param name="apan">水平角度的值</param>
        /// <param name="atilt">垂直角度的值</param>
        /// <param name="click_x_ptr">存属性X坐标指针</param>
        /// <param name="click_y_ptr">存属性Y坐标指针</param>
        /// <param name="err_check">是否检查异常值，如果进行则true,反之为false。</param>
        /// <returns>如果转换顺利则返回true,反之则为false。</returns>
        public bool ConvertDegToPixels(int apan, int atilt, ref int click_x_ptr, ref int click_y_ptr, bool err_check)
        {
            //cos(camera) sin(camera)
            int cp0;
            int cp1;

            //cos(click) sin(click)
            int cd0, cd1;
            int cd2;
            int a;
            int b;
            int d;
            // cp0 and cp1 are the cosine and sine of the current camera tilt, b and cd2 those of
            // the target tilt, and cd0 and cd1 the sine and cosine of the pan difference, all
            // scaled by 10000.
            cp0 = Cos10000(cam_tilt);
            cp1 = Sin10000(cam_tilt);

            // C# % keeps the sign of the left operand, so a lies between -35999 and 35999. Sine
            // and cosine are periodic, so this only limits the size of the argument.
            a = (apan - cam_pan) % (360 * RESOLUTION_PER_DEGREE);
            cd0 = Sin10000(a);
            cd1 = Cos10000(a);

            b = Cos10000(atilt);
            cd2 = Sin10000(atilt);

            // d is 10000 times the cosine of the angle between the camera direction and the
            // target, that is, the target's depth along the view axis. Dividing by 1e8 removes the
            // two extra factors of 10000.
            d = (int)(((double)b * cp0 * cd1 + (double)cd2 * cp1 * TAN_VALUE_PRECISION) / 100000000.0);

            // --> 异常状态检查
            if (err_check && d <= dx_limit)
            {
                // With checking on, targets too far off the view axis or behind it, where d is not
                // above dx_limit, are refused before projection.
                return false;
            }

            // xx is the horizontal and yy the vertical offset of the target across the view axis,
            // both scaled by 10000. The product cd0 * b stays within int range because each factor
            // is at most 10000.
            int xx = (int)((cd0 * b) / TAN_VALUE_PRECISION);
            int yy = (int)(((double)cd2 * cp0 * TAN_VALUE_PRECISION - (double)b * cp1 * cd1) / 100000000.0);

            // Without checking, a target behind the camera is mirrored to positive depth, while a
            // target exactly at right angles (d of 0) cannot be projected.
            if (d < 0)
            {
                d = -d;
            }
            else if (d == 0)
            {
                return false;
            }

            // --> ATan100000
            int tilt_ang;
            int pan_ang;
            // These give the angles off the view axis, in thousandths of a degree, from the ratio
            // of each offset to the depth.
            tilt_ang = ATan100000(yy * TAN_VALUE_PRECISION / d);
            pan_ang = ATan100000(xx * TAN_VALUE_PRECISION / d);

            // Maps the angle linearly onto the image: cam_zoom acts as the angle, in hundredths of
            // a degree, that spans img_width pixels, and both axes use img_width. Example: width
            // 640, mag 1, cam_zoom 6000 and pan_ang 15000 give 15000 * 640 / 60000 = 160 pixels
            // right of center.
            double c1 = ((int)(((double)pan_ang) * img_width * mag / (cam_zoom * 10)));
            double c2 = ((int)(((double)tilt_ang) * img_width * mag / (cam_zoom * 10)));
            double xx2, yy2;
            double atan_ex_xy = Math.Atan2(c2, c1);
            // This is a polar round trip. Since 1 + tan squared equals 1 / cos squared, xx2 comes
            // out as |c1| and yy2 as |c2| up to rounding, and the signs are restored from the
            // cosine and sine of the angle below.
            xx2 = Math.Sqrt((Math.Pow(Math.Abs(c1), 2) + Math.Pow(Math.Abs(c2), 2)) / (1 + Math.Pow(Math.Tan(atan_ex_xy), 2)));
            yy2 = Math.Sqrt(Math.Pow(Math.Abs(c1), 2) + Math.Pow(Math.Abs(c2), 2) - Math.Pow(Math.Abs(xx2), 2));
            if (Math.Cos(atan_ex_xy) < 0) xx2 = -xx2;
            if (Math.Sin(atan_ex_xy) < 0) yy2 = -yy2;
            click_x_ptr = (int)(img_center_x + xx2);
            // Image y grows downward, so a positive vertical offset moves the point up from the
            // center.
            click_y_ptr = (int)(img_center_y - yy2);

            return true;
        }

        /// <summary>
        /// 返回像素点的转换。
        /// </summary>
        /// <returns>如果转换顺利则返回true,反之则为false。</returns>
        public bool ConvertPixelsToDeg()
        {
            int temp_x = 0;
            int temp_y = 0;
            int dist_min;
            int pan_min = 36000;
            int pan = 0;
            int tilt = 0;
            int pan2;
            int tilt2;

            int pan_center = 0;
            int tilt_center = 0;

            int i;

            int dist;

            int min_count = 0;

            // Starts at the squared image diagonal, so a candidate is accepted only if it projects
            // closer to the click than that.
            dist_min = img_width * img_width + img_height * img_height;

            // The first window spans plus and minus half of cam_zoom around the current direction
            // in steps of a quarter, a 5 by 5 grid; for example cam_zoom 6000 searches -3000..3000
            // in steps of 1500.
            int step_pan = cam_zoom / 4;

            //每经过1回search, 范围也会缩小一半.
            int step_tilt = cam_zoom / 4;

            int pam_min = -cam_zoom / 2;
            int pam_max = cam_zoom / 2;
            int tilt_min = -cam_zoom / 2;
            int tilt_max = cam_zoom / 2;

            int pan_err;

            int N;
            //search次数
            N = ((int)((Math.Log(36000, 2) + 1)));

            for (i = 0; i < N; i++)
            {
                // Steps are clamped to at least 1 so the inner loops always advance, even after
                // halving has reached zero.
                if (step_pan < 1)
                {
                    step_pan = 1;
                }
                if (step_tilt < 1)
                {
                    step_tilt = 1;
                }
                for (int delta_pan_ex = pam_min; delta_pan_ex <= pam_max; delta_pan_ex += step_pan)
                {
                    for (int delta_tilt_ex = tilt_min; delta_tilt_ex <= tilt_max; delta_tilt_ex += step_tilt)
                    {
                        double pan1 = 0, tilt1 = 0;
                        // Offsets and camera angles are passed in degrees, hence the division by
                        // 100. The rotated direction comes back in degrees and is truncated to
                        // hundredths.
                        if (RotateHorizonAngleVerticalAngle(cam_pan / 100.0, cam_tilt / 100.0, ref pan1, ref tilt1, delta_pan_ex / 100.0, delta_tilt_ex / 100.0))
                        {
                            pan2 = (int)(pan1 * 100);
                            tilt2 = (int)(tilt1 * 100);
                            // Candidates that the projection refuses, such as those too far off
                            // axis, are skipped.
                            if (ConvertDegToPixels(pan2, tilt2, ref temp_x, ref temp_y, true))
                            {
                                dist = (temp_x - click_x) * (temp_x - click_x) + (temp_y - click_y) * (temp_y - click_y);
                                pan_err = Math.Abs(pan2 - cam_pan);
                                // A strictly closer projection wins; at equal distance, the
                                // candidate whose pan is nearer the current camera pan wins.
                                if (dist_min > dist || (dist_min >= dist && pan_min > pan_err))
                                {
                                    dist_min = dist;
                                    pan_min = pan_err;

                                    pan = pan2;
                                    tilt = tilt2;

                                    pan_center = delta_pan_ex;
                                    tilt_center = delta_tilt_ex;

                                    min_count = 1;
                                }

                                // The search ends early once the current candidate hits the click
                                // exactly and the best pan error is zero.
                                if (dist == 0 && pan_min == 0)
                                {
                                    angle_pan = pan;
                                    angle_tilt = tilt;
                                    return true;
                                }
                            }
                        }
                    }
                }

                // min_count stays 1 once any candidate has been accepted. From then on, each round
                // recenters the window on the best offset at plus and minus the old step; before
                // that, only the step shrinks.
                if (min_count == 0)
                {
                    step_pan /= 2;
                    step_tilt /= 2;
                }
                else
                {
                    pam_min = pan_center - step_pan;
                    pam_max = pan_center + step_pan;
                    tilt_min = tilt_center - step_tilt;
                    tilt_max = tilt_center + step_tilt;

                    step_pan /= 2;
                    step_tilt /= 2;
                }

                // When both steps have halved to zero without an exact hit, the next round scans
                // plus and minus 10 hundredths around the best offset in steps of 1.
                if (step_pan == 0 && step_tilt == 0 && dist_min > 0)
                {
                    pam_min = pan_center - 10;
                    pam_max = pan_center + 10;
                    tilt_min = tilt_center - 10;
                    tilt_max = tilt_center + 10;
                }
            }

            //水平Camera角变域的修正
            if (pan > 18000)
            {
                // Brings pan into -18000..18000; for example 27000 becomes -9000.
                pan -= 36000;
            }
            else if (pan < -18000)
            {
                pan += 36000;
            }

            //上下Camera角变域的修正
            if (max_cam_tilt > TAN_VALUE_PRECISION || min_cam_tilt < -10000)
            {
                //修正偏移的变域，求出另一组pan、tilt。
                int temp_pan;
                // When the tilt range goes past 100 degrees in either direction, the same
                // direction can be reached a second way: pan turned half round with tilt mirrored
                // past vertical. Example: pan 3000 with tilt 8000 also equals pan -15000 with tilt
                // 10000.
                if (pan >= 0)
                {
                    temp_pan = pan - 18000;
                }
                else
                {
                    temp_pan = pan + 18000;
                }

                int temp_tilt;
                if (tilt >= 0)
                { 
                    temp_tilt = 18000 - tilt;
                }
                else
                {
                    temp_tilt = -18000 - tilt;
                }

                int cosDegPan = Cos10000(pan);
                int sinDegPan = Sin10000(pan);
                int cosDegPan2 = Cos10000(cam_pan);
                int sinDegPan2 = Sin10000(cam_pan);

                int cosDegTemp_pan = Cos10000(temp_pan);
                int sinDegTemp_pan = Sin10000(temp_pan);

                // Squared chord between the unit-circle points of each candidate pan and the
                // current camera pan, scaled by 10000 squared; the smaller value is the shorter
                // pan move. It fits in an int because each difference is at most 20000.
                int dpan = (Math.Abs(cosDegPan - cosDegPan2) * Math.Abs(cosDegPan - cosDegPan2)) + (Math.Abs(sinDegPan - sinDegPan2) * Math.Abs(sinDegPan - sinDegPan2));
                int dpan2 = (Math.Abs(cosDegTemp_pan - cosDegPan2) * Math.Abs(cosDegTemp_pan - cosDegPan2)) + (Math.Abs(sinDegTemp_pan - sinDegPan2) * Math.Abs(sinDegTemp_pan - sinDegPan2));
                if (dpan2 < dpan)
                {
                    pan = temp_pan;
                    tilt = temp_tilt;
                }
                else if((dpan2 == dpan) && (Math.Abs(temp_tilt - cam_tilt) < Math.Abs(tilt - cam_tilt)))
                {
                    // When both pans are equally far, the pair whose tilt is nearer the current
                    // tilt is chosen.
                    pan = temp_pan;
                    tilt = temp_tilt;
                }
            }

            // If no candidate was ever accepted, these are still 0, and the method returns true
            // with a target of pan 0 and tilt 0.
            angle_pan = pan;
            angle_tilt = tilt;

            return true;
        }
        #endregion

        #region 坐标转换计算用
        /// <summary>
        /// 参考座标和垂直方向上转动的角度计算
        /// </summary>
        /// <param name="cam_pan">Pan Motor 现在地址</param>
        /// <param name="cam_tilt">Tilt Motor 现在地址</param>
        /// <param name="sample_pan_ptr">Pan值</param>
        /// <param name="sample_tilt_ptr">Tilt值</param>
        /// <param name="h_angle">水平方向的变化角度</param>
        /// <param name="v_angle">垂直方向的变化角度</param>
        /// <returns>成功返回true。反之为false。</returns>
        private bool RotateHorizonAngleVerticalAngle(double cam_pan, double cam_tilt, ref double sample_pan_ptr, ref double sample_tilt_ptr, double h_angle, double v_angle)
        {
            //现在的相机角
            XYZData cam_xyz1, cam_xyz2;
            // The parameters shadow the fields of the same names and are in degrees, not
            // hundredths. cam_xyz1 is the view direction and cam_xyz2 the direction 90 degrees
            // further up in tilt; both are unit vectors at right angles, so their cross product is
            // a unit horizontal axis for the tilt rotation. The pan axis, the cross product of the
            // unrotated view direction and that axis, works out to the negated upward vector of
            // the view.
            cam_xyz1 = PanTiltToXYZ(cam_pan, cam_tilt);
            //与现在的相机朝向垂直的方向(tilt + 90°)
            cam_xyz2 = PanTiltToXYZ(cam_pan, cam_tilt + 90);

            //现在的相机朝向
            XYZData pos = new XYZData()
            {
                X = cam_xyz1.X,
                Y = cam_xyz1.Y,
                Z = cam_xyz1.Z
            };
            //垂直方向旋转的轴
            XYZData vec = CrossProduct(cam_xyz1, cam_xyz2);

            //用四元数进行垂直方向旋转
            pos = QuaternionRotation(pos, vec, v_angle);

            //水平方向旋转的轴
            vec = CrossProduct(cam_xyz1, vec);

            //用四元数进行水平方向旋转
            pos = QuaternionRotation(pos, vec, h_angle);
            // The twice-rotated direction is converted back to pan and tilt in degrees.
            PanTiltData panTilt = XYZToPanTilt(pos.X, pos.Y, pos.Z);
            //新计算的xyz坐标算出相机角度

            sample_pan_ptr = panTilt.Pan;
            sample_tilt_ptr = panTilt.Tilt;

            // No failure path exists, so this always returns true.
            return true;
        }

        /// <summary>
        /// 算出外积。
        /// </summary>
        /// <param name="vector1">vector 1</param>
        /// <param name="vector2">vector 2</param>
        /// <returns>结果vector</returns>
        private XYZData CrossProduct(XYZData vector1, XYZData vector2)
        {
            // Right-handed cross product; for two perpendicular unit vectors the result is also a
            // unit vector, which QuaternionRotation needs for its pole.
            return new XYZData()
            {
                X = vector1.Y * vector2.Z - vector1.Z * vector2.Y,
                Y = vector1.Z * vector2.X - vector1.X * vector2.Z,
                Z = vector1.X * vector2.Y - vector1.Y * vector2.X
            };
        }

        /// <summary>
        /// 使用量子数通过旋转坐标来获取点的位置变化
        /// </summary>
        /// <param name="xyz">原始xyz坐标值</param>
        /// <param name="pole">轴</param>
        /// <param name="THETA">旋转角度</param>
        /// <returns>新的xyz坐标值</returns>
        private XYZData QuaternionRotation(XYZData xyz, XYZData pole, double THETA)
        {
            /////////////////////////////////////////////////////////
            //用量子数乘法求出回旋值.
            //   RETURN=Q*Vq*Q*(-1)
            /////////////////////////////////////////////////////////

            //角度的转换
            THETA = (double)THETA * Math.PI / 180;

            //求出使用量子数的回旋量(q为正式)
            QuaternionData Q = new QuaternionData()
            {
                //实部
                Scalar = Math.Cos(THETA / 2),

                //X轴向量
                Vector1 = pole.X * Math.Sin(THETA / 2),

                //Y轴向量
                Vector2 = pole.Y * Math.Sin(THETA / 2),

                //Z轴向量
                Vector3 = pole.Z * Math.Sin(THETA / 2)
            };

            //求出使用量子数的回旋量(q*为共向)反方向
            QuaternionData Qb = new QuaternionData()
            {
                //实部
                Scalar = Math.Cos(THETA / 2),

                //X轴向量
                Vector1 = -pole.X * Math.Sin(THETA / 2),

                //Y轴向量
                Vector2 = -pole.Y * Math.Sin(THETA / 2),

                //Z轴向量
                Vector3 = -pole.Z * Math.Sin(THETA / 2)
            };

            //注视目标方向vector量子数化
            QuaternionData Vq = new QuaternionData()
            {
                //实部
                Scalar = 0,

                //X轴向量
                Vector1 = xyz.X,

                //Y轴向量
                Vector2 = xyz.Y,

                //Z轴向量
                Vector3 = xyz.Z
            };

            //QbVq计算
            QuaternionData QbVq = QuaternionCross(Qb, Vq);
            //q*Vq（QbVq）* q乘法结果结果值
            QuaternionData QVqQ = QuaternionCross(QbVq, Q);

            // The product is Qb times Vq times Q, with the conjugate first. For a unit pole this
            // turns xyz by THETA clockwise as seen from the tip of the pole. The scalar part of
            // the result is zero up to rounding and is discarded.
            return new XYZData()
            {
                X = QVqQ.Vector1,
                Y = QVqQ.Vector2,
                Z = QVqQ.Vector3
            };
        }

        /// <summary>
        /// 量子数乘法
        /// </summary>
        /// <param name="R">参数量子数1</param>
        /// <param name="P">参数量子数2</param>
        /// <returns>结果量子数</returns>
        private QuaternionData QuaternionCross(QuaternionData R, QuaternionData P)
        {
            // Hamilton product R times P. The scalar part is R.s*P.s minus the dot product of the
            // vector parts, and the vector part is R.s*P.v + P.s*R.v + R.v cross P.v. Order
            // matters because the product is not commutative.
            return new QuaternionData()
            {
                Scalar = R.Scalar * P.Scalar - (R.Vector1 * P.Vector1 + R.Vector2 * P.Vector2 + R.Vector3 * P.Vector3),
                Vector1 = R.Scalar * P.Vector1 + P.Scalar * R.Vector1 + (R.Vector2 * P.Vector3 - R.Vector3 * P.Vector2),
                Vector2 = R.Scalar * P.Vector2 + P.Scalar * R.Vector2 + (R.Vector3 * P.Vector1 - R.Vector1 * P.Vector3),
                Vector3 = R.Scalar * P.Vector3 + P.Scalar * R.Vector3 + (R.Vector1 * P.Vector2 - R.Vector2 * P.Vector1)
            };
        }

        /// <summary>
        /// Pan/Tilt量子化
        /// </summary>
        /// <param name="pan">Pan角</param>
        /// <param name="tilt">Tilt角</param>
        /// <returns>量子化结果</returns>
        private XYZData PanTiltToXYZ(double pan, double tilt)
        {
            //单位的转换(度->坐标弧度系）
            double PAI = Math.PI;
            // These are spherical coordinates: THETA is the azimuth from pan and PHAY is the polar
            // angle from straight up. Pan 0 with tilt 0 gives (1, 0, 0), pan 90 gives about (0, 1,
            // 0), and tilt 90 gives (0, 0, 1), always of unit length.
            double THETA = (pan / 180) * PAI;
            double PHAY = PAI / 2 - (tilt / 180) * PAI;

            return new XYZData()
            {
                X = Math.Sin(PHAY) * Math.Cos(THETA),
                Y = Math.Sin(PHAY) * Math.Sin(THETA),
                Z = Math.Cos(PHAY)
            };
        }

        /// <summary>
        /// PanTilt的转换
        /// </summary>
        /// <param name="x">x值</param>
        /// <param name="y">Y值</param>
        /// <param name="z">Z值</param>
        /// <returns>pan/tilt转换后的结果</returns>
        private PanTiltData XYZToPanTilt(double x, double y, double z)
        {
            //计算用的常数.
            double PAI = Math.PI;
            double atanX = 0;
            atanX = Math.Atan2(y, x);
            // Dividing by the vector length lets non-unit input work. Tilt is then 90 degrees
            // minus this polar angle.
            double acosZ = Math.Acos(z / Math.Sqrt(x * x + y * y + z * z));

            double xxsSanReturn = 0;
            double atan2Tilt = 0;

            // Near straight up or down the azimuth is ill-defined, so pan is set to 0 when |z| is
            // at least 0.9999999. Otherwise pan lies in -180..180 degrees, from Atan2.
            if (Math.Abs(z) < 0.9999999)
            {
                xxsSanReturn = atanX / PAI * 180;
                atan2Tilt = ((PAI / 2 - acosZ) / PAI) * 180;
            }
            else
            {
                xxsSanReturn = 0;
                atan2Tilt = ((PAI / 2 - acosZ) / PAI) * 180;
            }
            //0-360°变域的调整
            if (xxsSanReturn > 180)
            {
                xxsSanReturn = 360 - xxsSanReturn;
            }

            return new PanTiltData()
            {
                Pan = xxsSanReturn,
                Tilt = atan2Tilt
            };
        }
        #endregion
    }
}
