/*
 * Parses preset records into PresetInfo, reusing the PTZInfo fields. The layout is HomeInfo's
 * shifted by four leading fields: the apply flag, the preset name, the multilingual name and the
 * camera number.
 */
using System;

namespace Selnevel.SXGATools.Common.Tools
{
    /// <summary>
    /// プリセットの情報を格納するクラス（PTZInfoを継承）
    /// </summary>
    public class PresetInfo : PTZInfo
    {
        #region Method

        public static PresetInfo Parse(string[] strInfos)
        {
            PresetInfo obj = new PresetInfo();

            // At least eight fields are needed; with fewer, or a null array, every property keeps
            // its default.
            if (null != strInfos && 8 <= strInfos.Length)
            {
                // Only the exact string "1" counts as applied; "true", " 1" or any other text
                // gives false.
                obj.IsApply = (strInfos[0] == "1");
                obj.PresetName = strInfos[1];
                obj.PresetNameML = strInfos[2];
                // The camera number and brightness (field 7) are parsed with int.Parse, which
                // throws on empty or non-numeric text.
                obj.CameraNum = (int.Parse(strInfos[3]));

                if (null != strInfos[4] && !string.IsNullOrEmpty(strInfos[4]))
                {
                    obj.Pan = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[4]) * 100.0);       // [度 → 0.01度単位]
                }

                if (null != strInfos[5] && !string.IsNullOrEmpty(strInfos[5]))
                {
                    obj.Tilt = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[5]) * 100.0);       // [度 → 0.01度単位]
                }

                if (null != strInfos[6] && !string.IsNullOrEmpty(strInfos[6]))
                {
                    obj.Zoom = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[6]) * 100.0);       // [倍 → 0.01倍単位]
                }

                obj.Brightness = int.Parse(strInfos[7]);

                // Focus needs 10 fields, and shading, white balance and the gains need 14; a
                // 12-field array, for example, fills focus but leaves the gains at their defaults.
                if (10 <= strInfos.Length)
                {
                    // フォーカスの情報も存在する場合
                    obj.Focus = (FocusMode)(int.Parse(strInfos[8]));
                    obj.FocusValue = int.Parse(strInfos[9]);
                }

                if (14 <= strInfos.Length)
                {
                    // シェーディングの情報が存在する場合
                    obj.ShadeCorrection = (ShadeCorrectionMode)(int.Parse(strInfos[10]));
                    obj.WhiteBalance = (WhiteBalanceMode)(int.Parse(strInfos[11]));
                    obj.WhiteBalanceRGain = int.Parse(strInfos[12]);
                    obj.WhiteBalanceBGain = int.Parse(strInfos[13]);
                }
            }

            return obj;
        }

        #endregion
    }
}
