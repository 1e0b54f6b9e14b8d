using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows.Forms;
using BDConfigTepl;
using PlatformTools.ext;

public static class CommonMethod
{
    private static int? accuracy;

    /// <summary>
    /// Sets the number of decimals the analytics values are shown with; null shows each value as
    /// it is.
    /// </summary>
    public static void SetupAccuracy(int? accuracy)
    {
        CommonMethod.accuracy = accuracy;
    }

    /// <summary>
    /// A value as text with the decimals set by SetupAccuracy.
    /// </summary>
    public static string FormatValue(double value)
    {
        return accuracy.HasValue
            ? value.ToString("F" + accuracy.Value, CultureInfo.CurrentCulture)
            : value.ToString(CultureInfo.CurrentCulture);
    }
}

public static class Calculator
{
    public class ConverterTo2<T>
    {
        public T Value;
    }
}

/// <summary>
/// Таблица аналитических параметров с фильтрами и страницами: the values read for the resource
/// parameters of a database (parameter_values), each with its point, resource type, group type
/// and parameter from the node tree.
/// </summary>
public class AnalyticsParametersTable : Control
{
    private const int DefaultPageSize = 100;

    /// <summary>
    /// The columns' captions, and what each sorts by. A sort order is a column number from 1,
    /// negative for the descending order.
    /// </summary>
    private static readonly string[] Captions = { "Место учета", "Ресурс", "Группа", "Параметр", "Время", "Значение", "Качество" };

    private static readonly string[] SortColumns = { "n.name", "rt.name", "gt.name", "p.name", "v.time", "v.value", "v.quality" };

    /// <summary>
    /// A value with its parameter, the parameter's group, the group's resource and the resource's
    /// point; the types of the resource and of the group are the dictionary nodes their Type
    /// settings name.
    /// </summary>
    private const string Tables =
        " FROM parameter_values v" +
        " JOIN nodes p ON p.id = v.parameter_id" +
        " JOIN nodes g ON g.id = p.parent_id" +
        " JOIN nodes r ON r.id = g.parent_id" +
        " JOIN nodes n ON n.id = r.parent_id" +
        " LEFT JOIN nodes rt ON rt.id = CAST(substring(r.properties from '<p n=\"Type\">([0-9]+)</p>') AS integer)" +
        " LEFT JOIN nodes gt ON gt.id = CAST(substring(g.properties from '<p n=\"Type\">([0-9]+)</p>') AS integer)";

    private readonly DataGridView grid;

    private readonly DateTimePicker fromPicker;

    private readonly DateTimePicker toPicker;

    private readonly NumericUpDown pageSizeBox;

    private readonly Button previousButton;

    private readonly Button nextButton;

    private readonly Label pageLabel;

    private int documentId = -1;

    private int resourceTypeId = -1;

    private string groupType;

    private int toolId = -1;

    private bool locked;

    private DateTime? fromDate;

    private DateTime? toDate;

    private int pageIndex;

    private int pageSize = DefaultPageSize;

    private int pageCount = 1;

    private int? sortOrder;

    private BDConnectBase connection;

    private bool loadAll;

    private bool loaded;

    private volatile bool busy;

