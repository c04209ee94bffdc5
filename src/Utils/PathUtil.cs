/*
 * Creates uniquely named temporary directories, shortens long paths, and deletes directory trees.
 * A delete that fails with a sharing violation is retried in the background.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace MiraTia.Utils
{
	public static class PathUtil
	{
		public static string MakeTempDirectory()
		{
			var tempPath = Path.GetTempPath();
			// Tries up to 10000 names, for example i = 42 gives WZCO0042. The first name that is
			// neither a file nor a directory is created. If all are taken, an error box is shown
			// and null is returned.
			for (int i = 0; i <= 9999; i++)
			{
				string path = Path.Combine(tempPath, "WZCO" + i.ToString("D4"));
				if (!File.Exists(path) && !Directory.Exists(path))
				{
					path = GetShortPathName(path);
					if (path != null) Directory.CreateDirectory(path);
					return path;
				}
			}

			MessageBox.Show(Resource.CREATE_TEMP_FOLDER_FAIL, Resource.APP_TITLE,
				MessageBoxButtons.OK, MessageBoxIcon.Error);

			return null;
		}

		public static string MakeTempGuidDirectory()
		{
			var tempPath = Path.GetTempPath();
			string path;
			do
			{
				// Format "N" gives 32 hex digits with no dashes. The loop draws again until the
				// name is unused.
				path = Path.Combine(tempPath, Guid.NewGuid().ToString("N"));
			} while (File.Exists(path) || Directory.Exists(path));
			Directory.CreateDirectory(path);

			return path;
		}

		private static class NativeMethods
		{
			[DllImport("kernel32.dll", CharSet=CharSet.Auto, BestFitMapping=false)]
			internal static extern int GetShortPathName(string path, StringBuilder shortPath, int shortPathLength);
		}

		public static string GetShortPathName(string longPath)
		{
			// Paths under 260 characters are returned unchanged, and on API failure, or when the
			// short path does not fit the buffer (the API then returns the size it needs), the
			// long path is returned.
			if (longPath.Length < 260) return longPath;

			var shortPath = new StringBuilder(260);
			int length = NativeMethods.GetShortPathName(longPath, shortPath, shortPath.Capacity);
			if (length != 0 && length < shortPath.Capacity)
				return shortPath.ToString();
			else
				return longPath;
		}
		
		public static void DeleteDirectory(string path)
		{
			try
			{
				Directory.Delete(path, true);
			}
			catch (Exception ex)
			{
				// Sharing violation
				var hresult = Marshal.GetHRForException(ex);
				// The retry uses a one-shot timer set to 1000 ms with no period. The
				// single-argument Timer constructor passes the timer itself as the callback state,
				// so the callback can dispose it before retrying. The retry repeats every second
				// while sharing violations continue. Any other exception is swallowed.
				if (hresult == unchecked((int)0x80070020))
				{
					TimerCallback tcb = (timer) =>
					{
						((System.Threading.Timer)timer).Dispose();
						DeleteDirectory(path);
					};

					var t = new System.Threading.Timer(tcb);
					t.Change(1000, Timeout.Infinite);
				}
			}
		}
	}
}
