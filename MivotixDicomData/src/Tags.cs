/*
 * DICOM tag numbers as 32-bit constants, with the group in the high 16 bits and the element in the
 * low 16 bits, so 0x0020000D is (0020,000D). Four holders overlap: the same number can appear
 * under several of them, for example StudyInstanceUID in Tags, Tag and DcmTag. Code may therefore
 * use whichever holder is at hand. DcmTag is an enum, so its members must be cast to uint before
 * being used as tags. UIDs holds transfer syntax UID strings, including two aliases that share one
 * value.
 */
namespace Mivotix.Dicom.Data
{
    /// <summary>
    /// 标签常量（文件元信息、DICOMDIR记录和产品私有标签）
    /// 私有标签放在奇数组0009，DICOMDIR写入方(Dicomdir)和读取方(DcmTags)共用同一数值
    /// </summary>
    public static class Tags
    {
        /// <summary>
        /// Members are in alphabetical order, not tag order; group 0002 file meta, group 0004
        /// DICOMDIR and group 0009 private entries are mixed in by name.
        /// </summary>
        public const uint AccessionNumber = 0x00080050u;
        public const uint AcquisitionDate = 0x00080022u;
        public const uint AcquisitionNumber = 0x00200012u;
        public const uint AcquisitionTime = 0x00080032u;
        public const uint BodyPartExamined = 0x00180015u;
        public const uint ContentDate = 0x00080023u;
        public const uint ContentTime = 0x00080033u;
        public const uint ConversionType = 0x00080064u;
        /// <summary>
        /// The group 0004 constants describe the DICOMDIR record sequence and the byte offsets that
        /// link records together.
        /// </summary>
        public const uint DirectoryRecordSequence = 0x00041220u;
        public const uint DirectoryRecordType = 0x00041430u;
        /// <summary>
        /// Same number as DcmTag.EchoNumber; only the member names differ.
        /// </summary>
        public const uint EchoNumbers = 0x00180086u;
        public const uint EchoTime = 0x00180081u;
        public const uint FileMetaInformationVersion = 0x00020001u;
        public const uint FileSetConsistencyFlag = 0x00041212u;
        public const uint FileSetID = 0x00041130u;
        /// <summary>
        /// Private group 0009 entries sit at elements 1001 to 1007: three row ids at 1001 to 1003,
        /// General1 to General3 at 1004 to 1006, and FileSize at 1007.
        /// </summary>
        public const uint FileSize = 0x00091007u;
        public const uint General1 = 0x00091004u;
        public const uint General2 = 0x00091005u;
        public const uint General3 = 0x00091006u;
        /// <summary>
        /// 0x00200013 is the same number that DcmTag calls InstanceNumber.
        /// </summary>
        public const uint ImageNumber = 0x00200013u;
        /// <summary>
        /// Matches DcmTag.ImageOrientation, and ImagePositionPatient below matches
        /// DcmTag.ImagePosition.
        /// </summary>
        public const uint ImageOrientationPatient = 0x00200037u;
        public const uint ImagePositionPatient = 0x00200032u;
        public const uint ImageType = 0x00080008u;
        public const uint ImplementationClassUID = 0x00020012u;
        public const uint ImplementationVersionName = 0x00020013u;
        public const uint MediaStorageSOPClassUID = 0x00020002u;
        public const uint MediaStorageSOPInstanceUID = 0x00020003u;
        public const uint ModalitiesInStudy = 0x00080061u;
        public const uint Modality = 0x00080060u;
        public const uint NumberOfFrames = 0x00280008u;
        public const uint NumberOfTemporalPositions = 0x00200105u;
        /// <summary>
        /// These offsets point to records within the DICOMDIR file and are read or written as
        /// offset values, not as record indexes.
        /// </summary>
        public const uint OffsetOfFirstRootDirectoryRecord = 0x00041200u;
        public const uint OffsetOfLastRootDirectoryRecord = 0x00041202u;
        public const uint OffsetOfReferencedLowerLevelDirectoryEntity = 0x00041420u;
        public const uint OffsetOfTheNextDirectoryRecord = 0x00041400u;
        public const uint PatientBirthDate = 0x00100030u;
        public const uint PatientID = 0x00100020u;
        public const uint PatientName = 0x00100010u;
        public const uint PatientSex = 0x00100040u;
        public const uint PatientWeight = 0x00101030u;
        public const uint PhotometricInterpretation = 0x00280004u;
        public const uint PixelData = 0x7FE00010u;
        public const uint PositionReferenceIndicator = 0x00201040u;
        public const uint ProtocolName = 0x00181030u;
        public const uint RecordInUseFlag = 0x00041410u;
        /// <summary>
        /// The three row id tags share group 0009 with FileSize and General1 to General3, so
        /// element numbers must stay distinct across all seven.
        /// </summary>
        public const uint RefImageRowId = 0x00091003u;
        public const uint RefSeriesRowId = 0x00091002u;
        public const uint RefStudyRowId = 0x00091001u;
        public const uint ReferencedFileID = 0x00041500u;
        public const uint ReferencedSOPClassUIDInFile = 0x00041510u;
        public const uint ReferencedSOPInstanceUIDInFile = 0x00041511u;
        public const uint ReferencedTransferSyntaxInstanceUID = 0x00041512u;
        public const uint SeriesDate = 0x00080021u;
        public const uint SeriesDescription = 0x0008103Eu;
        public const uint SeriesInstanceUID = 0x0020000Eu;
        public const uint SeriesNumber = 0x00200011u;
        public const uint SeriesTime = 0x00080031u;
        public const uint SliceLocation = 0x00201041u;
        public const uint SliceThickness = 0x00180050u;
        public const uint SpecificCharacterSet = 0x00080005u;
        public const uint StudyDate = 0x00080020u;
        public const uint StudyDescription = 0x00081030u;
        public const uint StudyID = 0x00200010u;
        public const uint StudyInstanceUID = 0x0020000Du;
        public const uint StudyTime = 0x00080030u;
        public const uint TemporalPositionIdentifier = 0x00200100u;
        /// <summary>
        /// TransferSyntaxUID is a group 0002 file meta element, as opposed to the dataset tags
        /// around it.
        /// </summary>
        public const uint TransferSyntaxUID = 0x00020010u;
    }

