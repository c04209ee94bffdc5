using System;
using System.IO;
using System.Text;

namespace MiraTia.Utils
{
	/// <summary>
	/// Owns a folder from MakeTempDirectory, deleted on Dispose or finalization unless CancelDelete
	/// was called. Folder is null if creation failed.
	/// </summary>
	public sealed class TempDirectory : IDisposable
	{
		private string folder;
		private bool secure;

		public TempDirectory(bool secure)
		{
			this.folder = PathUtil.MakeTempDirectory();
			this.secure = secure;
		}

		~TempDirectory()
		{
			Dispose(false);
		}

		public string Folder { get { return folder; } }

		public bool Secure { get { return secure; } set { secure = value; } }

		public void CancelDelete() { folder = null; }

		private void Dispose(bool disposing)
		{
			if (folder != null)
			{
				if (secure)
				{
					// Wipe failures are ignored so the plain delete still runs.
					try { SecureDelete(); } catch { }
				}

				try { Directory.Delete(folder, true); } catch { }
                
				folder = null;
			}
		}

		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

		private void SecureDelete()
		{
			// Only top-level files are listed. The list is written as UTF-16 and passed as "@path"
			// to WzWipe32.exe, and the call blocks until it exits; the list is then deleted.
			var files = Directory.GetFiles(folder);
			if (files.Length == 0) return;

			var path = Path.GetTempFileName();
			File.WriteAllLines(path, files, Encoding.Unicode);

			var dir = AppDomain.CurrentDomain.BaseDirectory;
			// BaseDirectory need not end with a separator (Mono leaves it off for an AppDomain
			// whose ApplicationBase has none), so the name is combined, not appended.
			var fileName = Path.Combine(dir, "WzWipe32.exe");
			var arguments = "\"@" + path + '"';
			using (var process = System.Diagnostics.Process.Start(fileName, arguments))
				process.WaitForExit();

			File.Delete(path);
		}
	}
}
