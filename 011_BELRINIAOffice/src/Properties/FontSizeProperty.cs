/*
 * Parses this property's attribute as an integer font size for the range; blank leaves it
 * unchanged, and text like "10.5" throws FormatException.
 */
using OfficeOpenXml;
using System;

namespace BELRINIA.Office.Properties
{
    public class FontSizeProperty : BELRINIA.Properties.FontSizeProperty, IApplyProperty
    {
        public void Apply(ExcelRange range, System.Xml.XmlElement node)
        {
            String propertyValue = node.GetAttribute(this.Name);
            if (propertyValue.Trim().Length > 0)
            {
                range.FontSize = Int32.Parse(propertyValue);
            }
        }
    }
}
