/*
 * Holds one DICOM series: its identifying tags, its parent study and the images added to it.
 * Images live in ImageList, and DcmDataImageList is a typed array copy rebuilt after every add or
 * sort, so code reading the array sees the current order.
 */
using System;
using System.Collections;
using Mivotix.Dicom.Data;
using Mivotix.Data.Table;
namespace Mivotix.Dicom.View
{

	public class DcmDataSeries
	{
		public  DcmData dcmData;
		public DcmDataStudy dcmDataStudy;

		public long StudyRowId;
		public long SeriesRowId;
		public string AccessionNumber="";
		public string StudyInstanceUID="";
		public string ProtocolName="";
		public string ConversionType="";
		public int NumberOfImage;
		public int SeriesSize;
		public string SeriesInstanceUID="";
		public string SeriesDescription="";
		public string SeriesNumber="";
		public string Modality="";
		public string BodyPartExamined="";
		public string SOPInstanceUIDofThumbnail="";


		public ArrayList ScoutList;
		public int SliceLine;

		public DcmData.DcmMode dcmMode = DcmData.DcmMode.LOCAL_IMAGES;
		public DcmDataImage[] DcmDataImageList = new DcmDataImage[0];
		public ArrayList ImageList = new ArrayList();
		public SeriesData ModifyData = new SeriesData();
		public bool isModify;
		public bool isDelete;
		/// <summary>
		/// オーバーライド: オブジェクトの文字列現在の値を取得します。
		/// </summary>
		/// <returns>
		/// オブジェクトの文字列現在の値。
		/// </returns>
		public override System.String ToString()
		{
			// Yields for example "3  Axial", with two spaces between the number and the
			// description.
			string txt =  SeriesNumber+" ";
			txt +=  " " + SeriesDescription; 
			return txt;
		}
		#region AddImage
		/// <summary>
		/// dcmDataStudy must be set before the first call, because the study's image count is
		/// incremented along with the series count.
		/// </summary>
		public void AddImage(DcmDataImage img)
		{
			ImageList.Add(img);
			DcmDataImageList = (DcmDataImage[])ImageList.ToArray(typeof(DcmDataImage));
			NumberOfImage++;
			dcmDataStudy.NumberOfImage++;
		}
		#endregion

		public void SortImage(DcmImageSort.SORT_TYPE sortType)
		{
			ImageList.Sort(new DcmImageSort(sortType));
			// Renumbers index from 1 in the new sort order before the array copy is rebuilt.
			for (int i = 0; i < ImageList.Count; i++) ((DcmDataImage)ImageList[i]).index = i+1;
			DcmDataImageList = (DcmDataImage[])ImageList.ToArray(typeof(DcmDataImage));
		}

		public void Dispose()
		{
			for (int i = 0; i < DcmDataImageList.Length; i++)
			{
				DcmDataImageList[i].Dispose();
			}
			ImageList.Clear();
			DcmDataImageList = new DcmDataImage[0];
			ImageList = new ArrayList();
		}

		/// <summary>
		/// Returns the middle image of the leading run of images whose SeriesTime equals the first
		/// image's, or -1 when the series is empty. Example: the first 5 images share a time, so i
		/// = 5 and (5+1)/2-1 = 2; a run of 4 gives 1, a run of 1 gives 0.
		/// </summary>
		public int GetThumbnailIndex()
		{
			if (DcmDataImageList.Length == 0) return -1;
			string seriesTime = DcmDataImageList[0].SeriesTime;
			int i = 0;
			for (;i < DcmDataImageList.Length; i++)
			{
				if (!DcmDataImageList[i].SeriesTime.Equals(seriesTime))
				{
					break;
				}
			}

			if ( i >= DcmDataImageList.Length ) i = DcmDataImageList.Length;
			i = (i+1)/2 -1;

			return i;
		}

		public DcmDataImage GetThumbnailImageData()
		{
			int index = GetThumbnailIndex();
			if (index == -1) return null;
			return DcmDataImageList[index];
		}
	}
}
