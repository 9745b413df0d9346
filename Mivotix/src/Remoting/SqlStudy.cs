/*
 * Reads and writes rows of the study table through either a RemoteClient or a direct
 * SqlConnectionEx, depending on which constructor was used. Every query path ends in
 * Select(string,int), which runs the SQL text and copies each result row into a StudyData by
 * column name. Update and Insert fill a SqlBuilder through DataCopy, which adds only the fields
 * that are not set to the "unset" markers -1 (numbers) or null (strings). Lock and Unlock are
 * conditional updates on RepLock, and they report success by whether exactly one row changed.
 * GetKeyImagePath combines a lookup with an update so that a patient keeps the first key image
 * path stored for them.
 */
using System;
using Mivotix;
using Mivotix.Data.Table;
using SqlClientEx;
using Mivotix.Remoting;

namespace Mivotix.Remoting
{
	/// <summary>
	/// リモート処理可能なStudyテーブルの検索クラス(RemoteClient or SqlConnectionEx)
	/// </summary>
	public class SqlStudy {
		/// <summary>
		/// Each constructor sets one of these two fields and clears the other. Every method runs
		/// the direct command when client is null and conn is not; otherwise it calls through
		/// client. A non-null argument is therefore expected, because a null one sends calls to the
		/// client branch with no client to call.
		/// </summary>
		private RemoteClient client=null;
		private SqlConnectionEx conn=null;
		
		/// <summary>
		/// Routes every statement through the remote client's ExecuteReaderEx and ExecuteNonQuery.
		/// </summary>
		public SqlStudy(RemoteClient client){
			this.client=client;
			this.conn=null;
		}

		/// <summary>
		/// Routes every statement through a new SqlCommandEx on this connection for each call.
		/// </summary>
		public SqlStudy(SqlConnectionEx conn){
			this.client=null;
			this.conn=conn;
		}

		/// <summary>
		/// Builds a SELECT * with one AND condition per criterion that is set in the query object.
		/// For example, with StudyRowId -1, PatientID "123" and every other string null, only the
		/// PatientID condition is added. The generated text, plus orderBy, is then run by
		/// Select(string,int) with the given limit.
		/// </summary>
		public Mivotix.Data.Table.StudyData[] Select(Mivotix.Data.Table.StudyData query, string orderBy, int limit){
			SqlBuilder sql=new SqlBuilder(Study.TableName);
			sql.AddSelectAll();

			// -1 is the "not set" marker for the row id, so 0 or any other value becomes a
			// condition.
			if(query.StudyRowId!=-1){
				sql.AddWhere("AND",Study.StudyRowId,query.StudyRowId);
			}
			// Only null skips a string criterion, so an empty string still adds a condition on
			// that column.
			if(query.PatientID!=null){
				sql.AddWhere("AND",Study.PatientID,query.PatientID);
			}
			if(query.PatientName!=null){
				sql.AddWhere("AND",Study.PatientName,query.PatientName);
			}
			if(query.Modality!=null){
				sql.AddWhere("AND",Study.Modality,query.Modality);
			}
			if(query.ModalitiesInStudy!=null){
				sql.AddWhere("AND",Study.ModalitiesInStudy,query.ModalitiesInStudy);
			}
			if(query.AccessionNumber!=null){
				sql.AddWhere("AND",Study.AccessionNumber,query.AccessionNumber);
			}
			if(query.StudyInstanceUID!=null){
				sql.AddWhere("AND",Study.StudyInstanceUID,query.StudyInstanceUID);
			}
			// The date range is applied only when both ends have non-zero Ticks, because a default
			// DateTime has Ticks 0. Each end is formatted as four-digit year, two-digit month and
			// two-digit day, and both are passed to the two-value AddWhere for StudyDate.
			if(query.fmDateTime.Ticks!=0 && query.toDateTime.Ticks!=0){
				sql.AddWhere("AND",Study.StudyDate,query.fmDateTime.ToString("yyyyMMdd"),query.toDateTime.ToString("yyyyMMdd"));
			}
			string sqlstr=sql.GetSelectSQL();
			// orderBy is appended after a single space with no keyword of its own, so the caller
			// must pass the whole clause, for example "order by StudyDate desc".
			if(orderBy!=null && orderBy!=""){
				sqlstr=sqlstr+" "+orderBy;
			}
			return this.Select(sqlstr,limit);
		}
		/// <summary>
		/// Forwards with a limit of 0, the same limit that SelectPatientStudy passes.
		/// </summary>
		public Mivotix.Data.Table.StudyData[] Select(Mivotix.Data.Table.StudyData query, string orderBy){
			return this.Select(query,orderBy,0);
		}

