/*
 * Builds, for a selection of configuration nodes that share one node type, the editor panels and
 * the context-menu actions the UI shows for them. BuildNodeItems assembles the panels and gets its
 * action page from BuildActionItems. BuildActionItems merges BuildBaseActions and
 * BuildExtraActions, then removes duplicates and filters the result by selection size, modem
 * presence and view mode. Both builders read the shared static ViewMode. BuildBaseActions also
 * reads ActionsProvider, and each builder hands a NodeContextMenu the very list it returns, so the
 * order of calls fixes the menu order. ResourceGridItem is one panel: it wraps a parameter grid
 * and reuses an earlier grid when that grid shows the same tasks.
 */
using BDConfigTepl;
using BDConfigTepl.Assessment;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Utils;

public static class NodeActionFactory
{
    /// <summary>
    /// Supplies caller-defined actions for a node type. BuildBaseActions puts its result at the
    /// front of the list, ahead of every built-in action.
    /// </summary>
    public delegate ConfigNodeBase[] ActionsProviderDelegate(BDConfigTepl.NodeConfig.TypeNodeConfig nodeType);

    /// <summary>
    /// Read on every build. Restricted trims panels and most actions, and Admin is the only mode
    /// that adds EDIT_PROPERTES for USPD and TERMINAL_USPD.
    /// </summary>
    public static AppMode ViewMode;

    /// <summary>
    /// Optional hook. When it is null, BuildBaseActions produces only the built-in actions.
    /// </summary>
    public static NodeActionFactory.ActionsProviderDelegate ActionsProvider;

