/*
 * Reaches the web browser hosting an XBAP through COM. The WPF client site is asked for a service
 * provider, which is queried for the browser application service to get an IWebBrowser2.
 * GetHostWindow and GetHostName both start from that browser. Failures come back as null or an
 * empty string, except for a location in GetHostName that Uri cannot parse.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Reflection;
using SHDocVw;

namespace Selnevel.SXGATools.Common.NetWork
{
    /// <summary>
    /// XBAPで使用する機能を提供するクラス
    /// </summary>
    /// <remarks>
    /// https://docs.microsoft.com/en-us/previous-versions/windows/internet-explorer/ie-developer/platform-apis/bb545934(v=vs.85) から抜粋
    /// </remarks>
    public class XbapFTHelper
    {
        //--------------------------------------------------
        // Private Member Variables.
        //--------------------------------------------------
        #region

        private static readonly Guid SID_SWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
        #endregion

        //--------------------------------------------------
        // Public Members.
        //--------------------------------------------------
        #region

        /// <summary>
        /// XBAPが動作しているブラウザのWebBrowser2インスタンスを取得する。
        /// </summary>
        public static SHDocVw.IWebBrowser2 GetWebBrowser()
        {
            //---------------------------------------------------------
            // XBAPが動作しているブラウザのWebBrowser2インスタンスを取得する。
            //---------------------------------------------------------
            try
            {
                // ClientSite is null when the application is not hosted in a browser, so there is
                // nothing to query.
                if (BrowserInteropHelper.ClientSite == null)
                {
                    return null;
                }

                //------------------------------
                // COMオブジェクトを取得する
                //------------------------------
                IntPtr clientSiteUnknown = Marshal.GetIUnknownForObject(BrowserInteropHelper.ClientSite);
                IntPtr serviceProvider;
                Guid serviceProviderIid = typeof(IServiceProvider).GUID;
                // A failed QueryInterface leaves serviceProvider zero; GetObjectForIUnknown then
                // throws, and the outer catch returns null.
                Marshal.QueryInterface(clientSiteUnknown, ref serviceProviderIid, out serviceProvider);

                //----------------
                // webBrowser取得
                //----------------
                IServiceProvider serviceProviderObject = (IServiceProvider)Marshal.GetObjectForIUnknown(serviceProvider);
                // The runtime wrapper holds its own reference, so the reference added by
                // QueryInterface is released right away.
                Marshal.Release(serviceProvider);
                Guid sid = SID_SWebBrowserApp;
                Guid webBrowserIid = typeof(IWebBrowser2).GUID;
                IntPtr serviceAddr = serviceProviderObject.QueryService(ref sid, ref webBrowserIid);

                try
                {
                    //-----------------------------------------------------------
                    // WebBrowser2インスタンスをマネージドコードで扱えるように変換する
                    //-----------------------------------------------------------
                    return (IWebBrowser2)Marshal.GetObjectForIUnknown(serviceAddr);
                }
                finally
                {
                    // Releases the reference QueryService returned once the wrapper has taken its
                    // own, whether or not the cast succeeds.
                    Marshal.Release(serviceAddr);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// IE内のアクティブな親フレームのウィンドウを取得する。
        /// </summary>
        public static object GetHostWindow()
        {
            //--------------------------------
            // WebBrowser2インスタンスを取得する
            //--------------------------------
            IWebBrowser2 browser = GetWebBrowser();
            if (browser == null)
            {
                return null;
            }

            //----------------------------------
            // 親フレームのウィンドウを取得する
            //----------------------------------
            object parentframe = browser.Parent;
            // A browser whose Parent is itself has no enclosing frame, so there is no host window
            // to return.
            if (parentframe == browser)
            {
                return null;
            }

            //----------------
            // parentWindow取得
            //----------------
            try
            {
                // The mhtmlfile type serves only as a late-binding entry point for InvokeMember on
                // the COM objects: first parentWindow of the parent frame is read, then that
                // window's parent. A missing ProgID or member throws and yields null.
                Type type = Type.GetTypeFromProgID("mhtmlfile");
                object parentWindow = type.InvokeMember("parentWindow",
                                                        BindingFlags.GetProperty,
                                                        null, parentframe, null);
                return type.InvokeMember("parent", BindingFlags.GetProperty,
                                            null, parentWindow, null);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// XBAPが動作しているサーバのスキームとホスト部分を取得する。
        /// </summary>
        public static string GetHostName()
        {
            //--------------------------------
            // WebBrowser2インスタンスを取得する
            //--------------------------------
            IWebBrowser2 browser = GetWebBrowser();
            if (browser == null)
            {
                return String.Empty;
            }

            //------------------------
            // ホスト名を取得＆切り出し
            //------------------------
            Uri uri = new Uri(browser.LocationURL);
            return uri.GetLeftPart(UriPartial.Authority);
        }

        #endregion
    }
}
