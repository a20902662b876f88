/*
 * The same three sizes and names as Layouts, typed as PageLayout so code that takes a PageLayout
 * accepts them. Because Matches ignores type and Name, each of these matches its Layouts and
 * PaperLayouts counterpart.
 */
namespace LorbeVelSharedLib
{
    public static class PageLayouts
    {
        /// <summary>
        /// Area stores 210 × 297 mm as about 595.28 × 841.89 points.
        /// </summary>
        public static PageLayout A4Portrait = new PageLayout() {
            Name = LayoutNames.A4Portrait,
            Orientation = Orientation.Portrait,
            Size = new Area() {
                Width = 210,
                Height = 297
            }
        };

        /// <summary>
        /// Width and height are swapped relative to A4Portrait, and Matches between the two already
        /// fails on orientation.
        /// </summary>
        public static PageLayout A4Landscape = new PageLayout() {
            Name = LayoutNames.A4Landscape,
            Orientation = Orientation.Landscape,
            Size = new Area() {
                Width = 297,
                Height = 210
            }
        };

        public static PageLayout PzaEnvelopeLandscape = new PageLayout() {
            Name = LayoutNames.PzaEnvelopeLandscape,
            Orientation = Orientation.Landscape,
            Size = new Area() {
                Width  = 241.3f,
                Height = 104.8f
            }
        };
    }
}
