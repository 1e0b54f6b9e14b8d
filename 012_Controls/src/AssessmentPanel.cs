/*
 * Builds the main working panel: a left column with two virtual lists (the configuration tree in
 * tableBD and its connections in tableConnects), a tab area of node editors on the right, a main
 * menu and a status strip. Selecting nodes in the active list reaches UpdateTabs through the
 * ConfigTreeNode binding, and SelectionState throttles those updates to gaps of more than 500 ms.
 * A 200 ms timer flushes queued tree changes and re-applies a throttled selection. Editor tabs are
 * reused when a new editor is the same kind, dropped otherwise, and loaded on first activation by
 * a background process. A LicenseWatcher rechecks the license every few minutes, and Shutdown
 * releases editors and stops the watcher and any terminal session provider.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BDConfigTepl;
using BDConfigTepl.Assessment;
using Logging;
using PlatformTools;
using PlatformTools.ext;
using PlatformTools.Protection;

/// <summary>
/// Рабочая форма для конфигурации счетчиков
/// </summary>
internal sealed partial class AssessmentPanel : BaseControl
{
    /// <summary>
    /// Корень конфигурации
    /// </summary>
    public Nodes CurrentNode;

    /// <summary>
    /// Форма вкладок типов узлов
    /// </summary>
    private NodeTypeTabsForm _nodeTypeTabsForm;

    /// <summary>
    /// Формирователь обновления интерфейса с учетом выбранных счетчиков
    /// </summary>
    public SelectionState selection;

    /// <summary>
    /// Провайдер запросов состояния
    /// </summary>
    private SessionTransponder _sessionTransponder;

    /// <summary>
    /// Монитор проверки лицензии
    /// </summary>
    private LicenseWatcher _licenseWatcher;

    /// <summary>
    /// Индикатор статуса сессии
    /// </summary>
    private readonly ActiveStatusLogo _statusLogo;

    /// <summary>
    /// Owns the timer and both image lists created in InitializeComponent; Dispose releases them
    /// through this container.
    /// </summary>
    private IContainer components;
    private MenuStrip mainMenu;
    private ToolStripMenuItem ApplicationMenu;
    private ToolStripMenuItem ParametersFormMenu;
    private ToolStripSeparator applicationSeparator;
    private ToolStripMenuItem ExitMenuItem;
    private ToolStripMenuItem ServerMenu;
    private ToolStripMenuItem StopServerMenuItem;
    private ToolStripMenuItem ReinstallServerMenuItem;
    private ToolStripSeparator serverSeparator1;
    private ToolStripMenuItem DatabaseClientMenuItem;
    private ToolStripMenuItem ConfigFileMenuItem;
    private ToolStripSeparator serverSeparator2;
    private ToolStripMenuItem ClientConnectionMenuItem;
    private StatusStrip statusStrip;
    private ToolStripStatusLabel statusModeLabel;
    private ToolStripStatusLabel licenseStatusLabel;
    private ToolStripStatusLabel statusSpringLabel;
    private ToolStripStatusLabel lStateLogo;
    private Panel panelTemporary;
    private Button bActiveForm;
    private Panel pBottom;
    /// <summary>
    /// Its root node receives CurrentNode in OnParentChanged; it is the list that selection targets
    /// at first.
    /// </summary>
    private ViewContext tableBD;
    /// <summary>
    /// Its root node receives CurrentNode.Connects; its Resize event drives the collapse button
    /// text in panel_Resize.
    /// </summary>
    private ViewContext tableConnects;
    private ToolStripMenuItem ConfigurationTableMenu;
    private ToolStripMenuItem StartConfigurationTableMenu;
    /// <summary>
    /// Every tab's Tag holds its NodeEditorBase, set by InitTab; the selection, close and shutdown
    /// handlers cast Tag back to that type.
    /// </summary>
    private ExtTabControl tableTemporaryWorkTabControl;
    private ExtSplitter mainSplitter;
    private ExtSplitter connectsSplitter;

    /// <summary>
    /// Таймер для отображения таблицы
    /// </summary>
    private System.Windows.Forms.Timer _timerUpdateTabel;

    private ToolStripMenuItem HelpMenu;
    private ToolStripMenuItem AboutProgramMenuItem;
    private ToolStripMenuItem HelpMenuItem;
    private ToolStripSeparator helpSeparator;
    private ToolStripMenuItem ServiceMenu;
    private ToolStripMenuItem ExtraServiceMenuItem;
    private ToolStripMenuItem ProjectMenuItem;
    /// <summary>
    /// Visible only while NodeMenuFactory.SharedState.SequenceNumber is above zero; the timer tick
    /// toggles it and a click restores the full tree.
    /// </summary>
    private Button WorkspaceP1;
    private ToolStripStatusLabel StripStatusText;
    private ImageList iconImages;
    private ToolStripMenuItem LoadDataMenuItem;
    private ToolStripMenuItem FixVersionsMenuItem;
    private ImageList tabImages;

    /// <summary>
    /// InitializeComponent must run first because every later step uses the controls it creates.
    /// </summary>
    public AssessmentPanel()
    {
        InitializeComponent();

        // Wraps the status strip label so the session indicator can be driven from elsewhere.
        _statusLogo = new ActiveStatusLogo(lStateLogo);

        // Each list gets its own root node and image list before BindListView, so the binding has
        // a root to route selection changes into UpdateTabs.
        tableBD.SetRootNode(new ConfigTreeNode(tableBD));
        tableBD.SmallImageList = Program.GetMainForm().BuildImageList();
        ConfigTreeNode.BindListView(tableBD, true, UpdateTabs);
        // Registers the node-type set shown in tableBD, using the three type values as written and
        // no filter.
        ConfigTreeNode.TypeSets.Add(new NodeTypeSet(tableBD.GetRootNode(), (NodeConfig.TypeNodeConfig)1, (NodeConfig.TypeNodeConfig)9, (NodeConfig.TypeNodeConfig)8, null));

        tableConnects.SetRootNode(new ConfigTreeNode(tableConnects));
        tableConnects.SmallImageList = Program.GetMainForm().BuildImageList();
        ConfigTreeNode.BindListView(tableConnects, true, UpdateTabs);

        // Assigned only in the non-terminal branch, where both connection type sets share it.
        Func<NodeConfig, bool> filter;
        if (Program.GetStartupMode() == AppMode.TerminalClient)
        {
            // Terminal clients show an extra set in tableBD and hide the whole connections area,
            // both its splitter and the bottom panel.
            ConfigTreeNode.TypeSets.Add(new NodeTypeSet(tableBD.GetRootNode(), (NodeConfig.TypeNodeConfig)1, (NodeConfig.TypeNodeConfig)22, (NodeConfig.TypeNodeConfig)72, null));
            connectsSplitter.Visible = false;
            pBottom.Visible = false;
        }
        else
        {
            filter = null;
            if (Program.GetStartupMode() == AppMode.SimpleModem)
                filter = Handlers.NodeFilter ?? (Handlers.NodeFilter = new Func<NodeConfig, bool>(Handlers.Instance.MatchNode));
            ConfigTreeNode.TypeSets.Add(new NodeTypeSet(tableConnects.GetRootNode(), (NodeConfig.TypeNodeConfig)9, (NodeConfig.TypeNodeConfig)20, (NodeConfig.TypeNodeConfig)22, filter));
            ConfigTreeNode.TypeSets.Add(new NodeTypeSet(tableConnects.GetRootNode(), (NodeConfig.TypeNodeConfig)8, (NodeConfig.TypeNodeConfig)20, (NodeConfig.TypeNodeConfig)22, filter));
        }

        // Both images are taken by key from a freshly built image list, so they replace the
        // designer images set in InitializeComponent.
        ParametersFormMenu.Image = Program.GetMainForm().BuildImageList().Images[StringLookup.Get(-1511593779)];
        StartConfigurationTableMenu.Image = Program.GetMainForm().BuildImageList().Images[StringLookup.Get(-1511593758)];

        _nodeTypeTabsForm = new NodeTypeTabsForm(this);

        if (Program.GetStartupMode() == AppMode.TerminalClient)
        {
            // Stops one item short of the end: of the seven server items only the last,
            // ClientConnectionMenuItem, stays enabled in terminal mode.
            for (int i = 0; i < ServerMenu.DropDownItems.Count - 1; i++)
                ServerMenu.DropDownItems[i].Enabled = false;
        }

        // Uses the entry assembly's file icon; the menu item keeps no image when extraction yields
        // null.
        Icon icon = Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);
        if (icon != null)
            AboutProgramMenuItem.Image = icon.ToBitmap();

        UpdateLayoutActiveForm();

        // The watcher starts running at once, but its Run waits until CurrentNode is set.
        _licenseWatcher = new LicenseWatcher(this);
    }

    /// <summary>
    /// Runs on every parent change, including detach; CurrentNode must be set before the panel is
    /// attached, because the binding below reads CurrentNode.Connects.
    /// </summary>
    protected override void OnParentChanged(EventArgs e)
    {
        var session = new SessionContext();
        session.owner = this;

        // The session context is built before the base call, but it is only used in the terminal
        // branch further down.
        base.OnParentChanged(e);

        // Detaching leaves the layout, bindings and timer untouched.
        if (Parent == null)
            return;

        // A non-positive stored size falls back to width 300 and half the left panel's height; for
        // example stored (0, 0) with a 416 px panel becomes (300, 208).
        LayoutHelper.SetWindowSize(new Size(LayoutHelper.GetWindowSize().Width <= 0 ? 300 : LayoutHelper.GetWindowSize().Width, LayoutHelper.GetWindowSize().Height <= 0 ? panelTemporary.Height / 2 : LayoutHelper.GetWindowSize().Height));

        pBottom.Height = LayoutHelper.GetWindowSize().Height;

        panelTemporary.Width = LayoutHelper.GetWindowSize().Width;

        (tableBD.GetRootNode() as ConfigTreeNode).SetConfig(CurrentNode);
        (tableConnects.GetRootNode() as ConfigTreeNode).SetConfig(CurrentNode.Connects);

        // SelectionState is a struct held in a field, so calls must go through the field itself;
        // calling them on a local copy would change only the copy.
        selection.SetListView(tableBD);

        tableBD.Reset();

        // The timer starts only here, after both roots have their configuration, so ticks never
        // flush an unbound tree.
        _timerUpdateTabel.Enabled = true;

        switch (Program.GetStartupMode())
        {
            case AppMode.TerminalClient:
                // Terminal mode locates the database node and opens a session provider on its
                // connection; the status text handler is cached statically like the node filter.
                session.bdNode = Utils.Navigator.FindBDNode(CurrentNode);
                session.restoreNeeded = false;

                _sessionTransponder = new SessionTransponder(session.bdNode.BdIndo.ConnectBase);

                _sessionTransponder.StateRequired += session.OnStateRequired;
                _sessionTransponder.TextBoxBinding(Program.GetMainForm(), StripStatusText, Handlers.TextHandler ?? (Handlers.TextHandler = new Action<string>(Handlers.Instance.ShowSessionText)), null);
                return;
            case AppMode.SimpleModem:
                // SimpleModem hides the settings entry, its separator and the whole
                // configuration-table menu; other modes need no further setup.
                applicationSeparator.Visible = false;
                ParametersFormMenu.Visible = false;
                ConfigurationTableMenu.Visible = false;
                return;
        }
    }

    /// <summary>
    /// The close button is shown only for editors that report a grid layout; the Tag link is what
    /// every other handler relies on.
    /// </summary>
    private void InitTab(ExtTabControl.TabItem tab, NodeEditorBase content)
    {
        tab.Tag = content;
        tab.CloseButton.State = content.UsesGridLayout() ? ExtTabControl.TabObjectState.Visible : ExtTabControl.TabObjectState.Hidden;
    }

    /// <summary>
    /// New tabs are appended with the editor's title and image and wired to CloseButton_Click
    /// before InitTab stores the editor.
    /// </summary>
    private ExtTabControl.TabItem CreateTabPageEx(NodeEditorBase content, Control control)
    {
        var tab = tableTemporaryWorkTabControl.AddTab(control, content.GetTitle(), content.GetImage());
        tab.CloseButton.OnClick += CloseButton_Click;
        InitTab(tab, content);
        return tab;
    }

    /// <summary>
    /// The editor is released before its tab goes away; a negative index means the tab is no longer
    /// in the control and nothing is removed.
    /// </summary>
    private void RemoveTableTemporaryWork(ExtTabControl.TabItem tab)
    {
        NodeEditorBase content = tab.Tag as NodeEditorBase;
        content?.OnRelease();

        int index = tableTemporaryWorkTabControl.GetTabIndex(tab);
        if (index >= 0)
            tableTemporaryWorkTabControl.RemoveTab(index, true);
    }

    /// <summary>
    /// May be called from any thread: editor release is marshalled to the UI thread, while the
    /// provider and the watcher are stopped on the calling thread.
    /// </summary>
    public void Shutdown()
    {
        Action bind = FormClosingClear;

        Logger.Info(StringLookup.Get(-1511593741));

        if (InvokeRequired)
            Invoke(bind);
        else
            bind();

        // Если было соединение терминала с сервером
        if (_sessionTransponder != null)
        {
            Logger.Info(StringLookup.Get(-1511593796));
            _sessionTransponder.Dispose();
        }

        // Stop(false) also runs BeforeStopRequest, which wakes the watcher out of its wait.
        if (_licenseWatcher != null)
        {
            Logger.Info(StringLookup.Get(-1511593945));
            _licenseWatcher.Stop(false);
        }
    }

    /// <summary>
    /// One handler for every menu item, dispatching by sender identity; ApplicationMenu and
    /// ConfigurationTableMenu are wired to MouseEnter, so their dropdowns are rebuilt each time the
    /// pointer enters them.
    /// </summary>
    private void menu_Click(object o, EventArgs e)
    {
        // ОБЩИЕ
        if (o == ExitMenuItem)
            Program.GetMainForm().ExitApplication();

        // ПАРАМЕТРЫ - вызываем форму настроек
        else if (o == ParametersFormMenu)
        {
            using (var f = new SettingsForm())
                f.ShowDialog(Program.GetMainForm());
        }

        // СЕРВЕР
        else if (o == StopServerMenuItem)
        {
            // A null status from StopServer means the stop succeeded and this process ends; any
            // other value is shown as the error text.
            if (!GuiHelper.ShowDialogQuery(StringLookup.Get(-1511593482), true))
                return;

            string status = EmbeddedServer.StopServer(true);

            if (status != null)
                GuiHelper.ShowDialog(status, true);
            else
                ProcessHelper.Terminate();
        }
        else if (o == ReinstallServerMenuItem)
        {
            // Reinstall stops the server, then deletes its install directory; a failed delete only
            // shows a message, and the finally block restarts the process either way.
            if (!GuiHelper.ShowDialogQuery(StringLookup.Get(-1511590159), true))
                return;

            string status = EmbeddedServer.StopServer(true);

            if (status != null)
                GuiHelper.ShowDialog(status, true);
            else
            {
                try
                {
                    EmbeddedServer.RemoveInstallDirectory(false);
                }
                catch
                {
                    GuiHelper.ShowDialog(StringLookup.Get(-1511590006), true);
                }
                finally
                {
                    ProcessHelper.Restart();
                }
            }
        }
        else if (o == DatabaseClientMenuItem)
        {
            if (!EmbeddedServer.LaunchDatabaseClient(null))
                GuiHelper.ShowDialog(StringLookup.Get(-1511590039), false);
        }
        else if (o == ConfigFileMenuItem)
        {
            if (!EmbeddedServer.OpenConfigFile())
                GuiHelper.ShowDialog(StringLookup.Get(-1511590084), false);
        }
        else if (o == ClientConnectionMenuItem)
        {
            string status = EmbeddedServer.RegisterClientConnection();
            if (status != null)
                GuiHelper.ShowDialog(status, true);
        }

        // ТАБЛИЦА
        else if (o == ConfigurationTableMenu)
        {
            // Table setup is allowed in terminal mode, or otherwise only when the main form's
            // current view is at root level.
            StartConfigurationTableMenu.Enabled = Program.GetStartupMode() == AppMode.TerminalClient || Program.GetMainForm().GetCurrentView().GetContextLevel() == ContentPanelBase.ContextLevel.Root;

            // Deletes everything above the last item, StartConfigurationTableMenu, before the
            // entries are rebuilt.
            while (ConfigurationTableMenu.DropDownItems.Count > 1)
                ConfigurationTableMenu.DropDownItems.RemoveAt(0);

            var fill = new Action<NodeConfig, ViewContext>(FillConfigurationTableMenu);
            fill.Invoke(CurrentNode, tableBD);
            // Connection entries are added only when the configuration has a connections node.
            if (CurrentNode.Connects != null)
                fill.Invoke(CurrentNode.Connects, tableConnects);
        }
        else if (o == StartConfigurationTableMenu)
            _nodeTypeTabsForm.ShowDialog();

        // ПРОГРАММА
        else if (o == ApplicationMenu)
        {
            // Keeps the last three items (settings, separator, exit) and rebuilds the dynamic
            // entries above them from the root's database node.
            while (ApplicationMenu.DropDownItems.Count > 3)
                ApplicationMenu.DropDownItems.RemoveAt(0);

            FontHelper.BuildMenu(ApplicationMenu.DropDownItems, tableBD, new NodeConfig[] {CurrentNode.ParentBDNode}, true, 0, true);
        }

        // СПРАВКА
        else if (o == AboutProgramMenuItem)
        {
            using (var aboutProgram = new AboutForm())
                aboutProgram.ShowDialog();
        }
        else if (o == HelpMenuItem)
        {
            // The help file path is the reports folder joined with a looked-up name; a false
            // result from the launcher shows an error.
            if (!ProcessHelper.ExecuteProgramAsync(Program.GetReportsPath() + StringLookup.Get(-1511590843), null, null))
                GuiHelper.ShowDialog(StringLookup.Get(-1511590826), true);
        }

        // ПРОЕКТ
        else if (o == ProjectMenuItem)
        {
            // The project item is hidden by default, and its Tag is expected to hold a ProjectItem
            // whose folder name and two settings fill the command format.
            var project = ProjectMenuItem.Tag as ProjectItem;
            ProcessHelper.ExecuteProgramAsync(string.Format(StringLookup.Get(-1511590899), project.GetFile().Directory.Name, project.GetSettings().Get(StringLookup.Get(-1511590453)), project.GetSettings().Get(StringLookup.Get(-1511590436))), null, null);
        }

        // СЕРВИС
        else if (o == LoadDataMenuItem)
        {
            // loadError is read after LoadingForm.Show returns, so any error recorded by Load is
            // shown here.
            var loadState = new LoadState();
            loadState.loadError = null;
            LoadingForm.Show(Program.GetMainForm(), new Action(loadState.Load), StringLookup.Get(-1511590411), StringLookup.Get(-1511590510));
            if (loadState.loadError != null)
                GuiHelper.ShowDialog(loadState.loadError, true);
        }
        else if (o == FixVersionsMenuItem)
        {
            // The item hides itself after running, so it is available once per display.
            EmbeddedServer.StripBomFromVersions();
            FixVersionsMenuItem.Visible = false;
        }
    }

    /// <summary>
    /// Запоминаем размеры панелей при их изменении
    /// </summary>
    private void panel_Resize(object o, EventArgs e)
    {
        // tableConnects has zero height when the bottom panel is collapsed to its button; Tag 1
        // marks it expanded, and bActiveForm_Click reads that.
        if (o == tableConnects)
        {
            // Отображаем открытие/закрытие сворачивания формы
            var visible = tableConnects.Height > 0;
            bActiveForm.Tag = visible ? (object)1 : null;
            bActiveForm.Text = visible ? StringLookup.Get(-1511590536) : StringLookup.Get(-1511590583);

            // Запоминаем новое положение формы
            LayoutHelper.SetWindowSize(new Size(LayoutHelper.GetWindowSize().Width, pBottom.Height));
        }
        else if (o == panelTemporary)
        {
            // Only the width is stored for the left panel; the height part keeps its stored value.
            LayoutHelper.SetWindowSize(new Size(panelTemporary.Width, LayoutHelper.GetWindowSize().Height));
            panelTemporary.Invalidate();
        }
    }

    /// <summary>
    /// A non-null Tag (expanded, or the designer's initial string) shrinks the bottom panel to the
    /// button height, 21 px; otherwise it grows to half the left panel, e.g. 208 px of 416, in the
    /// animation steps given by 20.
    /// </summary>
    private void bActiveForm_Click(object o, EventArgs e)
    {
        // Графическое выполнение анимации процесса запуска эффекта смещения панели
        new SmoothEffect(pBottom, StringLookup.Get(-1511590613),
            bActiveForm.Tag != null ? bActiveForm.Height : panelTemporary.Height / 2,
            20, null, null);
    }

    /// <summary>
    /// Selecting in one list clears the other, so only one list holds a selection at a time.
    /// </summary>
    private void Table_MouseUp(ViewContext view, bool focused)
    {
        var context = new ListSelectContext();
        context.target = view;

        ViewContext other = tableBD;
        if (context.target == tableBD)
            other = tableConnects;
        other.SelectedObject = null;

        // When the active list changes, SetListView resets the throttle and the selection is
        // applied after a 10 ms delay rather than inside the event.
        if (selection.GetListView() != context.target)
        {
            selection.SetListView(context.target);
            UiBackgroundProcess.DelayExecute(this, new Action(context.ApplySelection), 10);
        }
    }

    /// <summary>
    /// Обработчик события - щелчок элемента в таблице
    /// </summary>
    /// <param name="v">Список</param>
    private void Table_MouseUp(object v, MouseEventArgs e)
    {
        // Mouse up and focus entry share one path; Click and Enter are both wired to
        // Table_GotFocus.
        Table_MouseUp((ViewContext)v, false);
    }

    /// <summary>
    /// Обработчик события - вход фокуса в список
    /// </summary>
    /// <param name="v">Список</param>
    private void Table_GotFocus(object v, EventArgs e)
    {
        Table_MouseUp((ViewContext)v, true);
    }

    /// <summary>
    /// Draws the header strip of the left panel, whose height is Padding.Top (24 px in the
    /// designer), above the configuration list.
    /// </summary>
    private void panelTemporary_Paint(object o, PaintEventArgs e)
    {
        Rectangle header = new Rectangle(0, 0, panelTemporary.Width - 2, panelTemporary.Padding.Top);
        using (var background = new SolidBrush(panelTemporary.BackColor))
            e.Graphics.FillRectangle(background, header);

        // Starting at x = -1 pushes the left edge out of view, and the short step at the top right
        // joins the splitter border.
        Point[] border =
        {
            new Point(-1, header.Height),
            new Point(-1, 0),
            new Point(header.Width - 1, 0),
            new Point(header.Width - 1, 1),
            new Point(header.Width, 1),
            new Point(header.Width, header.Height)
        };
        // The fill fades from the panel colour at the top to the list colour at the bottom of the
        // header.
        using (var gradient = new LinearGradientBrush(new Point(0, 0), new Point(0, header.Height), panelTemporary.BackColor, tableBD.BackColor))
            e.Graphics.FillPolygon(gradient, border);
        e.Graphics.DrawLines(ExtTabControl.BorderPen, border);

        // While a marked-node sequence is active, the title shows the marked-node count; otherwise
        // it shows a fixed caption.
        string title = NodeMenuFactory.SharedState.SequenceNumber > 0 && NodeMenuFactory.SharedState.MarkedNodes != null
            ? string.Format(StringLookup.Get(-1511591211), NodeMenuFactory.SharedState.MarkedNodes.Length)
            : StringLookup.Get(-1511590602);
        // The title is centred by subtracting half its measured width from the header's midpoint,
        // 3 px from the top.
        e.Graphics.DrawString(title, tableTemporaryWorkTabControl.tabs.Font, SystemBrushes.WindowText, header.Width / 2 - e.Graphics.MeasureString(title, tableTemporaryWorkTabControl.tabs.Font).Width / 2f, 3f);

        e.Graphics.DrawLine(ExtTabControl.BorderPen, new Point(header.Width, header.Height), new Point(header.Width, panelTemporary.Height));
    }

    /// <summary>
    /// Ignores senders that are not tab objects, tabs without content, and editors still loading,
    /// because those are mid-commit.
    /// </summary>
    private void CloseButton_Click(object o, EventArgs e)
    {
        var context = new TabCloseContext();
        context.owner = this;

        var tabObject = o as ExtTabControl.TabObject;
        if (tabObject == null)
            return;

        var tab = tabObject.OwnerObject as ExtTabControl.TabItem;
        if (tab == null)
            return;

        context.control = tab.Content;
        if (context.control == null)
            return;

        // The change count is captured with the context before the tab is removed, for use by the
        // load callback.
        context.changeCount = selection.GetChangeCount();
        context.content = (NodeEditorBase)tab.Tag;
        if (context.content.GetTabState() == TabState.Loading)
            return;

        tableTemporaryWorkTabControl.RemoveTab(tab);
        // If removal left nothing selected but tabs remain, the first tab is selected.
        if (tableTemporaryWorkTabControl.SelectedIndex < 0 && tableTemporaryWorkTabControl.TabCount > 0)
            tableTemporaryWorkTabControl.SelectedIndex = 0;

        // The loader caption is the editor title plus a separator and the selection label, or null
        // when there is no label.
        context.loader = new ContentLoader(context.content, context.control, selection.GetLabel() != null ? context.content.GetTitle() + StringLookup.Get(-1511591288) + selection.GetLabel() : null);
        context.loader.Start(new ContentPanelBase.LoadedCallback(context.OnLoaded));
        context.control.Visible = true;
    }

    /// <summary>
    /// Обновление вкладок по выбранным в таблице узлам
    /// </summary>
    private void UpdateTabs(ViewContext view, ConfigTreeNode[] nodes)
    {
        if (nodes == null || view != selection.GetListView())
            return;

        NodeConfig[] configs = ConfigTreeNode.ToNodeConfigs(nodes);
        if (!selection.Update(configs))
            return;

        // Editors are built for the type of the first selected node and get all selected configs.
        NodeEditorBase[] editors = NodeActionFactory.BuildNodeItems(configs[0].typ, configs);
        int selectedIndex = -1;

        // Walks tabs from last to first so removing tab i never shifts a tab still to be visited.
        for (int i = tableTemporaryWorkTabControl.TabCount - 1; i >= 0; i--)
        {
            NodeEditorBase editor = (NodeEditorBase)tableTemporaryWorkTabControl[i].Tag;
            for (int j = 0; j < editors.Length; j++)
            {
                if (editors[j] != null && NodeEditorBase.IsSameKind(editor, editors[j]))
                {
                    if (tableTemporaryWorkTabControl.SelectedIndex == i)
                        selectedIndex = i;

                    // Waits for a loading editor to finish; if a newer Update ran during the wait,
                    // the version differs and this older pass stops.
                    int version = selection.GetVersion();
                    while (editor.GetTabState() == TabState.Loading)
                        ProcessHelper.ThreadIdle();
                    if (version != selection.GetVersion())
                        return;

                    // A matching tab keeps its position and reuses its existing control; nulling
                    // the editor stops it being added again below.
                    tableTemporaryWorkTabControl[i].Content = editors[j].BuildControl(tableTemporaryWorkTabControl[i].Content, view, configs);
                    InitTab(tableTemporaryWorkTabControl[i], editors[j]);
                    editors[j] = null;
                    break;
                }
            }

            // Tag unchanged means no new editor matched, so the tab is removed.
            if (editor == tableTemporaryWorkTabControl[i].Tag)
            {
                RemoveTableTemporaryWork(tableTemporaryWorkTabControl[i]);
                // Removals happen below a recorded selection, so each shifts it down by one: kept
                // tab 3 with tab 1 removed becomes 2.
                if (selectedIndex > 0)
                    selectedIndex--;
            }
        }

        // Editors left without a matching tab are appended as new tabs.
        for (int k = 0; k < editors.Length; k++)
        {
            if (editors[k] != null)
                CreateTabPageEx(editors[k], editors[k].BuildControl(null, view, configs));
        }

        // Setting -1 first makes the final assignment differ from the current value even when the
        // index is the same, so the selection handler runs for the rebuilt tab.
        tableTemporaryWorkTabControl.SelectedIndex = -1;
        if (selectedIndex < 0 && tableTemporaryWorkTabControl.TabCount > 0)
            selectedIndex = 0;
        tableTemporaryWorkTabControl.SelectedIndex = selectedIndex;
    }

    /// <summary>
    /// Loads an editor on first activation: its content is swapped for a placeholder image, with
    /// the real control kept in the placeholder's Tag, and Commit runs in a background process.
    /// </summary>
    private void tableTemporaryWorkTabControl_SelectedIndexChanged(object o, EventArgs e)
    {
        var context = new TabSwitchContext();

        int index = tableTemporaryWorkTabControl.SelectedIndex;
        if (index < 0)
            return;

        context.tab = tableTemporaryWorkTabControl[index];
        context.content = (NodeEditorBase)context.tab.Tag;

        switch (context.content.GetTabState())
        {
            case TabState.NotLoaded:
                context.placeholder = new PictureBox
                {
                    Image = Resources3.Image22(),
                    SizeMode = PictureBoxSizeMode.CenterImage,
                    Dock = DockStyle.Fill,
                    Tag = context.tab.Content
                };
                context.tab.Content = context.placeholder;
                // The Loading state makes CloseButton_Click ignore this tab and makes UpdateTabs
                // wait before reusing it.
                context.content.SetTabState(TabState.Loading);
                new UiBackgroundProcess(this, new Action(context.content.Commit), null, new Action<bool>(context.OnCompleted), StringLookup.Get(-1511591274), true);
                break;
            // Already loaded editors get OnDeactivate; other states need no action.
            case TabState.Loaded:
                context.content.OnDeactivate();
                break;
        }
    }

    /// <summary>
    /// Runs every 200 ms once OnParentChanged has enabled it.
    /// </summary>
    private void _timerUpdateTabel_Tick(object o, EventArgs e)
    {
        // Обновляем таблицы
        ConfigTreeNode.FlushUiQueue(false, null);
        tableBD.Invalidate();
        tableConnects.Invalidate();

        // Applies a throttled selection: IsPending is true only after the 500 ms window has
        // passed, and resetting the list lets it report its selection again.
        if (selection.IsPending() && selection.GetListView() != null)
            selection.GetListView().Reset();

        bool visibleCountAll = NodeMenuFactory.SharedState.SequenceNumber > 0;
        // The button and the header title change together, so the header is repainted whenever the
        // button's visibility flips.
        if (visibleCountAll != WorkspaceP1.Visible)
        {
            WorkspaceP1.Visible = visibleCountAll;
            panelTemporary.Invalidate();
        }
    }

    /// <summary>
    /// Restores the full tree, ends the marked sequence, then reselects the nodes that had been
    /// marked and clears that list.
    /// </summary>
    private void WorkspaceP1_Click(object o, EventArgs e)
    {
        (tableBD.GetRootNode() as ConfigTreeNode).RestoreChildren();
        NodeMenuFactory.SharedState.SequenceNumber = 0;
        tableBD.GetRootNode().RefreshView(null);
        foreach (ConfigTreeNode node in NodeMenuFactory.SharedState.MarkedNodes)
            node.SetSelected(true);
        NodeMenuFactory.SharedState.MarkedNodes = null;
    }

    /// <summary>
    /// Releases the components container, which holds the timer and image lists.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Lays out the menu, status strip, left panel with both lists, splitters and the tab area;
    /// both lists run in virtual owner-draw Details mode, and the timer interval is set to 200 ms
    /// here.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        ComponentResourceManager resources = new ComponentResourceManager(typeof(AssessmentPanel));
        mainMenu = new MenuStrip();
        ApplicationMenu = new ToolStripMenuItem();
        ParametersFormMenu = new ToolStripMenuItem();
        applicationSeparator = new ToolStripSeparator();
        ExitMenuItem = new ToolStripMenuItem();
        ConfigurationTableMenu = new ToolStripMenuItem();
        StartConfigurationTableMenu = new ToolStripMenuItem();
        ServerMenu = new ToolStripMenuItem();
        StopServerMenuItem = new ToolStripMenuItem();
        ReinstallServerMenuItem = new ToolStripMenuItem();
        serverSeparator1 = new ToolStripSeparator();
        DatabaseClientMenuItem = new ToolStripMenuItem();
        ConfigFileMenuItem = new ToolStripMenuItem();
        serverSeparator2 = new ToolStripSeparator();
        ClientConnectionMenuItem = new ToolStripMenuItem();
        ServiceMenu = new ToolStripMenuItem();
        ExtraServiceMenuItem = new ToolStripMenuItem();
        LoadDataMenuItem = new ToolStripMenuItem();
        FixVersionsMenuItem = new ToolStripMenuItem();
        HelpMenu = new ToolStripMenuItem();
        HelpMenuItem = new ToolStripMenuItem();
        helpSeparator = new ToolStripSeparator();
        AboutProgramMenuItem = new ToolStripMenuItem();
        ProjectMenuItem = new ToolStripMenuItem();
        statusStrip = new StatusStrip();
        statusModeLabel = new ToolStripStatusLabel();
        licenseStatusLabel = new ToolStripStatusLabel();
        statusSpringLabel = new ToolStripStatusLabel();
        StripStatusText = new ToolStripStatusLabel();
        lStateLogo = new ToolStripStatusLabel();
        panelTemporary = new Panel();
        WorkspaceP1 = new Button();
        pBottom = new Panel();
        bActiveForm = new Button();
        tableTemporaryWorkTabControl = new ExtTabControl();
        _timerUpdateTabel = new System.Windows.Forms.Timer(components);
        iconImages = new ImageList(components);
        tabImages = new ImageList(components);
        mainSplitter = new ExtSplitter();
        tableBD = new ViewContext();
        connectsSplitter = new ExtSplitter();
        tableConnects = new ViewContext();
        mainMenu.SuspendLayout();
        statusStrip.SuspendLayout();
        panelTemporary.SuspendLayout();
        pBottom.SuspendLayout();
        ((ISupportInitialize)tableBD).BeginInit();
        ((ISupportInitialize)tableConnects).BeginInit();
        SuspendLayout();
        // 
        // mainMenu
        // 
        mainMenu.GripMargin = new Padding(2, 40, 0, 2);
        mainMenu.GripStyle = ToolStripGripStyle.Visible;
        mainMenu.Items.AddRange(new ToolStripItem[] {ApplicationMenu, ConfigurationTableMenu, ServerMenu, ServiceMenu, HelpMenu, ProjectMenuItem});
        mainMenu.Location = new Point(0, 0);
        mainMenu.Name = StringLookup.Get(-1511591250);
        mainMenu.Size = new Size(876, 24);
        mainMenu.TabIndex = 0;
        // 
        // ApplicationMenu
        // 
        ApplicationMenu.DropDownItems.AddRange(new ToolStripItem[] {ParametersFormMenu, applicationSeparator, ExitMenuItem});
        ApplicationMenu.Name = StringLookup.Get(-1511591233);
        ApplicationMenu.Size = new Size(48, 20);
        ApplicationMenu.Text = StringLookup.Get(-1511591350);
        ApplicationMenu.MouseEnter += menu_Click;
        // 
        // ParametersFormMenu
        // 
        ParametersFormMenu.Font = new Font(StringLookup.Get(-1511591333), 9f, FontStyle.Bold);
        ParametersFormMenu.Image = Resources3.Image15();
        ParametersFormMenu.Name = StringLookup.Get(-1511591324);
        ParametersFormMenu.ShortcutKeys = Keys.Control | Keys.P;
        ParametersFormMenu.Size = new Size(179, 22);
        ParametersFormMenu.Text = StringLookup.Get(-1511591308);
        ParametersFormMenu.Click += menu_Click;
        // 
        // applicationSeparator
        // 
        applicationSeparator.Name = StringLookup.Get(-1511591405);
        applicationSeparator.Size = new Size(176, 6);
        // 
        // ExitMenuItem
        // 
        ExitMenuItem.Image = Resources3.Image17();
        ExitMenuItem.Name = StringLookup.Get(-1511591394);
        ExitMenuItem.ShortcutKeys = Keys.Alt | Keys.F4;
        ExitMenuItem.Size = new Size(179, 22);
        ExitMenuItem.Text = StringLookup.Get(-1511591383);
        ExitMenuItem.Click += menu_Click;
        // 
        // ConfigurationTableMenu
        // 
        ConfigurationTableMenu.DropDownItems.AddRange(new ToolStripItem[] {StartConfigurationTableMenu});
        ConfigurationTableMenu.Name = StringLookup.Get(-1511591368);
        ConfigurationTableMenu.Size = new Size(86, 20);
        ConfigurationTableMenu.Text = StringLookup.Get(-1511590962);
        ConfigurationTableMenu.MouseEnter += menu_Click;
        // 
        // StartConfigurationTableMenu
        // 
        StartConfigurationTableMenu.Font = new Font(StringLookup.Get(-1511591333), 9f, FontStyle.Bold);
        StartConfigurationTableMenu.Name = StringLookup.Get(-1511590933);
        StartConfigurationTableMenu.ShortcutKeys = Keys.Control | Keys.Q;
        StartConfigurationTableMenu.Size = new Size(233, 22);
        StartConfigurationTableMenu.Text = StringLookup.Get(-1511591037);
        StartConfigurationTableMenu.Click += menu_Click;
        // 
        // ServerMenu
        // 
        ServerMenu.DropDownItems.AddRange(new ToolStripItem[] {StopServerMenuItem, ReinstallServerMenuItem, serverSeparator1, DatabaseClientMenuItem, ConfigFileMenuItem, serverSeparator2, ClientConnectionMenuItem});
        ServerMenu.Name = StringLookup.Get(-1511590998);
        ServerMenu.Size = new Size(77, 20);
        ServerMenu.Text = StringLookup.Get(-1511590983);
        // 
        // StopServerMenuItem
        // 
        StopServerMenuItem.Image = Resources3.Image18();
        StopServerMenuItem.Name = StringLookup.Get(-1511591088);
        StopServerMenuItem.Size = new Size(208, 22);
        StopServerMenuItem.Text = StringLookup.Get(-1511591061);
        StopServerMenuItem.Click += menu_Click;
        // 
        // ReinstallServerMenuItem
        // 
        ReinstallServerMenuItem.Image = Resources3.Image13();
        ReinstallServerMenuItem.Name = StringLookup.Get(-1511591168);
        ReinstallServerMenuItem.Size = new Size(208, 22);
        ReinstallServerMenuItem.Text = StringLookup.Get(-1511591144);
        ReinstallServerMenuItem.Click += menu_Click;
        // 
        // serverSeparator1
        // 
        serverSeparator1.Name = StringLookup.Get(-1511591107);
        serverSeparator1.Size = new Size(205, 6);
        // 
        // DatabaseClientMenuItem
        // 
        DatabaseClientMenuItem.Image = Resources3.Image10();
        DatabaseClientMenuItem.Name = StringLookup.Get(-1511591736);
        DatabaseClientMenuItem.Size = new Size(208, 22);
        DatabaseClientMenuItem.Text = StringLookup.Get(-1511591712);
        DatabaseClientMenuItem.Click += menu_Click;
        // 
        // ConfigFileMenuItem
        // 
        ConfigFileMenuItem.Image = Resources3.Image14();
        ConfigFileMenuItem.Name = StringLookup.Get(-1511591797);
        ConfigFileMenuItem.Size = new Size(208, 22);
        ConfigFileMenuItem.Text = StringLookup.Get(-1511591780);
        ConfigFileMenuItem.Click += menu_Click;
        // 
        // serverSeparator2
        // 
        serverSeparator2.Name = StringLookup.Get(-1511591859);
        serverSeparator2.Size = new Size(205, 6);
        // 
        // ClientConnectionMenuItem
        // 
        ClientConnectionMenuItem.Font = new Font(StringLookup.Get(-1511591333), 9f, FontStyle.Bold);
        ClientConnectionMenuItem.Image = Resources3.Image16();
        ClientConnectionMenuItem.Name = StringLookup.Get(-1511591848);
        ClientConnectionMenuItem.ShortcutKeys = Keys.Control | Keys.Alt | Keys.Q;
        ClientConnectionMenuItem.Size = new Size(208, 22);
        ClientConnectionMenuItem.Text = StringLookup.Get(-1511591822);
        ClientConnectionMenuItem.Click += menu_Click;
        // 
        // ServiceMenu
        // 
        ServiceMenu.DropDownItems.AddRange(new ToolStripItem[] {ExtraServiceMenuItem, LoadDataMenuItem, FixVersionsMenuItem});
        ServiceMenu.Name = StringLookup.Get(-1511591936);
        ServiceMenu.Size = new Size(95, 20);
        ServiceMenu.Text = StringLookup.Get(-1511591918);
        // 
        // ExtraServiceMenuItem
        // 
        ExtraServiceMenuItem.Image = Resources3.Image19();
        ExtraServiceMenuItem.Name = StringLookup.Get(-1511591891);
        ExtraServiceMenuItem.Size = new Size(308, 22);
        ExtraServiceMenuItem.Text = StringLookup.Get(-1511591484);
        ExtraServiceMenuItem.Visible = false;
        ExtraServiceMenuItem.Click += menu_Click;
        // 
        // LoadDataMenuItem
        // 
        LoadDataMenuItem.Image = Resources3.Image11();
        LoadDataMenuItem.Name = StringLookup.Get(-1511591429);
        LoadDataMenuItem.Size = new Size(308, 22);
        LoadDataMenuItem.Text = StringLookup.Get(-1511591538);
        LoadDataMenuItem.Click += menu_Click;
        // 
        // FixVersionsMenuItem
        // 
        FixVersionsMenuItem.Name = StringLookup.Get(-1511591577);
        FixVersionsMenuItem.Size = new Size(308, 22);
        FixVersionsMenuItem.Text = StringLookup.Get(-1511591559);
        FixVersionsMenuItem.Visible = false;
        FixVersionsMenuItem.Click += menu_Click;
        // 
        // HelpMenu
        // 
        HelpMenu.DropDownItems.AddRange(new ToolStripItem[] {HelpMenuItem, helpSeparator, AboutProgramMenuItem});
        HelpMenu.Name = StringLookup.Get(-1511591622);
        HelpMenu.Size = new Size(65, 20);
        HelpMenu.Text = StringLookup.Get(-1511588146);
        // 
        // HelpMenuItem
        // 
        HelpMenuItem.Image = Resources3.Image12();
        HelpMenuItem.Name = StringLookup.Get(-1511588127);
        HelpMenuItem.ShortcutKeys = Keys.F1;
        HelpMenuItem.Size = new Size(149, 22);
        HelpMenuItem.Text = StringLookup.Get(-1511588146);
        HelpMenuItem.Click += menu_Click;
        // 
        // helpSeparator
        // 
        helpSeparator.Name = StringLookup.Get(-1511588116);
        helpSeparator.Size = new Size(146, 6);
        // 
        // AboutProgramMenuItem
        // 
        AboutProgramMenuItem.Name = StringLookup.Get(-1511588097);
        AboutProgramMenuItem.Size = new Size(149, 22);
        AboutProgramMenuItem.Text = StringLookup.Get(-1511588215);
        AboutProgramMenuItem.Click += menu_Click;
        // 
        // ProjectMenuItem
        // 
        ProjectMenuItem.Alignment = ToolStripItemAlignment.Right;
        ProjectMenuItem.AutoToolTip = true;
        ProjectMenuItem.Font = new Font(StringLookup.Get(-1511591333), 9f, FontStyle.Bold);
        ProjectMenuItem.Image = Resources3.Image19();
        ProjectMenuItem.Name = StringLookup.Get(-1511588188);
        ProjectMenuItem.Size = new Size(59, 20);
        ProjectMenuItem.Text = StringLookup.Get(-1511588168);
        ProjectMenuItem.ToolTipText = StringLookup.Get(-1511588282);
        ProjectMenuItem.Visible = false;
        ProjectMenuItem.Click += menu_Click;
        // 
        // statusStrip
        // 
        statusStrip.Items.AddRange(new ToolStripItem[] {statusModeLabel, licenseStatusLabel, statusSpringLabel, StripStatusText, lStateLogo});
        statusStrip.Location = new Point(0, 440);
        statusStrip.Name = StringLookup.Get(-1511588225);
        statusStrip.ShowItemToolTips = true;
        statusStrip.Size = new Size(876, 24);
        statusStrip.TabIndex = 10;
        statusStrip.Text = StringLookup.Get(-1511588225);
        // 
        // statusModeLabel
        // 
        statusModeLabel.BorderSides = ToolStripStatusLabelBorderSides.Left;
        statusModeLabel.Name = StringLookup.Get(-1511588339);
        statusModeLabel.Size = new Size(106, 19);
        statusModeLabel.Text = StringLookup.Get(-1511588309);
        // 
        // licenseStatusLabel
        // 
        licenseStatusLabel.Name = StringLookup.Get(-1511587892);
        licenseStatusLabel.Size = new Size(89, 19);
        licenseStatusLabel.Text = StringLookup.Get(-1511587868);
        licenseStatusLabel.TextAlign = ContentAlignment.MiddleLeft;
        licenseStatusLabel.Click += licenseStatusLabel_Click;
        // 
        // statusSpringLabel
        // 
        statusSpringLabel.Name = StringLookup.Get(-1511587957);
        statusSpringLabel.Size = new Size(635, 19);
        statusSpringLabel.Spring = true;
        // 
        // StripStatusText
        // 
        StripStatusText.BorderSides = ToolStripStatusLabelBorderSides.Right;
        StripStatusText.Name = StringLookup.Get(-1511587939);
        StripStatusText.Size = new Size(77, 19);
        StripStatusText.Text = StringLookup.Get(-1511587919);
        StripStatusText.Visible = false;
        // 
        // lStateLogo
        // 
        lStateLogo.ImageScaling = ToolStripItemImageScaling.None;
        lStateLogo.IsLink = true;
        lStateLogo.Margin = new Padding(0, 3, 0, 0);
        lStateLogo.Name = StringLookup.Get(-1511588027);
        lStateLogo.Size = new Size(31, 21);
        lStateLogo.Text = StringLookup.Get(-1511588012);
        // 
        // panelTemporary
        // 
        panelTemporary.Controls.Add(WorkspaceP1);
        panelTemporary.Controls.Add(tableBD);
        panelTemporary.Controls.Add(connectsSplitter);
        panelTemporary.Controls.Add(pBottom);
        panelTemporary.Dock = DockStyle.Left;
        panelTemporary.Location = new Point(0, 24);
        panelTemporary.Name = StringLookup.Get(-1511587999);
        panelTemporary.Padding = new Padding(0, 24, 2, 0);
        panelTemporary.Size = new Size(300, 416);
        panelTemporary.TabIndex = 11;
        panelTemporary.Paint += panelTemporary_Paint;
        panelTemporary.Resize += panel_Resize;
        // 
        // WorkspaceP1
        // 
        WorkspaceP1.BackColor = Color.Transparent;
        WorkspaceP1.FlatAppearance.BorderSize = 0;
        WorkspaceP1.FlatAppearance.MouseDownBackColor = Color.FromArgb(240, 236, 168);
        WorkspaceP1.FlatAppearance.MouseOverBackColor = Color.FromArgb(240, 236, 168);
        WorkspaceP1.FlatStyle = FlatStyle.Flat;
        WorkspaceP1.Font = new Font(StringLookup.Get(-1511592056), 8.25f, FontStyle.Bold, GraphicsUnit.Point, 204);
        WorkspaceP1.Image = Resources3.Image02();
        WorkspaceP1.Location = new Point(0, 1);
        WorkspaceP1.Name = StringLookup.Get(-1511587975);
        WorkspaceP1.Size = new Size(23, 23);
        WorkspaceP1.TabIndex = 16;
        WorkspaceP1.TextImageRelation = TextImageRelation.ImageBeforeText;
        WorkspaceP1.UseVisualStyleBackColor = false;
        WorkspaceP1.Visible = false;
        WorkspaceP1.Click += WorkspaceP1_Click;
        // 
        // pBottom
        // 
        pBottom.Controls.Add(tableConnects);
        pBottom.Controls.Add(bActiveForm);
        pBottom.Dock = DockStyle.Bottom;
        pBottom.Location = new Point(0, 195);
        pBottom.Name = StringLookup.Get(-1511588073);
        pBottom.Size = new Size(298, 221);
        pBottom.TabIndex = 1;
        // 
        // bActiveForm
        // 
        bActiveForm.Dock = DockStyle.Top;
        bActiveForm.Font = new Font(StringLookup.Get(-1511593021), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
        bActiveForm.Location = new Point(0, 0);
        bActiveForm.Name = StringLookup.Get(-1511588051);
        bActiveForm.Size = new Size(298, 21);
        bActiveForm.TabIndex = 0;
        bActiveForm.Tag = StringLookup.Get(-1511594715);
        bActiveForm.Text = StringLookup.Get(-1511590536);
        bActiveForm.UseVisualStyleBackColor = true;
        bActiveForm.Click += bActiveForm_Click;
        // 
        // tableTemporaryWorkTabControl
        // 
        tableTemporaryWorkTabControl.BackColor = Color.FromArgb(238, 241, 242);
        tableTemporaryWorkTabControl.Dock = DockStyle.Fill;
        tableTemporaryWorkTabControl.EmptyMessage = StringLookup.Get(-1511588664);
        tableTemporaryWorkTabControl.EnableAero = true;
        tableTemporaryWorkTabControl.EnableEffects = true;
        tableTemporaryWorkTabControl.Images = tabImages;
        tableTemporaryWorkTabControl.Location = new Point(307, 24);
        tableTemporaryWorkTabControl.Name = StringLookup.Get(-1511588725);
        tableTemporaryWorkTabControl.Padding = new Padding(1, 0, 0, 0);
        tableTemporaryWorkTabControl.SelectedIndex = -1;
        tableTemporaryWorkTabControl.Size = new Size(569, 416);
        tableTemporaryWorkTabControl.TabIndex = 13;
        tableTemporaryWorkTabControl.TabPadding = 10;
        tableTemporaryWorkTabControl.OnSelectedIndexChanged += tableTemporaryWorkTabControl_SelectedIndexChanged;
        // 
        // _timerUpdateTabel
        // 
        _timerUpdateTabel.Interval = 200;
        _timerUpdateTabel.Tick += _timerUpdateTabel_Tick;
        // 
        // iconImages
        // 
        iconImages.ImageStream = (ImageListStreamer)resources.GetObject(StringLookup.Get(-1511588716));
        iconImages.TransparentColor = Color.Transparent;
        iconImages.Images.SetKeyName(0, StringLookup.Get(-1511588684));
        iconImages.Images.SetKeyName(1, StringLookup.Get(-1511588786));
        iconImages.Images.SetKeyName(2, StringLookup.Get(-1511588761));
        iconImages.Images.SetKeyName(3, StringLookup.Get(-1511588738));
        iconImages.Images.SetKeyName(4, StringLookup.Get(-1511588842));
        iconImages.Images.SetKeyName(5, StringLookup.Get(-1511588824));
        // 
        // tabImages
        // 
        tabImages.ImageStream = (ImageListStreamer)resources.GetObject(StringLookup.Get(-1511588416));
        tabImages.TransparentColor = Color.Transparent;
        tabImages.Images.SetKeyName(0, StringLookup.Get(-1511588384));
        tabImages.Images.SetKeyName(1, StringLookup.Get(-1511588353));
        tabImages.Images.SetKeyName(2, StringLookup.Get(-1511588457));
        // 
        // mainSplitter
        // 
        mainSplitter.BackColor = SystemColors.ControlDark;
        mainSplitter.FillAlpha = 0;
        mainSplitter.Location = new Point(300, 24);
        mainSplitter.MainColor = Color.FromArgb(238, 241, 242);
        mainSplitter.Name = StringLookup.Get(-1511588434);
        mainSplitter.Padding = new Padding(2);
        mainSplitter.Size = new Size(7, 416);
        mainSplitter.TabIndex = 14;
        mainSplitter.TabStop = false;
        // 
        // tableBD
        // 
        tableBD.BorderStyle = BorderStyle.None;
        tableBD.Dock = DockStyle.Fill;
        tableBD.EmptyListMsg = StringLookup.Get(-1511588544);
        tableBD.Location = new Point(0, 24);
        tableBD.Name = StringLookup.Get(-1511588481);
        tableBD.OwnerDraw = true;
        tableBD.SetNodeChangedHandler(null);
        tableBD.ShowGroups = false;
        tableBD.Size = new Size(298, 164);
        tableBD.TabIndex = 3;
        tableBD.UseCompatibleStateImageBehavior = false;
        tableBD.View = View.Details;
        tableBD.VirtualMode = true;
        tableBD.Click += Table_GotFocus;
        tableBD.Enter += Table_GotFocus;
        tableBD.MouseUp += Table_MouseUp;
        // 
        // connectsSplitter
        // 
        connectsSplitter.BackColor = SystemColors.ControlDark;
        connectsSplitter.Dock = DockStyle.Bottom;
        connectsSplitter.FillAlpha = 0;
        connectsSplitter.Location = new Point(0, 188);
        connectsSplitter.MainColor = Color.FromArgb(208, 223, 231);
        connectsSplitter.MinSize = 21;
        connectsSplitter.Name = StringLookup.Get(-1511588589);
        connectsSplitter.Padding = new Padding(2);
        connectsSplitter.Size = new Size(298, 7);
        connectsSplitter.TabIndex = 15;
        connectsSplitter.TabStop = false;
        // 
        // tableConnects
        // 
        tableConnects.BorderStyle = BorderStyle.None;
        tableConnects.Dock = DockStyle.Fill;
        tableConnects.EmptyListMsg = StringLookup.Get(-1511588572);
        tableConnects.Location = new Point(0, 21);
        tableConnects.Name = StringLookup.Get(-1511589159);
        tableConnects.OwnerDraw = true;
        tableConnects.SetNodeChangedHandler(null);
        tableConnects.ShowGroups = false;
        tableConnects.Size = new Size(298, 200);
        tableConnects.TabIndex = 1;
        tableConnects.UseCompatibleStateImageBehavior = false;
        tableConnects.View = View.Details;
        tableConnects.VirtualMode = true;
        tableConnects.Click += Table_GotFocus;
        tableConnects.Enter += Table_GotFocus;
        tableConnects.MouseUp += Table_MouseUp;
        tableConnects.Resize += panel_Resize;
        // 
        // AssessmentPanel
        // 
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(tableTemporaryWorkTabControl);
        Controls.Add(mainSplitter);
        Controls.Add(panelTemporary);
        Controls.Add(statusStrip);
        Controls.Add(mainMenu);
        Name = StringLookup.Get(-1511589136);
        Size = new Size(876, 464);
        mainMenu.ResumeLayout(false);
        mainMenu.PerformLayout();
        statusStrip.ResumeLayout(false);
        statusStrip.PerformLayout();
        panelTemporary.ResumeLayout(false);
        pBottom.ResumeLayout(false);
        ((ISupportInitialize)tableBD).EndInit();
        ((ISupportInitialize)tableConnects).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }

    /// <summary>
    /// Показ подсказки о состоянии лицензии
    /// </summary>
    private void licenseStatusLabel_Click(object o, EventArgs e)
    {
        // Shows the label's tooltip text in a message box; null or blank text shows nothing.
        string text = licenseStatusLabel.ToolTipText;
        if (text == null)
            return;

        text = text.Trim();
        if (text.Length <= 0)
            return;

        MessageBox.Show(text, Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
    }

    /// <summary>
    /// Releases every editor from last tab to first, logging each one; the tabs themselves stay in
    /// the control.
    /// </summary>
    private void FormClosingClear()
    {
        for (int i = tableTemporaryWorkTabControl.TabCount - 1; i >= 0; i--)
        {
            NodeEditorBase content = tableTemporaryWorkTabControl[i].Tag as NodeEditorBase;
            if (content != null)
            {
                Logger.Info(string.Format(StringLookup.Get(-1511589244), content.GetType().FullName, content.GetTitle()));
                content.OnRelease();
            }
        }
    }

    /// <summary>
    /// Inserts entries just above the trailing start item: with one item the index is 0, and after
    /// three entries are added the count is 4, so the next insert goes at 3.
    /// </summary>
    private void FillConfigurationTableMenu(NodeConfig item, ViewContext table)
    {
        FontHelper.BuildMenu(ConfigurationTableMenu.DropDownItems, table, new[] {item}, false, ConfigurationTableMenu.DropDownItems.Count <= 1 ? 0 : ConfigurationTableMenu.DropDownItems.Count - 1, true);
    }

    [Serializable]
    private sealed partial class Handlers
    {
        /// <summary>
        /// Static delegate caches, created once on first use and shared by every panel.
        /// </summary>
        public static Func<NodeConfig, bool> NodeFilter;
        public static Action<string> TextHandler;
        public static readonly Handlers Instance = new Handlers();
    }

    /// <summary>
    /// Фоновая проверка лицензии
    /// </summary>
    private sealed partial class LicenseWatcher : UiBackgroundProcess
    {
        /// <summary>
        /// Таймер сброса состояния
        /// </summary>
        private ManualResetEvent resetEvent;

        /// <summary>
        /// Конструктор - выполнение связи контекста и узла выполнения действия.
        /// </summary>
        /// <param name="panel">Установленный контекст</param>
        public LicenseWatcher(AssessmentPanel panel) : base(panel, null, false)
        {
            // The event starts unsignaled, so each wait in Run lasts its full random interval
            // unless a stop request sets it.
            resetEvent = new ManualResetEvent(false);
            Start(false);
        }

        /// <summary>
        /// The panel passed to the constructor, recovered from the base class's invoke context.
        /// </summary>
        AssessmentPanel Entries => (AssessmentPanel)invokeContext;

        /// <summary>
        /// Перед остановкой
        /// </summary>
        protected override bool BeforeStopRequest()
        {
            // The event is manual-reset and stays set afterwards, so every later wait returns at
            // once.
            resetEvent.Set(); // Вырываемся из цикла
            return base.BeforeStopRequest();
        }

        /// <summary>
        /// Выполнение
        /// </summary>
        protected override void Run()
        {
            // Polls once per second until the panel has a configuration, then checks the license
            // in an endless loop that only a thread abort ends.
            CheckRequest request;
            DescriptionRequest descriptionRequest;
            var context = new WatcherContext();
            context.watcher = this;
            bool aborted = false; // Задача прервалась
            BDNode nodeBD;
            BelriniaLicenseDescription description;
            Random nRandom = new Random();

            // Ожидаем начала работы
            // формы
            while (Entries.CurrentNode == null)
                Thread.Sleep(1000);

            // The license client is built once from the stored licensing host and port, and reused
            // on every round.
            context.license = new BelriniaLicense
            {
                LicensingHost = LayoutHelper.GetLicensingHost(),
                LicensingPort = LayoutHelper.GetPortNumber()
            };
            context.images = Entries.iconImages;
            context.statusLabel = Entries.licenseStatusLabel;

            nodeBD = Entries.CurrentNode.ParentBDNode;

            while (true)
            {
                try
                {
                    request = new CheckRequest();
                    request.context = context;
                    request.needsRecheck = false;

                    // The license is loaded and described only when project preparation succeeds;
                    // if the loaded info reports not loaded, it is tested instead.
                    if (request.context.license.PrepeaInfoProject(default(BelriniaSourceTest), nodeBD))
                    {
                        request.context.license.LoadLicensInfo();

                        if (!request.context.license.LicenseInfo.Loaded)
                            request.context.license.TestLicense();

                        try
                        {
                            descriptionRequest = new DescriptionRequest();
                            descriptionRequest.state = request;
                            description = descriptionRequest.state.context.license.LicenseDescription(nodeBD);

                            descriptionRequest.description = description.Description;

                            // Only the first character is lowercased, e.g. "Valid until" becomes
                            // "valid until"; blank text is left as is.
                            if (!string.IsNullOrWhiteSpace(descriptionRequest.description))
                                descriptionRequest.description = char.ToLowerInvariant(descriptionRequest.description[0]).ToString() + descriptionRequest.description.Substring(1);

                            // The description is also published statically for other code to read.
                            SharedLicenseState.licenseDescription = descriptionRequest.description;

                            descriptionRequest.hint = description.Hint;

                            // Any failure while describing the license is swallowed, so a status
                            // update still follows.
                            Invoke(new Action(descriptionRequest.ShowDescription));
                        }
                        catch
                        {
                        }
                    }

                    if (!request.needsRecheck)
                    {
                        // The status-update delegate is created once and cached in the shared
                        // context, so each round invokes the same instance on the UI thread.
                        Action action = request.context.pendingAction;
                        if (action == null)
                            request.context.pendingAction = action = new Action(request.context.UpdateStatus);
                        Invoke(action);
                    }
                    else if (request.context.license.LicenseInfo.Loaded && !request.context.license.CheckLicense())
                        Invoke(ActionCache.InvalidAction ?? (ActionCache.InvalidAction = new Action(ActionCache.Instance.OnInvalidLicense)));
                }
                catch (ThreadAbortException)
                {
                    // A thread abort is the only exit; the flag skips the wait in finally so the
                    // thread ends at once.
                    aborted = true;
                    break;
                }
                catch
                {
                }
                finally
                {
                    // Random.Next excludes its upper bound, so the wait is at least 180000 ms and
                    // below 300000 ms, cut short if the reset event is set.
                    if (!aborted)
                        resetEvent.WaitOne(nRandom.Next(180000, 300000)); // 3-5 минут
                }
            }
        }

        [Serializable]
        internal sealed partial class ActionCache
        {
            /// <summary>
            /// Cached UI-thread callback for an invalid license, created on first use.
            /// </summary>
            public static Action InvalidAction;
            public static readonly ActionCache Instance = new ActionCache();
        }

        internal sealed partial class WatcherContext
        {
            /// <summary>
            /// State shared by every round of one watcher: the status label, the license client and
            /// the cached status action.
            /// </summary>
            public ToolStripStatusLabel statusLabel;
            public BelriniaLicense license;
            public LicenseWatcher watcher;
            public ImageList images;
            public Action pendingAction;
        }

        internal sealed class CheckRequest
        {
            /// <summary>
            /// Per-round state; the round sets needsRecheck to false before each check.
            /// </summary>
            public bool needsRecheck;
            public WatcherContext context;
        }

        internal sealed partial class DescriptionRequest
        {
            /// <summary>
            /// Carries the lowercased description and hint to ShowDescription on the UI thread.
            /// </summary>
            public string description;
            public string hint;
            public CheckRequest state;
        }
    }

    private sealed partial class SessionContext
    {
        /// <summary>
        /// Bundles the panel and its database node for the terminal session provider's state
        /// requests.
        /// </summary>
        public AssessmentPanel owner;
        public bool restoreNeeded;
        public BDNode bdNode;
    }

    /// <summary>
    /// Состояние выбора узлов в таблице
    /// </summary>
    internal struct SelectionState
    {
        /// <summary>
        /// Time of the last Update call, accepted or not; DateTime.MinValue makes the next call
        /// count as expired.
        /// </summary>
        private DateTime _lastUpdate;
        private ViewContext _listView;
        private bool _pending;
        private int _changeCount;
        private int _version;
        private string _label;
        private NodeConfig[] _nodes;

        public int GetChangeCount()
        {
            return _changeCount;
        }

        private void SetChangeCount(int value)
        {
            _changeCount = value;
        }

        public int GetVersion()
        {
            return _version;
        }

        private void SetVersion(int value)
        {
            _version = value;
        }

        public string GetLabel()
        {
            return _label;
        }

        private void SetLabel(string value)
        {
            _label = value;
        }

        public NodeConfig[] GetNodes()
        {
            return _nodes;
        }

        private void SetNodes(NodeConfig[] value)
        {
            _nodes = value;
        }

        public ViewContext GetListView()
        {
            return _listView;
        }

        public void SetListView(ViewContext value)
        {
            // Switching lists clears any pending update and expires the window, so the next Update
            // from the new list is accepted at once.
            if (_listView == value)
                return;
            _listView = value;
            _pending = false;
            _lastUpdate = DateTime.MinValue;
        }

        private bool IsExpired()
        {
            // Expired means more than 500 ms since the last Update call.
            return DateTime.Now.Subtract(_lastUpdate).TotalMilliseconds > 500d;
        }

        public bool IsPending()
        {
            return _pending && IsExpired();
        }

        /// <summary>
        /// The finally block stamps every call, including rejected ones: calls at 0, 300 and 600 ms
        /// accept only the first, since each gap is at most 500 ms, and a pending update waits
        /// until calls pause.
        /// </summary>
        public bool Update(NodeConfig[] nodes)
        {
            try
            {
                if (!IsExpired())
                {
                    _pending = true;
                    return false;
                }
            }
            finally
            {
                _lastUpdate = DateTime.Now;
            }

            _pending = false;
            SetNodes(nodes);
            // The version rises once per accepted update; UpdateTabs compares it to notice that a
            // newer selection arrived during a wait.
            SetVersion(GetVersion() + 1);
            // The change count is the sum of node hash codes, so the same nodes in any order give
            // the same value.
            SetChangeCount(ComputeHash(nodes));

            // With several nodes, the label gives the count, a plural form picked by GetNumEnding,
            // and the type name of the first node.
            if (nodes.Length != 1)
            {
                string typeNodes = NodeConfig.GetEnumDiscription(typeof(NodeConfig.TypeNodeConfig), nodes[0].typ);
                string countNodes = StringHelper.GetNumEnding(nodes.Length, new[] {StringLookup.Get(-1511593119), StringLookup.Get(-1511593098), StringLookup.Get(-1511593207)});
                SetLabel(string.Format(StringLookup.Get(-1511593182), nodes.Length, countNodes, typeNodes));
                return true;
            }

            // A single node is labelled by its trimmed display name, or by a fixed caption when
            // that name is blank.
            SetLabel(nodes[0].DisplayName.Trim());
            if (string.IsNullOrWhiteSpace(GetLabel()))
                SetLabel(StringLookup.Get(-1511593162));
            return true;
        }

        /// <summary>
        /// Adds hash codes in any order; an empty array gives 0.
        /// </summary>
        public static int ComputeHash(NodeConfig[] nodes)
        {
            int result = 0;
            foreach (NodeConfig item in nodes)
                result += item.GetHashCode();
            return result;
        }
    }

    private sealed partial class LoadState
    {
        /// <summary>
        /// Set by Load when loading fails; null means success.
        /// </summary>
        public string loadError;
    }

    private sealed partial class TabCloseContext
    {
        /// <summary>
        /// Carries what the close handler's load callback needs: the panel, the editor, its
        /// control, the loader and the change count taken before loading.
        /// </summary>
        public AssessmentPanel owner;
        public int changeCount;
        public NodeEditorBase content;
        public Control control;
        public ContentLoader loader;
    }

    private sealed partial class ListSelectContext
    {
        /// <summary>
        /// Carries the newly active list into the delayed ApplySelection.
        /// </summary>
        public ViewContext target;
    }

    private sealed partial class TabSwitchContext
    {
        /// <summary>
        /// Holds the tab, its editor and the placeholder shown while Commit runs.
        /// </summary>
        public ExtTabControl.TabItem tab;
        public NodeEditorBase content;
        public PictureBox placeholder;
    }

    public sealed class SharedLicenseState
    {
        /// <summary>
        /// Starts empty and is replaced by the watcher on each round that produces a description.
        /// </summary>
        public static string licenseDescription = string.Empty;
    }
}
