/*
 * Describes the ReportHistory table as its name plus one static SqlColumn per column, each pairing
 * the column name with its SqlDbType. Its twelve columns have the same names and types as those of
 * ReportImage, so the two classes differ only in TableName.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using SqlClientEx;

namespace Mivotix.Data.Table
{
  public class ReportHistory
  {
    public static string TableName = "ReportHistory";
    public static SqlColumn NodeID = new SqlColumn("NodeID", SqlDbType.BigInt, "");
    public static SqlColumn NodeType = new SqlColumn("NodeType", SqlDbType.Int, "");
    public static SqlColumn UserID = new SqlColumn("UserID", SqlDbType.VarChar, "");
    public static SqlColumn GroupID = new SqlColumn("GroupID", SqlDbType.VarChar, "");
    public static SqlColumn Scope = new SqlColumn("Scope", SqlDbType.Int, "");
    public static SqlColumn SortOrder = new SqlColumn("SortOrder", SqlDbType.Int, "");
    /// <summary>
    /// ParentNodeID has BigInt, the same type as NodeID.
    /// </summary>
    public static SqlColumn ParentNodeID = new SqlColumn("ParentNodeID", SqlDbType.BigInt, "");
    public static SqlColumn NodeName = new SqlColumn("NodeName", SqlDbType.VarChar, "");
    public static SqlColumn NodeValue = new SqlColumn("NodeValue", SqlDbType.VarChar, "");
    public static SqlColumn AccessDate = new SqlColumn("AccessDate", SqlDbType.DateTime, "");
    public static SqlColumn InsertDate = new SqlColumn("InsertDate", SqlDbType.DateTime, "");
    public static SqlColumn UpdateDate = new SqlColumn("UpdateDate", SqlDbType.DateTime, "");
  }
}
