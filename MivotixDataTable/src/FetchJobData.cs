/*
 * Holds one FetchJob row as public fields named after the FetchJob columns, with each date kept as
 * a string rather than a DateTime.
 */
using Mivotix.Data;
using SqlClientEx;
using System.Data.SqlClient;

namespace Mivotix.Data.Table
{
/// <summary>
/// Table name: FetchJob, For fetch db access
/// </summary>
public class FetchJobData
{
	// Missing validate long, int value

	public long FetchJobRowId = -1;
	public int Command = -1;
	public string QueryLevel;
	public int Status = -1;
	public int Priority = -1;
	public int RetrieveImages = -1;
	public int ReceivedImages = -1;
	public int ErrorRetry = -1;
	public string AccessDate;
	public string InsertDate;
	public string UpdateDate;
	public string _00080060;
	public string _0020000D;
	public string _0020000E;
	public string _00080018;
	public string _00080020;
	public string _00080030;
	public string _00080050;
	public string _00100010;
	public string _00100020;
}

}
