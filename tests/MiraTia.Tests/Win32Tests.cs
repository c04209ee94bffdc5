/*
 * Tests against the real registry and file system. They cover the policy and add-in keys under
 * LocalMachine, which are deleted in finally, a long existing path, the wiping of a secure temp
 * folder, and state changes of the progress bar on a shown form.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MiraTia.API;
using MiraTia.Utils;
using Microsoft.Win32;
using Xunit;

namespace MiraTia.Tests
{
	public class Win32Tests
	{
		[Fact]
		public void AlwaysEncryptPolicyAndExpressForOutlookFollowTheRegistry()
		{
			const string policies = @"Software\BeldeTo Computing\QuavoTor\Policies";
			const string express = @"Software\BeldeTo Computing\QuavoTor Express for Outlook";
			try
			{
				Assert.False(QuavoTorRegistry.Policy.AlwaysEncrypt);
				Assert.False(QuavoTorRegistry.IsExpressForOutlookEnabled);
				using (var key = Registry.LocalMachine.CreateSubKey(policies))
					key.SetValue("AlwaysEncrypt", "1");
				Registry.LocalMachine.CreateSubKey(express).Close();
				Assert.True(QuavoTorRegistry.Policy.AlwaysEncrypt);
				Assert.True(QuavoTorRegistry.IsExpressForOutlookEnabled);
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(@"Software\BeldeTo Computing\QuavoTor", false);
				Registry.LocalMachine.DeleteSubKeyTree(express, false);
			}
		}

		[Fact]
		public void GetShortPathNameReturnsALongExistingPath()
		{
			var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			var path = Path.Combine(root, new string('a', 200));
			// The last segment is sized so the path is 299 characters plus one separator, 300 in
			// all, which is past the classic 260-character limit.
			path = Path.Combine(path, new string('b', 299 - path.Length));
			Directory.CreateDirectory(path);
			try
			{
				Assert.Equal(300, path.Length);
				// For a long existing path, the helper returns the path unchanged.
				Assert.Equal(path, PathUtil.GetShortPathName(path));
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		[Fact]
		public void SecureTempDirectoryWipesItsFiles()
		{
			// Temp files present before the test are recorded, so any list file the wipe leaves
			// behind would show up as new.
			var outside = Path.GetTempFileName();
			var tempFiles = Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp");
			string folder;
			using (var temp = new TempDirectory(true))
			{
				folder = temp.Folder;
				var file = Path.Combine(folder, "secret.txt");
				File.WriteAllText(file, "secret");
				// A hard link outside the folder shows what the wipe wrote into the file.
				Process.Start("ln", "-f \"" + file + "\" \"" + outside + "\"").WaitForExit();
			}
			Assert.False(Directory.Exists(folder));
			// The six bytes of "secret" read as zeros through the hard link, which shows they were
			// overwritten before the folder was removed.
			Assert.Equal(new byte[6], File.ReadAllBytes(outside));
			// The list of names handed to the wiper goes with the folder.
			Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp").Except(tempFiles));
			File.Delete(outside);

			var kept = new TempDirectory(true);
			folder = kept.Folder;
			// Calling CancelDelete before Dispose leaves the folder in place, so the test removes
			// it itself.
			kept.CancelDelete();
			kept.Dispose();
			Assert.True(Directory.Exists(folder));
			Directory.Delete(folder);
		}

		[Fact]
		public void ProgressBarExChangesStateOnAShownForm()
		{
			using (var form = new Form())
			using (var bar = new ProgressBarEx())
			{
				form.Controls.Add(bar);
				form.Show();
				// State and Value are changed in turn, and DoEvents lets queued messages run
				// before the final values are checked.
				bar.State = ProgressBarEx.ProgressBarState.Error;
				bar.Value = 40;
				bar.State = ProgressBarEx.ProgressBarState.Pause;
				bar.Value = 60;
				bar.State = ProgressBarEx.ProgressBarState.Normal;
				Application.DoEvents();
				Assert.Equal(60, bar.Value);
				Assert.Equal(ProgressBarEx.ProgressBarState.Normal, bar.State);
			}
		}
	}
}
