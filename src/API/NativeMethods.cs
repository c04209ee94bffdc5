/*
 * Declares P/Invoke entry points into two native libraries, one for each process bitness, with
 * identical export names. Every 32-bit declaration has a 64-bit twin bound through EntryPoint, so
 * the managed wrappers pick the suffix by calling Is32Bit. Each per-zip call takes the context
 * pointer that CreateZipContext returns, until that pointer is passed to DestroyZipContext.
 * Strings go as UTF-16 where CharSet.Unicode is set. The bool argument and the bool returns are
 * marshalled as single bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace MiraTia.API
{
	/// <summary>
	/// The exports of the native zip engine, in a 32- and a 64-bit build; each caller picks the
	/// build through Is32Bit().
	/// </summary>
	internal static class NativeMethods
	{
		/// <summary>
		/// These are bare file names, so the loader's normal search decides which copy is loaded.
		/// Both builds export the same names, which is why each import states its EntryPoint.
		/// </summary>
		private const string COURIER32 = "WzCourier32.dll";
		private const string COURIER64 = "WzCourier64.dll";

		/// <summary>
		/// Called by the native side with each string it reports (UTF-16).
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		internal delegate int StoreStringHandle(string s);

		/// <summary>
		/// Called by the native save dialog for a conversion option; non-zero keeps the option.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate int CheckDefaultValueCallBack(ConversionFlag flag, IntPtr owner);

		/// <summary>
		/// Pointer size is 4 bytes only in a 32-bit process, so this picks the export set that
		/// matches the running process. A 64-bit process cannot load the 32-bit library, and the
		/// reverse also holds.
		/// </summary>
		internal static bool Is32Bit()
		{
			return IntPtr.Size == 4;
		}

		/// <summary>
		/// Returns the opaque handle that every per-zip call below takes as its context argument.
		/// </summary>
		[DllImport(COURIER32, EntryPoint = "CreateZipContext")]
		internal static extern IntPtr CreateZipContext32();

		[DllImport(COURIER32, EntryPoint = "DestroyZipContext")]
		internal static extern void DestroyZipContext32(IntPtr context);

		[DllImport(COURIER32, EntryPoint = "SetZipName", CharSet = CharSet.Unicode)]
		internal static extern void SetZipName32(IntPtr context, string name);

		[DllImport(COURIER32, EntryPoint = "SetTempFolder", CharSet = CharSet.Unicode)]
		internal static extern void SetTempFolder32(IntPtr context, string folder);

		[DllImport(COURIER32, EntryPoint = "AddFile", CharSet = CharSet.Unicode)]
		internal static extern void AddFile32(IntPtr context, string name);

		/// <summary>
		/// Encryption and Compression cross the boundary as the integer values of their enums.
		/// </summary>
		[DllImport(COURIER32, EntryPoint = "SetEncrypt")]
		internal static extern void SetEncrypt32(IntPtr context, Encryption method);

		[DllImport(COURIER32, EntryPoint = "SetPassword", CharSet = CharSet.Unicode)]
		internal static extern void SetPassword32(IntPtr context, string password);

		[DllImport(COURIER32, EntryPoint = "SetCompression")]
		internal static extern void SetCompression32(IntPtr context, Compression method);

		/// <summary>
		/// I1 marshals the bool as one byte, 0 or 1, rather than the default four-byte Win32 BOOL,
		/// so the native side reads a single byte.
		/// </summary>
		[DllImport(COURIER32, EntryPoint = "SetIgnoreInUse")]
		internal static extern void SetIgnoreInUse32(IntPtr context, [MarshalAs(UnmanagedType.I1)] bool value);

		/// <summary>
		/// The window handle comes before the context here, the reverse of the setters. The callers
		/// shown pass IntPtr.Zero for it.
		/// </summary>
		[DllImport(COURIER32, EntryPoint = "Zip")]
		internal static extern int Zip32(IntPtr windowHandle, IntPtr context);

		[DllImport(COURIER32, EntryPoint = "ResultsNag")]
		[return: MarshalAs(UnmanagedType.I1)]
		internal static extern bool ResultsNag32(IntPtr windowHandle, IntPtr context);

		/// <summary>
		/// Encryption, compression and conversion flags are passed by ref so the dialog can write
		/// back the chosen values. Both delegates are marshalled to function pointers that stay
		/// valid only while the caller keeps the delegate objects reachable, at least for the whole
		/// call.
		/// </summary>
		[DllImport(COURIER32, EntryPoint = "SaveAsZipDlg", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.I1)]
		internal static extern bool SaveAsZipDlg32(IntPtr hwnd, string initFolder, string defaultName, StoreStringHandle pfn,
			ref Encryption encryptMethod, ref Compression compression, ref ConversionFlag conversionFlag,
			CheckDefaultValueCallBack checkDefaultValueCB);

		/// <summary>
		/// Selected paths are reported one by one through the StoreStringHandle callback rather
		/// than returned as an array.
		/// </summary>
		[DllImport(COURIER32, EntryPoint = "FileSelectDlg", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.I1)]
		internal static extern bool FileSelectDlg32(IntPtr windowHandle, string path, StoreStringHandle pfn);

		[DllImport(COURIER32, EntryPoint = "ValidateFilespec", CharSet = CharSet.Unicode)]
		internal static extern ValidateFileResult ValidateFilespec32(string name, ValidateFileFlag flags);

		/// <summary>
		/// Both bounds come back through out parameters.
		/// </summary>
		[DllImport(COURIER32, EntryPoint = "GetWZVerRangeForExpress")]
		internal static extern void GetWZVerRangeForExpress32(out uint min, out uint max);

		/// <summary>
		/// The major version is the return value, and the minor version is written to the out
		/// parameter.
		/// </summary>
		[DllImport(COURIER32, EntryPoint = "GetQuavoTorVersionInfo")]
		internal static extern uint GetQuavoTorVersionInfo32(out uint minor);

		[DllImport(COURIER32, EntryPoint = "AllowedEncryptMethods")]
		internal static extern Encryption AllowedEncryptMethods32();

		/// <summary>
		/// The 64-bit set below mirrors the 32-bit set export for export. A change to one
		/// declaration must be made to its twin too, or the two bitnesses will marshal differently.
		/// </summary>
		[DllImport(COURIER64, EntryPoint = "CreateZipContext")]
		internal static extern IntPtr CreateZipContext64();

		[DllImport(COURIER64, EntryPoint = "DestroyZipContext")]
		internal static extern void DestroyZipContext64(IntPtr context);

		[DllImport(COURIER64, EntryPoint = "SetZipName", CharSet = CharSet.Unicode)]
		internal static extern void SetZipName64(IntPtr context, string name);

		[DllImport(COURIER64, EntryPoint = "SetTempFolder", CharSet = CharSet.Unicode)]
		internal static extern void SetTempFolder64(IntPtr context, string folder);

		[DllImport(COURIER64, EntryPoint = "AddFile", CharSet = CharSet.Unicode)]
		internal static extern void AddFile64(IntPtr context, string name);

		[DllImport(COURIER64, EntryPoint = "SetEncrypt")]
		internal static extern void SetEncrypt64(IntPtr context, Encryption method);

		[DllImport(COURIER64, EntryPoint = "SetPassword", CharSet = CharSet.Unicode)]
		internal static extern void SetPassword64(IntPtr context, string password);

		[DllImport(COURIER64, EntryPoint = "SetCompression")]
		internal static extern void SetCompression64(IntPtr context, Compression method);

		[DllImport(COURIER64, EntryPoint = "SetIgnoreInUse")]
		internal static extern void SetIgnoreInUse64(IntPtr context, [MarshalAs(UnmanagedType.I1)] bool value);

		[DllImport(COURIER64, EntryPoint = "Zip")]
		internal static extern int Zip64(IntPtr windowHandle, IntPtr context);

		[DllImport(COURIER64, EntryPoint = "ResultsNag")]
		[return: MarshalAs(UnmanagedType.I1)]
		internal static extern bool ResultsNag64(IntPtr windowHandle, IntPtr context);

		[DllImport(COURIER64, EntryPoint = "SaveAsZipDlg", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.I1)]
		internal static extern bool SaveAsZipDlg64(IntPtr hwnd, string initFolder, string defaultName, StoreStringHandle pfn,
			ref Encryption encryptMethod, ref Compression compression, ref ConversionFlag conversionFlag,
			CheckDefaultValueCallBack checkDefaultValueCB);

		[DllImport(COURIER64, EntryPoint = "FileSelectDlg", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.I1)]
		internal static extern bool FileSelectDlg64(IntPtr windowHandle, string path, StoreStringHandle pfn);

		[DllImport(COURIER64, EntryPoint = "ValidateFilespec", CharSet = CharSet.Unicode)]
		internal static extern ValidateFileResult ValidateFilespec64(string name, ValidateFileFlag flags);

		[DllImport(COURIER64, EntryPoint = "GetWZVerRangeForExpress")]
		internal static extern void GetWZVerRangeForExpress64(out uint min, out uint max);

		[DllImport(COURIER64, EntryPoint = "GetQuavoTorVersionInfo")]
		internal static extern uint GetQuavoTorVersionInfo64(out uint minor);

		[DllImport(COURIER64, EntryPoint = "AllowedEncryptMethods")]
		internal static extern Encryption AllowedEncryptMethods64();
	}
}
