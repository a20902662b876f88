/*
 * Keeps one rectangle in two units at once, millimetres in Mm and points in Points. Each public
 * setter stores the given value in one unit and the converted value (at Convertion's default of 72
 * per inch) in the other, so both views always describe the same rectangle. Right and Bottom in
 * either unit have no setter and follow from position plus size. A new Area is all zeros, and
 * properties can be set in any order.
 */
namespace LorbeVelSharedLib
{
    public class Area
    {
        public float Left
        {
            // Setting Left moves the rectangle and keeps its width, so Right follows: Left 10 mm
            // with Width 210 mm gives Right 220 mm and PointsRight about 28.35 + 595.28 = 623.62.
            get { return Mm.Left; }
            set
            {
                Mm.Left = value;
                Points.Left = Convertion.MmToPoints(value);
            }
        }

        /// <summary>
        /// Read-only because it is derived; change Left or Width to move it.
        /// </summary>
        public float Right => Mm.Right;

        public float Top
        {
            get { return Mm.Top; }
            set
            {
                Mm.Top = value;
                Points.Top = Convertion.MmToPoints(value);
            }
        }

        public float Bottom => Mm.Bottom;

        public float Width
        {
            get { return Mm.Width; }
            set
            {
                // 210 mm is stored in Points as 72 * 210 / 25.4, about 595.28.
                Mm.Width = value;
                Points.Width = Convertion.MmToPoints(value);
            }
        }

        public float Height
        {
            get { return Mm.Height; }
            set
            {
                Mm.Height = value;
                Points.Height = Convertion.MmToPoints(value);
            }
        }

        /// <summary>
        /// Mm and Points must stay fields: assignments like Mm.Left = value change the stored
        /// struct in place, while through a property they would act on a copy and not compile.
        /// </summary>
        private Rectangle Mm;

        public float PointsLeft
        {
            get { return Points.Left; }
            set
            {
                // Mirror of the millimetre setters: the point value is kept exactly and the
                // millimetre value is converted, so a round trip through both units may differ by
                // float rounding.
                Points.Left = value;
                Mm.Left = Convertion.PointsToMm(value);
            }
        }

        public float PointsRight => Points.Right;

        public float PointsTop
        {
            get { return Points.Top; }
            set
            {
                Points.Top = value;
                Mm.Top = Convertion.PointsToMm(value);
            }
        }

        public float PointsBottom => Points.Bottom;

        public float PointsWidth
        {
            get { return Points.Width; }
            set
            {
                Points.Width = value;
                Mm.Width = Convertion.PointsToMm(value);
            }
        }

        public float PointsHeight
        {
            get { return Points.Height; }
            set
            {
                Points.Height = value;
                Mm.Height = Convertion.PointsToMm(value);
            }
        }

        private Rectangle Points;

        /// <summary>
        /// Right and Bottom are cached and recomputed in each setter of Left/Width or Top/Height,
        /// so they are always current whatever the order of sets.
        /// </summary>
        private struct Rectangle
        {
            private float _Left;

            public float Left
            {
                get { return _Left; }
                set
                {
                    _Left = value;
                    _Right = _Left + _Width;
                }
            }

            private float _Right;
            public float Right => _Right;

            private float _Top;

            public float Top
            {
                get { return _Top; }
                set
                {
                    _Top = value;
                    _Bottom = _Top + _Height;
                }
            }

            private float _Bottom;
            public float Bottom => _Bottom;

            private float _Width;

            public float Width
            {
                get { return _Width; }
                set
                {
                    _Width = value;
                    _Right = _Left + _Width;
                }
            }

            private float _Height;

            public float Height
            {
                get { return _Height; }
                set
                {
                    _Height = value;
                    _Bottom = _Top + _Height;
                }
            }
        }
    }
}
