// Stand-in: the part of the OpenStreetMap map viewer the program uses. No tile server is reached:
// the tiles are blank, drawn as a plain background with the tile grid; the labels are pins.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OpenStreetMap
{
    /// <summary>
    /// Карта из тайлов OpenStreetMap с подписанными точками.
    /// </summary>
    public class OpenStreetMapViewer : Control
    {
        private const int TileSize = 256;
        private const int MaxZoom = 18;
        private const int PinRadius = 5;

        /// <summary>
        /// A point on the map: Coords.X is the longitude, Coords.Y the latitude.
        /// </summary>
        public class Label
        {
            public PointF Coords;
            public string Title;
            public string ToolTip;
        }

        public class TileManagerInfo
        {
            public int MinZoom;

            /// <summary>
            /// The largest zoom, not below MinZoom, at which the box of the two corners (longitude,
            /// latitude) fits a view of this size.
            /// </summary>
            public int GetOptimalZoomLevel(Size size, PointF topLeft, PointF bottomRight)
            {
                for (int zoom = MaxZoom; zoom > MinZoom; zoom--)
                {
                    PointF first = Project(topLeft, zoom), second = Project(bottomRight, zoom);
                    if (Math.Abs(second.X - first.X) <= size.Width && Math.Abs(second.Y - first.Y) <= size.Height)
                        return zoom;
                }
                return MinZoom;
            }
        }

        private readonly ToolTip toolTip = new ToolTip();
        private PointF centerCoord;
        private int zoom;
        private Label[] labels;

        public OpenStreetMapViewer()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public readonly TileManagerInfo TileManager = new TileManagerInfo();

        /// <summary>
        /// The longitude (X) and latitude (Y) in the middle of the view.
        /// </summary>
        public PointF CenterCoord
        {
            get => centerCoord;
            set
            {
                centerCoord = value;
                Invalidate();
            }
        }

        public int Zoom
        {
            get => zoom;
            set
            {
                zoom = value;
                Invalidate();
            }
        }

        public Label[] Labels
        {
            get => labels;
            set
            {
                labels = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Takes the default tiles: here the blank ones.
        /// </summary>
        public void SetDefaultDataProvider()
        {
            Invalidate();
        }

        /// <summary>
        /// The Web Mercator pixel of a longitude (X) and latitude (Y) on the whole world's map at
        /// the zoom.
        /// </summary>
        private static PointF Project(PointF coords, int zoom)
        {
            double scale = TileSize * Math.Pow(2, zoom);
            double latitude = Math.Max(-85.05112878, Math.Min(85.05112878, coords.Y)) * Math.PI / 180;
            double x = (coords.X + 180) / 360 * scale;
            double y = (1 - Math.Log(Math.Tan(latitude) + 1 / Math.Cos(latitude)) / Math.PI) / 2 * scale;
            return new PointF((float)x, (float)y);
        }

        /// <summary>
        /// Where a longitude (X) and latitude (Y) is in the view.
        /// </summary>
        private PointF ToView(PointF coords)
        {
            PointF point = Project(coords, zoom), center = Project(centerCoord, zoom);
            return new PointF(point.X - center.X + Width / 2f, point.Y - center.Y + Height / 2f);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Color.FromArgb(242, 239, 233));
            PointF origin = ToView(new PointF(-180, 85.05112878f));
            using (var grid = new Pen(Color.FromArgb(220, 216, 208)))
            {
                for (float x = origin.X % TileSize; x < Width; x += TileSize)
                    e.Graphics.DrawLine(grid, x, 0, x, Height);
                for (float y = origin.Y % TileSize; y < Height; y += TileSize)
                    e.Graphics.DrawLine(grid, 0, y, Width, y);
            }
            if (labels == null)
                return;
            foreach (Label label in labels)
            {
                PointF pin = ToView(label.Coords);
                e.Graphics.DrawLine(Pens.DarkRed, pin.X, pin.Y, pin.X, pin.Y - 2 * PinRadius);
                e.Graphics.FillEllipse(Brushes.Red, pin.X - PinRadius, pin.Y - 3 * PinRadius, 2 * PinRadius, 2 * PinRadius);
                e.Graphics.DrawEllipse(Pens.DarkRed, pin.X - PinRadius, pin.Y - 3 * PinRadius, 2 * PinRadius, 2 * PinRadius);
                e.Graphics.DrawString(label.Title, Font, Brushes.Black, pin.X + PinRadius + 2, pin.Y - 3 * PinRadius);
            }
        }

        /// <summary>
        /// The tooltip of the pin under the mouse.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            string text = string.Empty;
            if (labels != null)
            {
                foreach (Label label in labels)
                {
                    PointF pin = ToView(label.Coords);
                    if (Math.Abs(e.X - pin.X) <= PinRadius && e.Y >= pin.Y - 3 * PinRadius && e.Y <= pin.Y)
                        text = label.ToolTip;
                }
            }
            if (toolTip.GetToolTip(this) != text)
                toolTip.SetToolTip(this, text);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                toolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}
