/*
 * Describes the Image table for SQL access: its name and one static SqlColumn per column, each
 * giving the column name, which equals the field name, and its SqlDbType, with an empty third
 * argument throughout. The three row ids are BigInt, Status and FileSize are Int, the three
 * bookkeeping dates are DateTime, and every remaining column is VarChar. The static fields are set
 * up once, on first use, and shared by every caller. ImageData mirrors these columns with one
 * field each, under the same names and in the same order.
 */
using Mivotix.Data;
using SqlClientEx;
using System;
using System.Data;
using System.Data.SqlClient;

namespace Mivotix.Data.Table
{
/// <summary>
/// Table name: Image, Image
/// </summary>
public class Image
{

	// Table name

	public static string TableName = "Image";


	// Columns

	public static SqlColumn ImageRowId = new SqlColumn("ImageRowId", SqlDbType.BigInt, "");
	/// <summary>
	/// SeriesRowId and StudyRowId are BigInt like ImageRowId, matching the long fields of the same
	/// names in ImageData.
	/// </summary>
	public static SqlColumn SeriesRowId = new SqlColumn("SeriesRowId", SqlDbType.BigInt, "");
	public static SqlColumn StudyRowId = new SqlColumn("StudyRowId", SqlDbType.BigInt, "");
	/// <summary>
	/// Status is Int, but unlike FetchJob this class defines no status codes for it.
	/// </summary>
	public static SqlColumn Status = new SqlColumn("Status", SqlDbType.Int, "");
	/// <summary>
	/// Archive, Storage and ImagePath are VarChar text columns, held as strings in ImageData.
	/// </summary>
	public static SqlColumn Archive = new SqlColumn("Archive", SqlDbType.VarChar, "");
	public static SqlColumn Storage = new SqlColumn("Storage", SqlDbType.VarChar, "");
	public static SqlColumn ImagePath = new SqlColumn("ImagePath", SqlDbType.VarChar, "");
	/// <summary>
	/// FileSize is Int, so it holds at most 2,147,483,647, the same limit as the int
	/// ImageData.FileSize.
	/// </summary>
	public static SqlColumn FileSize = new SqlColumn("FileSize", SqlDbType.Int, "");
	/// <summary>
	/// AccessDate, InsertDate and UpdateDate are the only DateTime columns; later date and time
	/// columns such as AcquisitionDate are VarChar.
	/// </summary>
	public static SqlColumn AccessDate = new SqlColumn("AccessDate", SqlDbType.DateTime, "");
	public static SqlColumn InsertDate = new SqlColumn("InsertDate", SqlDbType.DateTime, "");
	public static SqlColumn UpdateDate = new SqlColumn("UpdateDate", SqlDbType.DateTime, "");
	/// <summary>
	/// From here on every column is VarChar, even the numeric-looking ones, so SQL compares and
	/// sorts them as text.
	/// </summary>
	public static SqlColumn TransferSyntaxUID = new SqlColumn("TransferSyntaxUID", SqlDbType.VarChar, "");
	public static SqlColumn ImageType = new SqlColumn("ImageType", SqlDbType.VarChar, "");
	public static SqlColumn ProtocolName = new SqlColumn("ProtocolName", SqlDbType.VarChar, "");
	public static SqlColumn SeriesTime = new SqlColumn("SeriesTime", SqlDbType.VarChar, "");
	/// <summary>
	/// SOPClassUID, SOPInstanceUID and the other UID columns are VarChar, so matching on them
	/// compares exact text.
	/// </summary>
	public static SqlColumn SOPClassUID = new SqlColumn("SOPClassUID", SqlDbType.VarChar, "");
	public static SqlColumn SOPInstanceUID = new SqlColumn("SOPInstanceUID", SqlDbType.VarChar, "");
	public static SqlColumn AcquisitionDate = new SqlColumn("AcquisitionDate", SqlDbType.VarChar, "");
	public static SqlColumn AcquisitionTime = new SqlColumn("AcquisitionTime", SqlDbType.VarChar, "");
	public static SqlColumn AccessionNumber = new SqlColumn("AccessionNumber", SqlDbType.VarChar, "");
	public static SqlColumn StudyInstanceUID = new SqlColumn("StudyInstanceUID", SqlDbType.VarChar, "");
	public static SqlColumn SeriesInstanceUID = new SqlColumn("SeriesInstanceUID", SqlDbType.VarChar, "");
	public static SqlColumn StudyID = new SqlColumn("StudyID", SqlDbType.VarChar, "");
	public static SqlColumn SeriesNumber = new SqlColumn("SeriesNumber", SqlDbType.VarChar, "");
	public static SqlColumn InstanceNumber = new SqlColumn("InstanceNumber", SqlDbType.VarChar, "");
	public static SqlColumn ImagePosition = new SqlColumn("ImagePosition", SqlDbType.VarChar, "");
	public static SqlColumn ImageOrientation = new SqlColumn("ImageOrientation", SqlDbType.VarChar, "");
	public static SqlColumn FrameOfReferenceUID = new SqlColumn("FrameOfReferenceUID", SqlDbType.VarChar, "");
	public static SqlColumn SamplesPerPixel = new SqlColumn("SamplesPerPixel", SqlDbType.VarChar, "");
	public static SqlColumn PhotometricInterpretation = new SqlColumn("PhotometricInterpretation", SqlDbType.VarChar, "");
	public static SqlColumn PlanarConfiguration = new SqlColumn("PlanarConfiguration", SqlDbType.VarChar, "");
	public static SqlColumn NumberOfFrames = new SqlColumn("NumberOfFrames", SqlDbType.VarChar, "");
	/// <summary>
	/// As text, a Rows value of '512' sorts before '64', because '5' is compared with '6' first.
	/// </summary>
	public static SqlColumn Rows = new SqlColumn("Rows", SqlDbType.VarChar, "");
	public static SqlColumn Columns = new SqlColumn("Columns", SqlDbType.VarChar, "");
	public static SqlColumn PixelSpacing = new SqlColumn("PixelSpacing", SqlDbType.VarChar, "");
	public static SqlColumn BitsAllocated = new SqlColumn("BitsAllocated", SqlDbType.VarChar, "");
	public static SqlColumn BitsStored = new SqlColumn("BitsStored", SqlDbType.VarChar, "");
	public static SqlColumn WindowCenter = new SqlColumn("WindowCenter", SqlDbType.VarChar, "");
	public static SqlColumn WindowWidth = new SqlColumn("WindowWidth", SqlDbType.VarChar, "");
	public static SqlColumn RescaleIntercept = new SqlColumn("RescaleIntercept", SqlDbType.VarChar, "");
	public static SqlColumn RescaleSlope = new SqlColumn("RescaleSlope", SqlDbType.VarChar, "");
	public static SqlColumn RescaleType = new SqlColumn("RescaleType", SqlDbType.VarChar, "");
	public static SqlColumn SpecificCharacterSet = new SqlColumn("SpecificCharacterSet", SqlDbType.VarChar, "");
	/// <summary>
	/// InstanceCreationDate and InstanceCreationTime are separate VarChar columns, so unlike the
	/// DateTime bookkeeping columns the date and the time are not held in one value.
	/// </summary>
	public static SqlColumn InstanceCreationDate = new SqlColumn("InstanceCreationDate", SqlDbType.VarChar, "");
	public static SqlColumn InstanceCreationTime = new SqlColumn("InstanceCreationTime", SqlDbType.VarChar, "");
	public static SqlColumn InstanceCreatorUID = new SqlColumn("InstanceCreatorUID", SqlDbType.VarChar, "");
	public static SqlColumn ContentDate = new SqlColumn("ContentDate", SqlDbType.VarChar, "");
	public static SqlColumn ContentTime = new SqlColumn("ContentTime", SqlDbType.VarChar, "");
	public static SqlColumn ScanningSeq = new SqlColumn("ScanningSeq", SqlDbType.VarChar, "");
	public static SqlColumn SeqVariant = new SqlColumn("SeqVariant", SqlDbType.VarChar, "");
	public static SqlColumn ScanOptions = new SqlColumn("ScanOptions", SqlDbType.VarChar, "");
	public static SqlColumn MRAcquisitionType = new SqlColumn("MRAcquisitionType", SqlDbType.VarChar, "");
	/// <summary>
	/// SliceThickness and the other measurement columns compare as text, so '10.0' sorts before
	/// '2.5'.
	/// </summary>
	public static SqlColumn SliceThickness = new SqlColumn("SliceThickness", SqlDbType.VarChar, "");
	public static SqlColumn EchoTime = new SqlColumn("EchoTime", SqlDbType.VarChar, "");
	/// <summary>
	/// EchoNumber, AcquisitionNumber and the temporal position columns are numeric-looking text
	/// too, so '2' sorts after '10'.
	/// </summary>
	public static SqlColumn EchoNumber = new SqlColumn("EchoNumber", SqlDbType.VarChar, "");
	public static SqlColumn AcquisitionNumber = new SqlColumn("AcquisitionNumber", SqlDbType.VarChar, "");
	public static SqlColumn TemporalPositionIdentifier = new SqlColumn("TemporalPositionIdentifier", SqlDbType.VarChar, "");
	public static SqlColumn NumberOfTemporalPositions = new SqlColumn("NumberOfTemporalPositions", SqlDbType.VarChar, "");
	public static SqlColumn PositionReferenceIndicator = new SqlColumn("PositionReferenceIndicator", SqlDbType.VarChar, "");
	public static SqlColumn SliceLocation = new SqlColumn("SliceLocation", SqlDbType.VarChar, "");
	public static SqlColumn PixelAspectRatio = new SqlColumn("PixelAspectRatio", SqlDbType.VarChar, "");
	/// <summary>
	/// General1, General2 and General3 are the last three columns, VarChar like the rest, and match
	/// the last three string fields of ImageData.
	/// </summary>
	public static SqlColumn General1 = new SqlColumn("General1", SqlDbType.VarChar, "");
	public static SqlColumn General2 = new SqlColumn("General2", SqlDbType.VarChar, "");
	public static SqlColumn General3 = new SqlColumn("General3", SqlDbType.VarChar, "");
}

}
