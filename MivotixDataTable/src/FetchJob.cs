/*
 * Describes the FetchJob table for SQL access: its name, one static SqlColumn per column pairing
 * the column name with its SqlDbType, and integer codes for the Command and Status columns. The
 * static fields are initialized once, when the class is first used, so all callers share the same
 * SqlColumn instances. FetchJobData carries a matching row as plain fields with the same names.
 */
using Mivotix.Data;
using SqlClientEx;
using System;
using System.Data;
using System.Data.SqlClient;

namespace Mivotix.Data.Table
{
/// <summary>
/// Table name: FetchJob, For fetch db access
/// </summary>
public class FetchJob
{

	// fetch command define

	public const int CMD_GET = 1;
	/// <summary>
	/// Command codes start at 1, so the -1 default of FetchJobData.Command matches neither of them.
	/// </summary>
	public const int CMD_DEL = 2;

	// status code

	public const int STS_WAIT = 1;			// wait
	/// <summary>
	/// Status codes also start at 1 and run to 3, so the -1 default of FetchJobData.Status matches
	/// none of them.
	/// </summary>
	public const int STS_MOVE = 2;			// move
	public const int STS_DONE = 3;			// completed


	// Table name

	public static string TableName = "FetchJob";


	// Columns

	public static SqlColumn FetchJobRowId = new SqlColumn("FetchJobRowId", SqlDbType.BigInt, "");
	public static SqlColumn Command = new SqlColumn("Command", SqlDbType.Int, "");
	public static SqlColumn QueryLevel = new SqlColumn("QueryLevel", SqlDbType.VarChar, "");
	public static SqlColumn Status = new SqlColumn("Status", SqlDbType.Int, "");
	public static SqlColumn Priority = new SqlColumn("Priority", SqlDbType.Int, "");
	public static SqlColumn RetrieveImages = new SqlColumn("RetrieveImages", SqlDbType.Int, "");
	public static SqlColumn ReceivedImages = new SqlColumn("ReceivedImages", SqlDbType.Int, "");
	public static SqlColumn ErrorRetry = new SqlColumn("ErrorRetry", SqlDbType.Int, "");
	/// <summary>
	/// The three date columns are typed DateTime, while FetchJobData holds the same values as
	/// strings.
	/// </summary>
	public static SqlColumn AccessDate = new SqlColumn("AccessDate", SqlDbType.DateTime, "");
	public static SqlColumn InsertDate = new SqlColumn("InsertDate", SqlDbType.DateTime, "");
	public static SqlColumn UpdateDate = new SqlColumn("UpdateDate", SqlDbType.DateTime, "");
	/// <summary>
	/// Each column string equals its field name, these underscore-prefixed ones included, and the
	/// third argument is empty throughout.
	/// </summary>
	public static SqlColumn _00080060 = new SqlColumn("_00080060", SqlDbType.VarChar, "");
	public static SqlColumn _0020000D = new SqlColumn("_0020000D", SqlDbType.VarChar, "");
	public static SqlColumn _0020000E = new SqlColumn("_0020000E", SqlDbType.VarChar, "");
	public static SqlColumn _00080018 = new SqlColumn("_00080018", SqlDbType.VarChar, "");
	public static SqlColumn _00080020 = new SqlColumn("_00080020", SqlDbType.VarChar, "");
	public static SqlColumn _00080030 = new SqlColumn("_00080030", SqlDbType.VarChar, "");
	public static SqlColumn _00080050 = new SqlColumn("_00080050", SqlDbType.VarChar, "");
	public static SqlColumn _00100010 = new SqlColumn("_00100010", SqlDbType.VarChar, "");
	public static SqlColumn _00100020 = new SqlColumn("_00100020", SqlDbType.VarChar, "");
}

}
