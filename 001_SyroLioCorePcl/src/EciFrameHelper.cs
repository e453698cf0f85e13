/*
 * Turns a frame subtype into a display name, giving traffic-light frames fixed names because
 * several subtypes share one number and the enum's own name for such a value is not fixed.
 */
namespace SyroLio.Core.Pcl
{
    public static class EciFrameHelper
    {
        public static string SubTypeFrame_ToString(FrameTypes type, FrameSubtypes subtypes)
        {
            if (type == FrameTypes.TRAFFICLIGHT)
            {
                // The case labels are other subtypes with the same values, so 0x64 yields
                // TRAFFICLIGHT_CHECKPOINT; other values and other frame types fall back to
                // ToString.
                switch (subtypes)
                {
                    case FrameSubtypes.TRAFFICLIGHT_ENTRY:
                        return "TRAFFICLIGHT_ENTRY";
                    case FrameSubtypes.DUTY_EMBEDDED_REINIT:
                        return "TRAFFICLIGHT_CHECKPOINT";
                    case FrameSubtypes.DUTY_ON_EXTRA:
                        return "TRAFFICLIGHT_EXIT";
                    case FrameSubtypes.ALARM_EMBEDDED_REINIT:
                        return "TRAFFICLIGHT_ACK";
                }
            }
            return subtypes.ToString();
        }
    }
}
