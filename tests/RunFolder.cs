using System;
using System.IO;
using Mivotix;
using Mivotix.Data.Table;
using Mivotix.Remoting;
using SqlClientEx;

/// <summary>
/// The run layout the programs expect: the working folder is bin/, with etc/ (the shipped settings),
/// log/, storage/, tmp/, rgb/ and the SQLite database made from etc/schema.sql beside it.
/// </summary>
public static class RunFolder
{
	static string root;

	public static string Root
	{
		get
		{
			if (root == null)
			{
				string dir = Dcmtk.TempDir();
				foreach (string d in new[] { "bin", "log", "storage", "tmp", "rgb", "etc/users", "etc/client" })
					Directory.CreateDirectory(Path.Combine(dir, d));
				string etc = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "etc");
				foreach (string f in Directory.GetFiles(etc, "*", SearchOption.AllDirectories))
					File.Copy(f, Path.Combine(dir, "etc", f.Substring(etc.Length + 1)), true);
				Dcmtk.Run("sh", "-c \"sqlite3 " + Path.Combine(dir, "mivotix.db") + " < " + Path.Combine(etc, "schema.sql") + "\"");
				Environment.CurrentDirectory = Path.Combine(dir, "bin");
				root = dir;
			}
			return root;
		}
	}

	public static string Path2(params string[] parts)
	{
		return Path.Combine(Root, Path.Combine(parts));
	}

	/// <summary>GlobalInfo in process, logged in as the initial user "pacs", loaded.</summary>
	public static GlobalInfo Login()
	{
		string unused = Root;
		GlobalInfo gi = new GlobalInfo();
		gi.usersData = new SqlUsers(Open(gi)).Select(0, null, null, "pacs", 0)[0];
		gi.Load();
		return gi;
	}

	public static SqlConnectionEx Open(GlobalInfo gi)
	{
		SqlConnectionEx conn = new SqlConnectionEx(gi.SqlConnect);
		if (!conn.Open()) throw new Exception("database");
		return conn;
	}
}
