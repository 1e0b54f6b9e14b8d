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
    /// Work that must touch the image list is parked here when a call arrives off the UI thread,
    /// and FlushUiQueue replays it on the UI thread; every access holds a lock on the list.
    /// </summary>
    private static List<Action> uiQueue = new List<Action>();
    /// <summary>
    /// Rules that let CreateChild put a child under a shared host node instead of the node that
    /// owns its config; they are checked in order and the first match wins.
    /// </summary>
    private static List<NodeTypeSet> nodeTypeSets = new List<NodeTypeSet>();

    private NodeConfig config;
    private List<ConfigTreeNode> savedChildren;
    private PropertyDescriptor descriptor;
    private bool isMarked;
    private Nullable<Color> rowColor;

    // Экземпляр Класса
    public ConfigTreeNode(ViewContext Tre)
        :base(Tre)
    {
        // Each node is bound to exactly one NodeConfig, so even a tree root gets an empty one, so
        // that GetConfig never returns null for a live node.
        SetConfig(new NodeConfig());
    }
    /// <summary>
    /// Создает узел с привязкой к экземпляру класса IAS.NodeConfig.
    /// </summary>
    /// <param name="ConfigObject">обьект конфига привязаный к родительскому узлу</param>
    public ConfigTreeNode(NodeConfig ConfigObject) 
        : base(ConfigObject.DisplayName, (TreeNode)null) { 
        this.SetConfig(ConfigObject);
    }

    /// <summary>
    /// Объект привязанного класса NodeConfig
    /// </summary>
    public NodeConfig GetConfig() {return config;}
    /// <summary>
    /// Keeps a two-way link: the config's GuiNode points back at this node, and GetNodeOf relies on
    /// that link. The old config is unlinked first, so a config never points at a node that no
    /// longer owns it.
    /// </summary>
    public void SetConfig(NodeConfig NConf)
    {
        // Reassigning the same config returns early, so the unlink-and-relink step never clears
        // the back reference by mistake.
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

    private static ImageList GetIconList()
    {
        if (Program.GetMainForm()==null) return null;
        return Program.GetMainForm().BuildImageList();
    }

    public bool GetIsMarked() {return isMarked;}
    public void SetIsMarked(bool FlagInitInvoke) {isMarked = FlagInitInvoke;}


    public bool HasSavedChildren() {return savedChildren != null;}
    public int GetSavedChildCount() { if (savedChildren != null) return savedChildren.Count; return 0; }
    public Nullable<System.Drawing.Color> GetRowColor() {return rowColor;}
    private void SetRowColor(Nullable<System.Drawing.Color> CellColore) {rowColor = CellColore;}

    /// <summary>
    /// метод создает обёртку для входного узла и привязывает к дереву редактирования
    /// </summary>
    public ConfigTreeNode CreateChild(NodeConfig ToNOD)
    {
        ConfigTreeNode NEW = new ConfigTreeNode(ToNOD);
        bool IncludeLevel = false;
        bool Show = false;
        // The rules are only consulted when this node's config has a parent, because the second
        // rule compares against that parent's type.
        if (this.GetConfig().ParentNode != null)
        foreach (NodeTypeSet info in nodeTypeSets)
        {
                // A child of a third type is neither rehomed nor attached here; it stays without a
                // parent until something else places it.
                if (ToNOD.typ == info.thirdType) // вывод не обрабатывается
                {
                    Show = true;
                    break;
                }
                // When the child type and this node's parent type match a rule, the child goes
                // under the rule's host node. If the filter rejects it, it gets no parent at all,
                // yet it still counts as handled.
                if ((ToNOD.typ == info.secondType) && (this.GetConfig().ParentNode.typ == info.firstType))
                {
                    if ((info.filter == null) || (info.filter(ToNOD))) 
                        NEW.SetParent(info.hostNode);
                    IncludeLevel = true;
                    break;
                }
        }
        // Default case: no rule matched, so the child hangs under this node.
        if (!IncludeLevel && !Show) NEW.SetParent(this);
        NEW.SubscribeEvents();
        return NEW;
    }
    public void SubscribeEvents()
    {
        // The icon and colour are set before the handlers are attached, so the row looks right
        // before the first change event arrives.
        this.UpdateIcon(); // Немедленно установим иконку
        UpdateRowColor(true);
        // обработчики событий
        this.GetConfig().ChangPropertyHandler += this.OnPropertyChanged;
        this.GetConfig().AddChildHandler += this.OnChildAdded;
        this.GetConfig().DeleteChildHandler += this.OnChildDeleted;
    }
    public void ReleaseNode(bool Dispose)
    {
        // With Dispose false only this node is unlinked, and its children stay attached to it.
        // With Dispose true the whole subtree is released bottom-up.
        if (Dispose) foreach (TreeNode xn in this.GetChildren()) ((ConfigTreeNode)xn).ReleaseNode(Dispose);
        BDConfigTepl.IconNodeConfig ind = this.GetConfig() as BDConfigTepl.IconNodeConfig;
        if (ind != null) RemoveIcon(ind);
        this.GetConfig().ChangPropertyHandler -= this.OnPropertyChanged;
        this.GetConfig().AddChildHandler -= this.OnChildAdded;
        this.GetConfig().DeleteChildHandler -= this.OnChildDeleted;
        // The node is detached from the tree before the config link is cleared; in the other order
        // the handlers above would need a config that is already gone.
        this.SetParent(null);
        this.SetConfig(null);
    }

    private void BuildChildren(Action<NodeConfig, TreeNode> info, Func<NodeConfig, bool> Exclude) 
    {
        foreach (NodeConfig SubNode in this.GetConfig().ChildNod)
        {
            // Configs that already have a GUI node are skipped, so a config shared between places
            // is wrapped once and never shown twice.
            if (ConfigTreeNode.GetNodeOf(SubNode) != null) continue; // Дубляж обьекта
            if (Exclude!=null) if (Exclude(SubNode)) continue; // Это исключение
            ConfigTreeNode SubX = this.CreateChild(SubNode); // создаем обертку
            // Children are built depth-first, and the callback runs only after a node's own
            // subtree exists.
            SubX.BuildChildren(info, Exclude);
            if (info != null) info(SubNode, SubX); // выполняем обработку
        }
    }
    /// <summary>
    /// Replays deferred icon work on the UI thread. Show receives progress as (done, total),
    /// starting at (0, total). If there is no main form or image list it returns at once and the
    /// queue stays as it is.
    /// </summary>
    public static void FlushUiQueue(bool Close, Action<int, int> Show)
    {
        if (Program.GetMainForm() ==null) return;
        if (Program.GetMainForm().BuildImageList() == null) return;
        if (Program.GetMainForm().InvokeRequired)
        {
            // The call re-enters itself through Invoke, so everything below runs on the UI thread.
            Program.GetMainForm().Invoke(new Action<bool, Action<int,int>>(FlushUiQueue), Close, Show);
            return;
        }
        if (Close) // сброс панели
            foreach (NodeTypeSet info in nodeTypeSets)
            {
                info.hostNode.RefreshView(null);
                ((ObjectListView)info.hostNode.GetTree()).ClearHotItem();
            }
        lock (uiQueue)
        {
            if (Show!=null) Show(0, uiQueue.Count);
            for (int i = 0; i < uiQueue.Count; i++)
            {
                uiQueue[i]();
                if (Show != null) Show(i+1, uiQueue.Count);
            }
            // The queue is cleared only after every action has run, so an action that throws
            // leaves the queue intact for the next flush.
            uiQueue.Clear();
        }
    }

    public void ClearMarks() {
        this.SetIsMarked(false);
        foreach (TreeNode neme in this.GetChildren()) ((ConfigTreeNode)neme).ClearMarks();
    }

    /// <summary>
    /// Temporarily detaches every child whose config is not in Hidden, recursively, and returns how
    /// many nodes were detached. savedChildren records the original order, with null marking a kept
    /// child. A second call before RestoreChildren returns 0 and changes nothing.
    /// </summary>
    public int DetachChildrenExcept(NodeConfig[] Hidden)
    {
        if (this.HasSavedChildren()) return 0;
        int W = 0;
        savedChildren = new List<ConfigTreeNode>();
        foreach (TreeNode SXnd in this.GetChildren())
        {
            ConfigTreeNode SX = (ConfigTreeNode)SXnd;
            bool Goin = false;
            for (int j=0; j< Hidden.Length; j++) if (Hidden[j] == SX.GetConfig()) {Goin = true; break;}
            W = W + SX.DetachChildrenExcept(Hidden);
            if (Goin)
            {
                // The null entry marks the slot of a child that stayed attached, so
                // RestoreChildren can rebuild the original order.
                savedChildren.Add(null);
            }
            else
            {
                savedChildren.Add(SX);
                SXnd.SetParent(null);
                W++;
            }
        }
        return W;
    }
    /// <summary>
    /// Rebuilds the original child order: each null slot takes the next child that is still
    /// attached, in its current order. For example, saved [A, null, C] with one kept child B
    /// restores A, B, C.
    /// </summary>
    public void RestoreChildren()
    {
        if (!this.HasSavedChildren()) return;
        TreeNode[] Nodes = this.GetChildren().ToArray();
        int u = 0;
        // The remaining children are captured and detached first, so re-adding them in saved order
        // does not append them after themselves.
        ClearChildren();
        foreach (ConfigTreeNode Node in savedChildren)
        {
            ConfigTreeNode Node1 = Node != null ? Node : (ConfigTreeNode)Nodes[u++];
            Node1.SetParent(this);
            Node1.RestoreChildren();
        }
        savedChildren = null;
    }

    private static void RefreshTagControl(Control X)
    {
        if (X == null) return;
        Control XC = X.Tag as Control;
        if (XC != null)  XC.Refresh();
    }

    /// <summary>
    /// Nodes that are locked, new or changed report children even when they have none, so the view
    /// shows an expander for them.
    /// </summary>
    public override bool HasChildren() { return base.HasChildren() || this.GetConfig().SubLocked || this.GetConfig().IsNew || this.GetConfig().IsChanged;}

    public static NodeConfig[] ToNodeConfigs(ConfigTreeNode[] Otrav)
    {
        NodeConfig[] Ot = new NodeConfig[Otrav.Length];
        for (int i=0; i < Otrav.Length; i++) Ot[i] = Otrav[i].GetConfig();
        return Ot;
    }

    public static ConfigTreeNode GetNodeOf(NodeConfig ND)
    {
        return ND.GuiNode as ConfigTreeNode;
    }
    public static bool SelectInView(NodeConfig ND, bool ResetProperty)
    {
        ConfigTreeNode In = ConfigTreeNode.GetNodeOf(ND);
        if (In == null) return false;
        // A reset is forced either on request or when the node is already selected, because
        // selecting it again raises no change.
        bool Refresh = ResetProperty || In.IsSelected();
        ViewContext TE = In.GetTree();
        if (TE == null) return false;
        TE.SelectedIndices.Clear();
        In.SetSelected(true);
        TE.Focus();
        if (Refresh) TE.Reset();

        return true;
    }

    /// <summary>
    /// Обрабатывает сообщения об изменении узла
    /// </summary>
    private void OnPropertyChanged(object sender, System.EventArgs e)
    {
        NodeConfig.PropertyChangeArg ev = (NodeConfig.PropertyChangeArg)e;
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
                    // Configs that are not IconNodeConfig are assumed to expose an icon config
                    // through IFriendlyIconConfig; any other type makes this cast throw.
                    this.SetImageKey(((IconNodeConfig.IFriendlyIconConfig)sender).GetIconConfig().GetIconListName());
                }
                break;
            case PropertyNames.NameProperty.Appearance: // сброс цвета
                this.UpdateRowColor(true);
                break;
            default:
                break;
        }
        if (ev.IsDisplayName) this.SetText((sender as NodeConfig).DisplayName);
        if (ev.UpdateIcon) this.UpdateIcon();
        if (ev.IsChangeListProperty) RefreshTagControl((Control)this.GetTree());
    }
    /// <summary>
    /// Обрабатывает сообщения о добавлении нового узла
    /// </summary>
    private void OnChildAdded(object sender, System.EventArgs e)
    {
        NodeConfig.NodeConfigArg ev = (NodeConfig.NodeConfigArg)e;
        ConfigTreeNode Wr = this.CreateChild(ev.NOD);
        if (ev.NOD is IconNodeConfig)
        {
            IconNodeConfig Icon = (IconNodeConfig)ev.NOD;
            Wr.SetImageKey(Icon.GetIconListName());
            AddIcon(Icon);
        }
        if (ev.NOD is IconNodeConfig.IFriendlyIconConfig)
        {
            BDConfigTepl.IconNodeConfig icnConf = ((IconNodeConfig.IFriendlyIconConfig)ev.NOD).GetIconConfig();
            if (icnConf != null) Wr.SetImageKey(icnConf.GetIconListName());
        }
        Wr.BuildChildren(null, null);
        // Selection is only done on the UI thread; when the add comes from another thread the new
        // row is left unselected.
        if (!Program.GetMainForm().InvokeRequired) Wr.SetSelected(true);
    }
    private void OnChildDeleted(object sender, System.EventArgs e)
    {
        this.ReleaseNode(false);
    }
    /// <summary>
    /// Off picks a state variant: a Parametr uses index 31 or 32, and a SerialPort uses index 7
    /// when Off is 0, otherwise 8. Types not listed return -1.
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
        int Off = 0;
        switch (this.GetConfig().typ)
        {
            case NodeConfig.TypeNodeConfig.SerialPort:
                // A connected SerialPort and a Parametr without a DataHolder both use the
                // alternate icon (Off = 1).
                if ((this.GetConfig() as BDNode).Connected) Off = 1;
                break;
            case NodeConfig.TypeNodeConfig.Parametr:
                if ((this.GetConfig() as DeviceParametr).DataHolder == null) Off = 1;
                break;
            default:
                break;
        }
        #endregion

        // A node with an image key keeps its keyed icon; the index is only applied as a fallback.
        if (String.IsNullOrEmpty(this.GetImageKey()))
            this.SetImageIndex(ConfigTreeNode.GetImageIndex(this.GetConfig().typ, Off));
    }
    private static void AddIcon(BDConfigTepl.IconNodeConfig ICN)
    {
        if (GetIconList() == null) return;
        if (Program.GetMainForm().InvokeRequired)
        {
            lock (uiQueue)
            {
                uiQueue.Add(() => AddIcon(ICN));
            }
            return;
        }
        int u = ConfigTreeNode.GetIconList().Images.IndexOfKey(ICN.GetIconListName());
        Image IMG = ICN.Icon;
        // An icon config with no image of its own reuses a copy of its type's stock icon, or image
        // 0 when the type has none, so that the key always exists in the list.
        if (IMG == null)
        {
            int ind = GetImageIndex(((NodeConfig)ICN).typ, 0);
            if (ind < 0) ind = 0;
            IMG = new Bitmap(ConfigTreeNode.GetIconList().Images[ind]);
        }
        if (u < 0)
        {
            u = ConfigTreeNode.GetIconList().Images.Count;
            ConfigTreeNode.GetIconList().Images.Add(ICN.GetIconListName(), IMG);
        }
        else
        {
            // An existing key is replaced in place, so that rows already using that index pick up
            // the new image.
            ConfigTreeNode.GetIconList().Images[u] = IMG; // Обновляем значек
        }
    }
    private void RemoveIcon(BDConfigTepl.IconNodeConfig ICN)
    {
        if (GetIconList() == null) return;
        if (Program.GetMainForm().InvokeRequired)
        {
            lock (uiQueue)
            {
                uiQueue.Add(() => this.RemoveIcon(ICN));
            }
            return;
        }
        int u = ConfigTreeNode.GetIconList().Images.IndexOfKey(ICN.GetIconListName());
        if (u >= 0)    ConfigTreeNode.GetIconList().Images.RemoveAt(u);
    }

    /// <summary>
    /// Обновляет цвет ячейки. В соответствии с состоянием класса.
    /// </summary>
    private void UpdateRowColor(bool SelfOnly)
    {
        this.SetRowColor(null);

        // Only a Port whose ConnectNode is in mobile use gets highlighted; every other row has its
        // colour cleared.
        if ((this.GetConfig() != null) && (this.GetConfig().typ == NodeConfig.TypeNodeConfig.Port) && (this.GetConfig() as ConnectNode).MobileUsage)
        {
            this.SetRowColor(Color.OrangeRed);
        }

        if (SelfOnly) return; // остановим распространение на потомков
        foreach (TreeNode FE in this)
        {
            ((ConfigTreeNode)FE).UpdateRowColor(false);
        }
    }


    /// Обработка событий колонки свойств
    private static void StartCellEdit(object l, BrightIdeasSoftware.CellEditEventArgs k)
    {
        // Editing is cancelled by default and only allowed once a writable descriptor is found for
        // the cell text. An edit already in progress (descriptor set) or a locked config blocks a
        // new one.
        k.Cancel = true;
        ViewContext VIt = (ViewContext)l;
        BrightIdeasSoftware.OLVListItem VLI = k.ListViewItem;
        ConfigTreeNode HIs = VLI.RowObject as ConfigTreeNode;
        if (HIs == null) return;
        if (HIs.GetDescriptor() != null) return;
        if (HIs.GetConfig().SubLocked) return;
        HIs.SetDescriptor(HIs.GetConfig().TryGetNameProperty(VLI.Text));
        if (HIs.GetDescriptor() == null) return;
        k.Cancel = false;
        k.NewValue = HIs.GetDescriptor().GetValue(HIs.GetConfig()); // назначим отображаемое значение в момент создания ячейки параметра
    }
    // Обработка завершения редактирования ячейки свойств.
    private static void FinishCellEdit(object l, BrightIdeasSoftware.CellEditEventArgs k)
    {
        var F = k;
        var JFE = (ViewContext)l;
        var Item = F.ListViewItem;
        var a = Item.RowObject as ConfigTreeNode;
        if (a.GetDescriptor() == null) return;
        // A cancelled edit changes nothing; the node can be edited again.
        if (F.Cancel) { a.SetDescriptor(null); return; }
        // The change is applied through a delayed callback, so the edit control finishes closing
        // before the config raises its events.
        UiBackgroundProcess.DelayExecute(JFE, () =>
        {
            object M = a.GetDescriptor().GetValue(a.GetConfig());
            string Mes = null;
            // An unchanged value does nothing, so no spurious change is recorded. Either way the
            // edit is over, and the node can be edited again.
            if (Object.Equals(F.NewValue, M)) { a.SetDescriptor(null); return; }
            try
            {
                String Erch = a.GetDescriptor().GetValue(a.GetConfig()) as String;
                string sde1 = a.GetConfig().InvokeChange(a.GetDescriptor().Name, F.NewValue);
                if ((Erch != null) && (String.IsNullOrEmpty(sde1))) a.GetConfig().InvokeClearChange(); // Если мы получаем пустую строку а неверное свойство по умолчанию, то очистим Invoke
                if (Erch != null) ConfigTreeNode.SelectInView(a.GetConfig(), false);
                else JFE.Refresh();
            }
            catch (Exception exey)
            {
                Mes = exey.Message + "\n Проверьте дополнительные свойства текущей станции";
            }
            a.SetDescriptor(null);
            if (Mes != null) MessageBox.Show(Mes);
        }, 0);
    }
    /// <summary>
    /// // Раскрывает и закрывает дерево при нажатии на пробел
    /// </summary>
    private static void ExpandOnSpace(object VIt, KeyPressEventArgs e)
    {
        ViewContext TE = (ViewContext)VIt;
        ConfigTreeNode busy = TE.SelectedObject as ConfigTreeNode;
        if (busy == null) return;
        if (e.KeyChar == ' ')
        {
            if (TE.IsExpanded(busy)) TE.Collapse(busy);
            else TE.Expand(busy);                    
        }
    }
    private static void SelectOnRightClick(object Sender, MouseEventArgs E) {
        ViewContext TL = (ViewContext)Sender;
        if (E.Button == MouseButtons.Right) {
            ListViewItem it = TL.GetItemAt(E.X, E.Y);
            if (it == null) return;
            if (it.Index < 0) return;
            // A right click adds the clicked row to the current selection instead of replacing it,
            // so a context menu can act on several rows.
            System.Collections.ArrayList arr = new System.Collections.ArrayList(TL.SelectedObjects);
            arr.Add(TL.GetModelObject(it.Index));
            TL.SelectObjects(arr);
        }
    }
    /// <summary>
    /// поиск узла в позиции drop операции
    /// </summary>
    private static ConfigTreeNode FindDropTarget(ViewContext Sender, DragEventArgs E)
    { //drag drop operation

        var pt = Sender.PointToClient(new Point(E.X, E.Y)); //Gets the cursor position relative to the tree
        var TI = Sender.HitTest(pt).Item as BrightIdeasSoftware.OLVListItem; //Gets the item under the cursor position (works only when items already exist in your tree)
        if (TI == null)
        {
            // A drop on empty space inside the control targets the root; a point outside the
            // control gives no target.
            if ((pt.X >=0) && ((pt.Y >= 0)) && (pt.X <= Sender.Width) && (pt.Y <= Sender.Height))  
                return Sender.GetRootNode() as ConfigTreeNode;
            else 
                return null;
        }
        return TI.RowObject as ConfigTreeNode; //Tree item that is target of drop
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
        // A move is refused onto the node itself, onto a locked target, or onto the node's own
        // parent.
        if ((TO == WHO)||(TO == null)||TO.SubLocked || TO.ParentNode == WHO) return null;
        NodeConfig.IMoveable MV = TO as NodeConfig.IMoveable;
        if (MV == null) return null;
        if (!MV.CanMoveTo(WHO)) return null;
        return MV;
    }

    public static void BindListView(ViewContext View, bool AllowDrag, ListAdapterCallback Callback)
    {
        ListViewBinder Binder = new ListViewBinder(View, AllowDrag);
        if (Callback != null) Binder.Adapted += Callback;
    }

    public sealed partial class ListViewBinder : IDisposable
    {
        public ListViewBinder(ViewContext View, bool AllowDrag = false)
        {
            if (View == null) throw new ArgumentNullException(StringLookup.Get(-1511626409));
            this.SetView(View);
            dragIndex = -1;
            ownerView = this.GetView();
            // A menu strip is created only when no legacy ContextMenu is set, so an existing menu
            // is not overridden.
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
            // The handler is added by delegate combination, so earlier tree-changed handlers stay
            // subscribed.
            View.SetTreeChangedHandler(View.GetTreeChangedHandler() + new EventHandler(this.OnTreeChanged));
            View.Disposed += this.OnViewDisposed;
            View.KeyUp += this.OnKeyUp;
        }
        public void Dispose()
        {
            OnViewDisposed(GetOwner(), EventArgs.Empty);
        }
    }
}
