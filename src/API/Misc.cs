using System;

namespace MiraTia.API
{
	/// <summary>
	/// Helpers of the native zip engine. Each call goes to the 32- or 64-bit export, chosen by
	/// NativeMethods.Is32Bit().
	/// </summary>
	public static class Misc
	{
		public static ValidateFileResult ValidateFilespec(string name, ValidateFileFlag flags)
		{
			if (NativeMethods.Is32Bit())
				return NativeMethods.ValidateFilespec32(name, flags);
			else
				return NativeMethods.ValidateFilespec64(name, flags);
		}

		/// <summary>
		/// The range of QuavoTor major versions this library supports, both bounds inclusive.
		/// </summary>
		public static void GetWZVerRangeForExpress(out uint min, out uint max)
		{
			if (NativeMethods.Is32Bit())
				NativeMethods.GetWZVerRangeForExpress32(out min, out max);
			else
				NativeMethods.GetWZVerRangeForExpress64(out min, out max);
		}

		/// <summary>
		/// Returns the installed QuavoTor's major version, and its minor version in minor.
		/// </summary>
		public static uint GetQuavoTorVersionInfo(out uint minor)
		{
			if (NativeMethods.Is32Bit())
				return NativeMethods.GetQuavoTorVersionInfo32(out minor);
			else
				return NativeMethods.GetQuavoTorVersionInfo64(out minor);
		}

		public static Encryption AllowedEncryptMethods()
		{
			if (NativeMethods.Is32Bit())
				return NativeMethods.AllowedEncryptMethods32();
			else
				return NativeMethods.AllowedEncryptMethods64();
		}
	}
}
