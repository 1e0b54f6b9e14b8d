/*
 * Shows a fixed set of resource parameters in a four-column grid (node, resource, parameter,
 * value), reads their current values on demand and exports the grid to an Excel file.
 * GroupParameters must be called once after construction: it builds the columns, reorders the
 * parameter array by node, resource type and group type, and fills one row per parameter, marking
 * which rows can be read. The read button submits tasks through a DirectReador, whose per-task
 * results land in the value column through OnTaskResultComplete, while a background loop polls the
 * tasks to drive the progress bar. prmList, the parallel flag array cbxSelList and the task array
 * tskLst are shared by all these steps, and a non-null tskLst puts the read button into cancel
 * mode.
 */
using BDConfigTepl;
using BDConfigTepl.Assessment;
using BDConfigTepl.Dictionary;
using DeviceWork;
using Logging;
using PlatformTools.ext;
using ReaderTepl;
using ReportGenetrator;
using SerialTepl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Obbelix.Lite.Controls;
using BELRINIA.Office;

public sealed partial class ParameterGridForm : BaseControl
{
    /// <summary>
    /// Parameters in display order; once the rows are filled, row i of the grid shows prmList[i],
    /// and GroupParameters rewrites this array in place.
    /// </summary>
    private readonly ResourceParameter[] prmList;
    /// <summary>
    /// Parallel to prmList: true where the row's parameter has a linked device parameter whose type
    /// allows reading the current value; only these rows are sent for reading.
    /// </summary>
    private readonly bool[] cbxSelList;
    /// <summary>
    /// Tasks of the read in progress, or null when idle; non-null makes btnExec act as Cancel, and
    /// TerminateTasks sets it back to null.
    /// </summary>
    private TaskInfo[] tskLst;
    /// <summary>
    /// Set when the parameters span more than one node; the save dialog then proposes a generic
    /// file name instead of the report's own.
    /// </summary>
    private bool isMultiNode;
    private ViewContext viewContext;
    private IContainer components;
    private Panel pnlTop;
    private Button btnExec;
    private Button btnSave;
    private Panel pnlMain;
    private ProportionalColumnGrid dgvPrmList;
    private Timer timer1;
    private ProgressBar pbar;
    private Label label1;
    private ComboBox comboBox1;

    /// <summary>
    /// Requires a non-null array; an empty one is accepted. The grid stays empty until
    /// GroupParameters is called. The template combo gets a default entry with a null value,
    /// followed by report templates from the template folder.
    /// </summary>
    public ParameterGridForm(ResourceParameter[] prms)
    {
        if (prms == null)
        {
            throw new ArgumentNullException("prms");
        }

        this.InitializeComponent();
        this.prmList = prms;
        this.cbxSelList = new bool[prms.Length];
        this.dgvPrmList.SetCellComparer(CompareCells);
        this.comboBox1.Items.Clear();
        this.comboBox1.Items.Add(new NamedValue
        {
            Text = "Шаблон по умолчанию",
            Value = null,
        });
        // Only *.contxt files whose name starts with '0' are listed; the shown text drops that
        // digit and the value keeps the full file name, so 0Daily.contxt appears as Daily with
        // value 0Daily.contxt. Directory.GetFiles throws if the folder does not exist.
        foreach (string path in System.IO.Directory.GetFiles(Program.GetTemplatePath(), "*.contxt"))
        {
            string fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(path);
            if (fileNameWithoutExtension.StartsWith("0"))
            {
                this.comboBox1.Items.Add(new NamedValue
                {
                    Text = fileNameWithoutExtension.Substring(1),
                    Value = System.IO.Path.GetFileName(path),
                });
            }
        }
        // Index 0 is the default entry, so a report saved without a choice gets a null
        // TemplateFileName.
        this.comboBox1.SelectedIndex = 0;
    }

    public ViewContext GetViewContext()
    {
        return viewContext;
    }

    public void SetViewContext(ViewContext value)
    {
        viewContext = value;
    }

    public ResourceParameter[] GetParameters()
    {
        return prmList;
    }

