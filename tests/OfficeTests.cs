using System;
using System.Collections.Generic;
using System.IO;
using BELRINIA.Office;
using OfficeOpenXml;
using Xunit;

public class OfficeTests
{
    static RawInput Input()
    {
        var input = new RawInput();
        input.AddTopDateElement("Дата", new string[0]);
        int group = input.AddTopGroup("Тепло", new[] { "backgroundColor=Yellow" });
        int q = input.AddElement(group, "Q", new[] { "fontSize=14", "columnWidth=20", "textAlign=left" });
        int t = input.AddElement(group, "T", new[] { "wrapText=true", "textColor=Red" });
        input.AddElement(input.AddTopGroup("Вода", new string[0]), "V", new string[0]);   // a second group on the same row
        input.AddElementValue(q, "01.03.2024", "12", new string[0]);
        input.AddElementValue(t, "01.03.2024", "@007", new string[0]);
        input.AddElementValue(q, "02.03.2024", "13", new string[0]);
        return input;
    }

    static string Temp(string name) => Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + name);

    [Fact]
    public void CreatesReportWithoutTemplate()
    {
        string path = Temp(".xlsx");
        new ExcelApplication().CreateDocument(Input(), path, new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Q", "F2") });

        using (var package = new ExcelPackage(new FileInfo(path)))
        {
            var sheet = package.Workbook.Worksheets["Report"];
            // header at B2: date column spans two rows, the group spans its two leaves
            Assert.Equal("Дата", sheet.Cells[2, 2].Text);
            Assert.Equal("Тепло", sheet.Cells[2, 3].Text);
            Assert.Contains("C2:D2", sheet.MergedCells);
            Assert.Contains("B2:B3", sheet.MergedCells);
            Assert.Equal("Q", sheet.Cells[3, 3].Text);
            Assert.True(sheet.Cells[2, 3].Style.Font.Bold);
            Assert.Equal("FFFFFF00", sheet.Cells[2, 3].Style.Fill.BackgroundColor.Rgb);
            // body
            Assert.Equal("01.03.2024", sheet.Cells[4, 2].Text);
            Assert.Equal(12d, sheet.Cells[4, 3].Value);
            Assert.Equal("0.00", sheet.Cells[4, 3].Style.Numberformat.Format);
            Assert.Equal("007", sheet.Cells[4, 4].Value);
            Assert.Equal(13d, sheet.Cells[5, 3].Value);
            // column styles
            Assert.Equal(14f, sheet.Cells[4, 3].Style.Font.Size);
            Assert.Equal(20d, sheet.Column(3).Width, 1);
            Assert.Equal(OfficeOpenXml.Style.ExcelHorizontalAlignment.Left, sheet.Cells[4, 3].Style.HorizontalAlignment);
            Assert.True(sheet.Cells[4, 4].Style.WrapText);
        }
    }

    [Fact]
    public void FillsTemplateParametersAndTable()
    {
        string template = Temp("template.xlsx");
        using (var package = new ExcelPackage())
        {
            var sheet = package.Workbook.Worksheets.Add("Шаблон");
            sheet.Cells[1, 1].Value = "$ObjectName$";
            sheet.Cells[2, 1].Value = "$Custom$";
            sheet.Cells[3, 1].Value = "$DateStart$&\" - \"&$DateEnd$";
            sheet.Cells[4, 2].Value = "$DataTable$";
            package.SaveAs(new FileInfo(template));
        }
        byte[] templateBytes = File.ReadAllBytes(template);

        string path = Temp(".xlsx");
        var app = new ExcelApplication();
        app.LoadTemplate(template);
        app.Parameters["$ObjectName$"] = "Котельная 1";
        app.Parameters["$Custom$"] = "42";
        Assert.True(app.Parameters.ContainsKey("$DateStart$") && app.Parameters.ContainsKey("$DateEnd$"));
        app.Parameters["$DateStart$"] = "01.03.2024";
        app.Parameters["$DateEnd$"] = "02.03.2024";
        app.CreateDocument(Input(), path, new List<KeyValuePair<string, string>>());

        using (var package = new ExcelPackage(new FileInfo(path)))
        {
            var sheet = package.Workbook.Worksheets[1];
            Assert.Equal("Котельная 1", sheet.Cells[1, 1].Value);
            Assert.Equal(42d, sheet.Cells[2, 1].Value);
            sheet.Calculate();
            Assert.Equal("01.03.2024 - 02.03.2024", sheet.Cells[3, 1].Value);
            Assert.Equal("Дата", sheet.Cells[4, 2].Text);
            Assert.Contains("C4:D4", sheet.MergedCells);
            Assert.Equal("01.03.2024", sheet.Cells[6, 2].Text);
            Assert.Equal(12d, sheet.Cells[6, 3].Value);
        }
        Assert.Equal(templateBytes, File.ReadAllBytes(template));
    }
}
