/*
 * Holds a native request pointer for the managed side and reads the request's fields back through
 * native calls. The communicator creates it from the pointer the native createRequest returns,
 * sends it by NativePointer and matches callbacks against that pointer. The getters convert the
 * native values: ANSI strings to string, OLE automation doubles to DateTime and the timeframe
 * pointer to an O2GTimeframe.
 */
using System;
using System.Runtime.InteropServices;

using fxcore2;

namespace Ralvotor.PriceHistoryMgr {
	//
	// A helper class to wrap the native request object and put it in a .NET managed environment.
	// It isn't exposed to the user so it contains only the minimal set of methods needed to get things working
	//
	sealed class PriceHistoryCommunicatorRequest : IPriceHistoryCommunicatorRequest {
		private IntPtr mNativeRequest;

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PriceHistoryCommunicatorRequest_getInstrument(IntPtr nativeRequest);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double PriceHistoryCommunicatorRequest_getFromDate(IntPtr nativeRequest);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double PriceHistoryCommunicatorRequest_getToDate(IntPtr nativeRequest);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern int PriceHistoryCommunicatorRequest_getQuotesCount(IntPtr nativeRequest);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PriceHistoryCommunicatorRequest_getTimeframe(IntPtr nativeRequest);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PriceHistoryCommunicatorRequest_release(IntPtr nativeRequest);

		internal PriceHistoryCommunicatorRequest(IntPtr nativeRequest) {
			mNativeRequest = nativeRequest;
		}

		/// <summary>
		/// The native request is released only here, when the garbage collector finalizes the
		/// wrapper; the pointer is zeroed so the release cannot run twice.
		/// </summary>
		~PriceHistoryCommunicatorRequest() {
			if (IntPtr.Zero != mNativeRequest) {
				PriceHistoryCommunicatorRequest_release(mNativeRequest);
				mNativeRequest = IntPtr.Zero;
			}
		}

		internal IntPtr NativePointer {
			get {
				return mNativeRequest;
			}
		}

		#region IPriceHistoryCommunicatorRequest Members

		public string getInstrument() {
			// Copies the native ANSI text into a managed string.
			return Marshal.PtrToStringAnsi(PriceHistoryCommunicatorRequest_getInstrument(mNativeRequest));
		}

		public DateTime getFromDate() {
			return OLEDateTimeConverter.FromOADate(PriceHistoryCommunicatorRequest_getFromDate(mNativeRequest));
		}

		public DateTime getToDate() {
			return OLEDateTimeConverter.FromOADate(PriceHistoryCommunicatorRequest_getToDate(mNativeRequest));
		}

		public int getQuotesCount() {
			return PriceHistoryCommunicatorRequest_getQuotesCount(mNativeRequest);
		}

		public O2GTimeframe getTimeframe() {
			// Wraps the native timeframe pointer, then lets the factory build the timeframe object
			// from that wrapper.
			return O2GTimeframeFactory.createTimeframe(new O2GTimeframeImpl(PriceHistoryCommunicatorRequest_getTimeframe(mNativeRequest)));
		}

		#endregion
	}
}
