/*
 * Predefined layouts in millimetres: A4 in both orientations and a landscape envelope. Each is a
 * mutable public static field holding one shared instance, so changing its Size is seen by every
 * user of that field.
 */
namespace LorbeVelSharedLib
{
    public static class Layouts
    {
        public static Layout A4Portrait = new Layout() {
            Name = LayoutNames.A4Portrait,
            Orientation = Orientation.Portrait,
            Size = new Area() {
                Width = 210,
                Height = 297
            }
        };

        public static Layout A4Landscape = new Layout() {
            Name = LayoutNames.A4Landscape,
            Orientation = Orientation.Landscape,
            Size = new Area() {
                Width = 297,
                Height = 210
            }
        };

        /// <summary>
        /// Width and Height may be set in either order; this width is held as about 683.99 points.
        /// </summary>
        public static Layout PzaEnvelopeLandscape = new Layout() {
            Name = LayoutNames.PzaEnvelopeLandscape,
            Orientation = Orientation.Landscape,
            Size = new Area() {
                Width  = 241.3f,
                Height = 104.8f
            }
        };
    }
}