		/// <summary>
		/// Returns null without querying when PatientID is null or empty. The SQL is concatenated
		/// by hand, so single quotes are doubled to keep the ID inside the string literal: O'Neil
		/// becomes O''Neil. Only rows with RepStatus above 0 are returned, newest first by
		/// StudyDate and then by studyTime.
		/// </summary>
		public Mivotix.Data.Table.StudyData[] SelectPatientStudy(Mivotix.Data.Table.StudyData query){
			if(query.PatientID==null || query.PatientID==""){
				return null;
			}
			string sqlstr="select * from study where PatientID='"+query.PatientID.Replace("'","''")+"' ";
			sqlstr+="and RepStatus > 0 order by StudyDate desc,studyTime desc";
			return this.Select(sqlstr,0);

		}
		
		/// <summary>
		/// Runs the SQL on whichever back end is set and converts the dataset row by row. It
		/// returns null rather than an empty array when no rows come back, so every caller must
		/// check for null before using Length.
		/// </summary>
		public Mivotix.Data.Table.StudyData[] Select(string sqlstr, int limit){
			try{
				SqlDataset res=null;
				if(client==null && conn!=null){
					SqlCommandEx cmd=new SqlCommandEx(sqlstr,conn);
					res=cmd.ExecuteReaderEx(limit);
				}else{
					res=client.ExecuteReaderEx(sqlstr,limit);
				}
				// Callers such as GetKeyImagePath rely on this null to detect "no match".
				if(res.Count==0) return null;
				Mivotix.Data.Table.StudyData[] data = new Mivotix.Data.Table.StudyData[res.Count];
				for(int i=0; i<res.Count; i++){
					data[i]=new Mivotix.Data.Table.StudyData();
					// Each column is read by its name constant from Study. The row id is read as a
					// long, counters and flags as ints, and everything else as strings. A column
					// added to the table needs a line here and a matching line in DataCopy, or it
					// will not round-trip.
					data[i].StudyRowId=res.GetLong(Study.StudyRowId,i);
					data[i].Status=res.GetInt(Study.Status,i);
					data[i].Server=res.GetString(Study.Server,i);
					data[i].Storage=res.GetString(Study.Storage,i);
					data[i].StudyPath=res.GetString(Study.StudyPath,i);
					data[i].NumberOfSeries=res.GetInt(Study.NumberOfSeries,i);
					data[i].NumberOfImage=res.GetInt(Study.NumberOfImage,i);
					data[i].AccessDate=res.GetString(Study.AccessDate,i);
					data[i].InsertDate=res.GetString(Study.InsertDate,i);
					data[i].UpdateDate=res.GetString(Study.UpdateDate,i);
					data[i].FetchRetryNum=res.GetInt(Study.FetchRetryNum,i);
					data[i].FetchDateTime=res.GetString(Study.FetchDateTime,i);
					data[i].TransferSyntax=res.GetString(Study.TransferSyntax,i);
					data[i].StudyDate=res.GetString(Study.StudyDate,i);
					data[i].StudyTime=res.GetString(Study.StudyTime,i);
					data[i].AccessionNumber=res.GetString(Study.AccessionNumber,i);
					data[i].Modality=res.GetString(Study.Modality,i);
					data[i].ModalitiesInStudy=res.GetString(Study.ModalitiesInStudy,i);
					data[i].Manufacturer=res.GetString(Study.Manufacturer,i);
					data[i].InstitutionName=res.GetString(Study.InstitutionName,i);
					data[i].ReferringPhysicianName=res.GetString(Study.ReferringPhysicianName,i);
					data[i].StationName=res.GetString(Study.StationName,i);
					data[i].StudyDescription=res.GetString(Study.StudyDescription,i);
					data[i].PerformingPhysicianName=res.GetString(Study.PerformingPhysicianName,i);
					data[i].OperatorName=res.GetString(Study.OperatorName,i);
					data[i].BodyPartExamined=res.GetString(Study.BodyPartExamined,i);
					data[i].StudyInstanceUID=res.GetString(Study.StudyInstanceUID,i);
					data[i].StudyID=res.GetString(Study.StudyID,i);
					data[i].SoftwareVersion=res.GetString(Study.SoftwareVersion,i);
					data[i].DeviceSerialNumber=res.GetString(Study.DeviceSerialNumber,i);
					data[i].SpecificCharacterSet=res.GetString(Study.SpecificCharacterSet,i);
					data[i].StudyComments=res.GetString(Study.StudyComments,i);
					data[i].ManufacturerModelName=res.GetString(Study.ManufacturerModelName,i);
					data[i].PatientName=res.GetString(Study.PatientName,i);
					data[i].PatientID=res.GetString(Study.PatientID,i);
					data[i].PatientBirthDate=res.GetString(Study.PatientBirthDate,i);
					data[i].PatientSex=res.GetString(Study.PatientSex,i);
					data[i].PatientAge=res.GetString(Study.PatientAge,i);
					data[i].PatientWeight=res.GetString(Study.PatientWeight,i);
					data[i].Prefix=res.GetString(Study.Prefix,i);
					data[i].Qority=res.GetInt(Study.Qority,i);
					data[i].OrderNumber=res.GetString(Study.OrderNumber,i);
					data[i].ExamId=res.GetString(Study.ExamId,i);
					data[i].PatientKanji=res.GetString(Study.PatientKanji,i);
					data[i].PatientKana=res.GetString(Study.PatientKana,i);
					data[i].PatientRoma=res.GetString(Study.PatientRoma,i);
					data[i].InBed=res.GetInt(Study.InBed,i);
					data[i].InBedWard=res.GetString(Study.InBedWard,i);
					data[i].RepExamDateTime1=res.GetString(Study.RepExamDateTime1,i);
					data[i].RepExamDateTime2=res.GetString(Study.RepExamDateTime2,i);
					data[i].RepExamStationName=res.GetString(Study.RepExamStationName,i);
					data[i].RepExamComment=res.GetString(Study.RepExamComment,i);
					data[i].RepExamContrast=res.GetString(Study.RepExamContrast,i);
					data[i].RepExamCondition=res.GetString(Study.RepExamCondition,i);
					data[i].RepExamContents=res.GetString(Study.RepExamContents,i);
					data[i].RepExamKind=res.GetString(Study.RepExamKind,i);
					data[i].RepExamNumbers=res.GetInt(Study.RepExamNumbers,i);
					data[i].RepExamNextDate=res.GetString(Study.RepExamNextDate,i);
					data[i].RepReqPriority=res.GetInt(Study.RepReqPriority,i);
					data[i].RepReqIns=res.GetString(Study.RepReqIns,i);
					data[i].RepReqSec=res.GetString(Study.RepReqSec,i);
					data[i].RepReqPhysician=res.GetString(Study.RepReqPhysician,i);
					data[i].RepReqImage=res.GetString(Study.RepReqImage,i);
					data[i].RepReqInfo=res.GetString(Study.RepReqInfo,i);
					data[i].RepRevision=res.GetInt(Study.RepRevision,i);
					data[i].RepLock=res.GetInt(Study.RepLock,i);
					data[i].RepReturn=res.GetInt(Study.RepReturn,i);
					data[i].RepConfirm=res.GetInt(Study.RepConfirm,i);
					data[i].RepStatus=res.GetInt(Study.RepStatus,i);
					data[i].RepDateTime=res.GetString(Study.RepDateTime,i);
					data[i].RepDrName=res.GetString(Study.RepDrName,i);
					data[i].RepDrList=res.GetString(Study.RepDrList,i);
					data[i].RepImpressionText=res.GetString(Study.RepImpressionText,i);
					data[i].RepImpressionHtml=res.GetString(Study.RepImpressionHtml,i);
					data[i].RepDiagnosisText=res.GetString(Study.RepDiagnosisText,i);
					data[i].RepDiagnosisHtml=res.GetString(Study.RepDiagnosisHtml,i);
					data[i].RepStatus2=res.GetInt(Study.RepStatus2,i);
					data[i].RepDateTime2=res.GetString(Study.RepDateTime2,i);
					data[i].RepDrName2=res.GetString(Study.RepDrName2,i);
					data[i].RepDrList2=res.GetString(Study.RepDrList2,i);
					data[i].RepImpressionText2=res.GetString(Study.RepImpressionText2,i);
					data[i].RepImpressionHtml2=res.GetString(Study.RepImpressionHtml2,i);
					data[i].RepDiagnosisText2=res.GetString(Study.RepDiagnosisText2,i);
					data[i].RepDiagnosisHtml2=res.GetString(Study.RepDiagnosisHtml2,i);
					data[i].RepOutput1=res.GetInt(Study.RepOutput1,i);
					data[i].RepOutput2=res.GetInt(Study.RepOutput2,i);
					data[i].Reserved1=res.GetString(Study.Reserved1,i);
					data[i].Reserved2=res.GetString(Study.Reserved2,i);
					data[i].Reserved3=res.GetString(Study.Reserved3,i);
					data[i].Reserved4=res.GetString(Study.Reserved4,i);
					data[i].Reserved5=res.GetString(Study.Reserved5,i);
					data[i].TumorCheck=res.GetInt(Study.TumorCheck,i);
					data[i].KeyImagePath=res.GetString(Study.KeyImagePath,i);
					
				}
				return data;
			} catch (Exception e) {
				// The new message is the SQL text followed directly by the original exception's
				// text. The original exception is not attached as InnerException, so callers can
				// only inspect the message.
				throw new Exception(sqlstr+e.ToString());			
			}
		}

