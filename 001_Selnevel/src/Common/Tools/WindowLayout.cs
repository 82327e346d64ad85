/*
 * Adjusts the hosting browser window. SetWindowOption hides its bars unless a registry setting
 * reports full-screen mode, and SetWindowSize resizes the page's parent window so its content area
 * matches a requested size.
 */
using System.Runtime.InteropServices; 
using System;
using SHDocVw;
using Selnevel.Common.NetWork;

namespace Selnevel.Common.Tools
{
    public class WindowLayout
    {
        private class NativeMethods
        {
            [DllImport("user32", CharSet = CharSet.Auto)]
            public static extern IntPtr GetAncestor(IntPtr hwnd, int flags);
            [DllImport("user32", CharSet = CharSet.Auto)]
            public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);
        }
        private const int HWND_TOP = 0;
        private const int SWP_NOMOVE = 0x0002;
        
        private const int WINDOW_BAR_THICKNESS = 10;
        private const int WINDOW_TITLE_THICKNESS = 32;

        public static void SetWindowOption()
        {
            // FullScreenモードかどうかをレジストリから取得し、FullScreenモードでない場合はアドレスバー等を非表示にする
            object value = RegistryControlForVBAdminTools.ReadRegistryValue(@"Software\Microsoft\Internet Explorer\Main", "FullScreen");
            // Hides the bars unless the value is the string yes in any letter case; a missing or
            // non-string value also hides them.
            if ((value is string) == false || ((string)value).Equals("yes", StringComparison.OrdinalIgnoreCase) == false)
            {
                IWebBrowser2 ie_browser = XbapFTHelper.GetWebBrowser();
                if (ie_browser != null)
                {
                    ie_browser.AddressBar = false;
                    ie_browser.MenuBar = false;
                    ie_browser.StatusBar = false;
                    ie_browser.ToolBar = 0;
                }
            }
        }

        // #:hWnd	対象のウインドウハンドル
        // #:width	リサイズするウインドウの横幅
        // #:height	リサイズするウインドウの高さ
        public static void SetWindowSize(IntPtr hWnd, int width, int height)
        {
            // Allows a 10 px border on each side, plus a 32 px title bar and a 10 px bottom
            // border. Example: 800 x 600 becomes 820 x 642.
            int frameWidth = WINDOW_BAR_THICKNESS * 2;
            int frameHeight = WINDOW_TITLE_THICKNESS + WINDOW_BAR_THICKNESS;
            const int GA_PARENT = 2;
            IntPtr parent = NativeMethods.GetAncestor(hWnd, GA_PARENT);
            // Without a parent window nothing is resized. SWP_NOMOVE keeps the window's position,
            // so only its size changes.
            if (parent != IntPtr.Zero)
            {
                NativeMethods.SetWindowPos(parent, new IntPtr(HWND_TOP), 0, 0, width + frameWidth, height + frameHeight, SWP_NOMOVE);
            }
        }
    }
}
