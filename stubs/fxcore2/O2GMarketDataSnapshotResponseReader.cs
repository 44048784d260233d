// Stand-in for the ForexConnect (fxcore2) market data snapshot reader that src/ uses

using System;

namespace fxcore2 {
	//
	// The implementation an O2GMarketDataSnapshotResponseReader passes its members to
	//
	public interface IO2GMarketDataSnapshotResponseReaderImpl {
		int Count { get; }
		bool isBar { get; }
		double getAsk(int index);
		double getAskClose(int index);
		double getAskHigh(int index);
		double getAskLow(int index);
		double getAskOpen(int index);
		double getBid(int index);
		double getBidClose(int index);
		double getBidHigh(int index);
		double getBidLow(int index);
		double getBidOpen(int index);
		DateTime getDate(int index);
		DateTime getLastBarTime();
		int getLastBarVolume();
		int getVolume(int index);
	}

	//
	// Reads the rows (bars or ticks) of a market data snapshot
	//
	public class O2GMarketDataSnapshotResponseReader {
		private readonly IO2GMarketDataSnapshotResponseReaderImpl mImpl;

		public O2GMarketDataSnapshotResponseReader(IO2GMarketDataSnapshotResponseReaderImpl impl) {
			mImpl = impl;
		}

		public int Count {
			get { return mImpl.Count; }
		}

		public bool isBar {
			get { return mImpl.isBar; }
		}

		public double getAsk(int index) {
			return mImpl.getAsk(index);
		}

		public double getAskClose(int index) {
			return mImpl.getAskClose(index);
		}

		public double getAskHigh(int index) {
			return mImpl.getAskHigh(index);
		}

		public double getAskLow(int index) {
			return mImpl.getAskLow(index);
		}

		public double getAskOpen(int index) {
			return mImpl.getAskOpen(index);
		}

		public double getBid(int index) {
			return mImpl.getBid(index);
		}

		public double getBidClose(int index) {
			return mImpl.getBidClose(index);
		}

		public double getBidHigh(int index) {
			return mImpl.getBidHigh(index);
		}

		public double getBidLow(int index) {
			return mImpl.getBidLow(index);
		}

		public double getBidOpen(int index) {
			return mImpl.getBidOpen(index);
		}

		public DateTime getDate(int index) {
			return mImpl.getDate(index);
		}

		public DateTime getLastBarTime() {
			return mImpl.getLastBarTime();
		}

		public int getLastBarVolume() {
			return mImpl.getLastBarVolume();
		}

		public int getVolume(int index) {
			return mImpl.getVolume(index);
		}
	}
}
