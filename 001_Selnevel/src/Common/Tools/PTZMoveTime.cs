/*
 * Estimates how long an absolute pan, tilt or zoom move takes, in seconds. Pan and tilt use
 * piecewise formulas. A short move scales linearly up to the slow breakpoint. Longer moves either
 * add the distance past a breakpoint divided by a per-speed rate, or interpolate toward the next
 * breakpoint, with the branch chosen by the distance and the speed level 0, 1 or other. Zoom uses
 * per-camera tables of the time each zoom step takes at speed 7 or speed 3, paired with angle
 * lists reached through AngleTable. The move time is the difference between the cumulative times
 * from the start and stop angles to the end of the table.
 */
using System;

namespace Selnevel.Common.Tools
{

    /// <summary>
    /// absolute移動時間計算
    /// </summary>
    public class PTZMoveTime : AngleTable
    {

        /// <summary>パンSlow：0.566</summary>
        private const double PAN_TIME_SLOW = 0.566;
        /// <summary>パンSlow：212.5</summary>
        private const double PAN_MOVE_SLOW = 212.5;
        /// <summary>パンSlow：1000</summary>
        private const double PAN_SPEED_SLOW = 1000.0;
        /// <summary>パンNormal：0.731</summary>
        private const double PAN_TIME_NORMAL = 0.731;
        /// <summary>パンNormal：700</summary>
        private const double PAN_MOVE_NORMAL = 700.0;
        /// <summary>パンNormal：7000</summary>
        private const double PAN_SPEED_NORMAL = 7000.0;
        /// <summary>パンFast：0.847</summary>
        private const double PAN_TIME_FAST = 0.847;
        /// <summary>パンFast：1725</summary>
        private const double PAN_MOVE_FAST = 1725.0;
        /// <summary>パンFast：12000</summary>
        private const double PAN_SPEED_FAST = 12000.0;
        
        /// <summary>チルトSlow：0.731</summary>
        private const double TILT_TIME_SLOW = 0.731;
        /// <summary>チルトSlow：600</summary>
        private const double TILT_MOVE_SLOW = 600.0;
        /// <summary>チルトSlow：3000</summary>
        private const double TILT_SPEED_SLOW = 3000.0;
        /// <summary>チルトNormal：0.823</summary>
        private const double TILT_TIME_NORMAL = 0.823;
        /// <summary>チルトNormal：1050</summary>
        private const double TILT_MOVE_NORMAL = 1050.0;
        /// <summary>チルトNormal：7500</summary>
        private const double TILT_SPEED_NORMAL = 7500.0;
        /// <summary>チルトFast：0.925</summary>
        private const double TILT_TIME_FAST = 0.925;
        /// <summary>チルトFast：2100</summary>
        private const double TILT_MOVE_FAST = 2100.0;
        /// <summary>チルトFast：12000</summary>
        private const double TILT_SPEED_FAST = 12000.0;

