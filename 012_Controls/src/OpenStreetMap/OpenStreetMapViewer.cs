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
        public class Label
        {
            public PointF Coords;
            public string Title;
            public string ToolTip;
        }

        public class TileManagerInfo
        {
            public int MinZoom;

            public int GetOptimalZoomLevel(Size size, PointF topLeft, PointF bottomRight) => throw new NotImplementedException();
        }

        public TileManagerInfo TileManager;
        public PointF CenterCoord;
        public int Zoom;
        public Label[] Labels;

        public void SetDefaultDataProvider() => throw new NotImplementedException();
    }
}
