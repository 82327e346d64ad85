/*
 * Loads MSVCR80.dll inside a Windows activation context built from a manifest resource in the WPF
 * PresentationHostDLL.dll, so the side-by-side runtime is resolved through that manifest. LoadDLL
 * creates and activates the context, makes one call into the DLL, then deactivates and releases
 * the context in reverse order.
 */
using System;
using System.Runtime.InteropServices;

namespace Selnevel.Common.Tools
{
    //========================================================================
    // CRuntime DLL のロード処理クラス
    //========================================================================
    public class LoadCRuntimeDLL
    {
        #region DLL Import
        /// <summary>
        /// Managed layout of the Win32 ACTCTX structure; the field order must match the native one
        /// because the struct is passed by reference to CreateActCtx.
        /// </summary>
        private struct ACTCTX
        {
            public int cbSize;
            public uint dwFlags;
            public string lpSource;
            public ushort wProcessorArchitecture;
            public ushort wLangId;
            public string lpAssemblyDirectory;
            public IntPtr lpResourceName;
            public string lpApplicationName;
            public IntPtr hModule;
        }

        [DllImport("kernel32.dll", EntryPoint = "CreateActCtx")]
        static extern IntPtr CreateActCtx(ref ACTCTX actCtx);

        [DllImport("kernel32.dll", EntryPoint = "ActivateActCtx")]
        static extern bool ActivateActCtx(IntPtr actCtxHandle, out IntPtr cookie);

        [DllImport("kernel32.dll", EntryPoint = "DeactivateActCtx")]
        static extern bool DeactivateActCtx(Int32 flags, IntPtr cookie);

        [DllImport("kernel32.dll", EntryPoint = "ReleaseActCtx")]
        static extern void ReleaseActCtx(IntPtr actCtx);

        [DllImport("MSVCR80.dll", EntryPoint = "atoi")]
        static extern int atoi(String str);
        #endregion

        public static void LoadDLL()
        {
            ACTCTX actCtx = new ACTCTX();
            // cbSize must be the marshaled size of the structure, and that size depends on pointer
            // width.
            actCtx.cbSize = Marshal.SizeOf(actCtx);
            actCtx.dwFlags = 8;
            // IntPtr.Size is 8 in a 64-bit process, which picks the Framework64 copy of the DLL so
            // that its bitness matches the process.
            if (IntPtr.Size == 8)
                actCtx.lpSource = Environment.GetEnvironmentVariable("WINDIR") + "\\Microsoft.NET\\Framework64\\v3.0\\WPF\\PresentationHostDLL.dll";
            else
                actCtx.lpSource = Environment.GetEnvironmentVariable("WINDIR") + "\\Microsoft.NET\\Framework\\v3.0\\WPF\\PresentationHostDLL.dll"; ;
            actCtx.lpResourceName = (IntPtr)2;

            IntPtr ctxPtr = CreateActCtx(ref actCtx);
            // CreateActCtx returns INVALID_HANDLE_VALUE (-1) on failure; in that case nothing is
            // activated and MSVCR80.dll is not touched.
            if (ctxPtr != new IntPtr(-1))
            {
                IntPtr cookie;
                ActivateActCtx(ctxPtr, out cookie);

                // The first call to a DllImport entry point loads its DLL, so calling atoi here
                // binds MSVCR80.dll while the context is active; the result is discarded.
                atoi("0");

                DeactivateActCtx(0, cookie);
                ReleaseActCtx(ctxPtr);
            }
        }
    }
}
