using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed partial class PluginPage
{
    private sealed partial class ItemsPanel
    {
        /// <summary>
        /// Lays out a button a widget, with its description beside it.
        /// </summary>
        public void LayoutButtons()
        {
            SuspendLayout();
            foreach (Control control in Controls)
            {
                if (control is Button)
                    ((Button)control).Click -= OnButtonClick;
            }
            Controls.Clear();
            int top = 8;
            foreach (ConfigNodeBase item in items)
            {
                var button = new Button
                {
                    Text = item.GetTitle(),
                    Image = item.GetImage(),
                    ImageAlign = ContentAlignment.MiddleLeft,
                    TextImageRelation = TextImageRelation.ImageBeforeText,
                    TextAlign = ContentAlignment.MiddleLeft,
                    Tag = item,
                    Bounds = new Rectangle(8, top, 240, 28)
                };
                button.Click += OnButtonClick;
                Controls.Add(button);
                Controls.Add(new TextBox
                {
                    Text = item.GetDescription() ?? string.Empty,
                    ReadOnly = true,
                    BorderStyle = BorderStyle.None,
                    BackColor = BackColor,
                    Tag = item,
                    Bounds = new Rectangle(256, top + 7, Math.Max(ClientSize.Width - 264, 100), 16),
                    Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top
                });
                top += 34;
            }
            ResumeLayout();
        }

        /// <summary>
        /// Runs the widget's action on the page's nodes and marks its description as done.
        /// </summary>
        private void OnButtonClick(object sender, EventArgs e)
        {
            var item = (ConfigNodeBase)((Control)sender).Tag;
            item.RunWith(context, nodes);
            item.Run();
            foreach (Control control in Controls)
            {
                if (control is TextBox && control.Tag == item)
                    control.BackColor = Color.LightYellow;
            }
        }
    }
}
