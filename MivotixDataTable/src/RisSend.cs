/*
 * Describes the RisSend table with the same column types as HisSend: a BigInt row id, an Int
 * Status, a BigInt StudyRowId and a DateTime SendDateTime.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using SqlClientEx;

namespace Mivotix.Data.Table
{
  public class RisSend {
    public static string TableName = "RisSend";
    public static SqlColumn RisSendRowId = new SqlColumn("RisSendRowId", SqlDbType.BigInt, "");
    public static SqlColumn Status = new SqlColumn("Status", SqlDbType.Int, "");
    public static SqlColumn StudyRowId = new SqlColumn("StudyRowId", SqlDbType.BigInt, "");
    public static SqlColumn SendDateTime = new SqlColumn("SendDateTime", SqlDbType.DateTime, "");
  }
}
