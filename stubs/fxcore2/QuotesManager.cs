// Stand-in for the outside QuotesManager library: src/ only hands the object on

namespace Ralvotor.QuotesMgr {
	//
	// The quotes manager of a communicator
	//
	public class QuotesManager {
	}
}
