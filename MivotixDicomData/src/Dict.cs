/*
 * Supplies numeric tag constants for reading directory records, and helpers that classify a VR.
 * Each VR is packed from its two characters into one int. VRs tests membership by scanning a
 * space-separated list of two-letter codes.
 */
namespace Mivotix.Dicom.Dict
{
    /// <summary>
    /// DICOMDIR读取用的标签，私有标签与Tags的数值相同
    /// </summary>
    public enum DcmTags : uint
    {
        DIRECTORY_RECORD_SEQUENCE_TAG = 0x00041220u,
        DIRECTORY_RECORD_TYPE_TAG = 0x00041430u,
        ACCESSION_NUMBER_TAG = 0x00080050u,
        ACQUISITION_DATE_TAG = 0x00080022u,
        ACQUISITION_NUMBER_TAG = 0x00200012u,
        ACQUISITION_TIME_TAG = 0x00080032u,
        BODY_PART_EXAMINED_TAG = 0x00180015u,
        CONTENT_DATE_TAG = 0x00080023u,
        CONTENT_TIME_TAG = 0x00080033u,
        CONVERSION_TYPE_TAG = 0x00080064u,
        ECHO_NUMBER_TAG = 0x00180086u,
        ECHO_TIME_TAG = 0x00180081u,
        FILE_SIZE_TAG = 0x00091007u,
        GENERAL_1_TAG = 0x00091004u,
        GENERAL_2_TAG = 0x00091005u,
        GENERAL_3_TAG = 0x00091006u,
        IMAGE_ORIENTATION_PATIENT_TAG = 0x00200037u,
        IMAGE_POSITION_PATIENT_TAG = 0x00200032u,
        IMAGE_ROW_ID_TAG = 0x00091003u,
        IMAGE_TYPE_TAG = 0x00080008u,
        INSTANCE_NUMBER_TAG = 0x00200013u,
        MODALITIES_IN_STUDY_TAG = 0x00080061u,
        MODALITY_TAG = 0x00080060u,
        NUMBER_OF_FRAMES_TAG = 0x00280008u,
        NUMBER_OF_TEMPORAL_POSITIONS_TAG = 0x00200105u,
        PATIENTS_AGE_TAG = 0x00101010u,
        PATIENTS_BIRTH_DATE_TAG = 0x00100030u,
        PATIENTS_NAME_TAG = 0x00100010u,
        PATIENTS_SEX_TAG = 0x00100040u,
        PATIENT_ID_TAG = 0x00100020u,
        POSITION_REFERENCE_INDICATOR_TAG = 0x00201040u,
        PROTOCOL_NAME_TAG = 0x00181030u,
        REFERENCED_FILE_ID_TAG = 0x00041500u,
        REFERENCED_SOP_CLASS_UID_IN_FILE_TAG = 0x00041510u,
        REFERENCED_SOP_INSTANCE_UID_IN_FILE_TAG = 0x00041511u,
        REFERENCED_TRANSFER_SYNTAX_UID_IN_FILE_TAG = 0x00041512u,
        SERIES_DESCRIPTION_TAG = 0x0008103Eu,
        SERIES_INSTANCE_UID_TAG = 0x0020000Eu,
        SERIES_NUMBER_TAG = 0x00200011u,
        SERIES_ROW_ID_TAG = 0x00091002u,
        SERIES_TIME_TAG = 0x00080031u,
        SLICE_LOCATION_TAG = 0x00201041u,
        SLICE_THICKNESS_TAG = 0x00180050u,
        STUDY_DATE_TAG = 0x00080020u,
        STUDY_DESCRIPTION_TAG = 0x00081030u,
        STUDY_ID_TAG = 0x00200010u,
        STUDY_INSTANCE_UID_TAG = 0x0020000Du,
        STUDY_ROW_ID_TAG = 0x00091001u,
        STUDY_TIME_TAG = 0x00080030u,
        TEMPORAL_POSITION_IDENTIFIER_TAG = 0x00200100u,

    }

    /// <summary>
    /// VR判断，VR按 (c0 &lt;&lt; 8) | c1 打包，例如 "SQ" = 0x5351
    /// </summary>
    public static class VRs
    {
        /// <summary>
        /// A string shorter than two characters throws; only the first two characters are used.
        /// </summary>
        internal static int Pack(string vr)
        {
            return (vr[0] << 8) | vr[1];
        }

        internal static bool In(int vr, string list)
        {
            // Steps three characters at a time, because each code is two letters followed by one
            // space. For "AE AS", i=0 reads "AE" and i=3 reads "AS", and i=6 stops the loop.
            for (int i = 0; i + 1 < list.Length; i += 3)
            {
                if (Pack(list.Substring(i, 2)) == vr)
                    return true;
            }
            return false;
        }

        public static bool IsStringValue(int vr)
        {
            // Returns true only for VRs whose value is character text.
            return In(vr, "AE AS CS DA DS DT IS LO LT PN SH ST TM UI UT UC UR");
        }

        /// <summary>
        /// Explicit VR时长度字段为2字节的VR（OB OW OF SQ UT UN 等为4字节）
        /// </summary>
        public static bool IsLengthField16Bit(int vr)
        {
            // Any VR not in this list, including an unknown one, is treated as having a 2-byte
            // length.
            return !In(vr, "OB OW OF SQ UT UN OD OL OV SV UV UC UR");
        }
    }
}
