/*
 * Bundles the settings of a control session: session ID, priority, video type and how the session
 * is opened, with defaults of empty, -1, null and None.
 */
namespace Selnevel.Common.NetWork.WVHttp
{
    public class ControlSessionParameter
    {
        /// <summary>
        /// Normal is an alias of None; both are 0.
        /// </summary>
        public enum OpenType { None = 0, Normal = None, Panorama = 1, Admin = 2, Mask = 3, Preset = 4, MD= 5,IDC = 6};

        public string SessionID { get; set; }
        public int Priority { get; set; }
        public WVHttp.VideoType VidType { get; set; }
        public OpenType OpnType { get; set; }
        public string OpnTypeString { get; set; }

        public ControlSessionParameter()
        {
            SessionID = string.Empty;
            Priority = -1;
            this.VidType = null;
            OpnType = OpenType.None;
            OpnTypeString = string.Empty;
        }
    }
}