        /// <summary>
        /// zoom総移動時間(Speed7。ms単位)
        /// <para>camera-typeによって、zoomの段数は違っているので、zoomの終端を移行設定する。</para>
        /// </summary>
        private static double[][] zoomTimeSpeed7List = new double[][]
        {
            new double[]{25.831, 25.831, 25.831, 25.831, 25.831, 25.831, 25.831, 25.831, 25.831, 25.831, 25.831, 25.831, 25.831, 25.831, 25.831, 25.063, 24.338, 23.655, 23.008, 22.396, 21.816, 21.265, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 21.053, 0.0 },
            new double[]{66.667, 60.0, 60.0, 53.333, 46.667, 46.667, 46.667, 40.0, 38.372, 36.734, 35.156, 33.635, 32.172, 30.764, 29.411, 28.111, 26.864, 25.669, 24.523, 23.427, 22.379, 21.377, 20.421, 19.51, 18.642, 17.816, 17.032, 16.288, 15.582, 14.915, 14.284, 13.689, 13.128, 12.6, 12.105, 11.641, 11.206, 10.801, 10.423, 10.071, 9.745, 9.444, 9.165, 8.909, 8.673, 8.457, 8.26, 8.08, 7.917, 7.769, 7.635, 7.515, 7.406, 7.308, 7.219, 7.139, 7.067, 7.0, 6.939, 6.882, 6.828, 6.775, 6.723, 6.671, 6.617, 6.56, 6.5, 6.434, 6.362, 6.283, 6.195, 6.099, 5.991, 5.872, 5.739, 0.0 },
        };
        /// <summary>
        /// zoom総移動時間(Speed3。ms単位)
        /// <para>camera-typeによって、zoomの段数は違っているので、zoomの終端を移行設定する。</para>
        /// </summary>
        private static double[][] zoomTimeSpeed3List = new double[][]
        {
            new double[]{65.44, 65.44, 65.44, 65.44, 65.44, 65.44, 65.44, 65.44, 65.44, 65.44, 65.44, 65.44, 65.44, 65.44, 65.44, 63.492, 61.657, 59.925, 58.288, 56.738, 55.268, 53.872, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 53.333, 0.0 },
            new double[]{166.667, 150.0, 150.0, 133.333, 116.667, 116.667, 116.667, 100.0, 95.931, 91.836, 87.89, 84.088, 80.429, 76.91, 73.527, 70.279, 67.161, 64.172, 61.308, 58.567, 55.946, 53.442, 51.053, 48.775, 46.605, 44.541, 42.58, 40.719, 38.956, 37.287, 35.71, 34.222, 32.82, 31.501, 30.262, 29.101, 28.015, 27.001, 26.057, 25.178, 24.363, 23.609, 22.913, 22.271, 21.682, 21.143, 20.65, 20.201, 19.793, 19.423, 19.089, 18.787, 18.515, 18.269, 18.048, 17.848, 17.667, 17.501, 17.348, 17.205, 17.07, 16.938, 16.809, 16.678, 16.542, 16.4, 16.249, 16.085, 15.905, 15.707, 15.489, 15.246, 14.977, 14.679, 14.348, 0.0 },
        };
        /// <summary>
        /// zoom総移動時間計算（秒単位）
        /// </summary>
        /// <param name="is4_3">4:3だったらtrue</param>
        /// <param name="cameraType">カメラタイプ</param>
        /// <param name="realZoomSpeed">zoom実速</param>
        /// <param name="startZoom">開始zoom角(%)</param>
        /// <param name="stopZoom">終了zoom角(%)</param>
        /// <returns>zoom移動時間</returns>
        public static double CalcZoomMoveTime(bool is4_3, CameraType cameraType, int realZoomSpeed, double startZoom,
            double stopZoom)
        {
            // Equal percentages need no table lookup.
            if (startZoom == stopZoom)
            {
                return 0.0;
            }

            double[] angleList = null;
            double[] timeList = null;

            if (is4_3)
            {
                // The aspect ratio chooses the angle list; working on copies keeps the shared
                // static arrays untouched.
                angleList = (double[])angleList4_3[(int)cameraType].Clone();
            }
            else
            {
                angleList = (double[])angleList16_9[(int)cameraType].Clone();
            }

            // Any speed other than 7 uses the speed-3 table. Both time tables hold two rows, so a
            // cameraType value above 1 throws IndexOutOfRangeException.
            if (realZoomSpeed == 7)
            {
                timeList = (double[])zoomTimeSpeed7List[(int)cameraType].Clone();
            }
            else
            {
                timeList = (double[])zoomTimeSpeed3List[(int)cameraType].Clone();
            }
            
            // Divides the percentage by 100 to get an angle, then clamps it between the last and
            // first entries of the angle list, treating them as the smallest and largest angle. A
            // startZoom of 4500 becomes 45.0 when that lies in range. The clamp also keeps
            // TotalZoomMoveTime from reaching index -1.
            double startAngle = Math.Min(Math.Max(startZoom / 100.0, angleList[angleList.Length - 1]),
                angleList[0]);
            double stopAngle = Math.Min(Math.Max(stopZoom / 100.0, angleList[angleList.Length - 1]),
                angleList[0]);

            // Two different percentages beyond the same end of the range clamp to the same angle
            // and take no time.
            if (startAngle == stopAngle)
            {
                return 0.0;
            }

            // Each call sums the step times from its angle to the end of the table, so the
            // difference is the time spent between the two angles, whichever way the move goes.
            double dif =  Math.Abs(
                TotalZoomMoveTime(angleList, timeList, startAngle) - TotalZoomMoveTime(angleList, timeList, stopAngle));
            // The tables hold milliseconds; dividing by PAN_SPEED_SLOW, whose value is 1000, turns
            // the result into seconds.
            return dif/PAN_SPEED_SLOW;
        }
        
