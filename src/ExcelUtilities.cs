/*
 * Converts between Excel ranges and the 1-based object[,] arrays that the caches hold, and builds
 * the text key that RangeMgr uses to find a range's cache.
 */
using System;
using System.Linq;

using IronPython.Hosting;
using IronPython.Runtime;
using Excel = Microsoft.Office.Interop.Excel;

namespace SolverStudio
{
    public static class ExcelUtilities
    {
        public static object[,] GetRangeValuesAsArray(Excel.Range range)
        {
            // the value on a single cell needs to be converted into an "array"
            if (range.Rows.Count == 1 && range.Columns.Count == 1)
            {
                // Value2 of a single cell is a scalar, not an array, so it is wrapped in a 1x1
                // array with lower bounds 1, matching the 1-based arrays Excel gives for larger
                // ranges.
                object[,] array = (object[,])Array.CreateInstance(typeof(object), new int[2] { 1, 1 }, new int[2] { 1, 1 });
                array[1, 1] = range.Value2;
                return array;
            }
            return range.Value2;
        }

        public static object[,] CreateArrayForRange(Excel.Range range)
        {
            // For example, 3 rows by 2 columns gives indices [1..3, 1..2], with every element
            // null.
            object[,] array = (object[,])Array.CreateInstance(typeof(object), new int[2] { range.Rows.Count, range.Columns.Count }, new int[2] { 1, 1 });
            return array;
        }

        public static void WriteArrayIntoRange(object[,] cellValues, Excel.Range range)
        {
            // the value on a single cell needs to be converted into an "array"
            if (range.Rows.Count == 1 && range.Columns.Count == 1)
            {
                // A single cell takes the scalar, unwrapping the 1x1 array.
                range.Value2 = cellValues[1, 1];
                return;
            }
            range.Value2 = cellValues;
        }


        public static string FullRangeName(Excel.Range range)
        {
            // For a workbook Book1.xlsx, sheet Data and range A1:B2 this gives
            // ['Book1.xlsx']'Data'!$A$1:$B$2, so equal addresses on different sheets or books get
            // different keys.
            return "['" + range.Worksheet.Parent.Name + "']'" + range.Worksheet.Name + "'!" + 
                range.get_Address(Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing);
        }
    }
}
