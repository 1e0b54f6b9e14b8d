/*
 * Shows a docked, minimizable diagnostics panel that lists every connection read and USPD read of
 * the reader found for the configured node. Each row shows the read's state, query counts and byte
 * traffic, and the panel adds totals and a traffic graph. The constructor configures, connects and
 * starts a Starter, then subscribes to the reader's PointsAvailable and PointsMissing events.
 * Those events switch a one-second refresh timer on and off through deferred calls on the main
 * form. Each tick locks the reader, matches list rows to reads by Tag and rebuilds the totals. A
 * context menu lets the user start or stop, reconnect, wake or locate the selected read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Logging;
using PlatformTools.ext;
using ReaderTepl;

using BDConfigTepl;

/// <summary>
/// Panel with diagnostics of exchanging with devices
/// </summary>
public sealed partial class ConnectionStatusPanel : ContentPanelBase
{
    /// <summary>
    /// Object with which will be working
    /// </summary>
    private readonly Starter reader;

    /// <summary>
    /// Parent node of all
    /// </summary>
    private readonly BDNode dbNode;

    /// <summary>
    /// Previous state of data thrafic meter 
    /// </summary>
    private Point _thrafic;

    /// <summary>
    /// Owns the timer and context menu, which are created with it in InitializeComponent, so
    /// Dispose releases them together.
    /// </summary>
    private IContainer components;
    /// <summary>
    /// Each row's Tag is the ConnectRead it shows; timer_Tick matches rows to reads by reference
    /// through it, and the context menu handlers read it back.
    /// </summary>
    private ListView lvConnectReads;
    private ColumnHeader chObject;
    private ColumnHeader chState;
    private ColumnHeader chQueries;
    private ColumnHeader chRx;
    private ColumnHeader chTx;
    private ColumnHeader chMissing;
    private GroupBox gbStatistics;
    private Label stmOutputCnt;
    private Label stmInputCnt;
    private Label stmTotalMissingQueryCnt;
    private Label stmTotalSentQueryCnt;
    private Label stmAccptQueryCnt;
    private Label stmObjectCount;
    private System.Windows.Forms.Timer timer;
    private ContextMenuStrip cmsReads;
    private ToolStripMenuItem miStartStop;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripMenuItem miRestart;
    private Panel pnlDataReceived;
    private Label lblDataReceived;
    private PictureBox pbDataReceived;
    private Panel pnlBottom;
    private GroupBox gbThrafic;
    /// <summary>
    /// Receives one sample per tick: the change in total received and sent bytes since the previous
    /// tick.
    /// </summary>
    private WaveformGraph metThrafic;
    private ToolStripMenuItem miShowInTree;
    private ToolStripMenuItem miWakeup;

    /// <summary>
    /// Base constructor
    /// </summary>
    /// <param name="owner"></param>
    public ConnectionStatusPanel(Control owner, BDNode dbNode)
        : base(owner, DockStyle.Bottom)
    {
        // A null node is rejected up front because every reader lookup below goes through it.
        if (null == dbNode)
            throw new ArgumentNullException("dbNode");
        this.dbNode = dbNode;

        Minimizeable = true;
        Text = "Диагностика";
        reader = new Starter();
        MinimumSize = new Size(300, 200);
        // Controls must exist before the image, double buffering and later calls touch them;
        // InitializeComponent also sets MinimumSize to 743x200, replacing the 300x200 set just
        // above.
        InitializeComponent();
        // The traffic baseline starts at zero, so the first graph sample after startup equals the
        // full totals at that tick.
        _thrafic = new Point(0, 0);
        pbDataReceived.Image = Resources3.Image20();
        GuiHelper.EnableDoubleBuffered(lvConnectReads);
        try
        {
            // The three steps run in order and each must report success; a false result becomes an
            // exception, so one handler logs it and shows an error dialog while the panel is still
            // created.
            if (!reader.SetStartConfig(this.dbNode))
                throw new InvalidOperationException(
                    "Не установлена конфигурация для старта");
            if (!reader.Connect())
                throw new InvalidOperationException(
                    "Не удалось установить соединение с конвертором интерфейса");
            if (!reader.Start())
                throw new InvalidOperationException(
                    "Не удалось запустить опрос устройств");
            // Subscribing only after Start succeeded means the found and missing events are wired
            // only for a started reader.
            SubscribeReader();
        }
        catch (Exception ex)
        {
            // Passing null only detaches this panel's handlers from whatever reader is currently
            // found; nothing is attached.
            SetReader(null);
            Logger.Error(ex, "Ошибка при активации провайдера данных");
            GuiHelper.ShowDialog("Ошибка при запуске считывания", true);
        }
    }

    /// <summary>
    /// Runs once, before the first instance is created or a static member is used, so the log
    /// settings file name and location are set before this class logs anything.
    /// </summary>
    static ConnectionStatusPanel()
    {
        LSettings.settingsFileName = "LogSettings.xml";
        LSettings.settingsLocation = Program.GetReportsPath();
    }

    #region Свойсва

    /// <summary>
    /// Чтец на <see cref="BDNode"/>
    /// </summary>
    public DirectReador GetReader()
    {
        // The reader is looked up by node on every call rather than kept in a field, so the result
        // can be null.
        return DirectReador.FindReader(dbNode);
    }

    /// <summary>
    /// Замена чтеца с переподпиской на его события
    /// </summary>
    private void SetReader(DirectReador value)
    {
        // Returns early when the found reader is already the requested one, so handlers are not
        // detached and reattached for no change.
        var current = GetReader();
        if (current == value)
            return;
        if (current != null)
        {
            current.PointsAvailable -= Reador_FoundReadsChanged;
            current.PointsMissing -= Reador_MissingReadsChanged;
        }
        if (value != null)
        {
            // The node is assigned to the reader returned by GetReader, and SubscribeReader then
            // attaches both handlers to that same lookup result.
            GetReader().DbNode = dbNode;
            SubscribeReader();
        }
    }

    /// <summary>
    /// Идёт ли у чтеца асинхронная загрузка
    /// </summary>
    public bool IsAsyncLoading()
    {
        // No reader or no task control counts as not loading; the result drives the loading
        // indicator's visibility on every tick.
        if (GetReader() == null
            || GetReader().TaskControl == null)
            return false;
        return GetReader().TaskControl.AsyncLoadWorking;
    }

    #endregion Свойсва

    /// <summary>
    /// Store new information about IoReador
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Reador_FoundReadsChanged(object sender, EventArgs e)
    {
        // The work is deferred through UiBackgroundProcess.DelayExecute against the main form with
        // an argument of 10, instead of running inside the reader's event call.
        UiBackgroundProcess.DelayExecute(Program.GetMainForm(), _SetNewFoundReads, 10);
    }

    /// <summary>
    /// Store new information about IoReador while missing
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Reador_MissingReadsChanged(object sender, EventArgs e)
    {
        // Deferred the same way as the found-reads handler.
        UiBackgroundProcess.DelayExecute(Program.GetMainForm(), _SetNewMissingReads, 10);
    }

    /// <summary>
    /// Store new information about IoReador
    /// </summary>
    private void timer_Tick(object sender, EventArgs e)
    {
        // Index layout of totalTrafic: 0 accepted queries, 1 sent queries, 2 missing queries, 3
        // received bytes, 4 sent bytes; values are summed over all reads during the row loop.
        var counters = new
        {
            totalTrafic = new[] { 0, 0, 0, 0, 0 },
            currentTrafic = new[] { 0, 0, 0, 0, 0 },
        };

        // Waits at most 10 ms for the reader's lock; if another thread holds it, the whole tick is
        // skipped and rows and totals stay as they were until the next tick.
        if (!Monitor.TryEnter(GetReader(), 10))
            return;

        // BeginUpdate and EndUpdate keep the list from repainting for each added, changed or
        // removed row.
        lvConnectReads.BeginUpdate();
        try
        {
            
            // Connection reads come first, then USPD reads, so new rows are appended in that
            // order.
            var allReads = new List<ConnectRead>(GetReader().ConnectReads);
            allReads.AddRange(GetReader().UspdReads);
            // One flag per row that existed before this tick; rows created in the loop get indexes
            // past its end and so are not removed this tick.
            var matchedRows = new bool[lvConnectReads.Items.Count];

            foreach (var item in allReads)
            {
                //Object was updated?
                var notNew = false;
                // Fills one row from the current read and adds the read's numbers into the totals;
                // it runs for both matched and newly created rows.
                Action<ListViewItem> report = row =>
                    {
                        {
                            var queryRead = item as ConnParToConnRead;
                            // Only reads of this type add query counts; for other reads only the
                            // state and byte columns are refreshed.
                            if (null != queryRead && HasSentQueries(queryRead))
                            {
                                int apuQuery = queryRead.AmountApuQueries;
                                // Received queries are the APU queries minus missing packets, e.g.
                                // 50 queries with 3 missing packets gives 47.
                                int receivedApuQueries = apuQuery - queryRead.CountMissingPackets;
                                counters.totalTrafic[0] += apuQuery;
                                counters.totalTrafic[1] += queryRead.TotalCountQueries;
                                counters.totalTrafic[2] += queryRead.TotalCountMissingQueries;
                                counters.currentTrafic[0] = receivedApuQueries;
                                counters.currentTrafic[1] = queryRead.CurrentMissingQueries;
                                counters.currentTrafic[2] = row.SubItems[2].Text.ToInt32() + queryRead.CurrentMissingQueries;
                                // Column 2 shows the running total of sent queries and column 5
                                // the running total of missing ones, matching the header order set
                                // in InitializeComponent.
                                row.SubItems[2].Text = queryRead.TotalCountQueries.ToString();
                                row.SubItems[5].Text = queryRead.TotalCountMissingQueries.ToString();
                            }
                            // Any state other than Working is shown as stopped.
                            row.SubItems[1].Text = item.State == ConnectRead.StateConnectRead.Working ? "Опрашивается" : "Остановлено";
                            row.SubItems[3].Text = item.RxBytes.ToTrafficString();
                            row.SubItems[4].Text = item.TxBytes.ToTrafficString();
                            // Adds the read's own byte counts, not the rounded cell text, into the
                            // panel totals.
                            counters.totalTrafic[3] += (int)item.RxBytes;
                            counters.totalTrafic[4] += (int)item.TxBytes;
                        }
                    };
                // A row matches when its Tag is this exact read object; the first match wins and
                // marks that row as kept.
                foreach (ListViewItem foundedItem in lvConnectReads.Items)
                {
                    if (foundedItem.Tag == item)
                    {
                        matchedRows[foundedItem.Index] = true;
                        notNew = true;
                        report(foundedItem);
                        break;
                    }
                }
                //Else object is new, create it
                if (!notNew)
                {
                    // New rows are named after the owning connection, prefixed with the USPD
                    // parent's name and a backslash when the parent is a USPD node, e.g. parent A
                    // and connection B give A\B.
                    var toAdd = item.OwnerConnect.DisplayName;
                    if (item.OwnerConnect.ParentConnects is USPDNode)
                        toAdd = ((USPDNode)item.OwnerConnect.ParentConnects).DisplayName + '\\' + toAdd;
                    var add = lvConnectReads.Items.Add(toAdd);
                    // Five empty sub-items make columns 1 to 5 exist before report writes to them
                    // by index.
                    for (int i = 0; i < 5; i++)
                        add.SubItems.Add(string.Empty);
                    add.Tag = item;
                    report(add);
                }
            }
            //Removing missing objects
            for (int i = matchedRows.Length - 1; i >= 0; --i)
                if (!matchedRows[i])
                    lvConnectReads.Items.RemoveAt(i);
        }
        finally
        {
            lvConnectReads.EndUpdate();
            // The lock taken by TryEnter is released here even if updating the rows throws.
            Monitor.Exit(GetReader());
        }
        // Labels are set after the lock is released, from the local totals gathered in the loop.
        stmObjectCount.Text = string.Format("Подключено объектов: {0}", lvConnectReads.Items.Count);
        stmAccptQueryCnt.Text = string.Format("Запросов ТУ принято: {0}", counters.totalTrafic[0]);
        stmTotalSentQueryCnt.Text = string.Format("Запросов ТУ отправлено: {0}", counters.totalTrafic[1]);
        stmTotalMissingQueryCnt.Text = string.Format("Запросов ТУ потеряно: {0}", counters.totalTrafic[2]);
        stmInputCnt.Text = string.Format("Входящий трафик: {0}", counters.totalTrafic[3].ToTrafficString());
        stmOutputCnt.Text = string.Format("Исходящий трафик: {0}", counters.totalTrafic[4].ToTrafficString());
        pnlDataReceived.Visible = IsAsyncLoading();
        {
            {
                // The graph sample is the growth since the previous tick: previous totals (1000,
                // 200) and new totals (1500, 260) give a sample of (500, 60), and the new totals
                // become the baseline.
                var newTrafic = new Point(counters.totalTrafic[3], counters.totalTrafic[4]);
                metThrafic.AddSample(new Point(
                    newTrafic.X - _thrafic.X,
                    newTrafic.Y - _thrafic.Y));
                _thrafic = newTrafic;
                // A positive maximum from the graph is appended to the group title as a traffic
                // string; zero or below leaves the plain title.
                var maxValue = metThrafic.GetMaxValue();
                if (maxValue > 0)
                {
                    gbThrafic.Text = string.Format("{0}: {1}", "Трафик со всех устройств",
                        PlatformTools.ext.StringHelper.ToTrafficString(maxValue));
                }
                else
                    gbThrafic.Text = "Трафик со всех устройств";
            }
        }
    }

    /// <summary>
    /// Prepare context menu for the selected object
    /// </summary>
    private void cmsReads_Opening(object sender, CancelEventArgs e)
    {
        // Opening is cancelled when nothing is selected or the row's Tag is not a ConnectRead, so
        // the menu only opens over a row that menuItem_Click can read.
        e.Cancel = lvConnectReads.SelectedItems.Count <= 0;
        if (e.Cancel)
            return;
        var read = lvConnectReads.SelectedItems[0].Tag as ConnectRead;
        if (null == read)
        {
            e.Cancel = true;
            return;
        }
        // Wake-up is offered only for reads that support it; the start/stop caption follows the
        // read's current state.
        miWakeup.Visible = read is RadioWakeableConnectRead;
        miStartStop.Text = read.State != ConnectRead.StateConnectRead.Working
            ? "Запустить опрос"
            : "Остановить опрос";
        // Because MultiSelect is off, passing the checks above leaves exactly one selected row
        // here.
        miShowInTree.Enabled = lvConnectReads.SelectedItems.Count == 1;
    }

    /// <summary>
    /// Execute context menu command for the selected object
    /// </summary>
    private void menuItem_Click(object sender, EventArgs e)
    {
        // Relies on the Opening handler having required a selected row before any item could be
        // clicked.
        var selectedRead = lvConnectReads.SelectedItems[0].Tag as ConnectRead;
        if (null == selectedRead)
            return;
        if (sender == miShowInTree)
        {
            NodeConfig node = selectedRead.OwnerConnect;
            // For a read under a USPD node, that USPD parent is selected in the tree instead of
            // the read's own node.
            if (node.ParentNode.typ == NodeConfig.TypeNodeConfig.USPDNODE)
                node = node.ParentNode;
            ConfigTreeNode.SelectInView(node, false);
            return;
        }
        // Wake-up only sets a flag on the read; the menu shows this item only for
        // RadioWakeableConnectRead, so the cast matches the read.
        if (sender == miWakeup)
        {
            ((RadioWakeableConnectRead)selectedRead).Wakeup = true;
            return;
        }
        // Start/stop and reconnect run ExecuteReadAction under a loading form, and the direct
        // timer_Tick call refreshes the list at once, even while the timer is disabled.
        LoadingForm.Show(this, () => ExecuteReadAction(sender, selectedRead), "Выполнение операции", null);
        timer_Tick(sender, e);
    }

    /// <summary>
    /// Subscribe on events of the reader
    /// </summary>
    private void SubscribeReader()
    {
        // Each call adds both handlers again; the constructor calls it after a successful start
        // and SetReader calls it after detaching.
        GetReader().PointsAvailable += Reador_FoundReadsChanged;
        GetReader().PointsMissing += Reador_MissingReadsChanged;
    }

    /// <summary>
    /// Go to base class and start collecting information
    /// </summary>
    private void _SetNewFoundReads()
    {
        // Minimizes the panel, starts the one-second refresh timer, then starts polling again
        // through a loading form.
        Mode = ContextLevel.Minimized;
        timer.Enabled = true;
        LoadingForm.Show(this, _StartPolling, "Старт сбора информации", "Инициализация объекта");
    }

    /// <summary>
    /// Start polling via the reader
    /// </summary>
    private void _StartPolling()
    {
        GetReader().Start();
    }

    /// <summary>
    /// Store new information about IoReador neae closing
    /// </summary>
    private void _SetNewMissingReads()
    {
        // Reverse of _SetNewFoundReads: stops refreshing and returns the panel to Normal mode.
        timer.Enabled = false;
        Mode = ContextLevel.Normal;
    }

    /// <summary>
    /// Stop polling and release the reader
    /// </summary>
    public void StopReader()
    {
        // Does nothing when no reader is found for the node.
        if (null == GetReader())
            return;
        try
        {
            // Stops the Starter created in the constructor; a failure is logged and reported, and
            // the finally block detaches the handlers either way.
            reader.Stop();
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Ошибка при останове процесса");
            GuiHelper.ShowDialog("Ошибка при останове процедуры опроса устройств - данные не обновляются",
                true);
        }
        finally
        {
            SetReader(null);
        }
    }

    protected override void Dispose(bool disposing)
    {
        // Disposing the container releases the timer and context menu created with it.
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Column order here fixes the sub-item indexes used in timer_Tick (0 object, 1 state, 2
    /// queries, 3 received, 4 sent, 5 missing); all four menu items share menuItem_Click, which
    /// tells them apart by sender, and the timer ticks every 1000 ms but starts disabled.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        lvConnectReads = new ListView();
        chObject = new ColumnHeader();
        chState = new ColumnHeader();
        chQueries = new ColumnHeader();
        chRx = new ColumnHeader();
        chTx = new ColumnHeader();
        chMissing = new ColumnHeader();
        cmsReads = new ContextMenuStrip(components);
        miStartStop = new ToolStripMenuItem();
        miRestart = new ToolStripMenuItem();
        toolStripSeparator1 = new ToolStripSeparator();
        miShowInTree = new ToolStripMenuItem();
        gbStatistics = new GroupBox();
        stmOutputCnt = new Label();
        stmInputCnt = new Label();
        stmTotalMissingQueryCnt = new Label();
        stmTotalSentQueryCnt = new Label();
        stmAccptQueryCnt = new Label();
        stmObjectCount = new Label();
        timer = new System.Windows.Forms.Timer(components);
        pnlDataReceived = new Panel();
        lblDataReceived = new Label();
        pbDataReceived = new PictureBox();
        pnlBottom = new Panel();
        gbThrafic = new GroupBox();
        metThrafic = new WaveformGraph();
        miWakeup = new ToolStripMenuItem();
        cmsReads.SuspendLayout();
        gbStatistics.SuspendLayout();
        pnlDataReceived.SuspendLayout();
        ((ISupportInitialize)pbDataReceived).BeginInit();
        pnlBottom.SuspendLayout();
        gbThrafic.SuspendLayout();
        SuspendLayout();
        // 
        // lvConnectReads
        // 
        lvConnectReads.BorderStyle = BorderStyle.None;
        lvConnectReads.Columns.AddRange(new[] { chObject, chState, chQueries, chRx, chTx, chMissing });
        lvConnectReads.ContextMenuStrip = cmsReads;
        lvConnectReads.Dock = DockStyle.Fill;
        lvConnectReads.FullRowSelect = true;
        lvConnectReads.GridLines = true;
        lvConnectReads.HeaderStyle = ColumnHeaderStyle.Nonclickable;
        lvConnectReads.Location = new Point(0, 0);
        lvConnectReads.MultiSelect = false;
        lvConnectReads.Name = "lvConnectReads";
        lvConnectReads.Size = new Size(743, 140);
        lvConnectReads.TabIndex = 0;
        lvConnectReads.UseCompatibleStateImageBehavior = false;
        lvConnectReads.View = View.Details;
        // 
        // columns
        // 
        chObject.Text = "Объект";
        chObject.Width = 200;
        chState.Text = "Состояние";
        chState.Width = 125;
        chQueries.Text = "Запросы";
        chQueries.Width = 100;
        chRx.Text = "Входящий";
        chRx.Width = 100;
        chTx.Text = "Исходящий";
        chTx.Width = 100;
        chMissing.Text = "Потери";
        chMissing.Width = 100;
        // 
        // cmsReads
        // 
        cmsReads.Items.AddRange(new ToolStripItem[] { miStartStop, miRestart, toolStripSeparator1, miShowInTree, miWakeup });
        cmsReads.Name = "cmsReads";
        cmsReads.Size = new Size(213, 120);
        cmsReads.Opening += cmsReads_Opening;
        // 
        // miStartStop
        // 
        miStartStop.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
        miStartStop.Name = "miStartStop";
        miStartStop.Size = new Size(212, 22);
        miStartStop.Text = "Остановить опрос";
        miStartStop.Click += menuItem_Click;
        // 
        // miRestart
        // 
        miRestart.Name = "miRestart";
        miRestart.Size = new Size(212, 22);
        miRestart.Text = "Переподключить";
        miRestart.Click += menuItem_Click;
        // 
        // toolStripSeparator1
        // 
        toolStripSeparator1.Name = "toolStripSeparator1";
        toolStripSeparator1.Size = new Size(209, 6);
        // 
        // miShowInTree
        // 
        miShowInTree.Name = "miShowInTree";
        miShowInTree.Size = new Size(212, 22);
        miShowInTree.Text = "Показать в дереве";
        miShowInTree.Click += menuItem_Click;
        // 
        // gbStatistics
        // 
        gbStatistics.Controls.Add(stmOutputCnt);
        gbStatistics.Controls.Add(stmInputCnt);
        gbStatistics.Controls.Add(stmTotalMissingQueryCnt);
        gbStatistics.Controls.Add(stmTotalSentQueryCnt);
        gbStatistics.Controls.Add(stmAccptQueryCnt);
        gbStatistics.Controls.Add(stmObjectCount);
        gbStatistics.Dock = DockStyle.Left;
        gbStatistics.Location = new Point(0, 0);
        gbStatistics.Name = "gbStatistics";
        gbStatistics.Size = new Size(380, 60);
        gbStatistics.TabIndex = 1;
        gbStatistics.TabStop = false;
        gbStatistics.Text = "Статистика";
        // 
        // stmOutputCnt
        // 
        stmOutputCnt.AutoSize = true;
        stmOutputCnt.Location = new Point(231, 19);
        stmOutputCnt.Name = "stmOutputCnt";
        stmOutputCnt.Size = new Size(91, 13);
        stmOutputCnt.TabIndex = 5;
        stmOutputCnt.Text = "Исходящий трафик: 0";
        // 
        // stmInputCnt
        // 
        stmInputCnt.AutoSize = true;
        stmInputCnt.Location = new Point(231, 37);
        stmInputCnt.Name = "stmInputCnt";
        stmInputCnt.Size = new Size(109, 13);
        stmInputCnt.TabIndex = 4;
        stmInputCnt.Text = "Входящий трафик: 0";
        // 
        // stmTotalMissingQueryCnt
        // 
        stmTotalMissingQueryCnt.AutoSize = true;
        stmTotalMissingQueryCnt.Location = new Point(128, 37);
        stmTotalMissingQueryCnt.Name = "stmTotalMissingQueryCnt";
        stmTotalMissingQueryCnt.Size = new Size(65, 13);
        stmTotalMissingQueryCnt.TabIndex = 3;
        stmTotalMissingQueryCnt.Text = "Потеряно: 0";
        // 
        // stmTotalSentQueryCnt
        // 
        stmTotalSentQueryCnt.AutoSize = true;
        stmTotalSentQueryCnt.Location = new Point(128, 19);
        stmTotalSentQueryCnt.Name = "stmTotalSentQueryCnt";
        stmTotalSentQueryCnt.Size = new Size(52, 13);
        stmTotalSentQueryCnt.TabIndex = 2;
        stmTotalSentQueryCnt.Text = "Отправлено: 0";
        // 
        // stmAccptQueryCnt
        // 
        stmAccptQueryCnt.AutoSize = true;
        stmAccptQueryCnt.Location = new Point(6, 37);
        stmAccptQueryCnt.Name = "stmAccptQueryCnt";
        stmAccptQueryCnt.Size = new Size(95, 13);
        stmAccptQueryCnt.TabIndex = 1;
        stmAccptQueryCnt.Text = "Принято: 0";
        // 
        // stmObjectCount
        // 
        stmObjectCount.AutoSize = true;
        stmObjectCount.Location = new Point(6, 19);
        stmObjectCount.Name = "stmObjectCount";
        stmObjectCount.Size = new Size(83, 13);
        stmObjectCount.TabIndex = 0;
        stmObjectCount.Text = "Подключено объектов: 0";
        // 
        // timer
        // 
        timer.Interval = 1000;
        timer.Tick += timer_Tick;
        // 
        // pnlDataReceived
        // 
        pnlDataReceived.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        pnlDataReceived.Controls.Add(lblDataReceived);
        pnlDataReceived.Controls.Add(pbDataReceived);
        pnlDataReceived.Location = new Point(641, 23);
        pnlDataReceived.Name = "pnlDataReceived";
        pnlDataReceived.Size = new Size(82, 20);
        pnlDataReceived.TabIndex = 2;
        // 
        // lblDataReceived
        // 
        lblDataReceived.AutoSize = true;
        lblDataReceived.Location = new Point(23, 3);
        lblDataReceived.Name = "lblDataReceived";
        lblDataReceived.Size = new Size(54, 13);
        lblDataReceived.TabIndex = 1;
        lblDataReceived.Text = "Загрузка";
        // 
        // pbDataReceived
        // 
        pbDataReceived.Location = new Point(0, 0);
        pbDataReceived.Name = "pbDataReceived";
        pbDataReceived.Size = new Size(20, 20);
        pbDataReceived.TabIndex = 0;
        pbDataReceived.TabStop = false;
        // 
        // pnlBottom
        // 
        pnlBottom.Controls.Add(gbThrafic);
        pnlBottom.Controls.Add(gbStatistics);
        pnlBottom.Dock = DockStyle.Bottom;
        pnlBottom.Location = new Point(0, 140);
        pnlBottom.Name = "pnlBottom";
        pnlBottom.Size = new Size(743, 60);
        pnlBottom.TabIndex = 3;
        // 
        // gbThrafic
        // 
        gbThrafic.Controls.Add(metThrafic);
        gbThrafic.Dock = DockStyle.Fill;
        gbThrafic.Location = new Point(380, 0);
        gbThrafic.Name = "gbThrafic";
        gbThrafic.Size = new Size(363, 60);
        gbThrafic.TabIndex = 2;
        gbThrafic.TabStop = false;
        gbThrafic.Text = "Трафик со всех устройств";
        // 
        // metThrafic
        // 
        metThrafic.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        metThrafic.BackColor = Color.FromArgb(238, 241, 242);
        metThrafic.SetFillColor(Color.DarkGray);
        metThrafic.SetCapacity(1000);
        metThrafic.SetThirdPenColor(Color.Red);
        metThrafic.SetSecondPenColor(Color.Lime);
        metThrafic.SetFirstPenColor(Color.Yellow);
        metThrafic.Location = new Point(6, 19);
        metThrafic.Name = "metThrafic";
        metThrafic.Size = new Size(352, 35);
        metThrafic.TabIndex = 0;
        // 
        // miWakeup
        // 
        miWakeup.Name = "miWakeup";
        miWakeup.Size = new Size(212, 22);
        miWakeup.Text = "Разбудить";
        miWakeup.Click += menuItem_Click;
        // 
        // ConnectionStatusPanel
        // 
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        MinimumSize = new Size(743, 200);
        Controls.Add(pnlDataReceived);
        Controls.Add(lvConnectReads);
        Controls.Add(pnlBottom);
        Name = "ConnectionStatusPanel";
        Size = new Size(743, 200);
        cmsReads.ResumeLayout(false);
        gbStatistics.ResumeLayout(false);
        gbStatistics.PerformLayout();
        pnlDataReceived.ResumeLayout(false);
        pnlDataReceived.PerformLayout();
        ((ISupportInitialize)pbDataReceived).EndInit();
        pnlBottom.ResumeLayout(false);
        gbThrafic.ResumeLayout(false);
        ResumeLayout(false);
    }
}
