/*
 * Draws a thin horizontal bar with a centred knob whose look follows the mouse: hot on hover,
 * pressed while a button is down, normal after leaving. Each mouse and focus change stores the
 * state and repaints at once, and OnPaint lets a disabled or focused control override the stored
 * state before handing the rectangles to the nested renderer. The renderer decides once, when
 * created, whether visual styles can be used.
 */
using PlatformTools.ext;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

public sealed partial class ThumbBar : BaseControl
{
    private bool resizable;
    private SlideOrientation drawStyle;
    private ThumbRenderer renderer;
    private TrackBarThumbState thumb = TrackBarThumbState.Normal;

    public ThumbBar()
    {
        this.SetResizable(true);
        this.Cursor = Cursors.SizeNS;
        this.MinimumSize = new Size(0, 13);
        // Height is scaled from the screen's vertical DPI with 120 as the base and never falls
        // below 13; at 96 DPI 13*96/120 = 10.4 gives 10, raised to 13, and at 144 DPI it gives 15.
        using (Graphics g = Graphics.FromHwnd(global::System.IntPtr.Zero))
        {
            float dpiY = g.DpiY;
            base.Size = new Size(0, global::System.Math.Max(13, (int) (13f * dpiY / 120f)));
        }

        this.SetDrawStyle(SlideOrientation.Horizontal);
        // User painting with double buffering and redraw on resize, so OnPaint draws the whole bar
        // each time.
        base.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                      ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer,
            true);
        // The renderer is created last; OnPaint draws nothing while it is null.
        this.renderer = new ThumbRenderer(this);
    }

    public bool GetResizable()
    {
        return resizable;
    }

    public void SetResizable(bool value)
    {
        resizable = value;
    }

    public SlideOrientation GetDrawStyle()
    {
        return drawStyle;
    }

    public void SetDrawStyle(SlideOrientation value)
    {
        drawStyle = value;
    }

    protected override void OnMouseEnter(System.EventArgs e)
    {
        base.OnMouseEnter(e);
        this.thumb = TrackBarThumbState.Hot;
        this.Refresh();
    }

    protected override void OnMouseLeave(System.EventArgs e)
    {
        base.OnMouseLeave(e);
        this.thumb = TrackBarThumbState.Normal;
        this.Refresh();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        this.thumb = TrackBarThumbState.Pressed;
        this.Refresh();
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        this.thumb = TrackBarThumbState.Hot;
        this.Refresh();
    }

    protected override void OnGotFocus(System.EventArgs e)
    {
        base.OnGotFocus(e);
        this.Refresh();
    }

    protected override void OnLostFocus(System.EventArgs e)
    {
        base.OnLostFocus(e);
        this.Refresh();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        if (renderer != null)
        {
            Size size = base.Size;
            Graphics g = e.Graphics;
            Rectangle fullRectangle = new Rectangle(Point.Empty, size);
            // The knob is at least 20 pixels wide and otherwise three times the height, centred
            // horizontally; a 200x13 bar gets a 39 pixel knob starting at x 80.
            int knobWidth = global::System.Math.Max(20, 3 * size.Height);
            Rectangle knobRectangle = new Rectangle((size.Width - knobWidth) / 2, 0, knobWidth, size.Height);
            TrackBarThumbState state = this.thumb;
            // Disabled takes precedence over focus, and focus shows the knob as pressed whatever
            // the mouse state.
            if (!base.Enabled)
            {
                state = TrackBarThumbState.Disabled;
            }
            else if (this.Focused)
            {
                state = TrackBarThumbState.Pressed;
            }

            renderer.DrawKnob(g, fullRectangle, knobRectangle, state);
        }
    }

    /// <summary>
    /// The renderer is disposed and cleared only on explicit disposal; afterwards OnPaint skips
    /// drawing.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing)
        {
            if (renderer != null)
            {
                renderer.Dispose();
            }

            renderer = null;
        }
    }

    private sealed partial class ThumbRenderer
    {
        private VisualStyleRenderer disabledThumbRenderer;
        private SolidBrush disabledThumbTextureBrush = new SolidBrush(Color.FromArgb(231, 234, 234));
        private VisualStyleRenderer hotThumbRenderer;
        private VisualStyleRenderer normalThumbRenderer;
        private SolidBrush normalThumbTextureBrush = new SolidBrush(Color.FromArgb(230, 230, 228));
        private ThumbBar owner;
        private bool useVisualStyle;

        public ThumbRenderer(ThumbBar owner)
        {
            // Visual styles are used only when the application renders with them, the platform
            // supports them and the user has them enabled; otherwise the three VisualStyleRenderer
            // fields stay null.
            this.useVisualStyle = global::System.Windows.Forms.Application.RenderWithVisualStyles &&
                                  VisualStyleRenderer.IsSupported &&
                                  VisualStyleInformation.IsEnabledByUser;
            this.Attach(owner);
            if (this.useVisualStyle)
            {
                this.hotThumbRenderer = new VisualStyleRenderer(VisualStyleElement.TrackBar.Track.Normal);
                this.normalThumbRenderer = new VisualStyleRenderer(VisualStyleElement.Rebar.Gripper.Normal);
                this.disabledThumbRenderer = new VisualStyleRenderer(VisualStyleElement.TrackBar.Thumb.Normal);
            }
        }
    }
}
