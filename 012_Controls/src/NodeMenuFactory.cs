/*
 * Builds the menus for the configuration tree and draws its nodes. RegisterProvider puts two
 * callbacks into static hooks, once only. CreateTreeActions gives the action list for the database
 * root node, and the startup mode decides which items it holds. PopulateContextMenu fills a
 * context menu through a NodeMenuBuilder: it adds node-specific items for a single selection
 * first, then a group of items chosen by node type. ColoredTreeRenderer colours each expansion
 * glyph and row text by the node's state.
 */
using Aladdin.HASP.Envelope;
using BDConfigTepl;
using BDConfigTepl.Assessment;
using Logging;
using Storgs;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using System.Linq;
using Generic = System.Collections.Generic;
using LiteControls = Obbelix.Lite.Controls;

[EnvelopeMethodProtectionAttributes(Protect = true)]
internal static partial class NodeMenuFactory
{
    /// <summary>
    /// Call this once at startup. A second call throws because the hooks are already set, but it
    /// still overwrites ViewMode before it throws.
    /// </summary>
    public static void RegisterProvider()
    {
        NodeActionFactory.ViewMode = Program.GetStartupMode();

        // If either hook is already set, the method throws rather than silently replacing a
        // provider.
        if (NodeActionFactory.ActionsProvider != null || ConfigTreeNode.MenuProvider != null)
        {
            throw new InvalidOperationException();
        }

        // These method groups become delegates that the tree calls each time it needs actions or a
        // context menu.
        NodeActionFactory.ActionsProvider = CreateTreeActions;
        ConfigTreeNode.MenuProvider = PopulateContextMenu;
    }

    /// <summary>
    /// Returns an empty array for every type except BDNode. All items share one MenuState, so every
    /// delegate targets the same NodeActions instance.
    /// </summary>
    static ConfigNodeBase[] CreateTreeActions(NodeConfig.TypeNodeConfig type)
    {
        var state = new MenuState
        {
            Actions = new NodeActions(type),
        };

        var items = new Generic.List<ConfigNodeBase>();

        // Only the database root node gets actions.
        if (type == NodeConfig.TypeNodeConfig.BDNode)
        {
            // In enRunResource mode, all four add and restore items are left out.
            if (Program.GetStartupMode() != AppMode.enRunResource)
            {
                var addTable = new ActionMenuItem("Добавить таблицу ", Resources2.GetBitmap08(), true, state.Actions.AddTable, "Добавить таблицу в базу данных", false);
                addTable.SetExtraText("Таблица");
                items.Add(addTable);

                var addTableFromFile = new ActionMenuItem("Добавить таблицу из файла *.sqlite", Resources2.GetBitmap08(), true, state.Actions.AddTableFromFile, "Добавить таблицу из файла *.sqlite", false);
                addTableFromFile.SetExtraText("Таблица");
                addTableFromFile.SetModified(true);
                items.Add(addTableFromFile);

                var restoreDatabase = new ActionMenuItem("Восстановить базу данных из файла *.backup", Resources2.GetBitmap04(), true, state.Actions.RestoreDatabase, "Восстановить базу данных из файла *.backup", false);
                restoreDatabase.SetExtraText("База данных");
                items.Add(restoreDatabase);

                var restoreStructure = new ActionMenuItem("Восстановить структуру базы данных из файла *.backup", Resources2.GetBitmap04(), true, state.Actions.RestoreDatabaseStructure, "Восстановить структуру базы данных из файла *.backup", false);
                restoreStructure.SetExtraText("База данных");
                restoreStructure.SetModified(true);
                items.Add(restoreStructure);
            }

            var saveDatabase = new ActionMenuItem("Сохранить базу данных в файл *.backup", Resources2.GetBitmap06(), true, state.Actions.SaveDatabase, "Сохранить базу данных в файл *.backup", false);
            saveDatabase.SetExtraText("База данных");
            saveDatabase.SetModified(true);
            items.Add(saveDatabase);

            // In enRunResource mode, the template items, the second test save item and the restart
            // item are left out too. That leaves only the save, the first test save and the exit
            // items. Outside that mode there are 9 + N items, where N is the number of template
            // files.
            if (Program.GetStartupMode() != AppMode.enRunResource)
            {
                // If the Struct folder is missing, the menu gets no template items and is
                // otherwise unaffected. Any other I/O exception still propagates out of the
                // method.
                try
                {
                    // The path is the backup path with "/Struct" appended, and files are matched
                    // against the pattern returned by StringLookup.
                    var files = Directory.GetFiles(Program.GetBackupPath() + "/Struct", StringLookup.Get(-1511628258));
                    for (int index = 0; index < files.Length; index++)
                    {
                        // Each file gets its own FileMenuEntry, so its SaveByTemplate delegate is
                        // bound to that file's path while still sharing the common state.
                        var entry = new FileMenuEntry() { State = state, FilePath = files[index] };
                        // The label ends with the file name without its extension; for example,
                        // ".../Struct/abc.xml" gives a label ending in "abc".
                        var templateItem = new ActionMenuItem("Сохранить данные по шаблону " + Path.GetFileNameWithoutExtension(entry.FilePath), Resources2.GetBitmap06(), true, entry.SaveByTemplate, "Назначение: xml файлы для настройки области опроса, шаблонов и прочего", false);
                        templateItem.SetExtraText("База данных");
                        items.Add(templateItem);
                    }
                }
                catch (DirectoryNotFoundException)
                { }
            }

            items.Add(new ActionMenuItem("Сохранить данные по IL3500 (ТЕСТ)", Resources2.GetBitmap23(), true, state.Actions.SaveIl3500Data, "xml файлы для настройки области опроса, шаблонов и прочего в IL3500. (ТЕСТ)", true));

            if (Program.GetStartupMode() != AppMode.enRunResource)
            {
                items.Add(new ActionMenuItem("Сохранить данные IL5000 (для ИВАН ПЕТРОВ) (ТЕСТ)", Resources2.GetBitmap07(), true, state.Actions.SaveIl5000Data, "xml файлы для настройки области опроса, шаблонов и прочего в IL3500. (ТЕСТ)", true));
            }

            // The exit item is added in every startup mode.
            var exitItem = new ActionMenuItem("Выход ...", Resources2.GetBitmap05(), true, state.Actions.ExitApplication, "Выход из приложения", false);
            exitItem.SetExtraText("Приложение");
            items.Add(exitItem);

            if (Program.GetStartupMode() != AppMode.enRunResource)
            {
                var restartItem = new ActionMenuItem("Перезагрузка программы", Resources2.GetBitmap05(), true, state.Actions.RestartApplication, "Перезагрузка программы", false);
                restartItem.SetExtraText("Приложение");
                restartItem.SetModified(true);
                items.Add(restartItem);
            }
        }

        return items.ToArray();
    }

