/*
 * Holds the host, login, connection kind, camera type and proxy login for a camera connection, and
 * loads, saves, deletes and checks them in the registry through RegistryControlForVBAdminTools.
 * Each registry method first asks XbapFTHelper.GetHostName for a URI string. When that string is
 * non-empty, the data lives in a value named by the URI and holds only user, password, camera type
 * and proxy login. When it is empty, a single value named ConnectionData also holds the host and
 * an SSL flag. Passwords are written DPAPI-protected and Base64-encoded, and parse failures on
 * load fall back to empty strings or Type2.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Selnevel.SXGATools.Common.Tools;

namespace Selnevel.SXGATools.Common.NetWork
{
    public class ConnectionData
    {
        public enum ConnectionType { Nomal, SSL };
        public enum CameraType { Type2 = 0, Type1 = 1, MessageDebug = 2 };

        private const string REGISTRY_KEY_LOCAL_CONNECTION_DATA = "ConnectionData";

        private System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("UTF-8");

        public string HostName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public ConnectionType ConnectType { get; set; }
        public CameraType CamType { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyPassword { get; set; }
        /// <summary>
        /// Drops the port only when it is the default for the connection type. Counting
        /// colon-separated parts tells a bracketed IPv6 host (4 to 9 parts) from a name or IPv4
        /// host (2 parts). For example, with SSL, "cam:443" gives "cam" and "[fe80::1]:443" (4
        /// parts) gives "[fe80::1]". "cam:8443" is returned unchanged because it does not end with
        /// ":443".
        /// </summary>
        public string HostNameForWindowTitle
        {
            get
            {
                string retHostName = this.HostName;
                int colonCount = retHostName.Split(':').Length;

                string portStr   = (this.ConnectType == ConnectionType.Nomal ? ":" + "80" : ":" + "443");

                if(((colonCount >= 4 && colonCount <= 9 && this.HostName.StartsWith("[") && this.HostName.EndsWith("]" + portStr))) ||
                    (colonCount == 2 && this.HostName.EndsWith(portStr)))
                {
                    return this.HostName.Remove(this.HostName.Length - portStr.Length);
                }

                return this.HostName;
            }
        }

        /// <summary>
        /// Sets every field to its default before GetConnectionData runs, so any field the stored
        /// value does not supply keeps these values.
        /// </summary>
        public ConnectionData()
        {
            this.HostName = string.Empty;
            this.UserName = string.Empty;
            this.Password = string.Empty;
            this.ConnectType = ConnectionType.Nomal;
            this.CamType = CameraType.Type2;
            this.ProxyUserName = string.Empty;
            this.ProxyPassword = string.Empty;

            GetConnectionData();
        }

        /// <summary>
        /// Copies field by field without touching the registry; a null source gives the same
        /// defaults as the parameterless constructor but with no registry read.
        /// </summary>
        public ConnectionData(ConnectionData connectionData)
        {
            if (connectionData != null)
            {
                this.HostName = connectionData.HostName;
                this.UserName = connectionData.UserName;
                this.Password = connectionData.Password;
                this.ConnectType = connectionData.ConnectType;
                this.CamType = connectionData.CamType;
                this.ProxyUserName = connectionData.ProxyUserName;
                this.ProxyPassword = connectionData.ProxyPassword;
            }
            else
            {
                this.HostName = string.Empty;
                this.UserName = string.Empty;
                this.Password = string.Empty;
                this.ConnectType = ConnectionType.Nomal;
                this.CamType = CameraType.Type2;
                this.ProxyUserName = string.Empty;
                this.ProxyPassword = string.Empty;
            }
        }

        /// <summary>
        /// Fills the fields from the registry value for the current URI string, or from the local
        /// ConnectionData value when that string is empty. A missing value, or one that is not a
        /// string array, leaves the defaults untouched.
        /// </summary>
        private void GetConnectionData()
        {
            string uriString = XbapFTHelper.GetHostName();
            if (!string.IsNullOrEmpty(uriString))
            {
                object read = RegistryControlForVBAdminTools.ReadRegistryValue(uriString);
                if (read != null && read is string[])
                {
                    // HostName comes from the URI's Authority, which includes the port only when
                    // it is not the scheme's default, and the connection type depends on whether
                    // the scheme is https.
                    Uri targetUri = new Uri(uriString);

                    this.HostName = targetUri.Authority;
                    this.ConnectType = (targetUri.GetLeftPart(UriPartial.Scheme) == "https://" ? ConnectionType.SSL : ConnectionType.Nomal);

                    string[] authenticationInfo = (string[])read;

                    // Per-URI layout: user, protected password, camera type, and then optionally
                    // proxy user and protected proxy password.
                    if (authenticationInfo.Length >= 3)
                    {
                        this.UserName = authenticationInfo[0];

                        // The FormatException comes from Convert.FromBase64String in
                        // UnprotectPassword, so a value that is not Base64 gives an empty password
                        // instead of failing the whole load.
                        try
                        {
                            this.Password = this.UnprotectPassword(authenticationInfo[1]);
                        }
                        catch (FormatException)
                        {
                            this.Password = string.Empty;
                        }

                        try
                        {
                            // int.Parse rejects non-numbers, and Enum.GetName returns null for
                            // numbers outside the enum, for example "7"; both cases fall back to
                            // Type2.
                            this.CamType = (CameraType)int.Parse(authenticationInfo[2]);
                            if (Enum.GetName(typeof(CameraType), this.CamType) == null)
                            {
                                this.CamType = CameraType.Type2;
                            }
                        }
                        catch (FormatException)
                        {
                            this.CamType = CameraType.Type2;
                        }
                    }

                    // Arrays of length 3 or 4 carry no proxy data, so the proxy fields keep their
                    // empty defaults.
                    if (authenticationInfo.Length >= 5)
                    {
                        this.ProxyUserName = authenticationInfo[3];

                        try
                        {
                            this.ProxyPassword = this.UnprotectPassword(authenticationInfo[4]);
                        }
                        catch (FormatException)
                        {
                            this.ProxyPassword = string.Empty;
                        }
                    }
                }
            }
            else
            {
                object read = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_LOCAL_CONNECTION_DATA);
                if (read != null && read is string[])
                {
                    string[] authenticationInfo = (string[])read;

                    // Local layout: host, user, protected password, SSL flag "1"/"0", camera type,
                    // and then optionally proxy user and proxy password.
                    if (authenticationInfo.Length >= 5)
                    {
                        this.HostName = authenticationInfo[0];
                        this.UserName = authenticationInfo[1];

                        try
                        {
                            this.Password = this.UnprotectPassword(authenticationInfo[2]);
                        }
                        catch (FormatException)
                        {
                            this.Password = string.Empty;
                        }

                        // Only the exact string "1" selects SSL; anything else, including "true",
                        // means a normal connection.
                        this.ConnectType = (authenticationInfo[3] == "1" ? ConnectionType.SSL : ConnectionType.Nomal);

                        try
                        {
                            this.CamType = (CameraType)int.Parse(authenticationInfo[4]);
                            if (Enum.GetName(typeof(CameraType), this.CamType) == null)
                            {
                                this.CamType = CameraType.Type2;
                            }
                        }
                        catch (FormatException)
                        {
                            this.CamType = CameraType.Type2;
                        }
                    }

                    // The local layout shifts the proxy pair to indexes 5 and 6 because host and
                    // SSL flag take two more slots.
                    if (authenticationInfo.Length >= 7)
                    {
                        this.ProxyUserName = authenticationInfo[5];

                        try
                        {
                            this.ProxyPassword = this.UnprotectPassword(authenticationInfo[6]);
                        }
                        catch (FormatException)
                        {
                            this.ProxyPassword = string.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the fields in the same order GetConnectionData reads them, so both layouts and
        /// their index positions must be changed together.
        /// </summary>
        public void SetConnectionData()
        {
            ArrayList writeData = new ArrayList();

            string uriString = XbapFTHelper.GetHostName();
            if (string.IsNullOrEmpty(uriString))
            {
                uriString = REGISTRY_KEY_LOCAL_CONNECTION_DATA;
                // Local mode also stores host and SSL flag, because without a URI nothing else can
                // supply them on the next load.
                writeData.Add(this.HostName);
                writeData.Add(this.UserName);
                writeData.Add(this.ProtectPassword(this.Password));
                writeData.Add((this.ConnectType == ConnectionType.SSL ? "1" : "0"));
            }
            else
            {
                writeData.Add(this.UserName);
                writeData.Add(this.ProtectPassword(this.Password));
            }
            writeData.Add(((int)this.CamType).ToString());

            // The proxy pair is written only when both user and password are non-empty, so an
            // empty proxy password also drops the proxy user on the next load.
            if (!(string.IsNullOrEmpty(this.ProxyUserName) || string.IsNullOrEmpty(this.ProxyPassword)))
            {
                writeData.Add(this.ProxyUserName);
                writeData.Add(this.ProtectPassword(this.ProxyPassword));
            }
            
            if (writeData.Count > 0)
            {
                // Stored as a multi-string value, so each field comes back as one element of the
                // string array that GetConnectionData indexes.
                RegistryControlForVBAdminTools.WriteRegistryValue(uriString,(string[])writeData.ToArray(typeof(string)),RegistryValueKind.MultiString);
            }
        }

        /// <summary>
        /// In URI mode, deletes the value for that URI unconditionally. In local mode, deletes only
        /// when the stored host and SSL flag match this instance, so clearing one host leaves
        /// another host's saved login in place. A local value that is missing, not a string array
        /// or shorter than 4 entries is deleted without that check.
        /// </summary>
        public void ClearConnectionData()
        {
            string uriString = XbapFTHelper.GetHostName();
            if (string.IsNullOrEmpty(uriString))
            {
                uriString = REGISTRY_KEY_LOCAL_CONNECTION_DATA;

                object read = RegistryControlForVBAdminTools.ReadRegistryValue(uriString);
                if (read != null && read is string[])
                {
                    string[] authenticationInfo = (string[])read;

                    if (authenticationInfo.Length >= 4)
                    {
                        ConnectionType type = (authenticationInfo[3] == "1" ? ConnectionType.SSL : ConnectionType.Nomal);

                        if (this.HostName != authenticationInfo[0] ||
                            this.ConnectType != type)
                        {
                            return;
                        }
                    }
                }
            }

            RegistryControlForVBAdminTools.DeleteRegistryValue(uriString);
        }

        /// <summary>
        /// Passwords are stored as the Base64 of their DPAPI blob for the current user; a value
        /// saved earlier as the Base64 of the plain text still reads.
        /// </summary>
        private string ProtectPassword(string password)
        {
            return Convert.ToBase64String(ProtectedData.Protect(encoding.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        private string UnprotectPassword(string registryValue)
        {
            byte[] data = Convert.FromBase64String(registryValue);
            try
            {
                // DataProtectionScope.CurrentUser ties the blob to the Windows account that wrote
                // it; when unprotecting throws, the Base64-decoded bytes are decoded as UTF-8
                // unchanged.
                data = ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException)
            {
            }
            return encoding.GetString(data);
        }

        /// <summary>
        /// Local mode reports true only when the stored host and SSL flag match this instance; URI
        /// mode reports true for any string-array value under that URI, whatever its contents.
        /// </summary>
        public bool IsConnectionData()
        {
            string uriString = XbapFTHelper.GetHostName();
            if (string.IsNullOrEmpty(uriString))
            {
                object read = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_LOCAL_CONNECTION_DATA);
                if (read != null && read is string[])
                {
                    string[] authenticationInfo = (string[])read;

                    if (authenticationInfo.Length >= 4)
                    {
                        ConnectionType type = (authenticationInfo[3] == "1" ? ConnectionType.SSL : ConnectionType.Nomal);

                        if (this.HostName == authenticationInfo[0] &&
                            this.ConnectType == type)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                object read = RegistryControlForVBAdminTools.ReadRegistryValue(uriString);
                if (read != null && read is string[])
                {
                    return true;
                }
            }

            return false;
        }
    }
}
