/*
 * A named size with an orientation; Matches treats two layouts as alike by orientation and size
 * within 0.5 mm. The two subclasses only add a distinct type.
 */
using System;

namespace LorbeVelSharedLib
{
    public class Layout
    {
        public string  Name        { get; set; }
        public Orientation Orientation { get; set; }
        public Area    Size        { get; set; }

        public bool Matches(Layout layout)
        {
            if (Orientation != layout.Orientation)          return false;
            // Name, Left and Top are ignored, and a width of 210 matches 210.4 but not 210.6.
            if (Math.Abs(Size.Width  - layout.Size.Width) > 0.5f)  return false;
            if (Math.Abs(Size.Height - layout.Size.Height) > 0.5f) return false;
            return true;
        }
    }

    public class PaperLayout : Layout
    {

    }

    public class PageLayout : Layout
    {

    }
}
