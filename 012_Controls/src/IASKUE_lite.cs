/*
 * Holds three menu and editor node types and the static store of program settings. An
 * ActionMenuItem receives its view context and nodes from RunWith, then Run applies a delegate to
 * them. HistoryItem builds or reuses a HistoryForm, links it with the view context, and keeps its
 * table in step with Commit, deactivation and release. LayoutHelper loads one XML settings file
 * when the type is first used. Its getters and setters read and write named keys, and SaveAll
 * writes cached and binary state back before saving the file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Aladdin.HASP.Envelope;
using BDConfigTepl;
using BrightIdeasSoftware;
using ConfigRep;
using dev;
using ICSharpCode.SharpZipLib.Zip;
using KUI;
using PASManage;
using PlatformTools.ext;
using PlatformTools;
using ReaderDataProvider;
using ReaderTepl;
using ReportGenetrator;
using SerialRdrInterface;
using SerialTepl;
using Storgs;
using BELRINIA.Office.Word;
using BELRINIA.Office;

/// <summary>
/// A node that runs a delegate over the nodes given by the most recent RunWith call, optionally
/// clearing the selection before the run and resetting the view after it.
/// </summary>
internal class ActionMenuItem : ConfigNodeBase
{
    /// <summary>
    /// Leaves onApply unset, so a subclass using this constructor must assign onApply before Run is
    /// called.
    /// </summary>
    protected ActionMenuItem(string name, Image image, Boolean canActivate, string description, Boolean usesGridLayout) : base(name, image, canActivate, 
    description, usesGridLayout)
    {
    }

    public ActionMenuItem(string name, Image image, Boolean canActivate, Action<NodeConfig[]> action, string description = null, Boolean usesGridLayout = true) : this(name, image, canActivate, 
    description, usesGridLayout)
    {
        // The check is made here so that a missing delegate fails at construction and not later
        // when Run is called.
        if (action == null)
        {
            throw new ArgumentNullException("action");
        }
        this.onApply = action;
    }

    /// <summary>
    /// Only stores the context and nodes; nothing runs until Run. If Run comes without this call,
    /// the delegate gets a null node array.
    /// </summary>
    public override void RunWith(ViewContext viewContext, NodeConfig[] nodes)
    {
        this.viewContext = viewContext;
        this.nodes = nodes;
    }

    public override void Run()
    {
        // The selection is cleared before the delegate runs, so the action never sees the indices
        // that were selected before it.
        if (viewContext != null && clearSelection)
        {
            viewContext.SelectedIndices.Clear();
        }
        try
        {
            this.onApply(this.nodes);
        }
        finally
        {
            // This sits in the finally block, so the view is reset even when the delegate throws.
            if (this.viewContext != null && resetListViewOnFinish)
            {
                this.viewContext.Reset();
            }
        }
    }

    /// <summary>
    /// When set, Run empties the selection before applying; it is false unless set after
    /// construction.
    /// </summary>
    internal bool clearSelection;

    protected Action<NodeConfig[]> onApply;

    private ViewContext viewContext;

    private NodeConfig[] nodes;

    /// <summary>
    /// When set, Run resets the view context after the delegate returns or throws.
    /// </summary>
    internal bool resetListViewOnFinish;
}

internal sealed class DeviceListItem : ConfigArrayNode<DeviceNode>
{
    public DeviceListItem(DeviceNode[] nodes) : base("Отключить субаккаунты", Resources2.GetBitmap30(), nodes)
    {
    }

    /// <summary>
    /// A device counts as locked exactly when its SubLocked flag is set; the base array node uses
    /// this for each element.
    /// </summary>
    protected sealed override Boolean IsLocked(DeviceNode node)
    {
        return node.SubLocked;
    }
}

internal sealed class HistoryItem : NodeEditorBase
{
    public HistoryItem() : base("Опрос за неделю", Resources2.GetBitmap34())
    {
        this.isHistory = true;
    }

    public override Boolean IsReadOnlyView()
    {
        return false;
    }

    public override Boolean UsesGridLayout()
    {
        return isHistory;
    }

    /// <summary>
    /// Reuses the given window when there is one, so repeated activations share one HistoryForm.
    /// Clearing its table here makes sure stale rows are not shown before Commit supplies data.
    /// </summary>
    public override Control BuildControl(Control window, ViewContext viewContext, NodeConfig[] nodes)
    {
        HistoryForm historyForm;
        if (window == null)
        {
            historyForm = new HistoryForm();
            historyForm.Dock = DockStyle.Fill;
        }
        else
        {
            // A non-null window that is not a HistoryForm makes this cast throw
            // InvalidCastException.
            historyForm = (HistoryForm)window;
        }
        hostWindow = historyForm;
        this.nodes = nodes;
        // From here on, UsesGridLayout is true only when at least one node is a SensorConfig.
        // Before the first build it returns true.
        isHistory = (nodes.FirstOrDefault(n => n is SensorConfig) != null);
        // The table is emptied now; it is filled later by Commit from the nodes saved above.
        hostWindow.UpdateTable(null);
        hostWindow.isHistory = isHistory;
        // The two Tag fields point at each other so that either side can reach the other.
        // OnRelease breaks this link before disposing.
        viewContext.Tag = hostWindow;
        hostWindow.Tag = viewContext;
        return hostWindow;
    }

    /// <summary>
    /// Pushes the nodes remembered from the last BuildControl into the form; it does nothing before
    /// the first build.
    /// </summary>
    public override void Commit()
    {
        if (hostWindow != null)
        {
            hostWindow.UpdateTable(nodes);
        }
    }

    public override void OnDeactivate()
    {
        if (hostWindow != null)
        {
            hostWindow.RebaseTable();
        }
    }

    /// <summary>
    /// Empties the table, detaches the view context's back reference and disposes the form.
    /// hostWindow itself is not reset to null.
    /// </summary>
    public override void OnRelease()
    {
        if (hostWindow == null)
        {
            return;
        }
        hostWindow.UpdateTable(null);
        (hostWindow.Tag as Control).Tag = null;
        hostWindow.Dispose();
    }

    private HistoryForm hostWindow;

    private NodeConfig[] nodes;

    private bool isHistory;
}

[EnvelopeMethodProtectionAttributes(Protect = true)]
internal static class LayoutHelper
{
    /// <summary>
    /// Runs once, on first use of any member, and loads the settings file from the Data folder
    /// under the program's data root.
    /// </summary>
    static LayoutHelper()
    {
        settings = new XmlSettings(true, Program.GetDataRoot() + @"Data\settings.xml")
        {
            RootNodeName = "Settings"
        };
        // If the store did not load, the saved grid and analytics states are not read and keep
        // their defaults.
        if (!settings.Loaded)
        {
            return;
        }
        // Any exception is swallowed. If the grid state read fails, the analytics state is also
        // not read.
        try
        {
            using (BinaryReader reader = new BinaryReader(settings.GetKeyReadStream("FSquery_key")))
            {
                NodeGridPage.GridStateRegistry.Read(reader);
            }
            using (BinaryReader reader = new BinaryReader(settings.GetKeyReadStream("ccitt_key")))
            {
                AnalyticsParametersPanel.SavedState.Read(reader);
            }
        }
        catch
        {
        }
    }

    public static Boolean GetEnabledFlag()
    {
        return settings.GetKeyBool("isFS", false);
    }

    public static void SetEnabledFlag(Boolean value)
    {
        settings.SetKeyValue("isFS", value);
    }

    public static Boolean GetShowHints()
    {
        return settings.GetKeyBool("DefaultShowPoints", true);
    }

    public static void SetShowHints(Boolean value)
    {
        settings.SetKeyValue("DefaultShowPoints", value);
    }

    public static Boolean GetAutoSave()
    {
        return settings.GetKeyBool("AutoStartSelfpoll", true);
    }

    public static void SetAutoSave(Boolean value)
    {
        settings.SetKeyValue("AutoStartSelfpoll", value);
    }

    public static Rectangle GetWindowBounds()
    {
        return settings.DeserializeObject<Rectangle>("WindowPosition");
    }

    public static void SetWindowBounds(Rectangle value)
    {
        settings.SetKeyValue("WindowPosition", value);
    }

    /// <summary>
    /// Reads the stored size once and then caches it. Later calls, including those after
    /// SetWindowSize, return the cached value.
    /// </summary>
    public static Size GetWindowSize()
    {
        if (!windowSize.HasValue)
        {
            windowSize = settings.DeserializeObject<Size>("WindowSize");
        }
        return windowSize.Value;
    }

    /// <summary>
    /// Only updates the cache; the size reaches the file when SaveAll runs.
    /// </summary>
    public static void SetWindowSize(Size value)
    {
        windowSize = value;
    }

    public static Boolean GetLegacyMode()
    {
        return settings.GetKeyBool("LowCorrectGradus", false);
    }

    public static void SetLegacyMode(Boolean value)
    {
        settings.SetKeyValue("LowCorrectGradus", value);
    }

    public static Int32 GetThreadCount()
    {
        return settings.GetKeyInt("CcittMagic", 4);
    }

    public static void SetThreadCount(Int32 value)
    {
        settings.SetKeyValue("CcittMagic", value);
    }

    public static String GetLastFolder()
    {
        return settings.GetKeyString("DesignCard", "M3215s-nodesk-nobattery/");
    }

    public static void SetLastFolder(String value)
    {
        settings.SetKeyValue("DesignCard", value);
    }

    public static Int32 GetPortNumber()
    {
        Int32 result = settings.GetKeyInt("com2oibus_port", 10001);
        // A stored 0 is treated as unset. For example, a saved 0 returns 10001, while a saved 5000
        // returns 5000.
        if (result == 0)
        {
            result = 10001;
        }
        return result;
    }

    public static void SetPortNumber(Int32 value)
    {
        settings.SetKeyValue("com2oibus_port", value);
    }

    /// <summary>
    /// The licence server's host; its port is GetPortNumber.
    /// </summary>
    public static String GetLicensingHost()
    {
        return settings.GetKeyString("LicensingHost", Logging.LSettings.defaultLicensingHost);
    }

    public static void SetLicensingHost(String value)
    {
        settings.SetKeyValue("LicensingHost", value);
    }

    public static Boolean GetUseProxy()
    {
        return settings.GetKeyBool("ShowModem", false);
    }

    public static void SetUseProxy(Boolean value)
    {
        settings.SetKeyValue("ShowModem", value);
    }

    /// <summary>
    /// Closing the window hides the program to the tray instead of ending it.
    /// </summary>
    public static Boolean HideToTrayOnClose()
    {
        return settings.GetKeyBool("HideToTrayOnClose", false);
    }

    public static void SetHideToTrayOnClose(Boolean value)
    {
        settings.SetKeyValue("HideToTrayOnClose", value);
    }

    /// <summary>
    /// Unsaved configuration changes are asked about before the program ends.
    /// </summary>
    public static Boolean ConfirmSaveOnExit()
    {
        return settings.GetKeyBool("ConfirmSaveOnExit", true);
    }

    public static void SetConfirmSaveOnExit(Boolean value)
    {
        settings.SetKeyValue("ConfirmSaveOnExit", value);
    }

    /// <summary>
    /// The data read from the devices is written to the database when the program ends.
    /// </summary>
    public static Boolean SaveDataOnExit()
    {
        return settings.GetKeyBool("SaveDataOnExit", false);
    }

    public static void SetSaveDataOnExit(Boolean value)
    {
        settings.SetKeyValue("SaveDataOnExit", value);
    }

    /// <summary>
    /// Input dialogs are shown; when off, they take their initial values.
    /// </summary>
    public static void SetShowInputDialogs(Boolean value)
    {
        settings.SetKeyValue("ShowInputDialogs", value);
    }

    public static Boolean ShowInputDialogs()
    {
        return settings.GetKeyBool("ShowInputDialogs", true);
    }

    /// <summary>
    /// The number of decimals of the analytics values, or null for their own.
    /// </summary>
    public static Int32? GetAnalyticsAccuracy()
    {
        // The value is kept as text. For example, "3" returns 3, while a missing key or
        // non-numeric text returns null.
        Int32 value;
        return Int32.TryParse(settings.GetKeyString("AnalyticsAccuracy", null), out value) ? value : (Int32?)null;
    }

    public static void SetAnalyticsAccuracy(Int32? value)
    {
        settings.SetKeyValue("AnalyticsAccuracy", value);
    }

    /// <summary>
    /// The analytics table loads every parameter of the database, not only those of the
    /// selection.
    /// </summary>
    public static Boolean GetAnalyticsLoadAll()
    {
        return settings.GetKeyBool("AnalyticsLoadAll", false);
    }

    public static void SetAnalyticsLoadAll(Boolean value)
    {
        settings.SetKeyValue("AnalyticsLoadAll", value);
    }

    public static XmlSettings GetSettingsStore()
    {
        return settings;
    }

    /// <summary>
    /// Returns true when the file was saved. Returns false only when Save throws
    /// InvalidOperationException; any other exception, including one from the stream writes before
    /// the try, reaches the caller.
    /// </summary>
    public static Boolean SaveAll()
    {
        // Writes the size only if it was read or set during this run, so an untouched size is left
        // as stored.
        if (windowSize.HasValue)
        {
            settings.SetKeyValue("WindowSize", windowSize.Value);
        }
        // Writing back the current value stores the built-in default when the key was missing.
        settings.SetKeyValue("DesignCard", GetLastFolder());
        using (BinaryWriter writer = new BinaryWriter(settings.GetKeyWriteStream("FSquery_key")))
        {
            NodeGridPage.GridStateRegistry.Write(writer);
        }
        using (BinaryWriter writer = new BinaryWriter(settings.GetKeyWriteStream("ccitt_key")))
        {
            AnalyticsParametersPanel.SavedState.Write(writer);
        }
        try
        {
            settings.Save();
            return true;
        }
        catch (InvalidOperationException)
        {
        }
        return false;
    }

    /// <summary>
    /// Created in the static constructor, so every accessor works on the same in-memory settings.
    /// </summary>
    private static readonly XmlSettings settings;

    /// <summary>
    /// Null until the window size is first read or set, and SaveAll uses that to decide whether to
    /// write it.
    /// </summary>
    private static Size? windowSize;
}
