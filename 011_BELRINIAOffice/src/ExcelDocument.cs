/*
 * Gives access to the workbook of a shared Excel wrapper and saves it. The path constructor first
 * replaces the wrapper's package with one read from the file, so later sheets come from that
 * template.
 */
using System.IO;
using OfficeOpenXml;

namespace BELRINIA.Office
{
    internal class ExcelDocument 
    {
        private ExcelWorkbook content;

        private Excel application;
        internal ExcelDocument(Excel application)
        {
            content = application.WorkBook;
            this.application=application;
        }

        internal ExcelDocument(Excel application, string path)
        {
            this.application=application;
            
            application.package = new ExcelPackage(new FileInfo(path));
            content = application.WorkBook;
        }

        internal ExcelSheet CreateSheet()
        {
            return new ExcelSheet(this.application, this.content);
        }

        /// <summary>
        /// An existing path goes through Save, which writes to the package's own file; a new path
        /// goes through SaveAs.
        /// </summary>
        internal void Save(string path)
        {
            if (File.Exists(path))
                this.application.package.Save();
            else
                this.application.package.SaveAs(new FileInfo(path));
        }

        internal void Close()
        {
        }
    }
    
}
