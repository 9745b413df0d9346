/*
 * Small shared helpers: formatting compact date and time strings for display, placing a form
 * inside the working area of its screen, and measuring how full the drive holding a path is.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Mivotix
{
	/// <summary>
	/// 共通の小物
	/// </summary>
	public static class Util
	{
		/// <summary>
		/// "yyyyMMdd","HHmmss" を "yyyy/MM/dd HH:mm:ss" にする。形式が違う部分はそのまま
		/// </summary>
		public static string ToFormatDateTime(string date, string time)
		{
			if(date==null) date = "";
			if(time==null) time = "";
			if(date.Length==8)
				date = date.Substring(0, 4) + "/" + date.Substring(4, 2) + "/" + date.Substring(6, 2);
			// "123045.123" becomes "12:30:45" with the fraction dropped; a shorter time such as
			// "1230" passes through unchanged.
			if(time.Length>=6)
				time = time.Substring(0, 2) + ":" + time.Substring(2, 2) + ":" + time.Substring(4, 2);
			// Trim removes the joining space when either part is empty.
			return (date + " " + time).Trim();
		}

		/// <summary>
		/// フォームを画面座標screenPtの位置に、作業領域からはみ出さないように置く
		/// </summary>
		public static void FormLocator(Form form, Point screenPt)
		{
			Rectangle area = Screen.GetWorkingArea(screenPt);
			// Clamps into the working area. With an area 1920 wide and a form 400 wide, x 1800
			// becomes 1520. If the form is wider than the area, Max puts it at the left edge.
			int x = Math.Max(area.Left, Math.Min(screenPt.X, area.Right - form.Width));
			int y = Math.Max(area.Top, Math.Min(screenPt.Y, area.Bottom - form.Height));
			form.StartPosition = FormStartPosition.Manual;
			form.Location = new Point(x, y);
		}

		/// <summary>
		/// パスがあるファイルシステムの使用率
		/// </summary>
		public class DiskInfo
		{
			public float UsedPercentage;

			public DiskInfo(string diskPath)
			{
				string full = Path.GetFullPath(diskPath);
				DriveInfo drive = null;
				foreach(DriveInfo d in DriveInfo.GetDrives())
				{
					string root = d.RootDirectory.FullName;
					// Keeps the ready drive whose root is the longest prefix of the full path.
					if(full.StartsWith(root) && (drive==null || root.Length > drive.RootDirectory.FullName.Length) && d.IsReady)
						drive = d;
				}
				// With no match or a zero size, UsedPercentage stays 0. Example: 500 GB total with
				// 125 GB free gives 75.
				if(drive!=null && drive.TotalSize > 0)
					UsedPercentage = (float)((drive.TotalSize - drive.TotalFreeSpace) * 100.0 / drive.TotalSize);
			}
		}
	}
}
