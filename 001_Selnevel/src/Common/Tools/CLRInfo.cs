/*
 * Reads the major version of the running common language runtime from its version string, e.g.
 * "v4.0.30319" gives 4.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Selnevel.Common.Tools
{
    public class CLRInfo
    {
        /// <summary>
        /// .NET Framework のメジャーバージョンを返す
        /// </summary>
        /// <returns></returns>
        public static int GetRuntimeMajorVersion()
        {
            return int.Parse(RuntimeEnvironment.GetSystemVersion().Split('.')[0].Remove(0, 1));
        }
    }
}
