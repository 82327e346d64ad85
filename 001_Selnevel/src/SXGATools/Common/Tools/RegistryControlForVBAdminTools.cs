/*
 * Reads, writes and deletes values under HKEY_CURRENT_USER, by default in one fixed subkey; each
 * overload without a subkey argument forwards to the form that takes one, passing that subkey.
 * Every operation swallows all exceptions, so callers learn of a failure only through a null read
 * result. Each opened key is closed in a finally block.
 */
using Microsoft.Win32;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// VB管理者ツールのレジストリ回りの処理を行うメソッド群を提供するクラス
    /// </summary>
    public class RegistryControlForVBAdminTools
    {
        #region Constract

        /// <summary>
        /// レジストリのサブキー名 (書き込み／読み込み対象。固定文字列)
        /// </summary>
        private const string REGISTRY_SUB_KEY_NAME = @"SOFTWARE\Selnevel\WebView\VBAdminWeb\1.0";

        #endregion

        /// <summary>
        /// レジストリの値を読み込む
        /// </summary>
        /// <param name="registryKeyName">値を取得するレジストリのキー名</param>
        /// <returns>
        /// <para>指定したキーにある値</para>
        /// <para>読み込みに失敗した場合は、null を返す</para>
        /// </returns>
        public static object ReadRegistryValue(string registryKeyName)
        {
            return ReadRegistryValue(REGISTRY_SUB_KEY_NAME, registryKeyName);
        }

        /// <summary>
        /// レジストリの値を読み込む (HKEY_CURRENT_USER)
        /// </summary>
        /// <param name="registrySubKeyName">値を取得するレジストリのサブキー名 </param>
        /// <param name="registryKeyName">値を取得するレジストリのキー名</param>
        /// <returns>
        /// <para>指定したキーにある値</para>
        /// <para>読み込みに失敗した場合は、null を返す</para>
        /// </returns>
        public static object ReadRegistryValue(string registrySubKeyName, string registryKeyName)
        {
            RegistryKey parentKey = null;
            object obj = null;
            try
            {
                // Opened read-only; a missing subkey makes OpenSubKey return null, which leaves
                // obj null, and a missing value does the same.
                parentKey = Registry.CurrentUser.OpenSubKey(registrySubKeyName);
                if (null != parentKey)
                {
                    obj = parentKey.GetValue(registryKeyName);
                }
            }
            catch { }
            finally
            {
                if (null != parentKey)
                {
                    parentKey.Close();
                }
            }
            // Null covers a missing subkey, a missing value and any exception such as denied
            // access, so callers cannot tell these cases apart.
            return obj;
        }

        /// <summary>
        /// レジストリへ値を書き込む
        /// </summary>
        /// <param name="registryKeyName">値を取得するレジストリのキー名</param>
        /// <param name="value">設定したい値</param>
        /// <param name="valueKind">設定したい値の型</param>
        public static void WriteRegistryValue(string registryKeyName, object value, RegistryValueKind valueKind)
        {
            WriteRegistryValue(REGISTRY_SUB_KEY_NAME, registryKeyName, value, valueKind);
        }

        /// <summary>
        /// レジストリへ値を書き込む
        /// </summary>
        /// <param name="registrySubKeyName">値を取得するレジストリのサブキー名 </param>
        /// <param name="registryKeyName">値を取得するレジストリのキー名</param>
        /// <param name="value">設定したい値</param>
        /// <param name="valueKind">設定したい値の型</param>
        public static void WriteRegistryValue(string registrySubKeyName, string registryKeyName, object value, RegistryValueKind valueKind)
        {
            RegistryKey parentKey = null; ;

            try
            {
                // CreateSubKey opens the subkey for writing and creates it, with any missing
                // parents, when it does not exist, so a first write needs no setup.
                parentKey = Registry.CurrentUser.CreateSubKey(registrySubKeyName);
                if (null != parentKey)
                {
                    // SetValue throws when the value cannot be stored as valueKind; the catch
                    // below discards that, so a failed write silently leaves the old value.
                    parentKey.SetValue(registryKeyName, value, valueKind);
                }
            }
            catch { }
            finally
            {
                if (null != parentKey)
                {
                    parentKey.Close();
                }
            }
        }

        /// <summary>
        /// レジストリの値を削除する
        /// </summary>
        /// <param name="registryKeyName">削除対象のレジストリのキー</param>
        public static void DeleteRegistryValue(string registryKeyName)
        {
            DeleteRegistryValue(REGISTRY_SUB_KEY_NAME, registryKeyName);
        }

        /// <summary>
        /// レジストリの値を削除する
        /// </summary>
        /// <param name="registrySubKeyName">値を取得するレジストリのサブキー名 </param>
        /// <param name="registryKeyName">値を取得するレジストリのキー名</param>
        public static void DeleteRegistryValue(string registrySubKeyName, string registryKeyName)
        {
            RegistryKey parentKey = null;
            try
            {
                // The second argument opens the key as writable, which DeleteValue needs.
                parentKey = Registry.CurrentUser.OpenSubKey(registrySubKeyName, true);
                if (null != parentKey)
                {
                    // DeleteValue throws when the value is absent; that exception is swallowed, so
                    // deleting a missing value quietly does nothing.
                    parentKey.DeleteValue(registryKeyName);
                }
            }
            catch { }
            finally
            {
                if (null != parentKey)
                {
                    parentKey.Close();
                }
            }
        }
    }
}
