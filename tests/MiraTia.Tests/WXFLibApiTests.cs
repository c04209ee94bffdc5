/*
 * Tests of the cloud and conversion API. Each test gets a fresh cloud folder under the temp path
 * through WXF_CLOUD_ROOT, set before Init and removed after Deinit, so accounts, files and
 * defaults do not carry over between tests. Providers are found by resetting the enumeration,
 * collecting handles until IntPtr.Zero, and matching GetName. Covered are provider listing, login
 * state, share links, conversion data lifetime, transform runs, provider targets, icons and the
 * save dialog's conversion flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MiraTia.API;
using Xunit;

namespace MiraTia.Tests
{
	/// <summary>Each test runs between WXFLibApi.Init and Deinit, with the clouds in a folder of its own.</summary>
	public class WXFLibApiTests : IDisposable
	{
		private readonly string cloudRoot = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

		public WXFLibApiTests()
		{
			// The variable is set before Init, which is the order these tests rely on for the
			// folder to apply.
			Environment.SetEnvironmentVariable("WXF_CLOUD_ROOT", cloudRoot);
			WXFLibApi.Init("MiraTia Tests");
		}

		public void Dispose()
		{
			WXFLibApi.Deinit();
			// The folder may never have been created, hence the existence check before the
			// recursive delete.
			if (Directory.Exists(cloudRoot)) Directory.Delete(cloudRoot, true);
		}

		private static List<IntPtr> StorageProviders()
		{
			var providers = new List<IntPtr>();
			// The enumeration is reset first so every listing starts from the first provider.
			// IntPtr.Zero marks the end.
			WXFLibApi.EnumProvidersReset();
			for (var p = WXFLibApi.EnumStorageProviders(); p != IntPtr.Zero; p = WXFLibApi.EnumStorageProviders())
				providers.Add(p);
			return providers;
		}

		private static IntPtr StorageProvider(string name)
		{
			// When no provider has that name, Find returns IntPtr.Zero, the default value of
			// IntPtr.
			return StorageProviders().Find(p => WXFLibApi.GetName(p) == name);
		}

		[Fact]
		public void StorageProvidersAreEnumeratedAndTheDefaultCloudIsKept()
		{
			var providers = StorageProviders();
			// Fifteen storage providers are expected in a fixed order, with Dropbox first and
			// SharePoint last.
			Assert.Equal(15, providers.Count);
			Assert.Equal("Dropbox", WXFLibApi.GetName(providers[0]));
			Assert.Equal("SharePoint", WXFLibApi.GetName(providers[14]));
			Assert.Contains("Dropbox", WXFLibApi.GetShortDescription(providers[0], ElviNixProviderCaps.SPC_STORAGE));
			Assert.Equal(WzCloudProviderCapsEx.CAPEX_CLOUD_SELECTABLE_BY_USER | WzCloudProviderCapsEx.CAPEX_CLOUD_GET_AVAILABLE_STORAGE,
				WXFLibApi.GetCapabilitiesEx(providers[0]));

			// A fresh cloud root has no default cloud. Setting the default takes a provider
			// handle, but reading it back gives the provider's name.
			Assert.Null(WXFLibApi.GetDefaultCloud());
			Assert.True(WXFLibApi.SetDefaultCloud(StorageProvider("Box")));
			Assert.Equal("Box", WXFLibApi.GetDefaultCloud());
		}

		[Fact]
		public void LoginAuthorizesTheProfileUntilLogout()
		{
			var dropbox = StorageProvider("Dropbox");
			ulong free, total;
			// Before login, disk space is unavailable, and an empty profile name cannot log in.
			Assert.False(WXFLibApi.GetCloudDiskSpace(dropbox, out free, out total));
			Assert.False(WXFLibApi.Login(dropbox, "", IntPtr.Zero));

			Assert.True(WXFLibApi.Login(dropbox, "alice", IntPtr.Zero));
			Assert.True(WXFLibApi.IsAuthorized(dropbox, "alice", IntPtr.Zero));
			// Authorization is per profile, so alice's login does not authorize bob.
			Assert.False(WXFLibApi.IsAuthorized(dropbox, "bob", IntPtr.Zero));
			Assert.True(WXFLibApi.GetCloudDiskSpace(dropbox, out free, out total));
			// Free space lies between 1 and the total, and the upload limit is also at most the
			// total.
			Assert.InRange(free, 1UL, total);
			Assert.InRange(WXFLibApi.GetMaxUploadFileSize(dropbox), 1UL, total);

			Assert.True(WXFLibApi.Logout(dropbox, "alice", IntPtr.Zero));
			Assert.False(WXFLibApi.IsAuthorized(dropbox, "alice", IntPtr.Zero));
			// A second logout of the same profile fails because it is no longer logged in.
			Assert.False(WXFLibApi.Logout(dropbox, "alice", IntPtr.Zero));
		}

		[Fact]
		public void GetShareLinkLinksEachFileInTheCloudFolder()
		{
			var box = StorageProvider("Box");
			Assert.True(WXFLibApi.Login(box, "alice", IntPtr.Zero));
			var provider = box;
			// The Box folder is still empty, so there is nothing to link and the result is null.
			// Because provider is passed by ref, it is set again before the second call.
			Assert.Null(WXFLibApi.GetShareLink(ref provider, IntPtr.Zero));

			var folder = Path.Combine(cloudRoot, "Box");
			File.WriteAllText(Path.Combine(folder, "b.txt"), "b");
			File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
			provider = box;
			var links = WXFLibApi.GetShareLink(ref provider, IntPtr.Zero);
			Assert.Equal(new[] { "file://" + folder + "/a.txt", "file://" + folder + "/b.txt" }, links);
			Assert.Equal(box, provider);
		}

		[Fact]
		public void ConversionOptionsAreSetAndKept()
		{
			const ElviNixProviderIDs pdf = ElviNixProviderIDs.SPID_DOC2PDF_TRANSFORM;
			var data = WXFLibApi.CreateTempConversionData(pdf);
			try
			{
				// Fresh conversion data starts unset, and showing the private config dialog marks
				// it as set.
				Assert.False(WXFLibApi.IsConversionSetEx(pdf, data));
				WXFLibApi.ShowPrivateConversionConfig(pdf, IntPtr.Zero, data);
				Assert.True(WXFLibApi.IsConversionSetEx(pdf, data));

				var provider = StorageProvider("Dropbox");
				WXFLibApi.SetXMLConfigurationEx(provider, "<options dpi=\"300\"/>", data);
				var xml = new StringBuilder(256);
				// size goes in as the buffer capacity and comes back as the length of the stored
				// XML, 20 characters here.
				int size = xml.Capacity;
				WXFLibApi.GetXMLConfigurationEx(provider, xml, data, ref size);
				Assert.Equal("<options dpi=\"300\"/>", xml.ToString());
				Assert.Equal(20, size);

				Assert.True(WXFLibApi.RegisterPrivateOptionsData(pdf, data));
				Assert.True(WXFLibApi.UnRegisterPrivateOptionsData(pdf));
				// A second unregister fails because nothing is registered any more.
				Assert.False(WXFLibApi.UnRegisterPrivateOptionsData(pdf));
			}
			finally
			{
				// The temp data is deleted in finally, so a failed assertion does not leave it
				// behind.
				WXFLibApi.DeleteTempConversionData(pdf, data);
			}

			Assert.True(WXFLibApi.IsSupportProvider(pdf, ElviNixProviderCaps.SPC_TRANSFORM));
			Assert.False(WXFLibApi.IsSupportProvider(ElviNixProviderIDs.SPID_CLOUD_DROPBOX, ElviNixProviderCaps.SPC_TRANSFORM));
			// Only a transform provider supports SPC_TRANSFORM, and a cloud provider gets no
			// conversion data, which shows as IntPtr.Zero.
			Assert.Equal(IntPtr.Zero, WXFLibApi.CreateTempConversionData(ElviNixProviderIDs.SPID_CLOUD_DROPBOX));
		}

		[Fact]
		public void ExecuteTransformsStopsWhenCancelled()
		{
			Assert.True(WXFLibApi.SelectProviders(WzSetSelectedOptions.SSO_ADD_SELECTION, ElviNixProviderIDs.SPID_DOC2PDF_TRANSFORM));
			Assert.True(WXFLibApi.SelectProviders(WzSetSelectedOptions.SSO_ADD_SELECTION, ElviNixProviderIDs.SPID_WATERMARK_TRANSFORM));
			// Only the two transforms can be selected; the cloud provider is refused.
			Assert.False(WXFLibApi.SelectProviders(WzSetSelectedOptions.SSO_ADD_SELECTION, ElviNixProviderIDs.SPID_CLOUD_DROPBOX));

			int asked = 0;
			// With the first argument false and a callback returning false, the run succeeds and
			// the callback is asked once for each of the two selected transforms.
			Assert.True(WXFLibApi.ExecuteTransforms(false, IntPtr.Zero, null, 1, context => { asked++; return false; }, IntPtr.Zero));
			Assert.Equal(2, asked);
			// With the first argument true and a callback returning true, the run reports failure.
			Assert.False(WXFLibApi.ExecuteTransforms(true, IntPtr.Zero, null, 1, context => true, IntPtr.Zero));
			// The selections were reset, so nothing asks any more.
			Assert.True(WXFLibApi.ExecuteTransforms(false, IntPtr.Zero, null, 1, context => true, IntPtr.Zero));
		}

		[Fact]
		public void ProviderTargetIsKeptAndUnknownAccountsAreLocked()
		{
			Assert.Null(WXFLibApi.GetProviderTarget());
			WXFLibApi.SetProviderTarget("Dropbox");
			Assert.Equal("Dropbox", WXFLibApi.GetProviderTarget());
			// A known provider name is not locked, while an unknown one is reported as locked.
			Assert.False(WXFLibApi.ProviderAccountLocked("Dropbox", 0));
			Assert.True(WXFLibApi.ProviderAccountLocked("Nowhere", 0));
		}

		[Fact]
		public void GetCloudImageGivesTheProviderIcon()
		{
			// The image is disposed after its size is checked against 32 by 32.
			using (var image = WXFLibApi.GetCloudImage(StorageProvider("Dropbox")))
				Assert.Equal(new System.Drawing.Size(32, 32), image.Size);
		}

		[Fact]
		public void SaveZipDialogKeepsTheConversionBitThroughTheManager()
		{
			string folder = cloudRoot, file = "report.zip", password;
			var compression = Compression.DEFLATE;
			var encryption = Encryption.CRYPT_NONE;
			var conversion = ConversionFlag.CONVERT_TO_PDF_SELECTED | ConversionFlag.WATERMARK_PDF_DISABLED;
			// The conversion flags passed in come back unchanged after going through the dialog
			// and the cloud manager.
			Assert.True(SaveZipDialog.Show(IntPtr.Zero, ref folder, ref file, out password, ref compression, ref encryption, ref conversion));
			Assert.Equal(ConversionFlag.CONVERT_TO_PDF_SELECTED | ConversionFlag.WATERMARK_PDF_DISABLED, conversion);
		}
	}
}
