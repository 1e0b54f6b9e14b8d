/*
 * Turns the head XML tree into a grid of header cells. Content holds one ArrayList per header row,
 * each with RangeHolder entries giving a start column, width, height and the XML element. Import
 * must run first: it walks the tree depth first, widening ancestors as children are added,
 * stretching leaves down to the last header row and collecting leaf ids. Export then writes and
 * merges the names, and ApplyProperties styles the columns of the last row's entries.
 */
#region Using

using System;
using System.Collections;
using System.Drawing;
using System.Xml;

#endregion

namespace BELRINIA.Office
{
    internal class HeadData
    {
        private ArrayList content;

        internal ArrayList Content
        {
            get { return this.content; }
        }

        internal HeadData()
        {
            this.content = new ArrayList();
        }

        private void AddRow(int rowNumber)
        {
            try
            {
                // Rows are reached one level deeper at a time, so a single Add brings the count up
                // to rowNumber; an existing row is reused.
                if (this.content.Count < rowNumber)
                {
                    this.content.Add(new ArrayList());
                }
            }
            catch (Exception ex)
            {
                throw new Exception("AddRow", ex);
            }
        }

        private int AddRowItem(XmlElement xmlItem, int columnCounter, int rowCounter)
        {
            int index = -1;
            try
            {
                RangeHolder element = new RangeHolder(columnCounter, xmlItem);
                // rowCounter is 1-based; the returned index is the entry's place in that row, used
                // later to stretch it.
                index = ((ArrayList)this.content[rowCounter - 1]).Add(element);
            }
            catch (Exception ex)
            {
                throw new Exception("AddRowItem", ex);
            }

            return index;
        }

        private void ExpandRowItemHeigh(int columnIndex, int rowIndex, int addition)
        {
            try
            {
                ((RangeHolder)((ArrayList) this.content[rowIndex - 1])[columnIndex]).AddHeight(addition);
            }
            catch (Exception ex)
            {
                throw new Exception("ExpandRowItemHeigh", ex);
            }
        }

        private void ExpandParentsWidth(int rowCounter, int columnCounter, int parentColumnNumber)
        {
            try
            {
                // Only children after the first have a column past the parent's; each widens the
                // last entry in every row above, which is the current chain of ancestors.
                if (parentColumnNumber < columnCounter)
                {
                    // Parent not founded yet

                    for (int rowNumber = 0; rowNumber < rowCounter - 1; rowNumber++)
                    {
                        ArrayList row = (ArrayList)this.content[rowNumber];
                        ((RangeHolder)row[row.Count - 1]).IncrementWidth();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("ExpandParentsWidth", ex);
            }
        }

        /// <summary>
        /// Example with HeadRows 2, top level A with children A1 and A2, then leaf B: A1 goes to
        /// row 2 column 1, A2 to column 2 and widens A to 2, B goes to row 1 column 3 and gets
        /// height 2; ids end as those of A1, A2, B.
        /// </summary>
        internal void Import(
            int rowCounter,
            XmlNodeList sourceHeadLevel,
            RawInput input,
            ArrayList elementIds,
            ref int columnCounter
        )
        {
            try
            {
                int parentColumnCounter = columnCounter;
                bool isFirstChild = true;

                rowCounter++;

                this.AddRow(rowCounter);

                for(int sourceHeadLevelNodeNumber=0;sourceHeadLevelNodeNumber<sourceHeadLevel.Count;sourceHeadLevelNodeNumber++)
                {
                    columnCounter = this.ComputeColumnCounter(
                        ref isFirstChild,
                        columnCounter
                    );
                    XmlElement currentElement = (XmlElement)sourceHeadLevel[sourceHeadLevelNodeNumber];

                    int columnIndex = this.AddRowItem(currentElement, columnCounter, rowCounter);

                    this.ExpandParentsWidth(rowCounter, columnCounter, parentColumnCounter);

                    var childElements = input.GetChildElements(currentElement);
                    if (childElements.Count == 0)
                    {
                        // A leaf at row r gets HeadRows - r extra rows so it reaches the last
                        // header row; at the deepest row that is 0.
                        int addition = input.HeadRows - rowCounter;

                        this.ExpandRowItemHeigh(columnIndex, rowCounter, addition);

                        elementIds.Add(input.GetPropertyIdValue(currentElement));
                    }
                    else
                    {
                        // The recursion advances columnCounter by reference, so the next sibling
                        // starts after this child's last leaf.
                        this.Import(rowCounter, childElements, input, elementIds, ref columnCounter);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Fill", ex);
            }
        }

        internal void Export(ExcelSheet excelSheet, int left, int top)
        {
            try
            {
                int row = 0;

                foreach (ArrayList rows in this.content)
                {
                    // row counts from 1, matching the header row offset used in FillHeadRange.
                    row++;

                    foreach (RangeHolder rangeHolder in rows)
                    {
                        this.FillHeadRange(excelSheet, left, top, rangeHolder, row);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Export", ex);
            }
        }

        internal void ApplyProperties(ExcelSheet excelSheet, int left, int top, int rowCount)
        {
            ApplyProperties(excelSheet, left, top, rowCount,false);
        }
        
        internal void ApplyProperties(ExcelSheet excelSheet, int left, int top, int rowCount, bool head)
        {
            // Uses only the entries of the last header row, each as a column one cell wide and
            // rowCount rows tall starting at top.
            foreach (RangeHolder rangeHolder in (ArrayList)this.content[this.content.Count - 1])
            {
                Rectangle rect = new Rectangle(left + rangeHolder.Position - 1, top, 1, rowCount);
                ExcelRange range = excelSheet.CreateRange(rect);

                Property property = new Property();
                property.Apply(range, rangeHolder.Data);

                if (head)
                {
                    range.HorizontalAlign = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                    range.VerticalAlign = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
                }
                range.Close();
            }
        }

        private void FillHeadRange(ExcelSheet sheet, int left, int top, RangeHolder rangeHolder, int row)
        {
            try
            {
                // Example: left 2, top 5, Position 1, row 1 and width 2 give the cells B5:C5.
                Rectangle rect = new Rectangle(left + rangeHolder.Position - 1, top + row - 1, rangeHolder.Width, rangeHolder.Height);
                ExcelRange range = sheet.CreateRange(rect);

                range.Text = rangeHolder.Data.GetAttribute(AttributeNames.Name);
                range.AddBorder();
                Property property = new Property();
                property.Apply(range, rangeHolder.Data);
                // Only spans of more than one cell are merged.
                if ((rangeHolder.Width > 1 || rangeHolder.Height > 1))
                    range.Merge = true;
                
                range.Close();
                
            }
            catch (Exception ex)
            {
                throw new Exception("FillHeadRange", ex);
            }
        }

        /// <summary>
        /// The first child of a level keeps the parent's column and each later child takes the next
        /// one; isFirstChild belongs to a single Import call.
        /// </summary>
        private int ComputeColumnCounter(ref bool isFirstChild, int columnCounter)
        {
            try
            {
                if (isFirstChild)
                {
                    isFirstChild = false;
                }
                else
                {
                    columnCounter++;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("ComputeColumnCounter", ex);
            }

            return columnCounter;
        }
    }
}
