using System;
using System.Runtime.InteropServices;

using fxcore2;

namespace Ralvotor.PriceHistoryMgr {

	//
	// A helper class to wrap the native TimeframeImpl object and put it in a .NET managed environment.
	// It isn't exposed to the user so it contains only the minimal set of methods needed to get things working
	//
	sealed class O2GTimeframeImpl : IO2GTimeframeImpl, INativeObject {
		private IntPtr mNativeO2GTimeframe;
		private readonly O2GTimeframeUnit mUnit;
		private readonly int mSize;
		private readonly string mID;

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr O2GTimeframe_getID(IntPtr nativeO2GTimeframe);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern int O2GTimeframe_getUnit(IntPtr nativeO2GTimeframe);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern int O2GTimeframe_getQueryDepth(IntPtr nativeO2GTimeframe);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern int O2GTimeframe_getSize(IntPtr nativeO2GTimeframe);

		[DllImport("libpricehistorymgr_shim.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void O2GTimeframe_release(IntPtr nativeO2GTimeframe);

		#region IO2GTimeframeImpl Members

		public IntPtr getNativePointer() {
			return mNativeO2GTimeframe;
		}

		public O2GTimeframeUnit Unit {
			get { return mUnit; }
		}

		public int Size {
			get { return mSize; }
		}

		public string ID {
			get { return mID; }
		}

		#endregion

		/// <summary>
		/// Unit, size and ID are read once here and cached, so the properties never call into
		/// native code afterwards. The pointer is kept only for getNativePointer.
		/// </summary>
		internal O2GTimeframeImpl(IntPtr nativeO2GTimeframe) {
			mNativeO2GTimeframe = nativeO2GTimeframe;
			// The native int is cast straight to the enum, so both sides must use the same unit
			// numbering.
			mUnit = (O2GTimeframeUnit)O2GTimeframe_getUnit(mNativeO2GTimeframe);
			mSize = O2GTimeframe_getSize(mNativeO2GTimeframe);
			// PtrToStringAnsi copies the text into a managed string, and a zero pointer gives a
			// null ID.
			mID = Marshal.PtrToStringAnsi(O2GTimeframe_getID(mNativeO2GTimeframe));
		}
	}
}
