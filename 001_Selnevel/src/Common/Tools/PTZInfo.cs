/*
 * Holds the camera settings of one preset: position, brightness, focus, shade correction and white
 * balance, plus the names and an apply flag. Copy moves every setting over from another instance.
 * HomeInfo adds Parse, which builds an instance from a positional string array whose length
 * decides which groups are filled. Three entries fill position and zoom, five add shade
 * correction, eight white balance, nine brightness and eleven focus. Anything a short array leaves
 * out keeps the field defaults.
 */
namespace Selnevel.Common.Tools
{
    /// <summary>
    /// PTZ情報格納クラス
    /// </summary>
    public class PTZInfo
    {
        /// <summary>フォーカスモード</summary>
        public enum FocusMode
        {
            /// <summary>Auto</summary>
            Auto = 0,
            /// <summary>Infinity</summary>
            Infinity,
            /// <summary>Dome</summary>
            Dome,
            /// <summary>Manual</summary>
            Manual
        }

        /// <summary>シェード補正モード</summary>
        public enum ShadeCorrectionMode
        {
            /// <summary>Off</summary>
            Off = 0,
            /// <summary>Level1</summary>
            LV1,
            /// <summary>Level2</summary>
            LV2,
            /// <summary>Level3</summary>
            LV3,
            /// <summary>Level4</summary>
            LV4,
            /// <summary>Level5</summary>
            LV5,
            /// <summary>Level6</summary>
            LV6,
            /// <summary>Level7</summary>
            LV7,
            /// <summary>Auto</summary>
            Auto
        }

        /// <summary>ホワイトバランス動作モード</summary>
        public enum WhiteBalanceMode
        {
            /// <summary>Auto</summary>
            Auto = 0,
            /// <summary>Manual</summary>
            Manual = 2,
            /// <summary>FluorescentL</summary>
            FluorescentL,
            /// <summary>FluorescentH</summary>
            FluorescentH,
            /// <summary>FluorescentW</summary>
            FluorescentW,
            /// <summary>Sodium</summary>
            Sodium,
            /// <summary>Halogen</summary>
            Halogen,
            /// <summary>Mercury</summary>
            Mercury
        }

        /// <summary>プリセット適用可否</summary>
        private bool isApply;
        /// <summary>プリセット名称：英語・日本語表記</summary>
        private string presetName;
        /// <summary>プリセット名称：ML表記</summary>
        private string presetNameML;
        /// <summary>カメラNo</summary>
        private int cameraNum;
        /// <summary>Pan値</summary>
        private int pan = int.MinValue;
        /// <summary>Tilt値</summary>
        private int tilt = int.MinValue;
        /// <summary>Zoom値</summary>
        private int zoom = int.MinValue;
        /// <summary>明るさ</summary>
        private int brightness;
        /// <summary>フォーカスモード</summary>
        private FocusMode focus;
        /// <summary>フォーカス値</summary>
        private int focusValue;
        /// <summary>シェード補正モード</summary>
        private ShadeCorrectionMode shadeCorrection;
        /// <summary>ホワイトバランスモード</summary>
        private WhiteBalanceMode whiteBalance;
        /// <summary>ホワイトバランスR値</summary>
        private int whiteBalanceRGain = DEFAULT_GAIN_LEVEL;
        /// <summary>ホワイトバランスB値</summary>
        private int whiteBalanceBGain = DEFAULT_GAIN_LEVEL;

        /// <summary>デフォルトゲイン初期値</summary>
        public static int DEFAULT_GAIN_LEVEL = 255;

        /// <summary>プリセット適用可否</summary>
        public bool IsApply
        {
            get { return isApply; }
            set { isApply = value; }
        }

        /// <summary>プリセット名称：英語・日本語表記</summary>
        public string PresetName
        {
            get { return presetName; }
            set { presetName = value; }
        }

        /// <summary>プリセット名称：ML表記</summary>
        public string PresetNameML
        {
            get { return presetNameML; }
            set { presetNameML = value; }
        }

        /// <summary>カメラNo</summary>
        public int CameraNum
        {
            get { return cameraNum; }
            set { cameraNum = value; }
        }

        /// <summary>Pan値</summary>
        public int Pan
        {
            // Stays int.MinValue until set; HomeInfo.Parse leaves it there when the first entry is
            // empty or the array has fewer than three entries, and Tilt and Zoom follow the same
            // rule.
            get { return pan; }
            set { pan = value; }
        }

        /// <summary>Tilt値</summary>
        public int Tilt
        {
            get { return tilt; }
            set { tilt = value; }
        }

        /// <summary>Zoom値</summary>
        public int Zoom
        {
            get { return zoom; }
            set { zoom = value; }
        }

        /// <summary>明るさ</summary>
        public int Brightness
        {
            get { return brightness; }
            set { brightness = value; }
        }

        /// <summary>フォーカスモード</summary>
        public FocusMode Focus
        {
            get { return focus; }
            set { focus = value; }
        }

        /// <summary>フォーカス値</summary>
        public int FocusValue
        {
            get { return focusValue; }
            set { focusValue = value; }
        }

        /// <summary>シェード補正モード</summary>
        public ShadeCorrectionMode ShadeCorrection
        {
            // Off is 0, LV1 to LV7 are 1 to 7 and Auto is 8, so a level number maps straight onto
            // the enum.
            get { return shadeCorrection; }
            set { shadeCorrection = value; }
        }

