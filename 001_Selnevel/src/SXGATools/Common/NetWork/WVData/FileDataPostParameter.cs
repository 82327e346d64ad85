/*
 * Holds the file path, offset, overwrite flag and byte payload for one FileDataPost.cgi request.
 * The parameterless constructor fills in defaults. The copy constructor gives the new object its
 * own byte array. Both constructors produce the same default state when there is nothing to copy
 * from.
 */
using System;

namespace Selnevel.Common.NetWork.WVData
{
    /// <summary>
    ///  FileDataPost.cgi用データパラメータ
    /// </summary>
    public class FileDataPostParameter
    {
        /// <summary>
        /// ファイルパス
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// ファイルオフセット
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        /// 上書きフラグ
        /// </summary>
        public bool OverWrite { get; set; }

        /// <summary>
        /// ファイルデータ
        /// </summary>
        public byte[] FileData { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FileDataPostParameter()
        {
            // Defaults are an empty path rather than null, offset zero, overwrite on and no
            // payload.
            FilePath = string.Empty;
            Offset = 0;
            OverWrite = true;
            FileData = null;
        }

        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        /// <param name="setFileDataParam">コピー元</param>
        public FileDataPostParameter(FileDataPostParameter setFileDataParam)
        {
            // A null source is not an error; the else branch applies the same defaults as the
            // parameterless constructor.
            if (null != setFileDataParam)
            {
                this.FilePath = setFileDataParam.FilePath;
                this.Offset = setFileDataParam.Offset;
                this.OverWrite = setFileDataParam.OverWrite;
                if (null != setFileDataParam.FileData)
                {
                    // The payload is copied into a fresh array, so later writes to the source
                    // array do not reach this copy. A zero-length source array yields a new
                    // zero-length array, not null.
                    this.FileData = new byte[setFileDataParam.FileData.Length];
                    Array.Copy(setFileDataParam.FileData,this.FileData,this.FileData.Length);
                }
                else
                {
                    this.FileData = null;
                }
            }
            else
            {
                this.FilePath = string.Empty;
                this.Offset = 0;
                this.OverWrite = true;
                this.FileData = null;
            }
        }
    }
}
