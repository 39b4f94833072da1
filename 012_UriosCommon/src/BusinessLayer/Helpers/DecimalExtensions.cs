namespace UriosCommon.BusinessLayer.Helpers
{
    public static class DecimalExtensions
    {
        /// <summary>The value, or the nearest bound when it lies outside [minimum, maximum]: 1.2 within 0..1 gives 1.</summary>
        public static decimal StayWithinRange(this decimal value, decimal minimum, decimal maximum)
        {
            return value < minimum ? minimum : value > maximum ? maximum : value;
        }
    }
}