    /// <summary>
    /// Builds the editor panels for the selected nodes. Throws ArgumentException on a null or empty
    /// selection. Panel order is: task browser, action page, history page, type-specific grids, map
    /// view.
    /// </summary>
    public static NodeEditorBase[] BuildNodeItems(BDConfigTepl.NodeConfig.TypeNodeConfig nodeType, BDConfigTepl.NodeConfig[] nodes)
    {
        if (nodes == null || nodes.Length < 1)
        {
            throw new System.ArgumentException("objs == null || objs.Length < 1");
        }
        System.Collections.Generic.List<NodeEditorBase> items = new System.Collections.Generic.List<NodeEditorBase>();
        // True when at least one element is non-null. An array holding only nulls passes the
        // argument check but gets no task browser, and this flag is also passed to RemoveUnmatched
        // as its match flag.
        bool hasNode = nodes.FirstOrDefault((BDConfigTepl.NodeConfig node) => node != null) != null;
        if (hasNode)
        {
            switch (nodeType)
            {
                case BDConfigTepl.NodeConfig.TypeNodeConfig.TERMINAL_USPD:
                case BDConfigTepl.NodeConfig.TypeNodeConfig.LOW_BORDER_DEVICE:
                case BDConfigTepl.NodeConfig.TypeNodeConfig.PRIBOR_USPD:
                case BDConfigTepl.NodeConfig.TypeNodeConfig.GSM_MODEM:
                case BDConfigTepl.NodeConfig.TypeNodeConfig.MODEM:
                case BDConfigTepl.NodeConfig.TypeNodeConfig.GROUP_DEVICES:
                case BDConfigTepl.NodeConfig.TypeNodeConfig.PREDPRIATIE:
                    items.Add(new TaskBrowserPanel(nodeType));
                    break;
            }
        }
        // The actions are built from the same nodes and ViewMode. An empty result adds no action
        // page rather than an empty one.
        ConfigNodeBase[] actions = BuildActionItems(nodeType, nodes);
        if (actions.Length != 0)
        {
            items.Add(new PluginPage(actions));
        }
        // Restricted mode shows no history page, grids, device list or map.
        if (NodeActionFactory.ViewMode != AppMode.Restricted)
        {
            // USPD, AISKUE_ROOT and ENTERPRISE get no history page; every other type, including
            // types handled nowhere else, gets one.
            switch (nodeType)
            {
                case BDConfigTepl.NodeConfig.TypeNodeConfig.USPD:
                case BDConfigTepl.NodeConfig.TypeNodeConfig.AISKUE_ROOT:
                case BDConfigTepl.NodeConfig.TypeNodeConfig.ENTERPRISE:
                    break;
                default:
                    items.Add(new HistoryItem());
                    break;
            }
            switch (nodeType)
            {
                case BDConfigTepl.NodeConfig.TypeNodeConfig.TERMINAL_USPD:
                case BDConfigTepl.NodeConfig.TypeNodeConfig.LOW_BORDER_DEVICE:
                case BDConfigTepl.NodeConfig.TypeNodeConfig.PRIBOR_USPD:
                case BDConfigTepl.NodeConfig.TypeNodeConfig.GSM_MODEM:
                {
                    // The parameters are gathered for the whole selection. The resource grid lists
                    // all of them, while the task list and point grid below see only the scale and
                    // bit kinds.
                    BDConfigTepl.Assessment.ResourceParameter[] parameters = Utils.Navigator.GetResourceParamFromObjects(nodeType, nodes);
                    if (parameters.Length != 0)
                    {
                        items.Add(new ResourceGridItem(parameters));
                        List<TaskParametr> tasks = new List<TaskParametr>();
                        List<PointNode> points = new List<PointNode>();
                        // Tasks and points are filled together, so the same index in both lists
                        // belongs to the same parameter. Example: parameters [scale p1, other p2,
                        // bit p3] give tasks [p1 tasks, p3 tasks] and points [p1 point, p3 point],
                        // while the grid shows all three.
                        foreach (ResourceParameter parameter in (from q in parameters
                                                                 where q is ScalesResourceParameter || q is BitResourceParameter
                                                                 select q))
                        {
                            tasks.Add(parameter.ParametrTasks);
                            points.Add(parameter.PointNod);
                        }
                        // The count comes from matching parameters, not from null checks, so a
                        // matching parameter whose tasks are null still adds both panels.
                        if (tasks.Count > 0)
                        {
                            items.Add(new TaskListItem(tasks.ToArray()));
                            items.Add(new PointNodeGrid(points.ToArray()));
                        }
                    }
                    // Added for these four types whether or not any parameters were found.
                    items.Add(new AnalyticsParametersPanel());
                    break;
                }
                case BDConfigTepl.NodeConfig.TypeNodeConfig.MODEM:
                case BDConfigTepl.NodeConfig.TypeNodeConfig.GROUP_DEVICES:
                case BDConfigTepl.NodeConfig.TypeNodeConfig.GPS_USPD:
                case BDConfigTepl.NodeConfig.TypeNodeConfig.PREDPRIATIE:
                {
                    List<DeviceNode> devices = new List<DeviceNode>();
                    // The callback only records each DeviceNode it is given, in visit order, into
                    // the captured list. It returns false for every node.
                    System.Func<BDConfigTepl.NodeConfig, bool> deviceFilter = delegate (BDConfigTepl.NodeConfig node)
                    {
                        DeviceNode device = node as DeviceNode;
                        if (device != null)
                        {
                            devices.Add(device);
                        }
                        return false;
                    };
                    foreach (BDConfigTepl.NodeConfig node in nodes)
                    {
                        // Each selected node is walked on its own. A device reached from two
                        // selected nodes can therefore appear twice in the list.
                        Utils.Navigator.ReqursiveLoopFix(node, deviceFilter);
                    }
                    if (devices.Count > 0)
                    {
                        items.Add(new DeviceListItem(devices.ToArray()));
                    }
                    break;
                }
            }
            if (nodeType == BDConfigTepl.NodeConfig.TypeNodeConfig.TERMINAL_USPD)
            {
                items.Add(new MapViewPanel());
            }
        }
        // A single selection counts as fewer than two nodes. See RemoveUnmatched for which panels
        // this call drops.
        NodeActionFactory.RemoveUnmatched<NodeEditorBase>(items, nodes.Length <= 1, hasNode);
        return items.ToArray();
    }

