/*
 * Draws a marker on the GMap control as a filled circle with a black outline, centred on the
 * screen point that the control sets in LocalPosition before each OnRender, with the label letter
 * centred inside it.
 */
using System.Drawing;
using GMap.NET;
using GMap.NET.WindowsForms;

namespace InspireClientPlugin.MapItems
{
    /// <summary>
    /// A round mark in its colour with a label letter, and the tooltip beside it.
    /// </summary>
    public class GMapMarkerInspireInfo : GMapMarker
    {
        private const int Radius = 10;
        private readonly string label;
        private readonly Color color;

        public GMapMarkerInspireInfo(PointLatLng position, string label, string tooltip, Color color) : base(position)
        {
            this.label = label;
            this.color = color;
            ToolTipText = tooltip;
        }

        public override void OnRender(Graphics g)
        {
            // A radius of 10 gives a 20 by 20 box whose top-left corner is 10 pixels up and left
            // of LocalPosition, so the circle is centred on the point.
            Rectangle mark = new Rectangle(LocalPosition.X - Radius, LocalPosition.Y - Radius, 2 * Radius, 2 * Radius);
            using (Brush fill = new SolidBrush(color))
            using (Font font = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Bold))
            using (StringFormat centred = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                g.FillEllipse(fill, mark);
                g.DrawEllipse(Pens.Black, mark);
                // The text colour follows the fill's brightness: white (brightness 1) gets black
                // text, while pure yellow (0.5) gets white text.
                g.DrawString(label, font, color.GetBrightness() > 0.6 ? Brushes.Black : Brushes.White, mark, centred);
            }
        }
    }
}
