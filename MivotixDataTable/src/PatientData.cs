/*
 * Holds one Patient row as public fields named like the Patient descriptors, keeping the date
 * columns as strings and the row id, Status and InBed as numbers.
 */
using System;
using System.Data.SqlTypes;
using SqlClientEx;
using Mivotix.Data.Table;

namespace Mivotix.Data.Table
{
  [Serializable]
  public class PatientData
  {
    /// <summary>
    /// The numeric fields start at -1 and every string starts as null, so an unfilled field differs
    /// from a stored 0 or empty string.
    /// </summary>
    public long PatientRowId = -1;
    public int Status = -1;
    public string Server;
    public string Storage;
    public string PatientPath;
    public string AccessDate;
    public string InsertDate;
    public string UpdateDate;
    public string PatientName;
    public string PatientID;
    public string PatientBirthDate;
    public string PatientSex;
    public string PatientAge;
    public string PatientWeight;
    public string PatientComments;
    public string PatientKanji;
    public string PatientKana;
    public string PatientRoma;
    public int InBed = -1;
    public string InBedWard;
    public string Reserved1;
    public string Reserved2;
    public string Reserved3;
    public string Reserved4;
    public string Reserved5;
  }
}
