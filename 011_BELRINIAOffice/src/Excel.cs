/*
 * Wraps one EPPlus ExcelPackage and exposes its workbook; the package field is public, so
 * ExcelDocument can swap in a package read from a template file.
 */
using OfficeOpenXml;

namespace BELRINIA.Office
{
    public class Excel
    {
        public ExcelPackage package;
        public Excel()
        {
            
                package = new ExcelPackage();
            
        }
        public ExcelWorkbook WorkBook
        {
            get
            {
                return package.Workbook;
            }
        }
        public ExcelWorksheet CreateWorkSheet()
        {
            return package.Workbook.Worksheets.Add("Report"); ;
        }
    }
}
