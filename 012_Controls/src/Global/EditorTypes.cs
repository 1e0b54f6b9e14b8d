using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using BDConfigTepl;
using BDConfigTepl.Assessment;
using Utils;

/// <summary>
/// Names of resource parameters in the editors' rows.
/// </summary>
public static class ParameterNames
{
    /// <summary>
    /// The parameter under its point, resource and group: "Котельная 1 / Теплоэнергия / Текущие / Q".
    /// </summary>
    public static string Path(ResourceParameter parameter)
    {
        var names = new List<string>();
        for (NodeConfig node = parameter; node != null && !(node is Nodes) && !(node is BDNode); node = node.ParentNode)
            names.Insert(0, node.DisplayName);
        return string.Join(" / ", names);
    }
}

/// <summary>
/// Опрос за неделю: for each resource parameter of the nodes, how many values were read on each
/// of the last seven days.
/// </summary>
public class HistoryForm : Control
{
    private const int Days = 7;
    private readonly DataGridView grid = new DataGridView
    {
        Dock = DockStyle.Fill,
        ReadOnly = true,
        AllowUserToAddRows = false,
        AllowUserToDeleteRows = false,
        RowHeadersVisible = false
    };
    private NodeConfig[] nodes;

    /// <summary>
    /// The nodes are sensors; their table is the same.
    /// </summary>
    public bool isHistory;

    public HistoryForm()
    {
        Controls.Add(grid);
    }

    /// <summary>
    /// Shows the nodes' parameters (null clears the table). The values are read on the calling
    /// thread and the table is filled on the UI thread.
    /// </summary>
    public void UpdateTable(NodeConfig[] nodes)
    {
        this.nodes = nodes;
        DateTime first = DateTime.Today.AddDays(1 - Days);
        ResourceParameter[] parameters = nodes == null ? new ResourceParameter[0] : Navigator.GetResourceParamFromObjects(nodes[0].typ, nodes);
        var counts = new Dictionary<int, long[]>();
        int[] ids = parameters.Where(p => !p.IsNew).Select(p => p.id).ToArray();
        if (ids.Length > 0)
        {
            using (IDbCommand command = Navigator.FindBDNode(nodes[0]).BDConnection.CreateCommand())
            {
                command.CommandText = "SELECT parameter_id, time::date, count(*) FROM parameter_values WHERE parameter_id = ANY(@ids) AND time >= @first AND time < @end GROUP BY 1, 2";
                AddParameter(command, "ids", ids);
                AddParameter(command, "first", first);
                AddParameter(command, "end", DateTime.Today.AddDays(1));
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = reader.GetInt32(0);
                        if (!counts.ContainsKey(id))
                            counts[id] = new long[Days];
                        counts[id][(reader.GetDateTime(1) - first).Days] = reader.GetInt64(2);
                    }
                }
            }
        }
        Action fill = () =>
        {
            grid.Rows.Clear();
            grid.Columns.Clear();
            grid.Columns.Add("parameter", "Параметр");
            grid.Columns[0].Width = 260;
            for (int day = 0; day < Days; day++)
                grid.Columns.Add("day" + day, first.AddDays(day).ToString("dd.MM"));
            foreach (ResourceParameter parameter in parameters)
            {
                var row = new object[Days + 1];
                row[0] = ParameterNames.Path(parameter);
                for (int day = 0; day < Days; day++)
                    row[day + 1] = counts.TryGetValue(parameter.id, out long[] values) ? values[day] : 0;
                grid.Rows.Add(row);
            }
        };
        if (InvokeRequired)
            Invoke(fill);
        else
            fill();
    }

    /// <summary>
    /// Reads the table again, so that its week ends today.
    /// </summary>
    public void RebaseTable()
    {
        UpdateTable(nodes);
    }

    private static void AddParameter(IDbCommand command, string name, object value)
    {
        IDbDataParameter parameter = command.CreateParameter();
        parameter.ParameterName = name;
        parameter.Value = value;
        command.Parameters.Add(parameter);
    }
}

/// <summary>
/// Задания параметров: the polling tasks of the selection's scale and bit parameters, a row a
/// task; its active flag, start and period are edited in place and go to the configuration.
/// </summary>
public class TaskListItem : NodeEditorBase
{
    private readonly TaskParametr[] tasks;
    private NodeConfig[] nodes;
    private DataGridView grid;

    public TaskListItem(TaskParametr[] tasks) : base("Задания параметров", Resources2.GetBitmap35())
    {
        this.tasks = tasks;
    }

    public override bool IsReadOnlyView() => false;

    public override bool UsesGridLayout() => true;

    public override Control BuildControl(Control existingControl, ViewContext context, NodeConfig[] nodes)
    {
        this.nodes = nodes;
        grid = existingControl as DataGridView;
        if (grid != null)
            return grid;
        grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false };
        grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Параметр", ReadOnly = true, Width = 260 });
        grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Задание", ReadOnly = true, Width = 70 });
        grid.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Активно", Width = 60 });
        grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Начало", ValueType = typeof(DateTime), Width = 130, DefaultCellStyle = { Format = "dd.MM.yyyy HH:mm:ss" } });
        grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Период, с", ValueType = typeof(int), Width = 70 });
        // A ticked box is a change at once, not when the cell is left.
        grid.CurrentCellDirtyStateChanged += (sender, e) =>
        {
            if (grid.CurrentCell is DataGridViewCheckBoxCell)
                grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
        };
        grid.CellValueChanged += (sender, e) =>
        {
            var task = e.RowIndex < 0 ? null : grid.Rows[e.RowIndex].Tag as TaskItem;
            if (task == null)
                return;
            object value = grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
            if (e.ColumnIndex == 2 && value is bool active)
                task.Activ = active;
            else if (e.ColumnIndex == 3 && value is DateTime start)
                task.DateStart = start;
            else if (e.ColumnIndex == 4 && value is int period)
                task.Period = period;
        };
        return grid;
    }

    /// <summary>
    /// Lists the tasks on the grid's UI thread.
    /// </summary>
    public override void Commit()
    {
        if (grid.InvokeRequired)
            grid.Invoke(new Action(Fill));
        else
            Fill();
    }

    private void Fill()
    {
        grid.Rows.Clear();
        foreach (ResourceParameter parameter in Navigator.GetResourceParamFromObjects(nodes[0].typ, nodes).Where(p => tasks.Contains(p.ParametrTasks)))
        {
            foreach (var task in parameter.ParametrTasks.tsk)
            {
                int row = grid.Rows.Add(ParameterNames.Path(parameter), EnumHelper<TaskTypes>.FriendlyName(task.Key), task.Value.Activ, task.Value.DateStart, task.Value.Period);
                grid.Rows[row].Tag = task.Value;
            }
        }
    }
}
