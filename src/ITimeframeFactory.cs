/*
 * Builds timeframe objects either from a text code or from a unit and size.
 */
using fxcore2;

namespace Ralvotor.PriceHistoryMgr {
	public interface ITimeframeFactory {
		O2GTimeframe create(string timeframe);
		O2GTimeframe create(O2GTimeframeUnit timeframeUnit, int timeframeSize);
	}
}
