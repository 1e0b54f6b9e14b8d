/*
 * Hosts the main window. It runs a startup sequence that checks start conditions, starts the
 * embedded server and connects to the database, shows progress on an overlay, and then swaps in
 * the assessment panel. Closing is staged: the window may hide to the tray, closing is refused
 * while startup runs (a non-null overlay Tag), and pending settings and data may be written. While
 * any thread-modal dialog is open, the client area is covered by a darkened screenshot, with
 * nesting tracked in modalDepth.
 */
using System;
using System.Collections;
using System.Windows.Forms;

internal sealed partial class MainForm2 : Form
{
    private ProgressOverlay progressOverlay;

    private AssessmentPanel assessmentPanel;

    private ImageList imageListCopy;

    /// <summary>
    /// Counts nested thread-modal dialogs so that only the outermost enter and leave add and remove
    /// the screenshot cover.
    /// </summary>
    private int modalDepth;

    /// <summary>
    /// Set by ExitApplication so that OnFormClosing skips hiding to the tray and carries out a real
    /// close.
    /// </summary>
    private bool exitRequested;

    private ConnectionStatusPanel currentView;

    private System.ComponentModel.IContainer components;

    private ImageList imageList;

    private System.Windows.Forms.ContextMenuStrip trayMenu;

    private System.Windows.Forms.ToolStripMenuItem showHideMenuItem;

    private System.Windows.Forms.ToolStripMenuItem exitMenuItem;

    private System.Windows.Forms.NotifyIcon notifyIcon;

    public MainForm2()
    {
        string name = "ru-RU";
        // The ru-RU culture is set before InitializeComponent so that the resource lookups made
        // there use it.
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(name);
        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(name);
        Application.CurrentCulture = new System.Globalization.CultureInfo(name);
        InitializeComponent();
        // RestoreWindow stays registered until OnFormClosed removes it.
        Program.AddExitHandler(RestoreWindow);
    }

    public ConnectionStatusPanel GetCurrentView()
    {
        return currentView;
    }

    private void SetCurrentView(ConnectionStatusPanel value)
    {
        currentView = value;
    }

    /// <summary>
    /// Builds the copy once, under a lock on the form, and returns the same instance on later
    /// calls; each bitmap is added in order with the key at the same index, so the keys set in
    /// InitializeComponent carry over.
    /// </summary>
    public ImageList BuildImageList()
    {
        lock (this)
        {
            if (imageListCopy == null)
            {
                imageListCopy = new ImageList();
                imageListCopy.ImageSize = imageList.ImageSize;
                imageListCopy.ColorDepth = imageList.ColorDepth;
                int index = 0;
                foreach (System.Drawing.Bitmap current in imageList.Images)
                {
                    imageListCopy.Images.Add(current);
                    // index++ reads the key at the current index before advancing, which keeps it
                    // in step with the image just added.
                    imageListCopy.Images.SetKeyName(index, imageList.Images.Keys[index++]);
                }
            }
        }

        return imageListCopy;
    }

    public bool HasConfigPanel()
    {
        // True once OnStartupFinished has attached the assessment panel as the first control;
        // OnFormClosed uses this to skip saving after a failed start.
        return Controls.Count > 0 && Controls[0] is AssessmentPanel;
    }

    public void ExitApplication()
    {
        exitRequested = true;
        Close();
    }

    private static void SetFormsVisible(bool value)
    {
        // Covers every form in Application.OpenForms, so hiding to the tray and showing again
        // include open dialogs as well as this window.
        IEnumerator enumerator = Application.OpenForms.GetEnumerator();
        while (enumerator.MoveNext())
        {
            Form form = (Form)enumerator.Current;
            form.Visible = value;
        }
    }

