/*
 * Parses a DICOMDIR held in memory and merges its patient, study, series and image records into a
 * DcmData. AddDicomdir skips the preamble and prefix, walks the top-level elements and passes each
 * sequence to ParseSQ. Only inside the directory record sequence does SaveItem store each element
 * into the pending pat, std, ser or img. At the end of each item, AddItem files the pending object
 * by record type under the last saved patient, study or series, so parents must come before
 * children. Afterwards the series and images of every study in the DcmData are sorted, and the
 * first study newly added is returned.
 */
using System;
using System.Text;
using Mivotix;
using Mivotix.Data;
using Mivotix.Data.Table;
using Mivotix.Security;
using Mivotix.Dicom.Data;
using Mivotix.Dicom.Data.Decode;
using Mivotix.Dicom.Util;
using Mivotix.Dicom.Dict;

namespace Mivotix.Dicom.View
{
	public class DcmDirReader
	{
		/// <summary>
		/// Tags hold the group in the upper 16 bits and the element in the lower 16, which is the
		/// form ReadTag builds.
		/// </summary>
		const uint UNDEFINED_TAG = 0x00000000;
		const uint TS_ID_TAG = 0x00020010;
		const uint ITEM_TAG = 0xFFFEE000;
		const uint ITEM_DELIMITATION_ITEM_TAG = 0xFFFEE00D;
		const uint SEQ_DELIMITATION_ITEM_TAG = 0xFFFEE0DD;

		const int _LITTLE_ENDIAN = 1;

		/// <summary>
		/// VR codes are the two VR bytes with the first byte high, matching how ReadTag composes
		/// vr.
		/// </summary>
		const int _SQ = 0x5351;
		const int _US = 0x5553;
		const int _SS = 0x5353;
		const int _UL = 0x554C;
		const int _SL = 0x534C;
		const int _OW = 0x4F57;
		const int _OB = 0x4F42;
		const int _UN = 0x554E;

		private DcmData.DcmMode dcmMode = DcmData.DcmMode.LOCAL_IMAGES;
		private DcmData dcmData = null;
		private string DirectoryRecordType = "";

		/// <summary>
		/// Pending objects that SaveItem fills for the item being read. AddItem replaces one with a
		/// new instance only when it has been filed.
		/// </summary>
		DcmDataPatient pat = new DcmDataPatient();
		DcmDataStudy std = new DcmDataStudy();
		DcmDataSeries ser = new DcmDataSeries();
		DcmDataImage img = new DcmDataImage();

		/// <summary>
		/// The last patient, study and series filed, used as parents for the records that follow.
		/// These and FirstStd are not reset by AddDicomdir, so they carry over if the reader is
		/// used again.
		/// </summary>
		private DcmDataPatient SavePat = null;
		private DcmDataStudy SaveStd = null;
		private DcmDataSeries SaveSer = null;
		private DcmDataStudy FirstStd = null;

		// DICOMDIR 読取り用
		private byte[] r_dat;
		/// <summary>
		/// Read cursor into r_dat, with r_eof as the byte count. The typed readers return 0 instead
		/// of reading past r_eof, but ReadSkip moves the cursor with no bound check.
		/// </summary>
		private int r_len;
		private int r_eof;
		private int endian;
		private string dirPath;
		private string Server;

		public DcmDirReader()
		{		
		}

		public void ReadSkip(int len)
		{
			r_len += len;
		}

		private byte ReadBytes()
		{
			if( r_len >= r_eof )
				return 0;

			return r_dat[r_len++];
		}

		private UInt16 ReadInt16()
		{
			// Near the end this returns 0 without advancing. Otherwise the bytes 0x10,0x00 give
			// 0x0010 in little-endian order.
			if( r_len + 2 >= r_eof )
				return 0;
			byte w0 = r_dat[r_len++];
			byte w1 = r_dat[r_len++];
			if( endian == _LITTLE_ENDIAN )
				return (UInt16)((w1 << 8) + w0);
			else
				return (UInt16)((w0 << 8) + w1);
		}

