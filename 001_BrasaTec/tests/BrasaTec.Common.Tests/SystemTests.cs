/*
 * Exercises system-facing helpers: the node service status, the app-data copy of the server ini
 * and folder deletion, the server version read from bin/jade.exe, logging and tracing, the message
 * box in console and form modes, the locale table, and the Win32 BOOL. Several of these are static
 * or singletons, which is why settings changed here are restored in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using BrasaTec.Common.Debugging;
using BrasaTec.Common.FileIO;
using BrasaTec.Common.FileIO.JadeServer;
using BrasaTec.Common.Locales;
using BrasaTec.Common.MessageBox;
using BrasaTec.Common.Settings.BrasaTecAppData;
using BrasaTec.Common.Settings.JADE;
using BrasaTec.Common.Util;
using Xunit;

namespace BrasaTec.Common.Tests
{
	public class SystemTests
	{
		[Fact]
		public void TheNodeServiceReadsAsNotInstalledWhereThereIsNoServiceManager()
		{
			using var server = new ServerFolder();
			IniStatic.IniWriteValue("JadeServer", "NodeName", "Jade Prod-1", server.IniPath);

			var service = new JADEServiceStatus();

			// The service name is the node name reduced to letters and digits.
			Assert.Equal("JadeProd1", service.Name);
			// With no service manager to ask, the status falls back to not installed and Stopped.
			Assert.False(service.Installed);
			Assert.Equal(ServiceControllerStatus.Stopped, service.Status);
			Assert.False(service.StatusIsRunning);
		}

		[Fact]
		public void TheAppDataFolderTakesACopyOfTheJadeIni()
		{
			using var server = new ServerFolder();
			IniStatic.IniWriteValue("JadeServer", "NodeName", "Prod", server.IniPath);
			var appData = BrasaTecAppData.Instance;
			// The "64" suffix selects jade64.ini in the app folder.
			var copy = appData.GetAppJadeIniPath("64");
			try
			{
				Assert.Equal(Path.Combine(BrasaTecAppDataUtil.GetAppFolderPath, "jade64.ini"), copy);
				Assert.True(Directory.Exists(BrasaTecAppDataUtil.GetAppFolderPath));
				// True when a copy is made; with the force flag false an existing copy is left
				// alone and false comes back, with it true the copy is made again.
				Assert.True(appData.UpdateAppJadeIni(server.IniPath, false, "64"));
				Assert.Equal("Prod", IniStatic.IniReadValue("JadeServer", "NodeName", "", copy));
				Assert.False(appData.UpdateAppJadeIni(server.IniPath, false, "64")); // the copy is there already
				Assert.True(appData.UpdateAppJadeIni(server.IniPath, true, "64"));
				Assert.EndsWith(Path.Combine("BrasaTec", "UpdateServer"), UpdateBrasaTecAppData.Instance.GetAppFolderPath);
			}
			finally
			{
				File.Delete(copy);
			}
		}

		[Fact]
		public void AppDataFoldersAreDeletedOnlyAfterConfirmationAndFailuresAreReported()
		{
			var folders = new List<string> { "a", "b", "c" };
			var deleted = new List<string>();
			string failure = null;
			// Records every attempt and fails only for "b", so one failure can be checked.
			bool Delete(string folder) { deleted.Add(folder); return folder != "b"; }

			// An empty list or a declined confirmation returns false without deleting or reporting
			// anything.
			Assert.False(BrasaTecAppDataUtil.DeleteAppDataFolders(new string[0], _ => true, Delete, message => failure = message));
			Assert.False(BrasaTecAppDataUtil.DeleteAppDataFolders(folders, _ => false, Delete, message => failure = message));
			Assert.Empty(deleted);
			Assert.Null(failure);

			// The confirmation text names the folders, so accepting only when it contains c still
			// passes; all three are tried despite b failing, and only b is reported.
			Assert.False(BrasaTecAppDataUtil.DeleteAppDataFolders(folders, message => message.Contains("c"), Delete, message => failure = message));
			Assert.Equal(folders, deleted);
			Assert.Equal("Failed to delete folders:\r\nb", failure);
			Assert.True(BrasaTecAppDataUtil.DeleteAppDataFolders(new[] { "a" }, _ => true, Delete, _ => { }));
		}

		[Fact]
		public void TheServerVersionIsReadFromBinJadeExe()
		{
			using var server = new ServerFolder();
			// With no jade.exe the version reads as 0.
			Assert.Equal(0, VersionUtil.GetJadeVersionMajor);
			Assert.False(JadeVersionUtil.IsJade7PlusServer);

			server.UseJadeExe(ServerFolder.Version20Assembly);
			Assert.Equal("20.1.2.3", $"{VersionUtil.GetJadeVersionMajor}.{VersionUtil.GetJadeVersionMinor}.{VersionUtil.GetJadeVersionBuild}.{VersionUtil.GetJadeVersionPrivate}");
			Assert.True(VersionUtil.IsJade20Server && VersionUtil.IsJade7PlusServer);
			Assert.Equal(20, JadeVersionUtil.GetJadeVersionMajor);
			Assert.True(JadeVersionUtil.IsJade20PlusServer && !JadeVersionUtil.IsJade7Server);
		}

		[Fact]
		public void DebugHooksWriteTheLogTheTraceAndUnhandledThreadExceptions()
		{
			var hooks = DebugHooks.Instance;
			Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs"), hooks.LogsPath);
			hooks.SetupLogging();
			// Information passes the minimum level and is tagged [INF]; the Debug line falls below
			// it and is dropped.
			hooks.LogInformation("information {0}", null);
			hooks.LogDebug("below the minimum level");
			hooks.FinializeLogging();
			var log = File.ReadAllText(Path.Combine(hooks.LogsPath, "BrasaTec.NET.log"));
			Assert.Contains("[INF]", log);
			Assert.DoesNotContain("below the minimum level", log);

			var marker = Path.ChangeExtension(IoUtil.AssemblyPath, ".trace");
			// The .trace file beside the assembly is present while logging is set up and the trace
			// line is written, then removed.
			File.WriteAllText(marker, "");
			try
			{
				hooks.SetupLogDirectory();
				// The trace line carries a timestamp and the method as Class.Method before the
				// text, as the pattern below checks.
				DebugHooks.TraceWriteLine(typeof(SystemTests).GetMethod(nameof(DebugHooksWriteTheLogTheTraceAndUnhandledThreadExceptions)), "traced");
				// Called directly, the thread-exception handler writes the exception to its own
				// log file.
				DebugHooks.Application_ThreadException(this, new ThreadExceptionEventArgs(new InvalidOperationException("boom")));
			}
			finally
			{
				File.Delete(marker);
			}
			// The listeners stay open, as in a calling program: the files are read beside them.
			string ReadOpen(string path)
			{
				// ReadWrite sharing lets this open succeed while the writer still holds the file.
				using var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
				return reader.ReadToEnd();
			}
			var trace = Directory.GetFiles(hooks.LogsPath, "*-trace.log").Select(ReadOpen).Single();
			Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d\.\d{3} SystemTests\.DebugHooksWriteTheLogTheTraceAndUnhandledThreadExceptions traced", trace);
			// The only log that is neither the trace nor BrasaTec.NET.log holds the exception
			// message.
			Assert.Contains("boom", ReadOpen(Directory.GetFiles(hooks.LogsPath, "*.log").Single(path => !path.EndsWith("-trace.log") && !path.EndsWith("BrasaTec.NET.log"))));
			Assert.False(hooks.DebugState);
		}

		[Fact]
		public void TheMessageBoxWritesToTheConsoleOrShowsAWindowsFormsBox()
		{
			BrasaTecMessageBox.NoForm = true;
			try
			{
				// With NoForm the text goes to the console and YesNo comes back as Cancel.
				Assert.Equal(BrasaTecDialogResult.Cancel, BrasaTecMessageBox.Show("console text", buttons: BrasaTecMessageBoxButtons.YesNo));
				Assert.Equal("console text", BrasaTecMessageBox.LastMessage);
			}
			finally
			{
				// NoForm is static, so it is put back for later tests.
				BrasaTecMessageBox.NoForm = false;
			}

			// The box is modal: a timer on this thread presses its default button.
			using var timer = new System.Windows.Forms.Timer { Interval = 200 };
			timer.Tick += (sender, e) =>
			{
				// The newest open form is taken as the box; before it shows, the tick just waits
				// for the next one.
				var box = Application.OpenForms.Cast<Form>().LastOrDefault();
				if (box == null)
					return;
				timer.Stop();
				// Clicking the default button returns Yes, so Yes is the default for YesNo.
				box.AcceptButton.PerformClick();
			};
			timer.Start();
			Assert.Equal(BrasaTecDialogResult.Yes, BrasaTecMessageBox.Show("form text", "caption", BrasaTecMessageBoxButtons.YesNo, BrasaTecMessageBoxIcon.Question));
		}

		[Fact]
		public void NoExpectedLocalePassesAndTheLocaleTableLoads()
		{
			// Locale 0 means none is expected, so the check passes.
			Assert.True(Locale.CheckLocale(0));
			var table = new Dictionary<int, string>();
			Locale.LoadLocalesComplete(table); // Add throws on an LCID listed twice
			Assert.Equal("United States - en-us", table[1033]);
			Assert.Equal("New Zealand - en-nz", table[0x1409]);
		}

		[Fact]
		public void AWin32BoolIsTrueForAnyNonzeroValue()
		{
			// 256 has a zero low byte, so only a check of the whole value reads it as true.
			Assert.True(new Windows.Win32.Foundation.BOOL(256));
			Assert.False(new Windows.Win32.Foundation.BOOL(0));
		}
	}
}
