/*
 * Converts between millimetres and points at 25.4 mm per inch, with dpi defaulting to 72, so 1 mm
 * is about 2.835 points; float and double overloads compute alike.
 */
namespace LorbeVelSharedLib
{
    public static class Convertion
    {
        public static float MmToPoints(float mm, int dpi = 72)
        {
            return dpi * mm / 25.4f;
        }

        public static float PointsToMm(float points, int dpi = 72)
        {
            return 25.4f * points / dpi;
        }

        public static double MmToPoints(double mm, int dpi = 72)
        {
            return dpi * mm / 25.4;
        }

        public static double PointsToMm(double points, int dpi = 72)
        {
            return 25.4 * points / dpi;
        }
    }
}