		/// <summary>
		/// Deletes the single row with the query's StudyRowId and returns the affected-row count.
		/// It returns 0 without running anything when the id is 0 or -1. There is no try/catch
		/// here, so back-end exceptions reach the caller unwrapped.
		/// </summary>
		public int Delete(Mivotix.Data.Table.StudyData query){
			SqlBuilder sql=new SqlBuilder(Study.TableName);
			if (query.StudyRowId == 0 || query.StudyRowId == -1 ) return 0;
			sql.AddWhere("AND",Study.StudyRowId,query.StudyRowId);
			string sqlstr=sql.GetDeleteSQL();
			if(client==null && conn!=null){
				SqlCommandEx cmd=new SqlCommandEx(sqlstr, conn);
				return cmd.ExecuteNonQuery();
			}else{
				return client.ExecuteNonQuery(sqlstr);
			}
		}

		/// <summary>
		/// 報告書をロックする
		/// </summary>
		/// <param name="StudyRowId">報告書のRowId</param>
		/// <param name="UserRowId">ログインしているユーザのUserRowId</param>
		/// <param name="force">ロックされていても先勝ちかまわず上書きかどうか</param>
		public bool Lock(long StudyRowId, long UserRowId, bool force){
			// Builds the update from numbers only, so no quoting is needed. For example,
			// StudyRowId 5, UserRowId 7 and force false give "update study set RepLock = 7 where
			// StudyRowId=5 and ( RepLock=0 or RepLock=7)". That statement matches only a row that
			// is unlocked or already held by user 7, so the holder can lock again and still
			// succeed.
			string sqlstr="update study set RepLock = "+UserRowId.ToString();
			sqlstr = sqlstr + " where StudyRowId="+StudyRowId.ToString();
			// With force set, the RepLock condition is dropped and any existing holder is
			// replaced.
			if(!force){
				sqlstr=sqlstr+" and ( RepLock=0 or RepLock="+UserRowId.ToString()+")";
			}
			int cnt=0;
			if(client==null && conn!=null){
				SqlCommandEx cmd=new SqlCommandEx(sqlstr, conn);
				cnt = cmd.ExecuteNonQuery();
			}else{
				cnt = client.ExecuteNonQuery(sqlstr);
			}
			// Success means exactly one row changed. A count of 0 covers both "locked by another
			// user" and "no such StudyRowId", and the caller cannot tell these cases apart.
			if(cnt==1){
				return true;
			}else{
				return false;
			}
		}

