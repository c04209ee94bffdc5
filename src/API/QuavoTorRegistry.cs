/*
 * Reads and writes product settings as registry values under a shared vendor root, split between
 * per-user keys and machine-wide keys. SetRegistryLocation builds the settings, policy and
 * language paths from its argument, and those static strings stay null until it runs. Most
 * properties go through GetRegistryValue and SetRegistryValue, turning booleans into "1"/"0",
 * enums into numeric strings and extensions into a dot-less form. Nested classes group policy,
 * zip-send, update, default-extension and language values, and a few members call Advapi32
 * directly so they can pick the 64-bit or 32-bit registry view.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace MiraTia.API
{
	public static class QuavoTorRegistry
	{
		private const string PRE_ROOT_PATH = @"Software\BeldeTo Computing\";
		private const string QUAVOTOR_DIRECTORIES_PATH = PRE_ROOT_PATH + @"QuavoTor\directories";
		// Registry tree elements
		static string COURIER_PATH;
		static string LANGUAGE_PATH;
		static string COURIER_POLICY_PATH;

		public static void SetRegistryLocation(string registryLoc)
		{
			// Example: registryLoc "Courier" gives a settings key "<root>Courier", with "\Langs"
			// and "\Policies" subkeys for the language and policy readers.
			COURIER_PATH = PRE_ROOT_PATH + registryLoc;
			LANGUAGE_PATH = PRE_ROOT_PATH + registryLoc + @"\Langs";
			COURIER_POLICY_PATH = PRE_ROOT_PATH + registryLoc + @"\Policies";
		}

		// Courier\Settings path members
		// Since these are integral parts of the product, not bothering with exceptions
		public static Compression CompressionMethod
		{
			// BEST is stored as "-1" and every other value as "8"; reading maps only "-1" back to
			// BEST, so a missing value reads as DEFLATE.
			set { SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "CompressionMethod", CompressionMethodToString(value)); }
			get { return StringToCompressionMethod(GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "CompressionMethod")); }
		}

		public static Encryption EncryptionMethod
		{
			// Round-trips through the "1"/"2"/"4" codes below; a missing or unknown value reads as
			// CRYPT_NONE.
			set { SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "EncryptionMethod", EncryptionMethodToString(value)); }
			get { return StringToEncryptionMethod(GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "EncryptionMethod")); }
		}
		
		public static string DefaultZipName
		{
			set
			{
				// A name that fails validation is dropped without error, leaving the stored value
				// unchanged.
				if (Misc.ValidateFilespec(value, ValidateFileFlag.VFNF_NO_PATH) == ValidateFileResult.VFN_OK)
					SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "DefaultZipName", value);
			}

			get
			{
				string defaultZipName = GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "DefaultZipName");
				// The stored value is validated again on read, so one edited by hand into an
				// invalid name comes back as null.
				if (Misc.ValidateFilespec(defaultZipName, ValidateFileFlag.VFNF_NO_PATH) == ValidateFileResult.VFN_OK)
					return defaultZipName;
				else
					return null;
			}
		}
		
		public static bool SingleAttachFileName
		{
			set { SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "SingleAttachFileName", value ? "1" : "0"); }
			// The test is != "0", so a missing value reads as true; SingleAttachConversion below
			// tests == "1" and defaults to false.
			get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "SingleAttachFileName") != "0"; }
		}

		public static bool SingleAttachConversion
		{
			set { SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "SingleAttachConversion", (value ? "1" : "0")); }
			get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "SingleAttachConversion") == "1"; }
		}

		public static bool NameFromDate
		{
			set { SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "NameFromDate", (value ? "1" : "0")); }
			// Defaults to true when absent, because only an explicit "0" turns it off.
			get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "NameFromDate") != "0"; }
		}

		public static bool UseAltExt
		{
			set { SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "UseAltExt", (value ? "1" : "0")); }
			get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "UseAltExt") == "1"; }
		}

		public static string AltExt
		{
			// Stored without its dot and read back with one; "zip" and "zipx" are rejected both
			// ways, so setting ".ZIP" stores an empty string, which reads back as null.
			set { SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "AltExt", WriteExtension(value)); }
			get { return ReadExtension(GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "AltExt")); }
		}

		public static string ExcludedExt
		{
			set { SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "ExcludedExt", value); }
			// Stored and returned verbatim, with no extension normalization.
			get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "ExcludedExt"); }
		}

		/// <summary>
		/// Minimum file size to attach.  Given in KB
		/// </summary>
		/// <value>Size in KB</value>
		public static int MinimumSize
		{
			set
			{
				// Values outside 0..32766 are ignored, so the previous setting stays.
				if (value >= 0 && value <= 32766)
					SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "MinimumSize", value.ToString());
			}

			get
			{
				try
				{
					// A missing value makes int.Parse throw on null and text makes it throw a
					// format error; both are caught and give 0, as does a parsed value such as
					// 40000 that is out of range.
					int size = int.Parse(GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "MinimumSize"));
					if (size >= 0 && size <= 32766)
						return size;
				}
				catch
				{
				}

				return 0;
			}
		}

		/// <summary>
		/// Read only.  Governs all of AutoZip section in policy settings.  Returns true if AutoZip not explicitly disabled.
		/// </summary>
		public static bool AutoZip
		{
			// Read from the "SendItem" value; only an explicit "0" disables it.
			get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "SendItem") != "0"; }
		}

		public static bool AutoEncrypt
		{
			get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "AutoEncrypt") == "1"; }
			set { SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "AutoEncrypt", value ? "1" : "0"); }
		}

		public static bool AutoResizeImage
		{
			get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "AutoResizeImages") == "1"; }
			set { SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "AutoResizeImages", value ? "1" : "0"); }
		}

		public static bool AutoWatermark
		{
			get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "AutoWatermark") == "1"; }
			set { SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "AutoWatermark", value ? "1" : "0"); }
		}

		public static bool AutoConvertToPDF
		{
			get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "AutoConvertPDF") == "1"; }
			set { SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "AutoConvertPDF", value ? "1" : "0"); }
		}

        public static string ZipTemp
        {
            // Uses a fixed directories key, so it works even before SetRegistryLocation runs.
            get { return GetRegistryValue(Registry.CurrentUser, QUAVOTOR_DIRECTORIES_PATH, "ZipTemp"); }
        }

        public static bool IncludeIRMCheck
        {
            get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "IncludeIRMCheck") == "1"; }
        }
		#region MiraTia Members

		#region Courier specific members

        public static bool ShowALF
        {
            // Backed by the "ShowOversizedAttachmentDialog" value and true unless it is "0".
            get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "ShowOversizedAttachmentDialog") != "0"; }
            set { SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "ShowOversizedAttachmentDialog", value ? "1" : "0"); }
        }

        public static int InstallTime
        {
            get
            {
                int instTime;
                using (var hkey = Registry.LocalMachine.OpenSubKey(COURIER_PATH))
                {
                    // Options1 is read from the machine-wide key and must be a DWORD; a string or
                    // any other type fails the int? cast, and that, like a missing key, yields 0.
                    var opt = hkey != null ? hkey.GetValue("Options1") as int? : null;
                    instTime = opt ?? 0;
                }
                return instTime;
            }
        }

		public static bool SupportedQuavoTorInstallation
		{
			get { return CheckQuavoTorInstallation(); }
		}
        #endregion Courier specific members

		private static bool CheckQuavoTorInstallation()
		{
			uint minQuavoTor, maxQuavoTor;
			Misc.GetWZVerRangeForExpress(out minQuavoTor, out maxQuavoTor);
			uint minor;
			// The minor version is fetched but plays no part in the check; the range test is
			// inclusive at both ends.
			var ver = Misc.GetQuavoTorVersionInfo(out minor);
			if (ver < minQuavoTor || ver > maxQuavoTor)
				return false;
			return true;
		}
		#endregion

		#region Support Methods
		#region Enum <-> REG_SZ Conversions
		private static Compression StringToCompressionMethod(string method)
		{
			if (method == "-1")
				return Compression.BEST;
			return Compression.DEFLATE;
		}
		private static string CompressionMethodToString(Compression method)
		{
			if (method == Compression.BEST)
				return "-1";
			return "8";
		}

		/// <summary>
		/// Code "3" and any other unlisted string fall through to CRYPT_NONE.
		/// </summary>
		private static Encryption StringToEncryptionMethod(string method)
		{
			if (method == "1")
				return Encryption.CRYPT_CLASSIC;
			if (method == "2")
				return Encryption.CRYPT_AES128;
			if (method == "4")
				return Encryption.CRYPT_AES256;
			return Encryption.CRYPT_NONE;
		}
		private static string EncryptionMethodToString(Encryption method)
		{
			switch (method)
			{
				case Encryption.CRYPT_CLASSIC:
					return "1";
				case Encryption.CRYPT_AES128:
					return "2";
				case Encryption.CRYPT_AES256:
					return "4";
				default:
					return "0";
			}
		}

		/// <summary>
		/// A missing value or any string other than "0" and "1" reads as ZIPSEND_LIMIT, which is
		/// written back as "2".
		/// </summary>
		private static SendSetting StringToSendSetting(string setting)
		{
			if (setting == "0")
				return SendSetting.ZIPSEND_NEVER;
			if (setting == "1")
				return SendSetting.ZIPSEND_ALWAYS;
			return SendSetting.ZIPSEND_LIMIT;
		}
		private static string SendSettingToString(SendSetting setting)
		{
			switch (setting)
			{
				case SendSetting.ZIPSEND_NEVER:
					return "0";
				case SendSetting.ZIPSEND_ALWAYS:
					return "1";
				default:
					return "2";
			}
		}
		#endregion

		/// <summary>
		/// Returns null when the key or value is missing, or when the value is not a string (e.g. a
		/// DWORD), so the boolean getters' "1"/"0" comparisons treat those cases as neither.
		/// </summary>
		private static string GetRegistryValue(RegistryKey root, string path, string name)
		{
			using (var hkey = root.OpenSubKey(path))
			{
				if (hkey != null)
					return hkey.GetValue(name) as string;
				return null;
			}
		}

		private static void SetRegistryValue(RegistryKey root, string path, string name, string value)
		{
			// CreateSubKey opens the key for writing and creates any missing part of the path;
			// passing a string makes SetValue store REG_SZ.
			using (var hkey = root.CreateSubKey(path))
			{
				hkey.SetValue(name, value);
			}
		}
		#endregion

		#region File Extension methods
		// ReadExtension returns the extension with its preceding '.'; WriteExtension returns it without.
		public static string ReadExtension(string ext, bool filterZip = true)
		{
			// Example: " Tar " trims to "Tar", becomes ".Tar" and is returned as ".Tar" with case
			// kept; "a.b" yields ".b"; ".zip" yields ".zip" and is then filtered to null.
			if ((ext == null) || (ext.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0))
				return null;
			// The added dot lets a bare "txt" parse as an extension, while input already starting
			// with a dot just ends up with two, and GetExtension still returns the last one.
			ext = Path.GetExtension('.' + ext.Trim());
			if (ext.Length == 0)
				return null;
			string testExt = ext.ToLower();
			if (filterZip)
			{
				if (testExt == ".zip" || testExt == ".zipx")
					return null;
			}

			return ext;
		}

		/// <summary>
		/// Mirrors ReadExtension but returns string.Empty instead of null, so writing a rejected or
		/// null extension stores an empty value.
		/// </summary>
		public static string WriteExtension(string ext, bool filterZip = true)
		{
			// Allow setting of the 'none' ext by passing null
			if ((ext == null) || (ext.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0))
				return string.Empty;
			ext = Path.GetExtension('.' + ext.Trim());
			if (ext.Length == 0)
				return string.Empty;
			string testExt = ext.ToLower();
			if (filterZip)
			{
				if (testExt == ".zip" || testExt == ".zipx")
					return string.Empty;
			}
			// Drops the leading dot: "7z" becomes ".7z" and is stored as "7z".
			return ext.Substring(1);
		}
		#endregion

		#region Can't use .Net Registry API.  
        /// <summary>
        /// Checks for the 'WZCC' registry key as evidence of installation
        /// </summary>
        /// <value><c>true</c> if installed; otherwise, <c>false</c>.</value>
	    public static bool IsExpressForOutlookEnabled
        {
			get
			{
		        // Only the key's existence under HKEY_LOCAL_MACHINE in the 64-bit view is checked;
		        // its contents are not read.
		        return	CheckRegistrykey64(PRE_ROOT_PATH + "QuavoTor Express for Outlook");
			}
		}

		/// <summary>
		/// interface to native methods for checking registry existence
		/// </summary>
		static class NativeMethods
		{
			/// <summary>
			/// The predefined key handle exceeds int.MaxValue, so the cast needs unchecked.
			/// </summary>
			public static readonly IntPtr HKEY_LOCAL_MACHINE = new IntPtr(unchecked((int)0x80000002));

			[DllImport("Advapi32.dll", CharSet = CharSet.Unicode)]
			internal static extern Int32 RegOpenKeyEx(IntPtr hKey, string lpSubKey, Int32 dwOptions, Int32 samDesired,
												  out IntPtr phkResult);

			[DllImport("Advapi32.dll")]
			internal static extern Int32 RegCloseKey(IntPtr hKey);

			[DllImport("Advapi32.dll", CharSet = CharSet.Unicode)]
	        internal static extern Int32 RegQueryValueEx(IntPtr hKey, string lpValueName, Int32 lpReserved,
	                                                     out Int32 lpType, StringBuilder lpData, ref Int32 lpcbData);

		}

		static bool CheckRegistrykey64(string path)
		{
			// KEY_WOW64_64KEY makes a 32-bit process open the 64-bit view instead of the
			// redirected one.
			const Int32 wow64 = 0x00000100; // 64 bit registry

			// KEY_READ access.
			const Int32 readmask = 0x20019;
			const Int32 accessmask = readmask | wow64;

			IntPtr hkey;
			bool res = false;

			// Zero means ERROR_SUCCESS; the handle is closed at once because only existence
			// matters.
			if (NativeMethods.RegOpenKeyEx(NativeMethods.HKEY_LOCAL_MACHINE, path, 0, accessmask, out hkey) == 0)
			{
				NativeMethods.RegCloseKey(hkey);
				res = true;
			}
			return res;
		}

		static string QueryStringValue(IntPtr regKey, string valueName)
		{
			// All entries in our registry must be under 512 UTF-16 chars
			const int maxChars = 512;
			var sb = new StringBuilder(maxChars);
			// lpcbData counts bytes, so 512 UTF-16 chars need 1024 bytes.
			int cb = maxChars * 2; // Byte count is twice the char count
			int type;
			// Type 1 is REG_SZ; a failed query, including one whose value exceeds the buffer, or
			// any other type returns string.Empty.
			if (NativeMethods.RegQueryValueEx(regKey, valueName, 0, out type, sb, ref cb) == 0 && type == 1)
			{
				return sb.ToString();
			}
			else
				return string.Empty;
		}
		#endregion

		#region Policy Classes
		/// <summary>
		/// Machine-wide policy values, read only.
		/// </summary>
		public static class Policy
		{
			// Registry policy values when the GPO is enabled
			private const string QUAVOTOR_POLICY_PATH = PRE_ROOT_PATH + @"QuavoTor\Policies";

			public static bool AlwaysZipAttachments
			{
				// Uses COURIER_POLICY_PATH, which depends on SetRegistryLocation, while
				// AlwaysEncrypt uses the fixed policy path.
				get { return GetRegistryValue(Registry.LocalMachine, COURIER_POLICY_PATH, "AlwaysZipAttachments") == "1"; }
			}
			// Implementation for Outlook encryption policy
			public static bool AlwaysEncrypt
			{
				get
				{
					bool policySet = false;
					const int wow64 = 0x00000100; // 64 bit registry
					const int wow32 = 0x00000200; // 32 bit registry

					const int readmask = 0x20019;
					const int accessmask = readmask | wow64;

					// Check 64 bit registry policy
					IntPtr hkey;

					// Both the 64-bit and 32-bit views are checked and the results OR'd, so "1" in
					// either view turns the policy on; a view that fails to open adds nothing.
					if (NativeMethods.RegOpenKeyEx(NativeMethods.HKEY_LOCAL_MACHINE, QUAVOTOR_POLICY_PATH, 0, accessmask, out hkey) == 0)
					{
						policySet |= QueryStringValue(hkey, "AlwaysEncrypt") == "1";
						NativeMethods.RegCloseKey(hkey);
					}

					// Check 32 bit registry policy
					if (NativeMethods.RegOpenKeyEx(NativeMethods.HKEY_LOCAL_MACHINE, QUAVOTOR_POLICY_PATH, 0, readmask | wow32, out hkey) == 0)
					{
						policySet |= QueryStringValue(hkey, "AlwaysEncrypt") == "1";
						NativeMethods.RegCloseKey(hkey);
					}
					
					return policySet;
				}
			}
			// Read-only
			public static bool NoEncryption
			{
				get
				{
                    // Also true when the allowed encryption methods come back as CRYPT_NONE, even
                    // with no policy value set.
                    return GetRegistryValue(Registry.LocalMachine, COURIER_POLICY_PATH, "NoEncryption") == "1" || Misc.AllowedEncryptMethods() == Encryption.CRYPT_NONE;
				}
			}

            public static bool NoUpdateChecking
            {
                get
                {
                    return GetRegistryValue(Registry.LocalMachine, COURIER_POLICY_PATH, "NoUpdateChecking") == "1";
                }
            }
		}
		#endregion
		

		#region ZipSend Classes
		/// <summary>
		/// Uses a shared Common key that does not depend on SetRegistryLocation.
		/// </summary>
		public static class ZipSend
		{
			private const string COMMON_ZIPSEND_PATH = PRE_ROOT_PATH + @"Common\ZipSend";

			/// <summary>
			/// High level setting for zip send functionality.
			/// </summary>
			public static SendSetting SendSetting
			{
				get { return StringToSendSetting(GetRegistryValue(Registry.CurrentUser, COMMON_ZIPSEND_PATH, "SendSetting")); }
				set { SetRegistryValue(Registry.CurrentUser, COMMON_ZIPSEND_PATH, "SendSetting", SendSettingToString(value)); }
			}

			public static int MimimumSize
			{
				get
				{
					try
					{
						// A missing, unparsable or negative value falls back to 5; the setter
						// ignores negative input.
						int size = int.Parse(GetRegistryValue(Registry.CurrentUser, COMMON_ZIPSEND_PATH, "MinimumSize"));
						if (size >= 0)
							return size;
						return 5;
					}
					catch (Exception)
					{
						return 5;
					}
				}
				set
				{
					if (value >= 0)
						SetRegistryValue(Registry.CurrentUser, COMMON_ZIPSEND_PATH, "MinimumSize", value.ToString());
				}
			}
		}
		#endregion

		#region Update Class
		public static class Update
		{
			private const string COURIER_UPDATE_PATH = PRE_ROOT_PATH + @"QuavoTor Courier\UpdateCheck";

            public static bool AutoMode
            {
                get { return GetRegistryValue(Registry.CurrentUser, COURIER_UPDATE_PATH, "AutoMode") != "0"; }
                set { SetRegistryValue(Registry.CurrentUser, COURIER_UPDATE_PATH, "AutoMode", value ? "1" : "0"); }
            }
            public static UpdatePeriod Period
            {
                // Only "7" means WEEK; a missing or other value reads as DAY, and DAY is written
                // as "1".
                get { return GetRegistryValue(Registry.CurrentUser, COURIER_UPDATE_PATH, "Period") == "7" ? UpdatePeriod.WEEK : UpdatePeriod.DAY; }
                set { SetRegistryValue(Registry.CurrentUser, COURIER_UPDATE_PATH, "Period", value == UpdatePeriod.WEEK ? "7" : "1"); }
            }
		}
		#endregion

		#region Common Defaults Class
		public static class DefaultExt
		{
			private const string COMMON_DEFAULTEXT_PATH = PRE_ROOT_PATH + @"Common\DefaultExt";
			// Write-only extension values

			public static string ZipFiles
			{
				// filterZip is false here, so ".zip" is accepted and stored as "zip".
				set { SetRegistryValue(Registry.CurrentUser, COMMON_DEFAULTEXT_PATH, "ZipFiles", WriteExtension(value, false)); }
			}
		}
		#endregion

		// Language shim class.
		public static class Language
		{
			public static CultureInfo InstalledUILanguage
			{
				get
				{
					try
					{
						// The value is parsed as a decimal locale ID; a missing value, bad number
						// or unknown culture throws and is caught, giving null.
						return CultureInfo.GetCultureInfo(int.Parse(GetRegistryValue(Registry.LocalMachine, LANGUAGE_PATH, "InstalledUILangID")));
					}
					catch
					{}
					return null;
				}
			}
		}
	}
}
