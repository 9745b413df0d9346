/*
 * Holds a query result as string cells with their column names, filled by SqlCommandEx, and reads
 * single cells by column name.
 */
using System;

namespace SqlClientEx
{
	/// <summary>
	/// 结构：数据集
	/// </summary>
	public class SqlDataset
	{
        /// <summary>
        /// 集合行数
        /// </summary>
        public Int32 Count;
        /// <summary>
        /// 数据列
        /// </summary>
        public string[] Colmuns;
        /// <summary>
        /// 数据集合
        /// </summary>
        public string[][] Values;

        public string GetString(SqlColumn colmun, int row)
        {
            for (int i = 0; i < Colmuns.Length; i++)
            {
                // Names are matched with culture-sensitive CompareTo and the first match wins. An
                // unknown column gives null, and a result with no rows, whose Colmuns stays null,
                // throws.
                if (Colmuns[i].CompareTo(colmun.ColumnName) == 0)
                {
                    return Values[row][i];
                }
            }
            return null;
        }

        public Int64 GetLong(SqlColumn colmun, int row)
        {
            string strTemp = GetString(colmun, row);
            // SQL NULL, stored as null, and an unknown column both read as 0.
            if (strTemp != null && strTemp != "")
                return Int64.Parse(strTemp);

            return 0;
        }

        public Int32 GetInt(SqlColumn colmun, int row)
        {
            string strTemp = GetString(colmun, row);
            if (strTemp != null && strTemp != "")
                return Int32.Parse(strTemp);

            return 0;
        }

        public SqlDataset()
        {
        }

    }
}
