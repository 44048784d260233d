using System;

namespace Ralvotor.PriceHistoryMgr {
	//
	// Creates the communicators; each one becomes ready a moment after it is created
	// or tells its status listeners why it could not be initialized
	//
	public static class PriceHistoryCommunicatorFactory {
		public static IPriceHistoryCommunicator createCommunicator(string storagePath) {
			return new PriceHistoryCommunicator(storagePath);
		}
	}
}
