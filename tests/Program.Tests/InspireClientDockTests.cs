/*
 * Drives the plug-in's dock through the shared InspireHost fixture. Each test either posts a
 * notification to the local hub or clicks a control on the UI thread, then polls with Eventually
 * until the effect appears. That effect shows up either in the captured console, where the host
 * and MAVLink stubs print their actions, or in the hub's log of posted entities. Both texts grow
 * over the whole run, so a test first takes the current length as a mark and only searches what
 * was added after it. Vehicle state on the static MainView.MavInterface is shared, so a test that
 * changes it sets it back before it ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GMap.NET;
using gdGCS;
using InspireClientPlugin;
using InspireClientPlugin.AWS;
using InspireClientPlugin.InspireAPI;
using InspireClientPlugin.InspireAPI.Config;
using InspireClientPlugin.MapItems;
using Xunit;
using static Program.Tests.InspireHost;

namespace Program.Tests
{
    public class InspireClientDockTests : IClassFixture<InspireHost>
    {
        private readonly InspireHost host;

        public InspireClientDockTests(InspireHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// The dock's private panel of pending tasks. Answer clicks the button with the given
        /// caption on the first card in it, and Single fails the test if that card has no such
        /// button or more than one. The lambda returns 0 only because Ui needs a value.
        /// </summary>
        private Panel TaskTray => Field<Panel>(host.Dock, "TaskTray");

        private void Answer(string button) => host.Ui(() =>
        {
            TaskTray.Controls[0].Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
            return 0;
        });

        /// <summary>
        /// Finds the first info marker on the fixture dock's overlay whose tooltip is the command
        /// name. It gives null when there is none, which the decline test relies on.
        /// </summary>
        private GMapMarkerInspireInfo Marker(string tooltip) => host.Ui(() => host.Dock.InspireOverlay.Markers.OfType<GMapMarkerInspireInfo>().FirstOrDefault(m => m.ToolTipText == tooltip));

        [Fact]
        public void DockOpensWithTheConfiguredNameAndInactive()
        {
            // A second dock, apart from the fixture's started one, so the test sees the state
            // before any start. Closing it at the end keeps it off the shared host window.
            InspireClientDock dock = host.AddDock();
            Assert.Equal("TEST UAV", host.Ui(() => Field<Label>(dock, "LBL_UavName").Text));
            Assert.Equal("Inactive", host.Ui(() => Field<ToolStripStatusLabel>(dock, "LBL_StatusText").Text));
            host.Ui(() => { dock.Close(); return 0; });
        }

        [Fact]
        public void StartOpensTheSocketAndPostsTheMediaStatusesAndStopCloses()
        {
            InspireClientDock dock = host.AddDock();
            // HubLog holds entries from every earlier test, so the checks below only look at what
            // was written after this mark.
            int mark = HubLog.Length;
            host.Click(dock, "BTN_StartInspireClient");
            Eventually(() => host.Messages(dock).Contains("Inspire connection opened."));
            Eventually(() => HubLog.Substring(mark).Contains("\"videoSession\":{\"type\":\"Property\",\"value\":\"test-video\"}"));
            Eventually(() => HubLog.Substring(mark).Contains("entity SnapshotStatus/TEST UAV: {\"name\":{\"type\":\"Property\",\"value\":\"TEST UAV\"},\"doSnapshot\":{\"type\":\"Property\",\"value\":false}"));
            Assert.Equal("Stop client", host.Ui(() => Field<Button>(dock, "BTN_StartInspireClient").Text));
            Assert.Equal("Active", host.Ui(() => Field<ToolStripStatusLabel>(dock, "LBL_StatusText").Text));

            // The same button stops the client. As throughout these tests, StartsWith expects the
            // newest message at the start of the message box.
            host.Click(dock, "BTN_StartInspireClient");
            Eventually(() => host.Messages(dock).StartsWith("Inspire connection closed."));
            Eventually(() => host.Ui(() => Field<Button>(dock, "BTN_StartInspireClient").Text) == "Start client");
            Assert.Equal("Inactive", host.Ui(() => Field<ToolStripStatusLabel>(dock, "LBL_StatusText").Text));
            host.Ui(() => { dock.Close(); return 0; });
        }

        [Fact]
        public void TelemetryIsPostedAboutOnceASecond()
        {
            int mark = HubLog.Length;
            // Uses the fixture's already started client. A 3.5 second window holds three or four
            // posts at about one a second, depending on when the period starts.
            Thread.Sleep(3500);
            string posted = HubLog.Substring(mark);
            // GeoJSON order puts longitude first, so [9.2,45.5,120.0] is the fixture's longitude
            // 9.2, latitude 45.5 and altitude 120.
            int statuses = Count(posted, "entity UAVStatus/TEST UAV: {\"name\":{\"type\":\"Property\",\"value\":\"TEST UAV\"},\"location\":{\"type\":\"GeoProperty\",\"value\":{\"type\":\"Point\",\"coordinates\":[9.2,45.5,120.0]}}");
            Assert.InRange(statuses, 3, 4);
            Assert.Contains("\"isArmed\":{\"type\":\"Property\",\"value\":true}", posted);
        }

        [Theory]
        [InlineData("RETURN", "Host: return")]
        [InlineData("LAND", "Host: land")]
        public void ReturnAndLandBecomeTasksWhoseAcceptCallsTheHost(string command, string hostAction)
        {
            int mark = Output.Length;
            // The hub passes the notification to the fixture's dock, which shows a task whose
            // message starts with the command name. Accepting it must print the host stub's action
            // and leave the tray empty.
            Notify("{\"command\":{\"commandName\":\"" + command + "\"}}");
            Eventually(() => host.Messages(host.Dock).StartsWith(command));
            Answer("Accept");
            Assert.Contains(hostAction, Output.Substring(mark));
            Assert.Equal(0, host.Ui(() => TaskTray.Controls.Count));
        }

        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 0)]
        public void FlyToPoiSetsTheMarkerAndMovesOnlyAnArmedVehicle(bool armed, int moves)
        {
            // Accepting prints the stub's go-to line once when the vehicle is armed and not at all
            // when it is not, while the marker stays either way.
            MainView.MavInterface.MAV.cs.IsVehicleArmed = armed;
            int mark = Output.Length;
            // [9.201,45.501,80] is longitude, latitude and altitude. The message shows latitude
            // before longitude with four decimals and the altitude with two, as 45.5010 9.2010
            // ALT-> 80.00.
            Notify("{\"command\":{\"commandName\":\"FLY_TO_POI\",\"uavPosition\":{\"type\":\"Point\",\"coordinates\":[9.201,45.501,80]}}}");
            Eventually(() => host.Messages(host.Dock).StartsWith("MOVE: 45.5010 9.2010 ALT-> 80.00"));
            Assert.Equal(new PointLatLng(45.501, 9.201), Marker("FLY_TO_POI").Position);
            Assert.Equal("MOVE to ALT-> 80.00", host.Ui(() => TaskTray.Controls[0].Controls.OfType<Label>().Single().Text));
            Answer("Accept");
            // Puts back the armed state the fixture set, so later tests see an armed vehicle.
            MainView.MavInterface.MAV.cs.IsVehicleArmed = true;
            Assert.Equal(moves, Count(Output.Substring(mark), "Host: go to location 45.501 9.201 at 80"));
            Assert.NotNull(Marker("FLY_TO_POI"));
        }

        [Fact]
        public void DeclineRemovesTheTaskAndTheCommandMarker()
        {
            Notify("{\"command\":{\"commandName\":\"FLY_TO_POI\",\"uavPosition\":{\"type\":\"Point\",\"coordinates\":[9.3,45.6,50]}}}");
            Eventually(() => host.Messages(host.Dock).StartsWith("MOVE: 45.6000 9.3000 ALT-> 50.00"));
            // Passes only if the new command's marker is the first one with the FLY_TO_POI
            // tooltip, so a marker left by an earlier command must be gone or moved.
            Assert.Equal(new PointLatLng(45.6, 9.3), Marker("FLY_TO_POI").Position);
            int mark = Output.Length;
            Answer("Decline");
            Assert.Equal(0, host.Ui(() => TaskTray.Controls.Count));
            Assert.Null(Marker("FLY_TO_POI"));
            // Declining must print no host action at all after the mark.
            Assert.DoesNotContain("Host:", Output.Substring(mark));
        }

        [Fact]
        public void AlarmAndOtherNamedCommandsOnlySetMarkersAndLog()
        {
            Notify("{\"command\":{\"commandName\":\"ALARM\",\"uavPosition\":{\"type\":\"Point\",\"coordinates\":[9.198,45.502,0]}}}");
            Eventually(() => host.Messages(host.Dock).StartsWith("ALARM! Start mission!"));
            Assert.Equal(new PointLatLng(45.502, 9.198), Marker("ALARM").Position);

            Notify("{\"command\":{\"commandName\":\"SURVEY\",\"uavPosition\":{\"type\":\"Point\",\"coordinates\":[9.197,45.503,0]}}}");
            Eventually(() => host.Messages(host.Dock).StartsWith("SURVEY:45.5030 9.1970"));
            Assert.Equal(new PointLatLng(45.503, 9.197), Marker("SURVEY").Position);
            // A later named command adds its own marker without removing the ALARM one.
            Assert.NotNull(Marker("ALARM"));
        }

        /// <summary>
        /// Each row gives the camera command, the requested image mode and the sensor state the
        /// vehicle reports. It then gives an expected printed line with its count, the sensor
        /// command with its count, and the start of the zoom command. Requesting INFRARED gives
        /// five sends of the sensor command while the vehicle reports 0, and one when it reports 1.
        /// For zoomLevel 50 the zoom parameter is 30.75, or 20 when the vehicle reports 1.
        /// </summary>
        [Theory]
        [InlineData("POI", "VISIBLE", 0, "Host: point camera at 45.499 9.199", 2, "MAVLink DO_DIGICAM_CONTROL 3 0 0 0 0 0 0", 1, "DO_DIGICAM_CONTROL 4 30.75 ")]
        [InlineData("STOW", "VISIBLE", 0, "MAVLink DO_DIGICAM_CONTROL 0 0 0 0 0 0 0", 1, "MAVLink DO_SET_ROI_NONE", 1, "DO_DIGICAM_CONTROL 4 30.75 ")]
        [InlineData("LOOK_TO_GROUND", "VISIBLE", 0, "MAVLink DO_DIGICAM_CONTROL 26 -89 0 0 0 0 0", 5, "MAVLink DO_SET_ROI_NONE", 1, "DO_DIGICAM_CONTROL 4 30.75 ")]
        [InlineData("POI", "INFRARED", 0, "Host: point camera at 45.499 9.199", 2, "MAVLink DO_DIGICAM_CONTROL 3 1 0 0 0 0 0", 5, "DO_DIGICAM_CONTROL 4 30.75 ")]
        [InlineData("POI", "INFRARED", 1, "Host: point camera at 45.499 9.199", 2, "MAVLink DO_DIGICAM_CONTROL 3 1 0 0 0 0 0", 1, "DO_DIGICAM_CONTROL 4 20 ")]
        public void CameraCommandsDriveTheGimbalSensorAndZoom(string name, string sensor, int reportedSensor, string action, int actions, string sensorCommand, int sensorCommands, string zoom)
        {
            MainView.MavInterface.MAV.cs.NV_SensorState = reportedSensor;
            int mark = Output.Length;
            Notify("{\"command\":{\"cameraCommandName\":\"" + name + "\",\"cameraPosition\":{\"type\":\"Point\",\"coordinates\":[9.199,45.499,0]},\"cameraImageMode\":\"" + sensor + "\",\"zoomLevel\":50}}");
            // Waits only for the zoom command, so the counts below assume the other commands are
            // printed before it. The trailing space in the expected zoom text keeps 30.75 from
            // matching a longer number.
            Eventually(() => Output.Substring(mark).Contains("DO_DIGICAM_CONTROL 4 "));
            // Reset to 0 so other tests do not see this row's reported sensor state.
            MainView.MavInterface.MAV.cs.NV_SensorState = 0;
            string sent = Output.Substring(mark);
            Assert.Equal(actions, Count(sent, action));
            Assert.Equal(sensorCommands, Count(sent, sensorCommand));
            Assert.Contains(zoom, sent);
            if (name == "POI")
            {
                // A POI also leaves a marker with an empty tooltip at the camera position,
                // latitude 45.499 and longitude 9.199.
                Assert.Equal(new PointLatLng(45.499, 9.199), host.Ui(() => host.Dock.InspireOverlay.Markers.OfType<GMapMarkerInspireInfo>().Single(m => m.ToolTipText == string.Empty).Position));
            }
        }

        [Fact]
        public void SnapshotIsTakenUploadedAndItsUrlPosted()
        {
            // These five bytes are compared below with the object found in the store, so the
            // upload must carry this file unchanged.
            File.WriteAllBytes("snapshot.bmp", new byte[] { 66, 77, 1, 2, 3 });
            int mark = HubLog.Length, outputMark = Output.Length;
            Notify("{\"doSnapshot\":true}");
            Eventually(() => HubLog.Substring(mark).Contains("entity SnapshotStatus/TEST UAV"));
            Assert.Contains("MAVLink DO_DIGICAM_CONTROL 1 0 0 0 0 0 0", Output.Substring(outputMark));
            // The posted URL ends in snap_ followed by four digits and five two-digit groups, then
            // .png.
            Assert.Matches("\"snapshotUrl\":\\{\"type\":\"Property\",\"value\":\"https://storage.objectstore.example/drones/test-uav/snap_\\d{4}_\\d\\d_\\d\\d_\\d\\d-\\d\\d-\\d\\d.png\"", HubLog.Substring(mark));
            string url = HubLog.Substring(mark).Split('"').First(part => part.Contains("/drones/test-uav/snap_"));
            // The object store keeps each object under S3_DATA/storage, at the URL's path from
            // drones/ on, with ._S3rver_object appended. For example,
            // .../drones/test-uav/snap_X.png is read from
            // S3_DATA/storage/drones/test-uav/snap_X.png._S3rver_object.
            string stored = Path.Combine(Environment.GetEnvironmentVariable("S3_DATA"), "storage", url.Substring(url.IndexOf("drones/")) + "._S3rver_object");
            Assert.Equal(new byte[] { 66, 77, 1, 2, 3 }, File.ReadAllBytes(stored));
        }

        [Fact]
        public void SnapshotUploadWithWrongS3KeysFailsWithTheCredentialsMessage()
        {
            File.WriteAllBytes("snapshot.bmp", new byte[] { 66, 77 });
            // Copies the test configuration with the S3 access key replaced. If the exact text is
            // not found, the copy keeps the right key and the assertion below fails.
            File.WriteAllText("wrong-keys.config", File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace("\"S3_ACCESS_KEY\" value=\"S3RVER\"", "\"S3_ACCESS_KEY\" value=\"WRONG\""));
            // Static state belongs to an AppDomain, so the uploader obtained in the new domain
            // reads the altered configuration file, apart from any instance already built in this
            // one.
            AppDomain domain = AppDomain.CreateDomain("wrong keys", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = Path.GetFullPath("wrong-keys.config") });
            // DoCallBack takes a static method with no captured state, and the delegate returns
            // nothing, so the failure message comes back through the domain's data slot.
            domain.DoCallBack(UploadSnapshot);
            Assert.Equal("Check the provided AWS Credentials.", domain.GetData("failure"));
            AppDomain.Unload(domain);
        }

        private static void UploadSnapshot()
        {
            try
            {
                // Wait wraps the upload's exception in an AggregateException, and its inner
                // message is what the test compares.
                BucketUploader.GetInstance().UploadFileAsync("snapshot.bmp", "wrong.png").Wait();
            }
            catch (AggregateException e)
            {
                AppDomain.CurrentDomain.SetData("failure", e.InnerException.Message);
            }
        }

        /// <summary>
        /// In each row, when the requested state differs from what the vehicle reports, the command
        /// is printed five times; when they match it is printed once. The 400 ms sleep after the
        /// first print gives the repeats time to appear before counting.
        /// </summary>
        [Theory]
        [InlineData("ON", 0, "MAVLink DO_DIGICAM_CONTROL 2 1 0 0 0 0 0", 5)]
        [InlineData("ON", 1, "MAVLink DO_DIGICAM_CONTROL 2 1 0 0 0 0 0", 1)]
        [InlineData("OFF", 1, "MAVLink DO_DIGICAM_CONTROL 2 0 0 0 0 0 0", 5)]
        [InlineData("OFF", 0, "MAVLink DO_DIGICAM_CONTROL 2 0 0 0 0 0 0", 1)]
        public void CameraRecordingIsSentUntilTheCameraReportsIt(string recording, int reportedState, string command, int sends)
        {
            MainView.MavInterface.MAV.cs.NV_RecState = reportedState;
            int mark = Output.Length;
            Notify("{\"cameraRecording\":\"" + recording + "\"}");
            Eventually(() => Output.Substring(mark).Contains(command));
            Thread.Sleep(400);
            // Reset to 0 so later tests start with no recording reported.
            MainView.MavInterface.MAV.cs.NV_RecState = 0;
            Assert.Equal(sends, Count(Output.Substring(mark), command));
        }

        [Fact]
        public void MapMenuItemsPostTheRightClickedPointOfInterest()
        {
            MapDock map = MainView._dockMap;
            // Sets the point that a right click would store in the stub, so the menu items can be
            // clicked without a mouse. Each item must post a POIStatus entity at [9.5,45.25,0.0],
            // longitude first.
            map.GDMap.MouseDownStart = new PointLatLng(45.25, 9.5);
            foreach (ToolStripMenuItem item in new[] { map.pointCameraHereToolStripMenuItem, map.goToLocationAndPTCToolStripMenuItem, map.pointCameraHereOffline })
            {
                // A fresh mark for each item, so each item has to post its own entity.
                int mark = HubLog.Length;
                host.Ui(() => { item.PerformClick(); return 0; });
                Eventually(() => HubLog.Substring(mark).Contains("entity POIStatus/TEST UAV: {\"name\":{\"type\":\"Property\",\"value\":\"TEST UAV\"},\"location\":{\"type\":\"GeoProperty\",\"value\":{\"type\":\"Point\",\"coordinates\":[9.5,45.25,0.0]}}"));
            }
        }

        [Fact]
        public void ClosingTheDockStopsTheTelemetryWorker()
        {
            InspireClientDock dock = host.AddDock();
            host.Click(dock, "BTN_StartInspireClient");
            Eventually(() => host.Messages(dock).Contains("Inspire connection opened."));
            // Read by reflection while the client runs. Closing the dock must stop it within three
            // seconds.
            InspireWorker worker = Field<InspireWorker>(dock, "inspireClientWorker");
            Assert.True(worker.WorkerRunning);
            host.Ui(() => { dock.Close(); return 0; });
            Eventually(() => !worker.WorkerRunning, 3);
            // The test closes the hub connection itself; the assertion above is only about the
            // worker.
            Field<InspireHubWssClient>(dock, "inspireHubWssClient").CloseConnection();
        }

        [Fact]
        public void HubThatGoesAwayAbortsTheConnection()
        {
            // Walks up from the build output to the folder holding Program.slnx to find the built
            // hub. A second hub is then started on port 5081 with the same token, for this test
            // only.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Program.slnx"))) root = Path.GetDirectoryName(root);
            Process hub = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(root, "stubs/InspireHub/bin/Debug/net10.0/InspireHub.dll") + " --urls http://127.0.0.1:5081 --token " + Token) { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                // Polls for up to 30 seconds until the new hub answers. Any HTTP response, even an
                // error status, carries a Response and counts as up, while a refused connection
                // has none and keeps the polling going.
                Eventually(() =>
                {
                    try { new WebClient().DownloadString("http://127.0.0.1:5081/"); }
                    catch (WebException e) { return e.Response != null; }
                    return true;
                }, 30);
                InspireClientDock dock = host.AddDock();
                // The endpoint is switched only for this start and set back to Hub as soon as the
                // connection opens, so other docks reach the fixture's hub.
                InspireHubConfig.SetEndpoint("http://127.0.0.1:5081");
                host.Click(dock, "BTN_StartInspireClient");
                Eventually(() => host.Messages(dock).Contains("Inspire connection opened."));
                InspireHubConfig.SetEndpoint(Hub);
                // Killing the hub while connected must put the abort message at the top of the
                // box.
                hub.Kill();
                Eventually(() => host.Messages(dock).StartsWith("Inspire connection aborted..."));
                host.Ui(() => { dock.Close(); return 0; });
            }
            finally
            {
                // Restores the endpoint and stops the hub even when an assertion above failed.
                InspireHubConfig.SetEndpoint(Hub);
                if (!hub.HasExited) hub.Kill();
            }
        }
    }
}
