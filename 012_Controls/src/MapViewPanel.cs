/*
 * Supplies three node-editor pieces: a copy/paste menu action for node configuration, a map view
 * that places nodes by their coordinates, and a task list view. ConfigStore keeps one XML snapshot
 * in static fields, so the copying instance and the pasting instance share it. Both panels follow
 * one lifecycle: BuildControl reuses or creates the control, Commit gathers data, OnDeactivate
 * presents it and OnRelease disposes the control.
 */
using System.Linq;
using System.Xml;
using BDConfigTepl;
using System.Collections.Generic;
using System;
using System.Drawing;
using Utils;
using ReportGenetrator.Patterns;
using System.Windows.Forms;
using Aladdin.HASP.Envelope;
using System.Runtime.CompilerServices;
using OpenStreetMap;
using ReaderTepl;

[EnvelopeMethodProtectionAttributes(Protect = true)]
internal sealed class ConfigStore : ActionMenuItem
{
    /// <summary>
    /// Shared configuration root for the whole process, held in static state.
    /// </summary>
    /// <param name="copy">true - copy the selected nodes, false - paste them.</param>
    public ConfigStore(bool copy)
        : base(copy ? "Копировать конфигурацию" : "Вставить конфигурацию", copy ? Resources2.GetBitmap12() : Resources2.GetBitmap13(), false,
            copy ? "Запомнить настройки и вложенные узлы" : "Добавить запомненные настройки и вложенные узлы", false)
    {
        // The constructor flag picks the action once; the copy and paste instances share data only
        // through the static fields.
        onApply = copy ? new Action<NodeConfig[]>(Copy) : Paste;
    }

    /// <summary>
    /// Remembers the first node's configuration: its settings and subtree as they are now.
    /// </summary>
    static void Copy(NodeConfig[] nodes)
    {
        // An empty selection leaves any earlier snapshot untouched. Only the first node is kept,
        // and it is serialized right away, so later edits to it do not reach the snapshot.
        if (nodes.Length == 0)
            return;
        SetConfig(nodes[0]);
        xdoc = new XmlDocument();
        xdoc.LoadXml(nodes[0].ToXml().ToString());
    }

    /// <summary>
    /// Gives each node the remembered settings (its name stays) and copies of the remembered
    /// subtree.
    /// </summary>
    static void Paste(NodeConfig[] nodes)
    {
        // Nothing is pasted before a Copy has stored XML. The snapshot is parsed again for each
        // target, so every target gets its own node objects.
        if (xdoc == null)
            return;
        foreach (NodeConfig node in nodes)
        {
            BDNode bd = Navigator.FindBDNode(node);
            // Maps a stored id to a node in the target's own tree. Id 0 never matches, and when
            // several nodes share an id the last one visited wins.
            Func<int, NodeConfig> resolve = id =>
            {
                NodeConfig found = null;
                Navigator.ReqursiveLoop(bd, (NodeConfig n) => { if (n.id == id && id != 0) found = n; });
                return found;
            };
            // The full copy supplies the children, while the separately taken props element
            // restores the target's own settings; both use the same resolver.
            NodeConfig copy = NodeConfig.FromXml(System.Xml.Linq.XElement.Parse(xdoc.OuterXml), resolve);
            node.Restore(new NodeProperties(System.Xml.Linq.XElement.Parse(xdoc.OuterXml).Element("props").ToString(System.Xml.Linq.SaveOptions.DisableFormatting), resolve));
            foreach (NodeConfig child in copy.ChildNod)
                node.AddChild(child);
        }
    }

    /// <summary>
    /// Static so every ConfigStore instance shares them; m_root is the copied node itself, and xdoc
    /// is its serialized snapshot.
    /// </summary>
    static NodeConfig m_root;
    static XmlDocument xdoc;
    static public NodeConfig GetConfig()
    {
        return ConfigStore.m_root;
    }
    static void SetConfig(NodeConfig value)
    {
        ConfigStore.m_root = value;
    }
}

/// <summary>
/// Отображение узлов на карте
/// </summary>
[EnvelopeMethodProtectionAttributes(Protect = true)]
internal sealed partial class MapViewPanel : NodeEditorBase
{
    private NodeConfig[] nodes;
    OpenStreetMapViewer frame;
    OpenStreetMapViewer.Label[] coordinates;
    /// <summary>
    /// When set, the last map click takes priority over fitting the labels.
    /// </summary>
    PointF? LastClickCoordinate;

