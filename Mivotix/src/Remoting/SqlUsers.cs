using System;
using System.Collections.Generic;
using System.Text;
using Mivotix.Data.Table;
using SqlClientEx;

namespace Mivotix.Remoting
{
    /// <summary>
    /// SQL Users Class
    /// </summary>
    /// <remarks>
    /// Has queries to fetch information about users.
    /// </remarks>
    public class SqlUsers
    {
        /// <summary>
        /// A remote client to connect with the server
        /// </summary>
        RemoteClient client;

        /// <summary>
        /// The SqlConnectionEx object representing the connection to the database
        /// </summary>
        SqlConnectionEx conn;

        /// <summary>
        /// Constructor for the SqlUsers class that takes in a RemoteClient as the parameter
        /// </summary>
        /// <param name="client">Remote client used to intialize the client field</param>
        public SqlUsers(RemoteClient client)
        {
            // Only the remote path is used, because conn stays null and every query checks client
            // first.
            this.client = client;
            this.conn = null;
        }
        /// <summary>
        /// Constructor for the SqlUsers class that takes in SqlConnectionEx object as the parameter
        /// </summary>
        /// <param name="conn">SqlConnectionEx used to intialize the conn field</param>
        public SqlUsers(SqlConnectionEx conn)
        {
            // With client null, every query runs directly on this connection.
            this.client = null;
            this.conn = conn;
        }

        // UPDATE
        //
        // Return --
        //   >0: Count updated
        //
        /// <summary>
        /// Updates the row in the table identified by UserRowId using the non null information provided in UsersData object for the respective fields.
        /// </summary>
        /// <param name="data">The UsersData object with the information</param>
        /// <returns>The number of rows updated.</returns>
        public int Update(UsersData data)
        {
            String sqlstr = "";

            try
            {
                SqlBuilder sb = new SqlBuilder(Users.TableName);
                // Fields left null, and a Status of -1, are skipped, so the update changes only
                // the columns the caller set.
                sb.AddWhere("AND", Users.UserRowId, data.UserRowId);
                if (data.UserName != null) sb.AddValues(Users.UserName, data.UserName);
                // UserRole is held as a char array and stored as one string, e.g. {'A','B'} is
                // written as "AB"; unset '\0' flags are stored as '0' (not granted).
                if (data.UserRole != null) sb.AddValues(Users.UserRole, new string(data.UserRole).Replace('\0', '0'));
                if (data.GroupList != null) sb.AddValues(Users.GroupList, data.GroupList);
                if (data.LoginID != null) sb.AddValues(Users.LoginID, data.LoginID);
                if (data.Password != null) sb.AddValues(Users.Password, data.Password);
                // -1 is the "not set" marker for Status; a real status of -1 cannot be written.
                if (data.Status != -1) sb.AddValues(Users.Status, data.Status);
                if (data.OccupationCode != null) sb.AddValues(Users.OccupationCode, data.OccupationCode);
                if (data.OccupationName != null) sb.AddValues(Users.OccupationName, data.OccupationName);

                sqlstr = sb.GetUpdateSQL();
                int count = 0;
                if (client == null && conn != null)
                {
                    SqlCommandEx cmd = new SqlCommandEx(sqlstr, conn);
                    count = cmd.ExecuteNonQuery();
                }
                else
                    count = client.ExecuteNonQuery(sqlstr);
                return count;
            }
            catch (Exception ex)
            {
                // The SQL text is left out of the message, because it can hold the Password value
                // added above.
                throw new Exception(ex.ToString());
            }
        }

