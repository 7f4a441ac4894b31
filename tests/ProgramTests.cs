/*
 * Runs the built tool end to end on a pseudo-terminal against the stub driver, and checks its exit
 * code, its output and the device file it leaves.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Ft232rCbusReset.Tests
{
	public class ProgramTests
	{
		// Runs the built tool on a pseudo-terminal with the given device file and keys
		private static (int code, string output, string device) Run(string device, string keys)
		{
			string path = Path.GetTempFileName();
			// A null device removes the file, so the stub reports no device and nothing is read
			// back.
			if (device == null) File.Delete(path);
			else File.WriteAllText(path, device);
			// The -e flag of script passes the tool's exit code through, and the code assertions
			// depend on it.
			ProcessStartInfo info = new ProcessStartInfo("script", "-qec \"dotnet Ft232rCbusReset.dll\" /dev/null")
			{
				WorkingDirectory = AppContext.BaseDirectory,
				RedirectStandardInput = true,
				RedirectStandardOutput = true
			};
			info.Environment["FTD2XX_DEVICE"] = path;
			using Process p = Process.Start(info);
			p.StandardInput.Write(keys);
			p.StandardInput.Close();
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			string text = device == null ? null : File.ReadAllText(path);
			File.Delete(path);
			return (p.ExitCode, output, text);
		}

		[Fact]
		public void ResetWritesDefaults()
		{
			var r = Run("FT_DEVICE_232R 10 10 4 0 12", "x1 ");
			Assert.Matches(@"CBUS-0: IO mode +Tx LED", r.output);
			Assert.Equal(0, r.code);
			Assert.Equal("FT_DEVICE_232R 3 2 0 1 5", r.device.Trim());
		}

		[Fact]
		public void CancelWritesNothing()
		{
			var r = Run("FT_DEVICE_232R 10 10 4 0 12", "0 ");
			Assert.Equal(0, r.code);
			// There is no Trim here because a rewrite would add the stub's trailing newline.
			Assert.Equal("FT_DEVICE_232R 10 10 4 0 12", r.device);
		}

		[Theory]
		[InlineData(null, 10)]
		[InlineData("FT_DEVICE_BM 10 10 4 0 12", 11)]
		[InlineData("FT_DEVICE_232R 10 10 4 x 12", 12)]
		public void FailuresEndWithTheirCode(string device, int code)
		{
			// The expected codes pair a missing device, a non-232R chip and an unparsable CBUS
			// value.
			Assert.Equal(code, Run(device, " ").code);
		}
	}
}
