/*
 * Holds display-language codes and tells whether a language name belongs to the global model set,
 * matching only its leading subtag and ignoring case.
 */
using System;
using System.Linq;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// 表示言語の定義
    /// </summary>
    public static class ViewLanguage
    {
        public const string EN = "en";
        public const string ZH = "zh";
        /// <summary>簡体字中国語のファイルを置くフォルダ名</summary>
        public const string ZH_HANS = "zh-Hans";

        /// <summary>グローバルモデルの言語（AdminSetParameter.LanguageTypeのうちzh以外）</summary>
        private static readonly string[] GLOBAL_LANGUAGES = { EN, "ja", "fr", "it", "de", "es" };

        /// <summary>
        /// グローバルモデルに含まれる言語ならtrue（"en-US"のような名前は先頭の言語コードで判定）
        /// </summary>
        public static bool IsGlobalModel(string lang)
        {
            if (string.IsNullOrEmpty(lang)) { return false; }
            // Keeps the part before the first hyphen, so "en-US" gives "en", and "zh-Hans" gives
            // "zh", which the list does not contain.
            string twoLetter = lang.Split('-')[0];
            return GLOBAL_LANGUAGES.Any(l => l.Equals(twoLetter, StringComparison.OrdinalIgnoreCase));
        }
    }
}
