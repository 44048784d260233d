/*
 * Wraps a native response reader handle behind the managed snapshot reader interface, so a
 * completed response can be read row by row. The static create factory asks the native shim for a
 * reader built from a communicator handle and a response handle. When no reader comes back, it
 * turns the native error into a thrown PriceHistoryError. Each accessor passes the stored handle,
 * and where needed a row index, to the matching native function. Dates arrive as OLE automation
 * doubles and go through OLEDateTimeConverter. The finalizer releases the handle once the object
 * is collected.
 */
using System;
using System.Runtime.InteropServices;

using fxcore2;

namespace Ralvotor.PriceHistoryMgr {
	//
	// A helper class to wrap the native response reader object and put it in a .NET managed environment.
	// It isn't exposed to the user so it contains only the minimal set of methods needed to get things working
	//
	sealed class PriceHistoryCommunicatorResponseReaderImpl : IO2GMarketDataSnapshotResponseReaderImpl, INativeObject {
		/// <summary>
		/// Native reader handle owned by this object; set once by the constructor and reset to zero
		/// only by the finalizer after it is released.
		/// </summary>
		private IntPtr mNativeResponseReader;

		/// <summary>
		/// Returns the new reader handle on success; on failure it returns zero and fills outError
		/// with a native error object.
		/// </summary>
		[DllImport("libpricehistorymgr_shim.so", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PriceHistoryCommunicatorResponseReaderImpl_createResponseReader(
			IntPtr nativeCommunicator, IntPtr nativeResponse, ref IntPtr outError);

		/// <summary>
		/// Frees the native reader; in this class it is called only from the finalizer.
		/// </summary>
		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PriceHistoryCommunicatorResponseReaderImpl_release(IntPtr nativeResponseReader);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern int PriceHistoryCommunicatorResponseReaderImpl_Count(IntPtr nativeResponseReader);

		/// <summary>
		/// The I1 return attribute makes the marshaller read a one-byte bool instead of the default
		/// four-byte BOOL.
		/// </summary>
		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool PriceHistoryCommunicatorResponseReaderImpl_isBar(IntPtr nativeResponseReader);

		/// <summary>
		/// The per-row getters pass the handle and index straight through; this class does no range
		/// check on the index, so bounds are left to the native side.
		/// </summary>
		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double PriceHistoryCommunicatorResponseReaderImpl_getAsk(IntPtr nativeResponseReader, int index);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double PriceHistoryCommunicatorResponseReaderImpl_getAskClose(IntPtr nativeResponseReader, int index);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double PriceHistoryCommunicatorResponseReaderImpl_getAskHigh(IntPtr nativeResponseReader, int index);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double PriceHistoryCommunicatorResponseReaderImpl_getAskLow(IntPtr nativeResponseReader, int index);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double PriceHistoryCommunicatorResponseReaderImpl_getAskOpen(IntPtr nativeResponseReader, int index);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double PriceHistoryCommunicatorResponseReaderImpl_getBid(IntPtr nativeResponseReader, int index);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double PriceHistoryCommunicatorResponseReaderImpl_getBidClose(IntPtr nativeResponseReader, int index);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double PriceHistoryCommunicatorResponseReaderImpl_getBidHigh(IntPtr nativeResponseReader, int index);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double PriceHistoryCommunicatorResponseReaderImpl_getBidLow(IntPtr nativeResponseReader, int index);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double PriceHistoryCommunicatorResponseReaderImpl_getBidOpen(IntPtr nativeResponseReader, int index);

		/// <summary>
		/// Returns the row time as an OLE automation date double, which getDate converts.
		/// </summary>
		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double PriceHistoryCommunicatorResponseReaderImpl_getDate(IntPtr nativeResponseReader, int index);

		/// <summary>
		/// These two read values for the last bar of the snapshot and take no index.
		/// </summary>
		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double PriceHistoryCommunicatorResponseReaderImpl_getLastBarTime(IntPtr nativeResponseReader);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern int PriceHistoryCommunicatorResponseReaderImpl_getLastBarVolume(IntPtr nativeResponseReader);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern int PriceHistoryCommunicatorResponseReaderImpl_getVolume(IntPtr nativeResponseReader, int index);

		/// <summary>
		/// Private so instances come only from create, which guarantees a non-zero handle.
		/// </summary>
		private PriceHistoryCommunicatorResponseReaderImpl(IntPtr nativeResponseReader) {
			mNativeResponseReader = nativeResponseReader;
		}

		/// <summary>
		/// Cleanup runs only when the garbage collector finalizes the object; zeroing the field
		/// marks the handle as already released.
		/// </summary>
		~PriceHistoryCommunicatorResponseReaderImpl() {
			if (IntPtr.Zero != mNativeResponseReader) {
				PriceHistoryCommunicatorResponseReaderImpl_release(mNativeResponseReader);
				mNativeResponseReader = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Throws InvalidOperationException on a zero response handle before any native call;
		/// nativeCommunicator is passed through unchecked.
		/// </summary>
		public static PriceHistoryCommunicatorResponseReaderImpl create(
			IntPtr nativeCommunicator, IntPtr nativeResponse) {
			if (IntPtr.Zero == nativeResponse) {
				throw new InvalidOperationException();
			}

			// Starts at zero so the native call can fill it with an error object only on failure.
			IntPtr nativeError = System.IntPtr.Zero;
			IntPtr nativeResponseReader = PriceHistoryCommunicatorResponseReaderImpl_createResponseReader(
				nativeCommunicator, nativeResponse, ref nativeError);
			// A zero reader means failure: a managed PriceHistoryError is built from the native
			// error, the native error object is released, and the managed error is thrown, so the
			// caller never receives the native error handle.
			if (IntPtr.Zero == nativeResponseReader) {
				PriceHistoryError error = PriceHistoryError.createFromNativePointer(nativeError);
				PriceHistoryError.releaseNativeObject(nativeError);
				throw error;
			}

			return new PriceHistoryCommunicatorResponseReaderImpl(nativeResponseReader);
        }

		/// <summary>
		/// Exposes the raw handle to INativeObject consumers while this object keeps ownership of
		/// it.
		/// </summary>
		public IntPtr getNativePointer() {
			return mNativeResponseReader;
		}

		#region IO2GMarketDataSnapshotResponseReader Members

		/// <summary>
		/// Row count of the snapshot; throws InvalidOperationException if the handle is zero.
		/// </summary>
		public int Count {
			get {
				if (System.IntPtr.Zero == mNativeResponseReader) {
					throw new InvalidOperationException();
				}
				return PriceHistoryCommunicatorResponseReaderImpl_Count(mNativeResponseReader);
			}
		}

		/// <summary>
		/// Asks the native reader whether the snapshot holds bars; throws InvalidOperationException
		/// on a zero handle.
		/// </summary>
		public bool isBar {
			get {
				if (System.IntPtr.Zero == mNativeResponseReader) {
					throw new InvalidOperationException();
				}
				return PriceHistoryCommunicatorResponseReaderImpl_isBar(mNativeResponseReader);
			}
		}

		/// <summary>
		/// Ask price of one row; this getter checks for a zero handle before the native call.
		/// </summary>
		public double getAsk(int index) {
			if (System.IntPtr.Zero == mNativeResponseReader) {
				throw new InvalidOperationException();
			}
			return PriceHistoryCommunicatorResponseReaderImpl_getAsk(mNativeResponseReader, index);
		}

		public double getAskClose(int index) {
			return PriceHistoryCommunicatorResponseReaderImpl_getAskClose(mNativeResponseReader, index);
		}

		public double getAskHigh(int index) {
			return PriceHistoryCommunicatorResponseReaderImpl_getAskHigh(mNativeResponseReader, index);
		}

		public double getAskLow(int index) {
			return PriceHistoryCommunicatorResponseReaderImpl_getAskLow(mNativeResponseReader, index);
		}

		public double getAskOpen(int index) {
			return PriceHistoryCommunicatorResponseReaderImpl_getAskOpen(mNativeResponseReader, index);
		}

		public double getBid(int index) {
			return PriceHistoryCommunicatorResponseReaderImpl_getBid(mNativeResponseReader, index);
		}

		public double getBidClose(int index) {
			return PriceHistoryCommunicatorResponseReaderImpl_getBidClose(mNativeResponseReader, index);
		}

		public double getBidHigh(int index) {
			return PriceHistoryCommunicatorResponseReaderImpl_getBidHigh(mNativeResponseReader, index);
		}

		public double getBidLow(int index) {
			return PriceHistoryCommunicatorResponseReaderImpl_getBidLow(mNativeResponseReader, index);
		}

		public double getBidOpen(int index) {
			return PriceHistoryCommunicatorResponseReaderImpl_getBidOpen(mNativeResponseReader, index);
		}

		/// <summary>
		/// FromOADate gives a DateTime of kind Unspecified and throws ArgumentException for values
		/// outside the converter's OLE date range.
		/// </summary>
		public DateTime getDate(int index) {
			return OLEDateTimeConverter.FromOADate(PriceHistoryCommunicatorResponseReaderImpl_getDate(mNativeResponseReader, index));
		}

		/// <summary>
		/// Converted the same way as getDate, so the same kind and range rules apply.
		/// </summary>
		public DateTime getLastBarTime() {
			return OLEDateTimeConverter.FromOADate(PriceHistoryCommunicatorResponseReaderImpl_getLastBarTime(mNativeResponseReader));
		}

		public int getLastBarVolume() {
			return PriceHistoryCommunicatorResponseReaderImpl_getLastBarVolume(mNativeResponseReader);
		}

		/// <summary>
		/// Volume of one row, returned as the native int unchanged.
		/// </summary>
		public int getVolume(int index) {
			return PriceHistoryCommunicatorResponseReaderImpl_getVolume(mNativeResponseReader, index);
		}

		#endregion
	}
}
