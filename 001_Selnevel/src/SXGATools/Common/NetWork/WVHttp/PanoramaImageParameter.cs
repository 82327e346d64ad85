/*
 * Holds the session ID and panorama number for a panorama request; the defaults, empty and 0,
 * leave both out of the request.
 */
namespace Selnevel.Common.NetWork.WVHttp
{
    public class PanoramaImageParameter
    {
        public string SessionID { get; set; }
        public int PanoramaNumber { get; set; }

        public PanoramaImageParameter()
        {
            this.SessionID = string.Empty;
            this.PanoramaNumber = 0;
        }
    }
}