    /// <summary>
    /// Validates the selection the same way as BuildNodeItems, then narrows the combined action
    /// list step by step. Every filter works on one list, so later steps see only what earlier
    /// steps left.
    /// </summary>
    public static ConfigNodeBase[] BuildActionItems(BDConfigTepl.NodeConfig.TypeNodeConfig nodeType, BDConfigTepl.NodeConfig[] nodes)
    {
        if (nodes == null || nodes.Length < 1)
        {
            throw new System.ArgumentException("objs == null || objs.Length < 1");
        }
        // Base actions go first and type-specific extras after them. RemoveDuplicates then keeps
        // the later copy of any repeated item, so a repeat takes its place among the extras.
        System.Collections.Generic.List<ConfigNodeBase> actions = new System.Collections.Generic.List<ConfigNodeBase>(NodeActionFactory.BuildBaseActions(nodeType));
        List<ConfigNodeBase> extraActions = new List<ConfigNodeBase>(NodeActionFactory.BuildExtraActions(nodeType, nodes));
        actions.AddRange(extraActions);
        // Null elements are not IModem, so a selection of only nulls counts as having no modem.
        bool hasModem = nodes.FirstOrDefault((BDConfigTepl.NodeConfig q) => q is BDConfigTepl.RadioChannelNode.IModem) != null;
        NodeActionFactory.RemoveDuplicates<ConfigNodeBase>(actions);
        // The selection has more than one node when nodes.Length is two or more.
        NodeActionFactory.RemoveUnmatched<ConfigNodeBase>(actions, nodes.Length <= 1, hasModem);
        if (!hasModem)
        {
            // Only the first MODEM_RESET is removed. The break is required because changing a list
            // while a foreach runs over it throws on the next step.
            foreach (ConfigNodeBase action in actions)
            {
                if (action.GetTitle() == "MODEM_RESET")
                {
                    actions.Remove(action);
                    break;
                }
            }
        }
        // Runs backwards so RemoveAt does not shift entries still to be checked. Outside ROOT,
        // only MODEM_RESET and SELL_DEVICE_REMOVE survive, and only if earlier steps kept them.
        if (NodeActionFactory.ViewMode == AppMode.Restricted && nodeType != BDConfigTepl.NodeConfig.TypeNodeConfig.ROOT)
        {
            for (int index = actions.Count - 1; index >= 0; index--)
            {
                if (actions[index].GetTitle() != "MODEM_RESET" && actions[index].GetTitle() != "SELL_DEVICE_REMOVE")
                {
                    actions.RemoveAt(index);
                }
            }
        }
        return actions.ToArray();
    }

