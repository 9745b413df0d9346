/*
 * Holds one Groups row as public fields. The DateTime columns are carried as strings, and
 * GroupRowId starts at 0.
 */
namespace Mivotix.Data.Table
{
    public class GroupsData
    {
        public long	 GroupRowId = 0;
        public string GroupName;
        public string UserList;
        public string GroupRole;
        public int	 Status;
        public string AccessDate;
        public string InsertDate;
        public string UpdateDate;
    }
}