		/// <summary>
		/// 報告書のロックを解除する
		/// </summary>
		/// <param name="StudyRowId">報告書のRowId</param>
		/// <param name="UserRowId">ログインしているユーザのUserRowId</param>
		/// <param name="force">自分がロックしていない時でも強制解除するかどうか</param>
		public bool Unlock(long StudyRowId, long UserRowId, bool force){
			// Sets RepLock back to 0. Without force, the row must currently be held by UserRowId:
			// StudyRowId 5 and UserRowId 7 give "... where StudyRowId=5 and  RepLock=7". With
			// force, it is cleared whoever holds it.
			string sqlstr="update study set RepLock = 0" ;
			sqlstr = sqlstr + " where StudyRowId=" + StudyRowId.ToString();
			if(!force){
				sqlstr = sqlstr + " and  RepLock=" + UserRowId.ToString();
			}
			int cnt=0;
			if(client==null && conn!=null){
				SqlCommandEx cmd=new SqlCommandEx(sqlstr, conn);
				cnt = cmd.ExecuteNonQuery();
			}else{
				cnt = client.ExecuteNonQuery(sqlstr);
			}
			// As in Lock, false covers both a lock held by someone else and a missing row.
			if(cnt==1){
				return true;
			}else{
				return false;
			}
		}


