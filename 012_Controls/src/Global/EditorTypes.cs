using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BDConfigTepl;
using PlatformTools.ext;

public class HistoryForm : Control
{
    public bool isHistory;

    public void UpdateTable(NodeConfig[] nodes) => throw new NotImplementedException();
    public void RebaseTable() => throw new NotImplementedException();
}

public class TaskListItem : NodeEditorBase
{
    public TaskListItem(TaskParametr[] tasks) : base(null, null) => throw new NotImplementedException();

    public override Control BuildControl(Control existingControl, ViewContext context, NodeConfig[] nodes) => throw new NotImplementedException();
    public override void Commit() => throw new NotImplementedException();
    public override bool IsReadOnlyView() => throw new NotImplementedException();
    public override bool UsesGridLayout() => throw new NotImplementedException();
}