		public int ReadInt32()
		{
			// Near the end this returns 0 without advancing. The result is a signed int, so FF FF
			// FF FF comes back as -1, the undefined-length marker.
			if( r_len + 4 >= r_eof )
				return 0;

			byte dw0 = r_dat[r_len++];
			byte dw1 = r_dat[r_len++];
			byte dw2 = r_dat[r_len++];
			byte dw3 = r_dat[r_len++];
			if( endian == _LITTLE_ENDIAN)
				return ( dw3 << 24 ) + ( dw2 << 16 ) + ( dw1 << 8 ) + dw0;
			else
				return ( dw0 << 24 ) + ( dw1 << 16 ) + ( dw2 << 8 ) + dw3;
		}

		public string ReadString(int vr, int len, string def)
		{
			int i;

			// Trailing NUL bytes are dropped before decoding with code page 50220 and trimming,
			// yet the cursor advances by the full len. For example, len 4 over 'C','T',' ',0x00
			// decodes three bytes to "CT " and returns "CT".
			for( i = len; i > 0; i-- )
			{
				if( r_dat[r_len + i - 1] != 0x00 )
					break;
			}
			string str = Encoding.GetEncoding(50220).GetString(r_dat, r_len, i).Trim();
			r_len += len;
			return str;
		}

		public long ReadLong(int vr, int len, long def)
		{
			string str;

			// String VRs are parsed as decimal text. Int64.Parse throws on any other text, which
			// ends the whole walk in AddDicomdir's catch.
			if( VRs.IsStringValue(vr) )
			{
				str = ReadString(vr, len, "");
				if( str.Length > 0 )
					return Int64.Parse(str);
				else
					return def;
			}

			// Binary integers consume 2 or 4 bytes whatever len says. All other VRs are skipped by
			// len and return def.
			switch( vr )
			{
				case _US:
				case _SS:
					return (long)ReadInt16();
				case _UL:
				case _SL:
					return (long)ReadInt32();
				case _OW:
				case _OB:
				case _UN:
					break;

				case _SQ:
					break;
			}
			ReadSkip(len);
			return def;
		}

		/// <summary>
		/// Same dispatch as ReadLong, returning an int.
		/// </summary>
		public int ReadInt(int vr, int len, int def)
		{
			string str;

			if( VRs.IsStringValue(vr) )
			{
				str = ReadString(vr, len, "");
				if( str.Length > 0 )
					return Int32.Parse(str);
				else
					return def;
			}
			switch( vr )
			{
				case _US:
				case _SS:
					return (int)ReadInt16();
				case _UL:
				case _SL:
					return ReadInt32();
				case _OW:
				case _OB:
				case _UN:
					break;

				case _SQ:
					break;
			}
			ReadSkip(len);
			return def;
		}

		/// <summary>
		/// Same dispatch again. Text is parsed with the invariant culture, so '.' is always the
		/// decimal point.
		/// </summary>
		public float ReadFloat(int vr, int len, float def)
		{
			string str;

			if( VRs.IsStringValue(vr) )
			{
				str = ReadString(vr, len, "");
				if( str.Length > 0 )
					return float.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
				else
					return def;
			}
			switch( vr)
			{
				case _US:
				case _SS:
					return (float)ReadInt16();
				case _UL:
				case _SL:
					return (float)ReadInt32();
				case _OW:
				case _OB:
				case _UN:
					break;

				case _SQ:
					break;
			}
			ReadSkip(len);
			return def;
		}

		/// <summary>
		/// Reads a backslash-separated list, so "1.5\2\-3" becomes {1.5, 2, -3}. An empty value or
		/// any empty component returns def, and non-string VRs are skipped.
		/// </summary>
		public float[] ReadFloats(int vr, int len, float[] def)
		{
			int i;
			string[] fs;
			float[] dots;

			if( VRs.IsStringValue(vr) )
			{
				string fc = ReadString(vr, len, "");
				if( fc.Equals(""))
					return def;
				fs = fc.Split(new char[]{'\\'});
				if( fs.Length == 0 )
					return def;
				dots = new float[fs.Length];
				for( i = 0; i < dots.Length; i++ )
				{
					if( fs[i].Equals("") )
						return def;
					dots[i] = float.Parse(fs[i], System.Globalization.CultureInfo.InvariantCulture);
				}
				return dots;
			}

			switch( vr )
			{
				case _US:
				case _SS:
				case _UL:
				case _SL:
					break;
				case _OW:
				case _OB:
				case _UN:
					break;

				case _SQ:
					break;
			}
			ReadSkip(len);
			return def;
		}

