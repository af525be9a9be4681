/*
 * Turns a number into a short display string, scaling to K or M suffixes once it reaches ten
 * thousand.
 */
namespace Pelviria.Helpers
{
    public static class NumberHelper
    {
        public static string KiloFormat(double value)
        {
            if (value >= 100000000)
            {
                return (value / 1000000.0).ToString("#,0M");
            }
            else if (value >= 10000000)
            {
                // One optional decimal is kept here, so 12,345,678 gives 12.3M; from 100,000,000
                // up, decimals drop and group separators appear.
                return (value / 1000000.0).ToString("0.#") + "M";
            }
            else if (value >= 100000)
            {
                return (value / 1000.0).ToString("#,0K");
            }
            else if (value >= 10000)
            {
                return (value / 1000.0).ToString("0.#") + "K";
            }
            else
            {
                return value.ToString("#,0");
            }
        }
    }
}
