/*
 * Holds one camera recording's image ID together with its save time, which is kept as the raw
 * string and parsed into a DateTime only when SavedDateTime is read. Two instances count as equal
 * through IEquatable when their image IDs match, whatever their save times.
 */
using System;

namespace Selnevel.RecordedVideoUtility.Tool
{
    /// <summary>
    /// defines the record files information on camera.
    /// </summary>
    public class RecFileInformation : System.IEquatable<RecFileInformation>
    {
        /// <summary>
        /// gets the image ID.
        /// </summary>
        public string ImageID
        {
            get;
            private set;
        }

        /// <summary>
        /// gets the saved time.
        /// </summary>
        public string SaveTime
        {
            get;
            private set;
        }

        public RecFileInformation(string imageId, string saveTime)
        {
            this.ImageID = imageId;
            this.SaveTime = saveTime;
        }

        public DateTime SavedDateTime
        {
            get
            {
                // A save time that DateTimeUtility.Parse rejects yields tick 0 (DateTime.MinValue)
                // instead of an exception.
                try
                {
                    return DateTimeUtility.Parse(this.SaveTime);
                }
                catch
                {
                    return new DateTime(0);
                }
            }
        }

        public bool Equals(RecFileInformation obj)
        {
            if (obj == null)
                return false;
            // Only ImageID takes part; two entries with the same ID but different save times are
            // equal.
            return this.ImageID == obj.ImageID;
        }

    }
}
