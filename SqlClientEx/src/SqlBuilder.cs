/*
 * Assembles SELECT, INSERT, UPDATE and DELETE text for one table, writing values inline as
 * literals. Add methods append to a select list, a WHERE clause, an ORDER BY list or a list of
 * column–value pairs. The Get methods read these without clearing them, so one WHERE clause serves
 * whichever statement is built next. IsStringType decides how values are written: Int and BigInt
 * values are parsed as numbers, and all others are quoted with single quotes doubled.
 */
using System;
using System.Text;
using System.Collections;
using System.Data;

namespace SqlClientEx
{
	public class SqlBuilder
	{
        /// <summary>
        /// Every type other than Int and BigInt, including Bit, Decimal and DateTime, returns true
        /// and so is written as a quoted, escaped literal.
        /// </summary>
        public bool IsStringType(SqlDbType type) {
            switch (type)
            {
                case SqlDbType.Int:
                case SqlDbType.BigInt:
                    return false;
                default:
                    return true;
            }
        }

        private StringBuilder select = new StringBuilder();
        private StringBuilder where = new StringBuilder();
        private StringBuilder order = new StringBuilder();
        /// <summary>
        /// Holds ClassValue entries in call order; INSERT and UPDATE both list their columns in
        /// this order.
        /// </summary>
        private ArrayList valueArray = new ArrayList();
        private string tableName;
        private class ClassValue
        {
            public SqlColumn col;
            public string value;
            public ClassValue(SqlColumn c, string v)
            {
                col = c;
                value = v;
            }
        }

        public SqlBuilder(string name)
        {
            tableName = name;
        }

        public int AddWhere(string ope, SqlColumn col, string value)
        {
            // The joining operator, such as AND or OR, goes before every clause but the first, so
            // the ope of the first call is dropped.
            if (where.Length != 0)
            {
                where.Append(" " + ope + " ");
            }
            // Int and BigInt columns go through long.Parse instead, so 42 gives (Id=42), and
            // non-numeric or out-of-range text throws.
            if (IsStringType(col.ColumnType))
            {
                // O'Brien becomes O''Brien and so stays inside one literal; a null value throws
                // here.
                value = value.Replace("'", "''");
                // A percent sign switches to LIKE: ab% on Name gives (Name LIKE 'ab%'), while ab
                // gives (Name='ab').
                if (value.IndexOf('%') == -1)
                {
                    where.Append("(" + col.ColumnName + "='" + value + "')");
                }
                else {
                    where.Append("(" + col.ColumnName + " LIKE '" + value + "')");
                }
            }
            else
            {
                where.Append("(" + col.ColumnName + "=" + long.Parse(value) + ")");
            }


            return 0;
        }

        /// <summary>
        /// Writes column-to-column equality with no quoting, as in a join: (A.Id=B.AId).
        /// </summary>
        public int AddWhere(string ope, SqlColumn col, SqlColumn value)
        {
            if (where.Length != 0)
            {
                where.Append(" " + ope + " ");
            }

            where.Append("(" + col.ColumnName + "=" + value.ColumnName + ")");
            return 0;
        }

        /// <summary>
        /// Numbers go through the string form, so the column type still decides quoting: 5 on an
        /// NVarChar column gives (Col='5').
        /// </summary>
        public int AddWhere(string ope, SqlColumn col, int value)
        {
            return AddWhere(ope, col, value.ToString());
        }
        public int AddWhere(string ope, SqlColumn col, long value)
        {
            return AddWhere(ope, col, value.ToString());
        }
        public int AddWhereIN(string ope, SqlColumn col, string value)
        {
            if (where.Length != 0)
            {
                where.Append(" " + ope + " ");
            }
            // Each item of the comma list is written as the literal AddWhere would write.
            string[] items = value.Split(',');
            // Items are not trimmed, so a, b on a text column gives ('a',' b'). long.Parse accepts
            // surrounding spaces, but an empty item, as in 1,,2, throws.
            for (int i = 0; i < items.Length; i++)
                items[i] = IsStringType(col.ColumnType) ? "'" + items[i].Replace("'", "''") + "'" : long.Parse(items[i]).ToString();
            where.Append("(" + col.ColumnName + " IN (" + string.Join(",", items) + "))");
            return 0;
        }
        public int AddWhere(string ope, SqlColumn col, string value1, string value2)
        {
            if (where.Length != 0)
            {
                where.Append(" " + ope + " ");
            }
            // On text columns a null bound is written as '' because concatenating null adds
            // nothing; numeric columns parse both bounds, so a null there throws.
            if (IsStringType(col.ColumnType))
            {
                if (value1 != null)
                    value1 = value1.Replace("'", "''");
                if (value2 != null)
                    value2 = value2.Replace("'", "''");
                where.Append("(" + col.ColumnName + " BETWEEN '" + value1 + "' AND '" + value2 + "')");
            }
            else
            {
                where.Append("(" + col.ColumnName + " BETWEEN " + long.Parse(value1) + " AND " + long.Parse(value2) + ")");
            }
            return 0;
        }

