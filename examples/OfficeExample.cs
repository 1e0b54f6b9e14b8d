using System;
using System.Collections.Generic;
using System.IO;
using BELRINIA.Office;
using OfficeOpenXml;

/// <summary>
/// office [template.xlsx]: makes report.xlsx from a RawInput, then report-template.xlsx from a
/// template holding $ObjectName$ and $DataTable$ (by default a template.xlsx written here).
/// </summary>
static class OfficeExample
{
    public static void Run(string[] args)
    {
        new ExcelApplication().CreateDocument(Input(), Path.GetFullPath("report.xlsx"),
            new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Q, Гкал", "F3") });
        Console.WriteLine("written report.xlsx");

        string template = args.Length > 1 ? args[1] : Path.GetFullPath("template.xlsx");
        if (args.Length < 2)
            using (var package = new ExcelPackage())
            {
                var sheet = package.Workbook.Worksheets.Add("Отчёт");
                sheet.Cells["A1"].Value = "Объект:";
                sheet.Cells["B1"].Value = TemplateParameters.ObjectName;
                sheet.Cells["B3"].Value = TemplateParameters.DataTable;
                package.SaveAs(new FileInfo(template));
            }

        var app = new ExcelApplication();
        app.LoadTemplate(template);
        app.Parameters[TemplateParameters.ObjectName] = "Котельная 1";
        app.CreateDocument(Input(), Path.GetFullPath("report-template.xlsx"), new List<KeyValuePair<string, string>>());
        Console.WriteLine("written report-template.xlsx from " + template);
    }

    static RawInput Input()
    {
        var input = new RawInput();
        input.AddTopDateElement("Дата", new[] { "columnWidth=12" });
        int group = input.AddTopGroup("Тепловой ввод", new[] { "backgroundColor=LightGray" });
        int q = input.AddElement(group, "Q, Гкал", new[] { "fontSize=12" });
        int t = input.AddElement(group, "T, °C", new[] { "textColor=Red" });
        for (int day = 1; day <= 3; day++)
        {
            input.AddElementValue(q, new DateTime(2024, 3, day), (1.5 * day).ToString(), new string[0]);
            input.AddElementValue(t, new DateTime(2024, 3, day), (60 + day).ToString(), new string[0]);
        }
        return input;
    }
}
