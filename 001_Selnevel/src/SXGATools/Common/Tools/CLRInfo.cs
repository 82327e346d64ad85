/*
 * Returns the running CLR's major version by dropping the first character of the version string's
 * first dot-separated part and parsing the rest.
 */
using System;
using System.Runtime.InteropServices;

namespace Selnevel.SXGATools.Common.Tools
{
	public class CLRInfo
    { 
		public static int GetRuntimeMajorVersion() 
		{ 
			//バージョン情報を取得(v4.0.OOOO)
			string str = RuntimeEnvironment.GetSystemVersion(); 
			string[] tmpStrArr = str.Split(new char[] { '.' });
			string verStr = tmpStrArr[0].Remove(0, 1);
			return int.Parse(verStr);
		} 
	}
}
