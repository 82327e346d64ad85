/*
 * Keeps the user's language choice as a single string value named by REGISTRY_KEY_LANGUAGE,
 * reading, writing and deleting it through RegistryControlForVBAdminTools under that class's fixed
 * subkey.
 */
using Microsoft.Win32;
using System;

namespace Selnevel.SXGATools.Common.Tools
{
    /// <summary>
    /// レジストリ：言語設定に対しての処理を行うクラス
    /// </summary>
    public class LanguageModeOnRegistry
    {
        #region Constract

        /// <summary>
        /// 言語設定保存 レジストリキー名
        /// </summary>
        private const string REGISTRY_KEY_LANGUAGE = "LangMode";

        #endregion

        /// <summary>
        /// Returns the stored value only when it is a string; a missing value, a failed read or a
        /// value of another registry type all give string.Empty.
        /// </summary>
        public static string GetLanguageData()
        {
            object settingValue = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_LANGUAGE);
            if ((null != settingValue) && (settingValue is string))
            {
                return (string)settingValue;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Null or empty input is ignored, so the previous setting stays; ClearLanguageData is the
        /// way to remove it.
        /// </summary>
        public static void SetLanguageData(string language)
        {
            if (!string.IsNullOrEmpty(language))
            {
                RegistryControlForVBAdminTools.WriteRegistryValue(REGISTRY_KEY_LANGUAGE, language, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// 言語設定をクリアする
        /// </summary>
        public static void ClearLanguageData()
        {
            RegistryControlForVBAdminTools.DeleteRegistryValue(REGISTRY_KEY_LANGUAGE);
        }
    }
}
