/*
 * Copies this property's attribute from the XML node to the range's FontName; a blank or missing
 * attribute leaves the range unchanged.
 */
using OfficeOpenXml;
using System;

namespace BELRINIA.Office.Properties
{
    public class FontNameProperty : BELRINIA.Properties.FontNameProperty, IApplyProperty
    {
        public void Apply(ExcelRange range, System.Xml.XmlElement node)
        {
            String propertyValue = node.GetAttribute(this.Name);
            if (propertyValue.Trim().Length > 0)
            {
                range.FontName = propertyValue;
            }
        }
    }
}