    /// <summary>
    /// Adds items to the caller's collection and never clears it, so anything already in it stays
    /// at the top. Items for a single selection come before the group items.
    /// </summary>
    static void PopulateContextMenu(ViewContext context, ToolStripItemCollection items, ConfigTreeNode[] nodes, NodeConfig.TypeNodeConfig type)
    {
        // The builder keeps the type, context, items and nodes, so its methods can be passed
        // directly as click handlers.
        var builder = new NodeMenuBuilder(type, context, items, nodes);

        // These items read nodes[0]'s config, so they are offered only when exactly one node is
        // selected.
        if (nodes.Length == 1)
        {
            switch (type)
            {
                case NodeConfig.TypeNodeConfig.ConnectNode:

                    var connect = nodes[0].GetConfig() as ConnectNode;
                    // The template item is offered only for a locked connection whose connection
                    // type is Modbus.
                    if (connect.Locked && connect.TypeConnect == ConnectType.enTypeConnect.Modbus)
                    {
                        builder.AddItem("Добавить параметр опроса по шаблону", Resources2.GetBitmap48(), "Добавление параметра опроса по шаблону, который записывает данные с автоматической привязкой к ресурсам", builder.AddParameterByTemplate);
                    }

                    break;

                case NodeConfig.TypeNodeConfig.DeviceParametr:

                    var parameter = nodes[0].GetConfig() as DeviceParametr;

                    // Offered only when the parameter's point already links to a resource
                    // parameter.
                    if (parameter.PointNod != null && parameter.PointNod.ResourceParameter != null)
                    {
                        builder.AddItem("Добавить ресурс для параметра", Resources2.GetBitmap19(), StringLookup.Get(-1511625086), builder.AddResourceForParameter);
                    }

                    break;

                case NodeConfig.TypeNodeConfig.ResourceParameter:

                    // The type pattern means a config of any other type just adds nothing.
                    if (nodes[0].GetConfig() is ResourceParameter resource && resource.PointNod != null && resource.PointNod.Deviceparametr != null)
                    {
                        builder.AddItem("Добавить параметр для ресурса", Resources2.GetBitmap19(), StringLookup.Get(-1511625196), builder.AddParameterForResource);
                    }

                    break;
            }
        }

        // This switch runs for any number of selected nodes. ConnectNode, DeviceParametr and
        // ResourceParameter appear in both switches, so a single such node gets its specific item
        // followed by its group items.
        switch (type)
        {
            // Link nodes get search items and address nodes get main items. Both then get
            // properties, a separator and the create and delete address items, but not the default
            // items.
            case NodeConfig.TypeNodeConfig.LinkNode:
            case NodeConfig.TypeNodeConfig.AddressNode:

                (type == NodeConfig.TypeNodeConfig.LinkNode ? (Action)builder.AddSearchItems : builder.AddMainItems)();
                builder.AddItem("Свойства ...", Resources2.GetBitmap11(), "Администрирование", builder.ShowProperties);
                // The separator goes straight into the collection instead of through the builder,
                // so it sits between the properties item and the address items.
                items.Add(new ToolStripSeparator());
                builder.AddItem("Создать дочерний адрес", Resources2.GetBitmap39(), "Создать дочерний адрес в базе данных", builder.CreateChildAddress);
                builder.AddItem("Удалить адрес", Resources2.GetBitmap38(), "Удалить адрес и все данные о адресе из базы данных", builder.DeleteAddress);

                break;

            case NodeConfig.TypeNodeConfig.DeviceNode:
            case NodeConfig.TypeNodeConfig.ParameterNode:
            case NodeConfig.TypeNodeConfig.ArchiveNode:
            case NodeConfig.TypeNodeConfig.ResourceParameter:

                builder.AddSearchItems();
                builder.AddDefaultItems();

                break;

            case NodeConfig.TypeNodeConfig.ConnectNode:
            case NodeConfig.TypeNodeConfig.ParameterSettingItem:
            case NodeConfig.TypeNodeConfig.FolderOption:
            case NodeConfig.TypeNodeConfig.DSTableParametr:
            case NodeConfig.TypeNodeConfig.DeviceParametr:

                builder.AddMainItems();
                builder.AddDefaultItems();

                break;

            default:

                // Any type not listed above gets only the default items.
                builder.AddDefaultItems();
                break;
        }
    }

