/*
 * Reaches the browser that hosts a WPF browser application through COM. GetWebBrowser asks the
 * client site's service provider for the browser object, and the other helpers use that object to
 * find the host window, read the page origin or set status text. When no browser can be reached,
 * each of these helpers returns null or empty, or does nothing, so callers must handle that case.
 * GetDpi stands apart and reads a WPF window's screen resolution through GDI+.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Drawing;
using System.Runtime.InteropServices;
using SHDocVw;
using System.Reflection;

namespace Selnevel.Common.NetWork
{
    public class XbapFTHelper
    {
        // # SID_SWebBrowserAppのGUID
        private static readonly Guid SID_SWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");

        //----------------------------------------------------------------------
        // IWebBrowser2取得
        //----------------------------------------------------------------------
        public static IWebBrowser2 GetWebBrowser()
        {
            // Any COM or cast failure yields null, the same result as having no client site.
            try
            {
                if (BrowserInteropHelper.ClientSite == null) { return null; }
                IntPtr clientSitePointer = Marshal.GetIUnknownForObject(BrowserInteropHelper.ClientSite);
                Guid guid = typeof(IServiceProvider).GUID;
                IntPtr serviceProviderPointer;
                // The client site is queried for a service provider, whose QueryService then
                // returns the browser interface; the service-provider and browser pointers are
                // released after being wrapped.
                Marshal.QueryInterface(clientSitePointer, ref guid, out serviceProviderPointer);
                IServiceProvider hostServices = (IServiceProvider)Marshal.GetObjectForIUnknown(serviceProviderPointer);
                Marshal.Release(serviceProviderPointer);

                Guid serviceGuid = SID_SWebBrowserApp;
                Guid interfaceGuid = typeof(IWebBrowser2).GUID;
                var pointer = hostServices.QueryService(ref serviceGuid, ref interfaceGuid);
                try
                {
                    return (IWebBrowser2)Marshal.GetObjectForIUnknown(pointer);
                }
                finally
                {
                    // Released in finally so the raw reference is dropped even if the cast fails;
                    // the returned wrapper holds its own reference.
                    Marshal.Release(pointer);
                }
            }
            catch
            {
                return null;
            }
        }

        //----------------------------------------------------------------------
        //  WindowsFormsHostでウィンドウを作っているWindow（ページを表示しているWindow）を取得
        //----------------------------------------------------------------------
        public static object GetHostWindow()
        {
            IWebBrowser2 webBrowser = GetWebBrowser();

            if (webBrowser == null) { return null; }

            // これはHTMLDocumentを返すらしい
            object oForms = webBrowser.Parent;

            // When Parent returns the browser itself there is no containing document, so no window
            // can be found.
            if (oForms == webBrowser)
            {
                return null;
            }
            try
            {
                // Late-bound calls through the mhtmlfile COM type read parentWindow and then
                // parent; any failure returns null.
                Type htmlWindow2Type = Type.GetTypeFromProgID("mhtmlfile");
                object objWindow = htmlWindow2Type.InvokeMember("parentWindow", BindingFlags.GetProperty, null, oForms, null);
                return htmlWindow2Type.InvokeMember("parent", BindingFlags.GetProperty, null, objWindow, null);
            }
            catch
            {
                return null;
            }
        }

        //----------------------------------------------------------------------
        //  XBAPのURIからHostNameを取得
        //----------------------------------------------------------------------
        public static string GetHostName()
        {
            IWebBrowser2 webBrowser = GetWebBrowser();

            if (webBrowser == null) { return string.Empty; }

            Uri uri = new Uri(webBrowser.LocationURL);

            return uri.GetLeftPart(UriPartial.Authority);

        }

        /// <summary>
        /// dpiX and dpiY keep their incoming values when the window, its handle source or the
        /// Graphics object cannot be obtained.
        /// </summary>
        public static void GetDpi(Window window, ref float dpiX, ref float dpiY)
        {
            if (null != window)
            {
                WindowInteropHelper interop = new WindowInteropHelper(window);
                if (null != interop)
                {
                    HwndSource hwnd = HwndSource.FromHwnd(interop.Handle);
                    if (null != hwnd)
                    {
                        Graphics graphics = Graphics.FromHwnd(hwnd.Handle);
                        if (null != graphics)
                        {
                            dpiX = graphics.DpiX;
                            dpiY = graphics.DpiY;
                        }
                    }
                }
            }
        }

        //----------------------------------------------------------------------
        // IEの参照できるかどうか
        //true 通常ブラウザ
        //false XBAP
        //----------------------------------------------------------------------
        public static bool IsBrowserTypeIE()
        {
            // True whenever GetWebBrowser finds a browser object, false outside such a host.
            if (GetWebBrowser() == null) { return false; }
            return true;
        }

        //----------------------------------------------------------------------
        //IE ステータスバーへのメッセージ
        //----------------------------------------------------------------------
        public static void SetStatusBarText(string message)
        {
            // Does nothing when no browser can be reached.
            IWebBrowser2 webBrowser = GetWebBrowser();
            if (webBrowser != null)
            {
                webBrowser.StatusText = message;
            }
        }
    }
}
