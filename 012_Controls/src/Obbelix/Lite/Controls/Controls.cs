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
        public enum GlyphState
        {
            enNone,
            enOpen,
            enClose
        }

        /// <summary>
        /// Fills a 9-pixel box centred in r with the brush; enOpen adds a border and a minus,
        /// enClose a border and a plus, enNone nothing more.
        /// </summary>
        protected void DrawExpansionGlyphManual(Graphics g, Rectangle r, GlyphState state, Brush brush)
        {
            var box = new Rectangle(r.X + (r.Width - 9) / 2, r.Y + (r.Height - 9) / 2, 8, 8);
            g.FillRectangle(brush, box.X, box.Y, 9, 9);
            if (state == GlyphState.enNone) return;
            g.DrawRectangle(Pens.Gray, box);
            int midX = box.X + 4, midY = box.Y + 4;
            g.DrawLine(Pens.Black, box.X + 2, midY, box.Right - 2, midY);
            if (state == GlyphState.enClose) g.DrawLine(Pens.Black, midX, box.Y + 2, midX, box.Bottom - 2);
        }
    }
}
