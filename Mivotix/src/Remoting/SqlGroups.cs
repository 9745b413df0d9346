/*
 * Builds SQL for the groups table with SqlBuilder and runs it either on a direct SqlConnectionEx
 * or through a RemoteClient, depending on which constructor was used. Update, Insert, Select and
 * Delete each build one statement and run it on that path. AddUser and DelUser read one group with
 * Select, edit its UserList text of entries such as "#3,#7", and write it back with Update. The
 * four basic methods rethrow any failure as a new Exception whose message begins with the SQL
 * built so far.
 */
namespace Mivotix.Remoting
{
	using Mivotix.Data.Table;
	using System;
	using System.Text;
	using SqlClientEx;

	// ユーザグループ情報アクセスクラス

	public class SqlGroups {
		//============================================================
		// コンストラクタ　RemoteClient経由でSQLにアクセス
		//============================================================
		private RemoteClient client;
		/// <summary>
		/// The methods use conn only when client is null and conn is not; otherwise they call
		/// client. With both null the call fails and is rethrown with the SQL text.
		/// </summary>
		private SqlConnectionEx conn;
		public SqlGroups(RemoteClient client){
			this.client = client;
			conn = null;
		}

		public SqlGroups(SqlConnectionEx conn)
		{
			this.client = null;
			this.conn   = conn;
		}

		//============================================================
		// 更新
		//============================================================
		public int Update(GroupsData data)
		{
			string sql="";
			try{
				SqlBuilder b = new SqlBuilder(Groups.TableName);
				// WHERE
				b.AddWhere("AND" ,Groups.GroupRowId  , data.GroupRowId);

				// VALUES
				if(data.GroupName   != null){
					// Only non-null fields become values, so a null field is left out of the
					// statement, and Update never sets Status.
					b.AddValues(Groups.GroupName  , data.GroupName);
				}
				if(data.GroupRole   != null){
					b.AddValues(Groups.GroupRole  , data.GroupRole);
				}
				if(data.UserList   != null){
					b.AddValues(Groups.UserList  , data.UserList);
				}
				// SQL作成
				sql = b.GetUpdateSQL();

				int rs = 0;
				if(this.client == null && this.conn != null){
					SqlCommandEx c = new SqlCommandEx(sql, this.conn);
					rs = c.ExecuteNonQuery();

				}else{
					rs = this.client.ExecuteNonQuery(sql);
				}
				return rs;
			}
			catch(Exception ex){
				// The original exception is folded into the message text, not passed as
				// InnerException. The SQL prefix is empty if building the statement failed.
				throw new Exception(sql + ex.ToString());
			}
		}

		//============================================================
		// 新規登録
		//============================================================
		public int Insert(GroupsData data)
		{
			string sql="";
			try{
				SqlBuilder b = new SqlBuilder(Groups.TableName);
				// WHERE
				b.AddWhere("AND" ,Groups.GroupRowId  , data.GroupRowId);

				// VALUES
				if(data.GroupName   != null){
					b.AddValues(Groups.GroupName  , data.GroupName);
				}
				if(data.GroupRole   != null){
					b.AddValues(Groups.GroupRole  , data.GroupRole);
				}
				if(data.UserList   != null){
					b.AddValues(Groups.UserList  , data.UserList);
				}
				// A status of 0 is left out of the insert.
				if(data.Status   != 0){
					b.AddValues(Groups.Status  , data.Status);
				}

				// SQL作成
				sql = b.GetInsertSQL();

				if(this.client == null && this.conn != null){
					SqlCommandEx c = new SqlCommandEx(sql, this.conn);
					// The scalar result is stored into data.GroupRowId, so the caller reads it
					// from the object; the method itself returns 0 on success.
					data.GroupRowId = c.ExecuteScalarEx();

				}else{
					data.GroupRowId = this.client.ExecuteScalarEx(sql);
				}
				return 0;
			}
			catch(Exception ex){
				throw new Exception(sql + ex.ToString());
			}
		}