    /// <summary>
    /// Walks from the end and keeps the first copy it meets, which is the last copy in list order.
    /// Equality is the element type's own. Example: [a, b, a] checks a, then b, then finds a
    /// already seen at index 0, giving [b, a].
    /// </summary>
    public static void RemoveDuplicates<T>(System.Collections.Generic.List<T> list)
    {
        System.Collections.Generic.HashSet<T> seen = new System.Collections.Generic.HashSet<T>();
        for (int index = list.Count - 1; index >= 0; index--)
        {
            if (!seen.Add(list[index]))
            {
                list.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// Provider actions come first, then the built-in actions for the type. PREDPRIATIE and any
    /// type not listed fall to the default case and get only provider actions; PREDPRIATIE items
    /// come from BuildExtraActions.
    /// </summary>
    public static ConfigNodeBase[] BuildBaseActions(BDConfigTepl.NodeConfig.TypeNodeConfig nodeType)
    {
        System.Collections.Generic.List<ConfigNodeBase> actions = new System.Collections.Generic.List<ConfigNodeBase>();
        // The menu is given the same list, so its AddMenuItem, AddCopyPasteItems and
        // AddAssessmentItems calls land between the direct Add calls, in call order.
        NodeContextMenu menu = new NodeContextMenu(nodeType, actions);
        if (NodeActionFactory.ActionsProvider != null)
        {
            actions.AddRange(NodeActionFactory.ActionsProvider(nodeType));
        }
        switch (nodeType)
        {
            case BDConfigTepl.NodeConfig.TypeNodeConfig.USPD:
            case BDConfigTepl.NodeConfig.TypeNodeConfig.TERMINAL_USPD:
            {
                // Shared by USPD and TERMINAL_USPD. Most blocks below that are gated on
                // TERMINAL_USPD add only to that type.
                actions.Add(new ActionMenuItem("FULL_REQUEST", Resources2.GetBitmap24(), false, menu.AddAssessmentNodes, "\u0417\u0430\u043F\u0440\u043E\u0441 \u0434\u0430\u043D\u043D\u044B\u0445", true)
                {
                    resetListViewOnFinish = true
                });
                if (nodeType == BDConfigTepl.NodeConfig.TypeNodeConfig.TERMINAL_USPD)
                {
                    actions.Add(new ActionMenuItem("I_READ_DATA", Resources2.GetBitmap26(), false, menu.AddMissingResources, "\u0421\u0447\u0438\u0442\u0430\u0442\u044C \u0434\u0430\u043D\u043D\u044B\u0435 \u0441 \u041F\u0420\u0418\u0411\u041E\u0420\u041E\u0412", true)
                    {
                        resetListViewOnFinish = true
                    });
                    ActionMenuItem writeItem = new ActionMenuItem("I_WRITE_DATA", Resources2.GetBitmap27(), false, menu.ShowInsertResources, "\u0417\u0430\u043F\u0438\u0441\u0430\u0442\u044C \u0434\u0430\u043D\u043D\u044B\u0435 \u043D\u0430 \u041F\u0420\u0418\u0411\u041E\u0420\u042B", true);
                    writeItem.SetModified(true);
                    writeItem.resetListViewOnFinish = true;
                    actions.Add(writeItem);
                    actions.Add(new ActionMenuItem("I_READ_ATTEMPTS", Resources2.GetBitmap25(), true, menu.EditPlacePattern, "\u041F\u0440\u043E\u0441\u043C\u043E\u0442\u0440 \u043D\u0430\u0440\u0443\u0448\u0435\u043D\u0438\u0439 \u0434\u043E\u0441\u0442\u0443\u043F\u0430 \u0441 \u041F\u0420\u0418\u0411\u041E\u0420\u041E\u0412", false)
                    {
                        resetListViewOnFinish = true
                    });
                }
                if (nodeType == BDConfigTepl.NodeConfig.TypeNodeConfig.TERMINAL_USPD)
                {
                    actions.Add(new ActionMenuItem("CREATE_SUB_STATION", Resources2.GetBitmap09(), true, menu.ExportElectro, "\u0421\u043E\u0437\u0434\u0430\u043D\u0438\u0435 \u0434\u043E\u043F\u043E\u043B\u043D\u0438\u0442\u0435\u043B\u044C\u043D\u043E\u0439 \u043F\u043E\u0434\u0441\u0442\u0430\u043D\u0446\u0438\u0438", false));
                }
                // Added for both USPD and TERMINAL_USPD, after the TERMINAL_USPD-only read, write,
                // access and substation items.
                ActionMenuItem newDeviceItem = new ActionMenuItem("NEW_DEVICE", Resources2.GetBitmap14(), true, menu.PasteFromExcel, "\u0421\u043E\u0437\u0434\u0430\u0442\u044C \u043D\u043E\u0432\u044B\u0439 \u043F\u0440\u0438\u0431\u043E\u0440", false);
                newDeviceItem.SetModified(true);
                actions.Add(newDeviceItem);
                if (NodeActionFactory.ViewMode == AppMode.Admin)
                {
                    ActionMenuItem editItem = new ActionMenuItem("EDIT_PROPERTES", Resources2.GetBitmap03(), true, menu.AddDefaultConnection, "\u0418\u0437\u043C\u0435\u043D\u0435\u043D\u0438\u0435 \u043D\u0430\u0441\u0442\u0440\u043E\u0435\u043A", true);
                    // The modified flag is set only for USPD. TERMINAL_USPD gets the same item,
                    // only in Admin mode, but unflagged.
                    editItem.SetModified(nodeType == BDConfigTepl.NodeConfig.TypeNodeConfig.USPD);
                    editItem.resetListViewOnFinish = true;
                    actions.Add(editItem);
                }
                if (nodeType == BDConfigTepl.NodeConfig.TypeNodeConfig.TERMINAL_USPD)
                {
                    // This item and the next one share a title, icon and text but bind AddUspd and
                    // AddUspd2 respectively.
                    ActionMenuItem requestConfigItem = new ActionMenuItem("RESPONSE_KD_CONFIG_MQTT", Resources2.GetBitmap40(), false, menu.AddUspd, "\u0417\u0430\u043F\u0440\u043E\u0441 \u043F\u0430\u0440\u0430\u043C\u0435\u0442\u0440\u043E\u0432 \u041A\u0414 \u043F\u0440\u0438\u043D\u044F\u0442\u044B\u0445 \u0432 MQTT", true);
                    requestConfigItem.SetModified(true);
                    requestConfigItem.resetListViewOnFinish = true;
                    actions.Add(requestConfigItem);
                    ActionMenuItem acceptConfigItem = new ActionMenuItem("RESPONSE_KD_CONFIG_MQTT", Resources2.GetBitmap40(), false, menu.AddUspd2, "\u0417\u0430\u043F\u0440\u043E\u0441 \u043F\u0430\u0440\u0430\u043C\u0435\u0442\u0440\u043E\u0432 \u041A\u0414 \u043F\u0440\u0438\u043D\u044F\u0442\u044B\u0445 \u0432 MQTT", true);
                    acceptConfigItem.SetModified(true);
                    acceptConfigItem.resetListViewOnFinish = true;
                    actions.Add(acceptConfigItem);
                    // The copy and paste items go between the MQTT request items and
                    // EDIT_DEVICE_CONFIG because the menu appends to the shared list at this point.
                    menu.AddCopyPasteItems();
                    actions.Add(new ActionMenuItem("EDIT_DEVICE_CONFIG", Resources2.GetBitmap28(), false, menu.EditPlaceComplex, "\u0418\u0437\u043C\u0435\u043D\u0438\u0442\u044C \u043F\u0430\u0440\u0430\u043C\u0435\u0442\u0440\u044B \u041A\u0414 \u043F\u0435\u0440\u0435\u0437\u0430\u0439\u0442\u0438", false));
                }
                // Runs for USPD and TERMINAL_USPD alike, after every type-specific item added so
                // far, and before MQTT_CH_ALL_STATE for TERMINAL_USPD.
                menu.AddAssessmentItems();
                if (nodeType == BDConfigTepl.NodeConfig.TypeNodeConfig.TERMINAL_USPD)
                {
                    ActionMenuItem stateItem = new ActionMenuItem("MQTT_CH_ALL_STATE", Resources2.GetBitmap21(), false, menu.DeleteSelectedNodes, "\u041F\u043E\u043B\u0443\u0447\u0438\u0442\u044C \u0432\u0441\u0435 \u0441\u043E\u0441\u0442\u043E\u044F\u043D\u0438\u044F \u041A\u0414 \u043F\u043E MTQQT", false);
                    stateItem.SetModified(true);
                    stateItem.resetListViewOnFinish = true;
                    actions.Add(stateItem);
                }
                break;
            }
            case BDConfigTepl.NodeConfig.TypeNodeConfig.LOW_BORDER_DEVICE:
                // Single-case types below add one menu entry through the shared menu. Which
                // arguments are null or false differs per type, as written.
                menu.AddMenuItem(menu.AddResourceGroups, StringLookup.Get(-1511607501), StringLookup.Get(-1511608106), true, true, StringLookup.Get(-1511608217));
                break;
            case BDConfigTepl.NodeConfig.TypeNodeConfig.PRIBOR_USPD:
                menu.AddMenuItem(menu.AddResourceParameters, StringLookup.Get(-1511608290), StringLookup.Get(-1511607867), true, true, StringLookup.Get(-1511607984));
                break;
            case BDConfigTepl.NodeConfig.TypeNodeConfig.GSM_MODEM:
                menu.AddMenuItem(null, null, null, false, true, StringLookup.Get(-1511608015));
                break;
            case BDConfigTepl.NodeConfig.TypeNodeConfig.AISKUE_ROOT:
            {
                ActionMenuItem editItem = new ActionMenuItem("EDIT_PROPERTES", Resources2.GetBitmap03(), true, menu.AddConnectionGroup, "\u0418\u0437\u043C\u0435\u043D\u0438\u0442\u044C \u043D\u0430\u0441\u0442\u0440\u043E\u0435\u043A", true);
                editItem.SetModified(true);
                editItem.resetListViewOnFinish = true;
                actions.Add(editItem);
                menu.AddAssessmentItems();
                break;
            }
            case BDConfigTepl.NodeConfig.TypeNodeConfig.MODEM:
                menu.AddMenuItem(menu.AddConfiguration, StringLookup.Get(-1511604631), StringLookup.Get(-1511604712), true, true, StringLookup.Get(-1511604321));
                break;
            case BDConfigTepl.NodeConfig.TypeNodeConfig.GROUP_DEVICES:
            {
                actions.Add(new ActionMenuItem(StringLookup.Get(-1511604392), Resources2.GetBitmap16(), false, menu.AddDevices, StringLookup.Get(-1511604477), true)
                {
                    resetListViewOnFinish = true
                });
                actions.Add(new ActionMenuItem(StringLookup.Get(-1511605084), Resources2.GetBitmap16(), false, menu.InsertDevices, StringLookup.Get(-1511605171), true)
                {
                    resetListViewOnFinish = true
                });
                ActionMenuItem importItem = new ActionMenuItem(StringLookup.Get(-1511604746), Resources2.GetBitmap17(), false, menu.ImportDevicesFromFile, StringLookup.Get(-1511604477), true);
                importItem.SetModified(true);
                importItem.resetListViewOnFinish = true;
                actions.Add(importItem);
                menu.AddMenuItem(null, null, null, true, true, StringLookup.Get(-1511604819));
                break;
            }
            case BDConfigTepl.NodeConfig.TypeNodeConfig.GPS_USPD:
                menu.AddMenuItem(null, null, null, false, true, StringLookup.Get(-1511604972));
                break;
            case BDConfigTepl.NodeConfig.TypeNodeConfig.ENTERPRISE:
            case BDConfigTepl.NodeConfig.TypeNodeConfig.ETHERNET_DEVICE:
                menu.AddAssessmentItems();
                break;
            case BDConfigTepl.NodeConfig.TypeNodeConfig.LINE:
                // LINE, MODEM_GSM, HIGHT_BORDER_DEVICE and the POINTS_LINE group all use the title
                // ONLY_MODEM_INIT, each with its own handler.
                menu.AddMenuItem(menu.AddTypePlaces, "ONLY_MODEM_INIT", "\u0421\u0431\u0440\u043E\u0441 \u043C\u043E\u0434\u0435\u043C\u0430 \u0438\u0437 \u043A\u043E\u043C\u0430\u043D\u0434\u044B", false, false, null);
                break;
            case BDConfigTepl.NodeConfig.TypeNodeConfig.LINE_FROM_IVK:
                menu.AddMenuItem(null, null, null, false, false, "\u041A\u043E\u043F\u0438\u0440\u043E\u0432\u0430\u0442\u044C IP \u0438 \u043F\u043E\u0440\u0442 \u0434\u043E\u0441\u0442\u0443\u043F\u0430");
                break;
            case BDConfigTepl.NodeConfig.TypeNodeConfig.MODEM_GSM:
                menu.AddMenuItem(menu.AddPropertyTypePlaces, "ONLY_MODEM_INIT", "\u0421\u0431\u0440\u043E\u0441 \u043C\u043E\u0434\u0435\u043C\u0430 \u0438\u0437 \u043A\u043E\u043C\u0430\u043D\u0434\u044B", false, false, null);
                break;
            case BDConfigTepl.NodeConfig.TypeNodeConfig.MODEM_GSM_FROM_IVK:
                menu.AddMenuItem(null, null, null, false, false, "\u041A\u043E\u043F\u0438\u0440\u043E\u0432\u0430\u0442\u044C \u0430\u0434\u0440\u0435\u0441 \u0441\u0435\u0440\u0432\u0435\u0440\u0430 \u0438 \u043F\u043E\u0440\u0442 \u0434\u043E\u0441\u0442\u0443\u043F\u0430 \u0441 \u0418\u0412\u041A");
                break;
            case BDConfigTepl.NodeConfig.TypeNodeConfig.HIGHT_BORDER_DEVICE:
                menu.AddMenuItem(menu.AddTypeSensors, "ONLY_MODEM_INIT", "\u041F\u0435\u0440\u0435\u0437\u0430\u0433\u0440\u0443\u0437\u043A\u0430", false, false, null);
                break;
            case BDConfigTepl.NodeConfig.TypeNodeConfig.HIGHT_BORDER_DEVICE_FROM_IVK:
                menu.AddMenuItem(null, null, null, false, false, "Ping -t");
                break;
            case BDConfigTepl.NodeConfig.TypeNodeConfig.POINTS_LINE:
            case BDConfigTepl.NodeConfig.TypeNodeConfig.MODEM_ETHERNET:
            case BDConfigTepl.NodeConfig.TypeNodeConfig.BORDER_DEVICE:
                menu.AddMenuItem(menu.AddValueNodes, "ONLY_MODEM_INIT", "\u0418\u043D\u0438\u0446\u0438\u0438\u0440\u043E\u0432\u0430\u0442\u044C \u043F\u043E\u043B\u043B\u0438\u043D\u0433 \u0432\u0441\u0435\u0445 \u043F\u0440\u0438\u0431\u043E\u0440\u043E\u0432 \u043D\u0430 \u043B\u0438\u043D\u0438\u044F\u0445", false, false, null);
                break;
            case BDConfigTepl.NodeConfig.TypeNodeConfig.POINTS_LINE_FROM_IVK:
            case BDConfigTepl.NodeConfig.TypeNodeConfig.MODEM_ETHERNET_FROM_IVK:
            case BDConfigTepl.NodeConfig.TypeNodeConfig.BORDER_DEVICE_FROM_IVK:
                menu.AddMenuItem(null, null, null, false, false, StringLookup.Get(-1511606227));
                break;
            default:
                break;
        }
        return actions.ToArray();
    }

    /// <summary>
    /// Adds actions only for PREDPRIATIE; every other type gets an empty array. Indexing nodes[0]
    /// expects a non-empty array, which BuildActionItems checks before calling.
    /// </summary>
    public static ConfigNodeBase[] BuildExtraActions(BDConfigTepl.NodeConfig.TypeNodeConfig nodeType, BDConfigTepl.NodeConfig[] nodes)
    {
        System.Collections.Generic.List<ConfigNodeBase> actions = new System.Collections.Generic.List<ConfigNodeBase>();
        NodeContextMenu menu = new NodeContextMenu(nodeType, actions);
        if (nodeType == BDConfigTepl.NodeConfig.TypeNodeConfig.PREDPRIATIE)
        {
            // Only the first selected node decides the branch. A null first node is not USPDNode2
            // and takes this branch.
            if (!(nodes[0] is BDConfigTepl.USPDNode2))
            {
                actions.Add(new ActionMenuItem("DISCOVERY_DEVICES", Resources2.GetBitmap41(), false, menu.AddSerialConnection, "\u041E\u043F\u0440\u043E\u0441 \u0441\u043F\u0438\u0441\u043A\u0430 \u043F\u0440\u0438\u0431\u043E\u0440\u043E\u0432", true)
                {
                    resetListViewOnFinish = true
                });
                actions.Add(new ActionMenuItem("DCURVES_HISTORY", Resources2.GetBitmap43(), false, menu.AddTcpConnection, "\u041E\u043F\u0440\u043E\u0441 \u0438\u043D\u0442\u0435\u0440\u0432\u0430\u043B\u044C\u043D\u044B\u0445 \u043F\u0440\u043E\u0444\u0438\u043B\u0435\u0439 \u0442\u0435\u043A\u0449\u0435\u0433\u043E \u0434\u043D\u044F", true)
                {
                    resetListViewOnFinish = true
                });
                ActionMenuItem reportItem = new ActionMenuItem("D_CURVE_REPORT", Resources2.GetBitmap42(), false, menu.AddModemConnection, "\u041E\u043F\u0440\u043E\u0441 \u043F\u043E\u043B\u043D\u043E\u0442\u044B\u0445 \u0414\u041F\u0423", true);
                reportItem.SetModified(true);
                reportItem.resetListViewOnFinish = true;
                actions.Add(reportItem);
                actions.Add(new ActionMenuItem("GETCOMM", Resources2.GetBitmap45(), true, menu.RunUspdTool, "GetComm \u0437\u0430\u043F\u0440\u043E\u0441\u044B ->GetComm", false));
                actions.Add(new ActionMenuItem("SET_RASP_DAY_SUCCES", Resources2.GetBitmap47(), true, menu.ShowUspdStructure, "SetRaspDay Success", false));
                actions.Add(new ActionMenuItem("tst_70_version", Resources2.GetBitmap46(), true, menu.UploadFirmware, "\u0422\u0435\u0441\u0442 \u0432\u0435\u0440\u0441\u0438\u0439 \u043F\u0440\u043E\u0433\u0440\u0430\u043C\u043C", false));
                ActionMenuItem copyItem = new ActionMenuItem("SET_RASP_DAY_СOPY", Resources2.GetBitmap44(), true, menu.SaveUspdStructure, "SetRaspDay \u043A\u043E\u043F\u0438\u0440\u043E\u0432\u0430\u0442\u044C \u0441 \u043E\u0434\u043D\u043E\u0433\u043E \u043D\u0430 \u043E\u0441\u0442\u0430\u043B\u044C\u043D\u044B\u0435", true);
                copyItem.SetModified(true);
                actions.Add(copyItem);
            }
            else
            {
                // The USPDNode2 branch keeps just the discovery item and a copy item bound to
                // SaveUspd2Structure instead of SaveUspdStructure.
                actions.Add(new ActionMenuItem("DISCOVERY_DEVICES", Resources2.GetBitmap41(), false, menu.AddSerialConnection, "\u041E\u043F\u0440\u043E\u0441 \u0441\u043F\u0438\u0441\u043A\u0430 \u043F\u0440\u0438\u0431\u043E\u0440\u043E\u0432", true)
                {
                    resetListViewOnFinish = true
                });
                ActionMenuItem copyItem = new ActionMenuItem("SET_RASP_DAY_СOPY", Resources2.GetBitmap44(), true, menu.SaveUspd2Structure, "SetRaspDay \u043A\u043E\u043F\u0438\u0440\u043E\u0432\u0430\u0442\u044C \u0441 \u043E\u0434\u043D\u043E\u0433\u043E \u043D\u0430 \u043E\u0441\u0442\u0430\u043B\u044C\u043D\u044B\u0435", true);
                copyItem.SetModified(true);
                actions.Add(copyItem);
            }
            // Runs after either branch, so both end with this same entry.
            menu.AddMenuItem(null, null, null, false, true, StringLookup.Get(-1511620014));
        }
        return actions.ToArray();
    }

    /// <summary>
    /// Walks backwards so removals leave unchecked indices in place. An item is dropped when it
    /// reports a read-only view while more than one node is selected, or when it reports no grid
    /// layout while hasMatch is true.
    /// </summary>
    public static void RemoveUnmatched<T>(System.Collections.Generic.List<T> list, bool singleSelection, bool hasMatch) where T : ConfigPageBase
    {
        for (int index = list.Count - 1; index >= 0; index--)
        {
            // && binds tighter than ||, and & tighter than both, so this reads (read-only and not
            // single) or (not grid and hasMatch). The single & always calls UsesGridLayout.
            // Example: with singleSelection false and hasMatch false, a read-only grid item is
            // removed and a non-read-only non-grid item stays.
            if (list[index].IsReadOnlyView() && !singleSelection || !list[index].UsesGridLayout() & hasMatch)
            {
                list.RemoveAt(index);
            }
        }
    }
}
/// <summary>
/// Panel for resource parameters. It is never read-only and always uses grid layout, so
/// RemoveUnmatched never removes it.
/// </summary>
[Aladdin.HASP.Envelope.EnvelopeMethodProtectionAttributes(Protect = true)]
internal sealed class ResourceGridItem : NodeEditorBase
{
    /// <summary>
    /// Replaced by a reused grid in BuildControl and set to null by OnRelease.
    /// </summary>
    private ParameterGridForm grid;

    public ResourceGridItem(ResourceParameter[] parameters) : base("\u041F\u0430\u0440\u0430\u043C\u0435\u0442\u0440\u044B \u0440\u0435\u0441\u0443\u0440\u0441\u043E\u0432", Resources2.GetBitmap29())
    {
        // Created eagerly with the parameters, filling its parent. It gets its view context only
        // when BuildControl keeps it.
        this.grid = new ParameterGridForm(parameters)
        {
            Dock = DockStyle.Fill
        };
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override bool IsReadOnlyView()
    {
        return false;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override bool UsesGridLayout()
    {
        return true;
    }

    /// <summary>
    /// Reuses the control already shown when it is a parameter grid of the same length whose every
    /// parameter's ParametrTasks reference matches one in this grid. Otherwise it disposes the old
    /// grid and returns the new one.
    /// </summary>
    public override Control BuildControl(Control control, ViewContext context, BDConfigTepl.NodeConfig[] nodes)
    {
        ParameterGridForm previous = control as ParameterGridForm;
        // Example: earlier tasks [t1, t2] and new tasks [t2, t1] have equal length and every
        // earlier task is found, so the earlier grid is reused despite the order change.
        if (previous != null && previous.GetParameters().Length == this.grid.GetParameters().Length)
        {
            bool same = true;
            int index = 0;
            while (index < previous.GetParameters().Length)
            {
                // The lookup runs at once inside FirstOrDefault, so capturing the loop's index
                // reads the current value.
                if (this.grid.GetParameters().FirstOrDefault((ResourceParameter d) => d.ParametrTasks == previous.GetParameters()[index].ParametrTasks) == null)
                {
                    same = false;
                    break;
                }
                index++;
            }
            if (same)
            {
                // From here on this item works on the reused grid. SetViewContext is not called
                // again, so that grid keeps the context it already had.
                this.grid = previous;
                return previous;
            }
        }
        if (previous != null)
        {
            // The outgoing grid is stopped before the new grid takes its place. A control that is
            // not a parameter grid is left as is.
            previous.StopAndDispose();
        }
        this.grid.SetViewContext(context);
        return this.grid;
    }

    /// <summary>
    /// Acts on whichever grid BuildControl last kept, so calling this after OnRelease reaches a
    /// null field.
    /// </summary>
    public override void Commit()
    {
        this.grid.GroupParameters();
    }

    public override void OnDeactivate()
    {
    }

    /// <summary>
    /// Releases the grid and clears the field, so this must be the last call made on the item.
    /// </summary>
    public override void OnRelease()
    {
        this.grid.StopAndDispose();
        this.grid = null;
    }
}
