namespace Ralvotor.PriceHistoryMgr {
	//
	// A server response to a history request; read it with IPriceHistoryCommunicator.createResponseReader
	//
	public interface IPriceHistoryCommunicatorResponse {
	}
}
