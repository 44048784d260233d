// Stand-in for the native price history library (libpricehistorymgr_shim.so) and its price server:
// it serves the history of each instrument from the tick files of a storage folder (see README).
#include <string>

struct PriceHistoryError {
	std::string message;
};

extern "C" const char *PriceHistoryError_getMessage(PriceHistoryError *error) {
	return error->message.c_str();
}

extern "C" void PriceHistoryError_release(PriceHistoryError *error) {
	delete error;
}
