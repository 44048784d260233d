using System;

namespace Ralvotor.PriceHistoryMgr
{
	/// <summary>
	/// Converter of DateTime to OLE double date and back 
	/// </summary>
	public static class OLEDateTimeConverter
	{
		//
		// The converter is based on the .NET/CLR internal implementation of
		// the System.DateTime.ToOADate()/DateTime.FromOADate() methods.
		//
		// The implementation is incapsulated in this file to avoid changing original code
		// in case of any changes in the .NET/CLR inplementation
		//

		/// <summary>
		/// Converts OLE date to DateTime
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		public static DateTime FromOADate(double date) {
			// An OLE date carries no time zone, so the result is always DateTimeKind.Unspecified.
			return new DateTime(DoubleDateToTicks(date), DateTimeKind.Unspecified);
		}
		
		/// <summary>
		/// Converts DateTime to OLE date
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		public static double ToOADate(DateTime date) {
			// The default DateTime (zero ticks) maps to 0.0 instead of failing the range check
			// below.
			if (date.Ticks == 0)
				return 0.0;

		    double oaDate;
			long ticks = date.Ticks;
			// A value under one day is treated as a time of day and moved onto OLE day zero. For
			// example, 12:00 (432000000000 ticks) becomes 0.5.
			if (ticks < TicksPerDay) {
				ticks += DoubleDateOffset;
			}

			if (ticks < OADateMinInTicks) {
				throw new OverflowException("OLE date is invalid");
			}

			// Sub-millisecond ticks are truncated here, so a round trip keeps only millisecond
			// precision.
			long millis = (ticks - DoubleDateOffset) / TicksPerMillSec;
			if (millis >= 0) {
				oaDate = millis / (double)MillSecPerDay;
			} else {
				// Before day zero, the whole part of an OLE date counts days backwards but the
				// fraction still counts the time forwards. For example, -0.25 day (-21600000 ms)
				// becomes -1.75, which is 18:00 on day -1.
				long fraction = millis % MillSecPerDay;
				if (fraction != 0) {
					long fix = MillSecPerDay + fraction;
					millis -= (fix * 2);
				}
				oaDate = millis / (double)MillSecPerDay;
			}

			return oaDate;
		}

		#region Private

		/// <summary>
		/// DoubleDateOffset is the tick count from DateTime zero to OLE day zero, and
		/// DoubleDateOffsetInMillSec is that value divided by TicksPerMillSec. OADateMin and
		/// OADateMax are exclusive bounds.
		/// </summary>
		private static long TicksPerMillSec = 10000;
		private static double OADateMin = -657435.0;
		private static double OADateMax = 2958466.0;
		private static long MillSecPerDay = 86400000;
		private static long TicksPerDay = 864000000000;
		private static long OADateMinInTicks = 31241376000000000;
		private static long DoubleDateOffsetInMillSec = 59926435200000;
		private static long DoubleDateOffset = 599264352000000000;
		private static long MaxValueOfMillSec = 315537897600000;

		/*==================================DoubleDateToTicks==================================
        **Action: Convert an Ole Date to a tick count.
        **Returns: The tick count corresponding to the given OA date.
        **Arguments: value --  The OA date that must be converted.
        **Exceptions: ArgumentException if value is not a valid OA date.
        ============================================================================*/
		private static long DoubleDateToTicks(Double value)
		{

			// The check done this way will take care of NaN
			if (!(value < OADateMax && value > OADateMin)) {
				throw new ArgumentException("Not a valid value");
            }

			// Conversion to long will not cause an overflow here, as at this point the "value" is in between OADateMax and OADateMin
			long millis = (long)(value * MillSecPerDay + (value >= 0 ? 0.5 : -0.5));

			// The interesting thing here is that we have to round the double value
			// *before* checking the bounds.  Specifically, OADateMax and OADateMin
			// are not representible as IEEE double values, so the value
			// would have to be *less* than OADateMax (similarly, greater than OADateMin).
			// However, if we only compared against OADateMax and OADateMin, then we would
			// allow a value which is slightly out of range (e.g., 2958465.99999999999999)
			// to successfully parse and round to 10675199.9999999882784057, which is
			// clearly an ArgumentException-worthy offense.
			//
			// So, we have to round the double value to a long (resolution 1 ms) before
			// doing the bounds checks.

			if (millis < 0) {
				// This undoes the mapping in ToOADate. For example, -1.75 (-151200000 ms) becomes
				// -21600000 ms.
				double frac = millis % MillSecPerDay;
				if (frac != 0)
					millis -= ((long)(frac * 2));
			}

			// For data conversion, remove the information   about Date/Time/DateTimeKind
			millis += DoubleDateOffsetInMillSec;

			// The second check comes after rounding, for reasons explained above.
			if (millis < 0 || millis >= MaxValueOfMillSec) {
				// Once shifted to the DateTime origin, millis must lie inside the DateTime range.
				// MaxValueOfMillSec is an exclusive bound.
				throw new ArgumentException("Not a valid value");
            }

			return millis * TicksPerMillSec;
		}

		#endregion
	}
}
