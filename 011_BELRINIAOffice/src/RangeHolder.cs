/*
 * Holds one header cell for HeadData: a fixed start column, a width and height that start at 1
 * through the short constructor and grow while Import walks the tree, and the XML element whose
 * name attribute and properties are written later. IncrementWidth is called once per later child
 * beneath the cell, and AddHeight stretches a leaf down to the last header row.
 */
#region Using

using System.Xml;

#endregion

namespace BELRINIA.Office
{
    /// <summary>
    /// Хранит параметры для заполнения и форматирования ячейки
    /// </summary>
   public class RangeHolder 
    {
        private readonly int position;
        private int width;
        private int height;
        private readonly XmlElement data;

        public int Position 
        {
            get { return this.position; }
        }

        public int Width 
        {
            get { return this.width; }
        }

        public int Height 
        {
            get { return this.height; }
        }
        public XmlElement Data 
        {
            get { return this.data; }
        }

        public RangeHolder(int position, XmlElement properties) : this(position, 1, 1, properties)
        {
        }

        public RangeHolder(int position, int width, int height, XmlElement data)
        {
            this.position = position;
            this.width = width;
            this.data = data;
            this.height = height;
        }

        public void IncrementHeight()
        {
            this.height++;
        }

        public void AddHeight(int addition)
        {
            this.height += addition;
        }

        public void IncrementWidth()
        {
            this.width++;
        }

        public void AddWidth(int addition)
        {
            this.width += addition;
        }
    }
}
