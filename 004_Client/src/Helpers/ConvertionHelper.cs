/*
 * Scales lengths between zoomed screen units and millimetres or points. Both methods recompute
 * Factor from Zoom and FitPageZoom first, so those two properties must be set before either method
 * is called.
 */
using System.Runtime;
using System.Windows;

namespace Client.Helpers
{
    internal static class ConvertionHelper
    {
        public static float Zoom { get; set; }
        public static float FitPageZoom { get; set; }
        public static float Factor { get; private set; }

        public static float ConvertToMM(float value)
        {
            // Example: Zoom 200 and FitPageZoom 2 give Factor 1. FitPageZoom 0 makes the factor
            // infinite.
            Factor = (Zoom / 100f) * (float)(1 / FitPageZoom);
            return LorbeVelSharedLib.Convertion.PointsToMm((value / Factor), 72);
        }

        public static float ConvertToPoint(float value)
        {
            Factor = (Zoom / 100f) * (float)(1 / FitPageZoom);
            return LorbeVelSharedLib.Convertion.MmToPoints((value * Factor), 72);
        }

    }
}
