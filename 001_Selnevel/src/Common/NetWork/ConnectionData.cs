/*
 * Loads, saves, deletes and checks stored camera connection settings (host, credentials, SSL flag,
 * camera capability bits, model destination, proxy credentials) in the registry through
 * RegistryControlForVBAdminTools. Every operation first decides between browser-hosted mode, when
 * BrowserInteropHelper.Source is a non-file URI, and local mode. In browser mode, settings are
 * keyed by the page's scheme plus authority, and host and SSL come from the URL. In local mode
 * they sit under one fixed key, and host and SSL are stored in the array itself. Passwords are
 * saved as Base64 of current-user DPAPI output, and the default constructor loads the stored
 * values at once.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Interop;
using Selnevel.Common.Tools;

namespace Selnevel.Common.NetWork
{
    public class ConnectionData
    {
        private const string REGISTRY_KEY_LOCAL_CONNECTION_DATA = @"ConnectionData";
        /// <summary>
        /// UTF-8 is used both ways: to get bytes before DPAPI protection and to turn unprotected
        /// bytes back into text.
        /// </summary>
        private Encoding encoding = Encoding.GetEncoding("UTF-8");

        /// <summary>
        /// Only two distinct values exist: HTTP, NonSSL and Http equal Nomal (0), and HTTPS and
        /// Https equal SSL (1), so any comparison against an alias is a comparison against one of
        /// these two.
        /// </summary>
        public enum ConnectionType
        {
            Nomal = 0,
            SSL = 1,
            HTTP = Nomal,
            NonSSL = Nomal,
            Http = Nomal,
            HTTPS = SSL,
            Https = SSL,
        };
        /// <summary>
        /// Capability bits combined with |; they match the bit values stored in the registry as a
        /// decimal integer string, e.g. "5" means SupportPTZ plus SupportDome.
        /// </summary>
        [Flags]
        public enum CameraType
        {
            None = 0x00,
            SupportPTZ = 0x01,
            SupportFocus = 0x02,
            SupportDome = 0x04,
        };
        /// <summary>
        /// Stored as its integer text by SetConnectionData; Enum.Parse also accepts that numeric
        /// text when reading it back.
        /// </summary>
        public enum Destination
        {
            Global,
            China
        }
        public string HostName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public ConnectionType ConnectType { get; set; }
        public CameraType CamType { get; set; }
        public Destination ModelDestination { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyPassword { get; set; }

        public string HostNameForWindowTitle
        {
            get
            {
                // The count of ':'-separated parts tells the host forms apart: two parts for
                // "name:port", and four to nine for a bracketed IPv6 address plus port, e.g.
                // "[fe80::1]:443" splits into 4 parts.
                int splitedLength = HostName.Split(new char[] { ':' }).Length;
                string defaultPortForSetting = ConnectType == ConnectionType.Nomal ? ":80" : ":443";
                // IPv6での検出条件
                if ((splitedLength >= 4 && splitedLength <= 9 && HostName.StartsWith("[") && HostName.EndsWith("]" + defaultPortForSetting)) ||
                    // # IPv4 or 名前付けでの検出条件(例）192.168.0.1:80
                    (splitedLength == 2 && HostName.EndsWith(defaultPortForSetting))) 
                {
                    // Cutting the port's length off the end keeps the brackets of an IPv6 host, so
                    // "[fe80::1]:443" becomes "[fe80::1]".
                    return HostName.Remove(HostName.Length - defaultPortForSetting.Length);
                }
                return HostName;
            }
        }

        /// <summary>
        /// Sets every field to its default first, so any value the registry lacks, or any entry too
        /// short to fill a field, keeps that default after GetConnectionData runs.
        /// </summary>
        public ConnectionData()
        {
            HostName = string.Empty;
            UserName = string.Empty;
            Password = string.Empty;
            ConnectType = ConnectionType.Nomal;
            CamType = CameraType.None;
            ModelDestination = Destination.Global;
            ProxyUserName = string.Empty;
            ProxyPassword = string.Empty;
            GetConnectionData();
        }

        /// <summary>
        /// Copies the fields of another instance without reading the registry; a null argument
        /// gives the same defaults as the other constructor, minus the registry load.
        /// </summary>
        public ConnectionData(ConnectionData connectionData)
        {
            if (connectionData != null)
            {
                HostName = connectionData.HostName;
                UserName = connectionData.UserName;
                Password = connectionData.Password;
                ConnectType = connectionData.ConnectType;
                CamType = connectionData.CamType;
                ModelDestination = connectionData.ModelDestination;
                ProxyUserName = connectionData.ProxyUserName;
                ProxyPassword = connectionData.ProxyPassword;
            }
            else
            {
                HostName = string.Empty;
                UserName = string.Empty;
                Password = string.Empty;
                ConnectType = ConnectionType.Nomal;
                CamType = CameraType.None;
                ModelDestination = Destination.Global;
                ProxyUserName = string.Empty;
                ProxyPassword = string.Empty;
            }
        }

        //======================================================================
        // 接続情報を取得
        //======================================================================
        private void GetConnectionData()
        {
            // Browser mode. Stored array layout: [0] user, [1] protected password, [2] camera
            // bits, [3] destination, [4] proxy user, [5] protected proxy password.
            if (BrowserInteropHelper.Source != null && !BrowserInteropHelper.Source.IsFile)
            {
                //----------------------------------
                // ブラウザから接続情報を取得
                //----------------------------------
                object registryValue = RegistryControlForVBAdminTools.ReadRegistryValue(BrowserInteropHelper.Source.GetLeftPart(UriPartial.Authority));
                // Host and SSL flag are taken from the URL only when a stored entry exists for it;
                // with no entry, all fields keep their defaults.
                if (registryValue != null && registryValue is string[])
                {
                    HostName = BrowserInteropHelper.Source.Authority;
                    ConnectType = BrowserInteropHelper.Source.GetLeftPart(UriPartial.Scheme) == "https://" ? ConnectionType.SSL : ConnectionType.Nomal;
                    string[] registryValues = (string[])registryValue;
                    // Entries shorter than three items leave user, password and camera bits at
                    // their defaults, while host and SSL are still set above.
                    if (registryValues.Length >= 3)
                    {
                        UserName = registryValues[0];
                        try
                        {
                            // An entry that is not valid Base64 raises FormatException in
                            // UnprotectPassword and ends here as an empty password.
                            Password = UnprotectPassword(registryValues[1]);
                        }
                        catch (FormatException)
                        {
                            Password = string.Empty;
                        }
                        try
                        {
                            // Reset first, so a parse failure or a negative number leaves no
                            // capability bits set.
                            CamType = CameraType.None;
                            int value = int.Parse(registryValues[2]);
                            // Only the three known bits are copied: 7 gives all three, 9 gives
                            // only SupportPTZ, and -1 gives None.
                            if (value >= 0)
                            {
                                // 0x1 PTZ機能 ON
                                if ((value & (int)CameraType.SupportPTZ) == (int)CameraType.SupportPTZ)
                                {
                                    CamType |= CameraType.SupportPTZ;
                                }
                                // 0x2 Focus機能 ON 
                                if ((value & (int)CameraType.SupportFocus) == (int)CameraType.SupportFocus)
                                {
                                    CamType |= CameraType.SupportFocus;
                                }
                                // 0x4 dome機能 ON
                                if ((value & (int)CameraType.SupportDome) == (int)CameraType.SupportDome)
                                {
                                    CamType |= CameraType.SupportDome;
                                }
                            }
                        }
                        catch (FormatException)
                        {
                            CamType = CameraType.None;
                        }
                    }
                    if (registryValues.Length >= 4)
                    {
                        try
                        {
                            // Accepts either a member name such as "China" or its number such as
                            // "1", the form SetConnectionData writes; any parse failure falls back
                            // to Global.
                            ModelDestination = (Destination)Enum.Parse(typeof(Destination), registryValues[3]);
                        }
                        catch
                        {
                            ModelDestination = Destination.Global;
                        }
                    }

                    // Proxy fields are read only when both user and password items are present,
                    // matching SetConnectionData, which writes both or neither.
                    if (registryValues.Length >= 6)
                    {
                        ProxyUserName = registryValues[4];
                        try
                        {
                            ProxyPassword = UnprotectPassword(registryValues[5]);
                        }
                        catch (FormatException)
                        {
                            ProxyPassword = string.Empty;
                        }
                    }
                }
            }
            else
            {
                //----------------------------------
                // ローカルから接続情報を取得
                //----------------------------------
                object registryValue = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_LOCAL_CONNECTION_DATA);
                if (registryValue != null && registryValue is string[])
                {
                    string[] registryValues = (string[])registryValue;
                    // Fewer than five items leaves host, user, password, SSL flag and camera bits
                    // at their defaults.
                    if (registryValues.Length >= 5)
                    {
                        HostName = registryValues[0];
                        UserName = registryValues[1];
                        try
                        {
                            Password = UnprotectPassword(registryValues[2]);
                        }
                        catch (FormatException)
                        {
                            Password = string.Empty;
                        }
                        // Only the exact text "1" means SSL; any other value, including "0", gives
                        // Nomal.
                        ConnectType = registryValues[3] == "1" ? ConnectionType.SSL : ConnectionType.Nomal;
                        try
                        {
                            CamType = CameraType.None;
                            int value = int.Parse(registryValues[4]);
                            if (value >= 0)
                            {
                                // 0x1 PTZ機能 ON
                                if ((value & (int)CameraType.SupportPTZ) == (int)CameraType.SupportPTZ)
                                {
                                    CamType |= CameraType.SupportPTZ;
                                }
                                // 0x2 Focus機能 ON 
                                if ((value & (int)CameraType.SupportFocus) == (int)CameraType.SupportFocus)
                                {
                                    CamType |= CameraType.SupportFocus;
                                }
                                // 0x4 dome機能 ON
                                if ((value & (int)CameraType.SupportDome) == (int)CameraType.SupportDome)
                                {
                                    CamType |= CameraType.SupportDome;
                                }
                            }
                        }
                        catch (FormatException)
                        {
                            CamType = CameraType.None;
                        }
                    }
                    // Destination and proxy items are optional trailers, read only when the array
                    // is long enough to hold them.
                    if (registryValues.Length >= 6)
                    {
                        try
                        {
                            ModelDestination = (Destination)Enum.Parse(typeof(Destination), registryValues[5]);
                        }
                        catch
                        {
                            ModelDestination = Destination.Global;
                        }
                    }
                    if (registryValues.Length >= 8)
                    {
                        ProxyUserName = registryValues[6];
                        try
                        {
                            ProxyPassword = UnprotectPassword(registryValues[7]);
                        }
                        catch (FormatException)
                        {
                            ProxyPassword = string.Empty;
                        }
                    }
                }
            }
        }

        //======================================================================
        //　接続情報を設定
        //======================================================================
        public void SetConnectionData()
        {
            // Builds the multi-string value in the same item order that GetConnectionData reads
            // for the current mode.
            System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
            string key = string.Empty;
            //----------------------------------
            // ブラウザ
            //----------------------------------
            if (BrowserInteropHelper.Source != null && !BrowserInteropHelper.Source.IsFile)
            {
                // Browser mode stores no host or SSL flag, since both come back from the page URL
                // when reading.
                key = BrowserInteropHelper.Source.GetLeftPart(UriPartial.Authority);

                arrayList.Add(UserName);
                arrayList.Add(ProtectPassword(Password));
            }
            //----------------------------------
            // ローカル
            //----------------------------------
            else
            {
                key = REGISTRY_KEY_LOCAL_CONNECTION_DATA;

                arrayList.Add(HostName);
                arrayList.Add(UserName);
                arrayList.Add(ProtectPassword(Password));
                // Written as "1" or "0", the exact text that GetConnectionData and
                // ClearConnectionData compare against.
                arrayList.Add(ConnectType == ConnectionType.SSL ? "1" : "0");
            }
            // Camera bits and destination are written as decimal integer text, e.g.
            // SupportPTZ|SupportFocus becomes "3" and China becomes "1".
            arrayList.Add(((int)CamType).ToString());
            arrayList.Add(((int)ModelDestination).ToString());
            // Proxy items are written only with a non-empty proxy user, so a stored entry has 4 or
            // 6 items in browser mode and 6 or 8 in local mode.
            if (!string.IsNullOrEmpty(ProxyUserName))
            {
                arrayList.Add(ProxyUserName);
                arrayList.Add(ProtectPassword(ProxyPassword));
            }

            if (arrayList.Count > 0)
            {
                // Replaces the whole stored value for the key as a REG_MULTI_SZ string array.
                RegistryControlForVBAdminTools.WriteRegistryValue(key, (string[])arrayList.ToArray(typeof(string)), Microsoft.Win32.RegistryValueKind.MultiString);
            }
        }

        //======================================================================
        // 接続情報を削除
        //======================================================================
        public void ClearConnectionData()
        {
            string key = string.Empty;
            // Browser mode deletes the entry for this page's origin with no further check.
            if (BrowserInteropHelper.Source != null && !BrowserInteropHelper.Source.IsFile)
            {
                key = BrowserInteropHelper.Source.GetLeftPart(UriPartial.Authority);
            }
            else
            {
                key = REGISTRY_KEY_LOCAL_CONNECTION_DATA;
                // Local mode keeps a stored entry of at least four items when its host or SSL flag
                // differs from this instance's, so only the matching connection is removed.
                object registryValue = RegistryControlForVBAdminTools.ReadRegistryValue(key);
                if (registryValue != null && registryValue is string[])
                {
                    string[] registryValues = (string[])registryValue;
                    if (registryValues.Length >= 4)
                    {
                        ConnectionType connectionType = registryValues[3] == "1" ? ConnectionType.SSL : ConnectionType.Nomal;
                        // An entry that is missing, not a string array, or shorter than four items
                        // skips this check and is deleted below.
                        if ((HostName != registryValues[0]) || (ConnectType != connectionType)) { return; }
                    }
                }
            }
            RegistryControlForVBAdminTools.DeleteRegistryValue(key);
        }

        //======================================================================
        // パスワードをレジストリ用に保護・復元（DPAPI, 現在のユーザー）
        // 以前の Base64 だけの値もそのまま読める
        //======================================================================
        private string ProtectPassword(string password)
        {
            // Encrypts the UTF-8 bytes with DPAPI for the current Windows user and no extra
            // entropy, then Base64-encodes them for storage as registry text.
            return Convert.ToBase64String(ProtectedData.Protect(encoding.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        private string UnprotectPassword(string registryValue)
        {
            // A non-Base64 value throws FormatException here, and each caller turns that into an
            // empty password.
            byte[] data = Convert.FromBase64String(registryValue);
            try
            {
                // If DPAPI cannot decrypt the bytes, they are kept as decoded, so a value stored
                // as plain Base64 text still reads back as its original string.
                data = ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException)
            {
            }
            return encoding.GetString(data);
        }

        //======================================================================
        // 生存情報取得
        //======================================================================
        public bool IsConnectionData()
        {
            if (BrowserInteropHelper.Source != null && !BrowserInteropHelper.Source.IsFile)
            {
                // In browser mode any string-array value under the page origin's key counts,
                // whatever its length.
                object registryValue = RegistryControlForVBAdminTools.ReadRegistryValue(BrowserInteropHelper.Source.GetLeftPart(UriPartial.Authority));
                if (registryValue != null && registryValue is string[])
                {
                    return true;
                }
            }
            else
            {
                object registryValue = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_LOCAL_CONNECTION_DATA);
                if (registryValue != null && registryValue is string[])
                {
                    string[] registryValues = (string[])registryValue;
                    if (registryValues.Length >= 4)
                    {
                        ConnectionType connectionType = registryValues[3] == "1" ? ConnectionType.SSL : ConnectionType.Nomal;
                        // In local mode the stored host and SSL flag must both match this
                        // instance's, the same test ClearConnectionData uses before it deletes.
                        if ((HostName == registryValues[0]) && (ConnectType == connectionType))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
