using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

public sealed partial class ThumbBar
{
    private sealed partial class ThumbRenderer
    {
        private void Attach(ThumbBar bar)
        {
            owner = bar;
        }

        /// <summary>
        /// Draws the knob in the state given, with the visual style when it is in use.
        /// </summary>
        public void DrawKnob(Graphics g, Rectangle full, Rectangle knob, TrackBarThumbState state)
        {
            if (useVisualStyle)
                TrackBarRenderer.DrawHorizontalThumb(g, knob, state);
            else
                g.FillRectangle(state == TrackBarThumbState.Disabled ? disabledThumbTextureBrush : normalThumbTextureBrush, knob);
        }

        public void Dispose()
        {
            normalThumbTextureBrush.Dispose();
            disabledThumbTextureBrush.Dispose();
        }
    }
}
