using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Mivotix;
using Mivotix.Data.Table;
using Mivotix.Dicom.Data;
using Mivotix.Dicom.View;
using Mivotix.Remoting;

namespace Mivotix.Example
{
	/// <summary>
	/// The viewer's part, shortest form: log in as "pacs", load a DICOM file, a DICOMDIR or a stored
	/// study (row id), draw its first image with annotation into a PNG, place one distance
	/// measurement and draw it too. With "store" first, it does a store service's part instead: it
	/// stores the DICOM files named after it and prints each one's study row id.
	/// Usage: MivotixExample.exe &lt;file.dcm | DICOMDIR | study row id&gt; &lt;out.png&gt; [size] [server URL]
	///        MivotixExample.exe store &lt;file.dcm&gt;... [server URL]
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.WriteLine("usage: MivotixExample.exe <file.dcm | DICOMDIR | study row id> <out.png> [size] [server URL]");
				Console.WriteLine("       MivotixExample.exe store <file.dcm>... [server URL]");
				return 2;
			}
			bool store = args[0] == "store";

			GlobalInfo gi = new GlobalInfo();
			if (args.Length > 3 && !store) gi.UseRemoting = args[3];
			if (store && args[args.Length - 1].StartsWith("http://")) gi.UseRemoting = args[args.Length - 1];
			gi.usersData = new SqlUsers(new RemoteClient(gi.SqlConnect, gi.UseRemoting)).Select(0, null, null, "pacs", 0)[0];
			gi.Load();

			if (store)
			{
				RemoteClient client = new RemoteClient(gi.SqlConnect, gi.UseRemoting);
				foreach (string file in args.Skip(1).Where(a => a != gi.UseRemoting))
				{
					if (!client.StoreDicomFile(gi.cfgStorage, File.ReadAllBytes(file), 0))
					{
						Console.WriteLine("not stored: " + file);
						return 1;
					}
					Dataset ds = new Dataset();
					ds.ReadFile(file, false);
					StudyData key = new StudyData();
					key.StudyInstanceUID = ds.GetString(Tags.StudyInstanceUID, "");
					Console.WriteLine(file + ": study " + new SqlStudy(client).Select(key, "")[0].StudyRowId);
				}
				return 0;
			}
			int size = args.Length > 2 ? int.Parse(args[2]) : 512;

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
