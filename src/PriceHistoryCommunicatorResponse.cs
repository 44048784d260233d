using System;
using System.Runtime.InteropServices;

using fxcore2;

namespace Ralvotor.PriceHistoryMgr {
	//
	// A helper class to wrap the native O2G2Response object and put it in a .NET managed environment.
	// It isn't exposed to the user so it contains only the minimal set of methods needed to get things working
	//
	sealed class PriceHistoryCommunicatorResponse : IPriceHistoryCommunicatorResponse {
		private IntPtr mNativeResponse;

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PriceHistoryCommunicatorResponse_release(IntPtr nativeResponse);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PriceHistoryCommunicatorResponse_addRef(IntPtr nativeResponse);

		/// <summary>
		/// The addRef gives this wrapper its own native reference, so the native response stays
		/// valid after the callback that delivered it returns.
		/// </summary>
		internal static PriceHistoryCommunicatorResponse create(IntPtr nativeResponse) {
			PriceHistoryCommunicatorResponse_addRef(nativeResponse);
			return new PriceHistoryCommunicatorResponse(nativeResponse);
		}

		private PriceHistoryCommunicatorResponse(IntPtr nativeResponse) {
			mNativeResponse = nativeResponse;
		}

		/// <summary>
		/// The reference is released only when the garbage collector finalizes this wrapper,
		/// because there is no Dispose path.
		/// </summary>
		~PriceHistoryCommunicatorResponse() {
			if (IntPtr.Zero != mNativeResponse) {
				PriceHistoryCommunicatorResponse_release(mNativeResponse);
				mNativeResponse = IntPtr.Zero;
			}
		}

		/// <summary>
		/// The returned pointer carries no extra reference. It is valid only while this wrapper is
		/// reachable.
		/// </summary>
		internal IntPtr NativePointer {
			get {
				return mNativeResponse;
			}
		}
	}
}
