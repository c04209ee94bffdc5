using System.Globalization;
using System.Threading;

namespace MiraTia.Utils
{
	/// <summary>
	/// Scope object: it switches the current thread's UI culture to Culture and restores it on
	/// Dispose. It does nothing when Culture is null.
	/// </summary>
	public sealed class UILanguage : System.IDisposable
	{
		private static CultureInfo cultureInfo;
		private CultureInfo oldCultureInfo;

		public static CultureInfo Culture
		{
			get
			{
				return cultureInfo;
			}
			set
			{
				cultureInfo = value;
				// Keeps Resource lookups on the same culture.
				Resource.Culture = value;
			}
		}

		public static string LanguageName
		{
			get
			{
				if (cultureInfo != null) return cultureInfo.Name;
                else return Thread.CurrentThread.CurrentUICulture.Name;
			}
		}

		public UILanguage()
		{
			if (cultureInfo != null)
			{
				oldCultureInfo = Thread.CurrentThread.CurrentUICulture;
				try
				{
					Thread.CurrentThread.CurrentUICulture = cultureInfo;
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// The finalizer runs on the finalizer thread, so it leaves every culture as it is; only
		/// Dispose on the creating thread restores the creator's.
		/// </summary>
		~UILanguage()
		{
			Dispose(false);
		}

		private void Dispose(bool disposing)
		{
			if (disposing && oldCultureInfo != null)
			{
				try
				{
					Thread.CurrentThread.CurrentUICulture = oldCultureInfo;
				}
				catch
				{
				}
				oldCultureInfo = null;
			}
		}

		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		#endregion
	}
}
