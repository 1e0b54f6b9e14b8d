/*
 * Copies this property's attribute from the XML node to the range's BackgroundColor, unless it is
 * blank or missing, which leaves the range unchanged.
 */
using OfficeOpenXml;
using System;

namespace BELRINIA.Office.Properties
{
    public class BackgroundColorProperty : BELRINIA.Properties.BackgroundColorProperty, IApplyProperty
    {
        public void Apply(ExcelRange range, System.Xml.XmlElement node)
        {
            String propertyValue = node.GetAttribute(this.Name);
            if (propertyValue.Trim().Length > 0)
            {
                range.BackgroundColor = propertyValue;
            }
        }
    }
}
