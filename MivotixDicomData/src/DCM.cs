/*
 * Packs each tag with the group number in the upper 16 bits and the element number in the lower
 * 16, the same form Dataset's parser builds from each element header. AccessionNumber 0x00080050
 * is element (0008,0050). Callers pass these to Dataset getters such as GetString.
 */
namespace Mivotix.Dicom.Data.Decode
{
    /// <summary>
    /// 标签常量（登记检查/序列时读取的属性）
    /// </summary>
    public static class DCM
    {
        public const uint AccessionNumber = 0x00080050u;
        public const uint BodyPartExamined = 0x00180015u;
        public const uint ConversionType = 0x00080064u;
        public const uint DeviceSerialNumber = 0x00181000u;
        public const uint InstitutionName = 0x00080080u;
        public const uint Manufacturer = 0x00080070u;
        public const uint ManufacturerModelName = 0x00081090u;
        public const uint Modality = 0x00080060u;
        public const uint OperatorName = 0x00081070u;
        public const uint PatientAge = 0x00101010u;
        public const uint PatientBirthDate = 0x00100030u;
        public const uint PatientID = 0x00100020u;
        public const uint PatientName = 0x00100010u;
        public const uint PatientPosition = 0x00185100u;
        public const uint PatientSex = 0x00100040u;
        public const uint PatientWeight = 0x00101030u;
        public const uint PerformingPhysicianName = 0x00081050u;
        public const uint ProtocolName = 0x00181030u;
        public const uint ReferringPhysicianName = 0x00080090u;
        public const uint SeriesDate = 0x00080021u;
        public const uint SeriesDescription = 0x0008103Eu;
        public const uint SeriesInstanceUID = 0x0020000Eu;
        public const uint SeriesNumber = 0x00200011u;
        public const uint SeriesTime = 0x00080031u;
        public const uint SoftwareVersion = 0x00181020u;
        public const uint SpecificCharacterSet = 0x00080005u;
        public const uint StationName = 0x00081010u;
        public const uint StudyComments = 0x00324000u;
        public const uint StudyDate = 0x00080020u;
        public const uint StudyDescription = 0x00081030u;
        public const uint StudyID = 0x00200010u;
        public const uint StudyInstanceUID = 0x0020000Du;
        public const uint StudyTime = 0x00080030u;
        /// <summary>
        /// Read stores group 0002 in the file meta information, not in the dataset itself.
        /// Dataset.Find falls back to the meta for this tag.
        /// </summary>
        public const uint TransferSyntaxUID = 0x00020010u;
    }
}
