using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

/// <summary>
/// Панель из сворачиваемых разделов с заголовками.
/// </summary>
public sealed partial class ControlFilterHost
{
    private readonly Dictionary<string, object> settings = new Dictionary<string, object>();
    private readonly List<Section> sections = new List<Section>();
    private readonly ToolTip toolTip = new ToolTip();
    private readonly Label titleLabel;

    /// <summary>
    /// Раздел: a header strip above a body that holds the content.
    /// </summary>
    private sealed class Section
    {
        public Panel Frame;
        public Label Header;
        public Panel Body;
        public string Hint;
        /// <summary>
        /// The content's height when it was added: the body's height when expanded.
        /// </summary>
        public int ContentHeight;
        public bool Collapsed;
    }

    public ControlFilterHost()
    {
        Dock = DockStyle.Fill;
        titleLabel = new Label { TextAlign = ContentAlignment.MiddleLeft, Visible = false };
        titleLabel.Font = new Font(titleLabel.Font, FontStyle.Bold);
        titleLabel.Height = titleLabel.Font.Height + 8;
        Controls.Add(titleLabel);
    }

    /// <summary>
    /// Lets every message through: the sections handle their clicks in their own controls.
    /// </summary>
    public bool PreFilterMessage(ref Message m) => false;

    /// <summary>
    /// Adds a titled section holding the control below the others; the hint is the header's
    /// tooltip, and collapsed true starts it collapsed (null or false: expanded). The weight and
    /// the last seven arguments are not used.
    /// </summary>
    public void AddSection(Control content, string title, string hint, double weight, bool? collapsed,
        object p6, object p7, object p8, object p9, object p10, object p11, object p12)
    {
        var section = new Section { Hint = hint, ContentHeight = content.Height, Collapsed = collapsed == true };
        section.Header = new Label { Dock = DockStyle.Top, Height = Font.Height + 8, Text = title, TextAlign = ContentAlignment.MiddleLeft, Cursor = Cursors.Hand };
        section.Header.Click += (sender, e) => Toggle(section);
        section.Body = new Panel { Dock = DockStyle.Fill };
        content.Dock = DockStyle.Fill;
        section.Body.Controls.Add(content);
        section.Frame = new Panel();
        // The header is added last so that it docks first, at the top, and the body fills the rest.
        section.Frame.Controls.Add(section.Body);
        section.Frame.Controls.Add(section.Header);
        sections.Add(section);
        Controls.Add(section.Frame);
        Apply();
    }

    /// <summary>
    /// A click on a header collapses or expands its section, when collapsing is allowed.
    /// </summary>
    private void Toggle(Section section)
    {
        if (!Get("AllowCollapse", true))
            return;
        section.Collapsed = !section.Collapsed;
        Apply();
    }

    /// <summary>
    /// A section stays expanded while collapsing is not allowed.
    /// </summary>
    private bool IsCollapsed(Section section) => section.Collapsed && Get("AllowCollapse", true);

    private T Get<T>(string name, T defaultValue) => settings.TryGetValue(name, out object value) && value is T ? (T)value : defaultValue;

    /// <summary>
    /// Applies the settings that concern the title and the sections, then lays them out again.
    /// </summary>
    private void Apply()
    {
        titleLabel.Text = Get<string>("Title", null);
        titleLabel.Visible = !string.IsNullOrEmpty(titleLabel.Text);
        foreach (Section section in sections)
        {
            section.Header.Visible = Get("ShowHeaders", true);
            section.Header.BackColor = Get("HeaderColor", SystemColors.ActiveCaption);
            section.Header.ForeColor = SystemColors.ActiveCaptionText;
            section.Header.Padding = Get("HeaderPadding", new Padding(3, 0, 3, 0));
            section.Frame.BackColor = Get("ItemColor", Color.Empty);
            section.Frame.BorderStyle = Get("ShowBorders", false) ? BorderStyle.FixedSingle : BorderStyle.None;
            section.Body.Padding = Get("ContentPadding", Padding.Empty);
            section.Body.Visible = !IsCollapsed(section);
            toolTip.SetToolTip(section.Header, Get("ShowToolTips", true) ? section.Hint : null);
        }
        PerformLayout();
    }