    /// <summary>
    /// Writes into the value column (index 3). String values, which this class uses for status
    /// texts, are drawn in maroon; anything else, including null, gets the grid's default text
    /// color.
    /// </summary>
    private void SetRowItemValue(int rwIndx, object val)
    {
        DataGridViewCell cell = dgvPrmList[3, rwIndx];
        cell.Value = val;
        if (val == null || !(val is string))
        {
            cell.Style.ForeColor = dgvPrmList.DefaultCellStyle.ForeColor;
        }
        else
        {
            cell.Style.ForeColor = Color.Maroon;
        }
    }

    /// <summary>
    /// Sets the row count and, for a positive count, fills rows from prmList. It is called with 0
    /// first to build the four column headers, which happens only while the grid has no columns.
    /// The fill loop indexes rows by prmList, so cnt must be at least prmList.Length.
    /// </summary>
    private void SetRowItemCount(int cnt)
    {
        if (cnt < 0)
        {
            throw new ArgumentOutOfRangeException("cnt");
        }

        // Re-enters itself on the UI thread through Invoke when called from another thread, since
        // grid rows may only be changed there.
        if (dgvPrmList.InvokeRequired)
        {
            dgvPrmList.Invoke(
                new Action<int>(this.SetRowItemCount),
                new object[] { cnt });
            return;
        }

        // Заполняем таблицу
        if (cnt == 0 && dgvPrmList.ColumnCount <= 0)
        {
            // The header structure is cleared and rebuilt between BeginSuspend and EndSuspend; the
            // finally makes EndSuspend run even if building a header throws.
            dgvPrmList.BeginSuspend();
            try
            {
                dgvPrmList.GetStructure().Clear();

                new ColumnHeader(dgvPrmList.GetStructure(), 0, "Узел");

                new ColumnHeader(dgvPrmList.GetStructure(), 0, "Ресурс");

                new ColumnHeader(dgvPrmList.GetStructure(), 0, "Параметр ресурса");

                new ColumnHeader(dgvPrmList.GetStructure(), 0, "Значение");
            }
            finally
            {
                dgvPrmList.EndSuspend();
            }
        }

        // With cnt 0 this clears all rows; with a positive count the rows exist before the loop
        // below writes into them.
        dgvPrmList.RowCount = cnt;
        if (cnt > 0 && dgvPrmList.ColumnCount > 0)
        {
            Node hostTargetNodParent = null;
            Color lightBckGrnd = Color.FromArgb(255, 245, 220);
            for (int i = 0; i < this.prmList.Length; ++i)
            {
                ResourceParameter prm = this.prmList[i];
                DataGridViewRow row = this.dgvPrmList.Rows[i];
                // The first three columns get a light background and keep their text color when
                // selected; only node and resource (columns 0 and 1) get vertical merge mode,
                // which is why GroupParameters places equal nodes and resources in consecutive
                // rows.
                for (int c = 0; c < 3; ++c)
                {
                    row.Cells[c].Style.BackColor = lightBckGrnd;
                    row.Cells[c].Style.SelectionForeColor = row.Cells[c].Style.ForeColor;
                    if (c != 2)
                    {
                        DataGridViewCellExtensions.SetMergeMode(row.Cells[c], ExtDataGridViewCellMergeMode.Vertical);
                    }
                }

                // isMultiNode becomes true as soon as any parameter's node differs, by !=, from
                // the first row's node.
                Node hostNode = prm.ParentResourceGroup.ParentResource.ParentNod;
                if (hostTargetNodParent == null)
                {
                    hostTargetNodParent = hostNode;
                }
                else if (hostTargetNodParent != hostNode)
                {
                    this.isMultiNode = true;
                }

                row.Cells[0].Tag = hostNode;
                row.Cells[0].Value = prm.ParentResourceGroup.ParentResource.ParentNod.DisplayName;
                row.Cells[1].Tag = prm.ParentResourceGroup.ParentResource;
                row.Cells[1].Value = 
                    prm.ParentResourceGroup.ParentResource.DisplayName;

                row.Cells[2].Tag = prm;
                row.Cells[2].Value = prm.DisplayName;

                // The status checks run in order and a later message overwrites an earlier one: a
                // new parameter keeps its added message only when it is also readable.
                if (prm.IsNew)
                {
                    this.SetRowItemValue(i, "Параметр добавлен, пересчитайте данные");
                }

                // Only rows that pass both checks become selectable for reading; the others keep
                // their explanation in the value column and are skipped by the read.
                if (prm.PointNod == null || prm.PointNod.Deviceparametr == null)
                {
                    this.SetRowItemValue(i, "Связь с узлом (конечной точкой) ????????????");
                }
                else if (!prm.PointNod.Deviceparametr.Type.CurrentDataRead)
                {
                    this.SetRowItemValue(i, "Тип параметра запрещает чтение тек. значения");
                }
                else
                {
                    // Только в случае готовности удалённого чтения, указываем на возможность чтения
                    // Значения
                    this.cbxSelList[i] = true;
                }
            }

            // Подгоняем размер
            dgvPrmList.Height = dgvPrmList.ColumnHeadersHeight + dgvPrmList.RowTemplate.Height * dgvPrmList.RowCount;
        }
    }

