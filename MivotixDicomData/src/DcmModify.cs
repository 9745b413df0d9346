/*
 * Applies a queued list of tag edits to a DICOM file. DcmModifyTags collects (tag, value) pairs in
 * insertion order, and DcmModify reads the source dataset, puts each pair into it in that order,
 * and writes the result to the destination path.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Mivotix.Dicom.Data
{
    /// <summary>
    /// 要修改的标签（跨远程传送）
    /// </summary>
    [Serializable]
    public class DcmModifyTags
    {
        /// <summary>
        /// A list rather than a map, so adding the same tag twice keeps both entries and both are
        /// applied, in the order added.
        /// </summary>
        internal List<KeyValuePair<uint, string>> tags = new List<KeyValuePair<uint, string>>();

        /// <summary>
        /// 加入标签和新值，值为null时删除该标签
        /// </summary>
        public void Add(uint tag, string value)
        {
            tags.Add(new KeyValuePair<uint, string>(tag, value));
        }
    }

    /// <summary>
    /// 读取DICOM文件，应用DcmModifyTags后写入
    /// </summary>
    public class DcmModify
    {
        private DcmModifyTags _tags;

        public DcmModify(DcmModifyTags tags)
        {
            _tags = tags;
        }

        /// <summary>
        /// 正常返回0，错误返回1。src与dst可以相同
        /// </summary>
        public int ModifyToFile(string src, string dst)
        {
            try
            {
                Dataset ds = new Dataset();
                ds.ReadFile(src, true);
                // Edits are applied in the order they were added.
                foreach (KeyValuePair<uint, string> t in _tags.tags)
                    ds.PutValue(t.Key, t.Value);
                // The whole output is built in memory and written in one call only after reading
                // and every edit have succeeded, so a failure leaves dst as it was.
                MemoryStream ms = new MemoryStream();
                ds.WriteFile(ms, null);
                File.WriteAllBytes(dst, ms.ToArray());
                return 0;
            }
            catch
            {
                return 1;
            }
        }
    }
}
