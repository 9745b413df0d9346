/*
 * Describes the Groups table as static metadata: its name and one SqlColumn per column, each built
 * from the column name, its SqlDbType and an empty third argument. The fields are public static
 * and not readonly, so reassigning one changes it for every caller.
 */
using System.Data;
using SqlClientEx;

namespace Mivotix.Data.Table
{
    public class Groups
    {
        /*****************/
        /*テーブル名部品 */
        /*****************/
        public static string TableName = "Groups";

        /******************/
        /*Column名オブジェクト */
        /******************/
        public static SqlColumn GroupRowId = new SqlColumn("GroupRowId",SqlDbType.BigInt,"");
        /// <summary>
        /// UserList is a single VarChar, so a group's members are held as one text value in the
        /// row.
        /// </summary>
        public static SqlColumn GroupName = new SqlColumn("GroupName",SqlDbType.VarChar,"");
        public static SqlColumn UserList = new SqlColumn("UserList",SqlDbType.VarChar,"");
        public static SqlColumn GroupRole = new SqlColumn("GroupRole",SqlDbType.VarChar,"");
        public static SqlColumn Status = new SqlColumn("Status",SqlDbType.Int,"");
        public static SqlColumn AccessDate = new SqlColumn("AccessDate",SqlDbType.DateTime,"");
        public static SqlColumn InsertDate = new SqlColumn("InsertDate",SqlDbType.DateTime,"");
        public static SqlColumn UpdateDate = new SqlColumn("UpdateDate",SqlDbType.DateTime,"");
    }
}
