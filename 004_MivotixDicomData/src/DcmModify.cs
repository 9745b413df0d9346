using System;
using System.IO;

namespace Mivotix.Dicom.Data
{
    /// <summary>
    /// 要修改的标签（跨远程传送）
    /// </summary>
    [Serializable]
    public class DcmModifyTags
    {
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
