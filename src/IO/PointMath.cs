using System;
using System.Drawing;

namespace PWCore.IO
{

    /// <summary>
    /// Angles are in degrees. A positive angle turns +X toward +Y, which looks clockwise on screen
    /// coordinates where Y grows downward.
    /// </summary>
    public static class PointMath
    {
        /// <summary>
        /// Convert from degree to radian measure
        /// </summary>
        /// <param name="angle">angle in degrees</param>
        /// <returns>angle in radians</returns>
        public static double DegreeToRadian(double angle)
        {
            // Example: 90 degrees gives PI/2, about 1.5708.
            return Math.PI * angle / 180.0;
        }

        /// <summary>
        /// Rotate a PointF with the given angle around (0, 0)
        /// </summary>
        /// <param name="pnt">point to rotate</param>
        /// <param name="degreeAngle">angle in degrees</param>
        /// <returns></returns>
        public static PointF RotatePoint(PointF pnt, double degreeAngle)
        {
            return RotatePoint(pnt, new PointF(0, 0), degreeAngle);
        }

        /// <summary>
        /// Rotate a PointF with the given angle around another PointF 
        /// </summary>
        /// <param name="pnt">point to rotate</param>
        /// <param name="origin">origin of the rotation</param>
        /// <param name="degreeAngle">angle in degrees</param>
        /// <returns></returns>
        public static PointF RotatePoint(PointF pnt, PointF origin, double degreeAngle)
        {
            double angle = DegreeToRadian(degreeAngle);
            PointF ret = new PointF();

            // Moves the point so the origin sits at (0, 0), rotates it, then moves it back.
            double xTemp = pnt.X - origin.X;
            double yTemp = pnt.Y - origin.Y;

            // Example: (1, 0) rotated 90 degrees about (0, 0) gives roughly (0, 1). Cos(PI/2) is
            // not exactly zero, so X comes out as a tiny value rather than 0.
            ret.X = (float)(origin.X + (Math.Cos(angle) * xTemp - Math.Sin(angle) * yTemp));
            ret.Y = (float)(origin.Y + (Math.Sin(angle) * xTemp + Math.Cos(angle) * yTemp));
            return ret;
        }

        /// <summary>
        ///  Rotate an array of PointF with the given angle around (0, 0)
        /// </summary>
        /// <param name="pnts">points to rotate</param>
        /// <param name="degreeAngle">angle in degrees</param>
        public static void RotatePoints(PointF[] pnts, double degreeAngle)
        {
            // Rotates in place: every element of the caller's array is overwritten.
            for (int i = 0; i < pnts.Length; i++)
                pnts[i] = PointMath.RotatePoint(pnts[i], degreeAngle);
        }

        /// <summary>
        ///  Rotate an array of PointF with the given angle around another PointF
        /// </summary>
        /// <param name="pnts">points to rotate</param>
        /// <param name="origin">origin of the rotation</param>
        /// <param name="degreeAngle">angle in degrees</param>
        public static void RotatePoints(PointF[] pnts, PointF origin, double degreeAngle)
        {
            for (int i = 0; i < pnts.Length; i++)
                pnts[i] = PointMath.RotatePoint(pnts[i], origin, degreeAngle);
        }

        /// <summary>
        /// Get the bound of the PointF array converted to its integer value
        /// </summary>
        /// <param name="pnts">points to analyse</param>
        /// <returns>bounds of the points, rounded</returns>
        public static Rectangle GetBounds(PointF[] pnts)
        {
            RectangleF bsf = PointMath.GetBoundsF(pnts);

            // Each value is rounded on its own with Math.Round's default to-even rule, so 2.5
            // becomes 2 and 3.5 becomes 4. The right edge can therefore differ by one from the
            // rounded maximum X.
            return new Rectangle(
                (int)Math.Round(bsf.Left),
                (int)Math.Round(bsf.Top),
                (int)Math.Round(bsf.Width),
                (int)Math.Round(bsf.Height));
        }

        /// <summary>
        /// Get the bounds of the array of PointF
        /// </summary>
        /// <param name="pnts">points to analyse</param>
        /// <returns>boundes of the points</returns>
        public static RectangleF GetBoundsF(PointF[] pnts)
        {
            // An empty array throws IndexOutOfRangeException. A single point gives a rectangle of
            // zero width and height.
            float minx = pnts[0].X;
            float maxx = pnts[0].X;
            float miny = pnts[0].Y;
            float maxy = pnts[0].Y;

            for (int i = 1; i < pnts.Length; i++)
            {
                // The else-if is sound because min and max start equal, so no value can be both
                // below min and above max.
                if (pnts[i].X < minx)
                    minx = pnts[i].X;
                else if (pnts[i].X > maxx)
                    maxx = pnts[i].X;


                if (pnts[i].Y < miny)
                    miny = pnts[i].Y;
                else if (pnts[i].Y > maxy)
                    maxy = pnts[i].Y;
            }

            return new RectangleF(minx, miny, Math.Abs(maxx - minx), Math.Abs(maxy - miny));
        }
    }
}
