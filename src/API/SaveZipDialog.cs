/*
 * Runs a native save-as-zip dialog and returns the chosen path, password and the settings passed
 * by reference. The native side reports strings through SaveZipDialogInfo's callback, and
 * CheckConversionHasSet is passed in as its default-value check.
 */
using System;
using System.IO;

namespace MiraTia.API
{
	public static class SaveZipDialog
	{
		/// <summary>
		/// Passes every argument unchanged to the 32- or 64-bit entry point, whichever
		/// NativeMethods.Is32Bit selects.
		/// </summary>
		private static bool SaveAsZipDlg(IntPtr hwnd, string initFolder, string defaultName,
			NativeMethods.StoreStringHandle pfn, ref Encryption encryptMethod,
			ref Compression compression, ref ConversionFlag conversionFlag, NativeMethods.CheckDefaultValueCallBack checkDefaultValueCB)
		{
			if (NativeMethods.Is32Bit())
				return NativeMethods.SaveAsZipDlg32
					(hwnd, initFolder, defaultName, pfn, ref encryptMethod, ref compression, ref conversionFlag, checkDefaultValueCB);
			else
				return NativeMethods.SaveAsZipDlg64
					(hwnd, initFolder, defaultName, pfn, ref encryptMethod, ref compression, ref conversionFlag, checkDefaultValueCB);
		}
		
		/// <summary>
		/// Returns 1 only for the two PDF flags when ShowConversionOptionWithoutSet returns true
		/// for that provider; every other case gives 0.
		/// </summary>
		private static int CheckConversionHasSet(ConversionFlag flag, IntPtr owner)
		{
			int isNotSet = 0;
			switch(flag)
			{
				case ConversionFlag.CONVERT_TO_PDF_SELECTED:
					if(WXFLibApi.ShowConversionOptionWithoutSet(owner, ElviNixProviderIDs.SPID_DOC2PDF_TRANSFORM, ElviNixProviderCaps.SPC_TRANSFORM))
						isNotSet = 1;
					break;
				case ConversionFlag.WATERMARK_PDF_SELECTED:
					if(WXFLibApi.ShowConversionOptionWithoutSet(owner, ElviNixProviderIDs.SPID_WATERMARK_TRANSFORM, ElviNixProviderCaps.SPC_TRANSFORM))
						isNotSet = 1;
					break;
			}
			return isNotSet;
		}

		private class SaveZipDialogInfo
		{
			internal string file, password;
			internal NativeMethods.StoreStringHandle callback;
			private bool isPassword;

			internal SaveZipDialogInfo()
			{
				callback = ShowZipDialogCallback;
				isPassword = false;
			}

			/// <summary>
			/// Strings alternate: the first is the file path, the second the password, and a third
			/// would be a path again. Returns 1 each time.
			/// </summary>
			private int ShowZipDialogCallback(string s)
			{
				if (!isPassword)
				{
					file = s;
					isPassword = true;
				}
				else
				{
					password = s;
					isPassword = false;
				}
				return 1;
			}
		}

		public static bool Show(IntPtr windowHandle, ref string folder, ref string file, 
			out string password, ref Compression compression, ref Encryption encryption, ref ConversionFlag conversionFlag)
		{
			if (folder == null) throw new ArgumentNullException();

			var i = new SaveZipDialogInfo();
			if (SaveAsZipDlg(windowHandle, folder, file, i.callback, ref encryption,
				ref compression, ref conversionFlag, CheckConversionHasSet))
			{
				// For example, C:\out\a.zip gives folder C:\out and file a.zip. On false, folder
				// and file keep their input values.
				folder = Path.GetDirectoryName(i.file);
				file = Path.GetFileName(i.file);
				password = i.password;
				return true;
			}
			else
			{
				password = null;
				return false;
			}
		}
	}
}
