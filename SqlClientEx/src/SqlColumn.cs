using System.Data;

namespace SqlClientEx
{
	/// <summary>
	/// 结构：数据库表字段
	/// </summary>
	public struct SqlColumn
	{
        /// <summary>
        /// 数据库表字段名称
        /// </summary>
        public string ColumnName;
        /// <summary>
        /// 数据库表字段类型
        /// </summary>
        public SqlDbType ColumnType;
        /// <summary>
        /// 数据库表字段描述
        /// </summary>
        public string ColumnText;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="name">数据库字段名称</param>
        /// <param name="type">数据库字段类型</param>
        /// <param name="text">数据库字段描述</param>
        public SqlColumn(string name, SqlDbType type, string text)
        {
            // A default SqlColumn leaves ColumnName null, and GetString never matches that against
            // non-null column names, so lookups return null.
            ColumnName = name;
            ColumnType = type;
            ColumnText = text;
        }

	}
}
