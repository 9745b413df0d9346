/*
 * Orders DcmDataSeries objects for an IComparer-based sort, using either SeriesRowId or the
 * numeric Series Number as chosen by SortKey. It also has a separate case-insensitive keyword
 * check on a text value.
 */
namespace Mivotix.Dicom.View {
	using System;
	using System.Collections;
	using Mivotix.Dicom;
	using Mivotix.Dicom.Data;
	using Mivotix.Dicom.Dict;
	using Mivotix.Dicom.Data.Decode;
	using Mivotix.Dicom.Util;

/**
 * DcmImageSeriesのソートを行うコンペア
 * */
public class DcmSeriesSort : IComparer {
    public uint SortKey = (uint)DcmTag.SeriesNumber;
    public DcmSeriesSort()
    {
    }
    /// <summary>
    /// Returns 1 when the upper-cased text contains any of the listed keywords and 0 otherwise;
    /// null or empty text gives 0.
    /// </summary>
    public int IsScout(string str)
    {
        if (str == null || str == "") return 0;
        string str1 = str.ToUpper();

        if (str1.IndexOf("LOC") != -1) return 1;
        if (str1.IndexOf("SURVEY") != -1) return 1;
        if (str1.IndexOf("SURVAY") != -1) return 1;
        if (str1.IndexOf("SCOUT") != -1) return 1;
        if (str1.IndexOf("SURVIEW") != -1) return 1;
        return 0;
    }
	/**
	 * DcmImageSeriesをソート
	 * SortKeyが0の場合はSeriesRowId順
	 * SortKeyがSeries Number(0020,0011)の場合はSeries Number順
	 * @param object x         DcmImageSeries
	 * @param object y         DcmImageSeries
     * @return 比較結果
	 * */
    public int Compare(object x, object y)
    {
        // A failed cast or a null or non-numeric Series Number ends here and makes the pair
        // compare as equal.
        try
        {
            DcmDataSeries s1 = (DcmDataSeries)x;
            DcmDataSeries s2 = (DcmDataSeries)y;
            if(this.SortKey == 0u) {
                // A positive difference puts x after y; for example, row ids 7 and 3 give 4.
                return (int)(s1.SeriesRowId - s2.SeriesRowId);
            }
            else if(this.SortKey == (uint)DcmTag.SeriesNumber) {
                // Numeric order, not string order: "3" against "10" gives -7, so series 3 sorts
                // first.
                return int.Parse(s1.SeriesNumber) - int.Parse(s2.SeriesNumber);
            }
        } catch { return(0); }
		// Any other SortKey value leaves every pair equal.
		return (0);
	}
};
}