    public MapViewPanel()
        : base("Карта", Resources2.GetBitmap31())
    { }

    public override bool IsReadOnlyView() { return false; }

    public override bool UsesGridLayout() { return true; }

    /// <summary>
    /// Resets the panel for a new selection; clearing Tag marks the map as not yet positioned,
    /// which OnDeactivate checks.
    /// </summary>
    public override Control BuildControl(Control prev, ViewContext context, NodeConfig[] selectedNodes)
    {
        if (prev == null)
        {
            this.frame = new OpenStreetMapViewer();
            frame.Dock = DockStyle.Fill;                 
        }
        else
        { 
            this.frame = (OpenStreetMapViewer)prev;
        }

        frame.SetDefaultDataProvider();
        frame.TileManager.MinZoom = 3;
        this.nodes = selectedNodes;
        this.coordinates = null;
        this.LastClickCoordinate = null;
        this.frame.Tag = null;
        return frame;
    }

    /// <summary>
    /// With one selected node the whole subtree is walked; with several, only the nodes themselves
    /// are used. Nodes without usable coordinates are skipped.
    /// </summary>
    public override void Commit()
    {
        if (this.frame == null)
            return;
       var coordinates = new List<OpenStreetMapViewer.Label>();
       var addCoordinate = new Action<BDConfigTepl.Assessment.Node, BDConfigTepl.Assessment.Node>((n, p) =>
        {
            var node = n.FindConfig();
            // Each lookup gives an array whose slot 1 holds the value and slot 3 the hemisphere
            // letter; a missing latitude or longitude drops the node.
            var lat = (FindCoordinate(n, "Широта"));
            if (lat == null)
                return;
            var lng = (FindCoordinate(n, "Долгота"));
            if (lng == null)
                return;
            // Slot 1 may hold a converter wrapper. Decimal values become text and string values
            // are unwrapped, so both reach the same parse.
            if (lng.Length >= 2 && lng[1] is Calculator.ConverterTo2<decimal>)
            {
                var l = lng[1] as Calculator.ConverterTo2<decimal>;
                lng[1] = l.Value.ToString();
            }
            if (lng.Length >= 2 && lng[1] is Calculator.ConverterTo2<string>)
            {
                var l = lng[1] as Calculator.ConverterTo2<string>;
                lng[1] = l.Value;
            }

            if (lat.Length >= 2 && lat[1] is Calculator.ConverterTo2<decimal>)
            {
                var l = lat[1] as Calculator.ConverterTo2<decimal>;
                lat[1] = l.Value.ToString();
            }
            if(lat.Length >= 2 && lat[1] is Calculator.ConverterTo2<string>)
            {
                var l = lat[1] as Calculator.ConverterTo2<string>;
                lat[1] = l.Value;
            }


            if (lat.Length < 2 || !(lat[1] is string) || !(lng[1] is string))
                return;

            // Double.TryParse uses the current culture; text that fails to parse drops the node.
            double _lat;
            if (!Double.TryParse((string)lat[1], out _lat))
                return;
            double _lng;
            if (!Double.TryParse((string)lng[1], out _lng))
                return;

            // Appending an empty string turns a null letter into empty text. Only S and W flip the
            // sign, so 55.7 with S becomes -55.7.
            switch (lat[3] + "")
            {
                case "S":
                    _lat *= -1;
                    break;
            }

            switch (lng[3] + "")
            {
                case "W":
                    _lng *= -1;
                    break;
            }

            // Coords put longitude in X and latitude in Y.
            OpenStreetMapViewer.Label label = new OpenStreetMapViewer.Label()
            {
                Coords = new PointF((float)_lng, (float)_lat),
                Title = node.Id,
                ToolTip = node.ToShortInfoString(" ")
            };
            coordinates.Add(label);
        });
        if (this.nodes.Length == 1)
        {
            Navigator.ReqursiveLoopFix(this.nodes[0], (node) =>
                {
                    if (node is BDConfigTepl.Assessment.Node place)
                        addCoordinate(place, null);
                    return false;
                });
            this.coordinates = coordinates.ToArray();
        }
        else
        {
            foreach (BDConfigTepl.Assessment.Node node in this.nodes)
            {
                addCoordinate.Invoke(node, null);
            }
            this.coordinates = coordinates.ToArray();
        }                
    }