    [Aladdin.HASP.Envelope.EnvelopeMethodProtectionAttributes(Protect = true)]
    private void OnShown(object sender, System.EventArgs e)
    {
        NodeMenuFactory.RegisterProvider();
        ViewContext.TreeRendererType = typeof(ColoredTreeRenderer);
        Application.EnterThreadModal += OnEnterThreadModal;
        Application.LeaveThreadModal += OnLeaveThreadModal;
        assessmentPanel = new AssessmentPanel
        {
            Dock = DockStyle.Fill
        };
        progressOverlay = new ProgressOverlay
        {
            Tag = 0
        };
        progressOverlay.SetStatus("", showAsError: false);
        // The Tag is replaced by the background process object. OnFormClosing treats any non-null
        // Tag as startup still running and refuses to close until OnStartupFinished sets it back
        // to null. RunStartup, ShowOverlay and OnStartupFinished are the process callbacks.
        progressOverlay.Tag = new PlatformTools.ext.UiBackgroundProcess(this, RunStartup, ShowOverlay, OnStartupFinished, "Подключение к MS SQL Server", true);
    }

    [Aladdin.HASP.Envelope.EnvelopeMethodProtectionAttributes(Protect = true)]
    private void OnEnterThreadModal(object sender, System.EventArgs e)
    {
        // The short-circuit skips the counter when the client area is empty. Example: first enter,
        // 0 > 0 is false, the counter becomes 1 and the cover is built; a nested enter sees 1 > 0,
        // becomes 2 and returns.
        if (base.ClientSize.Width <= 0 || base.ClientSize.Height <= 0 || modalDepth++ > 0)
        {
            return;
        }
        for (int i = 0; i < 10; i++)
        {
            PlatformTools.ext.ProcessHelper.ThreadIdle();
        }
        System.Drawing.Point location = PointToScreen(System.Drawing.Point.Empty);
        System.Drawing.Rectangle rectangle = new System.Drawing.Rectangle(location, base.ClientSize);
        // The client-area screenshot is dimmed with black at alpha 100 of 255 and shown in a
        // PictureBox brought to the front, so the window looks inactive behind the dialog.
        System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(rectangle.Width, rectangle.Height);
        using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
        {
            graphics.CopyFromScreen(location, System.Drawing.Point.Empty, rectangle.Size);
            using (System.Drawing.SolidBrush shade = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(100, System.Drawing.Color.Black)))
                graphics.FillRectangle(shade, new System.Drawing.Rectangle(0, 0, rectangle.Width, rectangle.Height));
        }
        PictureBox pictureBox = new PictureBox
        {
            Image = bitmap
        };
        pictureBox.SetBounds(0, 0, bitmap.Width, bitmap.Height);
        base.Controls.Add(pictureBox);
        pictureBox.BringToFront();
    }

    private void OnLeaveThreadModal(object sender, System.EventArgs e)
    {
        // Mirrors the enter handler: from 2 the counter drops to 1 and returns; only the drop to 0
        // removes the cover.
        if (base.ClientSize.Width <= 0 || base.ClientSize.Height <= 0 || --modalDepth > 0)
        {
            return;
        }
        // Relies on the cover being Controls[0], where BringToFront placed it; its bitmap is
        // disposed explicitly along with the box.
        System.Windows.Forms.Control control = Controls[0];
        control.Parent = null;
        (control as PictureBox)?.Image?.Dispose();
        control.Dispose();
        PlatformTools.ext.ProcessHelper.ThreadIdle();
    }

    [Aladdin.HASP.Envelope.EnvelopeMethodProtectionAttributes(Protect = true)]
    private void OnFormClosing(object sender, FormClosingEventArgs events)
    {
        // Unless exit was requested, the close is turned into hiding all forms and showing the
        // tray icon with a three-second balloon.
        if (!exitRequested && LayoutHelper.HideToTrayOnClose())
        {
            SetFormsVisible(value: false);
            events.Cancel = true;
            notifyIcon.Visible = true;
            notifyIcon.ShowBalloonTip(3000);
            return;
        }
        // Closing is refused while the startup process is still running.
        events.Cancel = progressOverlay != null && progressOverlay.Tag != null;
        if (events.Cancel || assessmentPanel.CurrentNode == null)
        {
            return;
        }
        bool save = false;
        BDConfigTepl.BDNode bDNode = Utils.Navigator.FindBDNode(assessmentPanel.CurrentNode);
        // Saving is chosen when the node has changes and either the exit-confirmation setting is
        // off or the user answers yes; answering no still lets the window close without saving.
        if (bDNode.bdconnect.HasChanges(bDNode) && (!LayoutHelper.ConfirmSaveOnExit() || PlatformTools.ext.GuiHelper.ShowDialogQuery("Настройки программы не сохранены.\nСохранить перед выходом?", showAsError: false)))
        {
            // A view still loading asynchronously makes the save be reported as cancelled, and the
            // window stays open.
            if (GetCurrentView().IsAsyncLoading())
            {
                PlatformTools.ext.GuiHelper.ShowDialog("Сохранение отменено!", showAsError: true);
                events.Cancel = true;
                return;
            }
            save = true;
        }
        // Runs even when nothing is to be saved; save tells SaveOnClose whether to write bDNode.
        PlatformTools.ext.LoadingForm.Show(this, () => SaveOnClose(save, bDNode), "", "");
    }

    [Aladdin.HASP.Envelope.EnvelopeMethodProtectionAttributes(Protect = true)]
    private void OnFormClosed(object sender, FormClosedEventArgs events)
    {
        if (!HasConfigPanel())
        {
            return;
        }
        // The bulk write is skipped in Server mode; WriteAllData runs under the loading form, and
        // a non-null return is its error text.
        if (LayoutHelper.SaveDataOnExit() && Program.GetStartupMode() != AppMode.Server)
        {
            string error = null;
            Logging.Logger.Info("Запись всех строк в БД.");
            PlatformTools.ext.LoadingForm.Show(this, () => error = WriteAllData(), "Запись данных в БД...", "");
            if (error != null)
            {
                PlatformTools.ext.GuiHelper.ShowDialog(error, showAsError: true);
            }
        }
        // Bounds are stored only for a normal window, so minimized or maximized positions do not
        // overwrite the saved bounds that OnStartupFinished restores.
        if (WindowState == FormWindowState.Normal)
        {
            LayoutHelper.SetWindowBounds(new System.Drawing.Rectangle(base.Left, base.Top, base.Width, base.Height));
        }
        Logging.Logger.Info("Сохранение настроек (при закрытии главного окна)");
        if (!LayoutHelper.SaveAll())
        {
            PlatformTools.ext.GuiHelper.ShowDialog("При сохранении настроек программы произошла ошибка (см. журнал)!", showAsError: false);
        }
        Program.RemoveExitHandler(RestoreWindow);
        Logging.Logger.Info("Завершение работы программы.");
        PlatformTools.ext.ProcessHelper.Quit();
    }

    /// <summary>
    /// Checked in order: a minimized window is restored, a window in the tray is brought back
    /// through the show command, and a hidden one is made visible.
    /// </summary>
    private void RestoreWindow()
    {
        if (base.WindowState == FormWindowState.Minimized)
        {
            base.WindowState = FormWindowState.Normal;
        }
        else if (notifyIcon.Visible)
        {
            OnTrayCommand(showHideMenuItem, System.EventArgs.Empty);
        }
        else if (!base.Visible)
        {
            base.Visible = true;
        }
    }

    /// <summary>
    /// Dispatches on the sender. A double-click on the tray icon acts as the show command; the exit
    /// item shows all forms and hides the icon first, then closes through ExitApplication so that
    /// the tray branch is skipped.
    /// </summary>
    private void OnTrayCommand(object sender, System.EventArgs e)
    {
        if (sender == exitMenuItem)
        {
            SetFormsVisible(value: true);
            notifyIcon.Visible = false;
            ExitApplication();
        }
        else if (sender == showHideMenuItem)
        {
            SetFormsVisible(value: true);
            notifyIcon.Visible = false;
        }
        else if (sender == notifyIcon)
        {
            OnTrayCommand(showHideMenuItem, e);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The form starts borderless, without a control box, at 450 by 350 and centred;
    /// OnStartupFinished later makes it sizable and restores the saved bounds.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm2));
        imageList = new ImageList(components);
        trayMenu = new System.Windows.Forms.ContextMenuStrip(components);
        showHideMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        exitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        notifyIcon = new System.Windows.Forms.NotifyIcon(components);
        trayMenu.SuspendLayout();
        SuspendLayout();
        imageList.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imageList1.ImageStream");
        imageList.TransparentColor = System.Drawing.Color.Transparent;
        imageList.Images.SetKeyName(0, "");
        imageList.Images.SetKeyName(1, "БезГрупп");
        imageList.Images.SetKeyName(2, "Группы");
        imageList.Images.SetKeyName(3, "ENTERPRISE");
        imageList.Images.SetKeyName(4, "ASUE");
        imageList.Images.SetKeyName(5, "KOTEL");
        imageList.Images.SetKeyName(6, "IND_CONSUM");
        imageList.Images.SetKeyName(7, "TM");
        imageList.Images.SetKeyName(8, "NonResidential");
        imageList.Images.SetKeyName(9, "Residential");
        imageList.Images.SetKeyName(10, "COMMUNAL");
        imageList.Images.SetKeyName(11, "Common");
        imageList.Images.SetKeyName(12, "Оборудование сбор и передачи данных");
        imageList.Images.SetKeyName(13, "Внешний стек протоколов");
        imageList.Images.SetKeyName(14, "Прибор учета");
        imageList.Images.SetKeyName(15, "Буфер записи");
        imageList.Images.SetKeyName(16, "Источник опроса");
        imageList.Images.SetKeyName(17, "Оборудование учета");
        imageList.Images.SetKeyName(18, "Оборудование состояния");
        imageList.Images.SetKeyName(19, "Нет связи");
        imageList.Images.SetKeyName(20, "Связь есть");
        imageList.Images.SetKeyName(21, "Настройки связи");
        imageList.Images.SetKeyName(22, "Указатель");
        imageList.Images.SetKeyName(23, "Место проведения");
        imageList.Images.SetKeyName(24, "Группа оборудования КУ");
        imageList.Images.SetKeyName(25, "ПУ");
        imageList.Images.SetKeyName(26, "Точка измерения");
        imageList.Images.SetKeyName(27, "Связь обменивается данными по параметрам и времени");
        imageList.Images.SetKeyName(28, "Связь обменивается данными по параметрам");
        imageList.Images.SetKeyName(29, "Связь обменивается данными по времени");
        imageList.Images.SetKeyName(30, "Группа передачи данных");
        imageList.Images.SetKeyName(31, "Порт для приема соединения по номеру");
        imageList.Images.SetKeyName(32, "Диспетчерская");
        imageList.Images.SetKeyName(33, "Ответ от сервера термины и определения");
        imageList.Images.SetKeyName(34, "Область проведения");
        imageList.Images.SetKeyName(35, "Конфигурация");
        trayMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[2] { showHideMenuItem, exitMenuItem });
        trayMenu.Name = "contextMenu2";
        trayMenu.Size = new System.Drawing.Size(155, 48);
        showHideMenuItem.Name = "toolStripMenuItem_ShowHideMainWindow";
        showHideMenuItem.Size = new System.Drawing.Size(154, 22);
        showHideMenuItem.Text = "Показать/скрыть окно";
        showHideMenuItem.Click += OnTrayCommand;
        exitMenuItem.Name = "toolStripMenuItem_ExitFromProgram";
        exitMenuItem.Size = new System.Drawing.Size(154, 22);
        exitMenuItem.Text = "Выход из программы";
        exitMenuItem.Click += OnTrayCommand;
        notifyIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
        notifyIcon.BalloonTipText = "Выход из программы - двойной щелчек мыши по иконке";
        notifyIcon.BalloonTipTitle = "УСПД";
        notifyIcon.ContextMenuStrip = trayMenu;
        notifyIcon.Icon = (System.Drawing.Icon)resources.GetObject("notifyIcon1.Icon");
        notifyIcon.Text = "УСПД";
        notifyIcon.DoubleClick += OnTrayCommand;
        base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        base.ClientSize = new System.Drawing.Size(450, 350);
        base.ControlBox = false;
        base.Cursor = System.Windows.Forms.Cursors.Default;
        base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
        base.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
        base.Name = "MainForm";
        base.Opacity = 0.0;
        base.StartPosition = FormStartPosition.CenterScreen;
        base.FormClosing += OnFormClosing;
        base.FormClosed += OnFormClosed;
        base.Shown += OnShown;
        trayMenu.ResumeLayout(false);
        ResumeLayout(false);
    }

    private void RunStartup()
    {
        // The steps run in order and stop at the first failure; the version-upgrade step is added
        // only in external-database mode. A failed step has already shown its error and quit, so
        // nothing more happens here.
        if (RunInitStep((System.Action<string> завершено) => Предметные_Области_и_Прикладные_Задачи_ПО.CheckStartConditions(завершено)) && RunInitStep((System.Action<string> завершено) => EmbeddedServer.StartServer(завершено)) && (!Program.IsExternalDbMode() || RunInitStep((System.Action<string> завершено) => EmbeddedServer.ApplyVersionUpgrades(завершено))))
        {
            PlatformTools.ext.ProcessHelper.Invoke(new System.Action(ShowLoadingState), showLog: false);
            try
            {
                ConfigTreeNode configRoot = new ConfigTreeNode(new BDConfigTepl.BDsNode());
                configRoot.SubscribeEvents();
                BDConfigTepl.BDConnectInfo bDConnectInfo = EmbeddedServer.ResolveConnectInfo();
                BDConfigTepl.BDNode bDNode = new BDConfigTepl.BDNode(new BDConfigTepl.BDInfo(bDConnectInfo.Host, bDConnectInfo.Port, bDConnectInfo.BDName, bDConnectInfo.LoginAdmin, bDConnectInfo.PasswordAdm, string.Empty, string.Empty));
                configRoot.GetConfig().AddChild(bDNode);
                progressOverlay.SetStatus(bDNode);
                // Any result other than Connected becomes an exception, so the catch below handles
                // it like every other startup failure and leaves CurrentNode null for
                // OnStartupFinished.
                if (bDNode.Connect() != Storgs.StorageResponce.Connected)
                {
                    throw new InvalidOperationException();
                }
                // Outside Server mode, a connection group is created when the places node has
                // none.
                if (bDNode.Places.Connects == null && Program.GetStartupMode() != AppMode.Server)
                {
                    bDNode.Places.AddConnectionGroup(true);
                }
                assessmentPanel.CurrentNode = bDNode.Places;
            }
            catch
            {
                PlatformTools.ext.ProcessHelper.Invoke(new System.Action(ShowStartFailure), showLog: false);
                return;
            }
            PlatformTools.ext.ProcessHelper.Invoke(new System.Action(ShowReady), showLog: false);
            // In Server mode, the data provider server starts with the reader of the view that
            // ShowReady created, on the starter node's remoting host and port; a socket error is
            // shown to the user.
            if (Program.GetStartupMode() == AppMode.Server)
            {
                try
                {
                    BDConfigTepl.StarterNode starterNode = assessmentPanel.CurrentNode.ParentBDNode.Starter;
                    ReaderDataProvider.DataProviderServer.StartServer(GetCurrentView().GetReader(), starterNode.remotingHost, starterNode.remotingPort);
                }
                catch (System.Net.Sockets.SocketException)
                {
                    PlatformTools.ext.GuiHelper.ShowDialog("Для клиентской части программы необходимо устнаовить параметры настроек подключения в пункте меню настройки", showAsError: true);
                }
            }
        }
    }

    /// <summary>
    /// Each step gets a progress callback and returns null on success or an error text. On error
    /// the text is logged as fatal and shown, the process quits, and false stops the chain in
    /// RunStartup.
    /// </summary>
    private bool RunInitStep(System.Func<System.Action<string>, string> оИнициализации)
    {
        string error;
        if ((error = оИнициализации((string завершено) => ReportProgress(завершено))) != null)
        {
            PlatformTools.ext.ProcessHelper.Invoke(delegate
            {
                Logging.Logger.Fatal(error);
                PlatformTools.ext.GuiHelper.ShowDialog(error, showAsError: true);
                PlatformTools.ext.ProcessHelper.Quit();
            }, showLog: false);
            return false;
        }
        return true;
    }

    private void ReportProgress(string сообщение)
    {
        // Progress is logged and shown on the overlay through ProcessHelper.Invoke, like the other
        // UI updates made from RunStartup.
        PlatformTools.ext.ProcessHelper.Invoke(delegate
        {
            Logging.Logger.Info(сообщение);
            progressOverlay.SetStatus(сообщение);
        }, showLog: false);
    }

    private void ShowLoadingState()
    {
        progressOverlay.SetStatus("Загрузка данных в БД для всех устройств...", showAsError: false);
        PlatformTools.ext.VistaTaskbar.SetState(this, PlatformTools.ext.VistaTaskbar.States.Normal);
    }

    private void ShowStartFailure()
    {
        progressOverlay.SetStatus("Не выполнены условия старта программы!", showAsError: true);
    }

    private void ShowReady()
    {
        progressOverlay.SetStatus("ГОТОВО", showAsError: false);
        // This view is what GetCurrentView returns to OnFormClosing and to the Server-mode start
        // in RunStartup.
        SetCurrentView(new ConnectionStatusPanel(assessmentPanel, assessmentPanel.CurrentNode.ParentBDNode));
    }

    private void ShowOverlay()
    {
        progressOverlay.Dock = DockStyle.Fill;
        progressOverlay.Parent = this;
        PlatformTools.ext.VistaTaskbar.SetState(this, PlatformTools.ext.VistaTaskbar.States.Indeterminate);
    }

    private void OnStartupFinished(bool completed)
    {
        // Clearing the Tag lets OnFormClosing allow closing again. A null CurrentNode means
        // startup failed, so the taskbar shows a full error bar and the overlay keeps its failure
        // message.
        progressOverlay.Tag = null;
        if (assessmentPanel.CurrentNode == null)
        {
            PlatformTools.ext.VistaTaskbar.SetState(this, PlatformTools.ext.VistaTaskbar.States.Error);
            PlatformTools.ext.VistaTaskbar.SetValue(this, 1.0, 1.0);
            assessmentPanel.Dispose();
            return;
        }
        ControlBox = true;
        Controls.Clear();
        progressOverlay.Dispose();
        progressOverlay = null;
        PlatformTools.ext.VistaTaskbar.SetState(this, PlatformTools.ext.VistaTaskbar.States.NoProgress);
        ConfigTreeNode.FlushUiQueue(true, null);
        // The title gets a suffix for each known startup mode; any other mode sets the full title
        // and terminates the process.
        switch (Program.GetStartupMode())
        {
            case AppMode.Server:
                Text += string.Format(" (Сервер: {0})", EmbeddedServer.GetConnectInfo());
                break;
            case AppMode.Client:
                Text += " (Клиент)";
                break;
            case AppMode.Standalone:
                break;
            default:
                Text = "УСПД - Автоматизированная информационно-измерительная система коммерческого учета электроэнергии (мощности) АО \"PELDANIX\"";
                PlatformTools.ext.ProcessHelper.Terminate();
                break;
        }
        FormBorderStyle = FormBorderStyle.Sizable;
        // Saved bounds are rejected if the size is not positive or if the window lies wholly left
        // of, above, or beyond the primary screen. Example: a saved rectangle at (-900, 100) sized
        // 800x600 gives -900 <= -800, so an 800x600 window is centred on the current one: the left
        // edge becomes Left + (450 - 800) / 2, which is Left - 175.
        if (LayoutHelper.GetWindowBounds().Width <= 0 || LayoutHelper.GetWindowBounds().Height <= 0 || LayoutHelper.GetWindowBounds().Left <= -LayoutHelper.GetWindowBounds().Width || LayoutHelper.GetWindowBounds().Top <= -LayoutHelper.GetWindowBounds().Height || LayoutHelper.GetWindowBounds().Left >= System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width || LayoutHelper.GetWindowBounds().Top >= System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height)
        {
            System.Drawing.Size size = new System.Drawing.Size(800, 600);
            SetBounds(base.Left + (base.Width - size.Width) / 2, base.Top + (base.Height - size.Height) / 2, size.Width, size.Height);
        }
        else
        {
            SetBounds(LayoutHelper.GetWindowBounds().X, LayoutHelper.GetWindowBounds().Y, LayoutHelper.GetWindowBounds().Width, LayoutHelper.GetWindowBounds().Height);
        }
        // Attached last so that it becomes the first control, which HasConfigPanel checks.
        assessmentPanel.Parent = this;
    }
}
