/*
 * Applies a fixed list of property handlers to a range from an XML element, each handler running
 * in array order with the same range and node. Apply does nothing for a null node, and the first
 * handler that throws stops the rest, wrapped with the message "Property.Apply". HeadData creates
 * a new instance for each header cell and each column it styles.
 */
#region Using

using System;
using BELRINIA.Office.Properties;

#endregion

namespace BELRINIA.Office
{
    /// <summary>
    /// Класс для Apply возможных свойств ColumnWidthProperty, TextColorProperty
    /// </summary>
    internal class Property
    {
        private readonly IApplyProperty[] properties;

        internal Property()
        {
            try
            {
                // Every instance builds all nine handlers here, so each Apply call sees the same
                // set in the same order.
                this.properties = new IApplyProperty[]{
                                             new TextColorProperty(),
                                             new BackgroundColorProperty(),
                                             new TextOrientationProperty(),
                                             new ColumnWidthProperty(),
                                             new FontNameProperty(),
                                             new FontSizeProperty(),
                                             new WrapTextProperty(),
                                             new TextAlignProperty(),
                                             new VerticalAlignProperty()
                                         };
            }
            catch (Exception ex)
            {
                throw new Exception("Property конструктор", ex);
            }
        }

        internal void Apply(ExcelRange range, System.Xml.XmlElement node)
        {
            try
            {
                if (node != null)
                {
                    foreach (IApplyProperty property in this.properties)
                    {
                        property.Apply(range, node);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Property.Apply", ex);
            }
        }
    }
}
