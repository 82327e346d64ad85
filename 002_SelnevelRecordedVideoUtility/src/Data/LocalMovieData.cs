/*
 * Builds a downloaded recording's ImageList from the files in DownloadFolderPath and maps an image
 * back to its file name. LoadImageList picks .jpg or .mov files according to Codec and keeps those
 * whose names match UtilFunction's pattern. It times each file from its JPEG metadata or its moov
 * data and uses the file name without extension as the ID. GetFileName rebuilds that name from an
 * ID, and BaseMovieData uses it to reopen clips.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Generic;

using Selnevel.Common.Tools;
using Selnevel.RecordedVideoUtility.Tool;

namespace Selnevel.RecordedVideoUtility.Data
{
    /// <summary>
    ///ローカルにある録画映像のデータクラス
    /// </summary>
    public class LocalMovieData : BaseMovieData
    {
        /// <summary>
        /// ダウンロードした録画映像のファイル名を取得
        /// </summary>
        /// <param name="data">イメージ情報</param>
        /// <param name="isJpeg">JPEGかどうか</param>
        /// <returns>ファイル名</returns>
        public static string GetFileName(ImageId data, bool isJpeg)
        {
            // Null data gives an empty name; otherwise the ID gets an extension, so ID "abc" with
            // isJpeg false becomes "abc.mov".
            if (data == null)
            {
                return string.Empty;
            }
            return (string.Format(isJpeg ? "{0}.jpg" : "{0}.mov", data.ID));
        }

        /// <summary>
        /// ダウンロードフォルダから録画映像のリストを作る
        /// Load時に使用することを想定しています
        /// </summary>
        /// <param name="worker">表示用プログレスバー</param>
        /// <returns>処理が途中で終わった場合はfalse</returns>
        public bool LoadImageList(System.ComponentModel.BackgroundWorker worker)
        {
            // A missing folder empties the list and reports false.
            if (!System.IO.Directory.Exists(DownloadFolderPath))
            {
                ImageList.Clear();
                return false;
            }

            // ファイル一覧を作る
            string fileType = Codec == CodecType.JPEG ? "jpg" : "mov";
            string[] fileList = System.IO.Directory.GetFiles(DownloadFolderPath, string.Format("*.{0}", fileType));
            Regex checksRegex = UtilFunction.GetFileNameRegex(fileType);
            List<string> resultFileList = new List<string>(fileList.ToArray<string>());
            foreach (string item in fileList)
            {
                if (!checksRegex.IsMatch(System.IO.Path.GetFileName(item)))
                {
                    resultFileList.Remove(item);
                }
            }
            string[] filter = resultFileList.ToArray();
            fileList = filter;
            // When no file matches, the method returns false and keeps the existing ImageList.
            if (filter == null || fileList.Length == 0)
            {
                return false;
            }

            // すでに取り込み済みのファイルかどうか確認
            if (ImageList.Count == fileList.Length)
            {
                // すでに検索済みのファイルの場合は以降の処理は必要なし
                return true;
            }

            // リストのクリア
            ImageList.Clear();
            foreach (string fileName in fileList)
            {
                // Cancellation returns false with ImageList holding only the files read so far.
                if (worker != null && worker.CancellationPending)
                {
                    return false;
                }
                if (Codec == CodecType.JPEG)
                {
                    DateTime imageTime = DateTime.MinValue;
                    Int16 timeOffSet = 0;
                    // The JPEG time is shifted by the offset minutes the metadata returns, and
                    // files whose time cannot be read are left out.
                    if (Common.Tools.JpegInformation.GetImageTime(fileName, ref imageTime, ref timeOffSet))
                    {
                        ImageList.Add(new ImageId(System.IO.Path.GetFileNameWithoutExtension(fileName), imageTime.AddMinutes(timeOffSet), 0));
                        CalculateSpan();
                    }
                }
                else
                {
                    using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    using (var h264ComOutput = new Common.Tools.H264DataExtractor())
                    {
                        byte[] data;
                        data = new byte[stream.Length];
                        stream.Read(data, 0, data.Length);
                        // The whole clip is read into memory, and clips whose moov data cannot be
                        // analysed are left out.
                        if (h264ComOutput.AnalyzeMoov(data))
                        {
                            ImageList.Add(new ImageId(System.IO.Path.GetFileNameWithoutExtension(fileName), h264ComOutput.VideoStartTime,  (h264ComOutput.VideoEndTime - h264ComOutput.VideoStartTime).Ticks));
                        }
                    }
                }
            }
            // This final date sort gives the order that GetInRangeImageIdList relies on for its
            // early stop.
            ImageList.Sort((x, y) => x.Date.CompareTo(y.Date));
            return true;
        }
    }
}
