/*
 * Checks that OLEDateTimeConverter converts both ways exactly as DateTime does, and that its
 * FromOADate throws ArgumentException for 2958466.5.
 */
using System;

using Xunit;

namespace Ralvotor.PriceHistoryMgr.Tests {
	public class OLEDateTimeConverterTests {
		[Fact]
		public void convertsAsDateTimeDoes() {
			foreach (DateTime date in new[] { new DateTime(2024, 1, 2, 10, 30, 15), new DateTime(1899, 12, 28, 6, 0, 0) }) {
				double oaDate = date.ToOADate();
				Assert.Equal(oaDate, OLEDateTimeConverter.ToOADate(date));
				Assert.Equal(DateTime.FromOADate(oaDate), OLEDateTimeConverter.FromOADate(oaDate));
			}
			// Dates before 1899-12-30 give a negative day with a positive time fraction:
			// 1899-12-28 06:00 becomes -2.25.
			Assert.True(new DateTime(1899, 12, 28, 6, 0, 0).ToOADate() < -1);
			Assert.Throws<ArgumentException>(() => OLEDateTimeConverter.FromOADate(2958466.5));
		}
	}
}
