// Stand-in for the native price history library (libpricehistorymgr_shim.so) and its price server:
// it serves the history of each instrument from the tick files of a storage folder (see README).
#include <sys/stat.h>

#include <algorithm>
#include <atomic>
#include <charconv>
#include <chrono>
#include <cmath>
#include <condition_variable>
#include <cstdio>
#include <cstring>
#include <deque>
#include <fstream>
#include <map>
#include <mutex>
#include <string>
#include <thread>
#include <vector>

struct PriceHistoryError {
	std::string message;
};

struct Timeframe {
	int unit;
	int size;
	std::string id;
};

// Owns every timeframe it makes, one per ID, for the life of the library
struct TimeframeFactory {
	std::mutex mutex;
	std::map<std::string, Timeframe> timeframes;
};

struct Request {
	std::atomic<int> refCount{1};
	std::string instrument;
	const Timeframe *timeframe;
	double from, to;
	int quotesCount;
};

// A bar, or a tick with open = high = low = close; times in seconds since 1899-12-30
struct Row {
	long long date, lastTick;
	double bid[4], ask[4];
	int volume;
};

struct Response {
	std::atomic<int> refCount{1};
	bool isBar;
	std::vector<Row> rows;
};

typedef void (*StatusChanged)(bool ready);
typedef void (*InitFailed)(PriceHistoryError *error);
typedef void (*RequestCompleted)(Request *request, Response *response);
typedef void (*RequestFailed)(Request *request, PriceHistoryError *error);
typedef void (*RequestCancelled)(Request *request);

// The requests wait in the queue for the worker thread, which answers each after the server's delay
struct Communicator {
	std::string storagePath;
	StatusChanged statusChanged;
	InitFailed initFailed;
	RequestCompleted requestCompleted;
	RequestFailed requestFailed;
	RequestCancelled requestCancelled;
	std::atomic<bool> ready{false};
	std::mutex mutex;
	std::condition_variable changed;
	bool stopping = false;
	std::deque<std::pair<std::chrono::steady_clock::time_point, Request *>> queue;
	Request *answering = nullptr;
	std::thread worker;
};

static const std::chrono::milliseconds serverDelay(100);
static const char unitLetters[] = "tmHDWM";
static TimeframeFactory timeframeFactory;

template <class T> static void releaseCounted(T *object) {
	if (0 == --object->refCount) {
		delete object;
	}
}

static long long floorDiv(long long value, long long divisor) {
	return value >= 0 ? value / divisor : -((divisor - 1 - value) / divisor);
}

static long long daysSince18991230(long long year, int month, int day) {
	year -= month <= 2;
	long long era = floorDiv(year, 400), yearOfEra = year - era * 400;
	long long dayOfYear = (153 * (month + (month > 2 ? -3 : 9)) + 2) / 5 + day - 1;
	return era * 146097 + yearOfEra * 365 + yearOfEra / 4 - yearOfEra / 100 + dayOfYear - 693899;
}

// OLE dates count whole days back from 1899-12-30 but the time of day forward
static double toOLEDate(long long seconds) {
	double days = seconds / 86400.0;
	return days >= 0 ? days : 2 * std::floor(days) - days;
}

static long long fromOLEDate(double date) {
	return std::llround((date >= 0 ? date : 2 * std::ceil(date) - date) * 86400);
}

static long long barStart(const Timeframe &timeframe, long long time, int year, int month) {
	long long days = floorDiv(time, 86400), secondOfDay = time - days * 86400, size = timeframe.size;
	switch (timeframe.unit) {
	case 0: return time;
	case 1: return days * 86400 + secondOfDay / (size * 60) * size * 60;
	case 2: return days * 86400 + secondOfDay / (size * 3600) * size * 3600;
	case 3: return floorDiv(days, size) * size * 86400;
	case 4: return (floorDiv(floorDiv(days - 1, 7), size) * size * 7 + 1) * 86400;
	default:
		long long months = floorDiv(year * 12LL + month - 1, size) * size;
		return daysSince18991230(floorDiv(months, 12), months - floorDiv(months, 12) * 12 + 1, 1) * 86400;
	}
}