		/// <summary>
		/// Writes a partial update keyed by StudyRowId. Only the fields that DataCopy finds set
		/// (not -1 or null) appear in the SET list, so the other columns keep their stored values.
		/// It returns 0 without running anything only for an id of -1; unlike Delete, an id of 0 is
		/// still sent. The SQL is echoed to the console before it runs.
		/// </summary>
		public int Update(Mivotix.Data.Table.StudyData data){
			string sqlstr="";
			try {
				SqlBuilder sql=new SqlBuilder(Study.TableName);
				if (data.StudyRowId == -1 ) return 0;
				sql.AddWhere("AND",Study.StudyRowId,data.StudyRowId);
				// DataCopy never adds StudyRowId, so the key stays only in the WHERE clause and is
				// not rewritten.
				DataCopy(data,sql);
				sqlstr=sql.GetUpdateSQL();
				System.Console.WriteLine("sqlstr="+sqlstr);
				int ret=0;
				if(client==null && conn!=null){
					SqlCommandEx cmd=new SqlCommandEx(sqlstr, conn);
					ret=cmd.ExecuteNonQuery();
				}else{
					ret=client.ExecuteNonQuery(sqlstr);
				}
				return ret;
			} catch (Exception e) {
				// The error is printed, then wrapped with the SQL text in the same way as in
				// Select.
				System.Console.WriteLine(e.ToString());			
				throw new Exception(sqlstr+e.ToString());
			}
		}

		/// <summary>
		/// Sets KeyImagePath on every study row whose PatientID matches, not just one study, and
		/// returns how many rows changed. Neither argument is checked here, unlike in
		/// GetKeyImagePath.
		/// </summary>
		public int UpdateKeyImagePath(string PatientID, string KeyImagePath){
			string sqlstr="";
			try {
				SqlBuilder sql=new SqlBuilder(Study.TableName);
				sql.AddWhere("AND",Study.PatientID,PatientID);
				sql.AddValues(Study.KeyImagePath,KeyImagePath);
				sqlstr=sql.GetUpdateSQL();
				System.Console.WriteLine("sqlstr="+sqlstr);
				int ret=0;
				if(client==null && conn!=null){
					SqlCommandEx cmd=new SqlCommandEx(sqlstr, conn);
					ret=cmd.ExecuteNonQuery();
				}else{
					ret=client.ExecuteNonQuery(sqlstr);
				}
				return ret;
			} catch (Exception e) {
				System.Console.WriteLine(e.ToString());			
				throw new Exception(sqlstr+e.ToString());
			}
		}

