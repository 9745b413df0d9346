/*
 * Holds one Series row as public fields, one for each column in Series, and is marked Serializable
 * so .NET serialization can write and read instances. Numeric fields start at -1, so a fresh
 * instance shows -1 until filled, while string fields start null.
 */
using System;
using SqlClientEx;


namespace Mivotix.Data.Table
{
    [System.Serializable]
    public class SeriesData
    {
        public  long    SeriesRowId = -1;                       // 主キー
        public  long    StudyRowId = -1;                        // 詳細キー
        public  int     Status = -1;                            // ステータス
        public  string  Storage;                                // DICOM保管機種名
        public  string  SeriesPath;                             // シリーズ単位のパス
        public  int     NumberOfImage = -1;                     // シリーズに含まれる画像枚数
        /// <summary>
        /// These three dates are strings here although Series declares them DateTime, so converting
        /// between text and DateTime happens outside this class.
        /// </summary>
        public  string  AccessDate;                             // 最終読影日時
        public  string  InsertDate;                             // 登録日時
        public  string  UpdateDate;                             // 最終更新日時
        public  string  SeriesDate;                             // シリーズ単位の検査日
        public  string  SeriesTime;                             // シリーズ単位の検査時間
        public  string  AccessionNumber;                        // 検査受付番号
        public  string  Modality;                               // シリーズ単位のモダリティ情報
        public  string  SeriesDescription;                      // シリーズ説明
        public  string  BodyPartExamined;                       // 検査部位
        public  string  ProtocolName;                           // プロトコル名
        public  string  StudyInstanceUID;                       // 検査UID
        public  string  SeriesInstanceUID;                      // シリーズUID
        public  string  StudyID;                                // 検査ID
        public  string  SeriesNumber;                           // シリーズ番号
        public  string  SpecificCharacterSet;                   // 文字コードセット設定情報
        public  string  PatientPosition;                        // 患者ポジション設定情報
        public  string  ConversionType;                         // 自装置情報
    }
}
