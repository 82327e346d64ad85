/*
 * Holds one set of camera position and image settings, used for the current state, the home
 * position and presets alike. PTZInfo stores pan, tilt and zoom as integers in hundredths, with
 * int.MinValue meaning not set, along with brightness, focus, shading and white balance values.
 * Copy transfers every property from another instance. HomeInfo.Parse builds an instance from a
 * string array, and the array's length decides which optional groups are read.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace Selnevel.SXGATools.Common.Tools
{
    /// <summary>
    /// PTZの現在値を格納するクラス
    /// ※ホーム位置、プリセット位置の情報格納を兼用する
    /// </summary>
    public class PTZInfo
    {
        #region Enum

        /// <summary>
        /// フォーカスの設定値
        /// </summary>
        public enum FocusMode : int
        {
            /// <summary>自動</summary>
            Auto = 0,
            /// <summary>無限</summary>
            Infinity,
            /// <summary>Dome</summary>
            Dome,
            /// <summary>手動</summary>
            Manual,
        }

        /// <summary>
        /// シェーディング補正の設定値
        /// </summary>
        public enum ShadeCorrectionMode : int
        {
            /// <summary>Off</summary>
            Off = 0,
            /// <summary>レベル1</summary>
            LV1,
            /// <summary>レベル2</summary>
            LV2,
            /// <summary>レベル3</summary>
            LV3,
            /// <summary>レベル4</summary>
            LV4,
            /// <summary>レベル5</summary>
            LV5,
            /// <summary>レベル6</summary>
            LV6,
            /// <summary>レベル7</summary>
            LV7,
        }

        /// <summary>
        /// ホワイトバランスの設定値
        /// </summary>
        public enum WhiteBalanceMode : int
        {
            /// <summary>自動</summary>
            Auto = 0,
            /// <summary>固定</summary>
            Manual = 2,
            /// <summary>螢光灯1</summary>
            FluorescentL = 3,
            /// <summary>螢光灯2</summary>
            FluorescentH = 4,
            /// <summary>螢光灯3</summary>
            FluorescentW = 5,
            /// <summary>ナトリウムランプ</summary>
            Sodium = 6,
            /// <summary>ハロゲンランプ</summary>
            Halogen = 7,
            /// <summary>水銀ランプ</summary>
            Mercury = 8,
        }

        #endregion

        #region Static Property

        /// <summary>
        /// A mutable static; its value at the moment an instance is created becomes that instance's
        /// starting R and B gains.
        /// </summary>
        public static int DEFAULT_GAIN_LEVEL = 255;

        #endregion

        #region Property

        /// <summary>
        /// 適用有無(有効:True 無効:False)
        /// </summary>
        public bool IsApply { get; set; }

        /// <summary>
        /// プリセットキー名
        /// </summary>
        public string PresetName { get; set; }

        /// <summary>
        /// プリセットキー名ML(MultiLingual)
        /// </summary>
        public string PresetNameML { get; set; }

        /// <summary>
        /// カメラ番号
        /// </summary>
        public int CameraNum { get; set; }

        /// <summary>
        /// パン角度現在値
        /// </summary>
        public int Pan
        {
            // Hundredths of a degree as set by Parse, so 12.34 degrees is stored as 1234; the
            // value is int.MinValue until assigned.
            get
            {
                return this.pan;
            }
            set
            {
                this.pan = value;
            }
        }

        /// <summary>
        /// チルト角度現在値
        /// </summary>
        public int Tilt
        {
            get
            {
                return this.tilt;
            }
            set
            {
                this.tilt = value;
            }
        }

        /// <summary>
        /// ズーム倍率現在値
        /// </summary>
        public int Zoom
        {
            // Hundredths of the magnification, so 2.5 times is stored as 250; the value is
            // int.MinValue until assigned.
            get
            {
                return this.zoom;
            }
            set
            {
                this.zoom = value;
            }
        }

        /// <summary>
        /// 明るさ
        /// </summary>
        public int Brightness { get; set; }

        /// <summary>
        /// フォーカスの現在値
        /// </summary>
        public FocusMode Focus { get; set; }

        /// <summary>
        /// フォーカス指定値
        /// </summary>
        public int FocusValue { get; set; }

        /// <summary>
        /// シェーディング補正
        /// </summary>
        public ShadeCorrectionMode ShadeCorrection { get; set; }

        /// <summary>
        /// ホワイトバランスの現在値
        /// </summary>
        public WhiteBalanceMode WhiteBalance { get; set; }


        /// <summary>
        /// ホワイトバランスのR値のオリジナル値を退避する変数
        /// </summary>
        public int WhiteBalanceRGain
        {
            // Starts at DEFAULT_GAIN_LEVEL (255) and changes only when assigned, for example by
            // Parse when ten fields are present.
            get
            {
                return this.whiteBalanceRGain;
            }
            set
            {
                this.whiteBalanceRGain = value;
            }
        }

        /// <summary>
        /// ホワイトバランスのB値のオリジナル値を退避する変数
        /// </summary>
        public int WhiteBalanceBGain
        {
            get
            {
                return this.whiteBalanceBGain;
            }
            set
            {
                this.whiteBalanceBGain = value;
            }
        }

        /// <summary>
        /// データ保持用変数
        /// </summary>
        private int pan = int.MinValue;
        /// <summary>
        /// int.MinValue marks a value that was not given; Parse leaves it in place when the
        /// matching field is null or empty.
        /// </summary>
        private int tilt = int.MinValue;
        private int zoom = int.MinValue;
        private int whiteBalanceRGain = DEFAULT_GAIN_LEVEL;
        private int whiteBalanceBGain = DEFAULT_GAIN_LEVEL;

        #endregion

        #region Method
        /// <summary>
        /// クラスの値をコピーする
        /// </summary>
        /// <param name="baseInfo">コピー元</param>
        public void Copy(PTZInfo baseInfo)
        {
            // A null source leaves every property of this instance unchanged.
            if (null != baseInfo)
            {
                this.IsApply = baseInfo.IsApply;
                this.PresetName = baseInfo.PresetName;
                this.PresetNameML = baseInfo.PresetNameML;
                this.CameraNum = baseInfo.CameraNum;
                this.Pan = baseInfo.Pan;
                this.Tilt = baseInfo.Tilt;
                this.Zoom = baseInfo.Zoom;
                this.Brightness = baseInfo.Brightness;
                this.Focus = baseInfo.Focus;
                this.FocusValue = baseInfo.FocusValue;
                this.ShadeCorrection = baseInfo.ShadeCorrection;
                this.WhiteBalance = baseInfo.WhiteBalance;
                this.WhiteBalanceRGain = baseInfo.WhiteBalanceRGain;
                this.WhiteBalanceBGain = baseInfo.WhiteBalanceBGain;
            }
        }

        #endregion
    }

    /// <summary>
    /// ホーム位置の情報を格納するクラス（PTZInfoを継承）
    /// </summary>
    public class HomeInfo : PTZInfo
    {
        #region Method

        /// <summary>
        /// Reads the home fields in order: pan, tilt, zoom and brightness, then optional focus mode
        /// and value, then optional shading, white balance and the two gains. Fewer than 4 fields,
        /// or a null array, gives an instance with only default values.
        /// </summary>
        public static HomeInfo Parse(string[] strInfos)
        {
            HomeInfo obj = new HomeInfo();

            if (null != strInfos && 4 <= strInfos.Length)
            {
                if (null != strInfos[0] && !string.IsNullOrEmpty(strInfos[0]))
                {
                    // The parsed degrees are scaled by 100 and rounded with Math.Round's default
                    // to-even rule; for example, "0.125" becomes 12.5 and then 12.
                    obj.Pan = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[0]) * 100.0);       // [度 → 0.01度単位]
                }

                if (null != strInfos[1] && !string.IsNullOrEmpty(strInfos[1]))
                {
                    obj.Tilt = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[1]) * 100.0);       // [度 → 0.01度単位]
                }

                if (null != strInfos[2] && !string.IsNullOrEmpty(strInfos[2]))
                {
                    obj.Zoom = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[2]) * 100.0);       // [倍 → 0.01倍単位]
                }

                // Brightness is required: int.Parse throws on a null, empty or non-numeric field,
                // and the exception propagates out of this method.
                obj.Brightness = int.Parse(strInfos[3]);

                // Arrays of 6 to 9 fields get the focus values but keep the default shading, white
                // balance and gains.
                if (6 <= strInfos.Length)
                {
                    // フォーカスの情報も存在する場合
                    obj.Focus = (FocusMode)(int.Parse(strInfos[4]));
                    obj.FocusValue = int.Parse(strInfos[5]);
                }

                if (10 <= strInfos.Length)
                {
                    // シェーディングの情報が存在する場合
                    obj.ShadeCorrection = (ShadeCorrectionMode)(int.Parse(strInfos[6]));
                    // Casting an int to an enum never fails, so a number with no named member,
                    // such as 1 for WhiteBalanceMode, is stored as it is.
                    obj.WhiteBalance = (WhiteBalanceMode)(int.Parse(strInfos[7]));
                    obj.WhiteBalanceRGain = int.Parse(strInfos[8]);
                    obj.WhiteBalanceBGain = int.Parse(strInfos[9]);
                }
            }

            return obj;
        }
        #endregion
    }
}
