/*
 * Appends timestamped, one-line error messages to a dated file per level under ../log, relative to
 * the working folder. One lock serialises writers, and any I/O failure is ignored.
 */
using System;
using System.IO;
using System.Text;

namespace Mivotix.Trace
{
	/// <summary>
	/// ログ出力。レベルごとに ../log/ の下へ日付つきのファイルを1行ずつ追記する
	/// </summary>
	public static class MivotixTrace
	{
		private static readonly object lockObj = new object();

		/// <summary>ログレベル(ERROR/WARNING/REPORT/DEBUG)のファイルパス</summary>
		public static string GetFilePath(string level)
		{
			// For level ERROR, the path is ../log/ERROR_ followed by the day in yyyyMMdd form.
			return "../log/" + level + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
		}

		public static void LogError(string message)
		{
			Write("ERROR", message);
		}

		public static void LogError(string title, string detail)
		{
			Write("ERROR", title + " : " + detail);
		}

		private static void Write(string level, string message)
		{
			// CR is removed and LF becomes a space, so a multi-line message still fills a single
			// log line.
			string line = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + "\t" + message.Replace("\r", "").Replace("\n", " ");
			lock(lockObj)
			{
				try
				{
					string path = GetFilePath(level);
					// Creates ../log if it is missing, so the first write does not fail.
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					File.AppendAllText(path, line + Environment.NewLine, Encoding.UTF8);
				}
				catch
				{
				}
			}
		}
	}
}
