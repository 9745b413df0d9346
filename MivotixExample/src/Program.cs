using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Mivotix;
using Mivotix.Data.Table;
using Mivotix.Dicom.View;
using Mivotix.Remoting;

namespace Mivotix.Example
{
	/// <summary>
	/// The viewer's part, shortest form: log in as "pacs", load a DICOM file, a DICOMDIR or a stored
	/// study (row id), draw its first image with annotation into a PNG, place one distance
	/// measurement and draw it too.
	/// Usage: MivotixExample.exe &lt;file.dcm | DICOMDIR | study row id&gt; &lt;out.png&gt; [size] [server URL]
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.WriteLine("usage: MivotixExample.exe <file.dcm | DICOMDIR | study row id> <out.png> [size] [server URL]");
				return 2;
			}
			int size = args.Length > 2 ? int.Parse(args[2]) : 512;

			GlobalInfo gi = new GlobalInfo();
			if (args.Length > 3) gi.UseRemoting = args[3];
			gi.usersData = new SqlUsers(new RemoteClient(gi.SqlConnect, gi.UseRemoting)).Select(0, null, null, "pacs", 0)[0];
			gi.Load();

			DcmData data = new DcmData(gi);
			long studyRowId;
			DcmDataStudy study = long.TryParse(args[0], out studyRowId) ? data.LoadDicomdir(studyRowId) : data.AddData(args[0]);
			if (study == null)
			{
				Console.WriteLine("nothing loaded from " + args[0]);
				return 1;
			}
			study.SortSeries();
			DcmDataSeries series = study.DcmDataSeriesList[0];
			series.SortImage(DcmImageSort.SORT_TYPE.INSTANCE_NUMBER);
			DcmDataImage img = series.DcmDataImageList[0];
			DcmImageLoader.LoadImage(img, 0, gi);

			DcmViewImage view = new DcmViewImage(null);
			view.globalInfo = gi;
			view.drawingArea = new Rectangle(0, 0, size, size);
			view.SetDcmDataImage(img);
			view.NumberOfFrames = img.NumberOfFrames;
			view.SetImageSplitSize(size, size);
			view.Fit();

			// A distance from a quarter to three quarters of the width, across the middle.
			DcmShapeMeasureDistance distance = new DcmShapeMeasureDistance(null, view, null);
			view.dcmShapeItems.Add(distance);
			distance.SetParam(view);
			distance.MouseDown(new MouseEventArgs(MouseButtons.Left, 1, size / 4, size / 2, 0));
			distance.MouseDown(new MouseEventArgs(MouseButtons.Left, 1, size * 3 / 4, size / 2, 0));

			using (Bitmap bmp = new Bitmap(size, size))
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.Clear(Color.Black);
				view.DrawImage(g, view.drawingArea, 1, InterpolationMode.Bilinear, null);
				bmp.Save(args[1], ImageFormat.Png);
			}
			Console.WriteLine("distance: " + distance._TEXT);
			Console.WriteLine("image: " + System.IO.Path.GetFullPath(args[1]));
			return 0;
		}
	}
}
