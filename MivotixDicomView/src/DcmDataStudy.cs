/*
 * Holds one study's metadata and its series. The series are kept in a private ArrayList, and the
 * public DcmDataSeriesList array is rebuilt from that list after every add or sort. Series can be
 * added already built, from a Dataset, or from a SeriesData record. The last two look up an
 * existing series by SeriesInstanceUID, refresh its fields, and add it only when none matches.
 * Each series is given back-references to this study and copies of its row id, mode and
 * identifiers. CompareTo orders studies newest first.
 */
using System;
using System.Collections;
using Mivotix.Data.Table;
using Mivotix.Dicom.Data;
using Mivotix.Dicom.Dict;

namespace Mivotix.Dicom.View
{
	public class DcmDataStudy : IComparable
	{
		public DcmData dcmData;
		public long StudyRowId;
		public string Storage = "";		// 保存ストレージ
		public string StudyPath = "";
		public string PatientID = "";
		public string AccessionNumber = "";
		public string StudyInstanceUID = "";
		public string StudyDescription = "";
		public string Modality = "";
		public string ModalitiesInStudy = "";
		public string StudyID = "";
		public string StudyDate = "";
		public string StudyTime = "";
		public string SpecificCharacterSet = "";	// 0008 0005
		public int NumberOfSeries;
		public int NumberOfImage;
		public int StudySize;
		public bool IsModify;
		public int work1;
		public int work2;
		public object Tag;
		public string InstitutionName = "";
		public string OperatorName = "";
		public string ReferringPhysicianName = "";
		public DcmDataPatient dcmDataPatient = new DcmDataPatient();
		/// <summary>
		/// Snapshot of SeriesList that is replaced by a new array rather than updated, so an array
		/// fetched earlier does not see later adds or sorts.
		/// </summary>
		public DcmDataSeries[] DcmDataSeriesList = new DcmDataSeries[0];
		private ArrayList SeriesList = new ArrayList();
		public DcmData.DcmMode dcmMode = DcmData.DcmMode.LOCAL_IMAGES;
		public StudyData ModifyData = new StudyData();
		public string KeyImagePath = "";
		public bool isModify;
		public bool isDelete;

		public DcmDataStudy()
		{
		}

		/// <summary>
		/// Appends with no duplicate check and then copies the whole list into a new array.
		/// NumberOfSeries therefore counts calls, not distinct series.
		/// </summary>
		public void AddSeries(DcmDataSeries ser)
		{
			SeriesList.Add(ser);
			DcmDataSeriesList = (DcmDataSeries[])SeriesList.ToArray(typeof(DcmDataSeries));
			NumberOfSeries++;
		}

		public void AddSeries(Mivotix.Dicom.Data.Dataset ds)
		{
			string SeriesInstanceUID = ds.GetString((uint)DcmTags.SERIES_INSTANCE_UID_TAG);
			// Row id 0 makes FindSeries match on SeriesInstanceUID, so a dataset for a series
			// already present updates that series instead of adding a second one.
			DcmDataSeries ser = FindSeries(0, SeriesInstanceUID);
			bool IsAdd = false;
			if( ser == null )
			{
				ser = new DcmDataSeries();
				IsAdd = true;
			}
			ser.StudyRowId = this.StudyRowId;
			ser.dcmMode = this.dcmMode;
			ser.dcmData = this.dcmData;
			ser.dcmDataStudy = this;
			ser.AccessionNumber = this.AccessionNumber;
			ser.StudyInstanceUID = this.StudyInstanceUID;
			ser.SeriesInstanceUID = SeriesInstanceUID;
			ser.SeriesDescription = ds.GetString((uint)DcmTags.SERIES_DESCRIPTION_TAG, "");
			ser.BodyPartExamined = ds.GetString((uint)DcmTags.BODY_PART_EXAMINED_TAG, "");
			ser.Modality = ds.GetString((uint)DcmTags.MODALITY_TAG, "");
			ser.SeriesNumber = ds.GetString((uint)DcmTags.SERIES_NUMBER_TAG, "");
			ser.SOPInstanceUIDofThumbnail = "";
			if( IsAdd )
				this.AddSeries(ser);
		}

