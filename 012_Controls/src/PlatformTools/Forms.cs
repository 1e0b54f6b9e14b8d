using System;
using System.Windows.Forms;
using BDConfigTepl;
using BDConfigTepl.Assessment;
using ReaderTepl;

namespace PlatformTools
{
    public static class NativeMethods
    {
        /// <summary>
        /// Windows XP (NT 5.1 and 5.2).
        /// </summary>
        public static bool IsXP => Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor >= 1;
    }

    public static class PlaceInsertResourcesForm
    {
        public static void Show(Node[] nodes) => throw new NotImplementedException();
    }

    public class PlacePaternEditForm : Form
    {
        public PlacePaternEditForm(Node node, ImageList images, string templatePath) => throw new NotImplementedException();

        public void CreatePatern(NodeConfig node, ImageList images) => throw new NotImplementedException();
    }

    public class PlaceComplexEditForm : Form
    {
        public PlaceComplexEditForm(Node[] nodes) => throw new NotImplementedException();
    }

    public static class ConnectInsertDevicesForm
    {
        public static void Show(ConnectConfigNode[] nodes) => throw new NotImplementedException();
    }

    public static class UspdUploadForm
    {
        public static void ShowStructure(USPDNode node, string xmlPath) => throw new NotImplementedException();
        public static void ShowFirmware(USPDNode node, string hexPath) => throw new NotImplementedException();
    }

    /// <summary>
    /// Список задач опроса.
    /// </summary>
    public class TaskBrowser : Control
    {
        public void Ready(DirectReador reader, bool value) => throw new NotImplementedException();
        public void ShowTasks(NodeConfig[] nodes, NodeConfig.TypeNodeConfig type, bool value) => throw new NotImplementedException();
        public void Resume() => throw new NotImplementedException();
        public void Suspend() => throw new NotImplementedException();
    }
}

namespace PlatformTools.Import.Excel
{
    public class PasteDialog : Form
    {
        public PasteDialog(Node node, object source) => throw new NotImplementedException();
    }
}

namespace PlatformTools.Export.XML
{
    public static class ExportElectroForm
    {
        public static void Show(BDNode bdNode, Node node) => throw new NotImplementedException();
    }
}
