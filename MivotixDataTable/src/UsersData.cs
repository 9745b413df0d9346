/*
 * Models one Users row and decodes its role string into permissions. UsersData keeps the role as a
 * 128-char array in which each position holding '1' grants one permission. Private constants fix
 * which position means what, and each Is… property reads or writes a single position.
 * GetUserRoleItems turns the 19 named positions into UserRoleItem objects for showing and editing,
 * and SetUserRoleItems writes the edited checks back by each item's offset. No constant names
 * positions 1 to 9 or 28 onward, so only direct array access touches them.
 */
using System.Collections;
using SqlClientEx;

namespace Mivotix.Data.Table
{
    /// <summary>
    /// One permission flag as a display row: its position in UserRole, a label, and whether it is
    /// granted. ToString returns the label, so anything that prints the object shows the name.
    /// </summary>
    public class UserRoleItem
    {
        public int     offset = 0;
        public string  name = "";
        public bool    check = false;
        public UserRoleItem(int offset, string name, char data)
        {
            // Only the character '1' counts as granted. '0', the '\0' of an unfilled array, or any
            // other character gives false.
            this.check  = data == '1'? true: false;
            this.offset = offset;
            this.name   = name;
        }
        public override string ToString()
        {
            return this.name;
        }
    }

    public class UsersData
    {
        /// <summary>
        /// Offsets into UserRole. Each must stay below 128 and must not repeat, since
        /// GetUserRoleItems, SetUserRoleItems and the properties index the array with them
        /// directly.
        /// </summary>
        private const int  _Admin               =  0;
        private const int  _ReportRead          = 10;
        private const int  _ReportWrite1        = 11;
        private const int  _ReportWrite2        = 12;
        private const int  _ReportWrite3        = 13;
        private const int  _ReportCommit        = 14;
        private const int  _ReportPrint         = 15;
        private const int  _ReportUnlock        = 16;
        private const int  _ReportPriority      = 17;
        private const int  _ReportSystem        = 18;
        private const int  _ReportGroup         = 19;
        private const int  _ExportCD            = 20;
        private const int  _SaveAs              = 21;
        private const int  _Config              = 22;
        private const int  _Import              = 23;
        private const int  _Convert             = 24;
        private const int  _Copy                = 25; // クリップボードコピー
        private const int  _SaveToServer        = 26; // 画像のサーバー保存
        private const int  _DicomPrint          = 27;  // DICOM印刷

        /// <summary>
        /// Defaults give a blank user: row id 0, empty strings and Status -1.
        /// </summary>
        public  long    UserRowId       = 0;
        public  string  UserName        = "";
        public  string  GroupList       = "";
        /// <summary>
        /// Starts as 128 '\0' characters, which every getter reads as not granted. Assigning an
        /// array shorter than 28 makes GetUserRoleItems and the higher-offset properties such as
        /// IsDicomPrint throw IndexOutOfRangeException.
        /// </summary>
        public  char[]  UserRole        = new char[128];
        public  string  LoginID         = "";
        public  string  Password        = "";
        public  int     Status          = -1;
        public  string  AccessDate      = "";
        public  string  InsertDate      = "";
        public  string  UpdateDate      = "";
        public  string  OccupationCode      = "";
        public  string  OccupationName      = "";

