/*
 * Parses strings into numbers and time spans that never throw. Each method tries the current
 * culture first, then the invariant culture, and falls back to 0 or TimeSpan.Zero.
 */
using System;

namespace RaldaLor.Utils
{
    public class Formats
    {
        /// <summary>
        /// A null or unparsable input makes both attempts throw; both exceptions are swallowed and
        /// 0 is returned.
        /// </summary>
        public static double GetDouble(String input)
        {
            try
            {
                return Double.Parse(input);
            }
            catch (Exception ex)
            {
            }

            try
            {
                return Double.Parse(input, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
            }
            return 0;
        }

        /// <summary>
        /// Overflow is also absorbed. Example: "3000000000" exceeds Int32.MaxValue, both Parse
        /// calls throw OverflowException, and the result is 0.
        /// </summary>
        public static int GetInt(String input)
        {
            try
            {
                return Int32.Parse(input);
            }
            catch (Exception ex)
            {
            }

            try
            {
                return Int32.Parse(input, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
            }
            return 0;
        }

        /// <summary>
        /// Same two-step fallback as GetInt, but with the Int64 range.
        /// </summary>
        public static long GetLong(String input)
        {
            try
            {
                return Int64.Parse(input);
            }
            catch (Exception ex)
            {
            }

            try
            {
                return Int64.Parse(input, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
            }
            return 0;
        }

        /// <summary>
        /// Failure returns TimeSpan.Zero, which cannot be told apart from a parsed "00:00:00".
        /// </summary>
        public static TimeSpan GetTimeSpan(String input)
        {
            try
            {
                return TimeSpan.Parse(input);
            }
            catch (Exception ex)
            {
            }

            try
            {
                return TimeSpan.Parse(input, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
            }
            return TimeSpan.Zero;
        }
    }
}
