using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BDConfigTepl;
using PlatformTools.ext;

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

/// <summary>
/// Загрузчик содержимого: shows an editor taken out of its tab in a window of its own, loading it
/// first when it was not loaded; the callback gets the editor's control back when the window
/// closes.
/// </summary>
public class ContentLoader
{
    private readonly NodeEditorBase editor;
    private readonly Control host;
    private readonly string caption;

    public ContentLoader(NodeEditorBase editor, Control host, string caption)
    {
        this.editor = editor;
        this.host = host;
        this.caption = caption ?? editor.GetTitle();
    }

    public Form Window { get; private set; }

    public void Start(PlatformTools.ext.ContentPanelBase.LoadedCallback callback)
    {
        Window = new Form { Text = caption, Owner = GuiHelper.MainForm, Size = new Size(640, 480), StartPosition = FormStartPosition.CenterParent, ShowInTaskbar = false };
        var panel = new ContentPanelBase(Window, DockStyle.Fill) { Text = caption };
        host.Dock = DockStyle.Fill;
        host.Parent = panel;
        Window.FormClosed += (sender, e) =>
        {
            host.Parent = null;
            callback(host);
            Window.Dispose();
        };
        Window.Show();
        if (editor.GetTabState() == TabState.NotLoaded)
        {
            editor.SetTabState(TabState.Loading);
            new UiBackgroundProcess(Window, editor.Commit, null, success => editor.SetTabState(success ? TabState.Loaded : TabState.NotLoaded), caption, true);
        }
    }
}

/// <summary>
/// Параметры программы: the settings of the settings file that the program reads; OK writes them
/// to the file.
/// </summary>
public class SettingsForm : Form
{
    private readonly CheckBox hideToTray = new CheckBox { Text = "Сворачивать в область уведомлений при закрытии", Checked = LayoutHelper.HideToTrayOnClose() };
    private readonly CheckBox confirmSave = new CheckBox { Text = "Спрашивать о сохранении настроек при выходе", Checked = LayoutHelper.ConfirmSaveOnExit() };
    private readonly CheckBox saveData = new CheckBox { Text = "Записывать данные в БД при выходе", Checked = LayoutHelper.SaveDataOnExit() };
    private readonly CheckBox showInput = new CheckBox { Text = "Показывать диалоги ввода", Checked = LayoutHelper.ShowInputDialogs() };
    private readonly CheckBox analyticsAll = new CheckBox { Text = "Аналитика по всем параметрам базы", Checked = LayoutHelper.GetAnalyticsLoadAll() };
    private readonly ComboBox accuracy = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
    private readonly TextBox licensingHost = new TextBox { Text = LayoutHelper.GetLicensingHost() };
    private readonly NumericUpDown licensingPort = new NumericUpDown { Minimum = 1, Maximum = 65535, Value = LayoutHelper.GetPortNumber() };

    public SettingsForm()
    {
        Text = "Параметры";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MaximizeBox = MinimizeBox = ShowInTaskbar = false;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        // The analytics decimals: the parameters' own, or 0 to 6.
        accuracy.Items.Add("Как в параметре");
        for (int i = 0; i <= 6; i++)
            accuracy.Items.Add(i.ToString());
        accuracy.SelectedIndex = LayoutHelper.GetAnalyticsAccuracy().HasValue ? Math.Min(LayoutHelper.GetAnalyticsAccuracy().Value, 6) + 1 : 0;

        var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(8) };
        foreach (CheckBox box in new[] { hideToTray, confirmSave, saveData, showInput, analyticsAll })
        {
            box.AutoSize = true;
            table.Controls.Add(box);
            table.SetColumnSpan(box, 2);
        }
        foreach (var row in new[] { Tuple.Create("Точность аналитики", (Control)accuracy), Tuple.Create("Сервер лицензий", (Control)licensingHost), Tuple.Create("Порт сервера лицензий", (Control)licensingPort) })
        {
            table.Controls.Add(new Label { Text = row.Item1, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(row.Item2);
        }
        var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
        var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel };
        ok.Click += Ok_Click;
        var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
        buttons.Controls.AddRange(new Control[] { cancel, ok });
        table.Controls.Add(buttons);
        table.SetColumnSpan(buttons, 2);
        Controls.Add(table);
        AcceptButton = ok;
        CancelButton = cancel;
    }

    private void Ok_Click(object sender, EventArgs e)
    {
        LayoutHelper.SetHideToTrayOnClose(hideToTray.Checked);
        LayoutHelper.SetConfirmSaveOnExit(confirmSave.Checked);
        LayoutHelper.SetSaveDataOnExit(saveData.Checked);
        LayoutHelper.SetShowInputDialogs(showInput.Checked);
        LayoutHelper.SetAnalyticsLoadAll(analyticsAll.Checked);
        LayoutHelper.SetAnalyticsAccuracy(accuracy.SelectedIndex > 0 ? accuracy.SelectedIndex - 1 : (int?)null);
        LayoutHelper.SetLicensingHost(licensingHost.Text.Trim());
        LayoutHelper.SetPortNumber((int)licensingPort.Value);
        if (!LayoutHelper.SaveAll())
            GuiHelper.ShowDialog("При сохранении настроек программы произошла ошибка (см. журнал)!", false);
    }
}

/// <summary>
/// О программе: the product name and version of the program's assembly, with its icon.
/// </summary>
public class AboutForm : Form
{
    public AboutForm()
    {
        var assembly = typeof(AboutForm).Assembly;
        string product = ((System.Reflection.AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(System.Reflection.AssemblyProductAttribute)))?.Product ?? assembly.GetName().Name;
        Text = "О программе";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MaximizeBox = MinimizeBox = ShowInTaskbar = false;
        ClientSize = new Size(320, 110);
        Icon = Icon.ExtractAssociatedIcon(System.Reflection.Assembly.GetEntryAssembly().Location);
        Controls.Add(new PictureBox { Image = Icon?.ToBitmap(), Location = new Point(12, 12), Size = new Size(32, 32), SizeMode = PictureBoxSizeMode.Zoom });
        Controls.Add(new Label { Text = product + Environment.NewLine + "Версия " + assembly.GetName().Version, Location = new Point(56, 12), AutoSize = true });
        var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(233, 75) };
        Controls.Add(ok);
        AcceptButton = CancelButton = ok;
    }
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
