/*
 * Runs the built ab2.exe under mono as a separate process, with a script path as its one argument,
 * and checks its exit code and standard error. A missing image is only reported and the run still
 * ends with 0. A missing script ends with 1.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ab2.Tests
{
	/// <summary>The start as a user runs it: ab2.exe under Mono on the test run's display.</summary>
	public class StartTests
	{
		static int Run(string script, out string err)
		{
			Harness.Init();
			string exe = Path.Combine(Harness.Root, "src/bin/Debug/net48/ab2.exe");
			var psi = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + script + "\"")
			{
				WorkingDirectory = Harness.Root,
				UseShellExecute = false,
				RedirectStandardError = true,
			};
			using (Process p = Process.Start(psi))
			{
				// Standard error is read to the end before waiting, so the child cannot block on a
				// full pipe. The 30-second limit therefore applies only after the child closes
				// standard error.
				err = p.StandardError.ReadToEnd();
				Assert.True(p.WaitForExit(30000), "the program did not end");
				return p.ExitCode;
			}
		}

		[Fact]
		public void ScriptRunsToItsEndReportingAMissingFile()
		{
			string script = Path.GetTempFileName();
			File.WriteAllText(script, "@DrawBg none.png\n@WindowChange c\n@NameChange Aki\nA line.\n@WaitStart 300\n");
			string err;
			Assert.Equal(0, Run(script, out err));
			Assert.Contains("dat/bg/none.png not found", err);
		}

		[Fact]
		public void MissingScriptIsReported()
		{
			string err;
			Assert.Equal(1, Run("dat/scr/none.txt", out err));
			Assert.Contains("cannot read the script dat/scr/none.txt", err);
		}
	}
}
