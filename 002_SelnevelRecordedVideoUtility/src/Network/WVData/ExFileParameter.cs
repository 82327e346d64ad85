/*
 * Holds the filter for an ExFileList request: a file type, where Other means no request is built,
 * and an optional date range. NULL_DATETIME, at tick zero, marks an unset bound, and the
 * constructor starts every field unset.
 */
using System;
using System.Collections.Generic;

namespace Selnevel.RecordedVideoUtility.Network.WVData
{
    public class ExFileParameter
    {
        public enum ExFileType
        {
            Other = 0,
            U,
            E,
            M,
            T,
            O,
        }

        public List<string> idList { get; set; }
        public ExFileType type { get; set; }
        public DateTime fromDate { get; set; }
        public DateTime toDate { get; set; }
        public string firstFileID { get; set; }

        /// <summary>
        /// null datetime
        /// </summary>
        public static readonly DateTime NULL_DATETIME = new DateTime(0);

        public ExFileParameter()
        {
            this.idList = null;
            this.type = ExFileType.Other;
            this.fromDate = NULL_DATETIME;
            this.toDate = NULL_DATETIME;
            this.firstFileID = string.Empty;
        }
    }
}
