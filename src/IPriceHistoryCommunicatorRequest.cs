using System;

using fxcore2;

namespace Ralvotor.PriceHistoryMgr {
	/// <summary>
	/// Provides a cross-language interface between the PriceHistoryCommunicator -dll and a client application.
	/// It is implemented by client apps on top of the native PriceHistoryCommunicatorRequest -object
	/// which encapsulate a call to the CSHARP PriceHistoryCommunicator -dll.
	/// In this way, data can finally be accessed via client application level.
	/// </summary>
	public interface IPriceHistoryCommunicatorRequest {
		/// <summary>
		/// These give back the values the request was created with, so a listener can tell which
		/// request a callback belongs to.
		/// </summary>
		string getInstrument();
		DateTime getFromDate();
		DateTime getToDate();
		int getQuotesCount();
		O2GTimeframe getTimeframe();
	}
}
