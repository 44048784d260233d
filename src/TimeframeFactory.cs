/*
 * Creates timeframe objects through a native factory handle supplied by the constructor. Both
 * create overloads call the native shim with an out error pointer. On success, the returned native
 * handle is wrapped in O2GTimeframeImpl, which reads unit, size and ID at construction, and the
 * wrapper is handed to O2GTimeframeFactory.createTimeframe. On failure, a PriceHistoryError is
 * built from the native error, the native error is released, and the managed error is thrown.
 */
using System;
using System.Runtime.InteropServices;

using fxcore2;

namespace Ralvotor.PriceHistoryMgr {

	// Helper class that provides methods for creating O2GTimeframe objects
	sealed class TimeframeFactory : ITimeframeFactory {
		/// <summary>
		/// Native factory handle, set once in the constructor and passed to every create call.
		/// </summary>
		private IntPtr mNativeTimeframeFactory;

		/// <summary>
		/// The timeframe text is marshalled as an ANSI zero-terminated string.
		/// </summary>
		[DllImport("libpricehistorymgr_shim.so", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr TimeframeFactory_createFromString(
			IntPtr nativeTimeframeFactory, [MarshalAs(UnmanagedType.LPStr)] string timeframe, ref IntPtr outError);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr TimeframeFactory_create(
			IntPtr nativeTimeframeFactory, int timeframeUnit, int timeframeSize, ref IntPtr outError);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TimeframeFactory_release(IntPtr nativeTimeframeFactory);

		#region ITimeframeFactory Members

		/// <summary>
		/// A null code throws ArgumentNullException before native code runs; any other string is
		/// left to the native side to accept or reject.
		/// </summary>
		public O2GTimeframe create(string timeframe) {
			if (null == timeframe) {
				throw new ArgumentNullException("timeframe");
			}

			IntPtr nativeError = System.IntPtr.Zero;
			IntPtr nativeO2GTimeframe = TimeframeFactory_createFromString(mNativeTimeframeFactory, timeframe, ref nativeError);
			if (IntPtr.Zero == nativeO2GTimeframe) {
				PriceHistoryError error = PriceHistoryError.createFromNativePointer(nativeError);
				PriceHistoryError.releaseNativeObject(nativeError);
				throw error;
			}

			return O2GTimeframeFactory.createTimeframe(new O2GTimeframeImpl(nativeO2GTimeframe));
		}

		/// <summary>
		/// The unit enum is passed as its integer value, and size is not validated here; any
		/// rejection comes back through the native error path.
		/// </summary>
		public O2GTimeframe create(O2GTimeframeUnit timeframeUnit, int timeframeSize) {
			IntPtr nativeError = System.IntPtr.Zero;
			IntPtr nativeO2GTimeframe = TimeframeFactory_create(mNativeTimeframeFactory, ((int)timeframeUnit), timeframeSize, ref nativeError);
			if (IntPtr.Zero == nativeO2GTimeframe) {
				PriceHistoryError error = PriceHistoryError.createFromNativePointer(nativeError);
				PriceHistoryError.releaseNativeObject(nativeError);
				throw error;
			}

			return O2GTimeframeFactory.createTimeframe(new O2GTimeframeImpl(nativeO2GTimeframe));
		}

		#endregion

		/// <summary>
		/// Stores the handle as given; internal, so only this assembly can construct the factory.
		/// </summary>
		internal TimeframeFactory(IntPtr nativeTimeframeFactory) {
			mNativeTimeframeFactory = nativeTimeframeFactory;
		}
	}

}
