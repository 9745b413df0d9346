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

/// <summary>A dcmtk network peer (dcmqrscp, dcmprscp) on a free loopback port, stopped on Dispose.</summary>
public class Peer : IDisposable
{
	public readonly int Port;
	public readonly string Dir;
	Process process;

	/// <summary>cfg is a file in tests/data with @PORT@, @DIR@ and @DB@ placeholders.</summary>
	public Peer(string cfg, string tool, string argsBeforePort, bool portArg)
	{
		Port = FreePort();
		Dir = Dcmtk.TempDir();
		foreach (string d in new[] { "db", "spool", "lut" }) Directory.CreateDirectory(Path.Combine(Dir, d));
		string cfgPath = Path.Combine(Dir, cfg);
		File.WriteAllText(cfgPath, File.ReadAllText(Dcmtk.Data(cfg)).Replace("@PORT@", Port.ToString())
			.Replace("@DIR@", Dir).Replace("@DB@", Path.Combine(Dir, "db")));
		ProcessStartInfo si = new ProcessStartInfo(tool, "-c " + cfgPath + " " + argsBeforePort + (portArg ? " " + Port : ""));
		si.UseShellExecute = false;
		si.RedirectStandardOutput = true;
		si.RedirectStandardError = true;
		process = Process.Start(si);
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
		for (int i = 0; i < 100; i++)
		{
			try { new System.Net.Sockets.TcpClient("127.0.0.1", Port).Close(); return; }
			catch { System.Threading.Thread.Sleep(100); }
		}
		throw new Exception(tool + " did not start");
	}

	public static int FreePort()
	{
		System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		l.Start();
		int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	public void Dispose()
	{
		try { process.Kill(); process.WaitForExit(); } catch { }
	}
}
