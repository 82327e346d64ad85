/*
 * Declares enums whose members alias VideoSizeSetList values, so each alias equals a list entry
 * after a cast. FullSize, SET_16_9 and P16_9_V9_0 share DefaultFullHD's value 0. CameraReal is
 * DefaultQuadVGA + 1, that is 2, one past the last list entry. GetDefaultVideoSizeSet takes no
 * input and returns DefaultQuadVGA.
 */
namespace Selnevel.Common.Tools
{
    ///////////////////////////////////////////////////////////////
    /// <summary>既定のビデオサイズセットを提供するクラスです。</summary>
    public class DefaultVideoSizeSet
    {
        public enum VideoSizeSetList
        {
            DefaultFullHD,
            DefaultQuadVGA
        }

        /// <summary>既定サイズ（FullSize = 16:9 FullHD）</summary>
        public enum DefaultVideoSize
        {
            FullSize = VideoSizeSetList.DefaultFullHD,
        }

        /// <summary>表示サイズの縦横比（SET_16_9 = FullHD）</summary>
        public enum VideoSizeSet
        {
            SET_16_9 = VideoSizeSetList.DefaultFullHD,
        }

        /// <summary>パノラマの切り出し種別（CameraRealはGetDefaultVideoSizeSetが返さない第三のモード）</summary>
        public enum DefaultVideoSizeType
        {
            CameraReal = VideoSizeSetList.DefaultQuadVGA + 1,
        }

        public static VideoSizeSetList GetDefaultVideoSizeSet()
        {
            return VideoSizeSetList.DefaultQuadVGA;
        }
    }

    /// <summary>角度変換の既定サイズセット（P16_9_V9_0 = 16:9 FullHD）</summary>
    public enum DefaultVideoSizeSetType
    {
        P16_9_V9_0 = DefaultVideoSizeSet.VideoSizeSetList.DefaultFullHD,
    }
}
