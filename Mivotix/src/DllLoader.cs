/*
 * Fetches a named file's bytes through RemoteClient and writes them into the current working
 * directory under the same name, replacing any file already there.
 */
namespace Mivotix
{
	public static class DllLoader
	{
		public static void Load(GlobalInfo globalInfo, string DllFileName)
		{
			Mivotix.Remoting.RemoteClient client = new Mivotix.Remoting.RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);
			byte[] bytes = client.LoadSystemFile(DllFileName);
			string dllPath = System.IO.Directory.GetCurrentDirectory() + "\\" + DllFileName;
			using (System.IO.FileStream fs = new System.IO.FileStream(dllPath, System.IO.FileMode.Create))
			{
				fs.Write(bytes, 0, bytes.Length);
			}
		}
	}
}
