// Stand-in for the ForexConnect (fxcore2) timeframe types that src/ uses

using System;

namespace fxcore2 {
	public enum O2GTimeframeUnit {
		Tick = 0,
		Min = 1,
		Hour = 2,
		Day = 3,
		Week = 4,
		Month = 5
	}

	//
	// An object that stands on a native object
	//
	public interface INativeObject {
		IntPtr getNativePointer();
	}

	//
	// The implementation an O2GTimeframe passes its members to
	//
	public interface IO2GTimeframeImpl : INativeObject {
		O2GTimeframeUnit Unit { get; }
		int Size { get; }
		string ID { get; }
	}

	//
	// A timeframe: a unit and the number of units in one bar
	//
	public class O2GTimeframe : INativeObject {
		private readonly IO2GTimeframeImpl mImpl;

		internal O2GTimeframe(IO2GTimeframeImpl impl) {
			mImpl = impl;
		}

		public O2GTimeframeUnit Unit {
			get { return mImpl.Unit; }
		}

		public int Size {
			get { return mImpl.Size; }
		}

		public string ID {
			get { return mImpl.ID; }
		}

		public IntPtr getNativePointer() {
			return mImpl.getNativePointer();
		}
	}

	//
	// Makes an O2GTimeframe over its implementation
	//
	public static class O2GTimeframeFactory {
		public static O2GTimeframe createTimeframe(IO2GTimeframeImpl impl) {
			return new O2GTimeframe(impl);
		}
	}
}