static void addPrice(double *prices, double price) {
	prices[1] = std::max(prices[1], price);
	prices[2] = std::min(prices[2], price);
	prices[3] = price;
}

static void answer(Communicator *communicator, Request *request) {
	std::string fileName = request->instrument;
	fileName.erase(std::remove(fileName.begin(), fileName.end(), '/'), fileName.end());
	std::ifstream file(communicator->storagePath + "/" + fileName + ".csv");
	if (!file) {
		PriceHistoryError error{"No price history for the instrument " + request->instrument};
		communicator->requestFailed(request, &error);
		return;
	}

	Response *response = new Response();
	response->isBar = 0 != request->timeframe->unit;
	std::vector<Row> &rows = response->rows;
	std::string line;
	while (std::getline(file, line)) {
		int year, month, day, hour, minute, second;
		double bid, ask;
		if (8 != std::sscanf(line.c_str(), "%d-%d-%d %d:%d:%d,%lf,%lf", &year, &month, &day, &hour, &minute, &second, &bid, &ask)) {
			continue;
		}
		long long time = daysSince18991230(year, month, day) * 86400 + hour * 3600 + minute * 60 + second;
		long long start = barStart(*request->timeframe, time, year, month);
		if (rows.empty() || rows.back().date != start || !response->isBar) {
			rows.push_back(Row{start, time, {bid, bid, bid, bid}, {ask, ask, ask, ask}, 1});
		} else {
			rows.back().lastTick = time;
			rows.back().volume++;
			addPrice(rows.back().bid, bid);
			addPrice(rows.back().ask, ask);
		}
	}

	long long from = fromOLEDate(request->from), to = fromOLEDate(request->to);
	rows.erase(std::remove_if(rows.begin(), rows.end(), [&](const Row &row) {
		return (0 != request->from && row.date < from) || (0 != request->to && row.date > to);
	}), rows.end());
	if (request->quotesCount > 0 && rows.size() > (size_t)request->quotesCount) {
		rows.erase(rows.begin(), rows.end() - request->quotesCount);
	}
	communicator->requestCompleted(request, response);
	releaseCounted(response);
}

static void work(Communicator *communicator) {
	std::unique_lock<std::mutex> lock(communicator->mutex);
	if (communicator->changed.wait_for(lock, serverDelay, [communicator] { return communicator->stopping; })) {
		return;
	}
	lock.unlock();
	struct stat info;
	if (0 != stat(communicator->storagePath.c_str(), &info) || !S_ISDIR(info.st_mode)) {
		PriceHistoryError error{"The storage folder is not found: " + communicator->storagePath};
		communicator->initFailed(&error);
		return;
	}
	communicator->ready = true;
	communicator->statusChanged(true);

	lock.lock();
	while (!communicator->stopping) {
		if (communicator->queue.empty()) {
			communicator->changed.wait(lock);
		} else if (std::chrono::steady_clock::now() < communicator->queue.front().first) {
			communicator->changed.wait_until(lock, communicator->queue.front().first);
		} else {
			Request *request = communicator->queue.front().second;
			communicator->queue.pop_front();
			communicator->answering = request;
			lock.unlock();
			answer(communicator, request);
			lock.lock();
			communicator->answering = nullptr;
			communicator->changed.notify_all();
			releaseCounted(request);
		}
	}
}

static PriceHistoryError *notReady() {
	return new PriceHistoryError{"The communicator is not ready"};
}

extern "C" const char *PriceHistoryError_getMessage(PriceHistoryError *error) {
	return error->message.c_str();
}

extern "C" void PriceHistoryError_release(PriceHistoryError *error) {
	delete error;
}

