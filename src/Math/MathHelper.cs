/*
 * Integer extension helpers: an inclusive range test, and clamping such as Clamp(15, 0, 10) giving
 * 10.
 */
namespace CGWeb.Math
{
    public static class MathHelper
    {
        public static bool IsInClosedInterval(this int value, int left, int right)
        {
            return value >= left && value <= right;
        }
        public static int Clamp(this int value, int min, int max)
        {
            // If min exceeds max, the result is min: value 3, min 5, max 2 gives Max(5, 2) = 5.
            return System.Math.Max(min, System.Math.Min(max, value));
        }
    }
}