        /// <summary>
        /// Builds the items in a fixed order, Admin first and DicomPrint last, each reading its
        /// flag from UserRole at its offset. For example, a role starting "1000000000110" gives
        /// Admin, ReportRead and ReportWrite1 checked and ReportWrite2 unchecked.
        /// </summary>
        public UserRoleItem[] GetUserRoleItems()
        {
            // ArrayList holds untyped objects; ToArray(typeof(UserRoleItem)) at the end turns them
            // into the typed array the caller receives.
            ArrayList    items = new ArrayList();
            items.Add(new UserRoleItem( _Admin           , "管理者権限"               , UserRole[ _Admin          ] ) );
            items.Add(new UserRoleItem( _ReportRead      , "参照権限"                 , UserRole[ _ReportRead     ] ) );
            items.Add(new UserRoleItem( _ReportWrite1    , "一次権限"                 , UserRole[ _ReportWrite1   ] ) );
            items.Add(new UserRoleItem( _ReportWrite2    , "二次権限"                 , UserRole[ _ReportWrite2   ] ) );
            items.Add(new UserRoleItem( _ReportWrite3    , "三次権限"                 , UserRole[ _ReportWrite3   ] ) );
            items.Add(new UserRoleItem( _ReportCommit    , "確定権限"                 , UserRole[ _ReportCommit   ] ) );
            items.Add(new UserRoleItem( _ReportPrint     , "印刷権限"                 , UserRole[ _ReportPrint    ] ) );
            items.Add(new UserRoleItem( _ReportUnlock    , "読影中解除権限"           , UserRole[ _ReportUnlock   ] ) );
            items.Add(new UserRoleItem( _ReportPriority  , "優先順位変更権限"         , UserRole[ _ReportPriority ] ) );
            items.Add(new UserRoleItem( _ReportSystem    , "システム設定変更権限"     , UserRole[ _ReportSystem   ] ) );
            items.Add(new UserRoleItem( _ReportGroup     , "グループ設定変更権限"     , UserRole[ _ReportGroup    ] ) );
            items.Add(new UserRoleItem( _ExportCD        , "CD出力権限"               , UserRole[ _ExportCD       ] ) );
            items.Add(new UserRoleItem( _SaveAs          , "画像持出権限"             , UserRole[ _SaveAs         ] ) );
            items.Add(new UserRoleItem( _Config          , "設定権限"                 , UserRole[ _Config         ] ) );
            items.Add(new UserRoleItem( _Import          , "CD/DVD取込権限"           , UserRole[ _Import         ] ) );
            items.Add(new UserRoleItem( _Convert         , "DICOM変換権限"            , UserRole[ _Convert        ] ) );
            items.Add(new UserRoleItem( _Copy            , "クリップボードコピー権限"  , UserRole[ _Copy           ] ) );
            items.Add(new UserRoleItem( _SaveToServer    , "画像のサーバー保存権限"    , UserRole[ _SaveToServer   ] ) );
            items.Add(new UserRoleItem( _DicomPrint      , "DICOM印刷権限"            , UserRole[ _DicomPrint     ] ) );
            return (UserRoleItem[])items.ToArray( typeof(UserRoleItem) );
        }

        /// <summary>
        /// Writes back only the positions named by the given items and leaves every other position
        /// unchanged, so a partial array updates just those flags. A null array or null element
        /// throws NullReferenceException, and an offset outside 0 to 127 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void SetUserRoleItems(UserRoleItem[] items)
        {
            for(int i=0; i<items.Length; i++)
            {
                // An unchecked item writes '0', so unchecking clears a flag; the item's name plays
                // no part.
                this.UserRole[items[i].offset] = items[i].check? '1': '0';
            }
        }
        /// <summary>
        /// Read-only: true when Admin, ReportWrite1, ReportWrite2 or ReportCommit is granted.
        /// ReportWrite3 is not consulted, so a user whose only write flag is ReportWrite3 gets
        /// false.
        /// </summary>
        public bool IsReportAnyWrite
        {
            get 
            {
                if(this.IsAdmin      == false &&
                   this.IsReportWrite1 == false &&
                   this.IsReportWrite2 == false &&
                   this.IsReportCommit == false)
                   return false; 
                return true;
            }
        }

        /// <summary>
        /// Every flag property follows this pattern: the getter is true only when its position
        /// holds '1', and the setter writes '1' or '0', replacing whatever character was there.
        /// </summary>
        public bool IsDicomPrint
        {
            get 
            {
                if(this.UserRole[_DicomPrint] != '1') return false;
                return true;
            }
            set 
            {
                this.UserRole[_DicomPrint] = (value == true)? '1': '0';
            }
        }

        /// <summary>
        /// Admin is read only from position 0, and no other getter checks it. An admin whose
        /// position 10 holds '0' therefore still gets IsReportRead false.
        /// </summary>
        public bool  IsAdmin
        {
            get 
            {
                if(this.UserRole[_Admin] != '1') return false; return true; 
            }
            set
            {
                this.UserRole[_Admin] = (value == true)? '1': '0';
            }
        }

        public bool IsReportRead
        {
            get 
            {
                if(this.UserRole[_ReportRead] != '1') return false;
                return true;
            }
            set 
            {
                this.UserRole[_ReportRead] = (value == true)? '1': '0';
            }
        }

