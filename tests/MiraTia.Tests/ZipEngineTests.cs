/*
 * Tests of the zip context wrapper, the save and file selection dialogs, and settings read from
 * the registry. ZippingTests give each test a GUID-named folder under the temp path, deleted
 * recursively in Dispose, and check results by opening the archive with System.IO.Compression or
 * by reading its raw header bytes. ZipEngineRegistryTests point the settings at a fresh location
 * or write LocalMachine keys that are deleted in finally.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using MiraTia.API;
using Microsoft.Win32;
using Xunit;

namespace MiraTia.Tests
{
	public class ZippingTests : IDisposable
	{
		/// <summary>
		/// The folder is created in the field initializer, so each test instance, and so each test,
		/// gets its own folder.
		/// </summary>
		private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		private string MakeFile(string name, string text)
		{
			var path = Path.Combine(folder, name);
			File.WriteAllText(path, text);
			return path;
		}

		[Fact]
		public void ZipMakesAnArchiveOfTheAddedFiles()
		{
			using (var zipping = new Zipping())
			{
				zipping.SetTempFolder(folder);
				// A bare zip name puts the archive in the temp folder set above.
				zipping.SetZipName("out.zip");
				zipping.SetCompression(Compression.BEST);
				zipping.AddFile(MakeFile("a.txt", "first file"));
				zipping.AddFile(MakeFile("b.txt", "second file"));
				Assert.True(zipping.Zip(IntPtr.Zero));
				Assert.True(zipping.ResultsNag(IntPtr.Zero));
			}

			using (var archive = ZipFile.OpenRead(Path.Combine(folder, "out.zip")))
			{
				// Entries carry the files' bare names without their folder. The names are sorted
				// before comparing.
				Assert.Equal(new[] { "a.txt", "b.txt" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n));
				using (var reader = new StreamReader(archive.GetEntry("b.txt").Open()))
					Assert.Equal("second file", reader.ReadToEnd());
			}
		}

		[Fact]
		public void AesWithAPasswordEncryptsTheEntries()
		{
			var zip = Path.Combine(folder, "secret.zip");
			using (var zipping = new Zipping())
			{
				// A full path as the zip name, with no temp folder set, writes the archive at that
				// path.
				zipping.SetZipName(zip);
				zipping.AddFile(MakeFile("a.txt", "secret text"));
				zipping.SetEncrypt(Encryption.CRYPT_AES256);
				Assert.False(zipping.Zip(IntPtr.Zero)); // no password yet
				// ResultsNag also reports false after the failed zip.
				Assert.False(zipping.ResultsNag(IntPtr.Zero));
				zipping.SetPassword("pa55word");
				Assert.True(zipping.Zip(IntPtr.Zero));
			}

			// Local file header: the general purpose flags at offset 6 (bit 0: encrypted) and the
			// method at offset 8 (99: AES).
			var bytes = File.ReadAllBytes(zip);
			// 0x04034b50 is the local file header signature, "PK\x03\x04" read little-endian, so
			// the archive starts with an entry.
			Assert.Equal(0x04034b50, BitConverter.ToInt32(bytes, 0));
			Assert.Equal(1, BitConverter.ToUInt16(bytes, 6) & 1);
			Assert.Equal(99, BitConverter.ToUInt16(bytes, 8));
		}

		[Fact]
		public void AMissingFileFailsUnlessInUseFilesAreIgnored()
		{
			using (var zipping = new Zipping())
			{
				zipping.SetTempFolder(folder);
				zipping.SetZipName("out.zip");
				zipping.AddFile(MakeFile("a.txt", "here"));
				zipping.AddFile(Path.Combine(folder, "missing.txt"));
				// One missing file makes the whole zip fail by default.
				Assert.False(zipping.Zip(IntPtr.Zero));

				// With in-use files ignored, the same context zips again and skips the missing
				// file, which leaves one entry.
				zipping.SetIgnoreInUse(true);
				Assert.True(zipping.Zip(IntPtr.Zero));
			}
			using (var archive = ZipFile.OpenRead(Path.Combine(folder, "out.zip")))
				Assert.Equal("a.txt", archive.Entries.Single().FullName);
		}

		[Fact]
		public void SaveZipDialogGivesBackTheFolderAndFileName()
		{
			string dir = folder, file = "report", password;
			var compression = Compression.DEFLATE;
			var encryption = Encryption.CRYPT_NONE;
			var conversion = (ConversionFlag)0;
			Assert.True(SaveZipDialog.Show(IntPtr.Zero, ref dir, ref file, out password, ref compression, ref encryption, ref conversion));
			Assert.Equal(folder, dir);
			// ".zip" is appended to a name without an extension, and no password comes back when
			// encryption is none.
			Assert.Equal("report.zip", file);
			Assert.Null(password);

			file = null;
			// A null file name makes the dialog return false, while a null folder throws
			// ArgumentNullException.
			Assert.False(SaveZipDialog.Show(IntPtr.Zero, ref dir, ref file, out password, ref compression, ref encryption, ref conversion));
			dir = null;
			Assert.Throws<ArgumentNullException>(() => SaveZipDialog.Show(IntPtr.Zero, ref dir, ref file, out password, ref compression, ref encryption, ref conversion));
		}

		[Fact]
		public void SelectLargeFileDialogReturnsTheFolderFiles()
		{
			string[] files;
			// An empty folder yields false and a null array.
			Assert.False(SelectLargeFileDialog.Show(IntPtr.Zero, folder, out files));
			Assert.Null(files);

			var b = MakeFile("b.bin", "b");
			var a = MakeFile("a.bin", "a");
			Assert.True(SelectLargeFileDialog.Show(IntPtr.Zero, folder, out files));
			// Paths come back in full and sorted by name, a before b, even though b was created
			// first.
			Assert.Equal(new[] { a, b }, files);
		}
	}

	public class ZipEngineRegistryTests
	{
		private const string QuavoTorKey = @"Software\BeldeTo Computing\QuavoTor";

		[Fact]
		public void DefaultZipNameKeepsAValidNameAndDropsOneWithAFolder()
		{
			QuavoTorRegistry.SetRegistryLocation("Courier Test " + Guid.NewGuid().ToString("N"));
			// In a fresh location the name reads as null. Of the three writes, only the plain name
			// is kept: the one with a folder and the one with "|" are ignored.
			Assert.Null(QuavoTorRegistry.DefaultZipName);
			QuavoTorRegistry.DefaultZipName = "Attachments.zip";
			QuavoTorRegistry.DefaultZipName = @"folder\Other.zip";
			QuavoTorRegistry.DefaultZipName = "bad|name.zip";
			Assert.Equal("Attachments.zip", QuavoTorRegistry.DefaultZipName);
		}

		[Fact]
		public void SupportedInstallationFollowsTheInstalledVersion()
		{
			try
			{
				Assert.False(QuavoTorRegistry.SupportedQuavoTorInstallation);
				using (var key = Registry.LocalMachine.CreateSubKey(QuavoTorKey))
					key.SetValue("Version", "25.1");
				// The Version string under LocalMachine decides the result: "25.1" counts as
				// supported, "99.0" does not, and a missing key does not either.
				Assert.True(QuavoTorRegistry.SupportedQuavoTorInstallation);
				using (var key = Registry.LocalMachine.CreateSubKey(QuavoTorKey))
					key.SetValue("Version", "99.0");
				Assert.False(QuavoTorRegistry.SupportedQuavoTorInstallation);
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(QuavoTorKey, false);
			}
		}

		[Fact]
		public void NoEncryptionWhenPolicyAllowsNoMethod()
		{
			QuavoTorRegistry.SetRegistryLocation("Courier Test " + Guid.NewGuid().ToString("N"));
			try
			{
				Assert.False(QuavoTorRegistry.Policy.NoEncryption);
				using (var key = Registry.LocalMachine.CreateSubKey(QuavoTorKey + @"\Policies"))
					key.SetValue("AllowedEncryption", "0");
				Assert.True(QuavoTorRegistry.Policy.NoEncryption);
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(QuavoTorKey, false);
			}
		}
	}
}
