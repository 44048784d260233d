/*
 * Declares the contract a client uses to get price history: register listeners for request results
 * and for communicator status, build a request from instrument, timeframe, date range and quote
 * count, send or cancel it, and turn a completed response into a market data snapshot reader.
 */
using System;

using fxcore2;
using Ralvotor.QuotesMgr;

namespace Ralvotor.PriceHistoryMgr {
	public interface IPriceHistoryCommunicator : IDisposable {
		void addListener(IPriceHistoryCommunicatorListener listener);
		void removeListener(IPriceHistoryCommunicatorListener listener);
		
		void addStatusListener(IPriceHistoryCommunicatorStatusListener statusListener);
		void removeStatusListener(IPriceHistoryCommunicatorStatusListener statusListener);

		ITimeframeFactory TimeframeFactory { get; }

		IPriceHistoryCommunicatorRequest createRequest(
			string instrument, O2GTimeframe timeframe, DateTime from, DateTime to, int quotesCount);

		void sendRequest(IPriceHistoryCommunicatorRequest request);
		void cancelRequest(IPriceHistoryCommunicatorRequest request);
		bool isReady();

		O2GMarketDataSnapshotResponseReader createResponseReader(IPriceHistoryCommunicatorResponse response);

		QuotesManager getQuotesManager();
	} // IPriceHistoryCommunicator
} // Ralvotor.PriceHistoryMgr
