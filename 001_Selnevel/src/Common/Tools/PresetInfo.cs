/*
 * Builds a PresetInfo from the string fields a network device reports for one preset, reading them
 * in a fixed order with one running index. Each field group is read only when the array is long
 * enough to hold it, so a shorter reply leaves the later properties at their defaults. For the
 * China destination the multilingual name is absent, so every later field sits one position
 * earlier and each length threshold is one lower.
 */
using System;
using static Selnevel.Common.NetWork.ConnectionData;

namespace Selnevel.Common.Tools
{
    ///////////////////////////////////////////////////////////////
    /// <summary>プリセットの情報を格納するクラスです。</summary>
    public class PresetInfo : PTZInfo
    {
        /// <summary>
        /// ネットワーク機器から受信した情報を解析します。
        /// </summary>
        public static PresetInfo Parse(string[] strInfos, Destination modelDestination = Destination.Global)
        {
            PresetInfo info = new PresetInfo();

            if ((strInfos != null))
            {
                // Shared by every group below, so each group starts where the previous one ended
                // and the groups must keep this order.
                int intIndex = 0;

                if (strInfos.Length >= ((modelDestination == Destination.China) ? 6 : 7))
                {
                    info.IsApply = (strInfos[intIndex++] == "1");
                    info.PresetName = strInfos[intIndex++];
                    if (modelDestination != Destination.China)
                    {
                        info.PresetNameML = strInfos[intIndex++];
                    }
                    else
                    {
                        info.PresetNameML = string.Empty;
                    }

                    info.CameraNum = int.Parse(strInfos[intIndex++]);

                    // The index is advanced inside the test, so strInfos[intIndex - 1] is the
                    // field just checked. An empty field leaves Pan unset, and values are scaled
                    // by 100: "12.34" becomes 1234.
                    if (!string.IsNullOrEmpty(strInfos[intIndex++]))
                    {
                        info.Pan = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[intIndex - 1]) * 100);
                    }

                    if (!string.IsNullOrEmpty(strInfos[intIndex++]))
                    {
                        info.Tilt = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[intIndex - 1]) * 100);
                    }

                    if (!string.IsNullOrEmpty(strInfos[intIndex++]))
                    {
                        info.Zoom = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[intIndex - 1]) * 100);
                    }
                }

                // Shading correction takes two fields. A switch value of 0 means Off, 1 means the
                // mode is taken from the next field, and any other value means Auto.
                if (strInfos.Length >= ((modelDestination == Destination.China) ? 8 : 9))
                {
                    int intParam = int.Parse(strInfos[intIndex++]);
                    if (intParam == 0)
                    {
                        info.ShadeCorrection = ShadeCorrectionMode.Off;
                    }
                    else if (intParam == 1)
                    {
                        info.ShadeCorrection = (ShadeCorrectionMode)int.Parse(strInfos[intIndex]);
                    }
                    else
                    {
                        info.ShadeCorrection = ShadeCorrectionMode.Auto;
                    }
                    // Steps past the mode field even when it was not read, which keeps white
                    // balance at index 9, or 8 for China.
                    intIndex++;
                }

                if (strInfos.Length >= ((modelDestination == Destination.China) ? 11 : 12))
                {
                    info.WhiteBalance = (WhiteBalanceMode)int.Parse(strInfos[intIndex++]);
                    info.WhiteBalanceRGain = int.Parse(strInfos[intIndex++]);
                    info.WhiteBalanceBGain = int.Parse(strInfos[intIndex++]);
                }

                if (strInfos.Length >= ((modelDestination == Destination.China) ? 12 : 13))
                {
                    info.Brightness = int.Parse(strInfos[intIndex++]);
                }
                
                if (strInfos.Length >= ((modelDestination == Destination.China) ? 14 : 15))
                {
                    info.Focus = (FocusMode)int.Parse(strInfos[intIndex++]);
                    info.FocusValue = int.Parse(strInfos[intIndex++]);
                }
            }

            // int.Parse throws on non-numeric text, so a malformed numeric field stops parsing,
            // while a null array yields a default PresetInfo.
            return info;
        }
    }
}
