/*
 * Lets a property apply its XML node value to an Excel range.
 */
using OfficeOpenXml;
using System.Xml;

namespace BELRINIA.Office.Properties
{
    public interface IApplyProperty : BELRINIA.Properties.IProperty
    {
        void Apply(ExcelRange range, System.Xml.XmlElement node);
    }
}
