/*
 * Wraps the first worksheet of a workbook, or a new "Report" sheet when the workbook has none,
 * adding text search, margin-shifted ranges and row insertion. Points use X for the column and Y
 * for the row; since EPPlus counts both from 1, the empty Point (0, 0) means not found. Find and
 * FindNext share state: Find stores the search text, clears the visited list and returns the first
 * match, and each FindNext returns the next matching cell not yet visited.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace BELRINIA.Office
{
    internal class ExcelSheet
    {
        public ExcelWorksheet content;

        private int topMargin;

        private int leftMargin;
        public int TopMargin
        {
            get
            {
                return this.topMargin;
            }

            set
            {
                this.topMargin = value;
            }
        }
        public int LeftMargin
        {
            get
            {
                return this.leftMargin;
            }

            set
            {
                this.leftMargin = value;
            }
        }


        internal string TextColor
        {
            set
            {
                this.content.Cells.Style.Font.Color.SetColor(InternalColor.ConvertFormString(value, Color.Black));
            }
        }

        public void AutoFit()
        {
            this.content.Cells.AutoFitColumns();
        }

        private int prevRow = 0;
        private int prevCol = 0;
        private string _what;
        private List<Point> whatFinded = new List<Point>();


        /// <summary>
        /// Matching is a case-sensitive substring test on each cell's shown text.
        /// </summary>
        public Point Find(string what)
        {
            this._what = what;
            this.whatFinded.Clear();
            Point resultPoint = new Point();
            var _result = this.content.Cells.FirstOrDefault(w => w.Text.Contains(this._what));
            if (_result != null)
            {
                this.prevRow = _result.Start.Row;
                this.prevCol = _result.Start.Column;
                resultPoint = new Point(prevCol, prevRow);
                this.whatFinded.Add(resultPoint);
                return resultPoint;
            }
            else {
                return resultPoint;
            }
        }


        public Point FindNext()
        {
            // Each call scans from the first cell again and skips visited points, so n matches
            // cost n scans of the sheet.
            foreach(var cell in this.content.Cells)
            {
                if (cell.Text.Contains(this._what))
                {
                    Point point = new Point(cell.Start.Column, cell.Start.Row); 
                    int ind= this.whatFinded.FindIndex((Point pt) => { return pt.X == point.X && pt.Y == point.Y; });
                    if (ind < 0)
                    {
                        this.whatFinded.Add(point);
                        return point;
                    }
                }
            }

            return new Point();
        }

        internal string BackgroundColor
        {
            set
            {
                this.content.Cells.Style.Fill.PatternType = ExcelFillStyle.Solid;
                this.content.Cells.Style.Fill.BackgroundColor.SetColor(InternalColor.ConvertFormString(value, Color.White));
            }
        }

        public ExcelSheet(Excel application, ExcelWorkbook book)
        {
            if (book.Worksheets.Count > 0)
            {
                // Index 1 is the first sheet under EPPlus's 1-based worksheet indexing.
                this.content = book.Worksheets[1];
            }
            else
            {
                this.content = application.CreateWorkSheet();
            }
        }

        internal void Close()
        {
        }

        internal ExcelRange CreateRange(Rectangle rectangle)
        {
            return new ExcelRange(this.content, this.AddMargin(rectangle));
        }

        /// <summary>
        /// Example: with left margin 1 and top margin 2, Rectangle(3, 4, 1, 1) becomes Rectangle(4,
        /// 6, 1, 1); both margins start at 0.
        /// </summary>
        private Rectangle AddMargin(Rectangle rectangle)
        {
            return new Rectangle(this.leftMargin  + rectangle.Left,
                this.topMargin+rectangle.Top,rectangle.Width,rectangle.Height);
        }

        public void InsertRow(int rowFrom, int rows)
        {
            content.InsertRow(rowFrom, rows);
        }
    }
    
}
