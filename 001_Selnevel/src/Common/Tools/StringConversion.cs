/*
 * Converts angle values between 4:3 and 16:9 video settings using per-camera-type tables with
 * linear interpolation, and keeps a process-wide digital PTZ stream count. AngleConversion
 * inherits the tables from AngleTable and indexes them by the CameraType ordinal.
 * DigitaiPTZStreamParameter stores the count in a static field that GetCameraInfoParameterList
 * updates before formatting it into each parameter template. DptzStreamNum returns 4 until that
 * method has read a "w.count" value.
 */
using System;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// カメラ種別と角度と角度配列の整理テーブル
    /// </summary>
    public class AngleTable
    {
        /// <summary>
        /// 16：9の場合のテーブル定義
        /// </summary>
        protected static double[][] angleList16_9 = new double[][] {
            new double[] { 0d },   // VB-M10/VB-M41/VB-M100/VB-M400/VB-R10
            new double[] { 0d },   // VB-H41
            new double[] { 0d }   // SNC-VB770
        };

        /// <summary>
        /// 4：3の場合のテーブル定義
        /// </summary>
        protected static double[][] angleList4_3 = new double[][] {
            new double[] { 0d },    // VB-M10/VB-M41/VB-M100/VB-M400/VB-R10
            new double[] { 0d },    // VB-H41
            new double[] { 0d }    // SNC-VB770
        };

        /// <summary>
        /// カメラ種別値
        /// </summary>
        public enum CameraType
        {
            /// <summary>
            /// VB-M10/VB-M41/VB-M100/VB-M400/VB-R10
            /// </summary>
            Type1,
            /// <summary>
            /// VB-H41
            /// </summary>
            Type2,
            /// <summary>
            /// SNC-VB770
            /// </summary>
            Type3
        }
    }


    /// <summary>
    /// 角度変換クラス
    /// </summary>
    public class AngleConversion : AngleTable
    {
        /// <summary>
        /// 4:3側と16:9側との間で角度値を変換する
        /// </summary>
        public static double ConvertAngle(double baseAngle, bool is4_3To16_9, CameraType cameraType)
        {
            // Under this default video size setting, angles are returned unchanged and the tables
            // are not used.
            if ((DefaultVideoSizeSetType)DefaultVideoSizeSet.GetDefaultVideoSizeSet() == DefaultVideoSizeSetType.P16_9_V9_0)
            {
                return baseAngle;
            }


            double[] baseList = null;
            double[] list = null;
            if (is4_3To16_9)
            {
                // The tables are copied before use, so later work on the locals cannot change the
                // shared static arrays.
                baseList = (double[])angleList4_3[(int)cameraType].Clone();
                list = (double[])angleList16_9[(int)cameraType].Clone();
                if (baseList[baseList.Length - 1] > baseAngle)
                {
                    // Angles below the last table entry are scaled by 4/3 and truncated to two
                    // decimals. For example, 10 gives 13.333…, which becomes 1333 and then 13.33.
                    return (int)((baseAngle * 4 / 3d) * 100) / 100d;
                }
            }
            else
            {
                baseList = (double[])angleList16_9[(int)cameraType].Clone();
                list = (double[])angleList4_3[(int)cameraType].Clone();
                if (baseList[baseList.Length - 1] > baseAngle)
                {
                    // Scales by 3/4 and adds 0.01 after truncation. For example, 13.33 gives
                    // 9.9975, which becomes 999 + 1 and then 10.00; an exact 30.00 becomes 30.01.
                    return ((int)((baseAngle * 3 / 4d) * 100) + 1) / 100d;            // 切り上げ
                }
            }

            // The comparisons treat the table as descending, so any angle above the first entry
            // maps to the first output value.
            if (baseList[0] < baseAngle)
            {
                return list[0];
            }

            // Finds the first entry not above the angle. An exact match returns its paired value.
            // Otherwise the result is interpolated between that entry and the one before it,
            // truncated to hundredths, with 0.01 added in the 16:9 to 4:3 direction.
            for (int i = 0; i < baseList.Length; i++)
            {
                if (baseList[i] == baseAngle)
                {
                    return list[i];
                }
                else if (baseList[i] < baseAngle)
                {
                    return ((int)(
                                    (list[i - 1] + (list[i] - list[i - 1]) *
                                    (baseAngle - baseList[i - 1]) / (baseList[i] - baseList[i - 1]))
                                 * 100)
                           + (is4_3To16_9 ? 0 : 1) /* 切り上げ */) / 100d;
                }
            }

            // Returned when no table entry is at or below the angle.
            return 0;
        }

        /// <summary>
        /// 4:3側の角度値を16:9側の角度値へ変換する
        /// </summary>
        /// <param name="angleAt4_3">4:3側の角度値</param>
        /// <param name="cameraType">カメラ種別</param>
        /// <returns>16:9側の角度値</returns>
        public static int ConvertAngle4_3To16_9(int angleAt4_3, CameraType cameraType)
        {
            // The integer overloads work in hundredths: 1234 becomes 12.34 before conversion, and
            // the result is multiplied by 100 and truncated.
            return (int)(ConvertAngle4_3To16_9((double)angleAt4_3 / 100, cameraType) * 100);
        }

        /// <summary>
        /// 4:3側の角度値を16:9側の角度値へ変換する
        /// </summary>
        /// <param name="angleAt4_3">4:3側の角度値</param>
        /// <param name="cameraType">カメラ種別</param>
        /// <returns>16:9側の角度値</returns>
        public static double ConvertAngle4_3To16_9(double angleAt4_3, CameraType cameraType)
        {
            return ConvertAngle(angleAt4_3, true, cameraType);
        }

        /// <summary>
        /// 16:9側の角度値を4:3側の角度値へ変換する
        /// </summary>
        /// <param name="angleAt16_9">16:9側の角度値</param>
        /// <param name="cameraType">カメラ種別</param>
        /// <returns>4:3側の角度値</returns>
        public static int ConvertAngle16_9To4_3(int angleAt16_9, CameraType cameraType)
        {
            return (int)(ConvertAngle16_9To4_3((double)angleAt16_9 / 100, cameraType) * 100);
        }

        /// <summary>
        /// 16:9側の角度値を4:3側の角度値へ変換する
        /// </summary>
        /// <param name="angleAt16_9">16:9側の角度値</param>
        /// <param name="cameraType">カメラ種別</param>
        /// <returns>4:3側の角度値</returns>
        public static double ConvertAngle16_9To4_3(double angleAt16_9, CameraType cameraType)
        {
            return ConvertAngle(angleAt16_9, false, cameraType);
        }
    }


    /// <summary>
    /// camera.exeと他バイナリ(橋渡し用DLL等)とで共通して使用する定義・データ・処理はここに集約する
    /// </summary>
    public class DigitaiPTZStreamParameter
    {
        /// <summary>
        /// 現在利用できるdptzストリーム数を取得する
        /// </summary>
        /// <remarks>GetCameraInfoParameterListを呼び出すことで、実ストリーム数を正しく返せるようになる</remarks>
        public static int DptzStreamNum
        {
            get
            {
                // int.MinValue marks the count as never fetched.
                return dptzStreamNum != int.MinValue ? dptzStreamNum : 4;   // 未取得の場合は4
            }
        }

        /// <summary>保管している最大dptzストリーム数</summary>
        private static int dptzStreamNum = int.MinValue;


        /// <summary>
        /// 引数のカメラ情報処理にて、dptzストリーム数を取得する
        /// </summary>
        /// <param name="cameraInfo">カメラ情報を設定したcameraInfo</param>
        /// <returns>dptzストリーム数を設定したcameraInfoParameterList</returns>
        /// <remarks>
        /// 内部で保管してるdptzストリーム数を更新していることを利用して返す処理で
        /// 構成的には気持ち悪い挙動ということを注意喚起（呼び出し後の名称でも表現）
        /// </remarks>
        public static string[] GetCameraInfoParameterList(CameraInformation cameraInfo, string[] cameraInfoParameterList)
        {
            // Null input returns null and leaves the stored count unchanged.
            if (cameraInfo == null || cameraInfoParameterList == null)
            {
                return null;
            }

            CameraInformation.CameraOperator oper;

            // wストリーム数
            object valObj = cameraInfo.GetLastCameraInformation("w.count", typeof(int), out oper);
            if (valObj != null)
            {
                // dptzストリーム数を更新する
                int wStreamNum = (int)valObj;
                // The count is capped at 4 and then replaced by the index of the first stream
                // whose crop value contains "on". For example, count 6 with crop on at stream 2
                // gives 2; with no stream on it gives 4.
                dptzStreamNum = Math.Min(4, wStreamNum);
                for (int i = 1; i <= wStreamNum; i++) // 1 〜 {cameraStreamNum}
                {
                    valObj = cameraInfo.GetLastCameraInformation(string.Format("w.{0}.crop", i), typeof(string), out oper);
                    if (valObj != null && ((string)valObj).Contains("on")) // "on"
                    {
                        dptzStreamNum = i;
                        break;
                    }
                }
            }

            // dptzストリーム数を含むパラメータ配列を作成する
            var list = new string[cameraInfoParameterList.Length];
            for (int i = 0; i < cameraInfoParameterList.Length; ++i)
            {
                // Each template's {0} is filled with the count just stored, or with 4 when
                // "w.count" was missing and no count was ever stored.
                list[i] = string.Format(cameraInfoParameterList[i], DigitaiPTZStreamParameter.DptzStreamNum);
            }

            // 返却前にクローンして返却(後続呼び出し元で変更しても影響しない)
            return (string[])list.Clone();
        }
    }
}