        // INSERT
        //
        // Return --
        //   0
        //
        /// <summary>
        /// Inserts a row in the table using the non null information provided in UsersData object for the respective fields
        /// and stores the new row id in its UserRowId.
        /// </summary>
        /// <param name="data">The UsersData object with the information</param>
        /// <returns>0.</returns>
        public int Insert(UsersData data)
        {
            String sqlstr = "";

            try
            {
                SqlBuilder sb = new SqlBuilder(Users.TableName);
                // The where clause on the current row id is added for an insert as well; the new
                // id replaces it below.
                sb.AddWhere("AND", Users.UserRowId, data.UserRowId);
                if (data.UserName != null) sb.AddValues(Users.UserName, data.UserName);
                if (data.GroupList != null) sb.AddValues(Users.GroupList, data.GroupList);
                if (data.UserRole != null) sb.AddValues(Users.UserRole, new string(data.UserRole).Replace('\0', '0'));
                if (data.LoginID != null) sb.AddValues(Users.LoginID, data.LoginID);
                if (data.Password != null) sb.AddValues(Users.Password, data.Password);
                if (data.Status != -1) sb.AddValues(Users.Status, data.Status);
                if (data.OccupationCode != null) sb.AddValues(Users.OccupationCode, data.OccupationCode);
                if (data.OccupationName != null) sb.AddValues(Users.OccupationName, data.OccupationName);

                sqlstr = sb.GetInsertSQL();

                if (client == null && conn != null)
                {
                    SqlCommandEx cmd = new SqlCommandEx(sqlstr, conn);
                    // The caller's UserRowId is replaced with the scalar the insert returns; the
                    // method's own return is always 0.
                    data.UserRowId = cmd.ExecuteScalarEx();
                }
                else
                    data.UserRowId = client.ExecuteScalarEx(sqlstr);

                // Always 0 whether or not a row was added; read data.UserRowId for the result.
                return 0;
            }
            catch (Exception ex)
            {
                // As in Update, the SQL text with the Password value is left out.
                throw new Exception(ex.ToString());
            }
        }

        // SELECT
        //
        // Return --
        //   null: Nothing selected
        //
        /// <summary>
        /// Selects the rows in the table matching the given values, it is used to fetch the user name, loginID etc of users.
        /// </summary>
        /// <param name="UserRowId">Row id of the desired user.</param>
        /// <param name="UserList">Desired comma separated user row id list.</param>
        /// <param name="UserName">Desired user name.</param>
        /// <param name="LoginID">Desired loginID.</param>
        /// <param name="limit">The number of rows that can be returned.</param>
        /// <returns>Array of UsersData objects that hold the information of the rows or null of none found.</returns>
        public UsersData[] Select(long UserRowId, string UserList, string UserName, string LoginID, int limit)
        {
            String sqlstr = "";

            try
            {
                SqlBuilder sb = new SqlBuilder(Users.TableName);
                sb.AddSelectAll();
                // 0 means "any row id"; a null LoginID, a null or empty UserName, or a null
                // UserList also add no filter.
                if (UserRowId != 0)
                    sb.AddWhere("AND", Users.UserRowId, UserRowId);
                if (LoginID != null)
                    sb.AddWhere("AND", Users.LoginID, LoginID);
                if (UserName != null && UserName != "")
                    sb.AddWhere("AND", Users.UserName, "%" + UserName + "%");
                if (UserList != null)
                {
                    // GroupList-style ids look like "#12,#34"; removing '#' gives "12,34" for the
                    // IN list.
                    string userlist = UserList.Replace("#", "");
                    // A list of only '#' characters and commas other than '#' still passes this
                    // check; an empty result adds no filter.
                    if (userlist != "")
                        sb.AddWhereIN("AND", Users.UserRowId, userlist);
                }
                sqlstr = sb.GetSelectSQL();

                SqlDataset ds = null;
                if (client == null && conn != null)
                {
                    SqlCommandEx cmd = new SqlCommandEx(sqlstr, conn);
                    ds = cmd.ExecuteReaderEx(limit);
                }
                else
                    ds = client.ExecuteReaderEx(sqlstr, limit);
                if (ds.Count == 0)
                    return null;

                UsersData[] datas = new UsersData[ds.Count];

                for (int i = 0; i < ds.Count; i++)
                {
                    datas[i] = new UsersData();
                    datas[i].UserRowId = ds.GetLong(Users.UserRowId, i);
                    datas[i].UserName = ds.GetString(Users.UserName, i);
                    datas[i].GroupList = ds.GetString(Users.GroupList, i);
                    // ToCharArray is called on the result directly, so a null UserRole from the
                    // dataset would throw here.
                    datas[i].UserRole = ds.GetString(Users.UserRole, i).ToCharArray();
                    datas[i].LoginID = ds.GetString(Users.LoginID, i);
                    datas[i].Password = ds.GetString(Users.Password, i);
                    datas[i].Status = ds.GetInt(Users.Status, i);
                    datas[i].AccessDate = ds.GetString(Users.AccessDate, i);
                    datas[i].InsertDate = ds.GetString(Users.InsertDate, i);
                    datas[i].UpdateDate = ds.GetString(Users.UpdateDate, i);
                    datas[i].OccupationCode = ds.GetString(Users.OccupationCode, i);
                    datas[i].OccupationName = ds.GetString(Users.OccupationName, i);
                }
                return datas;
            }
            catch (Exception ex)
            {
                throw new Exception(sqlstr + ex.ToString());
            }
        }

