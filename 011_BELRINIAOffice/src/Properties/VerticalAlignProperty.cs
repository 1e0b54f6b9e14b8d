/*
 * Sets the range's vertical alignment from this property's attribute, compared case-insensitively.
 */
using OfficeOpenXml;
using System;

namespace BELRINIA.Office.Properties
{
    public class VerticalAlignProperty :BELRINIA.Properties.verticalAlignProperty, IApplyProperty
    {
        public void Apply(ExcelRange range, System.Xml.XmlElement node)
        {
            String propertyValue = node.GetAttribute(this.Name);
            switch (propertyValue.ToLower())
            {
                case "top":
                    range.VerticalAlign = OfficeOpenXml.Style.ExcelVerticalAlignment.Top;
                    break;
                case "bottom":
                    range.VerticalAlign = OfficeOpenXml.Style.ExcelVerticalAlignment.Bottom;
                    break;
                // "middle" maps to Excel's Center.
                case "middle":
                    range.VerticalAlign = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
                    break;
                // Any other value, including a blank or missing attribute, also gives Center, so
                // vertical alignment is always set.
                default:
                    range.VerticalAlign = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
                    break;
            }
        }
    }
}