    /// <summary>
    /// Positions the map once per BuildControl; Tag is set at the end, so later calls return early.
    /// A remembered click wins, with zoom 15. Otherwise the view fits the labels' bounding box, and
    /// with no labels it uses a fixed fallback center at zoom 4.
    /// </summary>
    public override void OnDeactivate()
    {
        if (this.frame == null || this.frame.Tag != null)
            return;
        if (this.LastClickCoordinate.HasValue)
        {
            this.frame.CenterCoord = this.LastClickCoordinate.Value;
            this.frame.Zoom = 15;
        }
        else if (this.coordinates.Length > 0)
        {
            // Starting from extreme values lets the first label set both corners. Example: labels
            // at (30, 50) and (40, 60) give center (35, 55).
            var tl = new PointF(float.MaxValue, float.MaxValue);
            var br = new PointF(float.MinValue, float.MinValue);
            foreach (var c in this.coordinates)
            {
                if(c.Coords.X < tl.X)
                    tl.X = c.Coords.X;
                if (c.Coords.Y < tl.Y)
                    tl.Y = c.Coords.Y;

                if (c.Coords.X > br.X)
                    br.X = c.Coords.X;
                if (c.Coords.Y > br.Y)
                    br.Y = c.Coords.Y;
            }
            frame.CenterCoord = new PointF(tl.X + (br.X - tl.X) / 2, tl.Y + (br.Y - tl.Y) / 2);
            frame.Zoom = frame.TileManager.GetOptimalZoomLevel(frame.Size, tl, br);
        }
        else
        {
            frame.CenterCoord = new PointF(48, 52);
            frame.Zoom = 4;
        }
        frame.Labels = this.coordinates;
        this.frame.Tag = true;
    }

    public override void OnRelease()
    {
        if (this.frame == null)
            return;
        this.nodes = null;
        this.coordinates = null;
        frame.Dispose();
    }

}

/// <summary>
/// Отображение заданий
/// </summary>
[EnvelopeMethodProtectionAttributes(Protect = true)]
internal sealed class TaskBrowserPanel : NodeEditorBase
{
	PlatformTools.TaskBrowser taskBrowser;
    NodeConfig[] nodes;
	readonly NodeConfig.TypeNodeConfig targetTypeNodeConfig;

	public TaskBrowserPanel(NodeConfig.TypeNodeConfig type)
		: base("Задания", Resources2.GetBitmap35())
	{
		this.targetTypeNodeConfig = type;
	}

	public override bool IsReadOnlyView() { return targetTypeNodeConfig == NodeConfig.TypeNodeConfig.Elevator || targetTypeNodeConfig == NodeConfig.TypeNodeConfig.BuildingRegion; }

	public override bool UsesGridLayout() { return true; }

	public override Control BuildControl(Control prev, ViewContext context, NodeConfig[] selectedNodes)
	{
		if (prev == null)
		{
			this.taskBrowser = new PlatformTools.TaskBrowser();
			taskBrowser.Dock = DockStyle.Fill;
		}
		else
		{
			this.taskBrowser = (PlatformTools.TaskBrowser)prev;
		}
        this.nodes = selectedNodes;
		return taskBrowser;
	}

	public override void Commit()
	{
		if (taskBrowser == null || this.nodes.Length == 0)
			return;
		// The reader comes from the first selected node only; without one the browser is not made
		// ready.
		DirectReador reader = ReaderTepl.DirectReador.FindReader(Navigator.FindBDNode(this.nodes[0]));
		if (reader == null)
			return;
		taskBrowser.Ready(reader, true);
	}

	/// <summary>
	/// Lists tasks for all selected nodes, filtered by the panel's node type, then resumes the
	/// browser.
	/// </summary>
	public override void OnDeactivate()
	{
		this.taskBrowser.ShowTasks(this.nodes, this.targetTypeNodeConfig, true);
        this.taskBrowser.Resume();
	}

	/// <summary>
	/// Suspends before disposing; the field is cleared so a second release returns early.
	/// </summary>
	public override void OnRelease()
	{
		if (taskBrowser == null)
			return;
		taskBrowser.Suspend();
		taskBrowser.Dispose();
		taskBrowser = null;
	}
}
