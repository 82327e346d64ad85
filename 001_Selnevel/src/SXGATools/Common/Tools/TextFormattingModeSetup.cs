using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// テキストの描画モードの設定を行うクラス
    /// （.NET Framework 4 以上で、en/fr/it/de/es 以外の言語の場合のみ設定する）
    /// </summary>
    public class TextFormattingModeSetup
    {
        public static void SetTextFormattingMode(DependencyObject element)
        {
            try
            {
                // TwoLetterISOLanguageName gives "ja" for Japanese, which passes the filter, while
                // any English culture gives "en", which does not.
                string cultureCode = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
                if ((4 <= CLRInfo.GetRuntimeMajorVersion())
                    && (!cultureCode.Equals("en", StringComparison.CurrentCultureIgnoreCase) &&
                        !cultureCode.Equals("fr", StringComparison.CurrentCultureIgnoreCase) &&
                        !cultureCode.Equals("it", StringComparison.CurrentCultureIgnoreCase) &&
                        !cultureCode.Equals("de", StringComparison.CurrentCultureIgnoreCase) &&
                        !cultureCode.Equals("es", StringComparison.CurrentCultureIgnoreCase)))
                {
                    Type type = Type.GetType("System.Windows.Media.TextOptions, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                    if (null != type)
                    {
                        MethodInfo method = type.GetMethod("SetTextFormattingMode");
                        if (null != method)
                        {
                            // The method is static, so the target is null; the arguments are the
                            // element and the integer 1.
                            method.Invoke(null, new object[] { element, 1 });
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
