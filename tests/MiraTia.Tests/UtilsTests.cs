/*
 * Tests for the path helpers, UI culture switching, resource lookup and HSL-to-colour conversion.
 * The PathUtil tests create real folders under the temp path and remove them. The UILanguage tests
 * set the static Culture and reset it to null in finally, because that setting is process-wide.
 * The finalizer test uses a worker thread and a forced collection to run the finalizer of an
 * abandoned scope.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using MiraTia.Utils;
using Xunit;

namespace MiraTia.Tests
{
	public class PathUtilTests
	{
		[Fact]
		public void MakeTempDirectoryTakesTheFirstFreeNumberedFolder()
		{
			var first = PathUtil.MakeTempDirectory();
			var second = PathUtil.MakeTempDirectory();
			try
			{
				Assert.True(Directory.Exists(first));
				// The name must be WZCO plus exactly four digits, and every lower number must
				// already exist as a file or folder, which proves the lowest free number was
				// taken. For example, WZCO0003 requires WZCO0000 through WZCO0002 to exist.
				var number = int.Parse(Regex.Match(Path.GetFileName(first), @"^WZCO(\d{4})$").Groups[1].Value);
				for (int i = 0; i < number; i++)
				{
					var taken = Path.Combine(Path.GetTempPath(), "WZCO" + i.ToString("D4"));
					Assert.True(File.Exists(taken) || Directory.Exists(taken));
				}
				Assert.NotEqual(first, second);
				Assert.True(Directory.Exists(second));
			}
			finally
			{
				Directory.Delete(first);
				Directory.Delete(second);
			}
		}

		[Fact]
		public void MakeTempGuidDirectoryAndDeleteDirectory()
		{
			var path = PathUtil.MakeTempGuidDirectory();
			// The folder name is a GUID in "N" format: 32 lowercase hex digits.
			Assert.Matches("^[0-9a-f]{32}$", Path.GetFileName(path));
			Directory.CreateDirectory(Path.Combine(path, "sub"));
			File.WriteAllText(Path.Combine(path, "sub", "f.txt"), "x");

			// The nested folder and file make this a recursive delete, not the removal of an empty
			// folder.
			PathUtil.DeleteDirectory(path);
			Assert.False(Directory.Exists(path));
		}
	}

	public class UILanguageTests
	{
		[Fact]
		public void SwitchesTheUICultureAndRestoresIt()
		{
			var old = Thread.CurrentThread.CurrentUICulture;
			var german = CultureInfo.GetCultureInfo("de-DE");
			try
			{
				UILanguage.Culture = german;
				// Setting UILanguage.Culture also sets Resource.Culture to the same instance,
				// which is checked by reference.
				Assert.Same(german, Resource.Culture);
				Assert.Equal("de-DE", UILanguage.LanguageName);
				using (new UILanguage())
				{
					Assert.Equal(german, Thread.CurrentThread.CurrentUICulture);
					// No German resources ship, so the neutral strings answer.
					Assert.Equal("QuavoTor Courier", Resource.APP_TITLE);
				}
				// Disposing the scope restores the UI culture the thread had before.
				Assert.Equal(old, Thread.CurrentThread.CurrentUICulture);
			}
			finally
			{
				UILanguage.Culture = null;
			}
			// Once Culture is reset to null, LanguageName falls back to the name of the thread's
			// UI culture.
			Assert.Equal(old.Name, UILanguage.LanguageName);
		}

		private class CultureProbe
		{
			/// <summary>
			/// This field is static so the finalizer can report the culture of the thread it runs
			/// on.
			/// </summary>
			public static CultureInfo Seen;
			~CultureProbe() { Seen = Thread.CurrentThread.CurrentUICulture; }
		}

		private static void MakeAndCollect(ThreadStart abandon)
		{
			// Made on a thread that then ends, so nothing on a stack keeps the object alive.
			var thread = new Thread(abandon);
			thread.Start();
			thread.Join();
			// Collect followed by WaitForPendingFinalizers makes the abandoned object's finalizer
			// run before this method returns.
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		[Fact]
		public void AnUndisposedScopeLeavesTheFinalizerThreadsCulture()
		{
			try
			{
				UILanguage.Culture = CultureInfo.GetCultureInfo("de-DE");
				MakeAndCollect(() =>
				{
					Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("fr-FR");
					new UILanguage();
				});
			}
			finally
			{
				UILanguage.Culture = null;
			}
			// The probe's finalizer runs on the finalizer thread. Its UI culture must not be
			// fr-FR, which shows that the abandoned scope's finalizer did not restore the creating
			// thread's culture there.
			MakeAndCollect(() => new CultureProbe());
			Assert.NotNull(CultureProbe.Seen);
			Assert.NotEqual("fr-FR", CultureProbe.Seen.Name);
		}

		[Fact]
		public void ResourceStringsResolve()
		{
			Assert.Equal("QuavoTor Courier", Resource.APP_TITLE);
			Assert.Equal("Cant create temp folder", Resource.CREATE_TEMP_FOLDER_FAIL);
			Assert.Equal("Are you sure you wish to cancel?", Resource.PROGRESSBAR_CANCEL);
			Assert.Equal("Complete", Resource.PROGRESSBAR_COMPLETE);
		}
	}

	public class FromAhslTests
	{
		[Fact]
		public void ZeroSaturationIsGrey()
		{
			// Saturation 0 gives grey at the brightness level, and the hue has no effect: 0.5 of
			// 255 comes out as 128 in each channel.
			Assert.Equal(Color.FromArgb(255, 128, 128, 128), ProgressBarEx.FromAhsl(255, 200, 0, 0.5f));
		}

		/// <summary>
		/// Full saturation at brightness 0.5 gives a pure colour every 60 degrees: 0 red, 60
		/// yellow, 120 green, 180 cyan, 240 blue and 300 magenta, with alpha passed through.
		/// </summary>
		[Theory]
		[InlineData(0f, 255, 0, 0)]
		[InlineData(60f, 255, 255, 0)]
		[InlineData(120f, 0, 255, 0)]
		[InlineData(180f, 0, 255, 255)]
		[InlineData(240f, 0, 0, 255)]
		[InlineData(300f, 255, 0, 255)]
		public void PrimaryHues(float hue, int r, int g, int b)
		{
			Assert.Equal(Color.FromArgb(200, r, g, b), ProgressBarEx.FromAhsl(200, hue, 1, 0.5f));
		}

		/// <summary>
		/// Each row breaks one bound: alpha above 255, hue above 360, saturation below 0 or
		/// brightness above 1. The exception's ParamName names the argument that broke it.
		/// </summary>
		[Theory]
		[InlineData(256, 0f, 0f, 0f, "alpha")]
		[InlineData(0, 360.5f, 0f, 0f, "hue")]
		[InlineData(0, 0f, -0.1f, 0f, "saturation")]
		[InlineData(0, 0f, 0f, 1.1f, "brightness")]
		public void OutOfRangeArgumentsThrow(int alpha, float hue, float saturation, float brightness, string name)
		{
			var e = Assert.Throws<ArgumentOutOfRangeException>(() => ProgressBarEx.FromAhsl(alpha, hue, saturation, brightness));
			Assert.Equal(name, e.ParamName);
		}
	}
}
