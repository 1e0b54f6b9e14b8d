using OfficeOpenXml;
using System;

namespace BELRINIA.Office.Properties
{
    /// <summary>
    /// A blank value sets AutoWidth to 0; a value that is not an integer throws.
    /// </summary>
    public class ColumnWidthProperty : BELRINIA.Properties.ColumnWidthProperty, IApplyProperty
    {
        public void Apply(ExcelRange range, System.Xml.XmlElement node)
        {
            String propertyValue = node.GetAttribute(this.Name);
            if (propertyValue.Trim().Length > 0)
            {
                range.Width = Int32.Parse(propertyValue);
            }
            else
            {
                range.AutoWidth = 0;
            }
        }
    }
}
