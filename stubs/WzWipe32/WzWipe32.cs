// Stand-in for WzWipe32.exe, the secure-delete tool that TempDirectory starts (not the real
// tool): reads the UTF-16 list of files named by its "@file" argument, overwrites each listed
// file with zeros and deletes it.
using System;
using System.IO;
using System.Text;

static class WzWipe32
{
	static int Main(string[] args)
	{
		int failed = 0;
		foreach (var arg in args)
		{
			if (!arg.StartsWith("@")) continue;
			foreach (var file in File.ReadAllLines(arg.Substring(1), Encoding.Unicode))
			{
				if (file.Length == 0) continue;
				try
				{
					using (var stream = new FileStream(file, FileMode.Open, FileAccess.Write))
					{
						var zeros = new byte[65536];
						for (long left = stream.Length; left > 0; left -= zeros.Length)
							stream.Write(zeros, 0, (int)Math.Min(left, zeros.Length));
						stream.Flush(true);
					}
					File.Delete(file);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(file + ": " + e.Message);
					failed++;
				}
			}
		}
		return failed == 0 ? 0 : 1;
	}
}