extern "C" Communicator *PriceHistoryCommunicator_create(const char *storagePath, StatusChanged statusChanged,
		InitFailed initFailed, RequestCompleted requestCompleted, RequestFailed requestFailed,
		RequestCancelled requestCancelled, PriceHistoryError **outError) {
	if (nullptr == storagePath || 0 == *storagePath) {
		*outError = new PriceHistoryError{"The storage path is empty"};
		return nullptr;
	}
	Communicator *communicator = new Communicator{storagePath, statusChanged, initFailed, requestCompleted, requestFailed, requestCancelled};
	communicator->worker = std::thread(work, communicator);
	return communicator;
}

extern "C" void PriceHistoryCommunicator_release(Communicator *communicator) {
	{
		std::lock_guard<std::mutex> lock(communicator->mutex);
		communicator->stopping = true;
	}
	communicator->changed.notify_all();
	communicator->worker.join();
	for (auto &item : communicator->queue) {
		releaseCounted(item.second);
	}
	delete communicator;
}

extern "C" bool PriceHistoryCommunicator_isReady(Communicator *communicator) {
	return communicator->ready;
}

extern "C" TimeframeFactory *PriceHistoryCommunicator_getTimeframeFactory(Communicator *) {
	return &timeframeFactory;
}

extern "C" Request *PriceHistoryCommunicator_createRequest(Communicator *communicator, const char *instrument,
		const Timeframe *timeframe, double from, double to, int quotesCount, PriceHistoryError **outError) {
	if (!communicator->ready) {
		*outError = notReady();
		return nullptr;
	}
	Request *request = new Request();
	request->instrument = instrument;
	request->timeframe = timeframe;
	request->from = from;
	request->to = to;
	request->quotesCount = quotesCount;
	return request;
}

extern "C" bool PriceHistoryCommunicator_sendRequest(Communicator *communicator, Request *request, PriceHistoryError **outError) {
	if (!communicator->ready) {
		*outError = notReady();
		return false;
	}
	std::lock_guard<std::mutex> lock(communicator->mutex);
	++request->refCount;
	communicator->queue.emplace_back(std::chrono::steady_clock::now() + serverDelay, request);
	communicator->changed.notify_all();
	return true;
}

// A pending request is cancelled at once; one being answered is let finish first
extern "C" void PriceHistoryCommunicator_cancelRequest(Communicator *communicator, Request *request) {
	std::unique_lock<std::mutex> lock(communicator->mutex);
	auto found = std::find_if(communicator->queue.begin(), communicator->queue.end(),
		[request](const std::pair<std::chrono::steady_clock::time_point, Request *> &item) { return item.second == request; });
	if (communicator->queue.end() == found) {
		if (std::this_thread::get_id() != communicator->worker.get_id()) {
			communicator->changed.wait(lock, [communicator, request] { return communicator->answering != request; });
		}
		return;
	}
	communicator->queue.erase(found);
	lock.unlock();
	communicator->requestCancelled(request);
	releaseCounted(request);
}

extern "C" const char *PriceHistoryCommunicatorRequest_getInstrument(Request *request) {
	return request->instrument.c_str();
}

extern "C" double PriceHistoryCommunicatorRequest_getFromDate(Request *request) {
	return request->from;
}

extern "C" double PriceHistoryCommunicatorRequest_getToDate(Request *request) {
	return request->to;
}

extern "C" int PriceHistoryCommunicatorRequest_getQuotesCount(Request *request) {
	return request->quotesCount;
}

extern "C" const Timeframe *PriceHistoryCommunicatorRequest_getTimeframe(Request *request) {
	return request->timeframe;
}

extern "C" void PriceHistoryCommunicatorRequest_release(Request *request) {
	releaseCounted(request);
}

