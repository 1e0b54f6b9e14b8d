/*
 * Builds a dialog with one tab per configurable device type, each holding a TabContent panel. For
 * every tab it registers a NodeTypeSet that pairs the tab's type with a second type taken from a
 * parallel list. Every panel is configured from the passed AssessmentPanel at construction, when
 * the form is first shown and whenever the selected tab changes. The OK button hands the same
 * AssessmentPanel to ApplyConfiguration.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BDConfigTepl;
using Logging;
using Utils;

/// <summary>
/// Important form for general confituration on devices
/// </summary>
[Aladdin.HASP.Envelope.EnvelopeMethodProtectionAttributes(Protect = true)]
internal sealed partial class NodeTypeTabsForm : Form
{
    private System.ComponentModel.IContainer components;
    private Panel pnlButtons;
    private TabControl tabControl;
    private Button bOK;
    private ToolStrip tsStatusChecker;

    public NodeTypeTabsForm(AssessmentPanel config)
    {
        InitializeComponent();
        tabControl.ImageList = Program.GetMainForm().BuildImageList();
        // alreadyAdded and toAdd are parallel: entry i of each belongs to the same tab, so every
        // Add to one list must be matched by an Add to the other at the same position.
        var alreadyAdded = new List<NodeConfig.TypeNodeConfig>();
        var toAdd = new List<NodeConfig.TypeNodeConfig>();
        alreadyAdded.Add(NodeConfig.TypeNodeConfig.CONNPTP);
        toAdd.Add(NodeConfig.TypeNodeConfig.CONPTP);
        alreadyAdded.Add(NodeConfig.TypeNodeConfig.CONNSIG);
        toAdd.Add(NodeConfig.TypeNodeConfig.CONSIG);
        alreadyAdded.Add(NodeConfig.TypeNodeConfig.CONNOTHR);
        toAdd.Add(NodeConfig.TypeNodeConfig.CONOTHR);
        alreadyAdded.Add(NodeConfig.TypeNodeConfig.SOURCCOM8MOXA);
        toAdd.Add(NodeConfig.TypeNodeConfig.SOUCOM8MOXA);
        // The USPD monitor startup mode adds five more tabs, nine in total instead of four; three
        // of them share COMPUSPD as their paired type.
        if (Program.GetStartupMode() == AppMode.USPD_MONITOR)
        {
            alreadyAdded.Add(NodeConfig.TypeNodeConfig.SOURCEUSPD);
            toAdd.Add(NodeConfig.TypeNodeConfig.USPD);
            alreadyAdded.Add(NodeConfig.TypeNodeConfig.SOURUSPD32);
            toAdd.Add(NodeConfig.TypeNodeConfig.USPD32);
            alreadyAdded.Add(NodeConfig.TypeNodeConfig.CONNPARUSPD);
            toAdd.Add(NodeConfig.TypeNodeConfig.CONPARUSPD);
            alreadyAdded.Add(NodeConfig.TypeNodeConfig.COMPUSPD);
            toAdd.Add(NodeConfig.TypeNodeConfig.UNKNOWCPU);
            alreadyAdded.Add(NodeConfig.TypeNodeConfig.COMPUSPD);
            toAdd.Add(NodeConfig.TypeNodeConfig.CPU);
            alreadyAdded.Add(NodeConfig.TypeNodeConfig.COMPUSPD);
            toAdd.Add(NodeConfig.TypeNodeConfig.CPUSTM);
        }
        var panels = new List<TabContent>();
        // Existing tabs are removed first so that tab index i matches list index i.
        tabControl.TabPages.Clear();
        for (int i = 0; i < toAdd.Count; ++i)
        {
            tabControl.TabPages.Add(string.Empty,
                EnumHelper<NodeConfig.TypeNodeConfig>.FriendlyName(toAdd[i]),
                ConfigTreeNode.GetImageIndex(toAdd[i], 0));
            // The page just added is the last one in the collection.
            var currentAddedTab = tabControl.TabPages[tabControl.TabPages.Count - 1];
            var currentPanel = new TabContent
            {
                Dock = DockStyle.Fill,
                Parent = currentAddedTab
            };
            // Each construction adds one NodeTypeSet per tab to the shared
            // ConfigTreeNode.TypeSets, built from the panel's block template type, BLOCK, the
            // tab's type and its paired type.
            ConfigTreeNode.TypeSets.Add(new NodeTypeSet(currentPanel.GetBlockOutputTemplate().GetTemplateType(),
                NodeConfig.TypeNodeConfig.BLOCK, toAdd[i],
                alreadyAdded[i], null));
            // The tab's Tag holds its device type; on Shown it picks the tab image.
            currentAddedTab.Tag = toAdd[i];
            panels.Add(currentPanel);
        }
        // Configures every panel from config, not only the visible one.
        Action moveAllTemplates = () =>
        {
            for (var i = 0; i < panels.Count; i++)
                panels[i].ConfSelectedNode(config);
        };
        if (tabControl.TabPages.Count > 0)
            moveAllTemplates();


        bOK.Click += (sender, e) => ApplyConfiguration(config);
        this.Shown += (sender, e) =>
        {
            if (Program.GetStartupMode() == AppMode.USPD_MONITOR
                && tabControl.TabPages.Count > 0)
                tabControl.TabPages[0].ToolTipText = "Конфигурация сервера";
            // Image indexes are reapplied from each tab's Tag once the form is shown; the cast
            // holds because every tab created above stores its type there.
            for (int i = 0; i != tabControl.TabPages.Count; ++i)
                tabControl.TabPages[i].ImageIndex = ConfigTreeNode.GetImageIndex((NodeConfig.TypeNodeConfig)tabControl.TabPages[i].Tag, 0);
            if (tabControl.TabPages.Count > 0)
                moveAllTemplates();
        };
        // Switching tabs reconfigures all panels again from the same config.
        tabControl.SelectedIndexChanged += (sender, e) =>
            {
                if (tabControl.TabPages.Count <= 0)
                    return;
                //Загружаем шаблон
                moveAllTemplates();
            };
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        pnlButtons = new Panel();
        tsStatusChecker = new ToolStrip();
        bOK = new Button();
        tabControl = new TabControl();
        pnlButtons.SuspendLayout();
        SuspendLayout();
        // 
        // pnlButtons
        // 
        pnlButtons.Controls.Add(tsStatusChecker);
        pnlButtons.Controls.Add(bOK);
        pnlButtons.Dock = DockStyle.Bottom;
        pnlButtons.Location = new Point(0, 364);
        pnlButtons.Name = "pnlButtons";
        pnlButtons.Size = new Size(604, 41);
        pnlButtons.TabIndex = 1;
        // 
        // tsStatusChecker
        // 
        tsStatusChecker.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        tsStatusChecker.AutoSize = false;
        tsStatusChecker.Dock = DockStyle.None;
        tsStatusChecker.Location = new Point(0, 0);
        tsStatusChecker.Name = "tsStatusChecker";
        tsStatusChecker.Size = new Size(497, 41);
        tsStatusChecker.TabIndex = 1;
        tsStatusChecker.Text = "toolStrip1";
        // 
        // bOK
        // 
        bOK.Location = new Point(512, 9);
        bOK.Name = "bOK";
        bOK.Size = new Size(75, 23);
        bOK.TabIndex = 0;
        bOK.Text = "OK";
        bOK.UseVisualStyleBackColor = true;
        // 
        // tabControl
        // 
        tabControl.Dock = DockStyle.Fill;
        tabControl.Location = new Point(0, 0);
        tabControl.Name = "tabControl";
        tabControl.SelectedIndex = 0;
        tabControl.Size = new Size(604, 364);
        tabControl.TabIndex = 0;
        // 
        // NodeTypeTabsForm
        // 
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(604, 405);
        Controls.Add(tabControl);
        Controls.Add(pnlButtons);
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        Name = "NodeTypeTabsForm";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Общая конфигурация устройств";
        pnlButtons.ResumeLayout(false);
        ResumeLayout(false);
    }
}
