// Stand-in for the ground control station gdGCS, the host program that loads the plug-in, with its MAVLink link to
// the vehicle and Utilities.PointLatLngAlt. It is not rebuilt: the main window holds a map and the vehicle state
// that the plug-in reads, and every action that the plug-in asks of the host or the vehicle is printed.
using System;
using System.Drawing;
using System.Windows.Forms;
using GMap.NET;
using GMap.NET.WindowsForms;
using Utilities;

namespace Utilities
{
    public class PointLatLngAlt
    {
        public static readonly PointLatLngAlt Zero = new PointLatLngAlt(0, 0, 0);

        public PointLatLngAlt(double lat, double lng, double alt)
        {
            Lat = lat;
            Lng = lng;
            Alt = alt;
        }

        public double Lat { get; set; }
        public double Lng { get; set; }
        public double Alt { get; set; }

        public static bool operator ==(PointLatLngAlt a, PointLatLngAlt b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(PointLatLngAlt a, PointLatLngAlt b) => !(a == b);
        public override bool Equals(object obj) => obj is PointLatLngAlt p && p.Lat == Lat && p.Lng == Lng && p.Alt == Alt;
        public override int GetHashCode() => Lat.GetHashCode() ^ Lng.GetHashCode() ^ Alt.GetHashCode();
        public override string ToString() => $"{Lat} {Lng} {Alt}";
    }
}

public static class MAVLink
{
    public enum MAV_CMD
    {
        DO_SET_ROI_NONE = 197,
        DO_DIGICAM_CONTROL = 203
    }
}

namespace gdGCS
{
    /// <summary>The host's main window. It sets the static link and map that the plug-in uses.</summary>
    public class MainView : Form
    {
        public static MavLinkInterface MavInterface;
        public static MapDock _dockMap;

        public MainView()
        {
            Text = "gdGCS";
            Size = new Size(1000, 650);
            MavInterface = new MavLinkInterface();
            _dockMap = new MapDock { Dock = DockStyle.Fill };
            Controls.Add(_dockMap);
        }
    }

    public class MavLinkInterface
    {
        public LinkStream BaseStream { get; } = new LinkStream();
        public VehicleLink MAV { get; } = new VehicleLink();

        /// <summary>Sends a command to the vehicle: here it is printed with its parameters.</summary>
        public bool doCommandFast(MAVLink.MAV_CMD command, float p1, float p2, float p3, float p4, float p5, float p6, float p7, bool requireAck = true, bool fireAndForget = false)
        {
            Console.WriteLine($"MAVLink {command} {p1} {p2} {p3} {p4} {p5} {p6} {p7}");
            return true;
        }
    }

    public class LinkStream
    {
        public bool IsOpen { get; set; }
    }

    public class VehicleLink
    {
        public VehicleState cs { get; } = new VehicleState();
    }

    /// <summary>What the vehicle last reported.</summary>
    public class VehicleState
    {
        public double VehicleLatitude;
        public double VehicleLongitude;
        public double VehicleAltitude;
        public PointLatLngAlt VehicleHomeLatLon = PointLatLngAlt.Zero;
        public float VehicleYaw;
        public float VehicleGroundSpeed;
        public float VerticalSpeed;
        public string VehicleFlightMode = "STANDBY";
        public bool IsVehicleArmed;
        public float VehicleBatteryRemaining = 100;
        public int NV_RecState;
        public int NV_Mode;
        public int NV_SensorState;
    }

    /// <summary>The map dock: the map, its context menu and the vehicle actions.</summary>
    public class MapDock : UserControl
    {
        public MapView GDMap { get; } = new MapView();
        public ToolStripMenuItem pointCameraHereToolStripMenuItem = new ToolStripMenuItem("Point camera here");
        public ToolStripMenuItem goToLocationAndPTCToolStripMenuItem = new ToolStripMenuItem("Go to location and point camera");
        public ToolStripMenuItem pointCameraHereOffline = new ToolStripMenuItem("Point camera here (offline)");

        public MapDock()
        {
            GDMap.MapControl.Dock = DockStyle.Fill;
            GDMap.MapControl.ContextMenuStrip = new ContextMenuStrip();
            GDMap.MapControl.ContextMenuStrip.Items.AddRange(new ToolStripItem[] { pointCameraHereToolStripMenuItem, goToLocationAndPTCToolStripMenuItem, pointCameraHereOffline });
            GDMap.MapControl.MouseDown += (s, e) =>
            {
                if (e.Button == MouseButtons.Right)
                {
                    GDMap.MouseDownStart = GDMap.MapControl.FromLocalToLatLng(e.X, e.Y);
                }
            };
            Controls.Add(GDMap.MapControl);
        }

        public void goToLocationAction(PointLatLngAlt target, bool pointCamera, bool offline, float alt)
        {
            Console.WriteLine($"Host: go to location {target.Lat} {target.Lng} at {alt}");
        }

        public void ReturnQuick(object sender, EventArgs e)
        {
            Console.WriteLine("Host: return");
        }

        public void LandQuick(object sender, EventArgs e)
        {
            Console.WriteLine("Host: land");
        }

        public void pointCameraAction(PointLatLngAlt target, bool online)
        {
            Console.WriteLine($"Host: point camera at {target.Lat} {target.Lng}");
        }
    }

    public class MapView
    {
        public GMapControl MapControl { get; } = new GMapControl();
        /// <summary>The point where the mouse went down last, set on a right click for the context menu.</summary>
        public PointLatLng MouseDownStart { get; set; }
    }
}
