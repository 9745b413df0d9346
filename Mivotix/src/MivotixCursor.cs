/*
 * Builds five Cursor objects at construction from bitmaps in the assembly's resources, converting
 * each one with GetHicon; the results are exposed as public fields for other code to use.
 */
using System.Windows.Forms;

namespace Mivotix
{
	/// <summary>
	/// mivotix cursor
	/// </summary>
	public class MivotixCursor
	{		
		public Cursor SyncCursor;
		public Cursor WindowingCursor;
		public Cursor ZoomCursor;
		public Cursor ScrollCursor;
		public Cursor HandCursor;

		public MivotixCursor(){
			SyncCursor = new Cursor(Properties.Resources.cur_sync.GetHicon());
			WindowingCursor = new Cursor(Properties.Resources.cur_windowing.GetHicon());
			ZoomCursor = new Cursor(Properties.Resources.cur_zoom.GetHicon());
			ScrollCursor = new Cursor(Properties.Resources.cur_scroll.GetHicon());
			HandCursor = new Cursor(Properties.Resources.hand.GetHicon());
		}
	}
}
