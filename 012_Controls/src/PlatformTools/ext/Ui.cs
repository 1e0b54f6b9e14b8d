using System;
using System.Drawing;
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
    /// Панель содержимого, которую можно свернуть.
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

        public ContentPanelBase(Control owner, DockStyle dock) => throw new NotImplementedException();

        public bool Minimizeable { get; set; }
        public ContextLevel Mode { get; set; }

        public ContextLevel GetContextLevel() => Mode;
    }

    /// <summary>
    /// Фоновая задача с обратными вызовами в потоке интерфейса.
    /// </summary>
    public class UiBackgroundProcess
    {
        protected Control invokeContext;

        public UiBackgroundProcess(Control context, Action work, Action before, Action<bool> after, string caption, bool start) => throw new NotImplementedException();
        protected UiBackgroundProcess(Control context, object state, bool start) => throw new NotImplementedException();

        public void Start(bool wait) => throw new NotImplementedException();
        public void Stop(bool wait) => throw new NotImplementedException();
        protected virtual bool BeforeStopRequest() => throw new NotImplementedException();
        protected virtual void Run() => throw new NotImplementedException();
        protected void Invoke(Action action) => throw new NotImplementedException();
        public static void DelayExecute(Control context, Action action, int milliseconds) => throw new NotImplementedException();
    }

    /// <summary>
    /// Фоновая задача без интерфейса.
    /// </summary>
    public class UiPureProcess
    {
        public UiPureProcess(Action work, Action before, Action<bool> after, string caption, bool wait) => throw new NotImplementedException();
    }

    public static class LoadingForm
    {
        public static void Show(Control owner, Action work, string caption, string text) => throw new NotImplementedException();
    }

    public static class VistaTaskbar
    {
        public enum States
        {
            NoProgress,
            Indeterminate,
            Normal,
            Error
        }

        public static void SetState(Form form, States state) => throw new NotImplementedException();
        public static void SetValue(Form form, double value, double maximum) => throw new NotImplementedException();
    }

    public static class StringHelper
    {
        public static string GetNumEnding(int number, string[] endings) => throw new NotImplementedException();
        public static string ToTrafficString(this long bytes) => throw new NotImplementedException();
        public static string ToTrafficString(this int bytes) => throw new NotImplementedException();
        public static int ToInt32(this string text) => throw new NotImplementedException();
    }

    public static class FileSystemHelper
    {
        public static void CopyFiles(string from, string to) => throw new NotImplementedException();
    }

    public class SmoothEffect
    {
        public SmoothEffect(Control control, string property, int target, int steps, object p5, object p6) => throw new NotImplementedException();
    }

    public class ExternalExecuteForm : Form
    {
        public ExternalExecuteForm(System.Diagnostics.Process process) => throw new NotImplementedException();
    }

    /// <summary>
    /// Вкладки рабочей области.
    /// </summary>
    public class ExtTabControl : Control
    {
        public enum TabObjectState
        {
            Normal,
            Active
        }

        public class TabObject
        {
            public object OwnerObject;
            public TabObjectState State;
            public event EventHandler OnClick;
        }

        public class TabItem
        {
            public object Tag;
            public Control Content;
            public TabObject CloseButton;
        }

        public static Pen BorderPen;
        public static SolidBrush BrushNormal;

        public Control tabs;
        public int SelectedIndex { get; set; }
        public int TabCount => throw new NotImplementedException();
        public string EmptyMessage { get; set; }
        public bool EnableAero { get; set; }
        public bool EnableEffects { get; set; }
        public ImageList Images { get; set; }
        public int TabPadding { get; set; }
        public event EventHandler OnSelectedIndexChanged;

        public TabItem this[int index] => throw new NotImplementedException();
        public TabItem AddTab(Control content, string title, Image image) => throw new NotImplementedException();
        public int GetTabIndex(TabItem tab) => throw new NotImplementedException();
        public void RemoveTab(int index, bool dispose) => throw new NotImplementedException();
        public void RemoveTab(TabItem tab) => throw new NotImplementedException();
    }

    public class ExtSplitter : Control
    {
        public int FillAlpha { get; set; }
        public Color MainColor { get; set; }
        public int MinSize { get; set; }
    }
}
