/*
 * Describes the FetchSch table. FetchSch holds the table name and one static SqlColumn per column,
 * pairing each column name with its SqlDbType, while FetchSchData holds one row as plain fields.
 * The three date columns are DateTime in the descriptors but strings in FetchSchData, so their
 * values need converting when moved between the two.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using SqlClientEx;

namespace Mivotix.Data.Table
{
  public class FetchSch {
    public static string TableName = "FetchSch";
    public static SqlColumn FetchSchRowId = new SqlColumn("FetchSchRowId", SqlDbType.BigInt, "");
    public static SqlColumn sw = new SqlColumn("sw", SqlDbType.Int, "");
    public static SqlColumn ScheduleFm = new SqlColumn("ScheduleFm", SqlDbType.VarChar, "");
    public static SqlColumn ScheduleTo = new SqlColumn("ScheduleTo", SqlDbType.VarChar, "");
    public static SqlColumn FetchFm = new SqlColumn("FetchFm", SqlDbType.VarChar, "");
    public static SqlColumn FetchTo = new SqlColumn("FetchTo", SqlDbType.VarChar, "");
    public static SqlColumn AccessDate = new SqlColumn("AccessDate", SqlDbType.DateTime, "");
    public static SqlColumn InsertDate = new SqlColumn("InsertDate", SqlDbType.DateTime, "");
    public static SqlColumn UpdateDate = new SqlColumn("UpdateDate", SqlDbType.DateTime, "");
  }
  
  public class FetchSchData {
    /// <summary>
    /// Numeric fields start at -1 rather than 0, and every string field starts as null.
    /// </summary>
    public long FetchSchRowId = -1;
    public int sw = -1;
    public string ScheduleFm;
    public string ScheduleTo;
    public string FetchFm;
    public string FetchTo;
    public string AccessDate;
    public string InsertDate;
    public string UpdateDate;
  }
}