        /// <summary>
        /// zoomの総時間計算
        /// </summary>
        /// <param name="angleList">angleリスト</param>
        /// <param name="zoomTimeSpeedList">移動時間リスト</param>
        /// <param name="baseAngle">移動先</param>
        /// <returns>総時間</returns>
        private static double TotalZoomMoveTime(double[] angleList, double[] zoomTimeSpeedList, double baseAngle)
        {
            // The scan expects angleList to descend. With angles {60, 50, 40}, times {a, b, c} and
            // baseAngle 45, it stops at index 2 and adds b multiplied by (45 - 40) / (50 - 40),
            // which is half of b. It then adds c, giving 0.5b + c. An exact match skips the
            // fraction and sums from that index.
            double result = 0.0;
            int startIndex = 0;
            for (; startIndex < angleList.Length; ++startIndex)
            {
                if (angleList[startIndex] == baseAngle)
                {
                    break;
                }
                // Index startIndex - 1 exists only because baseAngle never exceeds angleList[0],
                // which the clamp in CalcZoomMoveTime guarantees.
                if (angleList[startIndex] < baseAngle)
                {
                    result = (zoomTimeSpeedList[startIndex - 1] * (baseAngle - angleList[startIndex]))
                        / (angleList[startIndex - 1] - angleList[startIndex]);
                    break;
                }
            }
            // If no entry is equal or smaller, startIndex already equals the length and the result
            // stays 0.
            while (startIndex < angleList.Length)
            {
                // Each time table shown ends with 0.0, so the last angle adds no time.
                result += zoomTimeSpeedList[startIndex];
                startIndex++;
            }
            return result;
        }

        /// <summary>
        /// Pan移動時間計算（秒単位）
        /// </summary>
        /// <param name="dp">変化pan値</param>
        /// <param name="realPanSpeed">pan実速</param>
        /// <returns>pan移動時間</returns>
        public static double CalcPanMoveTime(double dp, int realPanSpeed)
        {
            // dp is measured in the same units as the breakpoints 212.5, 700 and 1725. The speed
            // level is 0 for slow, 1 for normal and any other value for fast.
            double result = 0.0;
            // Below the slow breakpoint every speed shares one straight line: dp 100 gives 100 ×
            // 0.566 / 212.5 ≈ 0.266 s.
            if (dp < PAN_MOVE_SLOW)
            {
                result = dp * PAN_TIME_SLOW / PAN_MOVE_SLOW;
            }
            else if (dp >= PAN_MOVE_SLOW && dp < PAN_MOVE_NORMAL)
            {
                // Slow continues at 1000 units per second past the breakpoint. Faster levels
                // instead interpolate from 0.566 s at 212.5 to 0.731 s at 700, so dp 500 gives
                // 0.8535 s at speed 0 and about 0.663 s otherwise.
                if (realPanSpeed == 0)
                {
                    result = PAN_TIME_SLOW + (dp - PAN_MOVE_SLOW) / PAN_SPEED_SLOW;
                }
                else
                {
                    result = PAN_TIME_SLOW + (dp - PAN_MOVE_SLOW) *
                             (PAN_TIME_NORMAL - PAN_TIME_SLOW) / (PAN_MOVE_NORMAL - PAN_MOVE_SLOW);
                }
            }
            else if (dp >= PAN_MOVE_NORMAL && dp < PAN_MOVE_FAST)
            {
                // Speed 1 runs at 7000 per second past 700, so dp 1000 gives 0.731 + 300 / 7000 ≈
                // 0.774 s; the fast level interpolates toward 0.847 s at 1725.
                if (realPanSpeed == 0)
                {
                    result = PAN_TIME_SLOW + (dp - PAN_MOVE_SLOW) / PAN_SPEED_SLOW;
                }
                else if (1 == realPanSpeed)
                {
                    result = PAN_TIME_NORMAL + (dp - PAN_MOVE_NORMAL) / PAN_SPEED_NORMAL;
                }
                else
                {
                    result = PAN_TIME_NORMAL + (dp - PAN_MOVE_NORMAL) *
                             (PAN_TIME_FAST - PAN_TIME_NORMAL) / (PAN_MOVE_FAST - PAN_MOVE_NORMAL);
                }
            }
            else
            {
                // Past 1725 each speed level adds distance at its own rate from its own
                // breakpoint; fast uses 12000 per second from 0.847 s.
                if (realPanSpeed == 0)
                {
                    result = PAN_TIME_SLOW + (dp - PAN_MOVE_SLOW) / PAN_SPEED_SLOW;
                }
                else if (1 == realPanSpeed)
                {
                    result = PAN_TIME_NORMAL + (dp - PAN_MOVE_NORMAL) / PAN_SPEED_NORMAL;
                }
                else
                {
                    result = PAN_TIME_FAST + (dp - PAN_MOVE_FAST) / PAN_SPEED_FAST;
                }
            }
            return result;
        }

