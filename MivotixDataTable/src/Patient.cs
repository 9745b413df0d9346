/*
 * Describes the Patient table as its name plus one static SqlColumn per column, each pairing a
 * column name with its SqlDbType. FindColumn lets callers look a column up by name at run time by
 * reflecting over those same static fields.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using SqlClientEx;
using System.Reflection;

namespace Mivotix.Data.Table
{
  public class Patient
  {
    public static string TableName = "Patient";
    public static SqlColumn PatientRowId = new SqlColumn("PatientRowId", SqlDbType.BigInt, "");
    public static SqlColumn Status = new SqlColumn("Status", SqlDbType.Int, "");
    public static SqlColumn Server = new SqlColumn("Server", SqlDbType.VarChar , "");
    public static SqlColumn Storage = new SqlColumn("Storage", SqlDbType.VarChar , "");
    public static SqlColumn PatientPath = new SqlColumn("PatientPath", SqlDbType.VarChar , "");
    public static SqlColumn AccessDate = new SqlColumn("AccessDate", SqlDbType.DateTime, "");
    public static SqlColumn InsertDate = new SqlColumn("InsertDate", SqlDbType.DateTime, "");
    public static SqlColumn UpdateDate = new SqlColumn("UpdateDate", SqlDbType.DateTime, "");
    public static SqlColumn PatientName = new SqlColumn("PatientName", SqlDbType.VarChar, "");
    public static SqlColumn PatientID = new SqlColumn("PatientID", SqlDbType.VarChar, "");
    public static SqlColumn PatientBirthDate = new SqlColumn("PatientBirthDate", SqlDbType.VarChar, "");
    public static SqlColumn PatientSex = new SqlColumn("PatientSex", SqlDbType.VarChar, "");
    public static SqlColumn PatientAge = new SqlColumn("PatientAge", SqlDbType.VarChar, "");
    public static SqlColumn PatientWeight = new SqlColumn("PatientWeight", SqlDbType.VarChar, "");
    public static SqlColumn PatientComments = new SqlColumn("PatientComments", SqlDbType.VarChar, "");
    public static SqlColumn PatientKanji = new SqlColumn("PatientKanji", SqlDbType.VarChar, "");
    public static SqlColumn PatientKana = new SqlColumn("PatientKana", SqlDbType.VarChar, "");
    public static SqlColumn PatientRoma = new SqlColumn("PatientRoma", SqlDbType.VarChar, "");
    public static SqlColumn InBed = new SqlColumn("InBed", SqlDbType.Int, "");
    public static SqlColumn InBedWard = new SqlColumn("InBedWard", SqlDbType.VarChar, "");
    public static SqlColumn Reserved1 = new SqlColumn("Reserved1", SqlDbType.VarChar, "");
    public static SqlColumn Reserved2 = new SqlColumn("Reserved2", SqlDbType.VarChar, "");
    public static SqlColumn Reserved3 = new SqlColumn("Reserved3", SqlDbType.VarChar, "");
    public static SqlColumn Reserved4 = new SqlColumn("Reserved4", SqlDbType.VarChar, "");
    public static SqlColumn Reserved5 = new SqlColumn("Reserved5", SqlDbType.VarChar, "");
    /// <summary>
    /// Compares name with the names of the public static fields of type SqlColumn, exactly and
    /// case-sensitively; TableName is a string, so it is never returned. For example,
    /// FindColumn("PatientID") returns the PatientID descriptor itself, while "patientid" or a null
    /// name matches nothing.
    /// </summary>
    public static SqlColumn FindColumn(string name) {
      // Field names are unique, so the order in which GetFields returns them does not change the
      // result.
      FieldInfo[] fields = typeof(Patient).GetFields(BindingFlags.Static | BindingFlags.Public);
      foreach (FieldInfo field in fields) {
        if (field.Name.Equals(name) && field.FieldType == typeof(SqlColumn)) {
          // The fields are static, so GetValue takes null as the instance.
          return (SqlColumn)field.GetValue(null);
        }
      }
      // A miss yields a fresh SqlColumn with an empty name and BigInt type instead of null, so a
      // caller can tell a miss only by that empty name.
      return new SqlColumn("", SqlDbType.BigInt , "");
    }
  }
}