    /// <summary>
    /// Makes the empty table; the analytics dictionary of its database (null when there is none)
    /// adds nothing to what it shows.
    /// </summary>
    public AnalyticsParametersTable(AnalyticsParametersNode node)
    {
        grid = new DataGridView
        {
            Dock = DockStyle.Fill,
            ReadOnly = true,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false,
            RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            BorderStyle = BorderStyle.None
        };
        foreach (string caption in Captions)
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = caption, SortMode = DataGridViewColumnSortMode.Programmatic });
        grid.Columns[4].DefaultCellStyle.Format = "dd.MM.yyyy HH:mm:ss";
        grid.ColumnHeaderMouseClick += OnColumnHeaderMouseClick;

        fromPicker = NewDatePicker();
        toPicker = NewDatePicker();
        pageSizeBox = new NumericUpDown { Minimum = 1, Maximum = int.MaxValue, Value = DefaultPageSize, Width = 70 };
        var showButton = new Button { Text = "Показать", AutoSize = true };
        showButton.Click += OnShowClick;
        previousButton = new Button { Text = "<", Width = 30 };
        previousButton.Click += OnPreviousClick;
        pageLabel = new Label { AutoSize = true, Anchor = AnchorStyles.Left };
        nextButton = new Button { Text = ">", Width = 30 };
        nextButton.Click += OnNextClick;

        var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = false };
        bar.Controls.AddRange(new Control[]
        {
            NewLabel("С"), fromPicker, NewLabel("по"), toPicker, NewLabel("Строк на странице"), pageSizeBox, showButton,
            previousButton, pageLabel, nextButton
        });
        Controls.Add(grid);
        Controls.Add(bar);
        ShowState();
    }

    private static DateTimePicker NewDatePicker()
    {
        return new DateTimePicker
        {
            ShowCheckBox = true,
            Checked = false,
            Format = DateTimePickerFormat.Custom,
            CustomFormat = "dd.MM.yyyy HH:mm",
            Width = 150
        };
    }

    private static Label NewLabel(string text)
    {
        return new Label { Text = text, AutoSize = true, Anchor = AnchorStyles.Left };
    }

    /// <summary>
    /// The point (document) whose values are shown; -1 for any.
    /// </summary>
    public void SetDocumentId(int documentId)
    {
        this.documentId = documentId;
    }

    /// <summary>
    /// The name of the group type whose values are shown; null for any.
    /// </summary>
    public void SetGroupType(string groupType)
    {
        this.groupType = groupType;
    }

    /// <summary>
    /// Shows the values of locked (SubLocked) parameters too.
    /// </summary>
    public void SetShowLocked(bool locked)
    {
        this.locked = locked;
    }

    /// <summary>
    /// The first time shown.
    /// </summary>
    public void SetFromDate(DateTime from)
    {
        fromDate = from;
    }

    /// <summary>
    /// Reads the values from the database of this connection and shows them: those of every
    /// parameter of the database when all, else those the filters give. False when the database
    /// could not be read (the error is logged).
    /// </summary>
    public bool LoadValues(BDConnectBase connection, bool all)
    {
        this.connection = connection;
        loadAll = all;
        return Load();
    }

    /// <summary>
    /// The resource type (its dictionary node's id) whose values are shown; -1 for any.
    /// </summary>
    public void SetResourceTypeId(int resourceType)
    {
        resourceTypeId = resourceType;
    }

    /// <summary>
    /// The last time shown.
    /// </summary>
    public void SetToDate(DateTime to)
    {
        toDate = to;
    }

    /// <summary>
    /// The resource parameter (tool) whose values are shown; -1 for any.
    /// </summary>
    public void SetToolId(int toolId)
    {
        this.toolId = toolId;
    }

    /// <summary>
    /// The page shown, from 0.
    /// </summary>
    public int GetPageIndex()
    {
        return pageIndex;
    }

    public void SetPageIndex(int pageIndex)
    {
        this.pageIndex = Math.Max(0, pageIndex);
    }

    /// <summary>
    /// The rows a page; a size below 1 gives the default size.
    /// </summary>
    public int GetPageSize()
    {
        return pageSize;
    }

    public void SetPageSize(int pageSize)
    {
        this.pageSize = pageSize < 1 ? DefaultPageSize : pageSize;
    }

    /// <summary>
    /// The sort order: the number of the column sorted by, from 1, negative for the descending
    /// order; null for the order of time.
    /// </summary>
    public int? GetSortOrder()
    {
        return sortOrder;
    }

    public void SetSortOrder(int sortOrder)
    {
        this.sortOrder = sortOrder;
    }

    /// <summary>
    /// The first time shown, or DateTime.MinValue when there is no such bound.
    /// </summary>
    public DateTime GetFromDate()
    {
        return fromDate ?? DateTime.MinValue;
    }

    /// <summary>
    /// The last time shown, or DateTime.MaxValue when there is no such bound.
    /// </summary>
    public DateTime GetToDate()
    {
        return toDate ?? DateTime.MaxValue;
    }

    /// <summary>
    /// Values were read and are shown, so the page, dates and sort order are the user's.
    /// </summary>
    public bool IsLoaded()
    {
        return loaded;
    }

    /// <summary>
    /// The values are being read.
    /// </summary>
    public bool IsBusy()
    {
        return busy;
    }

    /// <summary>
    /// Takes the rows shown away; the table has no state until values are read again.
    /// </summary>
    public void ClearRows()
    {
        grid.Rows.Clear();
        loaded = false;
    }

    /// <summary>
    /// Puts the page, page size, dates and sort order back to their defaults; the filters stay.
    /// </summary>
    public void ResetDefaults()
    {
        pageIndex = 0;
        pageSize = DefaultPageSize;
        fromDate = null;
        toDate = null;
        sortOrder = null;
    }

    /// <summary>
    /// Reads the values again with the filters, dates and sort order set: from the first page
    /// when firstPage, else from the page set.
    /// </summary>
    public void Reload(bool firstPage)
    {
        if (firstPage)
            pageIndex = 0;
        Load();
    }

    /// <summary>
    /// "Показать": the dates and the page size as set, from the first page.
    /// </summary>
    private void OnShowClick(object sender, EventArgs e)
    {
        fromDate = fromPicker.Checked ? fromPicker.Value : (DateTime?)null;
        toDate = toPicker.Checked ? toPicker.Value : (DateTime?)null;
        pageSize = (int)pageSizeBox.Value;
        Reload(true);
    }

    private void OnPreviousClick(object sender, EventArgs e)
    {
        pageIndex--;
        Reload(false);
    }

    private void OnNextClick(object sender, EventArgs e)
    {
        pageIndex++;
        Reload(false);
    }

    /// <summary>
    /// A header click sorts by its column, a second click on the same column the other way round.
    /// </summary>
    private void OnColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
    {
        int column = e.ColumnIndex + 1;
        sortOrder = sortOrder == column ? -column : column;
        Reload(true);
    }

    /// <summary>
    /// Counts the values the filters and dates give, reads the page asked for (the last one when
    /// there are fewer pages now) in the sort order, and shows it.
    /// </summary>
    private bool Load()
    {
        busy = true;
        try
        {
            int count;
            using (IDbCommand command = NewCommand("SELECT count(*)", string.Empty))
                count = Convert.ToInt32(command.ExecuteScalar());
            pageCount = Math.Max(1, (count + pageSize - 1) / pageSize);
            pageIndex = Math.Min(pageIndex, pageCount - 1);

            string order = "v.time, v.parameter_id";
            if (sortOrder.HasValue && sortOrder.Value != 0 && Math.Abs(sortOrder.Value) <= SortColumns.Length)
                order = SortColumns[Math.Abs(sortOrder.Value) - 1] + (sortOrder.Value < 0 ? " DESC, " : ", ") + order;
            var rows = new List<object[]>();
            using (IDbCommand command = NewCommand("SELECT n.name, rt.name, gt.name, p.name, v.time, v.value, v.quality",
                " ORDER BY " + order + " LIMIT @page_size OFFSET @page_start"))
            {
                AddParameter(command, "page_size", pageSize);
                AddParameter(command, "page_start", (long)pageIndex * pageSize);
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(new object[]
                        {
                            reader.GetString(0), reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                            reader.IsDBNull(2) ? string.Empty : reader.GetString(2), reader.GetString(3), reader.GetDateTime(4),
                            reader.IsDBNull(5) ? string.Empty : CommonMethod.FormatValue(reader.GetDouble(5)), reader.GetInt32(6)
                        });
                    }
                }
            }

            ProcessHelper.Invoke(() => ShowRows(rows), false);
            loaded = true;
            return true;
        }
        catch (Exception ex)
        {
            Logging.Logger.Error(ex);
            return false;
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// A command on the values with the conditions of the filters and dates, all as parameters.
    /// </summary>
    private IDbCommand NewCommand(string select, string tail)
    {
        IDbCommand command = connection.Connection.CreateCommand();
        var conditions = new List<string>();
        if (!loadAll)
        {
            if (documentId >= 0)
                AddCondition(command, conditions, "n.id = @document", "document", documentId);
            if (resourceTypeId >= 0)
                AddCondition(command, conditions, "rt.id = @resource_type", "resource_type", resourceTypeId);
            if (groupType != null)
                AddCondition(command, conditions, "gt.name = @group_type", "group_type", groupType);
            if (toolId >= 0)
                AddCondition(command, conditions, "p.id = @tool", "tool", toolId);
            if (!locked)
                conditions.Add("position('<p n=\"SubLocked\">True</p>' in p.properties) = 0");
        }
        if (fromDate.HasValue)
            AddCondition(command, conditions, "v.time >= @time_from", "time_from", fromDate.Value);
        if (toDate.HasValue)
            AddCondition(command, conditions, "v.time <= @time_to", "time_to", toDate.Value);
        command.CommandText = select + Tables + (conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : string.Empty) + tail;
        return command;
    }

    private static void AddCondition(IDbCommand command, List<string> conditions, string condition, string name, object value)
    {
        conditions.Add(condition);
        AddParameter(command, name, value);
    }

    private static void AddParameter(IDbCommand command, string name, object value)
    {
        IDbDataParameter parameter = command.CreateParameter();
        parameter.ParameterName = name;
        parameter.Value = value;
        command.Parameters.Add(parameter);
    }

    private void ShowRows(List<object[]> rows)
    {
        if (IsDisposed)
            return;
        grid.Rows.Clear();
        foreach (object[] row in rows)
            grid.Rows.Add(row);
        ShowState();
    }

    /// <summary>
    /// Shows the dates, page size, page and sort order as they are.
    /// </summary>
    private void ShowState()
    {
        if (fromDate.HasValue)
            fromPicker.Value = fromDate.Value;
        fromPicker.Checked = fromDate.HasValue;
        if (toDate.HasValue)
            toPicker.Value = toDate.Value;
        toPicker.Checked = toDate.HasValue;
        pageSizeBox.Value = pageSize;
        pageLabel.Text = string.Format("Страница {0} из {1}", pageIndex + 1, pageCount);
        previousButton.Enabled = pageIndex > 0;
        nextButton.Enabled = pageIndex < pageCount - 1;
        foreach (DataGridViewColumn column in grid.Columns)
        {
            int number = column.Index + 1;
            column.HeaderCell.SortGlyphDirection = sortOrder == number ? SortOrder.Ascending
                : sortOrder == -number ? SortOrder.Descending : SortOrder.None;
        }
    }
}
