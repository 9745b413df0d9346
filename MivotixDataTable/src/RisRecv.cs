/*
 * Describes the RisRecv table as its name plus four SqlColumn descriptors: a BigInt row id, an Int
 * Status, a VarChar RecvData and a DateTime RecvDateTime.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using SqlClientEx;

namespace Mivotix.Data.Table
{
  public class RisRecv {
    public static string TableName = "RisRecv";
    public static SqlColumn RisRecvRowId = new SqlColumn("RisRecvRowId", SqlDbType.BigInt, "");
    public static SqlColumn Status = new SqlColumn("Status", SqlDbType.Int, "");
    public static SqlColumn RecvData = new SqlColumn("RecvData", SqlDbType.VarChar, "");
    public static SqlColumn RecvDateTime = new SqlColumn("RecvDateTime", SqlDbType.DateTime, "");
  }
}