    /// <summary>
    /// 标签常量（检索结果、调色板和像素）
    /// </summary>
    public static class Tag
    {
        /// <summary>
        /// Holds the keys used by the C-FIND queries and by palette and pixel handling; its values
        /// repeat those in Tags and DcmTag for the same attributes.
        /// </summary>
        public const uint AccessionNumber = 0x00080050u;
        /// <summary>
        /// Red, green and blue palette LUT data are elements 1201, 1202 and 1203 of group 0028.
        /// </summary>
        public const uint BluePaletteColorLookupTableData = 0x00281203u;
        public const uint GreenPaletteColorLookupTableData = 0x00281202u;
        public const uint ModalitiesInStudy = 0x00080061u;
        public const uint Modality = 0x00080060u;
        public const uint NumberOfFrames = 0x00280008u;
        /// <summary>
        /// The series count key is 1209, while the study-level instance and series counts below are
        /// 1208 and 1206.
        /// </summary>
        public const uint NumberOfSeriesRelatedInstances = 0x00201209u;
        public const uint NumberOfStudyRelatedInstances = 0x00201208u;
        public const uint NumberOfStudyRelatedSeries = 0x00201206u;
        public const uint PatientBirthDate = 0x00100030u;
        public const uint PatientID = 0x00100020u;
        public const uint PatientName = 0x00100010u;
        public const uint PatientSex = 0x00100040u;
        public const uint PixelData = 0x7FE00010u;
        public const uint RedPaletteColorLookupTableData = 0x00281201u;
        public const uint SeriesDescription = 0x0008103Eu;
        public const uint SeriesInstanceUID = 0x0020000Eu;
        public const uint SeriesNumber = 0x00200011u;
        public const uint StudyDate = 0x00080020u;
        public const uint StudyDescription = 0x00081030u;
        public const uint StudyID = 0x00200010u;
        public const uint StudyInstanceUID = 0x0020000Du;
        public const uint StudyTime = 0x00080030u;
        /// <summary>
        /// 0x00283010 is the VOI LUT Sequence, which holds items rather than a single value.
        /// </summary>
        public const uint VOILUT = 0x00283010u;
    }

    /// <summary>
    /// 标签常量（像素模块）
    /// </summary>
    public static class HexTags
    {
        /// <summary>
        /// Holds only the pixel module tags, with the same numbers as in DcmTag.
        /// </summary>
        public const uint BitsAllocated = 0x00280100u;
        public const uint BitsStored = 0x00280101u;
        public const uint Columns = 0x00280011u;
        public const uint PhotometricInterpretation = 0x00280004u;
        public const uint PixelData = 0x7FE00010u;
        public const uint Rows = 0x00280010u;
        public const uint SamplesPerPixel = 0x00280002u;
    }

