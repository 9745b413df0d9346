/*
 * Describes the Users table as static metadata: its name and one SqlColumn per column. It has no
 * FindColumn lookup, unlike Series, so callers use these fields directly.
 */
using System.Data;
using SqlClientEx;

namespace Mivotix.Data.Table
{
    public class Users
    {
        public static string TableName = "Users";

        public static SqlColumn UserRowId = new SqlColumn("UserRowId", SqlDbType.BigInt, "");
        public static SqlColumn UserName = new SqlColumn("UserName", SqlDbType.VarChar, "");
        public static SqlColumn GroupList = new SqlColumn("GroupList", SqlDbType.VarChar, "");
        /// <summary>
        /// UserRole is one VarChar; UsersData treats it as a char array whose positions each hold a
        /// '1' or '0' permission flag.
        /// </summary>
        public static SqlColumn UserRole = new SqlColumn("UserRole", SqlDbType.VarChar, "");
        public static SqlColumn LoginID = new SqlColumn("LoginID", SqlDbType.VarChar, "");
        public static SqlColumn Password = new SqlColumn("Password", SqlDbType.VarChar, "");
        public static SqlColumn Status = new SqlColumn("Status", SqlDbType.Int, "");
        public static SqlColumn AccessDate = new SqlColumn("AccessDate", SqlDbType.DateTime, "");
        public static SqlColumn InsertDate = new SqlColumn("InsertDate", SqlDbType.DateTime, "");
        public static SqlColumn UpdateDate = new SqlColumn("UpdateDate", SqlDbType.DateTime, "");
        public static SqlColumn OccupationCode = new SqlColumn("OccupationCode", SqlDbType.VarChar, "");
        public static SqlColumn OccupationName = new SqlColumn("OccupationName", SqlDbType.VarChar, "");
    }
}
