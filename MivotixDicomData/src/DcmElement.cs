/*
 * Holds one data element's tag, packed VR, raw value bytes, stream position and byte order. A
 * sequence element collects its item datasets through AddItem. FragmentElement holds encapsulated
 * pixel data instead, as an ordered list of fragment byte arrays with a matching list of positions
 * in the stream.
 */
using System;
using System.Collections;
using Mivotix.Dicom.Util;

namespace Mivotix.Dicom.Data
{
    /// <summary>
    /// 数据元素。数值以小端保存（大端文件读入时已交换），序列的条目保存在items中
    /// </summary>
    public class DcmElement
    {
        internal uint tag;
        /// <summary>VR，两个字符打包为 (c0 &lt;&lt; 8) | c1</summary>
        internal int vr;
        internal byte[] value;
        /// <summary>值在源流中的位置，未从流读入时为-1</summary>
        internal long pos = -1;
        internal ByteOrder order = ByteOrder.LITTLE_ENDIAN;
        /// <summary>序列的条目(Dataset)，按引用保存</summary>
        internal ArrayList items;

        /// <summary>
        /// Only tag, VR and value are set here, so pos stays -1 and items stays null until
        /// something else fills them.
        /// </summary>
        internal DcmElement(uint tag, int vr, byte[] value)
        {
            this.tag = tag;
            this.vr = vr;
            this.value = value;
        }

        public void AddItem(Dataset ds)
        {
            // The list is created on the first item, so elements that never receive an item keep
            // items null.
            if (items == null)
                items = new ArrayList();
            items.Add(ds);
        }
    }

    /// <summary>
    /// 封装像素数据。第0个片段是偏移表，vm()包括它
    /// </summary>
    public class FragmentElement : DcmElement
    {
        internal ArrayList fragments = new ArrayList();
        /// <summary>
        /// Runs parallel to fragments, with the same index, and holds each fragment's boxed long
        /// stream position.
        /// </summary>
        internal ArrayList fragmentPos = new ArrayList();

        internal FragmentElement(uint tag, int vr) : base(tag, vr, null)
        {
        }

        internal void AddFragment(byte[] data, long itemPos)
        {
            // Both lists grow together, which keeps index i of each referring to the same
            // fragment.
            fragments.Add(data);
            fragmentPos.Add(itemPos);
        }

        public int vm()
        {
            return fragments.Count;
        }

        /// <summary>
        /// FileSeekPos()是片段条目头的位置，加8为数据的第一个字节
        /// </summary>
        public ByteBuffer GetDataFragment(int index)
        {
            byte[] data = (byte[])fragments[index];
            // An index outside 0..vm()-1 throws from the ArrayList indexer; the position is
            // unboxed from the parallel list.
            return new ByteBuffer(data, 0, data.Length, (long)fragmentPos[index], ByteOrder.LITTLE_ENDIAN);
        }
    }
}