		/// <summary>
		/// Returns the key image path already stored for the patient, or stores StudyPath as that
		/// path. For example, with no stored path and StudyPath P1, all of the patient's rows get
		/// P1 and P1 is returned. A later call with P2 then finds P1 and returns it unchanged, so
		/// the first path stored stays in place.
		/// </summary>
		public string GetKeyImagePath(string PatientID, string StudyPath){

			if(PatientID==null || PatientID==""){
				return null;
			}
			// KeyImagePath<>'' excludes empty values, and under SQL comparison rules it also
			// excludes NULL ones. The limit of 1 is passed because only the first match is used.
			StudyData[] data=this.Select("select * from study where PatientID='"+PatientID.Replace("'","''")+"' and KeyImagePath<>''",1);
			// Select returns null when nothing matches, so both the null check and the Length
			// check lead to the store-and-return branch.
			if(data==null || data.Length==0){
				this.UpdateKeyImagePath(PatientID, StudyPath);
				return StudyPath;
			}else{
				return data[0].KeyImagePath;
			}
		}

		
		/// <summary>
		/// Inserts one row built from every set field in the data object and returns the
		/// affected-row count. StudyRowId is not among the copied values, so the statement does not
		/// supply the row id.
		/// </summary>
		public int Insert(Mivotix.Data.Table.StudyData data){
			string sqlstr="";
			try {
				SqlBuilder sql=new SqlBuilder(Study.TableName);
				DataCopy(data,sql);
				sqlstr=sql.GetInsertSQL();
				System.Console.WriteLine("sqlstr="+sqlstr);
				int ret=0;
				if(client==null && conn!=null){
					SqlCommandEx cmd=new SqlCommandEx(sqlstr, conn);
					ret=cmd.ExecuteNonQuery();
				}else{
					ret=client.ExecuteNonQuery(sqlstr);
				}
				return ret;
			} catch (Exception e) {
				// Unlike Update, the error is not printed before it is wrapped.
				throw new Exception(sqlstr+e.ToString());			
			}
		}

