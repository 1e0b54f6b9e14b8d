/*
 * Wraps one rectangular EPPlus cell range for report writing: setters forward text, numbers,
 * formulas, colors, fonts, alignment, merging and column width to the cells or their style. The
 * constructor selects the rectangle on the worksheet and keeps SelectedRange, so each new range
 * also moves the sheet's selection. Two static fields track column widths for the whole process
 * rather than for one range.
 */
using System;

using System.Collections.Generic;


using System.Drawing;

using OfficeOpenXml;
using OfficeOpenXml.Style;
using BELRINIA.Properties;


namespace BELRINIA.Office
{

    public class ExcelRange 
    {
        private OfficeOpenXml.ExcelRange content;

        private ExcelWorksheet sheet;

        internal string TextColor
        {
            set
            {
                // Names unknown to System.Drawing fall back to black.
                this.content.Style.Font.Color.SetColor(InternalColor.ConvertFormString(value,Color.Black));
            }
        }

        internal bool TextBold
        {
            set
            {
                this.content.Style.Font.Bold = value;
            }
        }

        internal string BackgroundColor
        {
            set
            {
                // The pattern is set to Solid first because EPPlus refuses a fill background color
                // while no pattern is set; unknown names fall back to white.
                this.content.Style.Fill.PatternType = ExcelFillStyle.Solid;
                this.content.Style.Fill.BackgroundColor.SetColor(InternalColor.ConvertFormString(value, Color.White));
            }
        }

        internal InternalOrientation Orientation
        {
            set
            {
                // Vertical text is rotated 90 degrees; every other orientation resets rotation to
                // 0.
                if (value == InternalOrientation.Vertical)
                {
                    this.content.Style.TextRotation = 90;
                }
                else
                {
                    this.content.Style.TextRotation = 0;
                }
            }
        }

        public void Cut(ExcelRange destination)
        {
        }

        internal string Text
        {
            get
            {
                // A number or date comes back as the sheet shows it.
                return this.content.Text;
            }

            set
            {
                // The string is stored as is, so numeric text stays a text cell; Value is the
                // setter that stores numbers.
                this.content.Value = value;
            }
        }
        internal object Value
        {
            get
            {
                return this.content.Value;
            }

            set
            {
                this.content.Value = value;
            }
        }
        internal string Formula
        {
            get
            {
                return this.content.Formula;
            }
            set
            {
                this.content.Formula = value;
            }
        }

        /// <summary>
        /// Inserts one worksheet row per array row at the range's top row, shifting what was there
        /// down, then writes element [i, j] at that row plus i and column plus j with a thin border
        /// around each cell. Example: a 2x3 array for a range starting at C5 fills C5:E6.
        /// </summary>
        internal object[, ] Texts
        {
            set
            {
                int rows = value.GetLength(0);
                int columns = value.GetLength(1);
                this.content.Worksheet.InsertRow(content.Start.Row, rows);
                for (int i = 0; i < rows; ++i)
                {
                    for (int j = 0; j < columns; ++j)
                    {
                        object dato = value[i, j];
                        try
                        {
                            Double doubleValue;
                            // Numeric strings are stored as doubles. A leading '@' is removed from
                            // other strings; other values are stored as they are.
                            if (Double.TryParse(dato as string, out doubleValue)) // Проверка является ли значение числом 
                            {
                                this.content.Worksheet.Cells[this.content.Start.Row + i, this.content.Start.Column + j].Value = doubleValue;
                            }
                            else
                            {
                                var stringValue = Convert.ToString(dato);
                                // Example: "@0123" fails the number test because of the '@', so it
                                // is stored as the text "0123" and keeps its leading zero.
                                if (stringValue.Length > 0 && stringValue[0] == '@')
                                {
                                    stringValue = stringValue.Remove(0, 1);
                                    dato = stringValue;
                                }

                                this.content.Worksheet.Cells[this.content.Start.Row + i, this.content.Start.Column + j].Value = dato;
                            }
                            this.content.Worksheet.Cells[this.content.Start.Row + i, this.content.Start.Column + j].Style.Border.BorderAround(ExcelBorderStyle.Thin);
                        }
                        catch (Exception ex)
                        {
                            // A failure on any cell stops the fill, wrapped with the message
                            // "Texts".
                            throw new Exception(@"Texts", ex);
                        }
                    }
                }

                
            }
        }

        internal string NumberFormat
        {
            set
            {
                this.content.Style.Numberformat.Format = value;
            }
        }

        internal bool Merge
        {
            set
            {
                try
                {
                    // Exceptions from EPPlus, such as one for overlapping merged ranges, are
                    // swallowed, leaving the cells as they were.
                    this.content.Merge = value;
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// These fields are static, so they are shared across all ranges and reports in the
        /// process; ResetColumnNumbers clears both for each report.
        /// </summary>
        private static bool widthHasBeenSet = false;

        private static List<Int32> columnNumbers = new List<Int32>();

        internal int Width
        {
            set
            {
                // Sets the width of the range's first column only, and records that a width was
                // set.
                this.content.Worksheet.Column(this.content.Start.Column).Width = value;
                widthHasBeenSet = true;
            }
        }

        internal int AutoWidth
        {
            set
            {
                // Assigning any value fits the range's first column to its contents.
                this.content.Worksheet.Column(this.content.Start.Column).AutoFit();
            }
        }

        public static List<Int32> IsColumnSet(int columnNumber)
        {
            return columnNumbers;
        }

        /// <summary>
        /// Called by ExcelApplication.CreateDocument before the header and body are styled.
        /// </summary>
        public static void ResetColumnNumbers()
        {
            columnNumbers.Clear();
            widthHasBeenSet = false;
        }


        /// <summary>
        /// True once any range has set Width since the last reset.
        /// </summary>
        public static bool IsWidthSet()
        {
            return widthHasBeenSet;
        }

        public ExcelHorizontalAlignment HorizontalAlign
        {
            set
            {
                this.content.Style.HorizontalAlignment = value;
            }
        }

        public ExcelVerticalAlignment VerticalAlign
        {
            set
            {
                this.content.Style.VerticalAlignment = value;
            }
        }

        internal string FontName
        {
            set
            {
                this.content.Style.Font.Name = value;
            }
        }

        internal int FontSize
        {
            set
            {
                this.content.Style.Font.Size = value;
            }
        }

        internal bool WrapText
        {
            set
            {
                this.content.Style.WrapText = value;
            }
        }

        internal ExcelRange(ExcelWorksheet workSheet, Rectangle rectangle)
        {
            this.sheet=workSheet;
            // EPPlus addresses run from-row, from-column, to-row, to-column, so Rectangle(2, 5, 3,
            // 2) selects rows 5 to 6 and columns 2 to 4, that is B5:D6.
            sheet.Select(new OfficeOpenXml.ExcelAddress(rectangle.Top, rectangle.Left, rectangle.Top + rectangle.Height - 1, rectangle.Left + rectangle.Width - 1));
            
             this.content = this.sheet.SelectedRange;
            
        }

        internal void Close()
        {
        }

        internal void AddBorder()
        {
            try
            {
                // A medium border around the outside of the whole range, unlike Texts, which
                // borders each cell thinly.
                this.content.Style.Border.BorderAround(ExcelBorderStyle.Medium);
            }
            catch (Exception ex)
            {
                throw new Exception(@"AddBorder", ex);
            }
        }
    }
}