		/// <summary>
		/// Stores one element of a directory record into the pending object it belongs to, chosen
		/// by tag. Each case moves the cursor through the value with a reader or ReadSkip, and
		/// unlisted tags are skipped.
		/// </summary>
		void SaveItem(uint tag, int vr, int len)
		{
			switch( tag )
			{
			case	(int)DcmTags.DIRECTORY_RECORD_TYPE_TAG:
				DirectoryRecordType = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.REFERENCED_SOP_INSTANCE_UID_IN_FILE_TAG:
				img.SOPInstanceUID = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.IMAGE_ROW_ID_TAG:
				img.ImageRowId = ReadLong(vr, len, 0);
				break;
			case	(int)DcmTags.REFERENCED_SOP_CLASS_UID_IN_FILE_TAG:
				img.SOPClassUID = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.REFERENCED_TRANSFER_SYNTAX_UID_IN_FILE_TAG:
				img.TransferSyntaxUID = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.ACQUISITION_DATE_TAG:
				img.AcquisitionDate = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.ACQUISITION_TIME_TAG:
				img.AcquisitionTime = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.INSTANCE_NUMBER_TAG:
				img.InstanceNumber = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.CONTENT_DATE_TAG:
				img.ContentDate = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.CONTENT_TIME_TAG:
				img.ContentTime = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.SERIES_TIME_TAG:
				img.SeriesTime = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.ECHO_TIME_TAG:
				img.EchoTime = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.ECHO_NUMBER_TAG:
				img.EchoNumber = ReadInt(vr, len, 0);
				break;
			case	(int)DcmTags.ACQUISITION_NUMBER_TAG:
				img.AcquisitionNumber = ReadInt(vr, len, 0);
				break;
			case	(int)DcmTags.TEMPORAL_POSITION_IDENTIFIER_TAG:
				img.TemporalPositionIdentifier = ReadInt(vr, len, 0);
				break;
			case	(int)DcmTags.NUMBER_OF_TEMPORAL_POSITIONS_TAG:
				img.NumberOfTemporalPositions = ReadInt(vr, len, 0);
				break;
			case	(int)DcmTags.SLICE_THICKNESS_TAG:
				img.SliceThickness = ReadFloat(vr, len, 0);
				break;
			case	(int)DcmTags.SLICE_LOCATION_TAG:
				img.SliceLocation = ReadFloat(vr, len, 0);
				break;
			case	(int)DcmTags.POSITION_REFERENCE_INDICATOR_TAG:
				img.PositionReferenceIndicator = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.NUMBER_OF_FRAMES_TAG:
				// An empty value gives 1 frame rather than 0.
				img.NumberOfFrames = ReadInt(vr, len, 1);
				break;
			case	(int)DcmTags.IMAGE_POSITION_PATIENT_TAG:
				img.ImagePosition = ReadFloats(vr, len, null);
				break;
			case	(int)DcmTags.IMAGE_ORIENTATION_PATIENT_TAG:
				img.ImageOrientation = ReadFloats(vr, len, null);
				break;
			case	(int)DcmTags.REFERENCED_FILE_ID_TAG:
				{
					// Only a relative id is joined to dirPath, and no separator is inserted, so
					// dirPath has to end in one. A rejected id leaves ImageFilePath as it was.
					string fileId = ReadString(vr, len, null);
					if( IsRelativeFileId(fileId) )
						img.ImageFilePath = dirPath + fileId;
				}
				break;
			case	(int)DcmTags.IMAGE_TYPE_TAG:
				img.ImageType = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.FILE_SIZE_TAG:
				img.FileSize = ReadInt(vr, len, 0);
				break;
			case	(int)DcmTags.GENERAL_1_TAG:
				img.General1 = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.GENERAL_2_TAG:
				img.General2 = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.GENERAL_3_TAG:
				img.General3 = ReadString(vr, len, null);
				break;

			case	(int)DcmTags.SERIES_INSTANCE_UID_TAG:
				ser.SeriesInstanceUID = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.SERIES_DESCRIPTION_TAG:
				ser.SeriesDescription = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.BODY_PART_EXAMINED_TAG:
				ser.BodyPartExamined = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.CONVERSION_TYPE_TAG:
				ser.ConversionType = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.MODALITY_TAG:
				ser.Modality = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.SERIES_NUMBER_TAG:
				ser.SeriesNumber = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.SERIES_ROW_ID_TAG:
				ser.SeriesRowId = ReadLong(vr, len, 0);
				break;
			case	(int)DcmTags.PROTOCOL_NAME_TAG:
				// This tag goes to the series or the image by the type already read in this item;
				// for other record types the value is skipped.
				if( DirectoryRecordType.Equals("SERIES") )
					ser.ProtocolName = ReadString(vr, len, null);
				else if( DirectoryRecordType.Equals("IMAGE") )
					img.ProtocolName = ReadString(vr, len, null);
				else
					ReadSkip(len);
				break;

			case	(int)DcmTags.STUDY_INSTANCE_UID_TAG:
				std.StudyInstanceUID = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.STUDY_ROW_ID_TAG:
				std.StudyRowId = ReadLong(vr, len, 0);
				break;
			case	(int)DcmTags.STUDY_DESCRIPTION_TAG:
				std.StudyDescription = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.STUDY_ID_TAG:
				std.StudyID = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.STUDY_DATE_TAG:
				std.StudyDate = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.STUDY_TIME_TAG:
				std.StudyTime = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.MODALITIES_IN_STUDY_TAG:
				std.ModalitiesInStudy = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.ACCESSION_NUMBER_TAG:
				std.AccessionNumber = ReadString(vr, len, null);
				break;

			case	(int)DcmTags.PATIENT_ID_TAG:
				pat.PatientID = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.PATIENTS_NAME_TAG:
				pat.PatientName = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.PATIENTS_SEX_TAG:
				pat.PatientSex = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.PATIENTS_BIRTH_DATE_TAG:
				pat.PatientBirthday = ReadString(vr, len, null);
				break;
			case	(int)DcmTags.PATIENTS_AGE_TAG:
				pat.PatientAge = ReadString(vr, len, null);
				break;

			default:
				ReadSkip(len);
				break;
			}
		}