		//データをSqlBuilderのテンポラリ領域に移す
		public int DataCopy(Mivotix.Data.Table.StudyData data, SqlBuilder sql){
			// Each field is added only when it differs from its unset marker: -1 for numeric
			// fields and null for strings. An empty string is therefore written as a value, while
			// null leaves the column out. The method returns 0 in every case, and callers ignore
			// the result.
			if(data.Status !=-1)  sql.AddValues(Study.Status,data.Status);
			if(data.Server !=null) sql.AddValues(Study.Server,data.Server);
			if(data.Storage !=null) sql.AddValues(Study.Storage,data.Storage);
			if(data.StudyPath !=null) sql.AddValues(Study.StudyPath,data.StudyPath);
			if(data.NumberOfSeries !=-1) sql.AddValues(Study.NumberOfSeries,data.NumberOfSeries);
			if(data.NumberOfImage !=-1) sql.AddValues(Study.NumberOfImage,data.NumberOfImage);
			if(data.AccessDate !=null) sql.AddValues(Study.AccessDate,data.AccessDate);
			if(data.InsertDate !=null) sql.AddValues(Study.InsertDate,data.InsertDate);
			if(data.UpdateDate !=null) sql.AddValues(Study.UpdateDate,data.UpdateDate);
			if(data.FetchRetryNum !=-1) sql.AddValues(Study.FetchRetryNum,data.FetchRetryNum);
			if(data.FetchDateTime !=null) sql.AddValues(Study.FetchDateTime,data.FetchDateTime);
			if(data.TransferSyntax !=null) sql.AddValues(Study.TransferSyntax,data.TransferSyntax);
			if(data.StudyDate !=null) sql.AddValues(Study.StudyDate,data.StudyDate);
			if(data.StudyTime !=null) sql.AddValues(Study.StudyTime,data.StudyTime);
			if(data.AccessionNumber !=null) sql.AddValues(Study.AccessionNumber,data.AccessionNumber);
			if(data.Modality !=null) sql.AddValues(Study.Modality,data.Modality);
			if(data.ModalitiesInStudy !=null) sql.AddValues(Study.ModalitiesInStudy,data.ModalitiesInStudy);
			if(data.Manufacturer !=null) sql.AddValues(Study.Manufacturer,data.Manufacturer);
			if(data.InstitutionName !=null) sql.AddValues(Study.InstitutionName,data.InstitutionName);
			if(data.ReferringPhysicianName !=null) sql.AddValues(Study.ReferringPhysicianName,data.ReferringPhysicianName);
			if(data.StationName !=null) sql.AddValues(Study.StationName,data.StationName);
			if(data.StudyDescription !=null) sql.AddValues(Study.StudyDescription,data.StudyDescription);
			if(data.PerformingPhysicianName !=null) sql.AddValues(Study.PerformingPhysicianName,data.PerformingPhysicianName);
			if(data.OperatorName !=null) sql.AddValues(Study.OperatorName,data.OperatorName);
			if(data.ManufacturerModelName !=null) sql.AddValues(Study.ManufacturerModelName,data.ManufacturerModelName);
			if(data.PatientName !=null) sql.AddValues(Study.PatientName,data.PatientName);
			if(data.PatientID !=null) sql.AddValues(Study.PatientID,data.PatientID);
			if(data.PatientBirthDate !=null) sql.AddValues(Study.PatientBirthDate,data.PatientBirthDate);
			if(data.PatientSex !=null) sql.AddValues(Study.PatientSex,data.PatientSex);
			if(data.PatientAge !=null) sql.AddValues(Study.PatientAge,data.PatientAge);
			if(data.BodyPartExamined !=null) sql.AddValues(Study.BodyPartExamined,data.BodyPartExamined);
			if(data.StudyInstanceUID !=null) sql.AddValues(Study.StudyInstanceUID,data.StudyInstanceUID);
			if(data.StudyID !=null) sql.AddValues(Study.StudyID,data.StudyID);
			if(data.SoftwareVersion !=null) sql.AddValues(Study.SoftwareVersion,data.SoftwareVersion);
			if(data.DeviceSerialNumber !=null) sql.AddValues(Study.DeviceSerialNumber,data.DeviceSerialNumber);
			if(data.PatientWeight !=null) sql.AddValues(Study.PatientWeight,data.PatientWeight);
			if(data.SpecificCharacterSet !=null) sql.AddValues(Study.SpecificCharacterSet,data.SpecificCharacterSet);
			if(data.StudyComments !=null) sql.AddValues(Study.StudyComments,data.StudyComments);
			if(data.Prefix !=null) sql.AddValues(Study.Prefix,data.Prefix);
			if(data.Qority !=-1) sql.AddValues(Study.Qority,data.Qority);
			if(data.OrderNumber !=null) sql.AddValues(Study.OrderNumber,data.OrderNumber);
			if(data.ExamId !=null) sql.AddValues(Study.ExamId,data.ExamId);
			if(data.PatientKanji !=null) sql.AddValues(Study.PatientKanji,data.PatientKanji);
			if(data.PatientKana !=null) sql.AddValues(Study.PatientKana,data.PatientKana);
			if(data.PatientRoma !=null) sql.AddValues(Study.PatientRoma,data.PatientRoma);
			if(data.InBed !=-1) sql.AddValues(Study.InBed,data.InBed);
			if(data.InBedWard !=null) sql.AddValues(Study.InBedWard,data.InBedWard);
			if(data.RepExamDateTime1 !=null) sql.AddValues(Study.RepExamDateTime1,data.RepExamDateTime1);
			if(data.RepExamDateTime2 !=null) sql.AddValues(Study.RepExamDateTime2,data.RepExamDateTime2);
			if(data.RepExamStationName !=null) sql.AddValues(Study.RepExamStationName,data.RepExamStationName);
			if(data.RepExamComment !=null) sql.AddValues(Study.RepExamComment,data.RepExamComment);
			if(data.RepExamContrast !=null) sql.AddValues(Study.RepExamContrast,data.RepExamContrast);
			if(data.RepExamContents !=null) sql.AddValues(Study.RepExamContents,data.RepExamContents);
			if(data.RepExamKind !=null) sql.AddValues(Study.RepExamKind,data.RepExamKind);
			if(data.RepExamCondition !=null) sql.AddValues(Study.RepExamCondition,data.RepExamCondition);
			if(data.RepExamNumbers !=-1) sql.AddValues(Study.RepExamNumbers,data.RepExamNumbers);
			if(data.RepExamNextDate !=null) sql.AddValues(Study.RepExamNextDate,data.RepExamNextDate);
			if(data.RepReqPriority !=-1) sql.AddValues(Study.RepReqPriority,data.RepReqPriority);
			if(data.RepReqIns !=null) sql.AddValues(Study.RepReqIns,data.RepReqIns);
			if(data.RepReqSec !=null) sql.AddValues(Study.RepReqSec,data.RepReqSec);
			if(data.RepReqPhysician !=null) sql.AddValues(Study.RepReqPhysician,data.RepReqPhysician);
			if(data.RepReqImage !=null) sql.AddValues(Study.RepReqImage,data.RepReqImage);
			if(data.RepReqInfo !=null) sql.AddValues(Study.RepReqInfo,data.RepReqInfo);
			if(data.RepRevision !=-1) sql.AddValues(Study.RepRevision,data.RepRevision);
			// RepLock is copied like any other field. An Update whose RepLock is not -1 therefore
			// sets the lock column directly, without the holder conditions that Lock and Unlock
			// apply.
			if(data.RepLock !=-1) sql.AddValues(Study.RepLock,data.RepLock);
			if(data.RepReturn !=-1) sql.AddValues(Study.RepReturn,data.RepReturn);
			if(data.RepConfirm !=-1) sql.AddValues(Study.RepConfirm,data.RepConfirm);
			if(data.RepStatus !=-1) sql.AddValues(Study.RepStatus,data.RepStatus);
			if(data.RepDateTime !=null) sql.AddValues(Study.RepDateTime,data.RepDateTime);
			if(data.RepDrName !=null) sql.AddValues(Study.RepDrName,data.RepDrName);
			if(data.RepDrList !=null) sql.AddValues(Study.RepDrList,data.RepDrList);
			if(data.RepImpressionText !=null) sql.AddValues(Study.RepImpressionText,data.RepImpressionText);
			if(data.RepImpressionHtml !=null) sql.AddValues(Study.RepImpressionHtml,data.RepImpressionHtml);
			if(data.RepDiagnosisText !=null) sql.AddValues(Study.RepDiagnosisText,data.RepDiagnosisText);
			if(data.RepDiagnosisHtml !=null) sql.AddValues(Study.RepDiagnosisHtml,data.RepDiagnosisHtml);
			if(data.RepStatus2 !=-1) sql.AddValues(Study.RepStatus2,data.RepStatus2);
			if(data.RepDateTime2 !=null) sql.AddValues(Study.RepDateTime2,data.RepDateTime2);
			if(data.RepDrName2 !=null) sql.AddValues(Study.RepDrName2,data.RepDrName2);
			if(data.RepDrList2 !=null) sql.AddValues(Study.RepDrList2,data.RepDrList2);
			if(data.RepImpressionText2 !=null) sql.AddValues(Study.RepImpressionText2,data.RepImpressionText2);
			if(data.RepImpressionHtml2 !=null) sql.AddValues(Study.RepImpressionHtml2,data.RepImpressionHtml2);
			if(data.RepDiagnosisText2 !=null) sql.AddValues(Study.RepDiagnosisText2,data.RepDiagnosisText2);
			if(data.RepDiagnosisHtml2 !=null) sql.AddValues(Study.RepDiagnosisHtml2,data.RepDiagnosisHtml2);
			if(data.RepOutput1 !=-1) sql.AddValues(Study.RepOutput1,data.RepOutput1);
			if(data.RepOutput2 !=-1) sql.AddValues(Study.RepOutput2,data.RepOutput2);
			if(data.Reserved1 !=null) sql.AddValues(Study.Reserved1,data.Reserved1);
			if(data.Reserved2 !=null) sql.AddValues(Study.Reserved2,data.Reserved2);
			if(data.Reserved3 !=null) sql.AddValues(Study.Reserved3,data.Reserved3);
			if(data.Reserved4 !=null) sql.AddValues(Study.Reserved4,data.Reserved4);
			if(data.Reserved5 !=null) sql.AddValues(Study.Reserved5,data.Reserved5);
			if(data.TumorCheck !=-1) sql.AddValues(Study.TumorCheck,data.TumorCheck);
			// KeyImagePath is also included whenever it is non-null, so an Update carrying a value
			// read earlier writes that value back to this row only.
			if(data.KeyImagePath !=null) sql.AddValues(Study.KeyImagePath,data.KeyImagePath);
			return 0;
		}

	}
}
