/*
 * Runs a native file-selection dialog and collects the files it reports. The selected 32- or
 * 64-bit entry point calls back once per file.
 */
using System;
using System.Collections.Generic;

namespace MiraTia.API
{
	public class SelectLargeFileDialog
	{
		private static bool FileSelectDlg(IntPtr windowHandle, string path,
			NativeMethods.StoreStringHandle pfn)
		{
			if (NativeMethods.Is32Bit())
				return NativeMethods.FileSelectDlg32(windowHandle, path, pfn);
			else
				return NativeMethods.FileSelectDlg64(windowHandle, path, pfn);
		}

		private class SelectLargeFileDialogInfo
		{
			internal List<string> files;
			internal NativeMethods.StoreStringHandle callback;

			public SelectLargeFileDialogInfo()
			{
				files = new List<string>();
				callback = SelectLargeFileDialogCallback;
			}

			private int SelectLargeFileDialogCallback(string s)
			{
				// Files are appended in the order the native side reports them. Show copies them
				// to the array only on success, and returns null otherwise.
				files.Add(s);
				return 1;
			}
		}
		
		public static bool Show(IntPtr windowHandle, string path, out string[] files)
		{
			var i = new SelectLargeFileDialogInfo();
			if (FileSelectDlg(windowHandle, path, i.callback))
			{
				files = i.files.ToArray();
				return true;
			}
			else
			{
				files = null;
				return false;
			}
		}
	}
}
