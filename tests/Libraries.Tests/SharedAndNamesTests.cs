/*
 * Checks the shared value types and name tables. Area keeps millimetre and point coordinates in
 * step, Layout matches within a tolerance, and PrintMode has value equality. The registered-mail
 * and role lookups are tested too.
 */
using System.Collections.Generic;
using CoreServiceNamesLib;
using LorbeVelSharedLib;
using Xunit;

namespace Libraries.Tests
{
    public class SharedAndNamesTests
    {
        [Fact]
        public void AreaKeepsMillimetresAndPointsInStep()
        {
            // Right is Left plus Width (20 + 88 = 108), and Bottom is 45 + 45 = 90. In points at
            // 72 per 25.4 mm, 108 mm gives about 306.14 and 90 mm about 255.12.
            var area = new Area { Left = 20, Top = 45, Width = 88, Height = 45 };
            Assert.Equal(108f, area.Right);
            Assert.Equal(90f, area.Bottom);
            Assert.Equal(306.14f, area.PointsRight, 2);
            Assert.Equal(255.12f, area.PointsBottom, 2);

            // 72 pt is 25.4 mm and 595.2756 pt is 210 mm, so Right is 235.4. 36 pt is 12.7 mm, so
            // Bottom is 50.8 + 12.7 = 63.5.
            var byPoints = new Area { PointsLeft = 72, PointsTop = 144, PointsWidth = 595.2756f, PointsHeight = 36 };
            Assert.Equal(25.4f, byPoints.Left, 3);
            Assert.Equal(50.8f, byPoints.Top, 3);
            Assert.Equal(235.4f, byPoints.Right, 3);
            Assert.Equal(63.5f, byPoints.Bottom, 3);
        }

        [Fact]
        public void LayoutMatchesWithinHalfAMillimetreAndSameOrientation()
        {
            Layout Page(float w, float h, Orientation o) => new Layout { Orientation = o, Size = new Area { Width = w, Height = h } };

            // A 0.4 mm difference on each side still matches A4, but 0.6 mm does not. A different
            // orientation fails even at the exact size.
            Assert.True(Layouts.A4Portrait.Matches(Page(210.4f, 296.6f, Orientation.Portrait)));
            Assert.False(Layouts.A4Portrait.Matches(Page(210.6f, 297f, Orientation.Portrait)));
            Assert.False(Layouts.A4Portrait.Matches(Page(210f, 297f, Orientation.Landscape)));
            Assert.True(Layouts.A4Landscape.Matches(Page(297f, 210f, Orientation.Landscape)));
        }

        [Fact]
        public void PrintModeEqualityAndTheFourModes()
        {
            // A default PrintMode equals SimplexMonochrom.
            Assert.True(PrintModes.SimplexMonochrom == new PrintMode());
            Assert.True(PrintModes.DuplexColored.Equals(new PrintMode { Duplex = true, Colored = true }));
            Assert.True(PrintModes.SimplexColored != PrintModes.DuplexColored);
            // == handles null on either side without throwing.
            Assert.False(PrintModes.SimplexMonochrom == null);
            Assert.True((PrintMode)null == null);
            // The hash set keeps all four, so the modes have distinct equality, consistent with
            // their hash codes.
            Assert.Equal(4, new HashSet<PrintMode>(PrintModes.AllPrintModes).Count);
        }

        [Fact]
        public void RegisteredMailShortCodesAndRoleGroups()
        {
            // EinschreibenEinwurf has a German short code but no Xq entry, so ShortXq throws
            // KeyNotFoundException for it. Every name in XqNames maps to a five-character code.
            Assert.Equal("EEW--", BzlNames.ShortDe[BzlNames.EinschreibenEinwurf]);
            Assert.Equal("IER--", BzlNames.ShortXq[BzlNames.EinschreibenRueckschein]);
            Assert.All(BzlNames.XqNames, n => Assert.Equal(5, BzlNames.ShortXq[n].Length));
            Assert.Throws<KeyNotFoundException>(() => BzlNames.ShortXq[BzlNames.EinschreibenEinwurf]);

            // The Admins group includes CompanyAdmin but not CompanyUser, and the Any group holds
            // 25 roles.
            Assert.Contains(RoleNames.CompanyAdmin, RoleNames.Group[RoleNames.Level.Admins]);
            Assert.DoesNotContain(RoleNames.CompanyUser, RoleNames.Group[RoleNames.Level.Admins]);
            Assert.Equal(25, RoleNames.Group[RoleNames.Level.Any].Count);
        }
    }
}
