/*
 * Converts lengths between centimetres, millimetres, WPF pixels and printer points.
 */
namespace Norlania.Library.Converters
{
    public static class UnitConverter
    {
        /// <summary>WPF works in device independent pixels of 1/96 inch.</summary>
        public const double PixelsPerInch = 96.0;
        public const double CmPerInch = 2.54;

        public static double FromCmToPixel(double cm)
        {
            return cm / CmPerInch * PixelsPerInch;
        }

        public static float FromMmToPoint(float mm)
        {
            // There are 72 points to the inch, so 25.4 mm gives 72 points.
            return (float)(mm / 10 / CmPerInch * 72.0);
        }
    }
}
