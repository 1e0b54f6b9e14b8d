/*
 * Draws a scrolling bar chart of two-value samples and offers a modal filter dialog that hands its
 * choices back through out values. WaveformGraph keeps samples in a ring buffer. Each change (new
 * sample, capacity, color, resize) re-renders the whole chart into a back-buffer bitmap, and
 * OnPaint only copies that bitmap to the screen. Each column shows one sample, newest at the right
 * edge, scaled against the largest value in view. DateFilterDialog is created, shown and disposed
 * inside ShowDateFilter, which reads its controls only after the user confirms.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using BDConfigTepl.Assessment;
using BDConfigTepl;
using BDConfigTepl.Dictionary;
using ReaderTepl;
using Utils;
using ReportGenetrator.Patterns;
using OpenStreetMap;
using System.Drawing.Drawing2D;
using ReaderDataProvider;
using ConfigRep.Forms;
using Aladdin.HASP.Envelope;
using System.Runtime.CompilerServices;
using BELRINIA.Office;

/// <summary>
/// Область просмотра динамики потока
/// </summary>
public sealed class WaveformGraph : PlatformTools.ext.BaseControl
{
    /// <summary>
    /// Ring buffer of samples; each Point carries two values in X and Y, not screen coordinates.
    /// </summary>
    private Point[] m_points;
    /// <summary>
    /// Ring-buffer cursor: X is the index of the newest sample, and Y is the number of filled
    /// slots, which grows up to the buffer length.
    /// </summary>
    Point loc;
    Bitmap _back_buffer;
    /// <summary>
    /// Pen 0 draws the part both values share, pen 1 the excess when X is larger, and pen 2 the
    /// excess when Y is larger.
    /// </summary>
    Pen[] pens;
    SolidBrush back_brush;
    private IContainer components;

    public WaveformGraph()
    {
        loc = new Point(0, 0);
        this.back_brush = new SolidBrush(Color.Black);
        this.pens = new Pen[] { new Pen(Color.Yellow), new Pen(Color.Lime), new Pen(Color.Red) };
        this.InitializeComponent();
        if (!this.InDesignMode)
        {
            this.DoubleBuffered = true;
        }
    }
    /// <summary>
    /// Allocates the default 1000-slot buffer on first access; AddSample and GetCapacity reach it
    /// before m_points is indexed, so the buffer exists whenever loc.Y is above zero.
    /// </summary>
    private Point[] Points
    {
        get
        {
            if (this.m_points == null)
            {
                this.m_points = new Point[1000];
            }
            return this.m_points;
        }
    }
    public int GetCapacity()
    {
        return this.Points.Length;
    }

    /// <summary>
    /// Keeps slots from index 0 up to the smaller of the old count and the new size, and rejects
    /// sizes of 1 or less. GetCapacity creates the default buffer first, so Array.Copy has a
    /// source. Example: shrinking 1000 to 500 with 800 samples and the newest at 700 copies slots
    /// 0–499, moves the cursor to 499 and sets the count to 500.
    /// </summary>
    public void SetCapacity(int value)
    {
        if (value == this.GetCapacity())
        {
            return;
        }
        if (value <= 1)
        {
            throw new ArgumentOutOfRangeException("значение");
        }
        Point[] array = this.m_points;
        this.m_points = new Point[value];
        Array.Copy(array, this.m_points, Math.Min(this.loc.Y, value));
        if (this.loc.X >= value)
        {
            this.loc.X = value - 1;
        }
        if (this.loc.Y > value)
        {
            this.loc.Y = value;
        }
        this.InvalidateImage(true);
    }
    public Color GetFillColor()
    {
        return this.back_brush.Color;
    }
    public void SetFillColor(Color value)
    {
        if (value == this.GetFillColor())
        {
            return;
        }
        this.back_brush = new SolidBrush(value);
        this.InvalidateImage(true);
    }
    public Color GetFirstPenColor()
    {
        return this.pens[0].Color;
    }
    public void SetFirstPenColor(Color value)
    {
        if (value == this.GetFirstPenColor())
        {
            return;
        }
        this.pens[0] = new Pen(value);
        this.InvalidateImage(true);
    }
    public Color GetSecondPenColor()
    {
        return this.pens[1].Color;
    }
    public void SetSecondPenColor(Color value)
    {
        if (value == this.GetSecondPenColor())
        {
            return;
        }
        this.pens[1] = new Pen(value);
        this.InvalidateImage(true);
    }
    public Color GetThirdPenColor()
    {
        return this.pens[2].Color;
    }
    public void SetThirdPenColor(Color value)
    {
        if (value == this.GetThirdPenColor())
        {
            return;
        }
        this.pens[2] = new Pen(value);
        this.InvalidateImage(true);
    }
    /// <summary>
    /// Visits the same samples the chart shows: it walks back from the newest over at most Width
    /// samples, adding the count when the index goes negative, and takes the larger of X and Y.
    /// Example: count 5, newest at 1, width 3 visits slots 1, 0, 4. With no samples it returns 0.
    /// </summary>
    public int GetMaxValue()
    {
        int index = 0;
        int value = 0;
        int max = 0;
        int width = Math.Min(this.loc.Y, base.Width);
        for (int i = 0; i < width; i++)
        {
            index = this.loc.X - i;
            if (index < 0)
            {
                index += this.loc.Y;
            }
            value = Math.Max(this.m_points[index].X, this.m_points[index].Y);
            if (value > max)
            {
                max = value;
            }
        }
        return max;
    }
    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        this.InvalidateImage(true);
    }
    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        // The first paint can come before any render; passing false keeps this render from
        // requesting another paint from inside OnPaint.
        if (this._back_buffer == null)
        {
            this.InvalidateImage(false);
        }
        e.Graphics.DrawImage(this._back_buffer, 0, 0);
    }
    /// <summary>
    /// Draws one vertical bar up from the bottom edge. Column 0 lands on the rightmost pixel, and
    /// the height is scaled with integer math, so a value equal to range reaches the top. Example:
    /// height 54, range 100, y 50 gives a top at 54 - 2700/100 = 27.
    /// </summary>
    void PaintPoint(Graphics gr, int pen, int x, int y, int range)
    {
        int height = base.Height;
        x = base.Width - x - 1;
        gr.DrawLine(this.pens[pen], new Point(x, height), new Point(x, height - y * height / range));
    }
    /// <summary>
    /// Re-renders the whole chart into the back buffer and, when asked, invalidates the control. A
    /// zero-size control is skipped, which leaves any old bitmap in place.
    /// </summary>
    private void InvalidateImage(bool invalidate)
    {
        if (base.Width <= 0 || base.Height <= 0)
        {
            return;
        }
        if (this._back_buffer == null || this._back_buffer.Width != base.Width || this._back_buffer.Height != base.Height)
        {
            this._back_buffer?.Dispose();
            this._back_buffer = new Bitmap(base.Width, base.Height);
        }
        using (Graphics graphics = Graphics.FromImage(this._back_buffer))
        {
            graphics.FillRectangle(this.back_brush, graphics.ClipBounds);
            int availableRange = this.GetMaxValue();
            // With no positive value there is nothing to scale against, so only the background
            // fill remains and no repaint is requested.
            if (availableRange <= 0)
            {
                return;
            }
            int width = Math.Min(this.loc.Y, base.Width);
            for (int i = 0; i < width; i++)
            {
                int index = this.loc.X - i;
                if (index < 0)
                {
                    index += this.loc.Y;
                }
                Point point = this.Points[index];
                // The taller value is drawn in its own pen, and pen 0 then paints the shared lower
                // part over it, so only the difference keeps the other color. Example: (30, 50) at
                // range 100 and height 54 draws pen 2 up to 27, then pen 0 up to 38. Equal values
                // draw only pen 0.
                if (point.X < point.Y)
                {
                    this.PaintPoint(graphics, 2, i, point.Y, availableRange);
                }
                else if (point.X > point.Y)
                {
                    this.PaintPoint(graphics, 1, i, point.X, availableRange);
                }
                this.PaintPoint(graphics, 0, i, Math.Min(point.X, point.Y), availableRange);
            }
        }
        if (invalidate)
        {
            base.Invalidate();
        }
    }
    /// <summary>
    /// The count grows until the buffer is full. The cursor then wraps to 0 once it reaches the
    /// count, so the oldest slot is overwritten. Example: on an empty graph the first sample goes
    /// to slot 0 and the second to slot 1; once all 1000 slots are full, the sample after slot 999
    /// goes to slot 0.
    /// </summary>
    public void AddSample(Point p)
    {
        if (this.loc.Y < this.Points.Length)
        {
            this.loc.Y++;
        }
        this.loc.X++;
        if (this.loc.X >= this.loc.Y)
        {
            this.loc.X = 0;
        }
        this.m_points[this.loc.X] = p;
        this.InvalidateImage(true);
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        if (disposing)
        {
            this._back_buffer?.Dispose();
        }
        base.Dispose(disposing);
    }
    private void InitializeComponent()
    {
        base.SuspendLayout();
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.Name = "FlowDynamicDistribution";
        base.Size = new Size(61, 54);
        base.ResumeLayout(false);
    }
}
/// <summary>
/// The constructor is private, so instances come only from ShowDateFilter.
/// </summary>
internal sealed class DateFilterDialog : Form
{
    private IContainer components;
    private RadioButton rb_AllTime;
    private RadioButton rb_LastDate;
    private DateTimePicker dt_from;
    private Label label1;
    private Label label2;
    private DateTimePicker dt_to;
    private CheckBox chb_displayOnlyMaster;
    private CheckBox cb_tube10;
    private CheckBox cb_tube20;
    private CheckBox cb_tube21;
    private CheckBox cb_tube11;
    private Button bt_OK;
    private Button btn_cancel;
    private CheckBox chb_average_last_2h;
    private CheckBox chb_avg_custom;
    private CheckBox chb_drv_from_press;
    private CheckBox chb_drv_from_temperature;
    private Panel flow1, flow2;
	private ControlFilterHost taskBrowserControl1;
	private Panel panel3;

    /// <summary>
    /// Places both option panels in the section host and defaults the range to the seven days
    /// ending at the current hour, with minutes and seconds cut off. The handler is called once so
    /// the enabled states match the initially checked all-time option.
    /// </summary>
    DateFilterDialog()
    {
        this.InitializeComponent();

		taskBrowserControl1.AddSection(flow1, "", "", 0d, true, null, null, null, null, null, null, null);
        taskBrowserControl1.AddSection(flow2, "", "", 0d, null, null, null, null, null, null, null, null);

        DateTime now = DateTime.Now;
        now = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
        dt_from.Value = now.Subtract(new TimeSpan(7, 0, 0, 0));
        dt_to.Value = now;

        rb_LastDate_CheckedChanged(null, EventArgs.Empty);
    }
    /// <summary>
    /// The date pickers work only for a chosen range, and the temperature option only for the full
    /// history, so the two are never enabled together.
    /// </summary>
    void rb_LastDate_CheckedChanged(object sender, EventArgs e)
    {
        this.dt_from.Enabled = this.rb_LastDate.Checked;
        this.dt_to.Enabled = this.rb_LastDate.Checked;
        chb_drv_from_temperature.Enabled = !this.rb_LastDate.Checked;
    }
    /// <summary>
    /// Every out value is set to false or null first, so a cancelled dialog returns false with
    /// those defaults. A null displayOnlyMaster disables that checkbox, which then reports false.
    /// The dates are filled only when the range option is chosen. The form is disposed in finally,
    /// after its values are read.
    /// </summary>
    static public bool ShowDateFilter(bool? displayOnlyMaster, out DateTime? from_datetime, out DateTime? to_datetime, out bool bool_displayOnlyMaster, out bool bool_tube10, out bool bool_tube20, out bool bool_tube21, out bool bool_tube11, out bool bool_avg_only_2h, out bool avg_custom, out bool drv_from_temperature, out bool drv_from_press)
    {
        from_datetime = null;
        to_datetime = null;
        bool_tube10 = false;
        bool_tube20 = false;
        bool_tube21 = false;
        bool_tube11 = false;
        bool_displayOnlyMaster = false;
        bool_avg_only_2h = false;
        avg_custom = false;
        drv_from_press = false;
        drv_from_temperature = false;
        DateFilterDialog dialog = new DateFilterDialog();
        try
        {
            if (!displayOnlyMaster.HasValue)
            {
                dialog.chb_displayOnlyMaster.Enabled = false;
            }
            else
            {
                dialog.chb_displayOnlyMaster.Checked = displayOnlyMaster.Value;
            }
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            if (dialog.rb_LastDate.Checked)
            {
                from_datetime = new DateTime?(dialog.dt_from.Value);
                to_datetime = new DateTime?(dialog.dt_to.Value);
            }
            bool_displayOnlyMaster = dialog.chb_displayOnlyMaster.Checked;
            bool_tube10 = dialog.cb_tube10.Checked;
            bool_tube20 = dialog.cb_tube20.Checked;
            bool_tube21 = dialog.cb_tube21.Checked;
            bool_tube11 = dialog.cb_tube11.Checked;
            bool_avg_only_2h = dialog.chb_average_last_2h.Checked;
            avg_custom = dialog.chb_avg_custom.Checked;
            drv_from_press = dialog.chb_drv_from_press.Checked;
            drv_from_temperature = dialog.chb_drv_from_temperature.Checked;
        }
        finally
        {
            dialog.Dispose();
        }
        return true;
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }
    private void InitializeComponent()
    {
		this.rb_AllTime = new System.Windows.Forms.RadioButton();
		this.rb_LastDate = new System.Windows.Forms.RadioButton();
		this.dt_from = new System.Windows.Forms.DateTimePicker();
		this.label1 = new System.Windows.Forms.Label();
		this.label2 = new System.Windows.Forms.Label();
		this.dt_to = new System.Windows.Forms.DateTimePicker();
		this.chb_drv_from_temperature = new System.Windows.Forms.CheckBox();
		this.chb_drv_from_press = new System.Windows.Forms.CheckBox();
		this.chb_avg_custom = new System.Windows.Forms.CheckBox();
		this.chb_average_last_2h = new System.Windows.Forms.CheckBox();
		this.cb_tube11 = new System.Windows.Forms.CheckBox();
		this.cb_tube21 = new System.Windows.Forms.CheckBox();
		this.cb_tube20 = new System.Windows.Forms.CheckBox();
		this.cb_tube10 = new System.Windows.Forms.CheckBox();
		this.chb_displayOnlyMaster = new System.Windows.Forms.CheckBox();
		this.bt_OK = new System.Windows.Forms.Button();
		this.btn_cancel = new System.Windows.Forms.Button();
		this.flow1 = new System.Windows.Forms.Panel();
		this.flow2 = new System.Windows.Forms.Panel();
		this.panel3 = new System.Windows.Forms.Panel();
		this.taskBrowserControl1 = new ControlFilterHost();
		this.flow1.SuspendLayout();
		this.flow2.SuspendLayout();
		this.panel3.SuspendLayout();
		this.SuspendLayout();
		// 
		// rb_AllTime
		// 
		this.rb_AllTime.AutoSize = true;
		this.rb_AllTime.Checked = true;
		this.rb_AllTime.Location = new System.Drawing.Point(3, 3);
		this.rb_AllTime.Name = "rb_AllTime";
		this.rb_AllTime.Size = new System.Drawing.Size(162, 17);
		this.rb_AllTime.TabIndex = 0;
		this.rb_AllTime.TabStop = true;
		this.rb_AllTime.Text = "Отображать всю историю";
		this.rb_AllTime.UseVisualStyleBackColor = true;
		// 
		// rb_LastDate
		// 
		this.rb_LastDate.AutoSize = true;
		this.rb_LastDate.Location = new System.Drawing.Point(3, 46);
		this.rb_LastDate.Name = "rb_LastDate";
		this.rb_LastDate.Size = new System.Drawing.Size(205, 17);
		this.rb_LastDate.TabIndex = 1;
		this.rb_LastDate.Text = "Отображать последние сутки за";
		this.rb_LastDate.UseVisualStyleBackColor = true;
		this.rb_LastDate.CheckedChanged += new System.EventHandler(this.rb_LastDate_CheckedChanged);
		// 
		// dt_from
		// 
		this.dt_from.CustomFormat = "dd.MM.yyyy HH:00:00";
		this.dt_from.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
		this.dt_from.Location = new System.Drawing.Point(44, 69);
		this.dt_from.Name = "dt_from";
		this.dt_from.Size = new System.Drawing.Size(130, 20);
		this.dt_from.TabIndex = 2;
		// 
		// label1
		// 
		this.label1.AutoSize = true;
		this.label1.Location = new System.Drawing.Point(24, 72);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(17, 13);
		this.label1.TabIndex = 3;
		this.label1.Text = "до";
		// 
		// label2
		// 
		this.label2.AutoSize = true;
		this.label2.Location = new System.Drawing.Point(180, 72);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(24, 13);
		this.label2.TabIndex = 5;
		this.label2.Text = "или";
		// 
		// dt_to
		// 
		this.dt_to.CustomFormat = "dd.MM.yyyy HH:00:00";
		this.dt_to.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
		this.dt_to.Location = new System.Drawing.Point(208, 69);
		this.dt_to.Name = "dt_to";
		this.dt_to.Size = new System.Drawing.Size(130, 20);
		this.dt_to.TabIndex = 4;
		// 
		// chb_drv_from_temperature
		// 
		this.chb_drv_from_temperature.AutoSize = true;
		this.chb_drv_from_temperature.Location = new System.Drawing.Point(24, 26);
		this.chb_drv_from_temperature.Name = "chb_drv_from_temperature";
		this.chb_drv_from_temperature.Size = new System.Drawing.Size(317, 17);
		this.chb_drv_from_temperature.TabIndex = 6;
		this.chb_drv_from_temperature.Text = "Рассчитать ДРВ поступающего потока с финишной температуры";
		this.chb_drv_from_temperature.UseVisualStyleBackColor = true;
		// 
		// chb_drv_from_press
		// 
		this.chb_drv_from_press.AutoSize = true;
		this.chb_drv_from_press.Location = new System.Drawing.Point(114, 49);
		this.chb_drv_from_press.Name = "chb_drv_from_press";
		this.chb_drv_from_press.Size = new System.Drawing.Size(112, 17);
		this.chb_drv_from_press.TabIndex = 6;
		this.chb_drv_from_press.Text = "Рассчитать поступающий поток с ДРВ";
		this.chb_drv_from_press.UseVisualStyleBackColor = true;
		// 
		// chb_avg_custom
		// 
		this.chb_avg_custom.AutoSize = true;
		this.chb_avg_custom.Checked = true;
		this.chb_avg_custom.CheckState = System.Windows.Forms.CheckState.Checked;
		this.chb_avg_custom.Location = new System.Drawing.Point(218, 26);
		this.chb_avg_custom.Name = "chb_avg_custom";
		this.chb_avg_custom.Size = new System.Drawing.Size(107, 17);
		this.chb_avg_custom.TabIndex = 5;
		this.chb_avg_custom.Text = "Усреднение за сутки";
		this.chb_avg_custom.UseVisualStyleBackColor = true;
		// 
		// chb_average_last_2h
		// 
		this.chb_average_last_2h.AutoSize = true;
		this.chb_average_last_2h.Checked = true;
		this.chb_average_last_2h.CheckState = System.Windows.Forms.CheckState.Checked;
		this.chb_average_last_2h.Location = new System.Drawing.Point(218, 3);
		this.chb_average_last_2h.Name = "chb_average_last_2h";
		this.chb_average_last_2h.Size = new System.Drawing.Size(105, 17);
		this.chb_average_last_2h.TabIndex = 4;
		this.chb_average_last_2h.Text = "Усреднение за 2ч";
		this.chb_average_last_2h.UseVisualStyleBackColor = true;
		// 
		// cb_tube11
		// 
		this.cb_tube11.AutoSize = true;
		this.cb_tube11.Checked = true;
		this.cb_tube11.CheckState = System.Windows.Forms.CheckState.Checked;
		this.cb_tube11.Location = new System.Drawing.Point(114, 26);
		this.cb_tube11.Name = "cb_tube11";
		this.cb_tube11.Size = new System.Drawing.Size(76, 17);
		this.cb_tube11.TabIndex = 3;
		this.cb_tube11.Text = "Фаза X.1";
		this.cb_tube11.UseVisualStyleBackColor = true;
		// 
		// cb_tube21
		// 
		this.cb_tube21.AutoSize = true;
		this.cb_tube21.Checked = true;
		this.cb_tube21.CheckState = System.Windows.Forms.CheckState.Checked;
		this.cb_tube21.Location = new System.Drawing.Point(116, 3);
		this.cb_tube21.Name = "cb_tube21";
		this.cb_tube21.Size = new System.Drawing.Size(72, 17);
		this.cb_tube21.TabIndex = 2;
		this.cb_tube21.Text = "Фаза 2.1";
		this.cb_tube21.UseVisualStyleBackColor = true;
		// 
		// cb_tube20
		// 
		this.cb_tube20.AutoSize = true;
		this.cb_tube20.Checked = true;
		this.cb_tube20.CheckState = System.Windows.Forms.CheckState.Checked;
		this.cb_tube20.Location = new System.Drawing.Point(3, 26);
		this.cb_tube20.Name = "cb_tube20";
		this.cb_tube20.Size = new System.Drawing.Size(70, 17);
		this.cb_tube20.TabIndex = 1;
		this.cb_tube20.Text = "Подающий 2";
		this.cb_tube20.UseVisualStyleBackColor = true;
		// 
		// cb_tube10
		// 
		this.cb_tube10.AutoSize = true;
		this.cb_tube10.Checked = true;
		this.cb_tube10.CheckState = System.Windows.Forms.CheckState.Checked;
		this.cb_tube10.Location = new System.Drawing.Point(3, 3);
		this.cb_tube10.Name = "cb_tube10";
		this.cb_tube10.Size = new System.Drawing.Size(92, 17);
		this.cb_tube10.TabIndex = 0;
		this.cb_tube10.Text = "Подающий 1.1";
		this.cb_tube10.UseVisualStyleBackColor = true;
		// 
		// chb_displayOnlyMaster
		// 
		this.chb_displayOnlyMaster.AutoSize = true;
		this.chb_displayOnlyMaster.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
		this.chb_displayOnlyMaster.Location = new System.Drawing.Point(9, 7);
		this.chb_displayOnlyMaster.Name = "chb_displayOnlyMaster";
		this.chb_displayOnlyMaster.Size = new System.Drawing.Size(233, 17);
		this.chb_displayOnlyMaster.TabIndex = 10;
		this.chb_displayOnlyMaster.Text = "Отображать только поток от родительского узла";
		this.chb_displayOnlyMaster.UseVisualStyleBackColor = true;
		// 
		// bt_OK
		// 
		this.bt_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
		this.bt_OK.Location = new System.Drawing.Point(7, 271);
		this.bt_OK.Name = "bt_OK";
		this.bt_OK.Size = new System.Drawing.Size(75, 23);
		this.bt_OK.TabIndex = 8;
		this.bt_OK.Text = "OK";
		this.bt_OK.UseVisualStyleBackColor = true;
		// 
		// btn_cancel
		// 
		this.btn_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btn_cancel.Location = new System.Drawing.Point(88, 271);
		this.btn_cancel.Name = "btn_cancel";
		this.btn_cancel.Size = new System.Drawing.Size(75, 23);
		this.btn_cancel.TabIndex = 9;
		this.btn_cancel.Text = "Отмена";
		this.btn_cancel.UseVisualStyleBackColor = true;
		// 
		// flow1
		// 
		this.flow1.Controls.Add(this.chb_drv_from_temperature);
		this.flow1.Controls.Add(this.rb_AllTime);
		this.flow1.Controls.Add(this.label1);
		this.flow1.Controls.Add(this.label2);
		this.flow1.Controls.Add(this.dt_from);
		this.flow1.Controls.Add(this.rb_LastDate);
		this.flow1.Controls.Add(this.dt_to);
		this.flow1.Location = new System.Drawing.Point(9, 28);
		this.flow1.Name = "flow1";
		this.flow1.Size = new System.Drawing.Size(345, 96);
		this.flow1.TabIndex = 12;
		// 
		// flow2
		// 
		this.flow2.Controls.Add(this.chb_avg_custom);
		this.flow2.Controls.Add(this.cb_tube10);
		this.flow2.Controls.Add(this.chb_average_last_2h);
		this.flow2.Controls.Add(this.cb_tube20);
		this.flow2.Controls.Add(this.cb_tube11);
		this.flow2.Controls.Add(this.cb_tube21);
		this.flow2.Controls.Add(this.chb_drv_from_press);
		this.flow2.Location = new System.Drawing.Point(9, 128);
		this.flow2.Name = "flow2";
		this.flow2.Size = new System.Drawing.Size(350, 75);
		this.flow2.TabIndex = 13;
		// 
		// panel3
		// 
		this.panel3.Controls.Add(this.taskBrowserControl1);
		this.panel3.Location = new System.Drawing.Point(0, 28);
		this.panel3.Name = "panel3";
		this.panel3.Size = new System.Drawing.Size(362, 248);
		this.panel3.TabIndex = 14;
		// 
		// taskBrowserControl1
		// 
		this.taskBrowserControl1.SetAutoArrange(true);
		this.taskBrowserControl1.SetAllowZoom(true);
		this.taskBrowserControl1.SetZoomInKeys(CanvasFlags.Alt | CanvasFlags.Shift | CanvasFlags.Back);
		this.taskBrowserControl1.SetZoomInStep(300);
		this.taskBrowserControl1.SetZoomOutKeys(CanvasFlags.Alt | CanvasFlags.Control | CanvasFlags.MButton);
		this.taskBrowserControl1.SetZoomOutStep(300);
		this.taskBrowserControl1.SetAllowScroll(true);
		this.taskBrowserControl1.AutoScroll = true;
		this.taskBrowserControl1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.taskBrowserControl1.BackColor = System.Drawing.Color.FromArgb(238, 241, 242);
		this.taskBrowserControl1.SetTheme(null);
		this.taskBrowserControl1.SetContentPadding(new System.Windows.Forms.Padding(0));
		this.taskBrowserControl1.SetHeaderColor(null);
		this.taskBrowserControl1.SetHeaderPadding(null);
		this.taskBrowserControl1.SetItemPadding(new System.Windows.Forms.Padding(5));
		this.taskBrowserControl1.SetItemColor(null);
		this.taskBrowserControl1.SetShowHeaders(true);
		this.taskBrowserControl1.SetShowBorders(true);
		this.taskBrowserControl1.Dock = System.Windows.Forms.DockStyle.Fill;
		this.taskBrowserControl1.SetTitle(null);
		this.taskBrowserControl1.SetSplitterEnabled(true);
		this.taskBrowserControl1.SetTopPanelVisible(false);
		this.taskBrowserControl1.SetBottomPanelVisible(false);
		this.taskBrowserControl1.SetLeftPanelVisible(false);
		this.taskBrowserControl1.SetRightPanelVisible(true);
		this.taskBrowserControl1.SetSplitterCursor(System.Windows.Forms.Cursors.SizeNS);
		this.taskBrowserControl1.SetSplitterVisible(true);
		this.taskBrowserControl1.SetSplitterWidth(6);
		this.taskBrowserControl1.SetAllowResize(true);
		this.taskBrowserControl1.SetScrollMargin(new System.Windows.Forms.Padding(0));
		this.taskBrowserControl1.Location = new System.Drawing.Point(0, 0);
		this.taskBrowserControl1.Name = "taskBrowserControl1";
		this.taskBrowserControl1.SetShowToolTips(false);
		this.taskBrowserControl1.SetAllowCollapse(false);
		this.taskBrowserControl1.SetLayout(null);
		this.taskBrowserControl1.SetMinScale(0.5);
		this.taskBrowserControl1.SetGridStep(10);
		this.taskBrowserControl1.SetMaxWidth(800);
		this.taskBrowserControl1.SetMaxHeight(800);
		this.taskBrowserControl1.SetRowHeight(24);
		this.taskBrowserControl1.SetScale(1d);
		this.taskBrowserControl1.SetReadOnly(false);
		this.taskBrowserControl1.SetAutoSizeItems(true);
		this.taskBrowserControl1.SetSnapToGrid(true);
		this.taskBrowserControl1.SetItemMargin(null);
		this.taskBrowserControl1.SetSplitterDistance(50);
		this.taskBrowserControl1.SetShowGroups(true);
		this.taskBrowserControl1.SetShowItems(true);
		this.taskBrowserControl1.SetShowLabels(true);
		this.taskBrowserControl1.SetShowValues(true);
		this.taskBrowserControl1.SetShowGrid(false);
		this.taskBrowserControl1.SetSmoothScroll(true);
		this.taskBrowserControl1.SetAnimate(false);
		this.taskBrowserControl1.SetDoubleBuffering(true);
		this.taskBrowserControl1.SetWrapItems(false);
		this.taskBrowserControl1.Size = new System.Drawing.Size(362, 248);
		this.taskBrowserControl1.TabIndex = 11;
		this.taskBrowserControl1.SetFilterText(null);
		// 
		// DatimeRangeDialog
		// 
		this.AcceptButton = this.bt_OK;
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.CancelButton = this.btn_cancel;
		this.ClientSize = new System.Drawing.Size(368, 306);
		this.Controls.Add(this.btn_cancel);
		this.Controls.Add(this.bt_OK);
		this.Controls.Add(this.flow2);
		this.Controls.Add(this.flow1);
		this.Controls.Add(this.chb_displayOnlyMaster);
		this.Controls.Add(this.panel3);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
		this.Name = "DatimeRangeDialog";
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.Text = "DatimeRangeDialog";
		this.flow1.ResumeLayout(false);
		this.flow1.PerformLayout();
		this.flow2.ResumeLayout(false);
		this.flow2.PerformLayout();
		this.panel3.ResumeLayout(false);
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}
