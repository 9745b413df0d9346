/*
 * Holds one Image row as public fields named and ordered like the columns in Image. The class is
 * marked [System.Serializable], so serializers that honor that attribute can write and read all of
 * its public fields. The three row ids are long, and Status and FileSize are int, each starting at
 * -1. Every other field is a string left null until set, including the three dates that Image
 * types as DateTime.
 */
using Mivotix.Data;
using SqlClientEx;
using System;
using System.Data.SqlClient;

namespace Mivotix.Data.Table
{
	// Missing validate long, int value

/// <summary>
/// Table name: Image, Image
/// </summary>
[System.Serializable] public class ImageData
{

	/// <summary>
	/// The three ids keep -1 until assigned, one for each BigInt id column in Image.
	/// </summary>
	public long ImageRowId = -1;
	public long SeriesRowId = -1;
	public long StudyRowId = -1;
	public int Status = -1;
	public string Archive;
	public string Storage;
	public string ImagePath;
	/// <summary>
	/// FileSize is int to match the Int column in Image, so sizes above 2,147,483,647 can't be
	/// held.
	/// </summary>
	public int FileSize = -1;
	public string AccessDate;
	public string InsertDate;
	public string UpdateDate;
	public string TransferSyntaxUID;
	public string ImageType;
	public string ProtocolName;
	public string SeriesTime;
	public string SOPClassUID;
	public string SOPInstanceUID;
	public string AcquisitionDate;
	public string AcquisitionTime;
	public string AccessionNumber;
	public string StudyInstanceUID;
	public string SeriesInstanceUID;
	public string StudyID;
	public string SeriesNumber;
	public string InstanceNumber;
	public string ImagePosition;
	public string ImageOrientation;
	public string FrameOfReferenceUID;
	public string SamplesPerPixel;
	public string PhotometricInterpretation;
	public string PlanarConfiguration;
	public string NumberOfFrames;
	public string Rows;
	public string Columns;
	public string PixelSpacing;
	public string BitsAllocated;
	public string BitsStored;
	public string WindowCenter;
	public string WindowWidth;
	public string RescaleIntercept;
	public string RescaleSlope;
	public string RescaleType;
	public string SpecificCharacterSet;
	public string InstanceCreationDate;
	public string InstanceCreationTime;
	public string InstanceCreatorUID;
	public string ContentDate;
	public string ContentTime;
	public string ScanningSeq;
	public string SeqVariant;
	public string ScanOptions;
	public string MRAcquisitionType;
	public string SliceThickness;
	public string EchoTime;
	public string EchoNumber;
	public string AcquisitionNumber;
	public string TemporalPositionIdentifier;
	public string NumberOfTemporalPositions;
	public string PositionReferenceIndicator;
	public string SliceLocation;
	public string PixelAspectRatio;
	public string General1;
	public string General2;
	public string General3;
}

}
