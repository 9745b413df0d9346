using System;
using Mivotix.Remoting;

namespace Mivotix.Server
{
	/// <summary>
	/// Starts RemoteServer (RemoteObject over .NET Remoting HTTP, port 8085) and stops it when
	/// Enter is pressed or standard input ends.
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			RemoteServer server = new RemoteServer();
			server.Start();
			Console.WriteLine("Mivotix server started on port 8085; press Enter to stop.");
			Console.ReadLine();
			server.Stop();
			Console.WriteLine("Mivotix server stopped.");
		}
	}
}
