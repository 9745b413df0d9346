/*
 * Describes the HisRecv table: its name plus four static SqlColumn descriptors, each giving the
 * column name and its SqlDbType, shared by every caller.
 */
using Mivotix.Data;
using SqlClientEx;
using System;
using System.Data;
using System.Data.SqlClient;

namespace Mivotix.Data.Table
{
/// <summary>
/// Table name: HisRecv, HisRecv
/// </summary>
public class HisRecv
{

	// Table name

	public static string TableName = "HisRecv";


	// Columns

	public static SqlColumn HisRecvRowId = new SqlColumn("HisRecvRowId", SqlDbType.BigInt, "");
	public static SqlColumn Status = new SqlColumn("Status", SqlDbType.Int, "");
	/// <summary>
	/// RecvData is VarChar, so received content is held as text.
	/// </summary>
	public static SqlColumn RecvData = new SqlColumn("RecvData", SqlDbType.VarChar, "");
	public static SqlColumn RecvDateTime = new SqlColumn("RecvDateTime", SqlDbType.DateTime, "");
}

}
