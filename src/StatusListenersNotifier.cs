/*
 * Holds the set of status listeners and passes native status callbacks on to them. The two
 * delegate types describe Cdecl callbacks that native code can invoke. Each handler copies the
 * listener list under the lock, then calls every listener outside it, so listeners added or
 * removed during a notification do not change that loop.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ralvotor.PriceHistoryMgr {
	//
	// Manages the list of IPriceHistoryCommunicatorStatusListener and
	// notifies them when a communicator is ready or a status error happens
	//
	sealed class StatusListenersNotifier {
		/// <summary>
		/// The ready flag is marshalled as a single byte.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void COMMUNICATOR_STATUS_CHANGED_CALLBACK([MarshalAs(UnmanagedType.I1)] bool ready);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void COMMUNICATOR_INIT_FAILED_CALLBACK(
			IntPtr nativeError);

		/// <summary>
		/// Null and duplicate listeners are ignored, so each listener is notified at most once per
		/// event.
		/// </summary>
		public void addStatusListener(IPriceHistoryCommunicatorStatusListener statusListener) {
			if (null == statusListener) { return; }

			lock (mStatusListeners) {
				if (mStatusListeners.Contains(statusListener)) {
					return;
				}
				
				mStatusListeners.Add(statusListener);
			}
		}
		
		public void removeStatusListener(IPriceHistoryCommunicatorStatusListener statusListener) {
			if (null == statusListener) { return; }

			lock (mStatusListeners) {
				mStatusListeners.Remove(statusListener);
			}
		}
		
		public void onCommunicatorStatusChanged(bool ready) {
			var listenersCopy = new List<IPriceHistoryCommunicatorStatusListener>();
			lock (mStatusListeners) {
				listenersCopy.AddRange(mStatusListeners);
			}

			foreach (IPriceHistoryCommunicatorStatusListener listener in listenersCopy) {
				listener.onCommunicatorStatusChanged(ready);
			}

		}
		/// <summary>
		/// The error object is built once, and the same instance is passed to every listener.
		/// </summary>
		public void onCommunicatorInitFailed(IntPtr nativeError) {
			var listenersCopy = new List<IPriceHistoryCommunicatorStatusListener>();
			PriceHistoryError error = PriceHistoryError.createFromNativePointer(nativeError);
			lock (mStatusListeners) {
				listenersCopy.AddRange(mStatusListeners);
			}

			foreach (IPriceHistoryCommunicatorStatusListener listener in listenersCopy) {
				listener.onCommunicatorInitFailed(error);
			}
		}

		private List<IPriceHistoryCommunicatorStatusListener> mStatusListeners = new List<IPriceHistoryCommunicatorStatusListener>();
	}
}
