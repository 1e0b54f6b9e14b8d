using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace PlatformTools.ext
{
    /// <summary>
    /// Базовый элемент управления.
    /// </summary>
    public class BaseControl : UserControl
    {
        public bool InDesignMode => DesignMode;
    }

    /// <summary>
    /// Панель содержимого, которую можно свернуть: a caption strip with the panel's Text and,
    /// when Minimizeable, a minimise/restore button. Minimising keeps only the caption strip,
    /// so it fits panels docked Top or Bottom.
    /// </summary>
    public class ContentPanelBase : BaseControl
    {
        public enum ContextLevel
        {
            Minimized,
            Normal,
            Root
        }

        public delegate void LoadedCallback(Control content);

        private readonly Panel caption;
        private readonly Label captionLabel;
        private readonly Label minimizeButton;
        private bool minimizeable;
        private ContextLevel mode = ContextLevel.Root;

        /// <summary>
        /// Height and minimum size of the panel before it was minimised.
        /// </summary>
        private int normalHeight;
        private Size normalMinimumSize;

        /// <summary>
        /// Docks the panel into the owner, just behind the owner's Fill children, so that it
        /// takes its place before they fill what is left.
        /// </summary>
        public ContentPanelBase(Control owner, DockStyle dock)
        {
            captionLabel = new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
                AutoEllipsis = true
            };
            // A label serves as the button: Mono draws no text on a button this small.
            minimizeButton = new Label
            {
                Dock = DockStyle.Right,
                Width = 20,
                TextAlign = ContentAlignment.MiddleCenter,
                Cursor = Cursors.Hand,
                Text = "–",
                Visible = false
            };
            minimizeButton.Click += MinimizeButton_Click;
            caption = new Panel
            {
                Height = 20,
                BackColor = SystemColors.ActiveCaption,
                ForeColor = SystemColors.ActiveCaptionText
            };
            caption.Controls.Add(captionLabel);
            caption.Controls.Add(minimizeButton);
            Controls.Add(caption);
            // The caption strip sits in the top padding, so the docked children never cover it.
            Padding = new Padding(0, caption.Height, 0, 0);

            Dock = dock;
            owner.Controls.Add(this);
            int fillIndex = -1;
            foreach (Control sibling in owner.Controls)
            {
                if (sibling != this && sibling.Dock == DockStyle.Fill)
                    fillIndex = Math.Max(fillIndex, owner.Controls.GetChildIndex(sibling));
            }
            if (fillIndex >= 0)
                owner.Controls.SetChildIndex(this, fillIndex + 1);
        }

        public bool Minimizeable
        {
            get { return minimizeable; }
            set
            {
                minimizeable = value;
                minimizeButton.Visible = value;
            }
        }

        /// <summary>
        /// Minimized shows only the caption strip; Normal and Root show the whole panel.
        /// </summary>
        public ContextLevel Mode
        {
            get { return mode; }
            set
            {
                if (value == mode)
                    return;
                if (value == ContextLevel.Minimized)
                {
                    normalHeight = Height;
                    normalMinimumSize = MinimumSize;
                    MinimumSize = new Size(MinimumSize.Width, 0);
                    Height = caption.Height;
                }
                else if (mode == ContextLevel.Minimized)
                {
                    MinimumSize = normalMinimumSize;
                    Height = normalHeight;
                }
                mode = value;
                minimizeButton.Text = mode == ContextLevel.Minimized ? "□" : "–";
            }
        }

        public ContextLevel GetContextLevel() => Mode;

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            if (caption != null)
                caption.SetBounds(0, 0, ClientSize.Width, caption.Height);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            captionLabel.Text = Text;
        }

        private void MinimizeButton_Click(object sender, EventArgs e)
        {
            Mode = Mode == ContextLevel.Minimized ? ContextLevel.Normal : ContextLevel.Minimized;
        }
    }

    /// <summary>
    /// Фоновая задача с обратными вызовами в потоке интерфейса: before on the context's UI
    /// thread, work on a background thread, then after(success) on the UI thread.
    /// </summary>
    public class UiBackgroundProcess
    {
        protected Control invokeContext;

        private readonly Action work;
        private readonly Action before;
        private readonly Action<bool> after;
        private readonly string caption;
        private Thread thread;

        public UiBackgroundProcess(Control context, Action work, Action before, Action<bool> after, string caption, bool start)
        {
            invokeContext = context;
            this.work = work;
            this.before = before;
            this.after = after;
            this.caption = caption;
            if (start)
                Start(false);
        }

        /// <summary>
        /// For subclasses that override Run(); state is not kept.
        /// </summary>
        protected UiBackgroundProcess(Control context, object state, bool start)
        {
            invokeContext = context;
            caption = GetType().Name;
            if (start)
                Start(false);
        }

        /// <summary>
        /// Starts Run() on a new background thread; wait = join it.
        /// </summary>
        public void Start(bool wait)
        {
            thread = new Thread(Run)
            {
                IsBackground = true,
                Name = caption
            };
            thread.Start();
            if (wait)
                thread.Join();
        }

        /// <summary>
        /// Aborts the thread once BeforeStopRequest agrees; wait = join it.
        /// </summary>
        public void Stop(bool wait)
        {
            if (thread == null || !BeforeStopRequest())
                return;
            thread.Abort();
            if (wait)
                thread.Join();
        }

        protected virtual bool BeforeStopRequest()
        {
            return true;
        }

        /// <summary>
        /// Success is false when before or work threw; the exception is logged under the caption.
        /// </summary>
        protected virtual void Run()
        {
            bool success = false;
            try
            {
                if (before != null)
                    Invoke(before);
                if (work != null)
                    work();
                success = true;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error(ex, caption);
            }

            try
            {
                if (after != null)
                    Invoke(() => after(success));
            }
            catch (Exception ex)
            {
                Logging.Logger.Error(ex, caption);
            }
        }

        /// <summary>
        /// Runs the action synchronously on the context's UI thread; nothing happens when the
        /// context is disposed or has no handle.
        /// </summary>
        protected void Invoke(Action action)
        {
            Control context = invokeContext;
            if (context == null || context.IsDisposed || !context.IsHandleCreated)
                return;
            if (context.InvokeRequired)
                context.Invoke(action);
            else
                action();
        }

        /// <summary>
        /// Runs the action once on the context's UI thread after the delay (0 = as soon as the
        /// message loop runs).
        /// </summary>
        public static void DelayExecute(Control context, Action action, int milliseconds)
        {
            if (context.InvokeRequired)
            {
                context.BeginInvoke(new Action(() => DelayExecute(context, action, milliseconds)));
                return;
            }

            var timer = new System.Windows.Forms.Timer { Interval = Math.Max(1, milliseconds) };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                timer.Dispose();
                if (!context.IsDisposed)
                    action();
            };
            timer.Start();
        }
    }

    /// <summary>
    /// Фоновая задача без интерфейса: before, work and after(success) on one background thread.
    /// </summary>
    public class UiPureProcess
    {
        public UiPureProcess(Action work, Action before, Action<bool> after, string caption, bool wait)
        {
            var thread = new Thread(() =>
            {
                bool success = false;
                try
                {
                    if (before != null)
                        before();
                    if (work != null)
                        work();
                    success = true;
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error(ex, caption);
                }

                try
                {
                    if (after != null)
                        after(success);
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error(ex, caption);
                }
            })
            {
                IsBackground = true,
                Name = caption
            };
            thread.Start();
            if (wait)
                thread.Join();
        }
    }

    /// <summary>
    /// Окно ожидания на время фоновой работы.
    /// </summary>
    public static class LoadingForm
    {
        /// <summary>
        /// Shows a modal "please wait" form centred on the owner's form (on the screen without an
        /// owner) while work runs on a background thread. An exception from work is rethrown
        /// here once the form has closed.
        /// </summary>
        public static void Show(Control owner, Action work, string caption, string text)
        {
            Form ownerForm = owner as Form ?? owner?.FindForm();
            ExceptionDispatchInfo error = null;
            bool done = false;

            using (var form = new Form())
            {
                form.Text = caption;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.ControlBox = false;
                form.ShowInTaskbar = false;
                form.StartPosition = ownerForm != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
                form.ClientSize = new Size(320, 64);

                var label = new Label
                {
                    Text = text,
                    Location = new Point(12, 8),
                    Size = new Size(296, 20),
                    TextAlign = ContentAlignment.MiddleLeft,
                    AutoEllipsis = true
                };
                var progressBar = new ProgressBar
                {
                    Style = ProgressBarStyle.Marquee,
                    MarqueeAnimationSpeed = 30,
                    Location = new Point(12, 34),
                    Size = new Size(296, 18)
                };
                form.Controls.Add(label);
                form.Controls.Add(progressBar);

                form.Shown += (sender, e) =>
                {
                    var thread = new Thread(() =>
                    {
                        try
                        {
                            work();
                        }
                        catch (Exception ex)
                        {
                            error = ExceptionDispatchInfo.Capture(ex);
                        }
                        done = true;
                        form.BeginInvoke(new Action(form.Close));
                    })
                    {
                        IsBackground = true,
                        Name = caption
                    };
                    thread.Start();
                };
                // The form closes only when the work has ended.
                form.FormClosing += (sender, e) => e.Cancel = !done;

                form.ShowDialog(ownerForm);
            }

            if (error != null)
                error.Throw();
        }
    }

    /// <summary>
    /// Ход выполнения на кнопке панели задач Windows 7. That progress belongs to the Windows
    /// shell, which Mono does not have: only the last state and value of each form are kept, to
    /// be read back through GetState and GetValue; nothing is shown.
    /// </summary>
    public static class VistaTaskbar
    {
        public enum States
        {
            NoProgress,
            Indeterminate,
            Normal,
            Error
        }

        private static readonly Dictionary<Form, States> states = new Dictionary<Form, States>();
        private static readonly Dictionary<Form, double> values = new Dictionary<Form, double>();

        public static void SetState(Form form, States state)
        {
            states[form] = state;
        }

        /// <summary>
        /// Keeps value / maximum (0 when maximum is not positive).
        /// </summary>
        public static void SetValue(Form form, double value, double maximum)
        {
            values[form] = maximum > 0 ? value / maximum : 0;
        }

        public static States GetState(Form form)
        {
            States state;
            return states.TryGetValue(form, out state) ? state : States.NoProgress;
        }

        /// <summary>
        /// The last value as a fraction of its maximum.
        /// </summary>
        public static double GetValue(Form form)
        {
            double value;
            return values.TryGetValue(form, out value) ? value : 0;
        }
    }

    public static class StringHelper
    {
        /// <summary>
        /// Окончание по числу: endings[0] для 1, 21, 31…, endings[1] для 2–4, 22–24…,
        /// endings[2] для остальных (и для 11–14).
        /// </summary>
        public static string GetNumEnding(int number, string[] endings)
        {
            int rest = Math.Abs(number) % 100;
            if (rest >= 11 && rest <= 14)
                return endings[2];
            rest %= 10;
            if (rest == 1)
                return endings[0];
            if (rest >= 2 && rest <= 4)
                return endings[1];
            return endings[2];
        }

        /// <summary>
        /// Количество байт с единицей: Б, КБ, МБ, ГБ (с одним знаком после запятой выше байт).
        /// </summary>
        public static string ToTrafficString(this long bytes)
        {
            if (Math.Abs(bytes) < 1024)
                return bytes + " " + TrafficUnits[0];
            double value = bytes / 1024.0;
            int unit = 1;
            while (Math.Abs(value) >= 1024 && unit < TrafficUnits.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return value.ToString("0.0") + " " + TrafficUnits[unit];
        }

        /// <summary>
        /// The units of ToTrafficString, each 1024 times the one before.
        /// </summary>
        private static readonly string[] TrafficUnits = { "Б", "КБ", "МБ", "ГБ" };

        public static string ToTrafficString(this int bytes)
        {
            return ((long)bytes).ToTrafficString();
        }

        /// <summary>
        /// Число из строки, также количество байт с единицей, как его пишет ToTrafficString;
        /// 0 когда строка не разбирается.
        /// </summary>
        public static int ToInt32(this string text)
        {
            int value;
            if (int.TryParse(text, out value))
                return value;
            string[] parts = (text ?? string.Empty).Split(' ');
            int unit = parts.Length == 2 ? Array.IndexOf(TrafficUnits, parts[1]) : -1;
            double number;
            return unit >= 0 && double.TryParse(parts[0], out number) ? (int)(number * Math.Pow(1024, unit)) : 0;
        }
    }

    public static class FileSystemHelper
    {
        /// <summary>
        /// Копирует дерево каталога (файлы и подкаталоги) с перезаписью.
        /// </summary>
        public static void CopyFiles(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (string directory in Directory.GetDirectories(from))
                CopyFiles(directory, Path.Combine(to, Path.GetFileName(directory)));
        }
    }

    /// <summary>
    /// Плавное изменение целого свойства элемента: from its current value to the target in the
    /// given number of steps, about 15 ms each.
    /// </summary>
    public class SmoothEffect
    {
        private readonly Control control;
        private readonly PropertyInfo property;
        private readonly int start;
        private readonly int target;
        private readonly int steps;
        private readonly System.Windows.Forms.Timer timer;
        private int step;

        public SmoothEffect(Control control, string property, int target, int steps, object p5, object p6)
        {
            this.control = control;
            this.property = control.GetType().GetProperty(property);
            this.target = target;
            this.steps = steps;
            start = (int)this.property.GetValue(control, null);

            if (steps <= 0)
            {
                this.property.SetValue(control, target, null);
                return;
            }

            timer = new System.Windows.Forms.Timer { Interval = 15 };
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            step++;
            if (!control.IsDisposed)
                property.SetValue(control, start + (target - start) * step / steps, null);
            if (step >= steps || control.IsDisposed)
            {
                timer.Stop();
                timer.Dispose();
            }
        }
    }

    /// <summary>
    /// Окно внешней программы: starts the given process with its output redirected, shows its
    /// output lines as they come, and stops it with the stop button or when the window closes.
    /// </summary>
    public class ExternalExecuteForm : Form
    {
        private readonly System.Diagnostics.Process process;
        private readonly TextBox output;
        private readonly Button stopButton;
        /// <summary>
        /// Lines read on the process's threads, shown by the timer on the window's thread.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentQueue<string> lines = new System.Collections.Concurrent.ConcurrentQueue<string>();
        private readonly System.Windows.Forms.Timer timer;
        private bool started;
        private bool exitShown;
        /// <summary>
        /// Output and error streams that reached their end.
        /// </summary>
        private int endedStreams;

        /// <summary>
        /// The caller sets the process's FileName and Arguments; the window redirects its output.
        /// </summary>
        public ExternalExecuteForm(System.Diagnostics.Process process)
        {
            this.process = process;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            process.OutputDataReceived += Process_DataReceived;
            process.ErrorDataReceived += Process_DataReceived;

            Text = Path.GetFileName(process.StartInfo.FileName) + " " + process.StartInfo.Arguments;
            ClientSize = new Size(600, 360);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;

            output = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Both,
                WordWrap = false,
                Dock = DockStyle.Fill
            };
            var buttons = new Panel { Dock = DockStyle.Bottom, Size = new Size(ClientSize.Width, 36) };
            stopButton = new Button { Text = "Остановить", Size = new Size(90, 23), Location = new Point(ClientSize.Width - 181, 6), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            stopButton.Click += (sender, e) => Stop();
            var closeButton = new Button { Text = "Закрыть", DialogResult = DialogResult.Cancel, Size = new Size(83, 23), Location = new Point(ClientSize.Width - 89, 6), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            buttons.Controls.Add(stopButton);
            buttons.Controls.Add(closeButton);
            Controls.Add(buttons);
            Controls.Add(output);
            output.BringToFront();
            CancelButton = closeButton;

            timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += Timer_Tick;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            try
            {
                process.Start();
            }
            catch (Exception ex)
            {
                output.AppendText("Не удалось запустить " + process.StartInfo.FileName + ": " + ex.Message + Environment.NewLine);
                stopButton.Enabled = false;
                return;
            }
            started = true;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            timer.Start();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            timer.Stop();
            Stop();
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                timer.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Ends the process when it is still running.
        /// </summary>
        private void Stop()
        {
            if (started && !process.HasExited)
            {
                process.Kill();
            }
        }

        private void Process_DataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                lines.Enqueue(e.Data);
            }
            else
            {
                Interlocked.Increment(ref endedStreams);
            }
        }

        /// <summary>
        /// Shows the lines read so far, then the exit code once the process has ended and its
        /// output was read to the end.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            bool ended = endedStreams == 2 && process.HasExited;
            while (lines.TryDequeue(out string line))
            {
                output.AppendText(line + Environment.NewLine);
            }
            if (!exitShown && ended)
            {
                exitShown = true;
                stopButton.Enabled = false;
                output.AppendText("Процесс завершен, код " + process.ExitCode + Environment.NewLine);
            }
        }
    }

    /// <summary>
    /// Вкладки рабочей области: a header strip (tabs) above a content area that shows the
    /// selected tab's Content.
    /// </summary>
    public class ExtTabControl : Control
    {
        /// <summary>
        /// Состояние кнопки на заголовке вкладки: Visible draws it and makes it clickable.
        /// </summary>
        public enum TabObjectState
        {
            Hidden,
            Visible
        }

        /// <summary>
        /// Кнопка на заголовке вкладки.
        /// </summary>
        public class TabObject
        {
            public object OwnerObject;
            public TabObjectState State;
            public event EventHandler OnClick;

            internal void PerformClick()
            {
                OnClick?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Вкладка.
        /// </summary>
        public class TabItem
        {
            internal ExtTabControl owner;
            internal string Title;
            internal Image Image;
            private Control content;

            public object Tag;
            public TabObject CloseButton;

            /// <summary>
            /// Replacing the content of the selected tab swaps the control shown.
            /// </summary>
            public Control Content
            {
                get { return content; }
                set
                {
                    content = value;
                    if (owner != null && owner.GetTabIndex(this) == owner.SelectedIndex)
                        owner.ShowSelectedContent();
                }
            }
        }

        private const int ImageSize = 16;
        private const int CloseSize = 12;
        private const int Gap = 4;

        public static Pen BorderPen = new Pen(Color.FromArgb(160, 172, 182));
        public static SolidBrush BrushNormal = new SolidBrush(Color.FromArgb(238, 241, 242));

        public Control tabs;
        private readonly Panel contentArea;
        private readonly List<TabItem> items = new List<TabItem>();
        private int selectedIndex = -1;

        public ExtTabControl()
        {
            contentArea = new Panel { Dock = DockStyle.Fill };
            contentArea.Paint += ContentArea_Paint;
            contentArea.Resize += (sender, e) => contentArea.Invalidate();

            tabs = new Control { Dock = DockStyle.Top };
            tabs.Height = tabs.Font.Height + 10;
            GuiHelper.EnableDoubleBuffered(tabs);
            tabs.Paint += Tabs_Paint;
            tabs.MouseClick += Tabs_MouseClick;
            tabs.Resize += (sender, e) => tabs.Invalidate();

            Controls.Add(contentArea);
            Controls.Add(tabs);
        }

        /// <summary>
        /// Setting raises OnSelectedIndexChanged only when the value changes; -1 shows no content.
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value == selectedIndex)
                    return;
                if (value < -1 || value >= items.Count)
                    throw new ArgumentOutOfRangeException(nameof(value));
                selectedIndex = value;
                ShowSelectedContent();
                tabs.Invalidate();
                OnSelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int TabCount => items.Count;

        /// <summary>
        /// Текст в области содержимого, когда вкладок нет.
        /// </summary>
        public string EmptyMessage { get; set; }
        public bool EnableAero { get; set; }
        public bool EnableEffects { get; set; }
        public ImageList Images { get; set; }

        /// <summary>
        /// Горизонтальный отступ внутри заголовка вкладки.
        /// </summary>
        public int TabPadding { get; set; } = 10;

        public event EventHandler OnSelectedIndexChanged;

        public TabItem this[int index] => items[index];

        public TabItem AddTab(Control content, string title, Image image)
        {
            var item = new TabItem
            {
                Content = content,
                Title = title,
                Image = image
            };
            item.CloseButton = new TabObject { OwnerObject = item };
            item.owner = this;
            items.Add(item);
            tabs.Invalidate();
            contentArea.Invalidate();
            return item;
        }

        public int GetTabIndex(TabItem tab)
        {
            return items.IndexOf(tab);
        }

        /// <summary>
        /// Removing the selected tab leaves SelectedIndex -1; removing one before it shifts it.
        /// No event is raised. dispose = dispose the tab's Content.
        /// </summary>
        public void RemoveTab(int index, bool dispose)
        {
            TabItem item = items[index];
            items.RemoveAt(index);
            item.owner = null;
            if (index == selectedIndex)
                selectedIndex = -1;
            else if (index < selectedIndex)
                selectedIndex--;
            ShowSelectedContent();
            if (dispose && item.Content != null)
                item.Content.Dispose();
            tabs.Invalidate();
            contentArea.Invalidate();
        }

        /// <summary>
        /// Removes the tab without disposing its content.
        /// </summary>
        public void RemoveTab(TabItem tab)
        {
            int index = items.IndexOf(tab);
            if (index >= 0)
                RemoveTab(index, false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (TabItem item in items)
                    item.Content?.Dispose();
                items.Clear();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Puts the selected tab's content, alone, in the content area.
        /// </summary>
        private void ShowSelectedContent()
        {
            Control content = selectedIndex >= 0 ? items[selectedIndex].Content : null;
            if (content != null && contentArea.Controls.Count == 1 && contentArea.Controls[0] == content)
                return;

            contentArea.SuspendLayout();
            contentArea.Controls.Clear();
            if (content != null)
            {
                content.Dock = DockStyle.Fill;
                contentArea.Controls.Add(content);
            }
            contentArea.ResumeLayout();
            contentArea.Invalidate();
        }

        private Rectangle GetTabBounds(int index)
        {
            int x = Padding.Left;
            for (int i = 0; ; i++)
            {
                TabItem item = items[i];
                int width = TabPadding * 2 + TextRenderer.MeasureText(item.Title ?? string.Empty, tabs.Font).Width;
                if (item.Image != null)
                    width += ImageSize + Gap;
                if (item.CloseButton.State == TabObjectState.Visible)
                    width += CloseSize + Gap;
                if (i == index)
                    return new Rectangle(x, 2, width, tabs.Height - 2);
                x += width;
            }
        }

        private Rectangle GetCloseBounds(Rectangle tab)
        {
            return new Rectangle(tab.Right - TabPadding - CloseSize, tab.Top + (tab.Height - CloseSize) / 2, CloseSize, CloseSize);
        }

        private void Tabs_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            g.DrawLine(BorderPen, 0, tabs.Height - 1, tabs.Width, tabs.Height - 1);

            for (int i = 0; i < items.Count; i++)
            {
                TabItem item = items[i];
                Rectangle bounds = GetTabBounds(i);
                bool selected = i == selectedIndex;

                g.FillRectangle(selected ? SystemBrushes.Window : BrushNormal, bounds);
                g.DrawRectangle(BorderPen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
                if (selected)
                    g.DrawLine(SystemPens.Window, bounds.X + 1, bounds.Bottom - 1, bounds.Right - 2, bounds.Bottom - 1);

                int x = bounds.X + TabPadding;
                if (item.Image != null)
                {
                    g.DrawImage(item.Image, new Rectangle(x, bounds.Top + (bounds.Height - ImageSize) / 2, ImageSize, ImageSize));
                    x += ImageSize + Gap;
                }

                int textRight = bounds.Right - TabPadding;
                if (item.CloseButton.State == TabObjectState.Visible)
                {
                    Rectangle close = GetCloseBounds(bounds);
                    close.Inflate(-3, -3);
                    g.DrawLine(SystemPens.ControlDarkDark, close.Left, close.Top, close.Right, close.Bottom);
                    g.DrawLine(SystemPens.ControlDarkDark, close.Left, close.Bottom, close.Right, close.Top);
                    textRight -= CloseSize + Gap;
                }

                TextRenderer.DrawText(g, item.Title, tabs.Font, new Rectangle(x, bounds.Top, textRight - x, bounds.Height), ForeColor,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
            }
        }

        /// <summary>
        /// A click on a visible close button raises its OnClick; elsewhere on a tab selects it.
        /// </summary>
        private void Tabs_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            for (int i = 0; i < items.Count; i++)
            {
                Rectangle bounds = GetTabBounds(i);
                if (!bounds.Contains(e.Location))
                    continue;
                if (items[i].CloseButton.State == TabObjectState.Visible && GetCloseBounds(bounds).Contains(e.Location))
                    items[i].CloseButton.PerformClick();
                else
                    SelectedIndex = i;
                return;
            }
        }

        private void ContentArea_Paint(object sender, PaintEventArgs e)
        {
            if (items.Count > 0 || string.IsNullOrEmpty(EmptyMessage))
                return;
            TextRenderer.DrawText(e.Graphics, EmptyMessage, Font, contentArea.ClientRectangle, SystemColors.GrayText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }
    }

    /// <summary>
    /// Разделитель панелей, закрашенный MainColor внутри отступов (Padding); края остаются цвета
    /// BackColor. MinSize is the Splitter's own.
    /// </summary>
    public class ExtSplitter : Splitter
    {
        public int FillAlpha { get; set; }
        public Color MainColor { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var fill = new Rectangle(Padding.Left, Padding.Top, Width - Padding.Horizontal, Height - Padding.Vertical);
            using (var brush = new SolidBrush(MainColor))
                e.Graphics.FillRectangle(brush, fill);
        }
    }
}