    // Обработчик результатов подзапроса данных
    private void OnTaskResultComplete(object task, object result)
    {
        // Maps a finished task back to its row by matching the task's point id against parameter
        // ids, taking the first match; an unknown id is logged and the result dropped.
        TaskInfo tinf = task as TaskInfo;
        if (tinf == null)
        {
            return;
        }

        int pointIndex = tinf.TaskIdnt.idPoint;
        int chnlIndex = -1;
        for (int i = 0; i < this.prmList.Length; ++i)
        {
            if (this.prmList[i].id == pointIndex)
            {
                chnlIndex = i;
                break;
            }
        }

        if (chnlIndex < 0)
        {
            Logger.Warn(
                string.Format("Не найден ресурс по полнму идентификатору {0}", pointIndex));
            return;
        }

        // Any result that is not a ParametrValue shows the no-data text.
        object value = "Нет данных";
        ParametrValue pval = result as ParametrValue;
        if (pval != null)
        {
            // Only a quality whose low byte is 192 shows the measured value, and every other
            // quality is replaced by its text from Qualities; e.g. 448 (0x1C0) has low byte 192
            // and shows the value. 20000 is first mapped to 2097152, whose low byte is 0, so it
            // always gets the text for 2097152.
            int qual = pval.Qualit;
            if (qual == 20000)
            {
                qual = 2097152;
            }
            else if ((qual & 255) == 192)
            {
                value = pval.Value;
            }

            if ((qual & 255) != 192)
            {
                value = Qualities.GetCommentQualities(qual);
            }
        }

        // A late result may arrive after the grid is gone; Invoke would throw on a disposed
        // control or one without a handle.
        if (this.dgvPrmList.IsDisposed || !this.dgvPrmList.IsHandleCreated)
        {
            return;
        }

        // Invoke runs the cell update on the UI thread and blocks the calling thread until it is
        // done.
        this.dgvPrmList.Invoke(
            new System.Action(() => this.SetRowItemValue(chnlIndex, value)));
    }

    /// <summary>
    /// Asks every task that has a Cancel object to cancel, ignoring any exception, then drops the
    /// task array; that null is the idle state checked by btnExec and by this method, so repeat
    /// calls do nothing.
    /// </summary>
    private void TerminateTasks()
    {
        if (this.tskLst == null)
        {
            return;
        }

        foreach (TaskInfo tinf in this.tskLst)
        {
            if (tinf.Cancel != null)
            {
                try
                {
                    ((ICancel) tinf.Cancel).Cancel();
                }
                catch
                {
                    // Игнорируем
                }
            }
        }

        this.tskLst = null;
    }

    /// <summary>
    /// Runs TerminateTasks behind the loading window so the user sees a wait message while
    /// cancellation runs.
    /// </summary>
    private void WaitBeforeCancelTasks()
    {
        LoadingForm.Show(Program.GetMainForm(),
            new System.Action(this.TerminateTasks),
            "Отмена",
            "Остановливаем выполнения задач, ждите ...");
    }

