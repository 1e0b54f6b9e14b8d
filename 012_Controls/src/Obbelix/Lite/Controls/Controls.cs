using System;
using System.Drawing;
using System.Windows.Forms;
using BrightIdeasSoftware;

namespace Obbelix.Lite.Controls
{
    /// <summary>
    /// Ячейка таблицы, объединяемая с соседними.
    /// </summary>
    public class ExtDataGridViewCell : DataGridViewTextBoxCell
    {
        public ExtDataGridViewCellMergeMode Merge { get; set; }
    }

    /// <summary>
    /// Отрисовка дерева со своими значками раскрытия.
    /// </summary>
    public class ExtTreeRenderer : TreeListView.TreeRenderer
    {
        public enum ih
        {
            enNone,
            enOpen,
            enClose
        }

        protected void DrawExpansionGlyphManual(Graphics g, Rectangle r, ih state, Brush brush) => throw new NotImplementedException();
    }
}
