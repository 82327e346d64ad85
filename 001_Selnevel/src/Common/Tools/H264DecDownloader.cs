/*
 * Downloads two H.264 decoder libraries into a machine-wide folder under the common application
 * data directory, checks them against fixed MD5 hashes, and keeps a shared list of user names that
 * use them. StartDownloadH264Decoder runs DoDownloadH264DecoderWorker on a BackgroundWorker. The
 * worker fetches only the files that are absent, writes them, then rehashes all of them through
 * IsDownloadedH264Decoder. The completion handler maps the outcome to a DownloadResult and passes
 * it to DownloadCompleted. AddRegisteredUser and RemoveRegisteredUser maintain register.lst, and
 * removing the last user deletes both the list and the libraries. Every path comes from
 * decLibDownloadFolder, so all instances on the machine share the same files.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

using Selnevel.Common.NetWork;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// 提供H.264解码器下载工具。
    /// </summary>
    public class H264DecDownloader
    {
        //注册名簿文件名。
        private const string REGISTER_LST_FILENAME = "register.lst";

        /// <summary>
        /// 下载结果。
        /// </summary>
        public enum DownloadResult
        {
            /// <summary>
            /// 成功。
            /// </summary>
            Success = 0,

            /// <summary>
            /// 差异文件。
            /// </summary>
            DifferentFile = 1,

            /// <summary>
            /// 连接错误。
            /// </summary>
            ConnectionError = 2,

            /// <summary>
            /// 其他错误。
            /// </summary>
            OtherError = 3
        }

        /// <summary>
        /// 下载完毕的回调函数委托。
        /// </summary>
        /// <param name="isSuccess">判断是否下载成功。</param>
        public delegate void DownloadCompletedDeleagete(DownloadResult isSuccess);

        //经过标识器的下载文件名。
        private const string ID = ":Viewer";

        //待下载的文件名集。
        private readonly ReadOnlyCollection<string> DOWNLOAD_FILES = Array.AsReadOnly(new string[] { "H264Decoder.dll", "libiomp5md.dll" });
        //待下载的文件哈希集。
        private readonly ReadOnlyCollection<string> DOWNLOAD_FILE_MD5_HASH_KEYS = Array.AsReadOnly(new string[] {    
/*H264Decoder.dll*/"f073d6a2edae1a745a22eeda43a28ffb",
/*libiomp5md.dll*/  "cc2f8920f0a8e393c0c29f611111d399"
        });

        //下载完毕的回调函数。
        public DownloadCompletedDeleagete DownloadCompleted = null;

        //下载工具。
        private BackgroundWorker downloadWorker = null;

        //H264解码器存储文件夹名称取得。
        private string decLibDownloadFolder
        {
            // Rebuilt on every access; the trailing backslash lets callers append a bare file
            // name. The folder is common to all users of the machine, which is why a register list
            // of users is kept beside the libraries.
            get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Selnevel\"; }
        }

        /// <summary>
        /// 确定是否已下载H264解码器
        /// </summary>
        public bool IsDownloadedH264Decoder()
        {
            // Pairs each file with the hash at the same index, and the loop stops at the shorter
            // of the two collections. The result is true only if every paired file opens and
            // matches, so any one missing or altered file makes the whole check false.
            for (int i = 0; i < DOWNLOAD_FILES.Count && i < DOWNLOAD_FILE_MD5_HASH_KEYS.Count; i++)
            {
                string downloadedFilename = decLibDownloadFolder + DOWNLOAD_FILES[i];

                byte[] hash = null;
                // Any failure to open or read the file, such as the file not existing or being
                // locked, counts as not downloaded.
                try
                {
                    using (FileStream fs = new FileStream(downloadedFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider();
                        hash = md5CryptoServiceProvider.ComputeHash(fs);
                    }
                }
                catch
                {
                    return false;
                }

                if (hash == null)
                {
                    return false;
                }

                StringBuilder textBuilder = new StringBuilder();
                foreach (byte text in hash)
                {
                    // Each byte becomes two lower-case hex digits, so a 16-byte MD5 yields the
                    // 32-character form the stored keys are written in.
                    textBuilder.Append(text.ToString("x2"));
                }

                // Compares the built hex text with the key at the same index as the file.
                if (!textBuilder.Equals(new StringBuilder(DOWNLOAD_FILE_MD5_HASH_KEYS[i])))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 开始下载H264解码器。
        /// </summary>
        public bool StartDownloadH264Decoder(ConnectionData connectionData)
        {
            // Only one download may run at a time per instance; a second call while the worker is
            // busy is refused with false and raises no callback.
            if (downloadWorker != null && downloadWorker.IsBusy)
            {
                return false;
            }

            if (connectionData == null)
            {
                // A null argument is replaced with a default ConnectionData rather than rejected.
                connectionData = new ConnectionData();
            }

            downloadWorker = new BackgroundWorker();
            downloadWorker.DoWork += new DoWorkEventHandler(DoDownloadH264DecoderWorker);
            downloadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DownloadH264DecoderWorkerCompleted);
            downloadWorker.WorkerSupportsCancellation = true;
            // The connection data travels wrapped in an object array and is unpacked and
            // type-checked in DoDownloadH264DecoderWorker.
            downloadWorker.RunWorkerAsync(new object[] { connectionData });

            return true;
        }

        //H264解码器下载工作线程。
        private void DoDownloadH264DecoderWorker(object sender, DoWorkEventArgs e)
        {
            // OtherError is the default outcome, so every early return below reports it.
            e.Result = DownloadResult.OtherError;

            object[] args = e.Argument as object[];
            if (args == null || args.Length < 1 || !(args[0] is ConnectionData))
            {
	            return;
            }

            //存储文件夹作成
            if (!new DirectoryInfo(decLibDownloadFolder).Exists)
            {
                Directory.CreateDirectory(decLibDownloadFolder);
            }

            // Only missing files are fetched. A file already present is left untouched even if its
            // content differs, and the hash check at the end then reports DifferentFile.
            foreach (string downloadFilename in DOWNLOAD_FILES)
            {
                string downloadedFilename = decLibDownloadFolder + downloadFilename;

                if (!File.Exists(downloadedFilename))
                {
                    //下载
                    FileDownloader downloader = new FileDownloader((ConnectionData)args[0]);
                    // The file is requested under an application/ path built from its bare name. A
                    // null result ends the whole run with OtherError and leaves any files already
                    // written in place.
                    byte[] data = downloader.DownloadFile("application/" + downloadFilename);
                    if (data == null)
                    {
                        return;
                    }

                    // The new file is created with a rule that allows Everyone read and execute
                    // access.
                    FileSystemAccessRule rule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.ReadAndExecute, AccessControlType.Allow);
                    FileSecurity security = new FileSecurity();
                    security.AddAccessRule(rule);

                    using (FileStream fs = new FileStream(downloadedFilename, FileMode.Create, FileSystemRights.WriteData, FileShare.None, 8, FileOptions.None, security))
                    {
                        fs.Write(data, 0, data.Length);
                    }
                }
            }

            // Success is reported only when every library, whether old or newly written, matches
            // its hash.
            if (IsDownloadedH264Decoder())
            {
	           e.Result = DownloadResult.Success;
            }
            else
            {
	           e.Result = DownloadResult.DifferentFile;
            }

        }

        /// <summary>
        /// 停止H264解码器的下载。
        /// </summary>
        public void StopDownloadH264Decoder()
        {
            if (downloadWorker != null)
            {
                // Only requests cancellation on the current worker; if no worker exists the call
                // does nothing.
                downloadWorker.CancelAsync();
            }
        }

        //H264解码器下载工作线程完毕后的处理。
        private void DownloadH264DecoderWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cleared before the callback runs, so a restart requested from DownloadCompleted is
            // not refused by the busy check.
            downloadWorker = null;
            // A cancelled run raises no callback at all.
            if (e.Cancelled)
            {
                return;
            }

            if (DownloadCompleted != null)
            {
                // Error is checked first because reading Result on a run that threw raises an
                // exception; any exception thrown in the worker becomes OtherError.
                DownloadCompleted(e.Error != null ? DownloadResult.OtherError : (DownloadResult)e.Result);
            }
        }

        /// <summary>
        /// 删除H264解码器。
        /// </summary>
        public void DeleteH264Decoder()
        {
            //文件删除。
            foreach (string downloadFilename in DOWNLOAD_FILES)
            {
                // Each deletion is attempted on its own and failures are ignored, so a locked or
                // missing file does not stop the others.
                try
                {
                    File.Delete(decLibDownloadFolder + downloadFilename);
                }
                catch { }
            }
        }

        /// <summary>
        /// 检查是否存在注册名簿。
        /// </summary>
        public bool IsRegisterListExists()
        {
            if (File.Exists(decLibDownloadFolder + REGISTER_LST_FILENAME))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 是否已经登记。
        /// </summary>
        /// <returns>已经登记: true，未登记: false</returns>
        public bool IsRegisteredUser()
        {
            //是否已经登记
            if (IsRegisterListExists())
            {
                // Entries are stored one per line as the user name followed by the ID suffix, and
                // are read with Encoding.Default, the same encoding the writers use.
                using (StreamReader sr = new StreamReader(decLibDownloadFolder + REGISTER_LST_FILENAME, Encoding.Default))
                {
                    string strLine = string.Empty;
                    // Reading stops at end of file or at the first empty line, so entries after a
                    // blank line are not seen.
                    while (!string.IsNullOrEmpty(strLine = sr.ReadLine()))
                    {
                        if (strLine == Environment.UserName + ID)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 用户登记。
        /// </summary>
        /// <returns>更新成功: true，更新结果: false</returns>
        public bool AddRegisteredUser()
        {
            // An already listed user is not appended twice; in that case the method returns true
            // without touching the file.
            if (IsRegisteredUser())
                return true;

            try
            {
                // The security object passed to the FileStream grants Everyone full control when
                // the list is newly created.
                FileSystemAccessRule rule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, AccessControlType.Allow);
                FileSecurity security = new FileSecurity();
                security.AddAccessRule(rule);

                //用户追加到注册名簿。
                using (FileStream fs = new FileStream(decLibDownloadFolder + REGISTER_LST_FILENAME, FileMode.Append, FileSystemRights.WriteData, FileShare.None, 8, FileOptions.None, security))
                {
                    using (StreamWriter sw = new StreamWriter(fs, Encoding.Default))
                    {
                        // Append mode adds one line at the end and creates the file if it does not
                        // exist.
                        sw.Write(Environment.UserName + ID + Environment.NewLine);
                    }
                }
            }
            catch
            {
                // Any IO or permission failure is reported as false.
                return false;
            }

            return true;
        }
	
        /// <summary>
        /// 删除登记用户
        /// </summary>
        /// <returns>综合注册名簿用户件数</returns>
        public int RemoveRegisteredUser()
        {
            // With no folder or no list there are no registrations to keep, so the libraries are
            // removed and 0 is returned.
            if (!Directory.Exists(decLibDownloadFolder) || !IsRegisterListExists())
            {
                //不仅不存在，而且没有工具目录
                DeleteH264Decoder();
                return 0;
            }

            string registerStream = decLibDownloadFolder + REGISTER_LST_FILENAME;
            int registeredUserCount = 0;
            string replaceText = string.Empty;
            string strLine = string.Empty;
            using (StreamReader sr = new StreamReader(registerStream, Encoding.Default))
            {
                // Every line other than the current user's entry is kept, including duplicates of
                // other users, while all copies of the current user's entry are dropped. As in
                // IsRegisteredUser, reading stops at the first empty line.
                while (!string.IsNullOrEmpty(strLine = sr.ReadLine()))
                {
                    if (strLine != Environment.UserName + ID)
                    {
                        replaceText += strLine + Environment.NewLine;
                        ++registeredUserCount;
                    }
                }
            }
	
            // When no other user remains, both the list and the libraries are deleted. Example: a
            // list holding only this user's entry returns 0 and removes everything, while a list
            // with two other entries returns 2 and is rewritten with those two lines.
            if (registeredUserCount == 0)
            {
                DeleteRegisterList();
                DeleteH264Decoder();
            }
            else
            {
                try
                {
                    FileSystemAccessRule rule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, AccessControlType.Allow);
                    FileSecurity security = new FileSecurity();
                    security.AddAccessRule(rule);

                    // FileMode.Create truncates the list and writes back only the kept lines.
                    // Failures are ignored, so the count is returned even if the rewrite did not
                    // happen.
                    using (FileStream fs =new FileStream(registerStream, FileMode.Create, FileSystemRights.WriteData, FileShare.None, 8, FileOptions.None, security))
                    {
                        using (StreamWriter sw = new StreamWriter(fs, Encoding.Default))
                        {
                            sw.Write(replaceText);
                        }
                    }
                }
                catch { }
            }

            return registeredUserCount;
        }

        /// <summary>
        /// 删除注册名簿。
        /// </summary>
        public void DeleteRegisterList()
        {
            try
            {
                // A missing file or a failed delete is silently ignored.
                File.Delete(decLibDownloadFolder + REGISTER_LST_FILENAME);
            }
            catch { }
        }
    }
}
