using System;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>Test fixtures made with Debian's dcmtk tools in a fresh temporary folder.</summary>
public static class Dcmtk
{
	public static string Data(string name)
	{
		return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
	}

	public static string TempDir()
	{
		string dir = Path.Combine(Path.GetTempPath(), "mvx_" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>Runs a tool, asserts exit code 0 and returns its standard output.</summary>
	public static string Run(string tool, string args)
	{
		ProcessStartInfo si = new ProcessStartInfo(tool, args);
		si.UseShellExecute = false;
		si.RedirectStandardOutput = true;
		si.RedirectStandardError = true;
		using (Process p = Process.Start(si))
		{
			string output = p.StandardOutput.ReadToEnd();
			string error = p.StandardError.ReadToEnd();
			p.WaitForExit();
			Assert.True(p.ExitCode == 0, tool + " " + args + ": " + error);
			return output;
		}
	}

	/// <summary>dump2dcm of a dump in tests/data into dir; xfer is e.g. "--write-xfer-little".</summary>
	public static string Make(string dump, string dir, string name, string xfer)
	{
		string path = Path.Combine(dir, name);
		Run("dump2dcm", xfer + " \"" + Data(dump) + "\" \"" + path + "\"");
		return path;
	}
}
