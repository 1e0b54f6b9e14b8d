/*
 * Parses this property's attribute with Boolean.Parse, which accepts "true" or "false" in any
 * case; blank leaves WrapText unchanged, other text throws FormatException.
 */
using OfficeOpenXml;
using System;

namespace BELRINIA.Office.Properties
{
    public class WrapTextProperty : BELRINIA.Properties.WrapTextProperty, IApplyProperty
    {
        public void Apply(ExcelRange range, System.Xml.XmlElement node)
        {
            String propertyValue = node.GetAttribute(this.Name);
            if (propertyValue.Trim().Length > 0)
            {
                range.WrapText = Boolean.Parse(propertyValue);
            }
        }
    }
}
