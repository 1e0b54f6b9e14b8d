/*
 * Wraps a fixed array of ConfigNodeBase widgets in one scrollable panel and presents it as a
 * single editor page. The read-only and grid-layout answers are combined from the widgets.
 * BuildControl hands back the same panel after storing the nodes and context, and OnRelease
 * disposes it.
 */
using System;
using System.Windows.Forms;
using Logging;
using PlatformTools.ext;
using BDConfigTepl;

/// <summary>
/// Control for viewing particular data of exchanging
/// </summary>
internal sealed partial class PluginPage : NodeEditorBase
{
    /// <summary>
    /// Controls with widgets
    /// </summary>
    private readonly ItemsPanel _viewControls;

    /// <summary>
    /// Конструктор
    /// </summary>
    public PluginPage(ConfigNodeBase[] newViewControls)
        :
        base("Main", Resources2.GetBitmap32())
    {
        if (newViewControls == null)
            throw new ArgumentNullException("newViewControls");
        _viewControls = new ItemsPanel(newViewControls) { Dock = DockStyle.Fill };
    }

    /// <summary>
    /// Read-only when any widget is; an empty array gives false.
    /// </summary>
    public override bool IsReadOnlyView()
    {
        foreach (var item in _viewControls.items)
        {
            if (item.IsReadOnlyView())
                return true;
        }
        return false;
    }
    /// <summary>
    /// Grid layout only when every widget uses it; an empty array gives true.
    /// </summary>
    public override bool UsesGridLayout()
    {
        foreach (var item in _viewControls.items)
        {
            if (!item.UsesGridLayout())
                return false;
        }
        return true;
    }

    /// <summary>
    /// existingControl is not used; each call returns the same panel instance carrying the latest
    /// nodes and context.
    /// </summary>
    public override Control BuildControl(Control existingControl, ViewContext context, NodeConfig[] nodes)
    {
        _viewControls.nodes = nodes;
        _viewControls.context = context;
        return _viewControls;
    }

    public override void Commit()
    {
        // LayoutButtons touches controls, so a call from another thread is marshalled with Invoke
        // onto the panel's thread.
        if (_viewControls.InvokeRequired)
            _viewControls.Invoke((Action)_viewControls.LayoutButtons);
        else
            _viewControls.LayoutButtons();
    }

    public override void OnDeactivate()
    {
        // Only direct TextBox children are reset to the parent's background color, so the panel
        // must already have a parent.
        foreach (Control item in _viewControls.Controls)
        {
            if (item is TextBox)
                item.BackColor = _viewControls.Parent.BackColor;
        }
    }

    /// <summary>
    /// Clear inner control
    /// </summary>
    public override void OnRelease()
    {
        _viewControls.Dispose();
    }

    /// <summary>
    /// Родительский элемент для контроллеров
    /// </summary>
    private sealed partial class ItemsPanel : ScrollableControl
    {
        /// <summary>
        /// Графический интерфейс
        /// </summary>
        public readonly ConfigNodeBase[] items;

        /// <summary>
        /// The points whence the objects to withhold was received
        /// </summary>
        public NodeConfig[] nodes;

        /// <summary>
        /// Under who spervision the set of objects is available
        /// </summary>
        public ViewContext context;

        /// <summary>
        /// Конструктор
        /// </summary>
        public ItemsPanel(ConfigNodeBase[] newSettingsWidgets)
        {
            AutoScroll = true;
            items = newSettingsWidgets;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Button click handlers are detached before the children are removed from
                // Controls.
                foreach (var item in Controls)
                {
                    if (item is Button)
                        ((Button)item).Click -= OnButtonClick;
                }
                Controls.Clear();
            }
            base.Dispose(disposing);
        }
    }
}