		public void AddSeries(SeriesData seriesData)
		{
			string SeriesInstanceUID = seriesData.SeriesInstanceUID;
			DcmDataSeries ser = FindSeries(0, SeriesInstanceUID);
			bool IsAdd = false;
			if( ser == null )
			{
				ser = new DcmDataSeries();
				IsAdd = true;
			}
			ser.StudyRowId = this.StudyRowId;
			// The row id is reset to 0 even for an existing series, so later lookups of it have to
			// go by UID.
			ser.SeriesRowId = 0;
			ser.dcmMode = this.dcmMode;
			ser.dcmData = this.dcmData;
			ser.dcmDataStudy = this;
			ser.AccessionNumber = this.AccessionNumber;
			ser.StudyInstanceUID = this.StudyInstanceUID;
			ser.SeriesInstanceUID = SeriesInstanceUID;
			ser.SeriesDescription = seriesData.SeriesDescription;
			ser.BodyPartExamined = seriesData.BodyPartExamined;
			ser.Modality = seriesData.Modality;
			ser.SeriesNumber = seriesData.SeriesNumber;
			ser.NumberOfImage = seriesData.NumberOfImage;
			ser.SOPInstanceUIDofThumbnail = "";
			if( IsAdd )
				this.AddSeries(ser);
		}

		/// <summary>
		/// Linear search with the first hit winning and null on no match. A nonzero SeriesRowId
		/// matches on row id alone and ignores the UID, while zero matches on SeriesInstanceUID.
		/// </summary>
		public DcmDataSeries FindSeries(long SeriesRowId, string SeriesInstanceUID)
		{
			DcmDataSeries[] list = DcmDataSeriesList;
			int n = list.Length;
			if( SeriesRowId == 0 )
			{
				for( int i = 0; i < n; i++ )
				{
					if( list[i].SeriesInstanceUID.Equals(SeriesInstanceUID) )
					{
						return list[i];
					}
				}
			}
			else
			{
				for( int i = 0; i < n; i++ )
				{
					if( list[i].SeriesRowId == SeriesRowId )
					{
						return list[i];
					}
				}
			}
			return null;
		}

		public void SortSeries()
		{
			SeriesList.Sort(new DcmSeriesSort());
			// Rebuilt because the array would otherwise keep the pre-sort order.
			DcmDataSeriesList = (DcmDataSeries[])SeriesList.ToArray(typeof(DcmDataSeries));
		}

		/// <summary>
		/// Disposes every series and replaces both collections with empty ones. NumberOfSeries and
		/// the patient link are left unchanged.
		/// </summary>
		public void Dispose()
		{
			for( int i = 0; i < DcmDataSeriesList.Length; i++)
			{
				DcmDataSeriesList[i].Dispose();
			}
			SeriesList.Clear();
			DcmDataSeriesList = new DcmDataSeries[0];
			SeriesList = new ArrayList();
		}

		public override string ToString()
		{
			string Value = Modality + " ";
			Value += Mivotix.Util.ToFormatDateTime( StudyDate, StudyTime );
			Value = Value + " " + StudyDescription;
			return Value;
		}

		#region IComparable メンバ
		///-----------------------------------------------------------------------------------
		/// <summary>
		/// 比較
		/// </summary>
		/// <param name="other">比較対照</param>
		/// <returns>検査日時の新しい順となる比較値</returns>
		/// <remarks></remarks>
		///-----------------------------------------------------------------------------------
		public int CompareTo(object other)
		{
			DcmDataStudy value = (DcmDataStudy)other;
			// Dates, then times, are compared as strings and the result is negated so the later
			// value sorts first. For example, with equal dates, "1200" against "0900" compares
			// positive and returns negative, putting this study ahead. The cast throws if other is
			// not a DcmDataStudy.
			int compVall = this.StudyDate.CompareTo(value.StudyDate);
			if( compVall != 0 )
				return compVall * -1;
			compVall = this.StudyTime.CompareTo(value.StudyTime);
			if( compVall != 0 )
				return compVall * -1;
			return 0;
		}

		#endregion
	}
}