    /// <summary>
    /// Stacks the title and the sections from the top, each section inside its item padding;
    /// the last one reaches down to the bottom when room is left.
    /// </summary>
    protected override void OnLayout(LayoutEventArgs e)
    {
        base.OnLayout(e);
        if (titleLabel == null)
            return;
        Padding item = Get("ItemPadding", Padding.Empty);
        int top = AutoScrollPosition.Y;
        if (!string.IsNullOrEmpty(titleLabel.Text))
        {
            titleLabel.SetBounds(0, top, ClientSize.Width, titleLabel.Height);
            top += titleLabel.Height;
        }
        for (int i = 0; i < sections.Count; i++)
        {
            Section section = sections[i];
            int height = (Get("ShowBorders", false) ? 2 : 0) + (Get("ShowHeaders", true) ? section.Header.Height : 0);
            top += item.Top;
            if (!IsCollapsed(section))
            {
                height += section.ContentHeight + section.Body.Padding.Vertical;
                if (i == sections.Count - 1)
                    height = Math.Max(height, ClientSize.Height - item.Bottom - top);
            }
            section.Frame.SetBounds(item.Left, top, ClientSize.Width - item.Horizontal, height);
            top += height + item.Bottom;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            toolTip.Dispose();
        base.Dispose(disposing);
    }

    private void Set(object value, [CallerMemberName] string name = null)
    {
        settings[name.Substring(3)] = value;
        Apply();
    }

    public void SetAutoArrange(bool value) => Set(value);
    public void SetAllowZoom(bool value) => Set(value);
    public void SetZoomInKeys(CanvasFlags value) => Set(value);
    public void SetZoomInStep(int value) => Set(value);
    public void SetZoomOutKeys(CanvasFlags value) => Set(value);
    public void SetZoomOutStep(int value) => Set(value);
    public void SetAllowScroll(bool value) => Set(value);
    public void SetTheme(object value) => Set(value);
    public void SetContentPadding(Padding value) => Set(value);
    public void SetHeaderColor(Color? value) => Set(value);
    public void SetHeaderPadding(Padding? value) => Set(value);
    public void SetItemPadding(Padding value) => Set(value);
    public void SetItemColor(Color? value) => Set(value);
    public void SetShowHeaders(bool value) => Set(value);
    public void SetShowBorders(bool value) => Set(value);
    public void SetTitle(string value) => Set(value);
    public void SetSplitterEnabled(bool value) => Set(value);
    public void SetTopPanelVisible(bool value) => Set(value);
    public void SetBottomPanelVisible(bool value) => Set(value);
    public void SetLeftPanelVisible(bool value) => Set(value);
    public void SetRightPanelVisible(bool value) => Set(value);
    public void SetSplitterCursor(Cursor value) => Set(value);
    public void SetSplitterVisible(bool value) => Set(value);
    public void SetSplitterWidth(int value) => Set(value);
    public void SetAllowResize(bool value) => Set(value);
    public void SetScrollMargin(Padding value) => Set(value);
    public void SetShowToolTips(bool value) => Set(value);
    public void SetAllowCollapse(bool value) => Set(value);
    public void SetLayout(object value) => Set(value);
    public void SetMinScale(double value) => Set(value);
    public void SetGridStep(int value) => Set(value);
    public void SetMaxWidth(int value) => Set(value);
    public void SetMaxHeight(int value) => Set(value);
    public void SetRowHeight(int value) => Set(value);
    public void SetScale(double value) => Set(value);
    public void SetReadOnly(bool value) => Set(value);
    public void SetAutoSizeItems(bool value) => Set(value);
    public void SetSnapToGrid(bool value) => Set(value);
    public void SetItemMargin(Padding? value) => Set(value);
    public void SetSplitterDistance(int value) => Set(value);
    public void SetShowGroups(bool value) => Set(value);
    public void SetShowItems(bool value) => Set(value);
    public void SetShowLabels(bool value) => Set(value);
    public void SetShowValues(bool value) => Set(value);
    public void SetShowGrid(bool value) => Set(value);
    public void SetSmoothScroll(bool value) => Set(value);
    public void SetAnimate(bool value) => Set(value);
    public void SetDoubleBuffering(bool value) => Set(value);
    public void SetWrapItems(bool value) => Set(value);
    public void SetFilterText(string value) => Set(value);
}
