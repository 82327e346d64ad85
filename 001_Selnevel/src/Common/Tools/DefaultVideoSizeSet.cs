namespace Selnevel.Common.Tools
{
    ///////////////////////////////////////////////////////////////
    /// <summary>既定のビデオサイズセットを提供するクラスです。</summary>
    public class DefaultVideoSizeSet
    {
        /// <summary>
        /// The names of the available default video size sets.
        /// </summary>
        public enum VideoSizeSetList
        {
            DefaultFullHD,
            DefaultQuadVGA
        }

        /// <summary>
        /// Always returns DefaultQuadVGA. DefaultFullHD is never returned here.
        /// </summary>
        public static VideoSizeSetList GetDefaultVideoSizeSet()
        {
            return VideoSizeSetList.DefaultQuadVGA;
        }
    }
}
