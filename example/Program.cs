/*
 * Zips the files named after the first argument into a scratch folder through the native engine,
 * then copies the result to the first argument's full path. The exit code is 2 for too few
 * arguments, 1 for a failed zip and 0 for success.
 */
using System;
using System.IO;
using MiraTia.API;
using MiraTia.Utils;

namespace MiraTia.Example
{
	/// <summary>
	/// Zips the files named on the command line into the archive named first:
	/// MiraTia.Example.exe archive.zip file...
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: MiraTia.Example.exe archive.zip file...");
				return 2;
			}

			QuavoTorRegistry.SetRegistryLocation("QuavoTor Courier");
			var archive = Path.GetFullPath(args[0]);
			var name = Path.GetFileName(archive);

			using (var temp = new TempDirectory(false))
			using (var zipping = new Zipping())
			{
				zipping.SetTempFolder(temp.Folder);
				zipping.SetZipName(name);
				zipping.SetCompression(QuavoTorRegistry.CompressionMethod);
				for (int i = 1; i < args.Length; i++)
					zipping.AddFile(Path.GetFullPath(args[i]));

				if (!zipping.Zip(IntPtr.Zero))
				{
					Console.Error.WriteLine("Zip failed: " + archive);
					return 1;
				}
				// The archive is read from temp.Folder under the bare name given to SetZipName,
				// and the overwrite flag replaces an existing file at the target.
				File.Copy(Path.Combine(temp.Folder, name), archive, true);
			}

			Console.WriteLine(archive);
			return 0;
		}
	}
}
