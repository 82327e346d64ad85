/*
 * Plain holder for one file listing entry: a directory flag plus name, timestamp and size kept as
 * strings, all empty by default.
 */
namespace Selnevel.Common.NetWork.WVData
{
    public class FileProperty
    {
        public bool IsDirectory { get; set; }
        public string FileName { get; set; }
        public string TimeStamp { get; set; }
        public string FileSize { get; set; }

        public FileProperty()
        {
            this.IsDirectory = false;
            this.FileName = string.Empty;
            this.TimeStamp = string.Empty;
            this.FileSize = string.Empty;
        }
    }
}