        /// <summary>ホワイトバランスモード</summary>
        public WhiteBalanceMode WhiteBalance
        {
            // WhiteBalanceMode has no member with value 1: Auto is 0, Manual is 2, and the fixed
            // presets run from 3 to 8.
            get { return whiteBalance; }
            set { whiteBalance = value; }
        }

        /// <summary>ホワイトバランスR値</summary>
        public int WhiteBalanceRGain
        {
            // Starts at DEFAULT_GAIN_LEVEL, 255, read when the instance is created; because that
            // static field is writable, changing it alters only instances made afterwards.
            get { return whiteBalanceRGain; }
            set { whiteBalanceRGain = value; }
        }

        /// <summary>ホワイトバランスB値</summary>
        public int WhiteBalanceBGain
        {
            get { return whiteBalanceBGain; }
            set { whiteBalanceBGain = value; }
        }

        /// <summary>
        /// クラス間のデータ交換
        /// </summary>
        /// <param name="baseInfo">コピー元の表示設定</param>
        public void Copy(PTZInfo baseInfo)
        {
            // A null source leaves this instance unchanged. All fourteen properties are copied by
            // assignment; the two names become shared string references, and strings cannot be
            // changed in place.
            if (baseInfo != null)
            {
                IsApply = baseInfo.IsApply;
                PresetName = baseInfo.PresetName;
                PresetNameML = baseInfo.PresetNameML;
                CameraNum = baseInfo.CameraNum;
                Pan = baseInfo.Pan;
                Tilt = baseInfo.Tilt;
                Zoom = baseInfo.Zoom;
                Brightness = baseInfo.Brightness;
                Focus = baseInfo.Focus;
                FocusValue = baseInfo.FocusValue;
                ShadeCorrection = baseInfo.ShadeCorrection;
                WhiteBalance = baseInfo.WhiteBalance;
                WhiteBalanceRGain = baseInfo.WhiteBalanceRGain;
                WhiteBalanceBGain = baseInfo.WhiteBalanceBGain;
            }
        }
    }

    /// <summary>
    /// ホーム情報格納クラス
    /// </summary>
    public class HomeInfo : PTZInfo
    {
        /// <summary>ホームデータ変換</summary>
        /// <param name="strInfos">ホーム情報文字列</param>
        /// <returns>変換後のホームデータ</returns>
        public static HomeInfo Parse(string[] strInfos)
        {
            // Starts from the default values, so a null array returns an instance whose Pan, Tilt
            // and Zoom are still int.MinValue.
            HomeInfo result = new HomeInfo();
            //Home位置とズーム値は、定義が同じのため同じ設定を使用可能
            if (strInfos != null)
            {
                // Each group checks only the array length, so a longer array is filled group by
                // group. An entry that int.Parse cannot read throws, and nothing here catches it.
                if (strInfos.Length >= 3)
                {
                    if (!string.IsNullOrEmpty(strInfos[0]))
                    {
                        // The parsed value is scaled by 100 and rounded. If the parsed value is
                        // 0.29, the product is 28.999999999999996; rounding gives 29 where a plain
                        // cast would give 28.
                        result.Pan = (int)System.Math.Round(DoubleForVBAdminTools.Parse(strInfos[0]) * 100);
                    }
                    if (!string.IsNullOrEmpty(strInfos[1]))
                    {
                        result.Tilt = (int)System.Math.Round(DoubleForVBAdminTools.Parse(strInfos[1]) * 100);
                    }
                    if (!string.IsNullOrEmpty(strInfos[2]))
                    {
                        result.Zoom = (int)System.Math.Round(DoubleForVBAdminTools.Parse(strInfos[2]) * 100);
                    }
                }
                if (strInfos.Length >= 5)
                {
                    // Entry 3 selects the mode, and entry 4 supplies the level only when entry 3
                    // is 1.
                    int sch = int.Parse(strInfos[3]);
                    //0:OFF
                    //1:LEVEL
                    //それ以外:Auto
                    if (sch == 0)
                    {
                        result.ShadeCorrection = ShadeCorrectionMode.Off;
                    }
                    else if (sch == 1)
                    {
                        // The level is cast without a range check: "3" gives LV3, "0" gives Off
                        // and "8" gives Auto.
                        result.ShadeCorrection = (ShadeCorrectionMode)int.Parse(strInfos[4]);
                    }
                    else
                    {
                        result.ShadeCorrection = ShadeCorrectionMode.Auto;
                    }
                }
                if (strInfos.Length >= 8)
                {
                    // Entry 5 is cast straight to WhiteBalanceMode, so "2" is Manual; entries 6
                    // and 7 replace the default gains of 255.
                    result.WhiteBalance = (WhiteBalanceMode)int.Parse(strInfos[5]);
                    result.WhiteBalanceRGain = int.Parse(strInfos[6]);
                    result.WhiteBalanceBGain = int.Parse(strInfos[7]);
                }
                if (strInfos.Length >= 9)
                {
                    result.Brightness = int.Parse(strInfos[8]);
                }
                if (strInfos.Length >= 11)
                {
                    // Entry 9 is cast to FocusMode (0 Auto through 3 Manual) with no range check;
                    // entry 10 is the focus value.
                    result.Focus = (FocusMode)int.Parse(strInfos[9]);
                    result.FocusValue = int.Parse(strInfos[10]);
                }
            }
            return result;
        }
    }
}
