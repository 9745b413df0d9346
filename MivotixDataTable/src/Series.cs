/*
 * Describes the Series table as static metadata and resolves a column name given as text to its
 * SqlColumn. FindColumn scans this class's own public static fields by reflection, so adding a
 * SqlColumn field whose name matches the text callers pass is enough to make it findable. The
 * lookup goes by the C# field name, which here always equals the column-name string passed to the
 * constructor. An unknown name never yields null: it gives a placeholder column instead.
 */
using System.Data;
using System.Reflection;
using SqlClientEx;

namespace Mivotix.Data.Table
{
    public class Series
    {
        /*************************/
        /*ColumnをテキストからSqlColumnオブジェクトを解決する */
        /*************************/
        public static SqlColumn FindColumn(string name)
        {
            // Reflection lists every public static field; only the SqlColumn ones are columns, so
            // "TableName" gives the fallback below.
            FieldInfo[]  fields = typeof(Series).GetFields(BindingFlags.Static | BindingFlags.Public);
            foreach(FieldInfo field in fields)
            {
                // string.Equals is ordinal and case-sensitive, so "seriesrowid" does not match
                // SeriesRowId and falls through to the placeholder.
                if(field.Name.Equals(name) && field.FieldType == typeof(SqlColumn))
                {
                    // GetValue(null) is how reflection reads a static field, which has no
                    // instance.
                    return (SqlColumn)field.GetValue(null);
                }
            }
            // Each miss builds a new column with an empty name and BigInt type, so a caller must
            // check the name, not null, to detect a miss; e.g. FindColumn("Foo") returns such a
            // column.
            return new SqlColumn( "" ,  SqlDbType.BigInt  ,  "" );
        }

        /*****************/
        /*テーブル名部品 */
        /*****************/
        public static string TableName = "Series";

        /******************/
        /*Column名オブジェクト */
        /******************/
        public static SqlColumn SeriesRowId = new SqlColumn("SeriesRowId",SqlDbType.BigInt,"");
        public static SqlColumn StudyRowId = new SqlColumn("StudyRowId",SqlDbType.BigInt,"");
        public static SqlColumn Status = new SqlColumn("Status",SqlDbType.Int,"");
        public static SqlColumn Storage = new SqlColumn("Storage",SqlDbType.VarChar,"");
        public static SqlColumn SeriesPath = new SqlColumn("SeriesPath",SqlDbType.VarChar,"");
        public static SqlColumn NumberOfImage = new SqlColumn("NumberOfImage",SqlDbType.Int,"");
        public static SqlColumn AccessDate = new SqlColumn("AccessDate",SqlDbType.DateTime,"");
        public static SqlColumn InsertDate = new SqlColumn("InsertDate",SqlDbType.DateTime,"");
        public static SqlColumn UpdateDate = new SqlColumn("UpdateDate",SqlDbType.DateTime,"");
        /// <summary>
        /// SeriesDate and SeriesTime are VarChar, unlike the DateTime audit columns above, so the
        /// database compares and sorts them as text.
        /// </summary>
        public static SqlColumn SeriesDate = new SqlColumn("SeriesDate",SqlDbType.VarChar,"");
        public static SqlColumn SeriesTime = new SqlColumn("SeriesTime",SqlDbType.VarChar,"");
        public static SqlColumn AccessionNumber = new SqlColumn("AccessionNumber",SqlDbType.VarChar,"");
        public static SqlColumn Modality = new SqlColumn("Modality",SqlDbType.VarChar,"");
        public static SqlColumn SeriesDescription = new SqlColumn("SeriesDescription",SqlDbType.VarChar,"");
        public static SqlColumn BodyPartExamined = new SqlColumn("BodyPartExamined",SqlDbType.VarChar,"");
        public static SqlColumn ProtocolName = new SqlColumn("ProtocolName",SqlDbType.VarChar,"");
        public static SqlColumn StudyInstanceUID = new SqlColumn("StudyInstanceUID",SqlDbType.VarChar,"");
        public static SqlColumn SeriesInstanceUID = new SqlColumn("SeriesInstanceUID",SqlDbType.VarChar,"");
        public static SqlColumn StudyID = new SqlColumn("StudyID",SqlDbType.VarChar,"");
        public static SqlColumn SeriesNumber = new SqlColumn("SeriesNumber",SqlDbType.VarChar,"");
        public static SqlColumn SpecificCharacterSet = new SqlColumn("SpecificCharacterSet",SqlDbType.VarChar,"");
        public static SqlColumn PatientPosition = new SqlColumn("PatientPosition",SqlDbType.VarChar,"");
        public static SqlColumn ConversionType = new SqlColumn("ConversionType",SqlDbType.VarChar,"");
    }
}
