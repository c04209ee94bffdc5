/*
 * Tests of the registry-backed settings. Most tests point the settings at a fresh GUID-named
 * subkey, so the first reads show the defaults for missing values, then write through the
 * properties and read back, sometimes checking the raw registry value. Covered are enum round
 * trips, per-flag defaults, extension normalization, range filtering of MinimumSize, DWORD-only
 * reading of InstallTime, the shared Common subkeys and LCID parsing.
 */
using System;
using System.Globalization;
using MiraTia.API;
using Microsoft.Win32;
using Xunit;

namespace MiraTia.Tests
{
	public class QuavoTorRegistryTests
	{
		/// <summary>
		/// Settings keys live under this path in both CurrentUser and LocalMachine. The trailing
		/// backslash lets a location name be appended directly.
		/// </summary>
		private const string Root = @"Software\BeldeTo Computing\";

		/// <summary>Points the settings at a key of their own, so every value starts missing.</summary>
		private static string FreshLocation()
		{
			// A GUID in "N" format, 32 hex digits with no dashes, makes the key name unique for
			// each call, so values from earlier runs cannot show through.
			var location = "Courier Test " + Guid.NewGuid().ToString("N");
			QuavoTorRegistry.SetRegistryLocation(location);
			return Root + location;
		}

		[Fact]
		public void CompressionAndEncryptionMethodsAreKept()
		{
			FreshLocation();
			// These first reads run against an empty key, so they show the getters' defaults.
			Assert.Equal(Compression.DEFLATE, QuavoTorRegistry.CompressionMethod);
			Assert.Equal(Encryption.CRYPT_NONE, QuavoTorRegistry.EncryptionMethod);

			QuavoTorRegistry.CompressionMethod = Compression.BEST;
			QuavoTorRegistry.EncryptionMethod = Encryption.CRYPT_AES256;
			Assert.Equal(Compression.BEST, QuavoTorRegistry.CompressionMethod);
			Assert.Equal(Encryption.CRYPT_AES256, QuavoTorRegistry.EncryptionMethod);

			// A combination has no stored form of its own and reads back as no encryption.
			QuavoTorRegistry.EncryptionMethod = Encryption.CRYPT_AES128 | Encryption.CRYPT_AES256;
			Assert.Equal(Encryption.CRYPT_NONE, QuavoTorRegistry.EncryptionMethod);
		}

		[Fact]
		public void FlagsHaveTheirOwnDefaultsForAMissingValue()
		{
			FreshLocation();
			Assert.True(QuavoTorRegistry.SingleAttachFileName);
			Assert.True(QuavoTorRegistry.NameFromDate);
			Assert.True(QuavoTorRegistry.ShowALF);
			Assert.True(QuavoTorRegistry.AutoZip);
			// Unlike the four flags above, these three default to false when their value is
			// missing, so a getter's default cannot be inferred from its neighbours.
			Assert.False(QuavoTorRegistry.SingleAttachConversion);
			Assert.False(QuavoTorRegistry.UseAltExt);
			Assert.False(QuavoTorRegistry.AutoEncrypt);

			// Each flag is set away from its default, so a read that merely returned the default
			// would fail.
			QuavoTorRegistry.SingleAttachFileName = false;
			QuavoTorRegistry.SingleAttachConversion = true;
			QuavoTorRegistry.AutoEncrypt = true;
			Assert.False(QuavoTorRegistry.SingleAttachFileName);
			Assert.True(QuavoTorRegistry.SingleAttachConversion);
			Assert.True(QuavoTorRegistry.AutoEncrypt);
		}

		[Fact]
		public void AltExtIsStoredWithoutItsDot()
		{
			var path = FreshLocation();
			// Surrounding spaces and the leading dot are trimmed on the way in: " .dat " is stored
			// as "dat" and read back with its dot as ".dat".
			QuavoTorRegistry.AltExt = " .dat ";
			Assert.Equal(".dat", QuavoTorRegistry.AltExt);
			using (var key = Registry.CurrentUser.OpenSubKey(path))
				Assert.Equal("dat", key.GetValue("AltExt"));
		}

		[Fact]
		public void MinimumSizeKeepsAnInRangeValueAndIgnoresOthers()
		{
			FreshLocation();
			// An unset MinimumSize reads as 0. The setter keeps 32766 but ignores 32767 and -1, so
			// the last accepted value remains.
			Assert.Equal(0, QuavoTorRegistry.MinimumSize);
			QuavoTorRegistry.MinimumSize = 32766;
			QuavoTorRegistry.MinimumSize = 32767;
			QuavoTorRegistry.MinimumSize = -1;
			Assert.Equal(32766, QuavoTorRegistry.MinimumSize);
		}