    /// <summary>
    /// Holds the NodeActions instance shared by every item of one CreateTreeActions call.
    /// </summary>
    private sealed class MenuState
    {
        public NodeActions Actions;
    }

    private sealed partial class FileMenuEntry
    {
        /// <summary>
        /// Full path of one template file found in the Struct folder.
        /// </summary>
        public string FilePath;
        public MenuState State;
    }

    private sealed partial class NodeActions : NodeTypeBase
    {
        /// <summary>
        /// The node type is passed on to the base class unchanged.
        /// </summary>
        public NodeActions(NodeConfig.TypeNodeConfig type) : base(type)
        { }

        [Serializable]
        internal sealed class ActionCache
        {
            /// <summary>
            /// A single shared instance. The static delegates next to it stay null until some code
            /// assigns them.
            /// </summary>
            public static readonly ActionCache Instance = new ActionCache();
            public static Func<ProjectItem, string> ProviderLabelGetter;
            public static Action<string> ProviderSelectAction;
            public static Action<string> ProviderRefreshAction;
        }

        internal sealed class StorageNodePair
        {
            public BDNode Node;
            public StorageResponce StorageResponse;
        }
    }

    internal static class SharedState
    {
        public static int SequenceNumber;

        /// <summary>
        /// Nodes marked in the current marking sequence.
        /// </summary>
        public static ConfigTreeNode[] MarkedNodes;
    }
}

internal sealed class ColoredTreeRenderer : LiteControls::ExtTreeRenderer
{
    public ColoredTreeRenderer()
    { }

    /// <summary>
    /// By default the glyph is none and the brush is white; that holds for rows that are not
    /// ConfigTreeNode and for nodes without children. Brush priority is IsNew, then SubLocked, then
    /// IsChanged. For example, a node that is both new and changed gets Aquamarine.
    /// </summary>
    protected override void DrawExpansionGlyphManual(Graphics graphics, Rectangle bounds, bool expanded)
    {
        var glyph = LiteControls::ExtTreeRenderer.GlyphState.enNone;
        var brush = Brushes.White;
        var node = RowObject as ConfigTreeNode;

        if (node != null)
        {
            if (node.GetChildCount() > 0)
            {
                glyph = expanded ? LiteControls::ExtTreeRenderer.GlyphState.enOpen : LiteControls::ExtTreeRenderer.GlyphState.enClose;
            }

            if (node.GetConfig().IsNew)
            {
                brush = Brushes.Aquamarine;
            }
            else if (node.GetConfig().SubLocked)
            {
                // Among sub-locked nodes, a node that is itself locked gets LawnGreen, and any
                // other gets Yellow.
                brush = node.GetConfig().Locked ? Brushes.LawnGreen : Brushes.Yellow;
            }
            else if (node.GetConfig().IsChanged)
            {
                brush = Brushes.Silver;
            }
        }

        // Hands the chosen glyph and brush to the base overload, which does the drawing.
        DrawExpansionGlyphManual(graphics, bounds, glyph, brush);
    }

    /// <summary>
    /// A marked node is always DeepSkyBlue, even when it has a row colour. Otherwise a non-null row
    /// colour replaces the base colour, and with neither the base colour is returned.
    /// </summary>
    public override Color GetForegroundColor()
    {
        var color = base.GetForegroundColor();
        var node = ListItem.RowObject as ConfigTreeNode;

        if (node != null)
        {
            if (node.GetIsMarked())
            {
                color = Color.DeepSkyBlue;
            }

            else if (node.GetRowColor() != null)
            {
                color = node.GetRowColor().Value;
            }
        }

        return color;
    }
}
