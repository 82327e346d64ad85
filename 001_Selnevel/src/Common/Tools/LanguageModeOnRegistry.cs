/*
 * Reads, writes and deletes the display language mode, which is kept as a string registry value
 * through RegistryControlForVBAdminTools.
 */
using System;
using Microsoft.Win32;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// 表示言語モード参照用クラス
    /// </summary>
    public class LanguageModeOnRegistry
    {
        /// <summary>表示言語モード取得用レジストリキー名</summary>
        private const string REGISTRY_KEY_LANGUAGE = "LangMode";

        /// <summary>
        /// 表示言語モード取得処理
        /// </summary>
        /// <returns>表示言語モード</returns>
        public static string GetLanguageData()
        {
            object value = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_LANGUAGE);
            // A missing value, or one stored with a non-string type, comes back as an empty
            // string, so callers never get null here.
            if (value is string)
            {
                return (string)value;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 表示言語モード設定処理
        /// </summary>
        /// <param name="language">表示言語モード</param>
        public static void SetLanguageData(string language)
        {
            // Null or empty input is ignored rather than written, so removing the setting needs
            // ClearLanguageData.
            if (!string.IsNullOrEmpty(language))
            {
                RegistryControlForVBAdminTools.WriteRegistryValue(REGISTRY_KEY_LANGUAGE, language, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// 表示言語モード削除処理
        /// </summary>
        public static void ClearLanguageData()
        {
            RegistryControlForVBAdminTools.DeleteRegistryValue(REGISTRY_KEY_LANGUAGE);
        }
    }
}
