/*
 * Declares the COM service-provider interface by its IID, so QueryService can be called through an
 * IUnknown-based runtime wrapper.
 */
using System;
using System.Runtime.InteropServices;

namespace Selnevel.Common.NetWork
{
    /// <summary>
    /// COMのIServiceProvider（System.IServiceProviderではなく、XbapFTHelperがQueryServiceを呼ぶためのもの）
    /// </summary>
    [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IServiceProvider
    {
        IntPtr QueryService(ref Guid guidService, ref Guid riid);
    }
}