        // DELETE
        //
        // Return --
        //   >0: Count delete
        //
        /// <summary>
        /// Deletes the row in the table based on the UserRowId.
        /// </summary>
        /// <param name="UserRowId">The UserRowId of rows to be deleted.</param>
        /// <returns>0 if no rows affected by the query, else the number of rows affected.</returns>
        public int Delete(long UserRowId)
        {
            String sqlstr = "";

            try
            {
                SqlBuilder sb = new SqlBuilder(Users.TableName);
                sb.AddWhere("AND", Users.UserRowId, UserRowId);
                sqlstr = sb.GetDeleteSQL();
                int count = 0;
                if (client == null && conn != null)
                {
                    SqlCommandEx cmd = new SqlCommandEx(sqlstr, conn);
                    count = cmd.ExecuteNonQuery();
                }
                else
                    count = client.ExecuteNonQuery(sqlstr);
                return count;
            }
            catch (Exception ex)
            {
                throw new Exception(sqlstr + ex.ToString());
            }
        }

        /// <summary>
        /// Adds a group id to the GroupList of a user and updates the user's row in the database.
        /// </summary>
        /// <param name="UserRowId">Row ID in the table with the target user.</param>
        /// <param name="GroupRowId">The Id of the group to be added.</param>
        /// <returns>UsersData object with the target row's information or null if none found.</returns>
        public UsersData AddGroup(long UserRowId, long GroupRowId)
        {
            // Limit 0 is passed through as is; only exactly one matching row is edited, any other
            // count returns null.
            UsersData[] subAry = Select(UserRowId, null, null, null, 0);
            if (subAry == null || subAry.Length != 1)
                return null;
            // Entries are "#<id>" joined by commas, e.g. "#3" plus group 7 gives "#3,#7"; there is
            // no check for an id already in the list.
            if (subAry[0].GroupList != "") subAry[0].GroupList += ",";
            subAry[0].GroupList += ("#" + GroupRowId.ToString());
            // Update writes back every non-null field read by Select, including Password, not only
            // GroupList.
            Update(subAry[0]);

            // The update count is ignored; the returned object shows the new list even if no row
            // was changed.
            return subAry[0];
        }

        /// <summary>
        /// Updates a row in the database by removing a specific group id from the UsersData object with the user information.
        /// </summary>
        /// <param name="UserRowId">Row ID in the table with the target user.</param>
        /// <param name="GroupRowId">The Id of the group to be removed.</param>
        /// <returns>UsersData object with the target row's information or null if none found.</returns>
        public UsersData DelGroup(long UserRowId, long GroupRowId)
        {
            UsersData[] subAry = Select(UserRowId, null, null, null, 0);
            if (subAry == null || subAry.Length != 1)
                return null;
            // A null GroupList would throw here, unlike AddGroup which would append to it.
            List<string> groups = new List<string>(subAry[0].GroupList.Split(','));
            // Removes every copy of the entry; only an exact "#<id>" match counts, so "#7" does
            // not match "#70".
            groups.RemoveAll(group => group == "#" + GroupRowId.ToString());
            // Empty entries from splitting, such as those from a leading comma, are kept and
            // joined back.
            subAry[0].GroupList = string.Join(",", groups);
            Update(subAry[0]);
            return subAry[0];
        }

    } // class SqlUsers

} // namespace Mivotix.Remoting