		/// <summary>
		/// Accepts ids that have no colon, no leading slash or backslash, and no segment made only
		/// of dots and spaces. For example, "DIR\IMG1" passes, while "..\x", "C:\x" and "/x" fail.
		/// An empty id passes.
		/// </summary>
		private static bool IsRelativeFileId(string fileId)
		{
			if( fileId.Length == 0 )
				return true;
			if( fileId.IndexOf(':') >= 0 || fileId[0] == '\\' || fileId[0] == '/' )
				return false;
			foreach( string part in fileId.Split(new char[]{'\\', '/'}) )
			{
				if( part.Length > 0 && part.Trim().Trim('.').Trim().Length == 0 )
					return false;
			}
			return true;
		}

		/// <summary>
		/// Files the pending object named by the item's DirectoryRecordType. Image and series
		/// records are dropped while no parent series or study has been saved, and other record
		/// types are ignored.
		/// </summary>
		void AddItem()
		{
			if( DirectoryRecordType.Equals("IMAGE") )
			{
				if( SaveSer != null )	// Add Image
				{
					img.dcmMode = dcmMode;
					img.Server = Server;
					img.dcmData = dcmData;
					img.dcmDataStudy = SaveStd;
					img.dcmDataSeries = SaveSer;
					img.StudyInstanceUID = SaveStd.StudyInstanceUID;
					img.SeriesInstanceUID = SaveSer.SeriesInstanceUID;
					img.StudyRowId = SaveStd.StudyRowId;
					img.SeriesRowId = SaveSer.SeriesRowId;
					img.AccessionNumber = SaveStd.AccessionNumber;
					// A zero SliceLocation falls back to the third ImagePosition value, so
					// position {10, 20, -35.5} gives -35.5.
					if( img.SliceLocation == 0 && img.ImagePosition != null && img.ImagePosition.Length == 3 )
						img.SliceLocation = img.ImagePosition[2];
					SaveSer.AddImage(img);
					// A fresh instance, so the next IMAGE item does not overwrite the image just
					// filed.
					img = new DcmDataImage();
				}
			}
			else if( DirectoryRecordType.Equals("SERIES") )
			{
				if( SaveStd != null )	// Add Series
				{
					ser.dcmMode = dcmMode;
					ser.dcmData = dcmData;
					ser.dcmDataStudy = SaveStd;
					ser.StudyInstanceUID = SaveStd.StudyInstanceUID;
					ser.StudyRowId = SaveStd.StudyRowId;
					ser.AccessionNumber = SaveStd.AccessionNumber;
					// The study's Modality ends up as the modality of the last series read under
					// it.
					SaveStd.Modality = ser.Modality;
					SaveStd.AddSeries(ser);
					SaveSer = ser;
					ser = new DcmDataSeries();
				}
			}
			else if( DirectoryRecordType.Equals("STUDY") )
			{
				// A study already known to dcmData becomes the parent, and the pending std is then
				// kept for the next STUDY item. A new study takes SavePat as its patient, so a
				// PATIENT record has to precede it.
				DcmDataStudy dcmStudy = dcmData.GetStudyData(std.StudyRowId, std.AccessionNumber, std.StudyInstanceUID);
				if( dcmStudy == null )	// Add Study
				{
					std.dcmMode = dcmMode;
					std.dcmData = dcmData;
					std.PatientID = SavePat.PatientID;
					std.dcmDataPatient = SavePat;
					dcmData.AddStudy(std);
					SaveStd = std;
					if( FirstStd == null )
						FirstStd = std;
					std = new DcmDataStudy();
				}
				else
				{
					SaveStd = dcmStudy;
				}
			}
			else if( DirectoryRecordType.Equals("PATIENT") )
			{
				// Patients are matched by PatientID alone.
				DcmDataPatient dcmPatient = dcmData.GetPatientData(pat.PatientID);
				if( dcmPatient == null )	// Add Patient
				{
					pat.dcmMode = dcmMode;
					dcmData.AddPatient(pat);
					SavePat = pat;
					pat = new DcmDataPatient();
				}
				else
				{
					SavePat = dcmPatient;
				}
			}
		}

