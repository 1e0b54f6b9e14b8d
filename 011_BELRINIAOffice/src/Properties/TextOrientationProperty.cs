/*
 * Reads this property's attribute as an InternalOrientation member name and assigns it to the
 * range's Orientation; a blank value leaves the range unchanged.
 */
using OfficeOpenXml;
using System;

namespace BELRINIA.Office.Properties
{
    public class TextOrientationProperty : BELRINIA.Properties.TextOrientationProperty, IApplyProperty
    {
        public void Apply(ExcelRange range, System.Xml.XmlElement node)
        {
            String propertyValue = node.GetAttribute(this.Name);
            if (propertyValue.Trim().Length > 0)
            {
                BELRINIA.Properties.InternalOrientation orientation = BELRINIA.Properties.InternalOrientation.Horizontal;
                // Enum.Parse here is case-sensitive; an unknown name throws, the empty catch
                // swallows it and Horizontal is applied instead.
                try
                {
                    orientation = (BELRINIA.Properties.InternalOrientation)Enum.Parse(typeof(BELRINIA.Properties.InternalOrientation), propertyValue);
                }
                catch { }
                range.Orientation = orientation;
            }
        }
    }
}
