/*
 * The same three sizes and names as Layouts, typed as PaperLayout so code that takes a PaperLayout
 * accepts them. These are separate objects from the PageLayouts entries, so changing one's Size
 * leaves its counterpart unchanged.
 */
namespace LorbeVelSharedLib
{
    public static class PaperLayouts
    {
        public static PaperLayout A4Portrait = new PaperLayout() {
            Name = LayoutNames.A4Portrait,
            Orientation = Orientation.Portrait,
            Size = new Area() {
                Width = 210,
                Height = 297
            }
        };

        /// <summary>
        /// Landscape with width 297 mm, so PointsWidth is about 841.89 and PointsHeight about
        /// 595.28.
        /// </summary>
        public static PaperLayout A4Landscape = new PaperLayout() {
            Name = LayoutNames.A4Landscape,
            Orientation = Orientation.Landscape,
            Size = new Area() {
                Width = 297,
                Height = 210
            }
        };

        public static PaperLayout PzaEnvelopeLandscape = new PaperLayout() {
            Name = LayoutNames.PzaEnvelopeLandscape,
            Orientation = Orientation.Landscape,
            Size = new Area() {
                Width  = 241.3f,
                Height = 104.8f
            }
        };
    }
}
