/*
 * Decides whether .NET Framework 3.5 SP1 or later can be counted as present. A running runtime of
 * major version 4 or higher answers yes at once. Otherwise the local-machine registry key for 3.5
 * must show Install equal to 1 and an SP value above 0. ReadRegistryValue opens that key, reads
 * one named value and closes the key again, and it returns null for a missing key, a missing value
 * or any exception.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// .NETのバージョンをチェック
    /// </summary>
    public class CheckDotNetFrameworkVersion
    {
        /// <summary>レジストリサブキー：.NET Framework 3.5</summary>
        private const string REGISTRY_SUB_KEY_3_5 =
            @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5";
        /// <summary>レジストリキー：インストールフラグ</summary>
        private const string REGISTRY_KEY_INSTALL = "Install";
        /// <summary>レジストリキー：サービスパック</summary>
        private const string REGISTRY_KEY_SP = "SP";

        /// <summary>
        /// インストール済みの.NET Framework 3.5SP1以降かチェック。
        /// .NET Framework 4以降がインストール済みの場合は、
        /// .NET Framework 3.5がインストールされているものとして扱う。
        /// </summary>
        /// <returns>
        /// true:インストール済み。<br/>
        /// false:未インストール。
        /// </returns>
        public static bool IsInstalled3_5SP1Later()
        {
            // .NET Framework 4以降がインストールされている場合は、
            // .NET Framework 3.5がインストールされているものとして返す。
            // .NET Framework3.5のレジストリ情報が参照できない場合があるため。
            string[]        nfVersion = RuntimeEnvironment.GetSystemVersion().Split('.');
            // The version string is parsed as in CLRInfo: "v4.0.30319" is split on dots, and "v4"
            // loses its first character, giving 4.
            int             nfMajor = int.Parse(nfVersion[0].Remove(0, 1));
            int             nfBuild = int.Parse(nfVersion[2]);
            if ( nfMajor >= 4 ) { return true; }

            // レジストリからインストール状態を取得
            string      subKey = REGISTRY_SUB_KEY_3_5;
            // The "as int?" conversion gives null when the value is absent or is not stored as an
            // integer, such as a string, so the checks below fail and false is returned.
            int?        install = ReadRegistryValue(subKey, REGISTRY_KEY_INSTALL) as int?;
            int?        spVersion = ReadRegistryValue(subKey, REGISTRY_KEY_SP) as int?;

            // Both Install equal to 1 and SP of at least 1 are required, so 3.5 with SP 0 returns
            // false.
            if ( (install != null) && (install == 1) ) {
                if ( (spVersion != null) && (spVersion > 0) ) {
                    // インストール済み
                    return true;
                }
            }

            // 未インストール
            return false;
        }

        /// <summary>
        /// レジストリから値を取得。
        /// </summary>
        /// <param name="registrySubKeyName">レジストリサブキー名</param>
        /// <param name="registryKeyName">キー名</param>
        /// <returns>
        /// null:取得した値がない。<br />
        /// 上記以外:取得した値。
        /// </returns>
        public static object ReadRegistryValue(
            string registrySubKeyName, string registryKeyName)
        {
            RegistryKey     key = null;
            object          value = null;

            try
            {
                // OpenSubKey returns null for a missing subkey, which leaves value null.
                key = Registry.LocalMachine.OpenSubKey(registrySubKeyName);
                if ( key != null )
                {
                    value = key.GetValue(registryKeyName);
                }
            }
            catch {}
            finally
            {
                // The key is closed here even when GetValue throws, and the empty catch turns any
                // exception into a null result.
                if ( key != null ) { key.Close(); }
            }

            return value;
        }
    }
}
