/*
 * Keeps pending requests in a dictionary keyed by their native pointer, so a callback carrying
 * only that pointer can be mapped back to the managed request. Registration refuses zero pointers
 * and duplicates. Lookup returns null when nothing matches. Every dictionary access happens under
 * a lock on it.
 */
using System;
using System.Collections.Generic;

namespace Ralvotor.PriceHistoryMgr {
	//
	// The manager for pending requests
	//
	class RequestStore {
		public bool registerRequest(PriceHistoryCommunicatorRequest request) {
			IntPtr requestNative = request.NativePointer;
			if (IntPtr.Zero == requestNative) {
				return false;
			}

			lock (mDictionary) {
				if (mDictionary.ContainsKey(requestNative)) {
					return false;
				} else {
					mDictionary.Add(requestNative, request);
					return true;
				}
			}
		}

		public void unregisterRequest(PriceHistoryCommunicatorRequest request) {
			IntPtr requestNative = request.NativePointer;
			if (IntPtr.Zero == requestNative) {
				return;
			}

			lock (mDictionary) {
				mDictionary.Remove(requestNative);
			}
		}

		public PriceHistoryCommunicatorRequest getRequestByNativePointer(IntPtr nativeRequest) {
			if (IntPtr.Zero == nativeRequest) {
				return null;
			}

			PriceHistoryCommunicatorRequest request = null;
			lock (mDictionary) {
				if (!mDictionary.TryGetValue(nativeRequest, out request)) {
					return null;
				}
			}

			return request;
		}

		private Dictionary<IntPtr, PriceHistoryCommunicatorRequest> mDictionary =
			new Dictionary<IntPtr, PriceHistoryCommunicatorRequest>();
	}
}
