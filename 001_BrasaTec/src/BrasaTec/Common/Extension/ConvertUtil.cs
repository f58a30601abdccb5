/*
 * Parses comma-separated network strings and memory sizes with K, M or G suffixes into numbers,
 * returning caller-supplied defaults when a field is missing or unparsable. MemoryMinimum uses
 * ConvertMemoryStringToLong on both arguments to enforce a floor.
 */
using System;
using Serilog;

namespace BrasaTec.Common.Extension
{
    public static class ConvertUtil
    {

   		public static int ConvertNetworkStringToPort(string value, int defaultValue)
		{
			var logger = Log.ForContext(typeof (ConvertUtil));
            logger.Debug("Converting network port value; default is {DefaultPort}", defaultValue);

            var port = defaultValue;

			// Empty entries are kept, so field positions stay fixed; for example, "a,,8080" still
			// yields the port from index 2.
			var split = value.Split(new string[] { "," }, StringSplitOptions.None);
            if (split.Length >= 3)
            {
                // The port is the third comma-separated field. If that field cannot be parsed, the
                // result is defaultValue.
                return split[2].ToInt(defaultValue);
            }

            return port;
		}

		public static string ConvertNetworkStringExtra(string value)
		{	
			var split = value.Split(new string[] { "," }, StringSplitOptions.None);
            if (split.Length >= 4)
			{
				return split[3];
			}

			return "";
		}

		/// <summary>
		/// Returns the larger of the two values; for example, IntMinimum(3, 5) gives 5.
		/// </summary>
		public static int IntMinimum(int value, int defaultValue)
        {
            return value < defaultValue ? defaultValue : value;
        }

        public static string MemoryMinimum(string value, string minimumValue)
		{
            // A -1 fallback makes an unparsable value lose to any valid minimum; if both are
            // unparsable, -1 >= -1 passes and the non-positive check returns minimumValue. For
            // example, "512M" against "1G" compares 512000000 with 1000000000 and returns "1G".
            var longValue = ConvertMemoryStringToLong(value, -1);
            var longMinimum = ConvertMemoryStringToLong(minimumValue, -1);

            if (longValue >= longMinimum)
			{
				if (longValue <= 0)
				{
					return minimumValue;
				}
				return value;
			}
		    return minimumValue;
		}

        public static long ConvertMemoryStringToLong(string value, long defaultValue)
        {
            long multiplier = 1;

            var memoryStringValue = value.Trim();
            if (String.IsNullOrEmpty(memoryStringValue))
            {
                return defaultValue;
            }

            // The multipliers are decimal, and only the last character is tested, so at most one
            // check matches; for example, "1.5G" becomes "1.5" times 1000000000.
            if (memoryStringValue.EndsWith("G", StringComparison.InvariantCultureIgnoreCase))
            {
                multiplier = 1000000000;
            }

            if (memoryStringValue.EndsWith("M", StringComparison.InvariantCultureIgnoreCase))
            {
                multiplier = 1000000;
            }

            if (memoryStringValue.EndsWith("K", StringComparison.InvariantCultureIgnoreCase))
            {
                multiplier = 1000;
            }

            var onlyNumbers = memoryStringValue;
            if (memoryStringValue.EndsWith("G", StringComparison.InvariantCultureIgnoreCase)
                || memoryStringValue.EndsWith("M", StringComparison.InvariantCultureIgnoreCase)
                || memoryStringValue.EndsWith("K", StringComparison.InvariantCultureIgnoreCase))
            {
                onlyNumbers = memoryStringValue.Substring(0, memoryStringValue.Length - 1);
            }

            var num = onlyNumbers.ToDouble(-1.0);
            if (num < 0.0)
            {
                return defaultValue;
            }

            // The cast truncates, so "1.0005K" gives 1000.5 and then 1000.
            return (long) (num*multiplier);
        }
    }
}
