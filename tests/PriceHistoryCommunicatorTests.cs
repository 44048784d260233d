/*
 * Runs a communicator from PriceHistoryCommunicatorFactory over a fresh temporary folder holding
 * one tick file, EURUSD.csv, and checks what it reports to one RecordingListener. send waits for
 * the ready status first. fetch expects the completed call for that same request and opens its
 * response with createResponseReader. The expected bars and counts are worked out from Ticks.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;

using fxcore2;
using Xunit;

namespace Ralvotor.PriceHistoryMgr.Tests {
	//
	// Records what a communicator tells its listeners, in order
	//
	sealed class RecordingListener : IPriceHistoryCommunicatorListener, IPriceHistoryCommunicatorStatusListener {
		/// <summary>
		/// Each entry holds the callback name first and its arguments after it, so a test can
		/// compare a whole call with one array. The blocking queue lets next wait for a call that
		/// has not come yet.
		/// </summary>
		public readonly BlockingCollection<object[]> Calls = new BlockingCollection<object[]>();

		public void onRequestCompleted(IPriceHistoryCommunicatorRequest request, IPriceHistoryCommunicatorResponse response) {
			Calls.Add(new object[] { "completed", request, response });
		}

		public void onRequestFailed(IPriceHistoryCommunicatorRequest request, PriceHistoryError error) {
			Calls.Add(new object[] { "failed", request, error });
		}

		public void onRequestCancelled(IPriceHistoryCommunicatorRequest request) {
			Calls.Add(new object[] { "cancelled", request });
		}

		public void onCommunicatorStatusChanged(bool ready) {
			Calls.Add(new object[] { "status", ready });
		}

		public void onCommunicatorInitFailed(PriceHistoryError error) {
			Calls.Add(new object[] { "initFailed", error });
		}

		/// <summary>
		/// Takes the oldest call, waiting up to five seconds, and fails the test if none arrives.
		/// </summary>
		public object[] next() {
			object[] call;
			Assert.True(Calls.TryTake(out call, 5000), "no call came");
			return call;
		}
	}

	public class PriceHistoryCommunicatorTests : IDisposable {
		/// <summary>
		/// Ten lines, each giving time, bid and ask. The unparsable line is left out, so nine ticks
		/// remain, and both ticks at 10:00:40 are kept.
		/// </summary>
		private const string Ticks =
			"2024-01-02 10:00:05,1.1000,1.1002\n" +
			"2024-01-02 10:00:40,1.1010,1.1012\n" +
			"2024-01-02 10:00:40,1.1008,1.1010\n" +
			"2024-01-02 10:00:50,1.0990,1.0992\n" +
			"2024-01-02 10:01:10,1.1005,1.1007\n" +
			"not a tick\n" +
			"2024-01-02 11:30:00,1.1020,1.1022\n" +
			"2024-01-02 11:45:30,1.1015,1.1017\n" +
			"2024-01-07 09:00:00,1.0900,1.0902\n" +
			"2024-02-01 00:00:00,1.0800,1.0802\n";

		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own folder, which
		/// Dispose deletes with its contents.
		/// </summary>
		private readonly string mStoragePath = Directory.CreateTempSubdirectory().FullName;
		private readonly IPriceHistoryCommunicator mCommunicator;
		private readonly RecordingListener mListener = new RecordingListener();

		/// <summary>
		/// The listener is added only after creation, and the tests still expect it to receive the
		/// ready call.
		/// </summary>
		public PriceHistoryCommunicatorTests() {
			File.WriteAllText(Path.Combine(mStoragePath, "EURUSD.csv"), Ticks);
			mCommunicator = PriceHistoryCommunicatorFactory.createCommunicator(mStoragePath);
			mCommunicator.addStatusListener(mListener);
			mCommunicator.addListener(mListener);
		}

		public void Dispose() {
			mCommunicator.Dispose();
			Directory.Delete(mStoragePath, true);
		}

		/// <summary>
		/// Takes the ready call off the queue only while isReady is false, so that the next queued
		/// call is the answer to the request sent here.
		/// </summary>
		private IPriceHistoryCommunicatorRequest send(string instrument, string timeframe, DateTime from, DateTime to, int quotesCount) {
			if (!mCommunicator.isReady()) {
				Assert.Equal(new object[] { "status", true }, mListener.next());
			}
			var request = mCommunicator.createRequest(instrument, mCommunicator.TimeframeFactory.create(timeframe), from, to, quotesCount);
			mCommunicator.sendRequest(request);
			return request;
		}

		private O2GMarketDataSnapshotResponseReader fetch(string timeframe, DateTime from, DateTime to, int quotesCount) {
			var request = send("EUR/USD", timeframe, from, to, quotesCount);
			object[] call = mListener.next();
			Assert.Equal("completed", call[0]);
			Assert.Same(request, call[1]);
			return mCommunicator.createResponseReader((IPriceHistoryCommunicatorResponse)call[2]);
		}

		[Fact]
		public void becomesReadyOverItsStorage() {
			// A listener removed before the communicator becomes ready must receive nothing, not
			// even the ready call.
			var removed = new RecordingListener();
			mCommunicator.addStatusListener(removed);
			mCommunicator.removeStatusListener(removed);

			Assert.Equal(new object[] { "status", true }, mListener.next());
			Assert.True(mCommunicator.isReady());
			Assert.Empty(removed.Calls);
			Assert.NotNull(mCommunicator.getQuotesManager());
			Assert.Same(mCommunicator.getQuotesManager(), mCommunicator.getQuotesManager());
		}

		[Fact]
		public void initFailsWithoutItsStorage() {
			// A folder that was never made: init must fail with a message naming it, and
			// createRequest must then throw, though TimeframeFactory still works.
			string missingPath = Path.Combine(mStoragePath, "missing");
			using (var communicator = PriceHistoryCommunicatorFactory.createCommunicator(missingPath)) {
				var listener = new RecordingListener();
				communicator.addStatusListener(listener);

				object[] call = listener.next();
				Assert.Equal("initFailed", call[0]);
				Assert.Contains(missingPath, ((PriceHistoryError)call[1]).Message);
				Assert.False(communicator.isReady());
				Assert.Throws<PriceHistoryError>(() => communicator.createRequest(
					"EUR/USD", communicator.TimeframeFactory.create("m1"), default(DateTime), default(DateTime), 0));
			}
		}

		[Fact]
		public void makesTimeframes() {
			O2GTimeframe hour = mCommunicator.TimeframeFactory.create("H1");
			Assert.Equal(new object[] { O2GTimeframeUnit.Hour, 1, "H1" }, new object[] { hour.Unit, hour.Size, hour.ID });
			O2GTimeframe minutes = mCommunicator.TimeframeFactory.create(O2GTimeframeUnit.Min, 5);
			Assert.Equal(new object[] { O2GTimeframeUnit.Min, 5, "m5" }, new object[] { minutes.Unit, minutes.Size, minutes.ID });

			// Rejected in turn: an unknown unit letter, a size of zero, a tick timeframe of size
			// 2, an empty ID and trailing text. Only null gives ArgumentNullException instead.
			foreach (string wrong in new[] { "X9", "m0", "t2", "", "m5x" }) {
				Assert.Throws<PriceHistoryError>(() => mCommunicator.TimeframeFactory.create(wrong));
			}
			Assert.Throws<ArgumentNullException>(() => mCommunicator.TimeframeFactory.create(null));
		}

		[Fact]
		public void answersWithBars() {
			// The range ends on 2 January, so only the 10:00 and 11:00 hours give bars.
			var reader = fetch("H1", new DateTime(2024, 1, 2), new DateTime(2024, 1, 2, 23, 0, 0), 0);

			Assert.True(reader.isBar);
			Assert.Equal(2, reader.Count);
			Assert.Equal(new DateTime(2024, 1, 2, 10, 0, 0), reader.getDate(0));
			// Bids of the five 10:00 ticks are 1.1000, 1.1010, 1.1008, 1.0990 and 1.1005. Open is
			// the first, high 1.1010, low 1.0990 and close the last, and the volume counts all
			// five.
			Assert.Equal(new[] { 1.1000, 1.1010, 1.0990, 1.1005 },
				new[] { reader.getBidOpen(0), reader.getBidHigh(0), reader.getBidLow(0), reader.getBidClose(0) });
			Assert.Equal(new[] { 1.1002, 1.1012, 1.0992, 1.1007 },
				new[] { reader.getAskOpen(0), reader.getAskHigh(0), reader.getAskLow(0), reader.getAskClose(0) });
			Assert.Equal(5, reader.getVolume(0));
			Assert.Equal(new DateTime(2024, 1, 2, 11, 0, 0), reader.getDate(1));
			// The last bar's time is its latest tick, 11:45:30, and its volume counts the 11:30:00
			// and 11:45:30 ticks.
			Assert.Equal(new DateTime(2024, 1, 2, 11, 45, 30), reader.getLastBarTime());
			Assert.Equal(2, reader.getLastBarVolume());

			// With no dates and a count of one, only the newest bar comes back.
			reader = fetch("H1", default(DateTime), default(DateTime), 1);
			Assert.Equal(1, reader.Count);
			Assert.Equal(new DateTime(2024, 2, 1), reader.getDate(0));
		}

		[Fact]
		public void answersWithTicks() {
			var reader = fetch("t1", default(DateTime), default(DateTime), 0);

			Assert.False(reader.isBar);
			Assert.Equal(9, reader.Count);
			// Index 1 is the first of the two 10:00:40 ticks, so ticks keep the file's order.
			Assert.Equal(new DateTime(2024, 1, 2, 10, 0, 40), reader.getDate(1));
			Assert.Equal(new[] { 1.1010, 1.1012 }, new[] { reader.getBid(1), reader.getAsk(1) });
		}

		[Theory]
		[InlineData("m30", "2024-01-02 10:00;2024-01-02 11:30;2024-01-07 09:00;2024-02-01 00:00")]
		[InlineData("D1", "2024-01-02 00:00;2024-01-07 00:00;2024-02-01 00:00")]
		[InlineData("W1", "2023-12-31 00:00;2024-01-07 00:00;2024-01-28 00:00")]
		[InlineData("M1", "2024-01-01 00:00;2024-02-01 00:00")]
		public void groupsTicksByBarStart(string timeframe, string barStarts) {
			// Weeks start on Sunday: Tuesday 2 January falls in the week of 31 December, 7 January
			// starts its own week, and 1 February goes to 28 January. m30 puts 11:30 and 11:45:30
			// together, and every timeframe still adds up to nine ticks.
			var reader = fetch(timeframe, default(DateTime), default(DateTime), 0);

			Assert.Equal(barStarts, string.Join(";", Enumerable.Range(0, reader.Count).Select(i => reader.getDate(i).ToString("yyyy-MM-dd HH:mm"))));
			Assert.Equal(9, Enumerable.Range(0, reader.Count).Sum(i => reader.getVolume(i)));
		}

		[Fact]
		public void failsForAnInstrumentWithoutHistory() {
			// A listener removed before sending must receive nothing. GBP/USD has no file in the
			// folder, and the failure message must name the instrument.
			var removed = new RecordingListener();
			mCommunicator.addListener(removed);
			mCommunicator.removeListener(removed);
			var request = send("GBP/USD", "m1", default(DateTime), default(DateTime), 0);

			object[] call = mListener.next();
			Assert.Equal(new object[] { "failed", request }, call.Take(2));
			Assert.Contains("GBP/USD", ((PriceHistoryError)call[2]).Message);
			Assert.Empty(removed.Calls);
		}

		[Fact]
		public void cancelsAPendingRequest() {
			var request = send("EUR/USD", "m1", default(DateTime), default(DateTime), 0);
			// Cancelling straight after sending must report cancelled, and no completed or failed
			// call may follow within half a second.
			mCommunicator.cancelRequest(request);

			Assert.Equal(new object[] { "cancelled", request }, mListener.next());
			object[] call;
			Assert.False(mListener.Calls.TryTake(out call, 500));
		}
	}
}
