/*
 * Turns a transfer syntax UID into flags for VR explicitness, byte order, deflation and
 * encapsulation. ValueOf starts from explicit-VR little-endian defaults and changes at most one
 * flag per known UID. Any UID it does not list is treated as encapsulated.
 */
using System;

namespace Mivotix.Dicom.Data
{
    /// <summary>
    /// 传输语法的解码参数
    /// </summary>
    public class DcmDecodeParam
    {
        internal string uid;
        /// <summary>
        /// The defaults describe explicit VR, little endian, not deflated and not encapsulated;
        /// ValueOf only flips fields away from these.
        /// </summary>
        internal bool explicitVR = true;
        internal bool bigEndian = false;
        internal bool deflated = false;
        internal bool encapsulated = false;

        internal DcmDecodeParam()
        {
        }

        /// <summary>
        /// Returns the encode subclass, so the same result can be passed where either decode or
        /// encode parameters are expected.
        /// </summary>
        public static DcmEncodeParam ValueOf(string uid)
        {
            DcmEncodeParam p = new DcmEncodeParam();
            p.uid = uid;
            // For example, the implicit VR little-endian UID yields explicitVR=false with the
            // other flags left at their defaults, and the big-endian UID yields explicitVR=true
            // with bigEndian=true.
            switch (uid)
            {
                case UIDs.ImplicitVRLittleEndian:
                    p.explicitVR = false;
                    break;
                case UIDs.ExplicitVRLittleEndian:
                    break;
                case UIDs.DeflatedExplicitVRLittleEndian:
                    p.deflated = true;
                    break;
                case UIDs.ExplicitVRBigEndian:
                    p.bigEndian = true;
                    break;
                // An unrecognized or null UID also lands here, keeping explicit VR little endian
                // with encapsulated set.
                default:
                    // JPEG、RLE等封装语法的数据集按Explicit VR小端编码
                    p.encapsulated = true;
                    break;
            }
            return p;
        }
    }

    /// <summary>
    /// 传输语法的编码参数
    /// </summary>
    public class DcmEncodeParam : DcmDecodeParam
    {
        internal DcmEncodeParam()
        {
        }
    }

    /// <summary>
    /// 解析器（只作为参数类型使用）
    /// </summary>
    public class DcmParser
    {
    }
}