		/// <summary>
		/// Walks the items of one sequence until a sequence delimiter or the end of data. A
		/// defined-length item ends when the cursor reaches its end, and an undefined one (len -1)
		/// ends at an item delimiter. Nested sequences of defined length are jumped over, and
		/// undefined ones are parsed recursively under their own tag, so their elements are never
		/// stored. Returns true in every case.
		/// </summary>
		bool ParseSQ(uint sq_tag, int sq_len)
		{
			bool IsTag = true;
			int vr = 0;
			int len = 0;
			int len2 = 0;
			int r_last;
			uint tag = 0;

			while(IsTag)
			{
				IsTag = ReadTag(ref tag, ref vr, ref len);
				if( !IsTag ||
					tag == SEQ_DELIMITATION_ITEM_TAG )	// (fffe,e0dd)
					break;
				if( tag == ITEM_TAG )			// fffe,e000
				{
					// With undefined length r_last is not used, which is why the check below tests
					// len first.
					r_last = r_len + len;
					while(IsTag)
					{
						if( len != -1 &&  r_len >= r_last )
							break;
						IsTag = ReadTag(ref tag, ref vr, ref len2);
						if( !IsTag  ||
							tag == ITEM_DELIMITATION_ITEM_TAG )	// fffe,e00d
							break;
						if( vr == _SQ )
						{
							if( len2 != -1 )
								r_len += len2;
							else
								ParseSQ(tag, len2);
							continue;
						}
						if( sq_tag == (uint)DcmTags.DIRECTORY_RECORD_SEQUENCE_TAG )
							SaveItem(tag, vr, len2);
					}	//END WHILE ITEM

					// Runs once per item, after all of its elements have been stored.
					if( sq_tag == (uint)DcmTags.DIRECTORY_RECORD_SEQUENCE_TAG )
						AddItem();
				}
			}	//END WHILE SQ
			return true;
		}