		//============================================================
		// 一覧取得
		//============================================================
		public GroupsData[] Select(long GroupRowId ,string GroupList, string GroupName, int limit)
		{
			string sql="";
			try{
				SqlBuilder b = new SqlBuilder(Groups.TableName);
				b.AddSelectAll();
				// WHERE
				if(GroupRowId != 0){
					b.AddWhere("AND" ,Groups.GroupRowId  , GroupRowId);
				}
				if(GroupName != null){
					b.AddWhere("AND" ,Groups.GroupName   ,"%"+GroupName+"%");
				}
				if(GroupList != null){
					// Entries carry a # prefix, so stripping it turns "#3,#7" into "3,7" for the
					// IN filter. A list that is empty after stripping adds no filter.
					string s = GroupList.Replace("#" ,"");
					if(s != ""){
						b.AddWhereIN("AND" ,Groups.GroupRowId ,s);
					}
				}
				// SQL作成
				sql = b.GetSelectSQL();

				SqlDataset rs = null;
				if(this.client == null && this.conn != null){
					SqlCommandEx c = new SqlCommandEx(sql, this.conn);
					rs = c.ExecuteReaderEx(limit);

				}else{
					rs = this.client.ExecuteReaderEx(sql ,limit);
				}
				// データセットに詰める
				if(rs.Count == 0) return null;
				// Reached only with at least one row, since an empty result returns null, not an
				// empty array.
				GroupsData[] data = new GroupsData[rs.Count];

				for(int i=0; i < rs.Count; i++){
					data[i] = new GroupsData();
					data[i].GroupRowId   = rs.GetLong(Groups.GroupRowId   ,i);
					data[i].GroupName    = rs.GetString(Groups.GroupName  ,i);
					data[i].UserList     = rs.GetString(Groups.UserList   ,i);
					data[i].GroupRole    = rs.GetString(Groups.GroupRole  ,i);
					data[i].Status       = rs.GetInt(   Groups.Status     ,i);
					data[i].AccessDate   = rs.GetString(Groups.AccessDate ,i);
					data[i].InsertDate   = rs.GetString(Groups.InsertDate ,i);
					data[i].UpdateDate   = rs.GetString(Groups.UpdateDate ,i);
				}
				return data;
			}
			catch(Exception ex){
				throw new Exception(sql + ex.ToString());
			}
		}



		//============================================================
		// 条件指定で削除
		//============================================================
		public int Delete(long GroupRowId)
		{
			string sql="";
			try{

				SqlBuilder b = new SqlBuilder(Groups.TableName);
				// WHERE
				b.AddWhere("AND" ,Groups.GroupRowId  , GroupRowId);
				// SQL作成
				sql = b.GetDeleteSQL();

				int rs = 0;
				if(this.client == null && this.conn != null){
					SqlCommandEx c = new SqlCommandEx(sql, this.conn);
					rs = c.ExecuteNonQuery();

				}else{
					rs = this.client.ExecuteNonQuery(sql);
				}
				return rs;
			}
			catch(Exception ex){
				throw new Exception(sql + ex.ToString());
			}
		}



		//============================================================
		// 指定ユーザーを追加する
		//============================================================
		public GroupsData AddUser(long GroupRowId, long UserRowId)
		{
			// The group must come back as exactly one row; otherwise null is returned and nothing
			// is written.
			GroupsData[] r = Select(GroupRowId ,null ,null ,0);
			if(r== null || r.Length != 1)return null;
			// A comma is added only when the list isn't empty: adding user 7 to "" gives "#7", and
			// to "#3" gives "#3,#7". An id already present is added again.
			if(r[0].UserList != ""){
				r[0].UserList += ",";
			}
			r[0].UserList   += "#" + UserRowId.ToString();
			// Update's row count isn't checked, and the edited object is returned either way.
			Update(r[0]);
			return r[0];
		}

		//============================================================
		// 指定ユーザーを削除する
		//============================================================
		public GroupsData DelUser(long GroupRowId, long UserRowId)
		{
			GroupsData[] r = Select(GroupRowId ,null ,null ,0);
			if(r== null || r.Length != 1)return null;
			// Entries are compared whole, so removing user 7 from "#3,#7,,#70" gives "#3,#70".
			// Empty entries are dropped, and every copy of the target is removed.
			string target = "#" + UserRowId.ToString();
			System.Collections.ArrayList list = new System.Collections.ArrayList();
			foreach(string s in r[0].UserList.Split(',')){
				if(s != "" && s != target) list.Add(s);
			}
			r[0].UserList = String.Join(",", (string[])list.ToArray(typeof(string)));

			Update(r[0]);
			return r[0];
		}
	}
}
