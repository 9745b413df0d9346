/*
 * Wraps a slice of a byte array, such as an element value or a fragment, with a forward-only read
 * cursor and the slice's position in the source stream. Read copies from the cursor and advances
 * it. Close moves the cursor to the end, and Dispose drops the array.
 */
using System;

namespace Mivotix.Dicom.Util
{
    public enum ByteOrder { LITTLE_ENDIAN, BIG_ENDIAN }

    /// <summary>
    /// 元素值（或一个片段）的字节缓冲，带顺序读取的游标
    /// </summary>
    public class ByteBuffer : IDisposable
    {
        private byte[] _data;
        private int _offset;
        private int _length;
        private int _cursor;
        private long _seekPos;
        private ByteOrder _order;

        /// <summary>
        /// seekPos: 源流中的位置。调用方对片段加8、对普通像素数据加12得到第一个数据字节
        /// </summary>
        public ByteBuffer(byte[] data, int offset, int length, long seekPos, ByteOrder order)
        {
            _data = data;
            _offset = offset;
            _length = length;
            _seekPos = seekPos;
            _order = order;
        }

        public byte[] GetData()
        {
            byte[] ret = new byte[_length];
            // Returns a copy of the whole slice whatever the cursor, so changes to the result do
            // not reach the buffer.
            Buffer.BlockCopy(_data, _offset, ret, 0, _length);
            return ret;
        }

        public int length()
        {
            return _length;
        }

        public long FileSeekPos()
        {
            return _seekPos;
        }

        public ByteOrder GetOrder()
        {
            return _order;
        }

        /// <summary>
        /// 从游标处顺序读取，返回读取的字节数
        /// </summary>
        public int Read(byte[] buf, int offset, int count)
        {
            // With length 10, cursor 8 and count 5, this copies 2 bytes and returns 2. Every later
            // call returns 0.
            int n = Math.Min(count, _length - _cursor);
            if (n <= 0)
                return 0;
            Buffer.BlockCopy(_data, _offset + _cursor, buf, offset, n);
            _cursor += n;
            return n;
        }

        public void Close()
        {
            // After Close, Read returns 0, but GetData still returns all the bytes.
            _cursor = _length;
        }

        public void Dispose()
        {
            // After Dispose, length() is 0 and Read returns 0.
            _data = null;
            _length = 0;
            _cursor = 0;
        }
    }
}
