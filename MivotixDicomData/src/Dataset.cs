/*
 * Holds DICOM elements keyed by tag and converts between them and bytes. Read copies the stream
 * into memory and splits off group 0002 into a FileMetaInfo when it sees a preamble or a leading
 * group-0002 element. It then takes the transfer syntax from the caller, the meta, or a guess from
 * the bytes, inflates deflated data, and hands the rest to the nested Parser. The Parser builds
 * plain elements, sequences of nested Datasets, and pixel fragments. Write encodes elements in tag
 * order with undefined-length sequences; WriteFile adds the preamble, "DICM" and the meta. Getters
 * decode text through Specific Character Set and binary VRs into numbers, and the Put methods
 * build even-length values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using Mivotix.Dicom.Util;
using Mivotix.Dicom.Dict;

namespace Mivotix.Dicom.Data
{
    /// <summary>
    /// DICOM数据集：按标签排序的元素，读写Part 10文件（前导码、DICM、文件元信息、数据集）
    /// </summary>
    public class Dataset
    {
        /// <summary>
        /// SortedList keeps tags ascending, which Write relies on for output order. Storing by tag
        /// replaces an earlier element, so the last duplicate in the input wins.
        /// </summary>
        internal SortedList<uint, DcmElement> elements = new SortedList<uint, DcmElement>();
        private FileMetaInfo _fileMetaInfo;
        /// <summary>读入时的传输语法，length()按它计算</summary>
        internal DcmDecodeParam readParam;

        /// <summary>
        /// Item and delimiter tags are in group FFFE. Their headers carry a 4-byte length and no
        /// VR, even in Explicit VR.
        /// </summary>
        internal const uint ItemTag = 0xFFFEE000;
        internal const uint ItemDelimitationTag = 0xFFFEE00D;
        internal const uint SequenceDelimitationTag = 0xFFFEE0DD;
        /// <summary>
        /// An all-ones length means undefined length: the value runs until a delimiter.
        /// </summary>
        internal const uint UndefinedLength = 0xFFFFFFFF;
        internal static readonly int SQ = VR("SQ"), UN = VR("UN"), OB = VR("OB"), OW = VR("OW");

        /// <summary>
        /// Code page 28591 (ISO-8859-1) maps each byte to one character, so any byte value decodes
        /// without loss.
        /// </summary>
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        public Dataset()
        {
        }

        /// <summary>
        /// 由ToByteArray的结果还原
        /// </summary>
        public Dataset(byte[] data)
        {
            // ToByteArray output has no preamble and no meta. Read then finds uppercase letters at
            // bytes 4-5 and decodes it as Explicit VR Little Endian.
            Read(new MemoryStream(data), null, 0);
        }

        /// <summary>
        /// 数据集按Explicit VR小端编码（无前导码），用于远程传送
        /// </summary>
        public byte[] ToByteArray()
        {
            MemoryStream ms = new MemoryStream();
            // Only the dataset's own elements are written; file meta information does not survive
            // a round trip through these bytes.
            Write(ms, this, DcmDecodeParam.ValueOf(UIDs.ExplicitVRLittleEndian));
            return ms.ToArray();
        }

        //--------------------------------------------------------------------
        // 读取
        //--------------------------------------------------------------------
        public void ReadFile(Stream stream, bool readAll)
        {
            Read(stream, null, 0);
        }

        public void ReadFile(string path, bool readAll)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Read(fs, null, 0);
            }
        }

        /// <summary>
        /// 读到stopTag之前为止。param为null时按文件元信息（或数据本身）判断传输语法
        /// </summary>
        public void ReadFile(Stream stream, DcmDecodeParam param, uint stopTag)
        {
            Read(stream, param, stopTag);
        }

        private void Read(Stream stream, DcmDecodeParam param, uint stopTag)
        {
            // Element positions are absolute offsets in the source: they count from the stream's
            // current position, or from 0 if the stream cannot seek.
            long basePos = stream.CanSeek ? stream.Position : 0;
            MemoryStream ms = new MemoryStream();
            // The remaining stream is always read fully into memory, even when stopTag ends
            // parsing early.
            stream.CopyTo(ms);
            byte[] b = ms.ToArray();

            int p = 0;
            // Part 10 layout: a 128-byte preamble, then "DICM" at offsets 128-131, then the meta
            // from offset 132.
            bool part10 = b.Length >= 132 && b[128] == 'D' && b[129] == 'I' && b[130] == 'C' && b[131] == 'M';
            if (part10)
                p = 132;
            // Without a preamble, data starting with group 0002 (bytes 02 00) and two uppercase
            // letters at bytes 4-5 is still taken to begin with meta.
            if (part10 || (b.Length >= 8 && b[0] == 2 && b[1] == 0 && IsVRChar(b[4]) && IsVRChar(b[5])))
            {
                FileMetaInfo meta = new FileMetaInfo();
                // Meta is always Explicit VR Little Endian and ends at the first tag at or above
                // 0x00030000. The returned position is where the dataset starts.
                p = new Parser(b, basePos, true, false).ParseItems(meta, p, b.Length, 0x00030000, false);
                meta.readParam = DcmDecodeParam.ValueOf(UIDs.ExplicitVRLittleEndian);
                _fileMetaInfo = meta;
            }
            DcmDecodeParam sx = param;
            if (sx == null && _fileMetaInfo != null)
                sx = DcmDecodeParam.ValueOf(_fileMetaInfo.GetString(Tags.TransferSyntaxUID, UIDs.ExplicitVRLittleEndian));
            if (sx == null)
            {
                // Uppercase letters at offsets 4 and 5 of the first element are taken as a VR,
                // meaning Explicit VR; otherwise the data is read as Implicit VR Little Endian.
                // Big endian is never guessed.
                bool evr = b.Length >= p + 6 && IsVRChar(b[p + 4]) && IsVRChar(b[p + 5]);
                sx = DcmDecodeParam.ValueOf(evr ? UIDs.ExplicitVRLittleEndian : UIDs.ImplicitVRLittleEndian);
            }
            // Everything after the meta is inflated into a new array, so positions restart at 0
            // within the inflated bytes, plus basePos.
            if (sx.deflated)
            {
                MemoryStream inflated = new MemoryStream();
                using (DeflateStream ds = new DeflateStream(new MemoryStream(b, p, b.Length - p), CompressionMode.Decompress))
                {
                    ds.CopyTo(inflated);
                }
                b = inflated.ToArray();
                p = 0;
            }
            // Stored before parsing so that length() later encodes with the syntax the data was
            // read in.
            readParam = sx;
            new Parser(b, basePos, sx.explicitVR, sx.bigEndian).ParseItems(this, p, b.Length, stopTag, false);
        }

        private static bool IsVRChar(byte c)
        {
            // Only uppercase ASCII letters count as VR characters.
            return c >= 'A' && c <= 'Z';
        }

        internal static int VR(string vr)
        {
            return VRs.Pack(vr);
        }

        private static bool IsVR(int vr, string list)
        {
            return VRs.In(vr, list);
        }

        /// <summary>Explicit VR时长度字段为4字节的VR</summary>
        internal static bool IsLongVR(int vr)
        {
            // In Explicit VR, these VRs have a 12-byte header with a 4-byte length at offset 8.
            // The others have an 8-byte header with a 2-byte length at offset 6.
            return !VRs.IsLengthField16Bit(vr);
        }

        private static bool IsBinaryVR(int vr)
        {
            // Values with these VRs are binary. GetString turns them into numbers, and Write pads
            // an odd length with 0, not a space.
            return IsVR(vr, "US SS UL SL FL FD AT OB OW OF OD OL");
        }

        private static bool IsCharsetVR(int vr)
        {
            // Only these VRs are decoded and encoded through Specific Character Set; other text
            // uses Latin-1.
            return IsVR(vr, "PN LO SH LT ST UT UC UN");
        }

        /// <summary>
        /// Implicit VR时需要区分类型的标签（数值、序列）；其他按文本处理
        /// </summary>
        private static readonly Dictionary<uint, string> ImplicitVRs = new Dictionary<uint, string>
        {
            {0x00000002, "UI"}, {0x00000003, "UI"}, {0x00000100, "US"}, {0x00000110, "US"}, {0x00000120, "US"},
            {0x00000700, "US"}, {0x00000800, "US"}, {0x00000900, "US"}, {0x00001000, "UI"}, {0x00001001, "UI"},
            {0x00001002, "US"}, {0x00001008, "US"}, {0x00001020, "US"}, {0x00001021, "US"}, {0x00001022, "US"},
            {0x00001023, "US"},
            {0x00041200, "UL"}, {0x00041202, "UL"}, {0x00041212, "US"}, {0x00041220, "SQ"}, {0x00041400, "UL"},
            {0x00041410, "US"}, {0x00041420, "UL"},
            {0x00181310, "US"}, {0x00189305, "FD"},
            {0x00280002, "US"}, {0x00280006, "US"}, {0x00280010, "US"}, {0x00280011, "US"}, {0x00280100, "US"},
            {0x00280101, "US"}, {0x00280102, "US"}, {0x00280103, "US"}, {0x00281101, "US"}, {0x00281102, "US"},
            {0x00281103, "US"}, {0x00281201, "OW"}, {0x00281202, "OW"}, {0x00281203, "OW"}, {0x00283002, "US"},
            {0x00283006, "OW"}, {0x00283010, "SQ"},
            {0x20000500, "SQ"}, {0x20100500, "SQ"}, {0x20100510, "SQ"}, {0x20200010, "US"}, {0x20200110, "SQ"},
            {0x20200111, "SQ"},
            {0x60000010, "US"}, {0x60000011, "US"}, {0x60000050, "SS"}, {0x60000100, "US"}, {0x60000102, "US"},
            {0x60003000, "OW"}, {0x7FE00010, "OW"},
        };

        private static int ImplicitVR(uint tag)
        {
            string vr;
            uint group = tag >> 16;
            // Element 0000 of any group is a group length and always reads as UL.
            if ((tag & 0xFFFF) == 0)
                return VR("UL");
            // Even groups 6000-601E share one entry set: clearing the second group byte maps
            // 0x60023000 to 0x60003000, which the table lists as OW.
            if (group >= 0x6000 && group <= 0x601E && (group & 1) == 0)
                tag &= 0xFF00FFFF;
            // Tags missing from the table read as UN. A defined-length UN value is kept as raw
            // bytes unless it parses as a sequence.
            return ImplicitVRs.TryGetValue(tag, out vr) ? VR(vr) : UN;
        }

        /// <summary>
        /// 字节数组上的解析器
        /// </summary>
        private class Parser
        {
            private byte[] b;
            private long basePos;
            private bool explicitVR;
            private bool bigEndian;

            /// <summary>
            /// Byte order and VR mode are fixed per parser. An undefined-length UN sequence gets
            /// its own Implicit VR Little Endian parser.
            /// </summary>
            internal Parser(byte[] b, long basePos, bool explicitVR, bool bigEndian)
            {
                this.b = b;
                this.basePos = basePos;
                this.explicitVR = explicitVR;
                this.bigEndian = bigEndian;
            }

            private uint U16(int p)
            {
                // Bytes 10 00 read as 0x0010 in little endian and as 0x1000 in big endian.
                return bigEndian ? (uint)((b[p] << 8) | b[p + 1]) : (uint)(b[p] | (b[p + 1] << 8));
            }

            private uint U32(int p)
            {
                return bigEndian ? (U16(p) << 16) | U16(p + 2) : U16(p) | (U16(p + 2) << 16);
            }

            private uint Tag(int p)
            {
                // Group then element, each in stream byte order: little-endian bytes 08 00 18 00
                // give 0x00080018.
                return (U16(p) << 16) | U16(p + 2);
            }

            private static void Need(int p, long count, int end)
            {
                // p + count is computed as long, so a huge length such as 0xFFFFFFF0 cannot wrap
                // around and is reported as truncation.
                if (p + count > end)
                    throw new EndOfStreamException("DICOM data is truncated at " + p);
            }

            /// <summary>
            /// 解析元素直到end、条目结束符或stopTag。untilDelimiter时没有结束符就视为截断
            /// </summary>
            internal int ParseItems(Dataset ds, int p, int end, uint stopTag, bool untilDelimiter)
            {
                while (p < end)
                {
                    Need(p, 8, end);
                    uint tag = Tag(p);
                    // A delimiter ends the current item, and the return points past its 8 bytes.
                    // At the top level, a stray delimiter ends parsing early.
                    if (tag == ItemDelimitationTag || tag == SequenceDelimitationTag)
                        return p + 8;
                    // stopTag 0 means no stop. Stopping returns the position of the unread
                    // element's header.
                    if (stopTag != 0 && tag >= stopTag)
                        return p;
                    int vr;
                    uint len;
                    int hdr;
                    if (explicitVR)
                    {
                        // The VR code is the two ASCII bytes at offsets 4-5, high byte first.
                        vr = (b[p + 4] << 8) | b[p + 5];
                        if (IsLongVR(vr))
                        {
                            // Long form: two reserved bytes at offsets 6-7, then a 4-byte length
                            // at offset 8.
                            Need(p, 12, end);
                            len = U32(p + 8);
                            hdr = 12;
                        }
                        else
                        {
                            len = U16(p + 6);
                            hdr = 8;
                        }
                    }
                    else
                    {
                        // Implicit VR headers hold no VR: the type comes from the table and the
                        // 4-byte length sits at offset 4.
                        vr = ImplicitVR(tag);
                        len = U32(p + 4);
                        hdr = 8;
                    }
                    int vp = p + hdr;
                    DcmElement e;
                    if (len == UndefinedLength)
                    {
                        // Undefined-length pixel data that is not SQ is encapsulated: its
                        // fragments sit in items and end with a sequence delimiter.
                        if (tag == Tags.PixelData && vr != SQ)
                        {
                            FragmentElement fe = new FragmentElement(tag, vr);
                            p = ParseFragments(fe, vp, end);
                            e = fe;
                        }
                        else
                        {
                            // Any other undefined-length element is stored as SQ, whatever VR its
                            // header named.
                            e = new DcmElement(tag, SQ, null);
                            // UN的未定长序列按Implicit VR小端编码
                            Parser sp = vr == UN ? new Parser(b, basePos, false, false) : this;
                            p = sp.ParseSequence(e, vp, end, true);
                        }
                    }
                    else
                    {
                        Need(vp, len, end);
                        // A defined-length UN is reparsed as a sequence only in Implicit VR data,
                        // and only when its value starts with an item tag.
                        if (vr == SQ || (vr == UN && len >= 8 && Tag(vp) == ItemTag && !explicitVR))
                        {
                            e = new DcmElement(tag, SQ, null);
                            // Parsing is bounded by the value length, and p then advances by
                            // exactly that length, whatever the nested parse returns.
                            ParseSequence(e, vp, vp + (int)len, false);
                        }
                        else
                        {
                            byte[] v = new byte[len];
                            Buffer.BlockCopy(b, vp, v, 0, (int)len);
                            e = new DcmElement(tag, vr, v);
                            // Big-endian values are swapped on read, so stored values are little
                            // endian for the getters' BitConverter calls. order records the source
                            // byte order.
                            if (bigEndian)
                            {
                                Swap(v, vr);
                                e.order = ByteOrder.BIG_ENDIAN;
                            }
                        }
                        p = vp + (int)len;
                    }
                    // pos is the stream offset of the value's first byte, past the header.
                    e.pos = basePos + vp;
                    ds.elements[tag] = e;
                }
                // In an undefined-length item, running out of bytes before a delimiter is an
                // error.
                if (untilDelimiter)
                    throw new EndOfStreamException("DICOM item is not terminated");
                return p;
            }

            private int ParseSequence(DcmElement e, int p, int end, bool undefined)
            {
                e.items = new ArrayList();
                // An undefined-length sequence loops until its sequence delimiter, with Need
                // throwing at the end of the data. A defined-length one stops at end.
                while (undefined || p < end)
                {
                    Need(p, 8, end);
                    uint tag = Tag(p);
                    // Item headers have no VR in either mode: tag, then a 4-byte length at offset
                    // 4.
                    uint len = U32(p + 4);
                    p += 8;
                    if (tag == SequenceDelimitationTag)
                        return p;
                    if (tag != ItemTag)
                        throw new IOException("DICOM item expected at " + (p - 8));
                    Dataset item = new Dataset();
                    // Items record a little-endian syntax with the parser's VR mode, even inside
                    // big-endian data.
                    item.readParam = DcmDecodeParam.ValueOf(explicitVR ? UIDs.ExplicitVRLittleEndian : UIDs.ImplicitVRLittleEndian);
                    if (len == UndefinedLength)
                    {
                        // The item delimiter is consumed by ParseItems, which returns the position
                        // after it.
                        p = ParseItems(item, p, end, 0, true);
                    }
                    else
                    {
                        Need(p, len, end);
                        ParseItems(item, p, p + (int)len, 0, false);
                        p += (int)len;
                    }
                    e.items.Add(item);
                }
                return p;
            }

            private int ParseFragments(FragmentElement fe, int p, int end)
            {
                // Loops until the sequence delimiter; any other non-item tag, or truncated data,
                // throws.
                while (true)
                {
                    Need(p, 8, end);
                    uint tag = Tag(p);
                    uint len = U32(p + 4);
                    if (tag == SequenceDelimitationTag)
                        return p + 8;
                    if (tag != ItemTag)
                        throw new IOException("DICOM fragment expected at " + p);
                    Need(p + 8, len, end);
                    byte[] data = new byte[len];
                    Buffer.BlockCopy(b, p + 8, data, 0, (int)len);
                    // The recorded position is the item header's offset, 8 bytes before the
                    // fragment data.
                    fe.AddFragment(data, basePos + p);
                    p += 8 + (int)len;
                }
            }
        }

        /// <summary>
        /// 按VR交换字节序（大端与小端互换）
        /// </summary>
        private static void Swap(byte[] v, int vr)
        {
            // The unit size comes from the VR, and each unit is reversed. FL bytes 3F 80 00 00
            // become 00 00 80 3F. AT swaps as two 2-byte halves, and size 1 (OB, text) leaves
            // bytes unchanged.
            int size = IsVR(vr, "US SS OW AT") ? 2 : IsVR(vr, "UL SL FL OF") ? 4 : IsVR(vr, "FD OD") ? 8 : 1;
            for (int i = 0; i + size <= v.Length; i += size)
                Array.Reverse(v, i, size);
        }

        //--------------------------------------------------------------------
        // 写入
        //--------------------------------------------------------------------
        /// <summary>
        /// 写入前导码、DICM、文件元信息（含组长度）和数据集。
        /// param为null时按文件元信息的传输语法写入（封装语法的数据集为Explicit VR小端）
        /// </summary>
        public void WriteFile(Stream stream, DcmEncodeParam param)
        {
            // A FileMetaInfo must be set, from Read or SetFileMetaInfo, because it is dereferenced
            // either way.
            FileMetaInfo meta = _fileMetaInfo;
            DcmDecodeParam sx = param;
            if (sx == null)
                sx = DcmDecodeParam.ValueOf(meta.GetString(Tags.TransferSyntaxUID, UIDs.ExplicitVRLittleEndian));
            else
                meta.PutUI(Tags.TransferSyntaxUID, param.uid);
            // The 128-byte preamble is all zeros.
            stream.Write(new byte[128], 0, 128);
            stream.Write(Encoding.ASCII.GetBytes("DICM"), 0, 4);
            // The meta is always written uncompressed in Explicit VR Little Endian, before any
            // deflate stream begins.
            meta.WriteMeta(stream);
            if (sx.deflated)
            {
                // leaveOpen true lets disposing the deflater flush its output without closing the
                // caller's stream.
                using (DeflateStream ds = new DeflateStream(stream, CompressionMode.Compress, true))
                {
                    Write(ds, this, sx);
                }
            }
            else
            {
                Write(stream, this, sx);
            }
        }

        /// <summary>
        /// 元素按给定传输语法编码。序列和条目为未定长，片段以序列结束符结束
        /// </summary>
        internal static void Write(Stream s, Dataset ds, DcmDecodeParam sx)
        {
            foreach (DcmElement e in ds.elements.Values)
            {
                if (e is FragmentElement)
                {
                    FragmentElement fe = (FragmentElement)e;
                    // Fragments are always written with VR OB, whatever VR the element was read
                    // with.
                    WriteHeader(s, e.tag, OB, UndefinedLength, sx);
                    foreach (byte[] data in fe.fragments)
                    {
                        // A 5-byte fragment gets item length 6 and one trailing zero byte.
                        WriteHeader(s, ItemTag, 0, (uint)(data.Length + (data.Length & 1)), sx);
                        s.Write(data, 0, data.Length);
                        if ((data.Length & 1) != 0)
                            s.WriteByte(0);
                    }
                    WriteHeader(s, SequenceDelimitationTag, 0, 0, sx);
                }
                else if (e.vr == SQ)
                {
                    // Sequences and their items are always written with undefined length and
                    // closing delimiters, so lengths from the input are not kept.
                    WriteHeader(s, e.tag, SQ, UndefinedLength, sx);
                    if (e.items != null)
                    {
                        foreach (Dataset item in e.items)
                        {
                            WriteHeader(s, ItemTag, 0, UndefinedLength, sx);
                            Write(s, item, sx);
                            WriteHeader(s, ItemDelimitationTag, 0, 0, sx);
                        }
                    }
                    WriteHeader(s, SequenceDelimitationTag, 0, 0, sx);
                }
                else
                {
                    // A null value is written as zero length.
                    byte[] v = e.value ?? new byte[0];
                    if (sx.bigEndian)
                    {
                        // The value is cloned so that the big-endian swap leaves the stored
                        // little-endian bytes untouched.
                        v = (byte[])v.Clone();
                        Swap(v, e.vr);
                    }
                    // A 7-byte value is declared as 8 bytes, and the pad byte below makes the
                    // length match.
                    WriteHeader(s, e.tag, e.vr, (uint)(v.Length + (v.Length & 1)), sx);
                    s.Write(v, 0, v.Length);
                    if ((v.Length & 1) != 0)
                        s.WriteByte(e.vr == VR("UI") || IsBinaryVR(e.vr) ? (byte)0 : (byte)' ');
                }
            }
        }

        private static void WriteHeader(Stream s, uint tag, int vr, uint len, DcmDecodeParam sx)
        {
            byte[] h = new byte[12];
            int n = 8;
            Put16(h, 0, tag >> 16, sx.bigEndian);
            Put16(h, 2, tag & 0xFFFF, sx.bigEndian);
            // Implicit VR, and group FFFE tags in any syntax, get an 8-byte header: tag plus a
            // 4-byte length.
            if (!sx.explicitVR || (tag >> 16) == 0xFFFE)
            {
                Put32(h, 4, len, sx.bigEndian);
            }
            else
            {
                // The two VR bytes go high byte first, the reverse of how ParseItems reads them.
                h[4] = (byte)(vr >> 8);
                h[5] = (byte)vr;
                if (IsLongVR(vr))
                {
                    Put32(h, 8, len, sx.bigEndian);
                    // Bytes 6-7 stay zero as the reserved field, since the array starts zeroed.
                    n = 12;
                }
                else
                {
                    Put16(h, 6, len, sx.bigEndian);
                }
            }
            s.Write(h, 0, n);
        }

        private static void Put16(byte[] h, int p, uint v, bool big)
        {
            // 0x1234 is written as 34 12 in little endian and 12 34 in big endian.
            h[p + (big ? 1 : 0)] = (byte)v;
            h[p + (big ? 0 : 1)] = (byte)(v >> 8);
        }

        private static void Put32(byte[] h, int p, uint v, bool big)
        {
            // 0x00010002 is written as 02 00 01 00 in little endian and 00 01 00 02 in big endian.
            Put16(h, p + (big ? 2 : 0), v & 0xFFFF, big);
            Put16(h, p + (big ? 0 : 2), v >> 16, big);
        }

        /// <summary>
        /// 元素按Explicit VR小端（或param）编码后的长度。空序列为20字节，每个条目加16字节
        /// </summary>
        public int CalcLength(DcmEncodeParam param)
        {
            MemoryStream ms = new MemoryStream();
            // The length is measured by encoding into a memory stream. A deflated param falls back
            // to Explicit VR Little Endian because Write does not compress. A 7-byte LO costs 8
            // header bytes plus 8 value bytes.
            Write(ms, this, param != null && !param.deflated ? param : DcmDecodeParam.ValueOf(UIDs.ExplicitVRLittleEndian));
            return (int)ms.Length;
        }

        /// <summary>
        /// 已读入（或放入）的元素按其传输语法编码后的长度；按stopTag读入时不含像素数据
        /// </summary>
        public virtual int length()
        {
            // The cast yields null when readParam is not a DcmEncodeParam, and CalcLength then
            // uses Explicit VR Little Endian.
            return CalcLength(readParam as DcmEncodeParam);
        }

        public FileMetaInfo GetFileMetaInfo()
        {
            return _fileMetaInfo;
        }

        public void SetFileMetaInfo(FileMetaInfo fmi)
        {
            _fileMetaInfo = fmi;
        }

        //--------------------------------------------------------------------
        // 取值
        //--------------------------------------------------------------------
        /// <summary>
        /// 组0002的标签在数据集中没有时从文件元信息取得
        /// </summary>
        private DcmElement Find(uint tag)
        {
            DcmElement e;
            if (elements.TryGetValue(tag, out e))
                return e;
            // Group 0002 tags fall back to the meta only when the dataset lacks them.
            if ((tag >> 16) == 0x0002 && _fileMetaInfo != null)
                return _fileMetaInfo.Find(tag);
            return null;
        }

        public bool Contains(uint tag)
        {
            return Find(tag) != null;
        }

        public DcmElement Get(uint tag)
        {
            return Find(tag);
        }

        public void Remove(uint tag)
        {
            // Removes only from this dataset's own elements, never from the meta.
            elements.Remove(tag);
        }

        /// <summary>
        /// FileSeekPos()为值的位置减12（调用方加12得到第一个数据字节）。没有时返回null
        /// </summary>
        public ByteBuffer GetByteBuffer(uint tag)
        {
            DcmElement e = Find(tag);
            if (e == null || e.value == null)
                return null;
            // A value at stream offset 1000 gives FileSeekPos 988. The subtraction is 12 whatever
            // the real header size was.
            return new ByteBuffer(e.value, 0, e.value.Length, e.pos >= 0 ? e.pos - 12 : -1, e.order);
        }

        /// <summary>
        /// 按 Specific Character Set 取得文字编码（ISO 2022 IR 87 为代码页50220）
        /// </summary>
        private Encoding Charset()
        {
            DcmElement e = Find(Tags.SpecificCharacterSet);
            // Checked by substring in this order, so "ISO 2022 IR 13\ISO 2022 IR 87" matches
            // "2022" first and uses code page 50220. A missing value falls to Latin-1.
            string cs = e == null || e.value == null ? "" : Latin1.GetString(e.value);
            if (cs.IndexOf("2022") >= 0)
                return Encoding.GetEncoding(50220);
            if (cs.IndexOf("ISO_IR 192") >= 0)
                return Encoding.UTF8;
            if (cs.IndexOf("ISO_IR 13") >= 0)
                return Encoding.GetEncoding(932);
            return Latin1;
        }

        public string GetString(uint tag)
        {
            return GetString(tag, null);
        }

        /// <summary>
        /// 整个值（多值以\连接），去掉填充。数值型VR以文字返回
        /// </summary>
        public string GetString(uint tag, string def)
        {
            DcmElement e = Find(tag);
            if (e == null || e.value == null)
                return def;
            if (IsBinaryVR(e.vr))
            {
                // Two US values of 512 become "512\512", using invariant culture.
                double[] nums = Numbers(e);
                string[] strs = new string[nums.Length];
                for (int i = 0; i < nums.Length; i++)
                    strs[i] = nums[i].ToString(CultureInfo.InvariantCulture);
                return string.Join("\\", strs);
            }
            return Text(e);
        }

        private string Text(DcmElement e)
        {
            Encoding enc = IsCharsetVR(e.vr) ? Charset() : Latin1;
            // Trailing NULs and spaces and leading spaces are removed; inner spaces stay.
            return enc.GetString(e.value).TrimEnd('\0', ' ').TrimStart(' ');
        }

        /// <summary>
        /// 所有值（数值型VR按二进制，文字型按\分割）。无法解析的值为NaN
        /// </summary>
        private double[] Numbers(DcmElement e)
        {
            byte[] v = e.value;
            int vr = e.vr;
            if (!IsBinaryVR(vr))
            {
                string s = Text(e);
                // Blank text gives an empty array, which Numbers(tag) turns into null.
                if (s.Trim().Length == 0)
                    return new double[0];
                string[] parts = s.Split('\\');
                double[] r = new double[parts.Length];
                for (int i = 0; i < parts.Length; i++)
                {
                    // "1.5\abc" gives [1.5, NaN].
                    if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out r[i]))
                        r[i] = double.NaN;
                }
                return r;
            }
            // Four bytes of US give two values. OB and other 1-byte VRs give one value per byte,
            // and a trailing partial unit is ignored.
            int size = IsVR(vr, "US SS OW") ? 2 : IsVR(vr, "UL SL FL OF AT") ? 4 : IsVR(vr, "FD OD") ? 8 : 1;
            double[] ret = new double[v.Length / size];
            for (int i = 0; i < ret.Length; i++)
            {
                int p = i * size;
                // Values are stored little endian. UL and AT fall through to the unsigned 4-byte
                // read, OD to the 8-byte double, and OB to single bytes.
                if (vr == VR("US") || vr == OW) ret[i] = BitConverter.ToUInt16(v, p);
                else if (vr == VR("SS")) ret[i] = BitConverter.ToInt16(v, p);
                else if (vr == VR("SL")) ret[i] = BitConverter.ToInt32(v, p);
                else if (vr == VR("FL") || vr == VR("OF")) ret[i] = BitConverter.ToSingle(v, p);
                else if (size == 8) ret[i] = BitConverter.ToDouble(v, p);
                else if (size == 4) ret[i] = BitConverter.ToUInt32(v, p);
                else ret[i] = v[p];
            }
            return ret;
        }

        private double[] Numbers(uint tag)
        {
            DcmElement e = Find(tag);
            if (e == null || e.value == null)
                return null;
            double[] r = Numbers(e);
            // An empty result becomes null, so the single-value getters return def.
            return r.Length == 0 ? null : r;
        }

        /// <summary>第一个值；没有或无法解析时为def</summary>
        public int GetInt(uint tag, int def)
        {
            double[] r = Numbers(tag);
            if (r == null || double.IsNaN(r[0]))
                return def;
            // The cast truncates toward zero: 3.9 gives 3 and -3.9 gives -3.
            return (int)(long)r[0];
        }

        public float GetFloat(uint tag, float def)
        {
            double[] r = Numbers(tag);
            if (r == null || double.IsNaN(r[0]))
                return def;
            return (float)r[0];
        }

        public int[] GetInts(uint tag)
        {
            double[] r = Numbers(tag);
            if (r == null)
                return null;
            int[] ret = new int[r.Length];
            for (int i = 0; i < r.Length; i++)
                ret[i] = double.IsNaN(r[i]) ? 0 : (int)(long)r[i];
            return ret;
        }

        /// <summary>所有值；没有时为null</summary>
        public float[] GetFloats(uint tag)
        {
            double[] r = Numbers(tag);
            if (r == null)
                return null;
            float[] ret = new float[r.Length];
            for (int i = 0; i < r.Length; i++)
                ret[i] = double.IsNaN(r[i]) ? 0 : (float)r[i];
            return ret;
        }

        public double[] GetDoubles(uint tag)
        {
            return Numbers(tag);
        }

        /// <summary>
        /// 查找表展开为按索引取值的表（65536项，超出范围的索引取两端的值）
        /// </summary>
        private static ushort[] ExpandLUT(int[] desc, double[] data, bool toByte)
        {
            // desc holds entry count, first mapped stored value, and bits per entry.
            if (desc == null || desc.Length < 3 || data == null)
                return null;
            int first = desc[1];
            int bits = desc[2];
            ushort[] lut = new ushort[65536];
            for (int i = 0; i < lut.Length; i++)
            {
                // With first 100 and 256 entries, index 50 uses entry 0 and index 400 uses entry
                // 255, the last one.
                int j = Math.Max(0, Math.Min(data.Length - 1, i - first));
                int v = (int)data[j];
                // With toByte and 16-bit entries, each value shifts right by 8 into 0-255.
                lut[i] = (ushort)(toByte && bits > 8 ? v >> (bits - 8) : v);
            }
            return lut;
        }

        /// <summary>
        /// 调色板查找表（按存储值索引，值为0-255）。描述符在dataTag-0x100
        /// </summary>
        public ushort[] GetLUT(uint dataTag)
        {
            DcmElement e = Find(dataTag);
            // The descriptor sits 0x100 below the data: 0x00281201 pairs with 0x00281101.
            int[] desc = GetInts(dataTag - 0x100);
            if (e == null || e.value == null || desc == null || desc.Length < 3)
                return null;
            // An entry count of 0 in the descriptor means 65536 entries.
            int n = desc[0] == 0 ? 65536 : desc[0];
            // When the byte length equals the entry count, each byte is one entry. Otherwise
            // Numbers decodes by VR, such as 16-bit OW words.
            double[] data = e.value.Length == n ? Array.ConvertAll(e.value, x => (double)x) : Numbers(e);
            return ExpandLUT(desc, data, true);
        }

        /// <summary>
        /// VOI LUT序列第一个条目的LUT数据（按换算后的值从0索引）。没有时为null
        /// </summary>
        public ushort[] GetVOILUT(uint tag)
        {
            DcmElement e = Find(tag);
            if (e == null || e.items == null || e.items.Count == 0)
                return null;
            Dataset item = (Dataset)e.items[0];
            // Inside the item, 0x00283006 holds the table data and 0x00283002 its descriptor.
            // Values are kept unscaled.
            DcmElement data = item.Find(0x00283006);
            if (data == null || data.value == null)
                return null;
            return ExpandLUT(item.GetInts(0x00283002), Numbers(data), false);
        }

        //--------------------------------------------------------------------
        // 放入
        //--------------------------------------------------------------------
        internal DcmElement Put(DcmElement e)
        {
            // Replaces any element already stored under the tag.
            elements[e.tag] = e;
            return e;
        }

        /// <summary>
        /// VR由方法决定。null为空值，奇数长度用空格（UI为0）填充
        /// </summary>
        internal void PutText(uint tag, string vr, string value)
        {
            int v = VR(vr);
            // Charset-dependent VRs use this dataset's current Specific Character Set, so that
            // element must be put first for other text to encode with it.
            byte[] b = (IsCharsetVR(v) ? Charset() : Latin1).GetBytes(value ?? "");
            if ((b.Length & 1) != 0)
            {
                Array.Resize(ref b, b.Length + 1);
                // A 5-byte UI "1.2.3" gains a trailing 0; PN "Doe" becomes "Doe ".
                b[b.Length - 1] = vr == "UI" ? (byte)0 : (byte)' ';
            }
            Put(new DcmElement(tag, v, b));
        }

        /// <summary>
        /// 按标签的VR（已有元素的VR，没有时按Implicit VR表）放入值，US/UL按整数。null时删除
        /// </summary>
        internal void PutValue(uint tag, string value)
        {
            DcmElement e = Get(tag);
            // The VR comes from the existing element, or else the implicit table. An unknown tag
            // becomes UN and is stored as Latin-1 text.
            int vr = e != null ? e.vr : ImplicitVR(tag);
            if (value == null)
                Remove(tag);
            else if (vr == VR("US"))
                PutUS(tag, int.Parse(value));
            else if (vr == VR("UL"))
                PutUL(tag, int.Parse(value));
            else
                PutText(tag, new string(new char[] { (char)(vr >> 8), (char)(vr & 0xFF) }), value);
        }

        public void PutCS(uint tag, string value) { PutText(tag, "CS", value); }
        public void PutDA(uint tag, string value) { PutText(tag, "DA", value); }
        public void PutDS(uint tag, string value) { PutText(tag, "DS", value); }
        public void PutIS(uint tag, string value) { PutText(tag, "IS", value); }
        public void PutLO(uint tag, string value) { PutText(tag, "LO", value); }
        public void PutPN(uint tag, string value) { PutText(tag, "PN", value); }
        public void PutSH(uint tag, string value) { PutText(tag, "SH", value); }
        public void PutTM(uint tag, string value) { PutText(tag, "TM", value); }
        public void PutUI(uint tag, string value) { PutText(tag, "UI", value); }

        public void PutUL(uint tag, int value)
        {
            // BitConverter writes 4 bytes in machine order.
            Put(new DcmElement(tag, VR("UL"), BitConverter.GetBytes(value)));
        }

        public void PutUS(uint tag, int value)
        {
            // Only the low 16 bits are kept: -1 becomes 65535.
            Put(new DcmElement(tag, VR("US"), BitConverter.GetBytes((ushort)value)));
        }

        public void PutOB(uint tag, byte[] value)
        {
            // Cloned, so the caller's array is neither padded nor shared. An odd length is padded
            // with a zero byte.
            byte[] b = (byte[])value.Clone();
            if ((b.Length & 1) != 0)
                Array.Resize(ref b, b.Length + 1);
            Put(new DcmElement(tag, OB, b));
        }

        /// <summary>
        /// 空序列，条目由AddItem加入
        /// </summary>
        public DcmElement PutSQ(uint tag)
        {
            // Starts with an empty items list and encodes as 20 bytes in Explicit VR until items
            // are added.
            DcmElement e = new DcmElement(tag, SQ, null);
            e.items = new ArrayList();
            return Put(e);
        }
    }

    /// <summary>
    /// 文件元信息（组0002），总是按Explicit VR小端编码
    /// </summary>
    public class FileMetaInfo : Dataset
    {
        /// <summary>
        /// 组0002编码后的长度，包括组长度元素(0002,0000)，不含前导码和DICM
        /// </summary>
        public override int length()
        {
            // 12 is the group length element itself: an 8-byte header plus a 4-byte UL value.
            return 12 + GroupLength();
        }

        private int GroupLength()
        {
            // Removing (0002,0000) first keeps it out of its own count; the element stays removed
            // afterwards.
            Remove(0x00020000);
            return CalcLength(null);
        }

        internal void WriteMeta(Stream s)
        {
            // The fresh group length sorts first in group 0002, so it is written ahead of the
            // elements it counts.
            PutUL(0x00020000, GroupLength());
            Write(s, this, DcmDecodeParam.ValueOf(UIDs.ExplicitVRLittleEndian));
        }
    }
}
