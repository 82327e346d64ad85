using System;
using System.Globalization;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// VB Administrator Tools独自のdouble型コンバートクラスです。
    /// </summary>
    public class DoubleForVBAdminTools
    {
        //カルチャ情報文字列。
        private const string CUILTURE_STRING = "ja-JP";

        /// <summary>文字列を数値に変換します。</summary>
        public static double Parse(string s)
        {
            // Parsing uses ja-JP number rules whatever the thread culture is, so "." is the
            // decimal separator.
            return Double.Parse(s,
                (new CultureInfo(CUILTURE_STRING)).NumberFormat);
        }

        /// <summary>文字列を数値に変換します。</summary>
        public static bool TryParse(string s, out double result)
        {
            return Double.TryParse(s,
                NumberStyles.Float,
                (new CultureInfo(CUILTURE_STRING)).NumberFormat,
                out result);
        }

        /// <summary>実数を文字列に変換し、カンマ(,)をピリオド(.)に変換して返します。</summary>
        public static string ConvertString(double d)
        {
            // Formats with the current culture and turns commas into periods. In cultures that use
            // a comma as the decimal separator this gives a period; group separators are not used
            // by the default format.
            return d.ToString().Replace(",", ".");
        }

        /// <summary>実数を文字列に変換し、カンマ(,)をピリオド(.)に変換して返します。</summary>
        public static string ConvertString(double d, bool isUseFormat)
        {
            // With isUseFormat the result gets exactly two decimals: "1.5" becomes "1.50", "2"
            // becomes "2.00", "1.239" becomes "1.23", truncated rather than rounded. Exponent
            // forms such as "1E-05" only get ".00" added; those with a fractional mantissa such as
            // "1.5E-05" are left as they are.
            string str = d.ToString().Replace(",", ".");

            if (isUseFormat)
            {
                //フォーマットを行う。
                string[] parts = str.Split(new char[] { '.' });
                if (parts.Length == 2 && parts[1].IndexOf('E') >= 0)
                {
                    //指数表記の仮数部はそのまま返す。
                }
                else if (parts.Length == 2)
                {
                    switch (parts[1].Length)
                    {
                        case 2:
                            break;
                        case 1:
                            str += "0";
                            break;
                        default:
                            str = parts[0] + '.' + parts[1].Remove(2);
                            break;
                    }
                }
                else
                {
                    str += ".00";
                }
            }

            return str;
    	}
	}
}
