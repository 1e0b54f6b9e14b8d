/*
 * Sets the range's horizontal alignment from this property's attribute, compared
 * case-insensitively.
 */
using OfficeOpenXml;
using System;

namespace BELRINIA.Office.Properties
{
    public class TextAlignProperty : BELRINIA.Properties.textAlignProperty, IApplyProperty
    {
        public void Apply(ExcelRange range, System.Xml.XmlElement node)
        {
            String propertyValue = node.GetAttribute(this.Name);
            // ToLower makes "Left" and "LEFT" reach the same case as "left".
            switch (propertyValue.ToLower())
            {
                case "left":
                    range.HorizontalAlign = OfficeOpenXml.Style.ExcelHorizontalAlignment.Left;
                    break;
                case "right":
                    range.HorizontalAlign = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;
                    break;
                case "center":
                    range.HorizontalAlign = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                    break;
                // Any other value, including a blank or missing attribute, falls back to Center,
                // so alignment is always set.
                default:
                    range.HorizontalAlign = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                        break;
            }
        }
    }
}
