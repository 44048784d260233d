/*
 * Fetches price history for one instrument and prints it as text. Main turns the arguments into
 * dates and a count and hands them to run. run creates a communicator, registers this object as
 * both listener kinds and then blocks twice: first until the communicator is ready or failed to
 * start, then until the single request ends. The callbacks hand their results back through mError
 * and mResponse, and each wait ends when a callback sets the matching event.
 */
using System;
using System.Globalization;
using System.Threading;

using fxcore2;

namespace Ralvotor.PriceHistoryMgr.Example {
	//
	// Fetches the price history of an instrument from a storage folder and prints it:
	// dotnet run --project example -- STORAGE INSTRUMENT TIMEFRAME [FROM [TO]] [COUNT]
	//
	sealed class Program : IPriceHistoryCommunicatorStatusListener, IPriceHistoryCommunicatorListener {
		private const string DateFormat = "yyyy-MM-dd HH:mm:ss";
		/// <summary>
		/// Set by either status callback; being a manual-reset event it stays set, so a callback
		/// that fires before WaitOne is not lost.
		/// </summary>
		private readonly ManualResetEvent mStatusKnown = new ManualResetEvent(false);
		private readonly ManualResetEvent mAnswered = new ManualResetEvent(false);
		/// <summary>
		/// Shared by the init and request callbacks; run checks it after each wait and rethrows it.
		/// </summary>
		private PriceHistoryError mError;
		private IPriceHistoryCommunicatorResponse mResponse;

		static int Main(string[] args) {
			if (args.Length < 3) {
				Console.Error.WriteLine("usage: STORAGE INSTRUMENT TIMEFRAME [FROM [TO]] [COUNT]   (dates \"" + DateFormat + "\", UTC)");
				return 2;
			}
			// Keeps the decimal separator in the printed prices independent of the machine's
			// culture.
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			var dates = new DateTime[2];
			int count = 0, datesCount = 0;
			// Each argument after the third is the count when it parses as an integer and
			// otherwise the next date, so "300" sets the count and a value in DateFormat fills the
			// from slot, then the to slot.
			for (int i = 3; i < args.Length; i++) {
				if (!int.TryParse(args[i], out count)) {
					dates[datesCount++] = DateTime.ParseExact(args[i], DateFormat, CultureInfo.InvariantCulture);
				}
			}

			try {
				return new Program().run(args[0], args[1], args[2], dates[0], dates[1], count);
			} catch (PriceHistoryError error) {
				Console.Error.WriteLine("error: " + error.Message);
				return 1;
			}
		}

		private int run(string storagePath, string instrument, string timeframe, DateTime from, DateTime to, int count) {
			using (IPriceHistoryCommunicator communicator = PriceHistoryCommunicatorFactory.createCommunicator(storagePath)) {
				// Listeners are added before isReady is checked so a status change in between
				// still sets mStatusKnown.
				communicator.addStatusListener(this);
				communicator.addListener(this);
				if (!communicator.isReady()) {
					mStatusKnown.WaitOne();
				}
				if (null != mError) {
					throw mError;
				}

				IPriceHistoryCommunicatorRequest request = communicator.createRequest(
					instrument, communicator.TimeframeFactory.create(timeframe), from, to, count);
				communicator.sendRequest(request);
				mAnswered.WaitOne();
				if (null != mError) {
					throw mError;
				}

				O2GMarketDataSnapshotResponseReader reader = communicator.createResponseReader(mResponse);
				for (int i = 0; i < reader.Count; i++) {
					string date = reader.getDate(i).ToString(DateFormat);
					Console.WriteLine(reader.isBar
						? string.Join(" ", date, reader.getBidOpen(i), reader.getBidHigh(i), reader.getBidLow(i), reader.getBidClose(i),
							reader.getAskOpen(i), reader.getAskHigh(i), reader.getAskLow(i), reader.getAskClose(i), reader.getVolume(i))
						: string.Join(" ", date, reader.getBid(i), reader.getAsk(i)));
				}
				Console.WriteLine("last bar time " + reader.getLastBarTime().ToString(DateFormat) + ", volume " + reader.getLastBarVolume());
				return 0;
			}
		}

		public void onCommunicatorStatusChanged(bool ready) {
			mStatusKnown.Set();
		}

		public void onCommunicatorInitFailed(PriceHistoryError error) {
			mError = error;
			mStatusKnown.Set();
		}

		public void onRequestCompleted(IPriceHistoryCommunicatorRequest request, IPriceHistoryCommunicatorResponse response) {
			mResponse = response;
			mAnswered.Set();
		}

		public void onRequestFailed(IPriceHistoryCommunicatorRequest request, PriceHistoryError error) {
			mError = error;
			mAnswered.Set();
		}

		public void onRequestCancelled(IPriceHistoryCommunicatorRequest request) {
			mAnswered.Set();
		}
	}
}