    /// <summary>
    /// Resets the toolbar to its idle look; because TerminateTasks returns at once when tskLst is
    /// already null, a second call only repeats the button and progress bar reset.
    /// </summary>
    private void UpdateTaskUI()
    {
        if (this.InvokeRequired)
        {
            this.Invoke(new System.Action(this.UpdateTaskUI));
            return;
        }

        // Показываем что выполнение закончено
        this.TerminateTasks();
        this.pbar.Visible = false;
        this.btnExec.Text = "Обновить";
        this.btnExec.Enabled = true;
        this.btnExec.Image = Resources3.Image04();
    }

    /// <summary>
    /// Every 100 ms counts tasks whose Canceled flag is set, treating them as finished, and pushes
    /// the count to the progress bar; e.g. with 4 tasks and 3 flagged the bar shows 3, and once all
    /// 4 are flagged UpdateTaskUI runs and the loop ends.
    /// </summary>
    private void WaitAllResourceData()
    {
        // A local copy is kept because UpdateTaskUI, reached from inside this loop, sets the field
        // to null through TerminateTasks.
        TaskInfo[] tasks = this.tskLst;
        while (true)
        {
            int finCntt = 0;
            foreach (TaskInfo tinf in tasks)
            {
                // Если задачу прервали,значит, её завершили (при этом она могла не установили значений и они неопределнны.
                if (tinf.Canceled)
                {
                    ++finCntt;
                }
            }

            // Показываем как идёт выполнение
            ProcessHelper.Invoke(
                new System.Action(
                    () =>
                    {
                        this.pbar.Value = finCntt;
                        // Сообщаем если задача выполнена
                        if (finCntt >= tasks.Length)
                        {
                            this.UpdateTaskUI();
                        }
                    }),
                false);

            ProcessHelper.Sleep(100);

            // An empty task array ends the loop on the first pass, since 0 >= 0.
            if (finCntt >= tasks.Length)
            {
                break;
            }
        }
    }

    /// <summary>
    /// If the polling loop already ran UpdateTaskUI, tskLst is null here and this call only repeats
    /// the button reset.
    /// </summary>
    private void OnTasksFinished(bool completed)
    {
        this.UpdateTaskUI();
    }

    /// <summary>
    /// Runs once: after the first call the grid has columns and later calls return at once.
    /// SetRowItemCount(0) builds the columns, prmList is regrouped node by node, within a node by
    /// resource type and within that by group type, each group coming in the order its first member
    /// appears, and the rows are then filled.
    /// </summary>
    public void GroupParameters()
    {
        if (dgvPrmList.ColumnCount > 0)
        {
            return;
        }

        this.SetRowItemCount(0);

        // Мы хотим строгий порядок для запуска на выполнение
        // Узел -> тип ресурса -> тип группы ресурсов
        Func<IList<ResourceParameter>, Func<ResourceParameter, bool>, IList<ResourceParameter>>
            deepRangeParms =
                new Func<IList<ResourceParameter>, Func<ResourceParameter, bool>, IList<ResourceParameter>>(
                    Utils.Navigator.FilterRange<ResourceParameter, ResourceParameter>);

        List<ResourceParameter> rangeParms = new List<ResourceParameter>(this.prmList);
        int nIndx = 0;
        // These nested loops end only if FilterRange removes the items it returns from the list
        // passed to it; each inner level works on the list returned by the level above.
        while (rangeParms.Count > 0)
        {
            Node parent = rangeParms[0].ParentResourceGroup.ParentResource.ParentNod;
            IList<ResourceParameter> nodList = deepRangeParms(rangeParms,
                rp => rp.ParentResourceGroup.ParentResource.ParentNod == parent);

            while (nodList.Count > 0)
            {
                TypeResource resType = nodList[0].ParentResourceGroup.ParentResource.Type;
                IList<ResourceParameter> resList = deepRangeParms(nodList,
                    rp => rp.ParentResourceGroup.ParentResource.Type == resType);

                while (resList.Count > 0)
                {
                    TypeResourceGroup grpType = resList[0].ParentResourceGroup.Type;
                    foreach (ResourceParameter mrp in deepRangeParms(resList,
                        rp => rp.ParentResourceGroup.Type == grpType))
                    {
                        // Each parameter is written back at the next index from 0, so prmList is
                        // rewritten in grouped order.
                        this.prmList[nIndx++] = mrp;
                    }
                }
            }
        }

        this.SetRowItemCount(this.prmList.Length);
    }

