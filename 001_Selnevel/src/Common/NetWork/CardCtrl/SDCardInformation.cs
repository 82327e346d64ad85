namespace Selnevel.Common.NetWork.CardCtrl
{
    /// <summary>
    /// The camera's SD-card state as read by ControlSDCard from sdcard.cgi.
    /// </summary>
    public class SDCardInformation
    {
        /// <summary>
        /// Number of record types the per-type lists carry.
        /// </summary>
        public const int TYPE_COUNT = 6;

        /// <summary>
        /// Mount state (sd.status). Mount and MOUNTED are the same value.
        /// </summary>
        public enum StatusList
        {
            NotInitialized = 0,
            NOSTATUS = 1,
            NOT_MOUNTED = 2,
            MOUNTED = 3,
            Mount = MOUNTED,
        }

        /// <summary>
        /// What the camera is doing with the card (sd.operation).
        /// </summary>
        public enum OperatingStateList
        {
            Normal = 0,
            DoingOperation = 1,
            NEWCARD = 2,
        }

        /// <summary>
        /// State of the card's image management information for one record type (sd.manage).
        /// </summary>
        public enum ImageManagementInfoStateList
        {
            Normal = 0,
            Unusual = 1,
        }

        public StatusList Status { get; set; }
        public OperatingStateList OperatingState { get; set; }

        /// <summary>
        /// One entry per record type: stream, upload, event, timer, manual, ONVIF.
        /// </summary>
        public ImageManagementInfoStateList[] ImageManagementInfoStates { get; set; }

        /// <summary>
        /// One entry per record type: stream, upload, event, timer, manual, ONVIF; 0 means saving
        /// to the card is allowed.
        /// </summary>
        public int[] UsingStates { get; set; }

        /// <summary>
        /// Used space in KB.
        /// </summary>
        public long Used { get; set; }

        /// <summary>
        /// Card size in KB.
        /// </summary>
        public long Capacity { get; set; }

        public SDCardInformation()
        {
            ImageManagementInfoStates = new ImageManagementInfoStateList[TYPE_COUNT];
            UsingStates = new int[TYPE_COUNT];
        }
    }
}
