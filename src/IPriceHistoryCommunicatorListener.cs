namespace Ralvotor.PriceHistoryMgr {
	/// <summary>
	/// A set of callbacks to notify a client application about an operation result
	/// </summary>
	public interface IPriceHistoryCommunicatorListener {
		/// <summary>
		/// Notifies a client when the operation has been successfully completed
		/// </summary>
		/// <param name="request">an instance containing originally sent request</param>
		/// <param name="response">a server response</param>
		void onRequestCompleted(
			IPriceHistoryCommunicatorRequest request,
			IPriceHistoryCommunicatorResponse response);

		/// <summary>
		/// Notifies a client when the operation has been failed
		/// </summary>
		/// <param name="request">an instance containing originally sent request</param>
		/// <param name="error">the error instance containing information regarding the failure</param>
		void onRequestFailed(
			IPriceHistoryCommunicatorRequest request,
			PriceHistoryError error);

		/// <summary>
		/// Notifies a client when the operation has been canceled
		/// </summary>
		/// <param name="request">an instance containing originally sent request</param>
		void onRequestCancelled(
			IPriceHistoryCommunicatorRequest request);
	}
}