        /// <summary>
        /// Tilt移動時間計算（秒単位）
        /// </summary>
        /// <param name="dt">変化tilt値</param>
        /// <param name="realTiltSpeed">tilt実速</param>
        /// <returns>tilt移動時間</returns>
        public static double CalcTiltMoveTime(double dt, int realTiltSpeed)
        {
            // Mirrors CalcPanMoveTime with tilt breakpoints 600, 1050 and 2100: dt 300 gives 300 ×
            // 0.731 / 600 ≈ 0.366 s.
            double result = 0.0;
            if (dt < TILT_MOVE_SLOW)
            {
                result = dt * TILT_TIME_SLOW / TILT_MOVE_SLOW;
            }
            else if (dt >= TILT_MOVE_SLOW && dt < TILT_MOVE_NORMAL)
            {
                // Slow adds 3000 per second past 600, so dt 800 at speed 0 gives 0.731 + 200 /
                // 3000 ≈ 0.798 s; other levels interpolate up to 0.823 s at 1050.
                if (realTiltSpeed == 0)
                {
                    result = TILT_TIME_SLOW + (dt - TILT_MOVE_SLOW) / TILT_SPEED_SLOW;
                }
                else
                {
                    result = TILT_TIME_SLOW + (dt - TILT_MOVE_SLOW) * (TILT_TIME_NORMAL - TILT_TIME_SLOW) / (TILT_MOVE_NORMAL - TILT_MOVE_SLOW);
                }
            }
            else if (dt >= TILT_MOVE_NORMAL && dt < TILT_MOVE_FAST)
            {
                if (realTiltSpeed == 0)
                {
                    result = TILT_TIME_SLOW + (dt - TILT_MOVE_SLOW) / TILT_SPEED_SLOW;
                }
                else if (1 == realTiltSpeed)
                {
                    result = TILT_TIME_NORMAL + (dt - TILT_MOVE_NORMAL) / TILT_SPEED_NORMAL;
                }
                else
                {
                    result = TILT_TIME_NORMAL + (dt - TILT_MOVE_NORMAL) * (TILT_TIME_FAST - TILT_TIME_NORMAL) / (TILT_MOVE_NORMAL);
                }
            }
            else
            {
                // Past 2100 the fast level continues at 12000 per second from 0.925 s.
                if (realTiltSpeed == 0)
                {
                    result = TILT_TIME_SLOW + (dt - TILT_MOVE_SLOW) / TILT_SPEED_SLOW;
                }
                else if (1 == realTiltSpeed)
                {
                    result = TILT_TIME_NORMAL + (dt - TILT_MOVE_NORMAL) / TILT_SPEED_NORMAL;
                }
                else
                {
                    result = TILT_TIME_FAST + (dt - TILT_MOVE_FAST) / TILT_SPEED_FAST;
                }
            }
            return result;
        }
    }
}
