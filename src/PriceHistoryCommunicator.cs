/*
 * Bridges a native price history communicator to managed code. The constructor creates the native
 * object with five callback delegates: the two status ones go straight to the status notifier, and
 * the three request ones come back here. A request is registered in the request store when sent.
 * Each native request callback looks the request up by its native pointer, removes it and forwards
 * the outcome to a snapshot of the listeners, so a request is forwarded only while it is in the
 * store. Native errors become PriceHistoryError exceptions, and the synchronous paths release the
 * native error object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using fxcore2;
using Ralvotor.QuotesMgr;

namespace Ralvotor.PriceHistoryMgr {
	//
	// Wraps the native communicator: hands the requests to it and passes on what it calls back
	// to the status listeners and to the listeners
	//
	sealed class PriceHistoryCommunicator : IPriceHistoryCommunicator {
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void REQUEST_COMPLETED_CALLBACK(IntPtr nativeRequest, IntPtr nativeResponse);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void REQUEST_FAILED_CALLBACK(IntPtr nativeRequest, IntPtr nativeError);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void REQUEST_CANCELLED_CALLBACK(IntPtr nativeRequest);

		private IntPtr mNativeCommunicator;
		private readonly StatusListenersNotifier mStatusListenersNotifier = new StatusListenersNotifier();
		/// <summary>
		/// The delegates are held in fields for the object's lifetime because native code keeps
		/// only function pointers to them; without a managed reference the garbage collector could
		/// collect them and a later callback would call freed code.
		/// </summary>
		private readonly StatusListenersNotifier.COMMUNICATOR_STATUS_CHANGED_CALLBACK mStatusChangedCallback;
		private readonly StatusListenersNotifier.COMMUNICATOR_INIT_FAILED_CALLBACK mInitFailedCallback;
		private readonly REQUEST_COMPLETED_CALLBACK mRequestCompletedCallback;
		private readonly REQUEST_FAILED_CALLBACK mRequestFailedCallback;
		private readonly REQUEST_CANCELLED_CALLBACK mRequestCancelledCallback;
		private readonly List<IPriceHistoryCommunicatorListener> mListeners = new List<IPriceHistoryCommunicatorListener>();
		/// <summary>
		/// Maps the native request pointers seen in callbacks back to the managed request objects
		/// sent through sendRequest.
		/// </summary>
		private readonly RequestStore mRequestStore = new RequestStore();
		private readonly TimeframeFactory mTimeframeFactory;
		private readonly QuotesManager mQuotesManager = new QuotesManager();

		[DllImport("libpricehistorymgr_shim.so", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PriceHistoryCommunicator_create(
			[MarshalAs(UnmanagedType.LPStr)] string storagePath,
			StatusListenersNotifier.COMMUNICATOR_STATUS_CHANGED_CALLBACK statusChanged,
			StatusListenersNotifier.COMMUNICATOR_INIT_FAILED_CALLBACK initFailed,
			REQUEST_COMPLETED_CALLBACK requestCompleted, REQUEST_FAILED_CALLBACK requestFailed,
			REQUEST_CANCELLED_CALLBACK requestCancelled, ref IntPtr outError);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PriceHistoryCommunicator_release(IntPtr nativeCommunicator);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool PriceHistoryCommunicator_isReady(IntPtr nativeCommunicator);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PriceHistoryCommunicator_getTimeframeFactory(IntPtr nativeCommunicator);

		[DllImport("libpricehistorymgr_shim.so", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PriceHistoryCommunicator_createRequest(
			IntPtr nativeCommunicator, [MarshalAs(UnmanagedType.LPStr)] string instrument, IntPtr nativeTimeframe,
			double from, double to, int quotesCount, ref IntPtr outError);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool PriceHistoryCommunicator_sendRequest(
			IntPtr nativeCommunicator, IntPtr nativeRequest, ref IntPtr outError);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PriceHistoryCommunicator_cancelRequest(IntPtr nativeCommunicator, IntPtr nativeRequest);

		internal PriceHistoryCommunicator(string storagePath) {
			mStatusChangedCallback = mStatusListenersNotifier.onCommunicatorStatusChanged;
			mInitFailedCallback = mStatusListenersNotifier.onCommunicatorInitFailed;
			mRequestCompletedCallback = onRequestCompleted;
			mRequestFailedCallback = onRequestFailed;
			mRequestCancelledCallback = onRequestCancelled;

			IntPtr nativeError = IntPtr.Zero;
			// On failure the native side returns a null pointer and fills nativeError, which is
			// turned into an exception and then released.
			mNativeCommunicator = PriceHistoryCommunicator_create(storagePath, mStatusChangedCallback, mInitFailedCallback,
				mRequestCompletedCallback, mRequestFailedCallback, mRequestCancelledCallback, ref nativeError);
			if (IntPtr.Zero == mNativeCommunicator) {
				PriceHistoryError error = PriceHistoryError.createFromNativePointer(nativeError);
				PriceHistoryError.releaseNativeObject(nativeError);
				throw error;
			}

			// Wraps the native timeframe factory once so TimeframeFactory returns the same object
			// on each call.
			mTimeframeFactory = new TimeframeFactory(PriceHistoryCommunicator_getTimeframeFactory(mNativeCommunicator));
		}

		#region IPriceHistoryCommunicator Members

		public void addListener(IPriceHistoryCommunicatorListener listener) {
			// Null listeners are ignored and duplicates are added once, so each listener gets each
			// notification once.
			if (null == listener) { return; }

			lock (mListeners) {
				if (!mListeners.Contains(listener)) {
					mListeners.Add(listener);
				}
			}
		}

		public void removeListener(IPriceHistoryCommunicatorListener listener) {
			lock (mListeners) {
				mListeners.Remove(listener);
			}
		}

		public void addStatusListener(IPriceHistoryCommunicatorStatusListener statusListener) {
			mStatusListenersNotifier.addStatusListener(statusListener);
		}

		public void removeStatusListener(IPriceHistoryCommunicatorStatusListener statusListener) {
			mStatusListenersNotifier.removeStatusListener(statusListener);
		}

		public ITimeframeFactory TimeframeFactory {
			get { return mTimeframeFactory; }
		}

		public IPriceHistoryCommunicatorRequest createRequest(
			string instrument, O2GTimeframe timeframe, DateTime from, DateTime to, int quotesCount) {
			IntPtr nativeError = IntPtr.Zero;
			// Both dates cross to native code as OLE automation doubles; quotesCount is passed
			// through unchanged.
			IntPtr nativeRequest = PriceHistoryCommunicator_createRequest(mNativeCommunicator, instrument, timeframe.getNativePointer(),
				OLEDateTimeConverter.ToOADate(from), OLEDateTimeConverter.ToOADate(to), quotesCount, ref nativeError);
			if (IntPtr.Zero == nativeRequest) {
				PriceHistoryError error = PriceHistoryError.createFromNativePointer(nativeError);
				PriceHistoryError.releaseNativeObject(nativeError);
				throw error;
			}

			return new PriceHistoryCommunicatorRequest(nativeRequest);
		}

		public void sendRequest(IPriceHistoryCommunicatorRequest request) {
			var communicatorRequest = (PriceHistoryCommunicatorRequest)request;
			// Registering first lets a callback that arrives during the native send find the
			// request; a request already in the store is refused.
			if (!mRequestStore.registerRequest(communicatorRequest)) {
				throw new InvalidOperationException("The request is already sent");
			}

			IntPtr nativeError = IntPtr.Zero;
			if (!PriceHistoryCommunicator_sendRequest(mNativeCommunicator, communicatorRequest.NativePointer, ref nativeError)) {
				// Undone when the native send fails so the store keeps only requests the native
				// side accepted.
				mRequestStore.unregisterRequest(communicatorRequest);
				PriceHistoryError error = PriceHistoryError.createFromNativePointer(nativeError);
				PriceHistoryError.releaseNativeObject(nativeError);
				throw error;
			}
		}

		public void cancelRequest(IPriceHistoryCommunicatorRequest request) {
			PriceHistoryCommunicator_cancelRequest(mNativeCommunicator, ((PriceHistoryCommunicatorRequest)request).NativePointer);
		}

		public bool isReady() {
			return PriceHistoryCommunicator_isReady(mNativeCommunicator);
		}

		public O2GMarketDataSnapshotResponseReader createResponseReader(IPriceHistoryCommunicatorResponse response) {
			// The response must come from this communicator's callbacks, as it is cast to the
			// concrete response type and read through the native communicator.
			return new O2GMarketDataSnapshotResponseReader(PriceHistoryCommunicatorResponseReaderImpl.create(
				mNativeCommunicator, ((PriceHistoryCommunicatorResponse)response).NativePointer));
		}

		public QuotesManager getQuotesManager() {
			return mQuotesManager;
		}

		public void Dispose() {
			// Zeroing the pointer makes a second Dispose a no-op instead of a second native
			// release.
			if (IntPtr.Zero != mNativeCommunicator) {
				PriceHistoryCommunicator_release(mNativeCommunicator);
				mNativeCommunicator = IntPtr.Zero;
			}
		}

		#endregion

		/// <summary>
		/// Callbacks for pointers not in the store, such as ones already taken, are dropped.
		/// </summary>
		private void onRequestCompleted(IntPtr nativeRequest, IntPtr nativeResponse) {
			PriceHistoryCommunicatorRequest request = takeRequest(nativeRequest);
			if (null == request) { return; }

			IPriceHistoryCommunicatorResponse response = PriceHistoryCommunicatorResponse.create(nativeResponse);
			foreach (IPriceHistoryCommunicatorListener listener in getListenersCopy()) {
				listener.onRequestCompleted(request, response);
			}
		}

		private void onRequestFailed(IntPtr nativeRequest, IntPtr nativeError) {
			PriceHistoryCommunicatorRequest request = takeRequest(nativeRequest);
			if (null == request) { return; }

			// The error keeps only the copied message, so listeners get a managed exception they
			// can throw later, as the example program does.
			PriceHistoryError error = PriceHistoryError.createFromNativePointer(nativeError);
			foreach (IPriceHistoryCommunicatorListener listener in getListenersCopy()) {
				listener.onRequestFailed(request, error);
			}
		}

		private void onRequestCancelled(IntPtr nativeRequest) {
			PriceHistoryCommunicatorRequest request = takeRequest(nativeRequest);
			if (null == request) { return; }

			foreach (IPriceHistoryCommunicatorListener listener in getListenersCopy()) {
				listener.onRequestCancelled(request);
			}
		}

		/// <summary>
		/// Looks the request up and removes it, so once one callback has taken a request, later
		/// callbacks for the same pointer find nothing and return.
		/// </summary>
		private PriceHistoryCommunicatorRequest takeRequest(IntPtr nativeRequest) {
			PriceHistoryCommunicatorRequest request = mRequestStore.getRequestByNativePointer(nativeRequest);
			if (null != request) {
				mRequestStore.unregisterRequest(request);
			}
			return request;
		}

		/// <summary>
		/// Listeners are called on a copy taken under the lock, so a listener may add or remove
		/// listeners during a notification and no lock is held while listener code runs.
		/// </summary>
		private List<IPriceHistoryCommunicatorListener> getListenersCopy() {
			lock (mListeners) {
				return new List<IPriceHistoryCommunicatorListener>(mListeners);
			}
		}
	}
}
