// The host's part and no more: the stand-in gdGCS window with the vehicle's MAVLink stream open, and the dock in it.
// Usage: InspireClientHost.exe <lat> <lon> <alt> [armed]
using System;
using System.Globalization;
using System.Windows.Forms;
using GMap.NET;
using gdGCS;
using InspireClientPlugin;
using Utilities;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        PointLatLngAlt position = new PointLatLngAlt(double.Parse(args[0], CultureInfo.InvariantCulture), double.Parse(args[1], CultureInfo.InvariantCulture), double.Parse(args[2], CultureInfo.InvariantCulture));
        MainView host = new MainView();
        MainView.MavInterface.BaseStream.IsOpen = true;
        VehicleState vehicle = MainView.MavInterface.MAV.cs;
        vehicle.VehicleLatitude = position.Lat;
        vehicle.VehicleLongitude = position.Lng;
        vehicle.VehicleAltitude = position.Alt;
        vehicle.VehicleHomeLatLon = position;
        vehicle.IsVehicleArmed = args.Length > 3 && args[3] == "armed";
        MainView._dockMap.GDMap.MapControl.Position = new PointLatLng(position.Lat, position.Lng);

        host.Controls.Add(new InspireClientDock { Dock = DockStyle.Right });
        Application.Run(host);
    }
}
