using System;
using BELRINIA.Office;

namespace ReportGenetrator
{
    public static class ReportSynonyms
    {
        public const string EXCEL_SYN = "xlsx";
    }

    public class ReportPostGR1
    {
        public ReportPostGR1(object connection, object parameters) => throw new NotImplementedException();
    }

    public class ReportEmpty
    {
        public ReportEmpty(ReportPostGR1 report, int p2, int nodeId, int p4, DateTime start, DateTime end) => throw new NotImplementedException();

        public string TemplateFileName;
        public string FriendlyFileName;
    }

    public class FileReportRenderer
    {
        public static FileReportRenderer NewByFormat(string format, ReportEmpty report, string path) => throw new NotImplementedException();
    }

    public class ExcelReportRenderer : FileReportRenderer
    {
        public static string TemplatePath;
        public static string[] EmptyStyle = new string[0];

        public void CreateExcelFile(RawInput input) => throw new NotImplementedException();
    }
}
