/*
 * Routes mouse and key events from a view control to the annotation and measurement shapes stored
 * on a DcmViewImage. Function selects the active tool. While a drawing tool is active, MouseDown
 * creates one shape item of that kind and adds it to the image's shape list, and presses, moves
 * and releases go to that shape until it reports completion; the tool then drops back to
 * SELECT_NONE. In SELECT_NONE mode events go to every existing shape for selecting, moving and
 * cursor changes. Repaint requests and completion are raised as events for the owning view.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using Mivotix;
using Mivotix.Dicom.Data;
using Mivotix.Dicom.Util;

namespace Mivotix.Dicom.View
{
	/// <summary>
	/// DcmShape の概要の説明です。
	/// </summary>
	public class DcmShape
	{
		public event OnShapeCompleteEH OnShapeComplete;
		public event OnDcmInvalidateEH OnDcmInvalidate;

		/// <summary>
		/// Active tool as a DcmShapeItem.SHAPE_TYPE value, set only through Function.
		/// </summary>
		int shapeType=-1;
		public string DefaultText="";
		/// <summary>
		/// Also resets DefaultText, the placeholder text handed to newly created text shapes.
		/// </summary>
		public void Function(int shapetype)
		{
			shapeType = shapetype;
			DefaultText= "-- ダブルクリックで編集 --";
		}

		/// <summary>
		/// Shape currently being drawn; null between shapes, so the next MouseDown with a drawing
		/// tool creates a fresh one.
		/// </summary>
		DcmShapeItem dcmShapeBase=null;

		void DcmInvalidate()	
		{
			if (OnDcmInvalidate!=null) OnDcmInvalidate();
			
		}

		Control parent = null;
		DcmViewImage dcmViewImage = null;
		
		public void MouseDown(Control parent,DcmViewImage dcmViewImage,MouseEventArgs e)
		{
			if (parent == null || dcmViewImage == null) return;
			this.parent = parent;
			this.dcmViewImage = dcmViewImage;

			if (shapeType != DcmShapeItem.SHAPE_TYPE.SELECT_NONE && shapeType != DcmShapeItem.SHAPE_TYPE.SHAPE_NONE)
			{
				// Created lazily on the first press and kept afterwards, so shapes built from
				// several presses, such as click-built polygons, receive the later presses too.
				if (dcmShapeBase == null)
				{
					switch(shapeType)
					{
						case DcmShapeItem.SHAPE_TYPE.SHAPE_CUT:
							dcmShapeBase=new DcmShapeCut(parent,dcmViewImage,null);
							break;
						case DcmShapeItem.SHAPE_TYPE.MEASURE_DISTANCE:
							dcmShapeBase=new DcmShapeMeasureDistance(parent,dcmViewImage,null);
							break;
						case DcmShapeItem.SHAPE_TYPE.MEASURE_AREA:
							dcmShapeBase=new DcmShapeMeasureArea(parent,dcmViewImage,null);
							break;
						case DcmShapeItem.SHAPE_TYPE.MEASURE_ROI_CIRCLE:
							dcmShapeBase=new DcmShapeMeasureRoiCircle(parent,dcmViewImage,null);
							break;
						case DcmShapeItem.SHAPE_TYPE.MEASURE_ROI_POINT:
							dcmShapeBase=new DcmShapeMeasureRoiPoint(parent,dcmViewImage,null);
							break;
						case DcmShapeItem.SHAPE_TYPE.MEASURE_ROI_RECT:
							dcmShapeBase=new DcmShapeMeasureRoiRect(parent,dcmViewImage,null);
							break;
						case DcmShapeItem.SHAPE_TYPE.MEASURE_ROI_POLYGON:
							dcmShapeBase=new DcmShapeMeasureRoiPolygon(parent,dcmViewImage,null);
							break;
						case DcmShapeItem.SHAPE_TYPE.MEASURE_CTR:
							dcmShapeBase=new DcmShapeMeasureCTR(parent,dcmViewImage,null);
							break;
						case DcmShapeItem.SHAPE_TYPE.MEASURE_RATIO_LINE:
							dcmShapeBase=new DcmShapeMeasureRatioLine(parent,dcmViewImage,null);
							break;
						case DcmShapeItem.SHAPE_TYPE.MEASURE_ANGLE_3:
							dcmShapeBase=new DcmShapeMeasureAngle3(parent,dcmViewImage,null);
							break;
						case DcmShapeItem.SHAPE_TYPE.MEASURE_ANGLE_4:
							dcmShapeBase=new DcmShapeMeasureAngle4(parent,dcmViewImage,null);
							break;
						case DcmShapeItem.SHAPE_TYPE.DRAWING_LINE:
							dcmShapeBase=new DcmShapeDrawingLine(parent,dcmViewImage,null);
							break;
						case DcmShapeItem.SHAPE_TYPE.DRAWING_ARROW:
							dcmShapeBase=new DcmShapeDrawingArrow(parent,dcmViewImage,null);
							break;
						case DcmShapeItem.SHAPE_TYPE.DRAWING_SQUARE:
							dcmShapeBase=new DcmShapeDrawingSquare(parent,dcmViewImage,null);
							break;
						case DcmShapeItem.SHAPE_TYPE.DRAWING_CIRCLE:
							dcmShapeBase=new DcmShapeDrawingCircle(parent,dcmViewImage,null);
							break;
						case DcmShapeItem.SHAPE_TYPE.DRAWING_POLYGON:
							dcmShapeBase=new DcmShapeDrawingPolygon(parent,dcmViewImage,null);
							break;
						case DcmShapeItem.SHAPE_TYPE.DRAWING_TEXT:
							dcmShapeBase=new DcmShapeDrawingText(parent,dcmViewImage,null);
							dcmShapeBase.DefaultText=this.DefaultText;
							break;
					}
					// Forwards the shape's completion to this class's OnShapeComplete subscribers.
					dcmShapeBase.OnShapeComplete+=new DcmShapeItem.OnShapeCompleteEH(dcmShapeBase_OnShapeComplete);
					dcmViewImage.dcmShapeItems.Add(dcmShapeBase);
				}
				// Each shape is given the current view through SetParam before it handles any
				// event, here and in the other handlers.
				dcmShapeBase.SetParam(dcmViewImage);
				// A true return means the shape finished: the reference is dropped and the tool
				// resets to SELECT_NONE, so the next press selects instead of drawing.
				if (dcmShapeBase.MouseDown(e))
				{
					dcmShapeBase=null;
					Function(DcmShapeItem.SHAPE_TYPE.SELECT_NONE);
				}
				
				DcmInvalidate();

				return;
			}

			if (shapeType == DcmShapeItem.SHAPE_TYPE.SELECT_NONE)
			{
				// Every shape sees the press so it can record its own press state, then it is
				// deselected and reselected with a zero-size rectangle at the click point, so only
				// shapes under that point end up selected.
				foreach (DcmShapeItem shape in dcmViewImage.dcmShapeItems.items)
				{
					PointF psScreen = new PointF(e.X,e.Y );

					shape.SetParam(dcmViewImage);
					shape.MouseDown(e);
					shape.UnSelect();
					shape.Select(psScreen,psScreen);
				}
				DcmInvalidate();
			}

		}

		/// <summary>
		/// True if any shape on the given image reports being selected.
		/// </summary>
		public bool IsSelect(DcmViewImage dcmViewImage)
		{
			if (dcmViewImage == null || dcmViewImage.dcmShapeItems.items == null) return false;
			foreach (DcmShapeItem shape in dcmViewImage.dcmShapeItems.items)
				if (shape.IsSelect()) return true;
			
			return false;
	
		}

		void dcmShapeBase_OnShapeComplete()
		{
			if (OnShapeComplete!=null) OnShapeComplete();
		}

		public void MouseUp(Control parent,DcmViewImage dcmViewImage,MouseEventArgs e)
		{
			if (parent == null || dcmViewImage == null) return;

			if (shapeType != DcmShapeItem.SHAPE_TYPE.SELECT_NONE && shapeType != DcmShapeItem.SHAPE_TYPE.SHAPE_NONE && dcmShapeBase != null)
			{
				dcmShapeBase.SetParam(dcmViewImage);
				if (dcmShapeBase.MouseUp(e))
				{					
					dcmShapeBase=null;
					Function(DcmShapeItem.SHAPE_TYPE.SELECT_NONE);
				}
				DcmInvalidate();
			}
		}

		/// <summary>
		/// Returns true only in SELECT_NONE mode when some shape changed during the move; while
		/// drawing it always returns false, even though it still raises invalidation.
		/// </summary>
		public bool MouseMove(Control parent,DcmViewImage dcmViewImage,MouseEventArgs e)
		{
			if (parent == null || dcmViewImage == null) return false;
			foreach (DcmShapeItem shape in dcmViewImage.dcmShapeItems.items)
				shape.SetParam(dcmViewImage);
			
			if (shapeType == DcmShapeItem.SHAPE_TYPE.SELECT_NONE)
			{
				// The cursor is reset to default first, then each shape may override it when the
				// pointer is over it; the last shape that sets it wins.
				parent.Cursor = System.Windows.Forms.Cursors.Default;
				foreach (DcmShapeItem shape in dcmViewImage.dcmShapeItems.items)
				{
					shape.ChangeCursor(e);
				}
				bool IsInvalidate=false;
				foreach (DcmShapeItem shape in dcmViewImage.dcmShapeItems.items)
				{
					if (shape.MouseMove(e)) IsInvalidate=true;
				}

				if (IsInvalidate) DcmInvalidate();

				return IsInvalidate;

			}
			else if (shapeType != DcmShapeItem.SHAPE_TYPE.SHAPE_NONE)
			{
				parent.Cursor = System.Windows.Forms.Cursors.Default;
				if (dcmShapeBase != null) dcmShapeBase.ChangeCursor(e);
				if (dcmShapeBase != null)
				{
					dcmShapeBase.MouseMove(e);
					DcmInvalidate();
				}
				return false;
			}
			return false;
		}

		/// <summary>
		/// Deletes every selected shape from every given image; the key in e is not examined.
		/// Selected shapes are collected first and removed after the inner loop, so the list is not
		/// changed while it is enumerated.
		/// </summary>
		public void KeyUp(Control parent, DcmViewImage[] dcmViewImage, PreviewKeyDownEventArgs e)
		{
			foreach (DcmViewImage viewImage in dcmViewImage)
			{
				System.Collections.ArrayList list = new System.Collections.ArrayList();
				foreach (DcmShapeItem shape in viewImage.dcmShapeItems.items)
				{
					shape.SetParam(viewImage);
					if (shape.IsSelect()) list.Add(shape);
				}
				for (int i = 0; i < list.Count; i++) viewImage.dcmShapeItems.items.Remove(list[i]);
			}
			DcmInvalidate();
		}

		#region Delegate

		public delegate void OnDcmInvalidateEH();

		public delegate void OnShapeCompleteEH();

		#endregion


	}
}
