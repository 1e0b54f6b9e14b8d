using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BDConfigTepl;

/// <summary>
/// Режим работы программы.
/// </summary>
public enum AppMode
{
    None,
    AssessmentOnline,
    AssessmentLocal,
    Configurator,
    /// <summary>
    /// The licensed products under the names the main window reads: the server works on the
    /// external database it was given, the client online, the configurator on its own.
    /// </summary>
    Server = AssessmentLocal,
    Client = AssessmentOnline,
    Standalone = Configurator,
    TerminalClient,
    SimpleModem,
    Admin,
    LIGHT,
    PROGRAMMIST,
    Restricted,
    USPD_MONITOR,
    enRunResource
}

/// <summary>
/// Состояние загрузки вкладки.
/// </summary>
public enum TabState
{
    NotLoaded,
    Loading,
    Loaded
}

internal delegate void ListAdapterCallback(ViewContext view, ConfigTreeNode[] nodes);

/// <summary>
/// Заставка с ходом запуска поверх главного окна: the status text centred, an error in red.
/// The main window starts fully transparent, so the overlay makes its form opaque once it is
/// placed on it.
/// </summary>
public class ProgressOverlay : Control
{
    private string statusText = string.Empty;
    private bool statusIsError;

    public ProgressOverlay()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
    }

    /// <summary>
    /// May be called from any thread; it is shown on the UI thread.
    /// </summary>
    public void SetStatus(string text, bool showAsError)
    {
        if (InvokeRequired)
        {
            Invoke(new Action<string, bool>(SetStatus), text, showAsError);
            return;
        }
        statusText = text ?? string.Empty;
        statusIsError = showAsError;
        Invalidate();
    }

    public void SetStatus(string text)
    {
        SetStatus(text, false);
    }

    /// <summary>
    /// Показывает подключаемую базу данных.
    /// </summary>
    public void SetStatus(BDNode node)
    {
        SetStatus(node.DisplayName, false);
    }

    protected override void OnParentChanged(EventArgs e)
    {
        base.OnParentChanged(e);
        Form form = Parent as Form;
        if (form != null)
            form.Opacity = 1;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        TextRenderer.DrawText(e.Graphics, statusText, Font, ClientRectangle, statusIsError ? Color.Red : ForeColor,
            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
    }
}

/// <summary>
/// Логотип активности сессии в строке состояния (пустая заглушка).
/// </summary>
public class ActiveStatusLogo
{
    public ActiveStatusLogo(ToolStripStatusLabel label)
    {
        label.Image = new Bitmap(16, 16);
    }
}

public class SessionTransponder : IDisposable
{
    public SessionTransponder(BDConnectBase connection) => throw new NotImplementedException();

    public event EventHandler StateRequired;

    public void TextBoxBinding(Form form, ToolStripStatusLabel label, Action<string> handler, object state) => throw new NotImplementedException();
    public void Dispose() => throw new NotImplementedException();
}

public class ContentLoader
{
    public ContentLoader(NodeEditorBase editor, Control host, string caption) => throw new NotImplementedException();

    public void Start(PlatformTools.ext.ContentPanelBase.LoadedCallback callback) => throw new NotImplementedException();
}

public class SettingsForm : Form
{
}

public class AboutForm : Form
{
}

public class HistoryForm : Control
{
    public bool isHistory;

    public void UpdateTable(NodeConfig[] nodes) => throw new NotImplementedException();
    public void RebaseTable() => throw new NotImplementedException();
}

public static class Предметные_Области_и_Прикладные_Задачи_ПО
{
    /// <summary>
    /// The program's own folders must exist before it starts: they are made here when missing.
    /// Returns the error text, or null.
    /// </summary>
    public static string CheckStartConditions(Action<string> progress)
    {
        try
        {
            Program.EnsureDirectories();
            return null;
        }
        catch (Exception ex)
        {
            Logging.Logger.Error(ex, ex.Message);
            return ex.Message;
        }
    }
}

public static class EnumHelper<T>
{
    /// <summary>
    /// The value's Description, else its name.
    /// </summary>
    public static string FriendlyName(T value) => NodeConfig.GetEnumDiscription(typeof(T), value);
}

/// <summary>
/// Шаблон вывода блока: the tree whose root takes the nodes of one block type.
/// </summary>
public class BlockOutputTemplate
{
    private readonly TreeNode root;

    public BlockOutputTemplate(ViewContext view)
    {
        root = new ConfigTreeNode(view);
        view.SetRootNode(root);
    }

    public TreeNode GetTemplateType() => root;
}