        public int AddSelect(SqlColumn col)
        {
            if (select.Length != 0)
            {
                select.Append(",");
            }
            select.Append(col.ColumnName);
            return 0;
        }
        public int AddSelectAll()
        {
            select.Append("*");
            return 0;
        }

        public int AddSelect(string str)
        {
            // Raw text is appended without the comma that the column overload adds, so the caller
            // supplies separators.
            select.Append(str);
            return 0;
        }
        public int AddOrder(SqlColumn col)
        {
            // No direction is written, so each column sorts ascending.
            if (order.Length != 0)
            {
                order.Append(",");
            }
            order.Append(col.ColumnName);
            return 0;
        }

        public int AddValues(SqlColumn col, string value)
        {
            // Escaping or parsing happens once, when the value is stored: numeric 007 is stored as
            // 7. A null stays null and later concatenates as empty text.
            if (value != null)
                value = IsStringType(col.ColumnType) ? value.Replace("'", "''") : long.Parse(value).ToString();
            valueArray.Add(new ClassValue(col, value));
            return 0;
        }

        public int AddValues(SqlColumn col, int value)
        {
            return AddValues(col, value.ToString());
        }
        public int AddValues(SqlColumn col, long value)
        {
            return AddValues(col, value.ToString());
        }

        /// <summary>
        /// Truncation runs before escaping, so max counts raw characters: abcdef with max 4 becomes
        /// abcd.
        /// </summary>
        public int AddValues(SqlColumn col, string value, int max)
        {
            if (value != null && value.Length > max)
            {
                value = value.Substring(0, max);
            }
            AddValues(col, value);
            return 0;
        }

        public string GetSelectSQL()
        {
            StringBuilder sql = new StringBuilder();
            // ExecuteReaderExMSSQL looks for this lower-case select, case-sensitively, to insert
            // TOP. Example output: select Id,Name FROM T WHERE (Id=5) ORDER BY Name.
            sql.Append("select ");
            sql.Append(select.ToString());
            sql.Append(" FROM " + tableName);
            if (where.Length > 0)
            {
                sql.Append(" WHERE " + where.ToString());
            }
            if (order.Length > 0)
            {
                sql.Append(" ORDER BY " + order.ToString());
            }
            return sql.ToString();
        }

        public string GetInsertSQL()
        {
            StringBuilder sql = new StringBuilder();

            StringBuilder columnNames = new StringBuilder();
            StringBuilder columnValues = new StringBuilder();
            int count;
            ClassValue cv;
            count = valueArray.Count;
            for (int i = 0; i < count; i++)
            {
                // Names and values are appended in step: entries Name='a' and Age=3 give INSERT
                // INTO T ( Name,Age ) VALUES ( 'a',3 ).
                if (columnNames.Length > 0)
                {
                    columnNames.Append(",");
                }
                if (columnValues.Length > 0)
                {
                    columnValues.Append(",");
                }
                cv = (ClassValue)valueArray[i];
                columnNames.Append(cv.col.ColumnName);

                if (IsStringType(cv.col.ColumnType))
                {
                    columnValues.Append("'" + cv.value + "'");
                }
                else
                {
                    columnValues.Append(cv.value);
                }
            }

            sql.Append("INSERT INTO ");
            sql.Append(tableName);
            sql.Append(" ( ");
            sql.Append(columnNames.ToString());
            sql.Append(" ) VALUES ( ");
            sql.Append(columnValues.ToString());
            sql.Append(" ) ");
            return sql.ToString();
        }

        public string GetUpdateSQL()
        {
            StringBuilder sql = new StringBuilder();
            StringBuilder sets = new StringBuilder();
            int count;
            ClassValue cv;
            count = valueArray.Count;
            for (int i = 0; i < count; i++)
            {
                if (sets.Length > 0)
                {
                    sets.Append(",");
                }
                cv = (ClassValue)valueArray[i];

                if (IsStringType(cv.col.ColumnType))
                {
                    sets.Append(cv.col.ColumnName + "='" + cv.value + "'");
                }
                else
                {
                    sets.Append(cv.col.ColumnName + "=" + cv.value);
                }
            }

            sql.Append("UPDATE ");
            sql.Append(tableName);
            sql.Append(" SET ");
            sql.Append(sets.ToString());
            // With no AddWhere calls the UPDATE has no WHERE and affects every row; the same holds
            // for GetDeleteSQL.
            if (where.Length > 0)
            {
                sql.Append(" WHERE " + where.ToString());
            }
            return sql.ToString();

        }

        public string GetDeleteSQL()
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("DELETE FROM " + tableName);
            if (where.Length > 0)
            {
                sql.Append(" WHERE " + where.ToString());
            }
            return sql.ToString();
        }

	}
}