static const Timeframe *createTimeframe(int unit, int size, const std::string &text, PriceHistoryError **outError) {
	if (unit < 0 || unit > 5 || size < 1 || (0 == unit && 1 != size)) {
		*outError = new PriceHistoryError{"Wrong timeframe: " + text};
		return nullptr;
	}
	std::string id = unitLetters[unit] + std::to_string(size);
	std::lock_guard<std::mutex> lock(timeframeFactory.mutex);
	return &timeframeFactory.timeframes.emplace(id, Timeframe{unit, size, id}).first->second;
}

extern "C" const Timeframe *TimeframeFactory_createFromString(TimeframeFactory *, const char *text, PriceHistoryError **outError) {
	const char *letter = 0 != *text ? std::strchr(unitLetters, *text) : nullptr;
	const char *end = text + std::strlen(text);
	int size = 0;
	std::from_chars_result parsed = std::from_chars(text + (nullptr != letter), end, size);
	bool valid = nullptr != letter && std::errc() == parsed.ec && end == parsed.ptr;
	return createTimeframe(valid ? letter - unitLetters : -1, size, text, outError);
}

extern "C" const Timeframe *TimeframeFactory_create(TimeframeFactory *, int unit, int size, PriceHistoryError **outError) {
	return createTimeframe(unit, size, "unit " + std::to_string(unit) + ", size " + std::to_string(size), outError);
}

extern "C" const char *O2GTimeframe_getID(const Timeframe *timeframe) {
	return timeframe->id.c_str();
}

extern "C" int O2GTimeframe_getUnit(const Timeframe *timeframe) {
	return timeframe->unit;
}

extern "C" int O2GTimeframe_getSize(const Timeframe *timeframe) {
	return timeframe->size;
}

extern "C" void PriceHistoryCommunicatorResponse_addRef(Response *response) {
	++response->refCount;
}

extern "C" void PriceHistoryCommunicatorResponse_release(Response *response) {
	releaseCounted(response);
}

// A reader is its response, held for as long as the reader lives
extern "C" Response *PriceHistoryCommunicatorResponseReaderImpl_createResponseReader(Communicator *, Response *response, PriceHistoryError **) {
	++response->refCount;
	return response;
}

extern "C" void PriceHistoryCommunicatorResponseReaderImpl_release(Response *response) {
	releaseCounted(response);
}

extern "C" int PriceHistoryCommunicatorResponseReaderImpl_Count(Response *response) {
	return (int)response->rows.size();
}

extern "C" bool PriceHistoryCommunicatorResponseReaderImpl_isBar(Response *response) {
	return response->isBar;
}

#define PRICE_READER(name, side, price) \
	extern "C" double PriceHistoryCommunicatorResponseReaderImpl_##name(Response *response, int index) { \
		return response->rows[index].side[price]; \
	}

PRICE_READER(getBid, bid, 3)
PRICE_READER(getBidOpen, bid, 0)
PRICE_READER(getBidHigh, bid, 1)
PRICE_READER(getBidLow, bid, 2)
PRICE_READER(getBidClose, bid, 3)
PRICE_READER(getAsk, ask, 3)
PRICE_READER(getAskOpen, ask, 0)
PRICE_READER(getAskHigh, ask, 1)
PRICE_READER(getAskLow, ask, 2)
PRICE_READER(getAskClose, ask, 3)

extern "C" double PriceHistoryCommunicatorResponseReaderImpl_getDate(Response *response, int index) {
	return toOLEDate(response->rows[index].date);
}

extern "C" int PriceHistoryCommunicatorResponseReaderImpl_getVolume(Response *response, int index) {
	return response->rows[index].volume;
}

extern "C" double PriceHistoryCommunicatorResponseReaderImpl_getLastBarTime(Response *response) {
	return response->rows.empty() ? 0 : toOLEDate(response->rows.back().lastTick);
}

extern "C" int PriceHistoryCommunicatorResponseReaderImpl_getLastBarVolume(Response *response) {
	return response->rows.empty() ? 0 : response->rows.back().volume;
}
