/*
 * Turns a native error object into a managed exception carrying its message; instances come only
 * from createFromNativePointer, since the constructor is private.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralvotor.PriceHistoryMgr {
	//
	// The error of a price history operation; carries the message of the native error object
	//
	public class PriceHistoryError : Exception {
		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PriceHistoryError_getMessage(IntPtr nativeError);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PriceHistoryError_release(IntPtr nativeError);

		private PriceHistoryError(string message) : base(message) {
		}

		internal static PriceHistoryError createFromNativePointer(IntPtr nativeError) {
			// The message is copied into a managed string, so the native object can be released
			// right after, as the communicator does.
			return new PriceHistoryError(Marshal.PtrToStringAnsi(PriceHistoryError_getMessage(nativeError)));
		}

		internal static void releaseNativeObject(IntPtr nativeError) {
			PriceHistoryError_release(nativeError);
		}
	}
}
