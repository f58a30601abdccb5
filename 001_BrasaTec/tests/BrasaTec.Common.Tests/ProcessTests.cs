/*
 * Runs programs through the process helpers and checks exit codes and captured output. WithPath
 * changes PATH for the whole process and restores it in finally, so tests that depend on which cmd
 * or powershell.exe is found must go through it.
 */
using System;
using System.IO;
using BrasaTec.Common.Processes;
using Xunit;

namespace BrasaTec.Common.Tests
{
	public class ProcessTests
	{
		/// <summary>Runs action with the repo's stubs/ (the cmd and powershell.exe stand-ins) first on the PATH, or with an empty PATH.</summary>
		static void WithPath(bool stubs, Action action)
		{
			var path = Environment.GetEnvironmentVariable("PATH");
			var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			while (!Directory.Exists(Path.Combine(root.FullName, "stubs")))
				root = root.Parent;
			// Prepending makes the stubs folder win the lookup; an empty PATH makes any lookup by
			// name fail.
			Environment.SetEnvironmentVariable("PATH", stubs ? Path.Combine(root.FullName, "stubs") + Path.PathSeparator + path : "");
			try
			{
				action();
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
			}
		}

		[Fact]
		public void AProgramRunsWithItsTrimmedOutputAndErrorCaptured()
		{
			using var cmd = new Cmd("/bin/sh", "-c \"echo '  out  '; echo err 1>&2; exit 3\"");
			// Run returns the child's exit code; both streams land in GetOutput with each line
			// trimmed.
			Assert.Equal(3, cmd.Run());
			Assert.Contains("out\n", cmd.GetOutput);
			Assert.Contains("err\n", cmd.GetOutput);
			Assert.DoesNotContain("  out", cmd.GetOutput);
			// A program that cannot start gives -2.
			Assert.Equal(-2, new Cmd("/no/such/program", "").Run());
		}

		[Fact]
		public void ACommandLineRunsThroughCmdUnlessItHoldsShellSyntax()
		{
			WithPath(true, () =>
			{
				var output = new MemoryStream();
				var writer = new StreamWriter(output) { AutoFlush = true };
				Assert.Equal(0, new Cmd("echo hello", ref writer).Run());
				Assert.Equal("hello", System.Text.Encoding.UTF8.GetString(output.ToArray()).Trim());
				// Command lines holding & or > are refused with -2 instead of running.
				Assert.Equal(-2, new Cmd("echo a & del x", ref writer).Run());
				Assert.Equal(-2, new Cmd("type x > y", ref writer).Run());
			});
		}

		[Fact]
		public void APowerShellScriptIsPassedEncodedAndFailsWithoutPowerShell()
		{
			Assert.Equal("VwByAGkAdABlAC0ASABvAHMAdAA=", ProcessPowerShell.GetEncodedCommand("Write-Host"));
			WithPath(true, () => Assert.Equal(0, ProcessPowerShell.ExecuteScript("Write-Host 'hi'", out var exception)));
			WithPath(false, () =>
			{
				// With nothing on PATH the script gives -1 and the exception text is filled.
				Assert.Equal(-1, ProcessPowerShell.ExecuteScript("Write-Host 'hi'", out var exception));
				Assert.NotEmpty(exception);
			});
		}
	}
}