/// <summary>
/// Вкладка общей конфигурации: the tree of one block type's template.
/// </summary>
public class TabContent : Control
{
    private readonly ViewContext view;
    private readonly BlockOutputTemplate template;

    public TabContent()
    {
        view = new ViewContext { Dock = DockStyle.Fill, View = View.Details, VirtualMode = true, OwnerDraw = true, ShowGroups = false };
        template = new BlockOutputTemplate(view);
        Controls.Add(view);
    }

    public BlockOutputTemplate GetBlockOutputTemplate() => template;

    /// <summary>
    /// Shows the template's nodes of the panel's configuration.
    /// </summary>
    public void ConfSelectedNode(object panel)
    {
        view.SmallImageList = Program.GetMainForm()?.BuildImageList();
        template.GetTemplateType().RefreshView(view);
    }
}

public class TaskListItem : NodeEditorBase
{
    public TaskListItem(TaskParametr[] tasks) : base(null, null) => throw new NotImplementedException();

    public override Control BuildControl(Control existingControl, ViewContext context, NodeConfig[] nodes) => throw new NotImplementedException();
    public override void Commit() => throw new NotImplementedException();
    public override bool IsReadOnlyView() => throw new NotImplementedException();
    public override bool UsesGridLayout() => throw new NotImplementedException();
}

public interface GridNode
{
    bool IsSeparator { get; }
    string HeaderText { get; }
    GridNode NextColumn();
}

/// <summary>
/// Структура многоуровневых заголовков колонок таблицы.
/// </summary>
public class GridStructure : GridNode
{
    public GridStructure(DataGridView grid) => throw new NotImplementedException();

    public bool IsMerge;
    public bool IsSeparator => throw new NotImplementedException();
    public string HeaderText => throw new NotImplementedException();

    public GridNode NextColumn() => throw new NotImplementedException();
    public void rw(Func<GridNode, int, bool> visitor) => throw new NotImplementedException();
    public void Clear() => throw new NotImplementedException();
}

public class ColumnNode : DataGridViewColumn, GridNode
{
    public int? aeg;
    public bool IsSeparator => throw new NotImplementedException();
    public string HeaderText => throw new NotImplementedException();

    public GridNode NextColumn() => throw new NotImplementedException();
}

public class DataGridViewEx : DataGridView
{
    public int lineWidth;

    public void SetCellComparer(Comparison<DataGridViewCell> comparer) => throw new NotImplementedException();
    public void SuspendHandleCreated() => throw new NotImplementedException();
    public void ResumeHandleCreated() => throw new NotImplementedException();
    public GridStructure GetColumnHeaders() => throw new NotImplementedException();
    public void AdjustColumnsWidth(int width) => throw new NotImplementedException();
}

public enum SlideOrientation
{
    Horizontal,
    Vertical
}

[Flags]
public enum CanvasFlags
{
    None = 0,
    Alt = 1,
    Shift = 2,
    Control = 4,
    Back = 8,
    MButton = 16
}

public static class CommonMethod
{
    public static void SetupAccuracy(int? accuracy) => throw new NotImplementedException();
}

public static class Calculator
{
    public class ConverterTo2<T>
    {
        public T Value;
    }
}

/// <summary>
/// Таблица аналитических параметров с фильтрами и страницами.
/// </summary>
public class dt : Control
{
    public dt(AnalyticsParametersNode node) => throw new NotImplementedException();

    public void aly(int documentId) => throw new NotImplementedException();
    public void aly(string groupType) => throw new NotImplementedException();
    public void aly(bool locked) => throw new NotImplementedException();
    public void aly(DateTime from) => throw new NotImplementedException();
    public bool aly(BDConnectBase connection, bool value) => throw new NotImplementedException();
    public void alz(int resourceType) => throw new NotImplementedException();
    public void alz(DateTime to) => throw new NotImplementedException();
    public void ama(int toolId) => throw new NotImplementedException();
    public int amb() => throw new NotImplementedException();
    public void amb(int pageIndex) => throw new NotImplementedException();
    public int amc() => throw new NotImplementedException();
    public void amc(int pageSize) => throw new NotImplementedException();
    public int? amd() => throw new NotImplementedException();
    public void amd(int sortOrder) => throw new NotImplementedException();
    public DateTime bkq() => throw new NotImplementedException();
    public DateTime bkv() => throw new NotImplementedException();
    public bool bkr() => throw new NotImplementedException();
    public bool bkx() => throw new NotImplementedException();
    public void bld() => throw new NotImplementedException();
    public void ble() => throw new NotImplementedException();
    public void blh(bool value) => throw new NotImplementedException();
}