    /// <summary>
    /// 标签常量（图像属性），调用方写作 (uint)DcmTag.X
    /// </summary>
    public enum DcmTag : uint
    {
        /// <summary>
        /// Because the enum's underlying type is uint, a cast such as (uint)DcmTag.Rows gives
        /// 0x00280010 with no change of value.
        /// </summary>
        AccessionNumber = 0x00080050u,
        AcquisitionDate = 0x00080022u,
        AcquisitionMatrix = 0x00181310u,
        AcquisitionNumber = 0x00200012u,
        AcquisitionTime = 0x00080032u,
        BitsAllocated = 0x00280100u,
        BitsStored = 0x00280101u,
        BodyPartExamined = 0x00180015u,
        CineRate = 0x00180040u,
        Columns = 0x00280011u,
        ConversionType = 0x00080064u,
        DerivationDescription = 0x00082111u,
        EchoNumber = 0x00180086u,
        EchoTime = 0x00180081u,
        Exposure = 0x00181152u,
        ExposureTime = 0x00181150u,
        FlipAngle = 0x00181314u,
        FrameOfReferenceUID = 0x00200052u,
        FrameTime = 0x00181063u,
        HighBit = 0x00280102u,
        ImageOrientation = 0x00200037u,
        ImagePosition = 0x00200032u,
        ImageType = 0x00080008u,
        InstanceNumber = 0x00200013u,
        InstitutionName = 0x00080080u,
        KVP = 0x00180060u,
        ModalitiesInStudy = 0x00080061u,
        Modality = 0x00080060u,
        NumberOfFrames = 0x00280008u,
        /// <summary>
        /// NumberOfImages and NumberOfSeries use the study-level count tags 0x00201208 and
        /// 0x00201206, the same numbers as Tag.NumberOfStudyRelatedInstances and
        /// NumberOfStudyRelatedSeries.
        /// </summary>
        NumberOfImages = 0x00201208u,
        NumberOfSeries = 0x00201206u,
        NumberOfTemporalPositions = 0x00200105u,
        OperatorName = 0x00081070u,
        PatientAge = 0x00101010u,
        PatientBirthDate = 0x00100030u,
        PatientID = 0x00100020u,
        PatientName = 0x00100010u,
        PatientSex = 0x00100040u,
        PatientWeight = 0x00101030u,
        PhotometricInterpretation = 0x00280004u,
        PixelRepresentation = 0x00280103u,
        PixelSpacing = 0x00280030u,
        PlanarConfiguration = 0x00280006u,
        PositionReferenceIndicator = 0x00201040u,
        ProtocolName = 0x00181030u,
        ReceiveCoilName = 0x00181250u,
        RecommendedDisplayFrameRate = 0x00082144u,
        ReconstructionDiameter = 0x00181100u,
        ReferringPhysicianName = 0x00080090u,
        RepetitionTime = 0x00180080u,
        RescaleIntercept = 0x00281052u,
        RescaleSlope = 0x00281053u,
        RescaleType = 0x00281054u,
        RevolutionTime = 0x00189305u,
        Rows = 0x00280010u,
        SOPClassUID = 0x00080016u,
        SOPInstanceUID = 0x00080018u,
        SamplesPerPixel = 0x00280002u,
        SeriesDescription = 0x0008103Eu,
        SeriesInstanceUID = 0x0020000Eu,
        SeriesNumber = 0x00200011u,
        SliceLocation = 0x00201041u,
        SliceThickness = 0x00180050u,
        SpacingBetweenSlices = 0x00180088u,
        StudyDate = 0x00080020u,
        StudyDescription = 0x00081030u,
        StudyID = 0x00200010u,
        StudyInstanceUID = 0x0020000Du,
        StudyTime = 0x00080030u,
        TemporalPositionIdentifier = 0x00200100u,
        /// <summary>
        /// TransferSyntaxUID is also in the enum, even though it is a file meta element rather than
        /// an image attribute.
        /// </summary>
        TransferSyntaxUID = 0x00020010u,
        WindowCenter = 0x00281050u,
        WindowWidth = 0x00281051u,
        XRayTubeCurrent = 0x00181151u,
    }

    /// <summary>
    /// 传输语法UID
    /// </summary>
    public static class UIDs
    {
        /// <summary>
        /// Implicit VR Little Endian is the transfer syntax every DICOM implementation must
        /// support.
        /// </summary>
        public const string ImplicitVRLittleEndian = "1.2.840.10008.1.2";
        public const string ExplicitVRLittleEndian = "1.2.840.10008.1.2.1";
        public const string DeflatedExplicitVRLittleEndian = "1.2.840.10008.1.2.1.99";
        /// <summary>
        /// This alias has the same value as DeflatedExplicitVRLittleEndian, so comparing against
        /// either matches the same transfer syntax.
        /// </summary>
        public const string ExplicitVRLittleEndianDefl = DeflatedExplicitVRLittleEndian;
        public const string ExplicitVRBigEndian = "1.2.840.10008.1.2.2";
        public const string JPEGBaseline = "1.2.840.10008.1.2.4.50";
        /// <summary>
        /// Alias of JPEGBaseline with the same value.
        /// </summary>
        public const string JPEGBaseline1 = JPEGBaseline;
        public const string JPEGExtended24 = "1.2.840.10008.1.2.4.51";
        /// <summary>
        /// .57 is JPEG Lossless process 14; JPEGLossless below (.70) is its first-order prediction
        /// variant, which is a different UID.
        /// </summary>
        public const string JPEGLossless14 = "1.2.840.10008.1.2.4.57";
        public const string JPEGLossless = "1.2.840.10008.1.2.4.70";
        public const string JPEGLSLossless = "1.2.840.10008.1.2.4.80";
        public const string JPEGLSNearLossless = "1.2.840.10008.1.2.4.81";
        public const string JPEG2000Lossless = "1.2.840.10008.1.2.4.90";
        public const string JPEG2000Lossy = "1.2.840.10008.1.2.4.91";
        public const string RLELossless = "1.2.840.10008.1.2.5";
    }
}