		[Fact]
		public void InstallTimeIsReadFromADwordUnderLocalMachine()
		{
			var path = FreshLocation();
			Assert.Equal(0, QuavoTorRegistry.InstallTime);
			// A string value "12345" under LocalMachine still reads as 0, because only a DWORD
			// value counts.
			using (var key = Registry.LocalMachine.CreateSubKey(path))
				key.SetValue("Options1", "12345");
			Assert.Equal(0, QuavoTorRegistry.InstallTime);
			using (var key = Registry.LocalMachine.CreateSubKey(path))
				key.SetValue("Options1", 12345, RegistryValueKind.DWord);
			Assert.Equal(12345, QuavoTorRegistry.InstallTime);
		}

		[Fact]
		public void ZipSendUpdateAndDefaultExtSettingsAreKept()
		{
			// ZipSend lives under the shared Common subkey, not the per-test location, so its tree
			// is deleted first to bring back the defaults LIMIT and 5.
			using (var key = Registry.CurrentUser.CreateSubKey(Root + "Common"))
				key.DeleteSubKeyTree("ZipSend", false);
			Assert.Equal(SendSetting.ZIPSEND_LIMIT, QuavoTorRegistry.ZipSend.SendSetting);
			Assert.Equal(5, QuavoTorRegistry.ZipSend.MimimumSize);
			QuavoTorRegistry.ZipSend.SendSetting = SendSetting.ZIPSEND_NEVER;
			QuavoTorRegistry.ZipSend.MimimumSize = 0;
			Assert.Equal(SendSetting.ZIPSEND_NEVER, QuavoTorRegistry.ZipSend.SendSetting);
			Assert.Equal(0, QuavoTorRegistry.ZipSend.MimimumSize);

			// Update is not reset beforehand, so only the values written here are checked.
			QuavoTorRegistry.Update.Period = UpdatePeriod.WEEK;
			QuavoTorRegistry.Update.AutoMode = false;
			Assert.Equal(UpdatePeriod.WEEK, QuavoTorRegistry.Update.Period);
			Assert.False(QuavoTorRegistry.Update.AutoMode);

			// ZipFiles keeps zip extensions, which AltExt refuses.
			QuavoTorRegistry.DefaultExt.ZipFiles = ".ZIPX";
			// The raw value shows ".ZIPX" stored without its dot and with its case kept.
			using (var key = Registry.CurrentUser.OpenSubKey(Root + @"Common\DefaultExt"))
				Assert.Equal("ZIPX", key.GetValue("ZipFiles"));
		}

		[Fact]
		public void InstalledUILanguageComesFromAnLcid()
		{
			var path = FreshLocation();
			Assert.Null(QuavoTorRegistry.Language.InstalledUILanguage);
			// 1031 is the LCID of de-DE. A non-numeric string such as "German" makes the getter
			// return null rather than throw.
			using (var key = Registry.LocalMachine.CreateSubKey(path + @"\Langs"))
				key.SetValue("InstalledUILangID", "1031");
			Assert.Equal(CultureInfo.GetCultureInfo("de-DE"), QuavoTorRegistry.Language.InstalledUILanguage);
			using (var key = Registry.LocalMachine.CreateSubKey(path + @"\Langs"))
				key.SetValue("InstalledUILangID", "German");
			Assert.Null(QuavoTorRegistry.Language.InstalledUILanguage);
		}

		/// <summary>
		/// Each row gives an input, the ReadExtension result and the WriteExtension result. Spaces
		/// and the text up to the dot are dropped. An empty result, a null input, zip extensions in
		/// any case and a name containing a slash all read as null and write as an empty string.
		/// </summary>
		[Theory]
		[InlineData(" .txt ", ".txt", "txt")]
		[InlineData("a.b", ".b", "b")]
		[InlineData(".", null, "")]
		[InlineData(null, null, "")]
		[InlineData("ZIP", null, "")]
		[InlineData(".zipx", null, "")]
		[InlineData("t/t", null, "")]
		public void ExtensionsAreReadAndWrittenByTheSameRules(string ext, string read, string written)
		{
			Assert.Equal(read, QuavoTorRegistry.ReadExtension(ext));
			Assert.Equal(written, QuavoTorRegistry.WriteExtension(ext));
		}

		[Fact]
		public void ZipExtensionsPassWhenNotFiltered()
		{
			// Passing false as the second argument turns off the zip-extension filter, and the
			// input's case is kept.
			Assert.Equal(".Zip", QuavoTorRegistry.ReadExtension("Zip", false));
			Assert.Equal("zipx", QuavoTorRegistry.WriteExtension(".zipx", false));
		}
	}
}
