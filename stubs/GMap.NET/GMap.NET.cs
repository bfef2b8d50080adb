// Stand-in for GMap.NET (map control, overlays and markers), which no registry serves here for net48 WinForms.
// Only the members that Program calls. The control paints each marker of its overlays through the marker's own
// OnRender, on a plain linear projection around its centre, with no map tiles.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace GMap.NET
{
    public struct PointLatLng
    {
        public static readonly PointLatLng Empty = new PointLatLng();

        public PointLatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }

        public double Lat { get; set; }
        public double Lng { get; set; }

        public static bool operator ==(PointLatLng a, PointLatLng b) => a.Lat == b.Lat && a.Lng == b.Lng;
        public static bool operator !=(PointLatLng a, PointLatLng b) => !(a == b);
        public override bool Equals(object obj) => obj is PointLatLng other && this == other;
        public override int GetHashCode() => Lat.GetHashCode() ^ Lng.GetHashCode();
        public override string ToString() => $"{Lat}, {Lng}";
    }
}

namespace GMap.NET.WindowsForms
{
    public class GMapOverlay
    {
        internal GMapControl Control;

        public GMapOverlay(string id)
        {
            Id = id;
            Markers.CollectionChanged += (s, e) => Control?.Invalidate();
        }

        public string Id { get; }
        public ObservableCollection<GMapMarker> Markers { get; } = new ObservableCollection<GMapMarker>();

        public void Clear() => Markers.Clear();
    }

    public abstract class GMapMarker
    {
        protected GMapMarker(PointLatLng position)
        {
            Position = position;
        }

        public PointLatLng Position { get; set; }
        /// <summary>Where the control puts the marker on screen before it calls OnRender.</summary>
        public Point LocalPosition { get; set; }
        public string ToolTipText { get; set; }

        public abstract void OnRender(Graphics g);
    }

    public class GMapControl : UserControl
    {
        /// <summary>Screen pixels for one degree of latitude or longitude.</summary>
        private const double PixelsPerDegree = 20000;

        public GMapControl()
        {
            DoubleBuffered = true;
            BackColor = Color.DarkOliveGreen;
            Overlays.CollectionChanged += (s, e) =>
            {
                foreach (GMapOverlay overlay in Overlays)
                {
                    overlay.Control = this;
                }
                Invalidate();
            };
        }

        public ObservableCollection<GMapOverlay> Overlays { get; } = new ObservableCollection<GMapOverlay>();
        /// <summary>The centre of the view.</summary>
        public PointLatLng Position { get; set; }

        public PointLatLng FromLocalToLatLng(int x, int y)
        {
            return new PointLatLng(Position.Lat - (y - Height / 2) / PixelsPerDegree, Position.Lng + (x - Width / 2) / PixelsPerDegree);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (GMapOverlay overlay in Overlays)
            {
                foreach (GMapMarker marker in overlay.Markers)
                {
                    marker.LocalPosition = new Point(
                        Width / 2 + (int)((marker.Position.Lng - Position.Lng) * PixelsPerDegree),
                        Height / 2 - (int)((marker.Position.Lat - Position.Lat) * PixelsPerDegree));
                    marker.OnRender(e.Graphics);
                    if (!string.IsNullOrEmpty(marker.ToolTipText))
                    {
                        e.Graphics.DrawString(marker.ToolTipText, Font, Brushes.White, marker.LocalPosition.X + 12, marker.LocalPosition.Y - 6);
                    }
                }
            }
        }
    }
}
