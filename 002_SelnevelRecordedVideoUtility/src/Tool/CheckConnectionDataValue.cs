/*
 * Static checks for the fields of a camera connection: camera name, host name, user name, password
 * and port. A mapper turns an integer into a connection type. Each check returns true for null or
 * empty input, so it tests only length and characters and leaves required-field checks to the
 * caller. Host name, user name and password must also consist only of printable ASCII characters.
 */
using System;
using System.Text.RegularExpressions;
using Selnevel.Common.NetWork;

namespace Selnevel.RecordedVideoUtility.Tool
{
    public class CheckConnectionDataValue
    {
        // 最大入力文字数
        private const int MAX_CAMERA_NAME = 64;  // カメラ名称
        /// <summary>
        /// Length limits are inclusive: a 255-character host name passes and a 256-character one
        /// fails.
        /// </summary>
        private const int MAX_HOST_NAME   = 255; // ホスト名(IPアドレス)
        private const int MAX_USER_NAME   = 15;  // ユーザ名
        private const int MAX_PASSWORD    = 15;  // パスワード
        
		/// <summary>
		/// IsPortNo accepts 80 and 443 even though they lie below MIN_PORT_NO. These two constants
		/// are public, while the other limits are private.
		/// </summary>
		public const int NORMAL_PORT_NO = 80;   // ポート番号 標準(http)
		public const int NORMAL_SSL_PORT_NO = 443; // ポート番号 標準(https)
		private const int MIN_PORT_NO   = 1024; // ポート番号 最小値
        private const int MAX_PORT_NO   = 65535; // ポート番号 最大値

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        ///    カメラ名 チェック
        /// </summary>
        /// <param name="cameraName">
        ///    カメラ名
        /// </param>
        /// <returns>
        ///    チェック結果 True:正常 False:異常
        /// </returns>
        ///////////////////////////////////////////////////////////////////////////////
        public static bool IsCameraName(string cameraName)
        {
            bool bRet = true;

            // Only the length is checked, so any character is allowed: 64 characters pass and 65
            // fail.
            if (!string.IsNullOrEmpty(cameraName))
            {
                // 最大文字数チェック
                if (MAX_CAMERA_NAME < cameraName.Length)
                {
                    bRet = false;
                }
            }

            return bRet;
        }
       
        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        ///    ホスト名 チェック
        /// </summary>
        /// <param name="hostName">
        ///    ホスト名
        /// </param>
        /// <returns>
        ///    チェック結果 True:正常 False:異常
        /// </returns>
        ///////////////////////////////////////////////////////////////////////////////
        public static bool IsHostName(string hostName)
        {
            bool bRet = true;

            // The pattern [^ -~] matches any character outside space through tilde (0x20 to 0x7E).
            // A single such character, for example a tab or an accented letter, makes the check
            // false.
            if (!string.IsNullOrEmpty(hostName))
            {
                // 最大文字数チェック
                if (MAX_HOST_NAME < hostName.Length)
                {
                    bRet = false;
                }
                else
                {
                    // 半角英数記号チェック
                    bRet = !Regex.IsMatch(hostName, @"[^ -~]", RegexOptions.Compiled);
                }
            }

            return bRet;
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        ///    ユーザ名 チェック
        /// </summary>
        /// <param name="userName">
        ///    ユーザ名
        /// </param>
        /// <returns>
        ///    チェック結果 True:正常 False:異常
        /// </returns>
        ///////////////////////////////////////////////////////////////////////////////
        public static bool IsUserName(string userName)
        {
            bool bRet = true;

            // Same length-then-character rule as the host name check, with a 15-character limit.
            if (!string.IsNullOrEmpty(userName))
            {
                // 最大文字数チェック
                if (MAX_USER_NAME < userName.Length)
                {
                    bRet = false;
                }
                else
                {
                    // 半角英数記号チェック
                    bRet = !Regex.IsMatch(userName, @"[^ -~]", RegexOptions.Compiled);
                }
            }

            return bRet;
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        ///    パスワード チェック
        /// </summary>
        /// <param name="password">
        ///    パスワード
        /// </param>
        /// <returns>
        ///    チェック結果 True:正常 False:異常
        /// </returns>
        ///////////////////////////////////////////////////////////////////////////////
        public static bool IsPassword(string password)
        {
            bool bRet = true;

            // Same rule as the user name check: at most 15 characters, all printable ASCII.
            if (!string.IsNullOrEmpty(password))
            {
                // 最大文字数チェック
                if (MAX_PASSWORD < password.Length)
                {
                    bRet = false;
                }
                else
                {
                    // 半角英数記号チェック
                    bRet = !Regex.IsMatch(password, @"[^ -~]", RegexOptions.Compiled);
                }
            }

            return bRet;
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        ///    ポート番号 チェック
        /// </summary>
        /// <param name="portNo">
        ///    ポート番号
        /// </param>
        /// <returns>
        ///    チェック結果 True:正常 False:異常
        /// </returns>
        ///////////////////////////////////////////////////////////////////////////////
        public static bool IsPortNo(string portNo)
        {
            bool bRet = true;

            // Empty input passes. Otherwise the text must parse as an int and be 80, 443, or in
            // the range 1024 to 65535. For example, "8080" passes while "22" and "70000" fail.
            if (!string.IsNullOrEmpty(portNo))
            {
                try
                {
                    // Non-numeric text throws FormatException, and a value beyond the int range
                    // throws OverflowException; the catch turns both into false.
                    int iPortNo = int.Parse(portNo);
                    // 80、443はＯＫ
                    if ( NORMAL_PORT_NO != iPortNo && NORMAL_SSL_PORT_NO != iPortNo ) {
						// 範囲のチェック
						if ((iPortNo < MIN_PORT_NO) || (MAX_PORT_NO < iPortNo)) {
							bRet = false;
						}
					}
                }
                catch (Exception)
                {
                    bRet = false;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Only the exact integer value of Https maps to Https; any other number, including unknown
        /// ones, gives Http.
        /// </summary>
        public static ConnectionData.ConnectionType GetConnectionType(int type)
        {
            if ((int)ConnectionData.ConnectionType.Https == type)
            {
                return ConnectionData.ConnectionType.Https;
            }
            return ConnectionData.ConnectionType.Http;
        }
    }

}
