/*
 * Wraps each NodeConfig in a node of a tree view and keeps the two in step. SetConfig links the
 * node and its config both ways through GuiNode. CreateChild and BuildChildren grow the view from
 * the config's children, and the config's property, add and delete events update the node's text,
 * icon and row color. Icon-list changes requested off the UI thread wait in the shared uiQueue
 * until FlushUiQueue runs them on the main form's thread. DetachChildrenExcept hides branches for
 * a search and RestoreChildren brings them back; a second detach does nothing until the restore
 * runs. ListViewBinder hooks the editing, key, mouse and drag handlers onto a view.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using BDConfigTepl;
using BrightIdeasSoftware;
using PlatformTools;
using PlatformTools.ext;

// Расширенный узли для отображения
internal sealed partial class ConfigTreeNode : TreeNode
{
    /// <summary>
    /// Icon-list work that AddIcon and RemoveIcon defer when called off the UI thread. It is
    /// guarded by locking the list itself and emptied by FlushUiQueue.
    /// </summary>
    private static List<Action> uiQueue = new List<Action>();
    /// <summary>
    /// Placement rules read by CreateChild, and each hostNode is refreshed by FlushUiQueue. A child
    /// of thirdType is not attached. A child of secondType goes under hostNode instead when this
    /// node's config has a parent of firstType.
    /// </summary>
    private static List<NodeTypeSet> nodeTypeSets = new List<NodeTypeSet>();

    /// <summary>
    /// Bound config. SetConfig keeps its GuiNode pointing back at this node, and GetNodeOf relies
    /// on that link.
    /// </summary>
    private NodeConfig config;
    /// <summary>
    /// Non-null only between DetachChildrenExcept and RestoreChildren. It has one slot per former
    /// child, in the original order: the detached node, or null where the child stayed attached.
    /// </summary>
    private List<ConfigTreeNode> savedChildren;
    /// <summary>
    /// Property being edited in a cell. StartCellEdit sets it and it is cleared when the edit ends;
    /// while it is set, a new edit on this node is refused.
    /// </summary>
    private PropertyDescriptor descriptor;
    /// <summary>
    /// Set on search hits and cleared for a whole branch by ClearMarks.
    /// </summary>
    private bool isMarked;
    /// <summary>
    /// Null means the view's default color.
    /// </summary>
    private Nullable<Color> rowColor;

    // Экземпляр Класса
    public ConfigTreeNode(ViewContext tree)
        :base(tree)
    {
        // A root tied to a view still gets an empty config, so GetConfig and the handlers have
        // something to work on.
        SetConfig(new NodeConfig());
    }
    /// <summary>
    /// Создает узел с привязкой к экземпляру класса IAS.NodeConfig.
    /// </summary>
    /// <param name="ConfigObject">обьект конфига привязаный к родительскому узлу</param>
    public ConfigTreeNode(NodeConfig ConfigObject) 
        : base(ConfigObject.DisplayName, (TreeNode)null) { 
        // The node starts without a parent; CreateChild places it afterwards.
        this.SetConfig(ConfigObject);
    }

    /// <summary>
    /// Объект привязанного класса NodeConfig
    /// </summary>
    public NodeConfig GetConfig() {return config;}
    /// <summary>
    /// Unhooks the old config's GuiNode before linking the new one. Passing null, as ReleaseNode
    /// does, only unlinks.
    /// </summary>
    public void SetConfig(NodeConfig NConf)
    {
        if (NConf == config) return;
        if (config != null) config.GuiNode = null;
        config = NConf;
        if (config != null) config.GuiNode = this;
    }

    /// <summary>
    /// Свойство класса для получения инров
    /// </summary>
    public System.ComponentModel.PropertyDescriptor GetDescriptor()  {return descriptor;}
    public void SetDescriptor(System.ComponentModel.PropertyDescriptor Prop) {descriptor = Prop;}

    /// <summary>
    /// Null when the main form does not exist yet; AddIcon and RemoveIcon then return at once.
    /// </summary>
    private static ImageList GetIconList()
    {
        if (Program.GetMainForm()==null) return null;
        return Program.GetMainForm().BuildImageList();
    }

    public bool GetIsMarked() {return isMarked;}
    public void SetIsMarked(bool value) {isMarked = value;}


    /// <summary>
    /// True while a detach is waiting for RestoreChildren.
    /// </summary>
    public bool HasSavedChildren() {return savedChildren != null;}
    public int GetSavedChildCount() { if (savedChildren != null) return savedChildren.Count; return 0; }
    public Nullable<System.Drawing.Color> GetRowColor() {return rowColor;}
    private void SetRowColor(Nullable<System.Drawing.Color> CellColore) {rowColor = CellColore;}

    /// <summary>
    /// метод создает обёртку для входного узла и привязывает к дереву редактирования
    /// </summary>
    public ConfigTreeNode CreateChild(NodeConfig childConfig)
    {
        // The rules apply only when this node's config has a parent, and the first rule that
        // matches wins. Example: a rule (A, B, C), this config's parent of type A, and a child of
        // type B puts the child under hostNode if the filter is null or accepts it. If the filter
        // rejects it, the child gets no parent. A child of type C also stays unparented. Children
        // that match no rule go under this node.
        ConfigTreeNode child = new ConfigTreeNode(childConfig);
        bool rehomed = false;
        bool skipped = false;
        if (this.GetConfig().ParentNode != null)
        foreach (NodeTypeSet info in nodeTypeSets)
        {
                if (childConfig.typ == info.thirdType) // вывод не обрабатывается
                {
                    skipped = true;
                    break;
                }
                if ((childConfig.typ == info.secondType) && (this.GetConfig().ParentNode.typ == info.firstType))
                {
                    if ((info.filter == null) || (info.filter(childConfig))) 
                        child.SetParent(info.hostNode);
                    rehomed = true;
                    break;
                }
        }
        if (!rehomed && !skipped) child.SetParent(this);
        // Handlers are attached even to a child left without a parent.
        child.SubscribeEvents();
        return child;
    }
    public void SubscribeEvents()
    {
        // Sets the stock icon and the row color before the handlers are attached.
        // UpdateRowColor(true) recolors only this row.
        this.UpdateIcon(); // Немедленно установим иконку
        UpdateRowColor(true);
        // обработчики событий
        this.GetConfig().ChangPropertyHandler += this.OnPropertyChanged;
        this.GetConfig().AddChildHandler += this.OnChildAdded;
        this.GetConfig().DeleteChildHandler += this.OnChildDeleted;
    }
    public void ReleaseNode(bool Dispose)
    {
        // With Dispose true, the whole branch is released depth-first before this node. With
        // false, as OnChildDeleted passes, only this node is unhooked and its children stay
        // attached to it.
        if (Dispose) foreach (TreeNode child in this.GetChildren()) ((ConfigTreeNode)child).ReleaseNode(Dispose);
        BDConfigTepl.IconNodeConfig iconConfig = this.GetConfig() as BDConfigTepl.IconNodeConfig;
        if (iconConfig != null) RemoveIcon(iconConfig);
        this.GetConfig().ChangPropertyHandler -= this.OnPropertyChanged;
        this.GetConfig().AddChildHandler -= this.OnChildAdded;
        this.GetConfig().DeleteChildHandler -= this.OnChildDeleted;
        // Removes the node from its parent before clearing the config. SetConfig(null) also resets
        // the config's GuiNode, so GetNodeOf then returns null for it.
        this.SetParent(null);
        this.SetConfig(null);
    }

    /// <summary>
    /// Walks the config's children recursively, wrapping each one and then its subtree. onBuilt is
    /// called after the whole subtree is built, so it sees a child only after all its descendants.
    /// </summary>
    private void BuildChildren(Action<NodeConfig, TreeNode> onBuilt, Func<NodeConfig, bool> Exclude) 
    {
        foreach (NodeConfig SubNode in this.GetConfig().ChildNod)
        {
            // A config already wrapped is skipped, so building twice adds no duplicate nodes.
            if (ConfigTreeNode.GetNodeOf(SubNode) != null) continue; // Дубляж обьекта
            if (Exclude!=null) if (Exclude(SubNode)) continue; // Это исключение
            ConfigTreeNode child = this.CreateChild(SubNode); // создаем обертку
            child.BuildChildren(onBuilt, Exclude);
            if (onBuilt != null) onBuilt(SubNode, child); // выполняем обработку
        }
    }
    /// <summary>
    /// Runs the queued icon work on the UI thread and reports progress as (done, total); with 3
    /// queued actions that is (0,3), (1,3), (2,3), (3,3). Without a main form or image list it
    /// returns and leaves the queue untouched.
    /// </summary>
    public static void FlushUiQueue(bool refreshHosts, Action<int, int> progress)
    {
        if (Program.GetMainForm() ==null) return;
        if (Program.GetMainForm().BuildImageList() == null) return;
        if (Program.GetMainForm().InvokeRequired)
        {
            // Called from another thread, it runs itself on the UI thread through a blocking
            // Invoke, then returns.
            Program.GetMainForm().Invoke(new Action<bool, Action<int,int>>(FlushUiQueue), refreshHosts, progress);
            return;
        }
        // Rebuilds each host's rows and clears the view's hot item before the queued work runs.
        if (refreshHosts) // сброс панели
            foreach (NodeTypeSet info in nodeTypeSets)
            {
                info.hostNode.RefreshView(null);
                ((ObjectListView)info.hostNode.GetTree()).ClearHotItem();
            }
        // The lock is held while the actions run. Because they now execute on the UI thread,
        // AddIcon and RemoveIcon do their work directly instead of queueing again.
        lock (uiQueue)
        {
            if (progress!=null) progress(0, uiQueue.Count);
            for (int i = 0; i < uiQueue.Count; i++)
            {
                uiQueue[i]();
                if (progress != null) progress(i+1, uiQueue.Count);
            }
            uiQueue.Clear();
        }
    }

    /// <summary>
    /// Clears the mark on this node and every descendant.
    /// </summary>
    public void ClearMarks() {
        this.SetIsMarked(false);
        foreach (TreeNode child in this.GetChildren()) ((ConfigTreeNode)child).ClearMarks();
    }

    /// <summary>
    /// Detaches every descendant whose config is not in kept and returns how many nodes were
    /// detached. A child's own descendants are filtered before the child itself is judged. Example:
    /// children A (kept) and B (not kept, with one child not kept) give 1 inside B plus 1 for B, so
    /// 2, and savedChildren becomes [null, B]. Returns 0 while an earlier detach is still pending.
    /// </summary>
    public int DetachChildrenExcept(NodeConfig[] kept)
    {
        if (this.HasSavedChildren()) return 0;
        int count = 0;
        savedChildren = new List<ConfigTreeNode>();
        foreach (TreeNode child in this.GetChildren())
        {
            ConfigTreeNode node = (ConfigTreeNode)child;
            bool keep = false;
            // Matches configs by reference.
            for (int j=0; j< kept.Length; j++) if (kept[j] == node.GetConfig()) {keep = true; break;}
            count = count + node.DetachChildrenExcept(kept);
            if (keep)
            {
                savedChildren.Add(null);
            }
            else
            {
                savedChildren.Add(node);
                // The detached node keeps its own children, so the whole branch leaves the view
                // together.
                child.SetParent(null);
                count++;
            }
        }
        return count;
    }
    /// <summary>
    /// Rebuilds the children in their original order. It removes all current children, then walks
    /// savedChildren: each slot gives its saved node, or for a null slot the next of the children
    /// that stayed attached. Each child then restores its own detached descendants, and the pending
    /// state ends.
    /// </summary>
    public void RestoreChildren()
    {
        if (!this.HasSavedChildren()) return;
        // The attached children are copied before ClearChildren; they must line up one for one
        // with the null slots.
        TreeNode[] remaining = this.GetChildren().ToArray();
        int next = 0;
        ClearChildren();
        foreach (ConfigTreeNode saved in savedChildren)
        {
            ConfigTreeNode node = saved != null ? saved : (ConfigTreeNode)remaining[next++];
            node.SetParent(this);
            node.RestoreChildren();
        }
        savedChildren = null;
    }

    /// <summary>
    /// The control's Tag may hold a companion control, which is repainted.
    /// </summary>
    private static void RefreshTagControl(Control control)
    {
        if (control == null) return;
        Control tagControl = control.Tag as Control;
        if (tagControl != null)  tagControl.Refresh();
    }

    /// <summary>
    /// A config that is SubLocked, new or changed still reports children, so the view can offer to
    /// expand it even with no child nodes.
    /// </summary>
    public override bool HasChildren() { return base.HasChildren() || this.GetConfig().SubLocked || this.GetConfig().IsNew || this.GetConfig().IsChanged;}

    public static NodeConfig[] ToNodeConfigs(ConfigTreeNode[] nodes)
    {
        NodeConfig[] configs = new NodeConfig[nodes.Length];
        for (int i=0; i < nodes.Length; i++) configs[i] = nodes[i].GetConfig();
        return configs;
    }

    /// <summary>
    /// Null when the config is not wrapped or its node was released.
    /// </summary>
    public static ConfigTreeNode GetNodeOf(NodeConfig nodeConfig)
    {
        return nodeConfig.GuiNode as ConfigTreeNode;
    }
    /// <summary>
    /// Clears the view's selection and selects only this node, expanding ancestors if needed. A
    /// node that was already selected forces a view Reset. Returns false when the config has no
    /// node or the node is in no view.
    /// </summary>
    public static bool SelectInView(NodeConfig nodeConfig, bool ResetProperty)
    {
        ConfigTreeNode node = ConfigTreeNode.GetNodeOf(nodeConfig);
        if (node == null) return false;
        bool reset = ResetProperty || node.IsSelected();
        ViewContext view = node.GetTree();
        if (view == null) return false;
        view.SelectedIndices.Clear();
        node.SetSelected(true);
        view.Focus();
        if (reset) view.Reset();

        return true;
    }

    /// <summary>
    /// Обрабатывает сообщения об изменении узла
    /// </summary>
    private void OnPropertyChanged(object sender, System.EventArgs e)
    {
        NodeConfig.PropertyChangeArg ev = (NodeConfig.PropertyChangeArg)e;
        // On a Name change, an icon config re-registers its image in the shared list. Any other
        // config takes its image key from its associated icon config.
        switch ((PropertyNames.NameProperty)ev.PropertyTagetAtrebute.id)
        {
            case PropertyNames.NameProperty.Name: // Всем узлам общее свойство Имя
                if (sender is IconNodeConfig)
                {
                    AddIcon(sender as IconNodeConfig);
                    if (this.GetTree()!=null) this.GetTree().Refresh();
                }
                else
                {
                    this.SetImageKey(((IconNodeConfig.IFriendlyIconConfig)sender).GetIconConfig().GetIconListName());
                }
                break;
            case PropertyNames.NameProperty.Appearance: // сброс цвета
                this.UpdateRowColor(true);
                break;
            default:
                break;
        }
        // These flags are checked whichever property changed.
        if (ev.IsDisplayName) this.SetText((sender as NodeConfig).DisplayName);
        if (ev.UpdateIcon) this.UpdateIcon();
        if (ev.IsChangeListProperty) RefreshTagControl((Control)this.GetTree());
    }
    /// <summary>
    /// Обрабатывает сообщения о добавлении нового узла
    /// </summary>
    private void OnChildAdded(object sender, System.EventArgs e)
    {
        // Wraps the new config and takes the image key from the config's own icon or from its
        // associated icon config. It then builds the child's subtree without exclusions and
        // selects the child only when running on the UI thread.
        NodeConfig.NodeConfigArg ev = (NodeConfig.NodeConfigArg)e;
        ConfigTreeNode child = this.CreateChild(ev.NOD);
        if (ev.NOD is IconNodeConfig)
        {
            IconNodeConfig iconConfig = (IconNodeConfig)ev.NOD;
            child.SetImageKey(iconConfig.GetIconListName());
            AddIcon(iconConfig);
        }
        if (ev.NOD is IconNodeConfig.IFriendlyIconConfig)
        {
            BDConfigTepl.IconNodeConfig icnConf = ((IconNodeConfig.IFriendlyIconConfig)ev.NOD).GetIconConfig();
            if (icnConf != null) child.SetImageKey(icnConf.GetIconListName());
        }
        child.BuildChildren(null, null);
        if (!Program.GetMainForm().InvokeRequired) child.SetSelected(true);
    }
    private void OnChildDeleted(object sender, System.EventArgs e)
    {
        // Runs on the node whose config raised the event and releases only that node, not its
        // children.
        this.ReleaseNode(false);
    }
    /// <summary>
    /// Maps a node type to a stock index in the main image list. Off picks the alternate image:
    /// Parametr gives 31+Off, and SerialPort gives 7 when Off is 0, else 8. Types not listed give
    /// -1.
    /// </summary>
    public static int GetImageIndex(NodeConfig.TypeNodeConfig Type, int Off)
    {
        switch(Type)
        {
            case NodeConfig.TypeNodeConfig.ShablonData: return  13;
            case NodeConfig.TypeNodeConfig.TerminalPort:
            case NodeConfig.TypeNodeConfig.Port: return 14;
            case NodeConfig.TypeNodeConfig.ParametrDevice:
            case NodeConfig.TypeNodeConfig.PeriodicData:
            case NodeConfig.TypeNodeConfig.ParametrManageData: return 15;
            case NodeConfig.TypeNodeConfig.ScriptCommand:
            case NodeConfig.TypeNodeConfig.ReportQuery: return 18;
            case NodeConfig.TypeNodeConfig.Shablon:
            case NodeConfig.TypeNodeConfig.ReportQueryForm: return 16;
            case NodeConfig.TypeNodeConfig.User: return 17;
            case NodeConfig.TypeNodeConfig.Group: return 19;
            case NodeConfig.TypeNodeConfig.Script:
            case NodeConfig.TypeNodeConfig.ScriptControl:
            case NodeConfig.TypeNodeConfig.ScriptQuery:
            case NodeConfig.TypeNodeConfig.ReportQueryPMF:
                return 20;
            case NodeConfig.TypeNodeConfig.ScriptFolder: return 21;
            case NodeConfig.TypeNodeConfig.ScriptImages: return 22;
            case NodeConfig.TypeNodeConfig.Option: return  23;
            case NodeConfig.TypeNodeConfig.ReportForm: return 24;
            case NodeConfig.TypeNodeConfig.UDF: return 25;
            case NodeConfig.TypeNodeConfig.HandlerDevice:
            case NodeConfig.TypeNodeConfig.RegUserDefFunctHandler:
            case NodeConfig.TypeNodeConfig.HandlerLocal:
            case NodeConfig.TypeNodeConfig.HandlerGlobal:
            case NodeConfig.TypeNodeConfig.HandlerReport:
            case NodeConfig.TypeNodeConfig.GlobalHandlerMeter:
            case NodeConfig.TypeNodeConfig.GlobalTreeHandlerMeter:
                return 26;
            case NodeConfig.TypeNodeConfig.View: return 27;
            case NodeConfig.TypeNodeConfig.ReCreate: return 28;
            case NodeConfig.TypeNodeConfig.Call:
            case NodeConfig.TypeNodeConfig.Network: return 30;
            case NodeConfig.TypeNodeConfig.DataMemberParam: return 29;
            case NodeConfig.TypeNodeConfig.Parametr: return 31 + Off;
            case NodeConfig.TypeNodeConfig.BD:
            case NodeConfig.TypeNodeConfig.BDOffer: return 33;
            case NodeConfig.TypeNodeConfig.BDViewObj:
            case NodeConfig.TypeNodeConfig.BDViewObjReport: return 34;
            case NodeConfig.TypeNodeConfig.TerminalIndicationControl:
            case NodeConfig.TypeNodeConfig.InputOutIndicationControl: return 35;
            case NodeConfig.TypeNodeConfig.STypeProperty: return 5; // root property
            case NodeConfig.TypeNodeConfig.TypeProperty: return 6; // root item
            case NodeConfig.TypeNodeConfig.Property: return 4; // Скриптовый обьект
            // Обьект типа компонент
            case NodeConfig.TypeNodeConfig.Component: return 9;
            // Обьект типа Типов параметров настройки
            case NodeConfig.TypeNodeConfig.Param: 
            case NodeConfig.TypeNodeConfig.ParamSett: return 10;
            case NodeConfig.TypeNodeConfig.ParamEnum: 
            case NodeConfig.TypeNodeConfig.ParamEnumValue: return 11;
            case NodeConfig.TypeNodeConfig.ExpandTree : return 12;
            // Узел Драйвера
            case NodeConfig.TypeNodeConfig.Driver:
            case NodeConfig.TypeNodeConfig.DriverTerminal:
                return 3;
            case NodeConfig.TypeNodeConfig.SerialPort:
                if (Off == 0) return 7;
                return 8;
            default:
                return -1;
        }
    }
    /// <summary>
    /// Обновляет иконку только если еще не установлена.
    /// </summary>
    public void UpdateIcon()
    {
        #region Заполняем подлежащее не заполнение иконки
        // Off is 1 for a connected serial port, or for a parameter whose DataHolder is null.
        int Off = 0;
        switch (this.GetConfig().typ)
        {
            case NodeConfig.TypeNodeConfig.SerialPort:
                if ((this.GetConfig() as BDNode).Connected) Off = 1;
                break;
            case NodeConfig.TypeNodeConfig.Parametr:
                if ((this.GetConfig() as DeviceParametr).DataHolder == null) Off = 1;
                break;
            default:
                break;
        }
        #endregion

        // An image key, once set, wins, so the stock index is applied only when there is no key.
        if (String.IsNullOrEmpty(this.GetImageKey()))
            this.SetImageIndex(ConfigTreeNode.GetImageIndex(this.GetConfig().typ, Off));
    }
    /// <summary>
    /// Stores the config's icon under its list name, adding an entry or replacing the image already
    /// there. A config with no Icon gets a copy of its type's stock image, or of image 0 when the
    /// type has none. Off the UI thread, the call is queued for FlushUiQueue instead.
    /// </summary>
    private static void AddIcon(BDConfigTepl.IconNodeConfig iconConfig)
    {
        if (GetIconList() == null) return;
        if (Program.GetMainForm().InvokeRequired)
        {
            lock (uiQueue)
            {
                uiQueue.Add(() => AddIcon(iconConfig));
            }
            return;
        }
        int index = ConfigTreeNode.GetIconList().Images.IndexOfKey(iconConfig.GetIconListName());
        Image image = iconConfig.Icon;
        if (image == null)
        {
            int stockIndex = GetImageIndex(((NodeConfig)iconConfig).typ, 0);
            if (stockIndex < 0) stockIndex = 0;
            image = new Bitmap(ConfigTreeNode.GetIconList().Images[stockIndex]);
        }
        if (index < 0)
        {
            index = ConfigTreeNode.GetIconList().Images.Count;
            ConfigTreeNode.GetIconList().Images.Add(iconConfig.GetIconListName(), image);
        }
        else
        {
            ConfigTreeNode.GetIconList().Images[index] = image; // Обновляем значек
        }
    }
    /// <summary>
    /// Removes the entry under the config's list name if there is one. Off the UI thread, the
    /// removal is queued for FlushUiQueue.
    /// </summary>
    private void RemoveIcon(BDConfigTepl.IconNodeConfig iconConfig)
    {
        if (GetIconList() == null) return;
        if (Program.GetMainForm().InvokeRequired)
        {
            lock (uiQueue)
            {
                uiQueue.Add(() => this.RemoveIcon(iconConfig));
            }
            return;
        }
        int index = ConfigTreeNode.GetIconList().Images.IndexOfKey(iconConfig.GetIconListName());
        if (index >= 0)    ConfigTreeNode.GetIconList().Images.RemoveAt(index);
    }

    /// <summary>
    /// Обновляет цвет ячейки. В соответствии с состоянием класса.
    /// </summary>
    private void UpdateRowColor(bool SelfOnly)
    {
        // Resets to the default first, so a port no longer in mobile use loses its OrangeRed
        // color.
        this.SetRowColor(null);

        if ((this.GetConfig() != null) && (this.GetConfig().typ == NodeConfig.TypeNodeConfig.Port) && (this.GetConfig() as ConnectNode).MobileUsage)
        {
            this.SetRowColor(Color.OrangeRed);
        }

        if (SelfOnly) return; // остановим распространение на потомков
        // Recurses with false, so the whole branch below is recomputed.
        foreach (TreeNode child in this)
        {
            ((ConfigTreeNode)child).UpdateRowColor(false);
        }
    }


    /// Обработка событий колонки свойств
    private static void StartCellEdit(object sender, BrightIdeasSoftware.CellEditEventArgs e)
    {
        // Starts cancelled. The edit is allowed only when the node is not already being edited, is
        // not SubLocked, and its config has a property named by the item's text. The editor then
        // opens with that property's current value.
        e.Cancel = true;
        ViewContext view = (ViewContext)sender;
        BrightIdeasSoftware.OLVListItem item = e.ListViewItem;
        ConfigTreeNode node = item.RowObject as ConfigTreeNode;
        if (node == null) return;
        if (node.GetDescriptor() != null) return;
        if (node.GetConfig().SubLocked) return;
        node.SetDescriptor(node.GetConfig().TryGetNameProperty(item.Text));
        if (node.GetDescriptor() == null) return;
        e.Cancel = false;
        e.NewValue = node.GetDescriptor().GetValue(node.GetConfig()); // назначим отображаемое значение в момент создания ячейки параметра
    }
    // Обработка завершения редактирования ячейки свойств.
    private static void FinishCellEdit(object sender, BrightIdeasSoftware.CellEditEventArgs e)
    {
        var view = (ViewContext)sender;
        var item = e.ListViewItem;
        var node = item.RowObject as ConfigTreeNode;
        // Ignores rows whose edit was never started by StartCellEdit.
        if (node.GetDescriptor() == null) return;
        // A cancelled edit changes nothing; the node can be edited again.
        if (e.Cancel) { node.SetDescriptor(null); return; }
        // The change is applied later through DelayExecute with delay 0. The descriptor stays set
        // until then, so a new edit on this node is refused meanwhile.
        UiBackgroundProcess.DelayExecute(view, () =>
        {
            object current = node.GetDescriptor().GetValue(node.GetConfig());
            string error = null;
            // An unchanged value does nothing, so no spurious change is recorded. Either way the
            // edit is over, and the node can be edited again.
            if (Object.Equals(e.NewValue, current)) { node.SetDescriptor(null); return; }
            try
            {
                // For a property holding a string, an empty result from InvokeChange clears the
                // recorded change and the node is reselected. Other properties only refresh the
                // view.
                String oldText = node.GetDescriptor().GetValue(node.GetConfig()) as String;
                string result = node.GetConfig().InvokeChange(node.GetDescriptor().Name, e.NewValue);
                if ((oldText != null) && (String.IsNullOrEmpty(result))) node.GetConfig().InvokeClearChange(); // Если мы получаем пустую строку а неверное свойство по умолчанию, то очистим Invoke
                if (oldText != null) ConfigTreeNode.SelectInView(node.GetConfig(), false);
                else view.Refresh();
            }
            catch (Exception ex)
            {
                // The message is shown after the descriptor is cleared, so the node is editable
                // again.
                error = ex.Message + "\n Проверьте дополнительные свойства текущей станции";
            }
            node.SetDescriptor(null);
            if (error != null) MessageBox.Show(error);
        }, 0);
    }
    /// <summary>
    /// // Раскрывает и закрывает дерево при нажатии на пробел
    /// </summary>
    private static void ExpandOnSpace(object sender, KeyPressEventArgs e)
    {
        ViewContext view = (ViewContext)sender;
        ConfigTreeNode node = view.SelectedObject as ConfigTreeNode;
        if (node == null) return;
        // Space toggles the selected node between expanded and collapsed.
        if (e.KeyChar == ' ')
        {
            if (view.IsExpanded(node)) view.Collapse(node);
            else view.Expand(node);                    
        }
    }
    private static void SelectOnRightClick(object sender, MouseEventArgs e) {
        ViewContext view = (ViewContext)sender;
        // A right click adds the row under the cursor to the current selection instead of
        // replacing it.
        if (e.Button == MouseButtons.Right) {
            ListViewItem item = view.GetItemAt(e.X, e.Y);
            if (item == null) return;
            if (item.Index < 0) return;
            System.Collections.ArrayList selection = new System.Collections.ArrayList(view.SelectedObjects);
            selection.Add(view.GetModelObject(item.Index));
            view.SelectObjects(selection);
        }
    }
    /// <summary>
    /// поиск узла в позиции drop операции
    /// </summary>
    private static ConfigTreeNode FindDropTarget(ViewContext view, DragEventArgs e)
    { //drag drop operation

        // Converts the drag event's screen coordinates to client coordinates. A drop on empty
        // space inside the view's bounds targets the root node; outside the bounds it gives null.
        var pt = view.PointToClient(new Point(e.X, e.Y)); //Gets the cursor position relative to the tree
        var item = view.HitTest(pt).Item as BrightIdeasSoftware.OLVListItem; //Gets the item under the cursor position (works only when items already exist in your tree)
        if (item == null)
        {
            if ((pt.X >=0) && ((pt.Y >= 0)) && (pt.X <= view.Width) && (pt.Y <= view.Height))  
                return view.GetRootNode() as ConfigTreeNode;
            else 
                return null;
        }
        return item.RowObject as ConfigTreeNode; //Tree item that is target of drop
    }

    /// <summary>
    /// Можно ли перемещать элементы "в кого" "перемещают"
    /// </summary>
    private static NodeConfig.IMoveable GetMoveable(ConfigTreeNode To, ConfigTreeNode Who)
    {
        return GetMoveable(To.GetConfig(), Who.GetConfig());
    }
    private static NodeConfig.IMoveable GetMoveable(NodeConfig TO, NodeConfig WHO)
    {
        // Refuses a move onto the node itself, onto a null or SubLocked target, and into the
        // node's direct child. The target's IMoveable is returned only when the target implements
        // it and accepts WHO.
        if ((TO == WHO)||(TO == null)||TO.SubLocked || TO.ParentNode == WHO) return null;
        NodeConfig.IMoveable MV = TO as NodeConfig.IMoveable;
        if (MV == null) return null;
        if (!MV.CanMoveTo(WHO)) return null;
        return MV;
    }

    public static void BindListView(ViewContext View, bool AllowDrag, ListAdapterCallback Callback)
    {
        // The binder is not stored here; it stays reachable through the handlers it registers on
        // the view.
        ListViewBinder Binder = new ListViewBinder(View, AllowDrag);
        if (Callback != null) Binder.Adapted += Callback;
    }

    public sealed partial class ListViewBinder : IDisposable
    {
        /// <summary>
        /// A null view throws. A context menu is created only when the view has no ContextMenu, and
        /// drag handlers are hooked only when AllowDrag is set.
        /// </summary>
        public ListViewBinder(ViewContext View, bool AllowDrag = false)
        {
            if (View == null) throw new ArgumentNullException(StringLookup.Get(-1511626409));
            this.SetView(View);
            dragIndex = -1;
            ownerView = this.GetView();
            if (View.ContextMenu == null)
            {
                contextMenu = new ContextMenuStrip();
                contextMenu.Opening += this.OnMenuOpening;
                View.ContextMenuStrip = contextMenu;
            }
            View.CellEditFinishing += ConfigTreeNode.FinishCellEdit;
            View.CellEditStarting += ConfigTreeNode.StartCellEdit;
            View.KeyPress += ConfigTreeNode.ExpandOnSpace;
            View.MouseDown += ConfigTreeNode.SelectOnRightClick;
            if (AllowDrag)
            {
                View.AllowDrop = true;
                View.ItemDrag += this.OnItemDrag;
                View.DragOver += this.OnDragOver;
                View.DragDrop += this.OnDragDrop;
            }
            View.ItemsChanged += this.OnItemsChanged;
            View.SelectionChanged += this.OnSelectionChanged;
            View.Expanding += this.OnExpanding;
            View.Collapsing += this.OnCollapsing;
            View.Collapsed += this.OnCollapsed;
            View.Expanded += this.OnExpanded;
            View.ItemSelectionChanged += this.OnItemSelectionChanged;
            // Adds to any existing tree-changed handler instead of replacing it.
            View.SetTreeChangedHandler(View.GetTreeChangedHandler() + new EventHandler(this.OnTreeChanged));
            View.Disposed += this.OnViewDisposed;
            View.KeyUp += this.OnKeyUp;
        }
        /// <summary>
        /// Runs the same cleanup as the view's Disposed event.
        /// </summary>
        public void Dispose()
        {
            OnViewDisposed(GetOwner(), EventArgs.Empty);
        }
    }
}
