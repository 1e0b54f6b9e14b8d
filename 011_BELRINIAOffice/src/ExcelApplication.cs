/*
 * Builds an Excel report from a RawInput with EPPlus. LoadTemplate, when called, opens a template
 * workbook, takes its first sheet and records each placeholder span it finds as a key of
 * Parameters, whose values start equal to the keys. CreateDocument then writes each value over its
 * placeholder, or starts from a blank workbook when no template was loaded. After that it builds
 * the header grid from the head XML tree through HeadData, fills body rows below it, and saves.
 * The document and sheet fields carry state from LoadTemplate to CreateDocument.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using OfficeOpenXml;

namespace BELRINIA.Office
{
    public class ExcelApplication
    {
        /// <summary>
        /// Returns the live table, not a copy: keys are the placeholder spans found by
        /// LoadTemplate, each value starts as the key itself, and CreateDocument writes whatever
        /// value a key holds when it runs.
        /// </summary>
        public Hashtable Parameters
        {
            get { return this.templateParameters; }
        }

        /// <summary>
        /// Copied from TemplateParameters.Parameters when the object is built; LoadTemplate
        /// searches the sheet for each entry and casts each one to string.
        /// </summary>
        public ArrayList AvailableParameters = new ArrayList(TemplateParameters.Parameters);


        private Hashtable templateParameters = new Hashtable();
        /// <summary>
        /// Shared with each ExcelDocument made here, so opening a template replaces this wrapper's
        /// package.
        /// </summary>
        private Excel application;
        /// <summary>
        /// Set by LoadTemplate, or by CreateDocument when no template was loaded; CreateDocument
        /// uses null here to tell the two cases apart.
        /// </summary>
        private ExcelDocument document;
        private ExcelSheet excelSheet;

        public ExcelApplication()
        {
            try
            {
                this.application = new Excel();
            }
            catch (Exception ex)
            {
                throw new Exception(@"Конструктор ExcelApplication", ex);
            }
        }

        /// <summary>
        /// Opening the file replaces the package inside application, and CreateSheet then takes
        /// that workbook's first sheet. For each available name, Find and FindNext visit every cell
        /// whose shown text contains it, each cell once.
        /// </summary>
        public void LoadTemplate(string path)
        {
            this.document = this.OpenDocument(path);
            this.excelSheet = this.document.CreateSheet();

            foreach (var param in AvailableParameters)
            {
                var point = this.excelSheet.Find((string)param);
                while (!point.IsEmpty)
                {
                    string result;
                    // A 1x1 rectangle at the found point, whose X is the column and Y the row.
                    var range = this.excelSheet.CreateRange(new Rectangle(point, new Size(1, 1)));
                    result = range.Text;
                    // Takes the span from the parameter to the last '$' before the next parameter
                    // in the cell, or to the last '$' in the cell. For example, "Period: $DATE_START$
                    // ..." gives "$DATE_START$", and "$DateStart$ - $DateEnd$" gives each its own.
                    int beginIndex = result.IndexOf((string)param);
                    int endIndex = result.LastIndexOf('$');
                    foreach (string next in AvailableParameters)
                    {
                        // The search for a following placeholder starts just past this name, so
                        // the name itself is not counted as the next one.
                        int nextIndex = result.IndexOf(next, beginIndex + ((string)param).Length);
                        if (nextIndex >= 0 && nextIndex < endIndex)
                        {
                            endIndex = result.LastIndexOf('$', nextIndex - 1);
                        }
                    }
                    result = result.Substring(beginIndex, endIndex - beginIndex + 1);
                    // Key and value are the same span, so a placeholder met in several cells, or
                    // reached under two names, is stored once.
                    templateParameters[result] = result;
                    // An empty Point, returned when no unvisited cell contains the name, ends the
                    // loop.
                    point = this.excelSheet.FindNext();
                }
            }
        }

        /// <summary>
        /// keyValueList pairs a header text with a format such as "F2" and is applied only when no
        /// template was loaded. Every exception, including one from the format step, is rethrown
        /// wrapped with the message "CreateDocument".
        /// </summary>
        public void CreateDocument(RawInput input, string savePath, List<KeyValuePair<string, string>> keyValueList)
        {
            try
            {
                int rendered = 0;
                // A fresh package has no worksheets, so CreateSheet adds the "Report" sheet here;
                // rendered records this case for the column formats below.
                if (this.document == null)
                {
                    this.document = this.CreateDocument();
                    this.excelSheet = this.document.CreateSheet();
                    rendered = 1;
                }

                foreach (string param in templateParameters.Keys)
                {
                    // Find clears the visited list for each key, so cells already matched under an
                    // earlier key are searched again.
                    var paramPoint = excelSheet.Find(param);
                    while (!paramPoint.IsEmpty)
                    {
                        string value = templateParameters[param].ToString();
                        string result;

                        var range = excelSheet.CreateRange(new Rectangle(paramPoint, new Size(1, 1)));
                        result = range.Text;
                        // A second range over the same cell; this one is written below, while
                        // range only supplies the text.
                        ExcelRange excelRange = excelSheet.CreateRange(new Rectangle(paramPoint, new Size(1, 1)));
                        // The comparison ignores case and surrounding spaces: a cell holding just
                        // the placeholder gets the bare value in the else branch, and a cell where
                        // it sits inside other text gets the value in double quotes.
                        if (param.ToUpper() != result.ToUpper().Trim())
                        {
                            string text = range.Text.Replace(param, "\"" + value + "\"");
                            // Example: cell text "P*2" with key "P" and value 5 gives "\"5\"*2";
                            // the rest of the text is uppercased here, while text keeps its own
                            // case.
                            result = result.ToUpper().Replace(param.ToUpper(), "\"" + value + "\"");
                            // When no placeholder is left after the substitution, the result is
                            // written as the formula, which is given without "=". Otherwise the
                            // cell keeps its text, in its own case, so that the next search still
                            // finds the placeholder left.
                            if (!templateParameters.Keys.Cast<string>().Any(key => text.Contains(key)))
                            {
                                excelRange.Formula = result;
                            }
                            else
                            {
                                excelRange.Text = text;
                            }

                            // The date format is set only for placeholders embedded in other text;
                            // a cell holding just a date placeholder keeps its own format.
                            if (param == TemplateParameters.DateStart || param == TemplateParameters.DateEnd
                                || param == TemplateParameters.CurrentDate || param == TemplateParameters.CurrentDateTime)
                            {
                                excelRange.NumberFormat = @"dd.mm.yyyy";
                            }
                        }
                        else
                        {
                            // Names in the fixed list and names starting with the address,
                            // property or device-name prefixes are written as text; any other
                            // value is stored as a double when Double.TryParse, under the current
                            // culture, accepts it, so it stays a number.
                            if(TemplateParameters.Parameters.Contains(param) || param.StartsWith(TemplateParameters.Address) || param.StartsWith(TemplateParameters.DeviceProperty) 
                            || param.StartsWith(TemplateParameters.SensorProperty) || param.StartsWith(TemplateParameters.PlaceProperty)
                            || param.StartsWith(TemplateParameters.DeviceName))
                            {
                                excelRange.Text = value;
                            }
                            else
                            {
                                Double d;
                                if (Double.TryParse(value, out d)) // Проверка является ли значение числом 
                                {
                                    excelRange.Value = d;
                                }
                                else
                                {
                                    excelRange.Text = value;
                                }
                            }
                        }

                        // A cell written with the bare value no longer contains the key, and a
                        // cell still containing it is skipped through the visited list, so the
                        // loop ends.
                        paramPoint = this.excelSheet.FindNext();
                    }
                }

                // Contains is a plain substring test, so this finds the first cell whose text
                // holds a literal '*'.
                Point pointStart = this.excelSheet.Find("*");
                Point point = this.excelSheet.Find(TemplateParameters.DataTable);
                // Only when the '*' cell lies below the data-table marker: a block from column 1,
                // starting the row after the marker and pointStart.Y - point.Y rows high, goes to
                // Cut with a target row of marker row plus body item count plus head rows. Example
                // with zero margins: marker row 4, '*' row 7, 10 items, 2 head rows gives rows 5
                // to 7 and target row 16.
                if (!point.IsEmpty && !pointStart.IsEmpty && pointStart.Y > point.Y)
                {
                    this.excelSheet.CreateRange(new Rectangle(1, point.Y + 1, pointStart.X - point.X + 16, pointStart.Y - point.Y))
                        .Cut(this.excelSheet.CreateRange(new Rectangle(1, point.Y + input.GetBodyItems().Count + input.HeadRows, 1, 1)));
                }


                // When the marker is absent and no placeholders are known, the table starts at
                // column 2, row 2; when placeholders exist but the marker is absent, no table is
                // written.
                if (point.IsEmpty && templateParameters.Count == 0)
                {
                    point = new Point(2, 2);
                }
                

                if (!point.IsEmpty)
                {
                    int columnCounter;
                    HeadData intermediateRows;

                    // ids lists the property id of each leaf header column from left to right, and
                    // intermediateRows holds the header grid.
                    int[] ids = this.CreateIntermadiateHeadData(
                        input,
                        out intermediateRows,
                        out columnCounter
                    );

                    // Makes room for the header: the marker row plus HeadRows - 1 inserted rows
                    // give HeadRows header rows.
                    this.excelSheet.InsertRow(point.Y, input.HeadRows - 1);
                    // Clears the static width state that ExcelRange keeps across reports, before
                    // this report's properties set widths.
                    ExcelRange.ResetColumnNumbers();

                    // The body goes below the header rows; then the header is written over its
                    // rows and made bold, bordered and centered across ids.Length columns.
                    this.CreateBody(this.excelSheet, point.X, point.Y, input, ids, intermediateRows);
                    intermediateRows.Export(this.excelSheet, point.X, point.Y);
                    this.MakeBoldRange(this.excelSheet, point.X, point.Y, ids.Length, input.HeadRows);

                    // Applies each last-row header element's properties to its column over the
                    // header rows, then centers it.
                    intermediateRows.ApplyProperties(excelSheet, point.X, point.Y, input.HeadRows, true);
                }

                try
                {
                    // If the delete throws IOException, the file still exists and
                    // ExcelDocument.Save takes its Save branch rather than SaveAs.
                    if (File.Exists(savePath))
                    {
                        File.Delete(savePath);
                    }
                }
                catch (IOException) { }

                if (rendered == 1)
                {
                    foreach (KeyValuePair<string, string> keyValue in keyValueList)
                    {
                        string columnName = keyValue.Key;
                        string formatValue = keyValue.Value;
                        // Example: "F2" gives 2 decimals, so doubles in the column under the cell
                        // whose value text equals the key get the format "0.00". Any value
                        // containing "F" whose text after its first character is not an integer,
                        // such as "AF", throws.
                        if (formatValue.Contains("F"))
                        {
                            // Searches the whole sheet; the first cell with an exactly equal value
                            // text marks the column.
                            var headerCell = this.excelSheet.content.Cells.FirstOrDefault(candidate => candidate.Value != null && candidate.Value.ToString() == columnName);
                            if (headerCell != null)
                            {
                                int column = headerCell.Start.Column;
                                int decimals;
                                if (int.TryParse(formatValue.Substring(1), out decimals))
                                {
                                    // Only cells holding a double are formatted; ExcelRange.Texts
                                    // stored numeric strings as doubles, so body numbers qualify.
                                    for (int row = 1; row <= this.excelSheet.content.Dimension.Rows + 1; row++)
                                    {
                                        var cell = this.excelSheet.content.Cells[row, column];
                                        if (cell.Value != null && cell.Value is double)
                                        {
                                            // For example, decimals=3 gives the format "0.000",
                                            // and decimals=0 gives "0".
                                            cell.Style.Numberformat.Format = decimals > 0 ? "0." + new string('0', decimals) : "0";
                                        }
                                    }
                                }
                                else
                                {
                                    throw new Exception("Ошибка при преобразовании formatValue в число");
                                }
                            }
                        }
                    }
                }

                document.Save(savePath);

                this.excelSheet.Close();
                this.document.Close();
            }
            catch (Exception ex)
            {
                throw new Exception(@"CreateDocument", ex);
            }
        }

        /// <summary>
        /// Coordinates are column, row, width and height, shifted by the sheet margins in
        /// CreateRange; the border goes around the whole block, not each cell.
        /// </summary>
        private void MakeBoldRange(ExcelSheet excel_sheet, int left, int top,
                                   int width, int height)
        {
            try
            {
                Rectangle rect = new Rectangle(left, top, width, height);

                ExcelRange range = excel_sheet.CreateRange(rect);
                range.TextBold = true;
                range.WrapText = false;
                range.AddBorder();
                range.HorizontalAlign = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                range.VerticalAlign = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
                range.Close();
            }
            catch (Exception ex)
            {
                throw new Exception(@"MakeBoldRange", ex);
            }
        }

        public void Exit()
        {
        }

        /// <summary>
        /// Starts at row 0 and column 1; HeadData.Import walks the head tree from its top level,
        /// filling intermediateRows and adding leaf ids in column order. columnCounter comes back
        /// as the column of the last leaf.
        /// </summary>
        private int[] CreateIntermadiateHeadData(
            RawInput input,
            out HeadData intermediateRows,
            out int columnCounter
        )
        {
            int rowCounter = 0;
            columnCounter = 1;
            ArrayList _ids = new ArrayList();

            intermediateRows = new HeadData();

            XmlNodeList headLevel = input.GetHeadTopLevel();
            intermediateRows.Import(rowCounter, headLevel, input, _ids, ref columnCounter);


            // Every collected id must be a boxed int for this conversion to succeed.
            return (int[])_ids.ToArray(typeof(int));
        }

        /// <summary>
        /// Writes one row per body item and one column per leaf id, starting HeadRows rows below
        /// top; an item without a matching value gets an empty string in that column.
        /// </summary>
        private void CreateBody(ExcelSheet excel_sheet, int left, int top,
                                RawInput input, int[] ids, HeadData intermediateRows)
        {
            try
            {
                int startY = top + input.HeadRows + excel_sheet.TopMargin;
                int startX = left + excel_sheet.LeftMargin;

                int rowCounter = startY;


                XmlNodeList deviceNodes = input.GetBodyItems();


                if (deviceNodes.Count > 0)
                {
                    object[,] datas = new object[deviceNodes.Count, ids.Length];

                    foreach (XmlElement deviceNode in deviceNodes)
                    {
                        for (int columnCounter = 0; columnCounter < ids.Length; columnCounter++)
                        {
                            string value = string.Empty;
                            int columnId = ids[columnCounter];

                            // The date column takes the item's own id attribute; other columns
                            // take the inner text of its child value element whose id attribute
                            // equals the column id, e.g. the path value[@id='7'] for id 7.
                            if (columnId == input.DateID)
                            {
                                value = deviceNode.GetAttribute(AttributeNames.ID);
                            }
                            else
                            {
                                string path = string.Format(@"{0}[@{1}='{2}']", NodeNames.Value, AttributeNames.ID, columnId);
                                XmlElement valueNode = deviceNode.SelectSingleNode(path) as XmlElement;

                                if (valueNode != null)
                                {
                                    value = valueNode.InnerText;
                                }
                            }

                            // rowCounter - startY is the item's zero-based index.
                            datas[(rowCounter - startY), columnCounter] = value;
                        }

                        rowCounter++;
                    }

                    Rectangle rect = new Rectangle(startX, startY, ids.Length, rowCounter - startY);

                    ExcelRange range = excel_sheet.CreateRange(rect);
                    // Texts inserts as many rows as there are items at the range's top row before
                    // writing, pushing the cells already there down.
                    range.Texts = datas;
                    range.AddBorder();
                    range.HorizontalAlign = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                    range.Close();

                    // Applies each last-row header element's properties to its column over the
                    // body rows.
                    intermediateRows.ApplyProperties(excel_sheet, startX, startY, rowCounter - startY);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("CreateBody", ex);
            }
        }

        private ExcelDocument CreateDocument()
        {
            return new ExcelDocument(this.application);
        }

        /// <summary>
        /// Loads the template into application's package, replacing the one built in the
        /// constructor.
        /// </summary>
        private ExcelDocument OpenDocument(string path)
        {
            return new ExcelDocument(this.application,path);
        }
    }
}