		/// <summary>
		/// Reads the group and element, then either a bare 32-bit length for item and delimiter
		/// tags (vr 0) or a 4-byte VR field. For VRs with a 16-bit length, the last two bytes are
		/// the length. Otherwise a zero in either of those bytes makes the next four bytes the
		/// length, and if both are nonzero the four bytes themselves form it. For example,
		/// 'S','Q',0,0 followed by FF FF FF FF gives len -1.
		/// </summary>
		public bool ReadTag(ref uint tag, ref int vr, ref int len)
		{
			uint gr;
			uint el;

			if( r_len >= r_eof )
				return false;

			gr = (uint)ReadInt16();
			el = (uint)ReadInt16();

			tag = (gr << 16) | el;

			if( tag == ITEM_TAG || tag == ITEM_DELIMITATION_ITEM_TAG || tag == SEQ_DELIMITATION_ITEM_TAG)
			{
				vr = 0;
				len = ReadInt32();
				return true;
			}

			// from vr
			if( r_len + 4 >= r_eof )
				return false;

			byte w0 = r_dat[r_len++];
			byte w1 = r_dat[r_len++];
			byte w2 = r_dat[r_len++];
			byte w3 = r_dat[r_len++];
			vr = (w0 << 8) + w1;
			if( VRs.IsLengthField16Bit(vr) )
			{
				if( endian == _LITTLE_ENDIAN )
					len = ( w3 << 8 ) + w2;
				else
					len = ( w2 << 8 ) + w3;
			}
			else
			{
				if (w2 == 0 || w3 == 0)
					len = ReadInt32();
				else if (endian == _LITTLE_ENDIAN)
					len = ( w3 << 24 ) + ( w2 << 16 ) + ( w1 << 8 ) + w0;
				else
					len = ( w0 << 24 ) + ( w1 << 16 ) + ( w2 << 8 ) + w3;
			}
			return true;
		}

		/// <summary>
		/// Reads four bytes as a length and sets vr to 0. Past the end, each byte reads as 0.
		/// </summary>
		public int ReadLength32(ref int vr)
		{
			int w0 = ReadBytes();
			int w1 = ReadBytes();
			int w2 = ReadBytes();
			int w3 = ReadBytes();
			vr = 0;
			if( endian == _LITTLE_ENDIAN )
				return ( w3 << 24 ) + ( w2 << 16 ) + ( w1 << 8 ) + w0;
			else
				return ( w0 << 24 ) + ( w1 << 16 ) + ( w2 << 8 ) + w3;
		}


		public DcmDataStudy AddDicomdir(DcmData dat, StudyData studyData, string dirPath, byte[] dirData, DcmData.DcmMode dcmMode)
		{
			// Empty or null arguments add nothing and return null. Of studyData, only Server is
			// used here.
			if( dirPath == null || dirPath.Equals("") || dirData == null || dirData.Length == 0 )
				return null;

			this.dcmMode = dcmMode;
			dcmData = dat;
			this.dirPath = dirPath;
			r_dat = dirData;
			r_eof = dirData.Length;
			r_len = 0;
			endian = _LITTLE_ENDIAN;
			Server = studyData.Server;

			uint tag = UNDEFINED_TAG;
			int vr = 0;
			int len = 0;

			// File Meta Info
			r_len += 128;	// File-Preamble
			r_len += 4;		// "DICM"Prefix

			try
			{
				bool IsTag = true;
				while(IsTag)
				{
					IsTag = ReadTag(ref tag, ref vr, ref len);
					if( !IsTag )
						break;
					// Every top-level sequence goes to ParseSQ, but only the directory record
					// sequence has its elements stored. Other elements are jumped over by length.
					if( vr == _SQ )
					{
						bool IsSQ = ParseSQ(tag, len);
						if(IsSQ)
							continue;
						else
							break;
					}
					else
					{
						r_len += len;
					}
				}	//END WHILE FILE
			}
			catch (System.Exception)
			{

			}

			// ソート
			for( int i = 0; i < dcmData.DcmDataStudyList.Length; i++ )
			{
				// Covers every study in dcmData, including studies added earlier, not only those
				// from this DICOMDIR. Images are ordered by instance number.
				DcmDataStudy dcmDataStudy = dcmData.DcmDataStudyList[i];
				dcmDataStudy.SortSeries();
				for( int j = 0; j < dcmDataStudy.DcmDataSeriesList.Length; j++ )
				{
					dcmDataStudy.DcmDataSeriesList[j].SortImage(DcmImageSort.SORT_TYPE.INSTANCE_NUMBER);
				}
			}
			// The first study this reader has added, or null if every study it read already
			// existed.
			return FirstStd;
		}
	}
}
