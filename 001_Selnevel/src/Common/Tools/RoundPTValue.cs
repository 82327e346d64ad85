/*
 * Both methods return their first argument unchanged, so pan and tilt pass through as given.
 */
namespace Selnevel.Common.Tools
{
    public class RoundPTValue
    {
        public static int RoundPan(int pan)
        {
            return pan;
        }

        public static int RoundTilt(int tilt, bool isFlipImage)
        {
            return tilt;
        }
    }
}
