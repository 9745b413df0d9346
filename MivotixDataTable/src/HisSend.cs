/*
 * Describes the HisSend table as its name plus four static SqlColumn descriptors: a BigInt row id,
 * an Int Status, a BigInt StudyRowId and a DateTime SendDateTime.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using SqlClientEx;

namespace Mivotix.Data.Table
{
  public class HisSend {
    public static string TableName = "HisSend";
    public static SqlColumn HisSendRowId = new SqlColumn("HisSendRowId", SqlDbType.BigInt, "");
    public static SqlColumn Status = new SqlColumn("Status", SqlDbType.Int, "");
    public static SqlColumn StudyRowId = new SqlColumn("StudyRowId", SqlDbType.BigInt, "");
    public static SqlColumn SendDateTime = new SqlColumn("SendDateTime", SqlDbType.DateTime, "");
  }
}
