namespace Ralvotor.PriceHistoryMgr {
	//
	// Listener interface used to notify clients of pricehistorymgr status changes.
	// PriceHistoryMgr status may change when it is ready to send requests or some error occured at initialization time
	//
	public interface IPriceHistoryCommunicatorStatusListener {
		/// <summary>
		/// Called with the new readiness when it changes. Initialization errors arrive through
		/// onCommunicatorInitFailed instead.
		/// </summary>
		void onCommunicatorStatusChanged(bool ready);
		void onCommunicatorInitFailed(PriceHistoryError error);
	}
}