    /// <summary>
    /// Cancels running reads behind the wait window before disposing the control.
    /// </summary>
    public void StopAndDispose()
    {
        this.WaitBeforeCancelTasks();

        base.Dispose();
    }

    /// <summary>
    /// Single handler for four sources, told apart by sender: panel resize, timer tick, the read
    /// button and the save button.
    /// </summary>
    private void OnButtonClick(object sender, System.EventArgs e)
    {
        // Each resize restarts the timer, so the column widths are recomputed only once resizing
        // pauses for one timer interval.
        if (sender == this.pnlMain)
        {
            this.timer1.Enabled = false;
            this.timer1.Enabled = true;
            return;
        }

        if (sender == this.timer1)
        {
            this.timer1.Enabled = false;
            // The width comes from the client area of the panel that hosts the grid.
            this.dgvPrmList.ApplyWidth(this.pnlMain.ClientSize.Width);
            return;
        }

        if (sender == this.btnExec)
        {
            // A non-null task list means a read is running, so the button acts as Cancel; rows
            // still without a value are marked cancelled, while rows that already received a
            // result keep it.
            if (this.tskLst != null)
            {
                this.btnExec.Enabled = false;
                this.WaitBeforeCancelTasks();
                for (int i = 0; i < prmList.Length; ++i)
                {
                    if (this.dgvPrmList[3, i].Value == null)
                    {
                        this.SetRowItemValue(i, "Отменено");
                    }
                }

                return;
            }

            // Selected rows are cleared to null before submitting, which is how the cancel branch
            // later recognises rows that got no result.
            List<ResourceParameter> proesList = new  List<ResourceParameter>();
            for (int i = 0; i < this.prmList.Length; ++i)
            {
                if (!this.cbxSelList[i])
                {
                    continue;
                }

                this.SetRowItemValue(i, null);
                proesList.Add(this.prmList[i]);
            }

            // No readable row means nothing to send; the user is told and nothing else changes.
            if (proesList.Count <= 0)
            {
                GuiHelper.ShowDialog("Нужно отметить хотя бы один параметр в таблице", false);
                return;
            }

            // The reader is looked up from the first selected parameter's node only, and every
            // selected parameter is handed to that reader.
            DirectReador rdr = DirectReador.FindReader(
                Utils.Navigator.FindBDNode(proesList[0]));
            if (rdr == null)
            {
                GuiHelper.ShowDialog(
                    "Узел сбора: Нет объекта доступа в базе данных DirectReouderLine",
                    true);
                return;
            }

            // == Начинаем выполнения работ(показывает доку для отмены в случае длительного
            // выполнения "
            LoadingForm.Show(
                Program.GetMainForm(),
                () => { tskLst = rdr.SubmitCollectTask(proesList, OnTaskResultComplete); },
                "Выполнение",
                "Идёт рассылка заданий для чтения параметров, ждите ...");

            // Any attached view context is reset once submission has been attempted.
            if (this.GetViewContext() != null)
            {
                this.GetViewContext().Reset();
            }

            // Selected rows for which no task came back, or all selected rows when no task array
            // was produced, are marked as not run.
            for (int i = 0; i < prmList.Length; ++i)
            {
                if (this.cbxSelList[i]
                    && (tskLst == null
                        || tskLst.FirstOrDefault(
                            t => t.TaskIdnt.idPoint == prmList[i].id)
                        == null))
                {
                    this.SetRowItemValue(i, "Выполнение отменено (предыдущее)");
                }
            }
            if (tskLst == null)
            {
                // Отмена при запуске выполнения не инициализирующее их
                return;
            }

            // The progress bar counts finished tasks, so its maximum is the task count; e.g. 12
            // tasks give a range of 0 to 12.
            this.pbar.Maximum = tskLst.Length;
            this.pbar.Value = 0;
            this.pbar.Visible = true;

            // Показываем что выполняется
            this.btnExec.Text = "Отмена";
            this.btnExec.Enabled = true;
            this.btnExec.Image = Resources3.Image05();
            new UiBackgroundProcess(this, this.WaitAllResourceData, null, this.OnTasksFinished, "Чтение параметров", true);
            return;
        }

        if (sender == this.btnSave)
        {
            // Начало отчёта
            ReportPostGR1 rpg =
                new ReportPostGR1(
                    Utils.Navigator.FindBDNode(this.prmList[0]).BDConnection,
                    null);

            // The report is built on the first parameter's node and database connection, with the
            // current time for both date arguments; its template is the combo selection, null for
            // the default entry.
            ReportEmpty rep =
                new ReportEmpty(
                    rpg,
                    -4,
                    this.prmList[0].ParentResourceGroup.ParentResource.ParentNod.id,
                    5,
                    DateTime.Now,
                    DateTime.Now)
                {
                    TemplateFileName = ((NamedValue) this.comboBox1.SelectedItem).Value as string,
                };

            // Запрашиваем имя файла,создаем объект отчета и записываем результат
            using (SaveFileDialog sfd = new SaveFileDialog()
            {
                AddExtension = true,
                DefaultExt = ReportSynonyms.EXCEL_SYN,
                Filter = string.Format("Файл EXCEL|*.{0}", ReportSynonyms.EXCEL_SYN),
                FileName = this.isMultiNode
                    ? "Многоузловая выгрузка"
                    : rep.FriendlyFileName
            })
            {
                // The file is written only if the user confirms the dialog.
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    string path = sfd.FileName;
                    System.Exception excp = null;

                    // Выгрузка результата в Excel формат
                    LoadingForm.Show(
                        Program.GetMainForm(),
                        () =>
                        {
                            // Builds a table with one top element per grid column and, for each
                            // row, one value per column keyed by the row index as text; null cells
                            // become empty strings. Cells are exported as shown, so status texts
                            // go into the file too.
                            RawInput rwData = new RawInput();
                            int[] colFromTop = new int[dgvPrmList.ColumnCount];

                            // Построения шаблона для записи значений
                            for (int c = 0; c < colFromTop.Length; ++c)
                            {
                                colFromTop[c] = rwData.AddTopElement(dgvPrmList.Columns[c].HeaderText,
                                    ExcelReportRenderer.EmptyStyle);
                            }

                            // Заполнение отчета по Excel
                            for (int r = 0; r < dgvPrmList.RowCount; ++r)
                            {
                                string parentSide = r.ToString();
                                for (int c = 0; c < dgvPrmList.ColumnCount; ++c)
                                {
                                    string val = dgvPrmList[c, r].Value == null
                                        ? string.Empty
                                        : dgvPrmList[c, r].Value.ToString();
                                    rwData.AddElementValue(colFromTop[c],
                                        parentSide, val,
                                        ExcelReportRenderer.EmptyStyle);
                                }
                            }

                            // The renderer is chosen by the Excel format name and cast to
                            // ExcelReportRenderer.
                            ExcelReportRenderer renderer = FileReportRenderer.NewByFormat(
                                ReportSynonyms.EXCEL_SYN,
                                rep,
                                path) as ExcelReportRenderer;
                            try
                            {
                                renderer.CreateExcelFile(rwData);
                            }
                            catch (System.Exception ex)
                            {
                                // The exception is stored rather than rethrown so it can be
                                // reported outside the work delegate, once LoadingForm.Show has
                                // returned.
                                excp = ex;
                            }
                        },
                        "Сохранение",
                        "Идёт выгрузка отчёта, ждите ...");

                    // Сообщение об ошибках
                    if (excp != null)
                    {
                        GuiHelper.ShowDialog(
                            string.Format("Выгрузка(Excel) завершилась с ошибкой\n{0}\n{1}\n\nПовторить попытку записи (Diskstic:n)?",
                                excp, excp.Message),
                            true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The grid itself has no scroll bars; the panel scrolls it, and focus returns to the grid on
    /// each scroll.
    /// </summary>
    private void OnScroll(object sender, ScrollEventArgs e)
    {
        // Для корректного отображения - помним
        this.dgvPrmList.Focus();
    }

    /// <summary>
    /// Disposes the designer components, including the timer, before the base control.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// The grid has scroll bars turned off and is sized to its rows in SetRowItemCount, leaving
    /// scrolling to the auto-scrolling panel; panel Resize and timer Tick are routed to
    /// OnButtonClick together with both buttons.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        System.Windows.Forms.DataGridViewCellStyle dgvStyleHdr =
            new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dgvStyleNoSel =
            new System.Windows.Forms.DataGridViewCellStyle();
        this.pnlTop = new System.Windows.Forms.Panel();
        this.label1 = new System.Windows.Forms.Label();
        this.comboBox1 = new System.Windows.Forms.ComboBox();
        this.pbar = new System.Windows.Forms.ProgressBar();
        this.btnSave = new System.Windows.Forms.Button();
        this.btnExec = new System.Windows.Forms.Button();
        this.pnlMain = new System.Windows.Forms.Panel();
        this.dgvPrmList = new ProportionalColumnGrid();
        this.timer1 = new System.Windows.Forms.Timer(this.components);
        this.pnlTop.SuspendLayout();
        this.pnlMain.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.dgvPrmList)).BeginInit();
        this.SuspendLayout();
        //
        // pnlTop
        //
        this.pnlTop.Controls.Add(this.label1);
        this.pnlTop.Controls.Add(this.comboBox1);
        this.pnlTop.Controls.Add(this.pbar);
        this.pnlTop.Controls.Add(this.btnSave);
        this.pnlTop.Controls.Add(this.btnExec);
        this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
        this.pnlTop.Location = new System.Drawing.Point(0, 0);
        this.pnlTop.Name = "pnlTop";
        this.pnlTop.Size = new System.Drawing.Size(578, 50);
        this.pnlTop.TabIndex = 0;
        //
        // label1
        //
        this.label1.Anchor =
                            ((System.Windows.Forms.AnchorStyles)(
                                (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.label1.AutoSize = true;
        this.label1.Font =
                            new System.Drawing.Font(
                                "Microsoft Sans Serif",
                                8.25F,
                                System.Drawing.FontStyle.Bold,
                                System.Drawing.GraphicsUnit.Point,
                                ((byte)(204)));
        this.label1.Location = new System.Drawing.Point(427, 2);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(99, 13);
        this.label1.TabIndex = 4;
        this.label1.Text = "Профиль отчёта";
        //
        // comboBox1
        //
        this.comboBox1.Anchor =
                            ((System.Windows.Forms.AnchorStyles)(
                                (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.comboBox1.FormattingEnabled = true;
        this.comboBox1.Location = new System.Drawing.Point(427, 18);
        this.comboBox1.Name = "comboBox1";
        this.comboBox1.Size = new System.Drawing.Size(150, 21);
        this.comboBox1.TabIndex = 3;
        //
        // pbar
        //
        this.pbar.Location = new System.Drawing.Point(111, 8);
        this.pbar.Name = "pbar";
        this.pbar.Size = new System.Drawing.Size(200, 22);
        this.pbar.TabIndex = 2;
        this.pbar.Visible = false;
        //
        // btnSave
        //
        this.btnSave.Anchor =
                            ((System.Windows.Forms.AnchorStyles)(
                                (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.btnSave.Image = Resources3.Image06();
        this.btnSave.Location = new System.Drawing.Point(316, 0);
        this.btnSave.Name = "btnSave";
        this.btnSave.Size = new System.Drawing.Size(105, 40);
        this.btnSave.TabIndex = 1;
        this.btnSave.Text = "Сохранить " + Environment.NewLine + "отчёт";
        this.btnSave.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
        this.btnSave.UseVisualStyleBackColor = true;
        this.btnSave.Click += new System.EventHandler(this.OnButtonClick);
        //
        // btnExec
        //
        this.btnExec.Font =
                            new System.Drawing.Font(
                                "Microsoft Sans Serif",
                                8.25F,
                                System.Drawing.FontStyle.Bold,
                                System.Drawing.GraphicsUnit.Point,
                                ((byte)(204)));
        this.btnExec.Image = Resources3.Image04();
        this.btnExec.Location = new System.Drawing.Point(0, 0);
        this.btnExec.Name = "btnExec";
        this.btnExec.Size = new System.Drawing.Size(105, 40);
        this.btnExec.TabIndex = 0;
        this.btnExec.Text = "Обновить";
        this.btnExec.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
        this.btnExec.UseVisualStyleBackColor = true;
        this.btnExec.Click += new System.EventHandler(this.OnButtonClick);
        //
        // pnlMain
        //
        this.pnlMain.AutoScroll = true;
        this.pnlMain.Controls.Add(this.dgvPrmList);
        this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
        this.pnlMain.Location = new System.Drawing.Point(0, 50);
        this.pnlMain.Name = "pnlMain";
        this.pnlMain.Size = new System.Drawing.Size(578, 385);
        this.pnlMain.TabIndex = 4;
        this.pnlMain.Scroll += new System.Windows.Forms.ScrollEventHandler(this.OnScroll);
        this.pnlMain.Resize += new System.EventHandler(this.OnButtonClick);
        //
        // dgvPrmList
        //
        this.dgvPrmList.AllowUserToAddRows = false;
        this.dgvPrmList.AllowUserToDeleteRows = false;
        this.dgvPrmList.AllowUserToResizeRows = false;
        this.dgvPrmList.BackgroundColor = System.Drawing.SystemColors.Control;
        this.dgvPrmList.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.dgvPrmList.SetCellComparer(null);
        dgvStyleHdr.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
        dgvStyleHdr.BackColor = System.Drawing.SystemColors.Control;
        dgvStyleHdr.Font =
                            new System.Drawing.Font(
                                "Tahoma",
                                8F,
                                System.Drawing.FontStyle.Bold,
                                System.Drawing.GraphicsUnit.Point,
                                ((byte)(204)));
        dgvStyleHdr.ForeColor = System.Drawing.SystemColors.WindowText;
        dgvStyleHdr.SelectionBackColor = System.Drawing.SystemColors.Highlight;
        dgvStyleHdr.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
        dgvStyleHdr.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        this.dgvPrmList.ColumnHeadersDefaultCellStyle = dgvStyleHdr;
        this.dgvPrmList.ColumnHeadersHeightSizeMode =
                            System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
        dgvStyleNoSel.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
        dgvStyleNoSel.BackColor = System.Drawing.SystemColors.Window;
        dgvStyleNoSel.Font =
                            new System.Drawing.Font(
                                "Tahoma",
                                8F,
                                System.Drawing.FontStyle.Regular,
                                System.Drawing.GraphicsUnit.Point,
                                ((byte)(204)));
        dgvStyleNoSel.ForeColor = System.Drawing.SystemColors.ControlText;
        dgvStyleNoSel.SelectionBackColor = System.Drawing.SystemColors.Window;
        dgvStyleNoSel.SelectionForeColor = System.Drawing.SystemColors.HotTrack;
        dgvStyleNoSel.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
        this.dgvPrmList.DefaultCellStyle = dgvStyleNoSel;
        this.dgvPrmList.Location = new System.Drawing.Point(0, 0);
        this.dgvPrmList.ColumnPadding = 100;
        this.dgvPrmList.Name = "dgvPrmList";
        this.dgvPrmList.ReadOnly = true;
        this.dgvPrmList.RowHeadersVisible = false;
        this.dgvPrmList.ScrollBars = System.Windows.Forms.ScrollBars.None;
        this.dgvPrmList.Size = new System.Drawing.Size(578, 385);
        this.dgvPrmList.TabIndex = 1;
        //
        // timer1
        //
        this.timer1.Tick += new System.EventHandler(this.OnButtonClick);
        //
        // ParameterGridForm
        //
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.pnlMain);
        this.Controls.Add(this.pnlTop);
        this.MinimumSize = new System.Drawing.Size(578, 0);
        this.Name = "Output_Gr1";
        this.Size = new System.Drawing.Size(578, 435);
        this.pnlTop.ResumeLayout(false);
        this.pnlTop.PerformLayout();
        this.pnlMain.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.dgvPrmList)).EndInit();
        this.ResumeLayout(false);
    }
}
