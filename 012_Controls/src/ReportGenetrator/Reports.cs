using System;
using System.Collections.Generic;
using System.Data;
using BDConfigTepl;
using BELRINIA.Office;

namespace ReportGenetrator
{
    /// <summary>
    /// Форматы файлов отчётов.
    /// </summary>
    public static class ReportSynonyms
    {
        public const string EXCEL_SYN = "xlsx";
    }

    /// <summary>
    /// Отчёт таблицы параметров ресурсов по базе данных конфигурации.
    /// </summary>
    public class ReportPostGR1
    {
        /// <summary>
        /// The open connection to the configuration database; no parameters are taken.
        /// </summary>
        public ReportPostGR1(object connection, object parameters)
        {
            this.Connection = (IDbConnection) connection;
        }

        public readonly IDbConnection Connection;
    }

    /// <summary>
    /// Отчёт без своих данных: the caller gives the table; the report names its object (the node
    /// read from the database) and its period for the file name and the template.
    /// </summary>
    public class ReportEmpty
    {
        /// <summary>
        /// Reads the node's name and address; p2 and p4 are codes that an empty report does not use.
        /// </summary>
        public ReportEmpty(ReportPostGR1 report, int p2, int nodeId, int p4, DateTime start, DateTime end)
        {
            this.Start = start;
            this.End = end;
            using (IDbCommand command = report.Connection.CreateCommand())
            {
                command.CommandText = "SELECT name, properties FROM nodes WHERE id = @id";
                IDbDataParameter id = command.CreateParameter();
                id.ParameterName = "id";
                id.Value = nodeId;
                command.Parameters.Add(id);
                using (IDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        this.ObjectName = reader.GetString(0);
                        this.Address = new NodeProperties(reader.GetString(1), null).Get("Address", string.Empty);
                    }
                }
            }
            this.FriendlyFileName = this.ObjectName;
        }

        /// <summary>
        /// The template's file name under ExcelReportRenderer.TemplatePath; null for none.
        /// </summary>
        public string TemplateFileName;
        public string FriendlyFileName;
        public readonly string ObjectName = string.Empty;
        public readonly string Address = string.Empty;
        public readonly DateTime Start;
        public readonly DateTime End;
    }

    /// <summary>
    /// Запись отчёта в файл заданного формата.
    /// </summary>
    public class FileReportRenderer
    {
        protected readonly ReportEmpty Report;
        protected readonly string Path;

        protected FileReportRenderer(ReportEmpty report, string path)
        {
            this.Report = report;
            this.Path = path;
        }

        /// <summary>
        /// The renderer of the format (only EXCEL_SYN) writing the report to the path.
        /// </summary>
        public static FileReportRenderer NewByFormat(string format, ReportEmpty report, string path)
        {
            if (format != ReportSynonyms.EXCEL_SYN)
            {
                throw new ArgumentOutOfRangeException("format");
            }

            return new ExcelReportRenderer(report, path);
        }
    }

    /// <summary>
    /// Отчёт в файле Excel: on the report's template when it has one, otherwise on a blank sheet.
    /// </summary>
    public class ExcelReportRenderer : FileReportRenderer
    {
        /// <summary>
        /// The folder of the report templates.
        /// </summary>
        public static string TemplatePath;

        /// <summary>
        /// No style properties for a cell.
        /// </summary>
        public static string[] EmptyStyle = new string[0];

        public ExcelReportRenderer(ReportEmpty report, string path) : base(report, path)
        {
        }

        /// <summary>
        /// Writes the table to the file; the template's placeholders of the object, its address,
        /// the period and today take their values.
        /// </summary>
        public void CreateExcelFile(RawInput input)
        {
            ExcelApplication application = new ExcelApplication();
            if (this.Report.TemplateFileName != null)
            {
                application.LoadTemplate(System.IO.Path.Combine(TemplatePath, this.Report.TemplateFileName));
            }

            Dictionary<string, string> values = new Dictionary<string, string>
            {
                { TemplateParameters.ObjectName, this.Report.ObjectName },
                { TemplateParameters.Address, this.Report.Address },
                { TemplateParameters.DateStart, this.Report.Start.ToString("dd.MM.yyyy HH:mm") },
                { TemplateParameters.DateEnd, this.Report.End.ToString("dd.MM.yyyy HH:mm") },
                { TemplateParameters.CurrentDate, DateTime.Now.ToString("dd.MM.yyyy") },
                { TemplateParameters.CurrentDateTime, DateTime.Now.ToString("dd.MM.yyyy HH:mm") },
            };
            // Only the placeholders the template holds are given, so a blank sheet keeps none.
            foreach (KeyValuePair<string, string> value in values)
            {
                if (application.Parameters.ContainsKey(value.Key))
                {
                    application.Parameters[value.Key] = value.Value;
                }
            }

            application.CreateDocument(input, this.Path, new List<KeyValuePair<string, string>>());
        }
    }
}