        public bool IsReportWrite1
        {
            get 
            {
                if(this.UserRole[_ReportWrite1] != '1') return false;
                return true;
            }
            set 
            {
                this.UserRole[_ReportWrite1] = (value == true)? '1': '0';
            }
        }

        public bool IsReportWrite2
        {
            get 
            {
                if(this.UserRole[_ReportWrite2] != '1') return false;
                return true;
            }
            set 
            {
                this.UserRole[_ReportWrite2] = (value == true)? '1': '0';
            }
        }

        public bool IsReportWrite3
        {
            get 
            {
                if(this.UserRole[_ReportWrite3] != '1') return false;
                return true;
            }
            set 
            {
                this.UserRole[_ReportWrite3] = (value == true)? '1': '0';
            }
        }

        public bool IsReportCommit
        {
            get 
            {
                if(this.UserRole[_ReportCommit] != '1') return false;
                return true;
            }
            set 
            {
                this.UserRole[_ReportCommit] = (value == true)? '1': '0';
            }
        }

        public bool IsReportPrint
        {
            get 
            {
                if(this.UserRole[_ReportPrint] != '1') return false;
                return true;
            }
            set 
            {
                this.UserRole[_ReportPrint] = (value == true)? '1': '0';
            }
        }

        public bool IsReportUnlock
        {
            get 
            {
                if(this.UserRole[_ReportUnlock] != '1') return false;
                return true;
            }
            set 
            {
                this.UserRole[_ReportUnlock] = (value == true)? '1': '0';
            }
        }

        public bool IsReportPriority
        {
            get 
            {
                if(this.UserRole[_ReportPriority] != '1') return false;
                return true;
            }
            set 
            {
                this.UserRole[_ReportPriority] = (value == true)? '1': '0';
            }
        }

        public bool IsReportSystem
        {
            get 
            {
                if(this.UserRole[_ReportSystem] != '1') return false;
                return true;
            }
            set 
            {
                this.UserRole[_ReportSystem] = (value == true)? '1': '0';
            }
        }

        public bool IsReportGroup
        {
            get 
            {
                if(this.UserRole[_ReportGroup] != '1') return false;
                return true;
            }
            set 
            {
                this.UserRole[_ReportGroup] = (value == true)? '1': '0';
            }
        }

        /// <summary>
        /// Position 20; setting it is also visible through GetUserRoleItems, which reads the same
        /// array.
        /// </summary>
        public  bool  IsExportCD
        {
            get 
            {
                if(this.UserRole[_ExportCD] != '1') return false;
                return true;
            }
            set 
            {
                this.UserRole[_ExportCD] = (value == true)? '1': '0';
            }
        }

        /// <summary>
        /// Position 25, declared here out of offset order. Placement among the properties has no
        /// effect, since each one reaches its flag by its constant.
        /// </summary>
        public  bool  IsCopy
        {
            get
            {
                if(this.UserRole[_Copy] != '1') return false;
                return true;
            }
            set
            {
                this.UserRole[_Copy] = (value == true)? '1': '0';
            }
        }
        public  bool  IsSaveAs
        {
            get 
            {
                if(this.UserRole[_SaveAs] != '1') return false;
                return true;
            }
            set 
            {
                this.UserRole[_SaveAs] = (value == true)? '1': '0';
            }
        }

        public  bool  IsConfig
        {
            get 
            {
                if(this.UserRole[_Config] != '1') return false;
                return true;
            }
            set 
            {
                this.UserRole[_Config] = (value == true)? '1': '0';
            }
        }

        public  bool  IsImport
        {
            get 
            {
                if(this.UserRole[_Import] != '1') return false;
                return true;
            }
            set 
            {
                this.UserRole[_Import] = (value == true)? '1': '0';
            }
        }

        public  bool  IsConvert
        {
            get 
            {
                if(this.UserRole[_Convert] != '1') return false;
                return true;
            }
            set 
            {
                this.UserRole[_Convert] = (value == true)? '1': '0';
            }
        }

        /// <summary>
        /// Position 26. Like every setter, it changes only the in-memory array; the Users.UserRole
        /// column value is not touched here.
        /// </summary>
        public  bool  IsSaveToServer
        {
            get
            {
                if(this.UserRole[_SaveToServer] != '1') return false;
                return true;
            }
            set
            {
                this.UserRole[_SaveToServer] = (value == true)? '1': '0';
            }
        }
    }
}
