/*
 * Reads the launch mode from the LaunchMode registry value and falls back to Normal when the value
 * is absent, not an int, or not one of the enum's defined values.
 */
using Microsoft.Win32;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// 从注册表取得启动模式。
    /// </summary>
    public class LaunchModeOnRegistry
    {
        /// <summary>
        /// 启动模式
        /// </summary>
        public enum LaunchMode
        {
            /// <summary>
            /// 版本确认模式。
            /// </summary>
            VersionDisplay = 0,

            /// <summary>
            /// 替换消息模式。
            /// </summary>
            MessageDebug,

            /// <summary>
            /// 普通模式。
            /// </summary>
            Normal
        }

        //启动模式(Registry)。
        private const string REGISTRY_KEY_LAUNCHMODE = "LaunchMode";

        /// <summary>
        /// 获得启动模式。
        /// </summary>
        public static LaunchMode GetLaunchMode()
        {
            LaunchMode launchMode = LaunchMode.Normal;

            object readValue = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_LAUNCHMODE);
            // The is int test already excludes null, and a value stored as a string or any other
            // type is ignored.
            if (readValue != null && readValue is int)
            {
                launchMode = (LaunchMode)readValue;
                // Rejects numbers that have no enum member: 1 gives MessageDebug, while 7 has no
                // name and becomes Normal.
                if (System.Enum.GetName(typeof(LaunchMode), launchMode) == null)
                {
                    launchMode = LaunchMode.Normal;
                }
            }

            return launchMode;
        }
    }
}
