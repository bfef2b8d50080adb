/*
 * Bridges the vehicle link and a remote hub in a docked tool window. A background worker polls
 * vehicle telemetry every second and posts it to the shared InspireHubState, while a websocket
 * client pushes hub messages back in. Incoming messages become camera actions sent to the vehicle,
 * map markers, or Accept/Decline tasks in TaskTray that an operator must confirm before the
 * vehicle moves. Background threads reach the UI only through Invoke. Configuration must be read
 * before the worker, the websocket client and the event handlers are set up.
 */
using DarkUI.Docking;
using GMap.NET;
using GMap.NET.WindowsForms;
using InspireClientPlugin.AWS;
using InspireClientPlugin.InspireAPI;
using InspireClientPlugin.InspireAPI.Config;
using InspireClientPlugin.InspireAPI.Model;
using InspireClientPlugin.MapItems;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Utilities;

namespace InspireClientPlugin
{
    public partial class InspireClientDock : DarkToolWindow
    {
        /// <summary>
        /// Runs InspireClientWorkerDoWork. Its started and stopped events drive the button and
        /// status label through ToggleUI.
        /// </summary>
        private InspireWorker inspireClientWorker;
        /// <summary>
        /// Subscribed once in the constructor. BTN_StartInspireWorkers_Click opens and closes its
        /// connection.
        /// </summary>
        private InspireHubWssClient inspireHubWssClient;

        /// <summary>
        /// Backing fields for the three marker properties below. PointLatLng.Empty means no marker
        /// is drawn for that slot.
        /// </summary>
        private PointLatLng cameraMarker;
        private PointLatLng commandMarker;
        private PointLatLng alarmMarker;
        /// <summary>
        /// Tooltips for the command and alarm markers, set to the hub command name just before the
        /// marker position is assigned.
        /// </summary>
        private string commandMarkerTooltip;
        private string alarmMarkerTooltip;

        /// <summary>
        /// Each setting is applied only if its key exists in the app settings. A missing key leaves
        /// that InspireHubConfig value as it was.
        /// </summary>
        private void ReadConfiguration() {
            if (ConfigurationManager.AppSettings.AllKeys.Contains("UAV_NAME")) {
                InspireHubConfig.SetUavName(ConfigurationManager.AppSettings["UAV_NAME"]);
            }

            if (ConfigurationManager.AppSettings.AllKeys.Contains("UAV_ID")) {
                InspireHubConfig.SetUavId(ConfigurationManager.AppSettings["UAV_ID"]);
            }
            
            if (ConfigurationManager.AppSettings.AllKeys.Contains("BASE_ENDPOINT")) {
                InspireHubConfig.SetEndpoint(ConfigurationManager.AppSettings["BASE_ENDPOINT"]);
            }

            if (ConfigurationManager.AppSettings.AllKeys.Contains("BEARER_TOKEN")) {
                InspireHubConfig.SetToken(ConfigurationManager.AppSettings["BEARER_TOKEN"]);
            }
        }

        public InspireClientDock()
        {
            // Controls must exist before HookEvents subscribes to the button and before the label
            // is written.
            InitializeComponent();
            // Runs before the label is filled from GetUavName, so the label shows the configured
            // UAV_NAME rather than the designer text.
            ReadConfiguration();
            // The worker must exist before HookEvents, which subscribes to its events.
            inspireClientWorker = new InspireWorker(InspireClientWorkerDoWork);

            HookEvents();

            LBL_UavName.Text = InspireHubConfig.GetUavName();

            inspireHubWssClient = new InspireHubWssClient();
            inspireHubWssClient.OnMessage += InspireHubWssClient_OnMessage;
            inspireHubWssClient.OnAborted += InspireHubWssClient_OnWssReadFail;
            inspireHubWssClient.OnOpen += InspireHubWssClient_OnOpen;
            inspireHubWssClient.OnClose += InspireHubWssClient_OnClose;
        }

        private void InspireHubWssClient_OnClose(object sender, EventArgs e)
        {
            UpdateMessageState("Inspire connection closed.");
        }

        private void InspireHubWssClient_OnOpen(object sender, EventArgs e)
        {
            UpdateMessageState("Inspire connection opened.");
        }

        private void InspireHubWssClient_OnWssReadFail(object sender, EventArgs e)
        {
            UpdateMessageState("Inspire connection aborted...");
        }

        /// <summary>
        /// Wires the start/stop button, stops polling when the window closes, and sends a point of
        /// interest to the hub whenever one of three camera-pointing map menu items is clicked.
        /// </summary>
        private void HookEvents()
        {
            inspireClientWorker.WorkerStarted += InspireClientWorker_WorkerStarted;
            inspireClientWorker.WorkerStoped += InspireClientWorker_WorkerStoped;
            BTN_StartInspireClient.Click += BTN_StartInspireWorkers_Click;
            WindowClosed += (object sender, EventArgs e) =>
            {
                inspireClientWorker.StopWorker();
            };
            gdGCS.MainView._dockMap.pointCameraHereToolStripMenuItem.Click += UpdatePTCState;
            gdGCS.MainView._dockMap.goToLocationAndPTCToolStripMenuItem.Click += UpdatePTCState;
            gdGCS.MainView._dockMap.pointCameraHereOffline.Click += UpdatePTCState;
        }

        /// <summary>
        /// Toggles between running and stopped. Start opens the websocket before the polling
        /// worker. When SESSION_NAME is configured, it also posts video media status and snapshot
        /// status, each on its own BackgroundWorker so neither post runs on the UI thread.
        /// </summary>
        private void BTN_StartInspireWorkers_Click(object sender, EventArgs e)
        {
            if (inspireClientWorker.WorkerRunning)
            {
                inspireClientWorker.StopWorker();
                inspireHubWssClient.CloseConnection();
            }
            else
            {
                inspireHubWssClient.OpenConnection(InspireHubConfig.GetWebSocketUri());
                inspireClientWorker.StartWorker();

                if (ConfigurationManager.AppSettings.AllKeys.Contains("SESSION_NAME"))
                {
                    string videoSessionName = ConfigurationManager.AppSettings["SESSION_NAME"];
                    BackgroundWorker bg = new BackgroundWorker();
                    bg.DoWork += (object bwSender, DoWorkEventArgs bwEventArgs) =>
                    {
                        InspireHubState.Instance.PostMediaStatusVideo(videoSessionName);
                    };
                    bg.RunWorkerAsync();

                    BackgroundWorker bgSnapshot = new BackgroundWorker();
                    bgSnapshot.DoWork += (object bwSender, DoWorkEventArgs bwEventArgs) =>
                    {
                        InspireHubState.Instance.PostSnapshotStatus();
                    };
                    bgSnapshot.RunWorkerAsync();

                }
            }
        }

        private void InspireClientWorker_WorkerStarted(object sender, EventArgs e)
        {
            ToggleUI();
        }

        private void InspireClientWorker_WorkerStoped(object sender, EventArgs e)
        {
            ToggleUI();
        }

        /// <summary>
        /// Worker events can fire off the UI thread, so the text change is marshalled with Invoke.
        /// WorkerRunning is read inside the delegate, and the labels follow the worker's state at
        /// that moment, not which event fired.
        /// </summary>
        private void ToggleUI()
        {
            Invoke((MethodInvoker)(() =>
            {
                if (inspireClientWorker.WorkerRunning)
                {
                    BTN_StartInspireClient.Text = "Stop client";
                    LBL_StatusText.Text = "Active";
                }
                else
                {
                    BTN_StartInspireClient.Text = "Start client";
                    LBL_StatusText.Text = "Inactive";
                }
            }));
        }
        /// <summary>
        /// Reads the map's last mouse-down position and posts it to the hub as a point of interest
        /// on a background worker. Lat and Lng are narrowed to float, which keeps about seven
        /// significant digits.
        /// </summary>
        private void UpdatePTCState(Object sender, EventArgs e) {

            float PTC_lat = (float)gdGCS.MainView._dockMap.GDMap.MouseDownStart.Lat;
            float PTC_lon = (float)gdGCS.MainView._dockMap.GDMap.MouseDownStart.Lng;


            BackgroundWorker bg = new BackgroundWorker();
            bg.DoWork += (object bg_s, DoWorkEventArgs bg_e) =>
            {   
                InspireHubState.Instance.PostPOIStatus(PTC_lat, PTC_lon);
            };
            bg.RunWorkerAsync();

        }

        /// <summary>
        /// Holds every message shown in TB_Messages, newest first.
        /// </summary>
        private StringBuilder sb = new StringBuilder();
        /// <summary>
        /// Created once and added to the map control the first time UpdateMapMarkers runs. Each
        /// redraw clears and refills it.
        /// </summary>
        public GMapOverlay InspireOverlay = new GMapOverlay("Inspire");

        /// <summary>
        /// Polls once a second until cancellation is requested. Cancellation is checked only at the
        /// top of the loop, so a stop takes effect after the current post and up to one second of
        /// sleep. Nothing is posted while the vehicle link is closed.
        /// </summary>
        private void InspireClientWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = sender as BackgroundWorker;

            while (!bw.CancellationPending)
            {
                if (gdGCS.MainView.MavInterface.BaseStream.IsOpen) {
                    // Update Position
                    InspireHubState.Instance.Location = new Utilities.PointLatLngAlt(gdGCS.MainView.MavInterface.MAV.cs.VehicleLatitude,
                        gdGCS.MainView.MavInterface.MAV.cs.VehicleLongitude,
                        gdGCS.MainView.MavInterface.MAV.cs.VehicleAltitude);
                    // Heading is rounded to whole degrees and the speeds to two decimals. For
                    // example, a yaw of 123.6 posts as 124 and a speed of 4.567 posts as 4.57.
                    InspireHubState.Instance.HomePosition = (Utilities.PointLatLngAlt)gdGCS.MainView.MavInterface.MAV.cs.VehicleHomeLatLon;
                    InspireHubState.Instance.Heading = (float)Math.Round(gdGCS.MainView.MavInterface.MAV.cs.VehicleYaw, 0); // In degrees
                    InspireHubState.Instance.GroundSpeed = (float)Math.Round(gdGCS.MainView.MavInterface.MAV.cs.VehicleGroundSpeed, 2); // In meters per second(m / s)
                    InspireHubState.Instance.VerticalSpeed = (float)Math.Round(gdGCS.MainView.MavInterface.MAV.cs.VerticalSpeed, 2); // In meters per second(m / s)
                    InspireHubState.Instance.FlightStatus = gdGCS.MainView.MavInterface.MAV.cs.VehicleFlightMode;
                    // IsRecording is true only when NV_RecState equals 1. ChangeCameraRecordMode
                    // uses the same value to confirm its commands.
                    InspireHubState.Instance.IsRecording = gdGCS.MainView.MavInterface.MAV.cs.NV_RecState == 1;
                    InspireHubState.Instance.IsArmed = gdGCS.MainView.MavInterface.MAV.cs.IsVehicleArmed;
                    InspireHubState.Instance.Fuel = gdGCS.MainView.MavInterface.MAV.cs.VehicleBatteryRemaining;
                    InspireHubState.Instance.PostUavStatus();
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Prepends the message so the newest line appears at the top. The whole buffer is then
        /// copied into the text box on the UI thread.
        /// </summary>
        private void UpdateMessageState(string message)
        {
            sb.Insert(0, message + "\r\n");
            Invoke((MethodInvoker)(() =>
            {
                TB_Messages.Text = sb.ToString();
            }));
        }

/// <summary>
/// The three kinds of hub command that wait for operator confirmation before InsertTask's accept
/// action runs them.
/// </summary>
private enum TASK_TYPE { REPOSITION,RETURN,LAND }

/// <summary>
/// Builds a 30-pixel bordered row with the text docked to fill and Accept and Decline buttons
/// docked right. Each button runs the given callback. The callbacks decide whether the row is
/// disposed.
/// </summary>
private Control CreateTask(string taskText, Action accept, Action decline)
        {
            Panel taskControl = new Panel
            {
                Dock = DockStyle.Top,
                Height = 30,
                Margin = new Padding(0, 3, 0, 3),
                BorderStyle = BorderStyle.FixedSingle
            };

            Label taskLabel = new Label
            {
                Dock = DockStyle.Fill,
                Text = taskText,
                TextAlign = ContentAlignment.MiddleLeft
            };

            DarkUI.Controls.DarkButton acceptButton = new DarkUI.Controls.DarkButton
            {
                Text = "Accept",
                Dock = DockStyle.Right,
                Width = 70,
                BackColor = Color.Green
            };
            DarkUI.Controls.DarkButton declineButton = new DarkUI.Controls.DarkButton
            {
                Text = "Decline",
                Dock = DockStyle.Right,
                Width = 70,
                BackColor = Color.Red
            };
            acceptButton.Click += (s, e) => accept();
            declineButton.Click += (s, e) => decline();

            taskControl.Controls.AddRange(new System.Windows.Forms.Control[] { declineButton, acceptButton, taskLabel });

            return taskControl;
        }



        /// <summary>
        /// Replaces any pending task with a new one, so at most one confirmation is waiting. All
        /// work runs inside Invoke because hub messages can arrive on other threads. The coordinate
        /// is used only for REPOSITION.
        /// </summary>
        private void InsertTask(string taskText, TASK_TYPE type, PointLatLngAlt coordinate) {
            Invoke((MethodInvoker)(() =>
            {
                // Disposing a task frees its panel and buttons and removes it from the tray.
                while (TaskTray.Controls.Count > 0)
                {
                    TaskTray.Controls[0].Dispose();
                }
                // The lambdas capture singleTask by reference. It is assigned by CreateTask before
                // the row is shown, so it is set by the time a button is clicked.
                Control singleTask = null;
                Action accept = () =>
                {
                    switch (type)
                    {
                        case TASK_TYPE.REPOSITION:
                            // A REPOSITION with a Zero coordinate, or while the vehicle is
                            // disarmed, does nothing. The row is still removed below.
                            if (coordinate != PointLatLngAlt.Zero && gdGCS.MainView.MavInterface.MAV.cs.IsVehicleArmed)
                            {
                                gdGCS.MainView._dockMap.goToLocationAction(coordinate, false, false, (float)coordinate.Alt);
                            }
                            break;
                        case TASK_TYPE.RETURN:
                            gdGCS.MainView._dockMap.ReturnQuick(this, EventArgs.Empty);
                            break;
                        case TASK_TYPE.LAND:
                            gdGCS.MainView._dockMap.LandQuick(this, EventArgs.Empty);
                            break;
                    }
                    if (singleTask != null)
                    {
                        singleTask.Dispose();
                    }
                };
                // Declining also clears the command marker. Accepting leaves the marker on the
                // map.
                Action decline = () =>
                {
                    if (singleTask != null)
                    {
                        singleTask.Dispose();
                        this.CommandMarker = PointLatLng.Empty;
                    }
                };

                // CreateTask returns a 30-pixel row and the tray padding is 5 on each side, so the
                // tray becomes 40 high, matching its designer size.
                singleTask = CreateTask(taskText, accept, decline);
                // Sizes the tray to one task plus the tray's padding on top and bottom.
                TaskTray.Height = singleTask.Height + TaskTray.Padding.Vertical;
                TaskTray.Controls.Add(singleTask);

            }));



        }


        // INSPIRE API STUFF

        private void InspireHubWssClient_OnMessage(object sender, InspireHubWssClient.HubNotificationEventArgs e)
        {
            // A null Command is skipped. The snapshot flag and recording state are applied for
            // every message.
            if (e.Command != null)
            {
                Update(e.Command);
            }
            ExecuteDoSnapshot(e.DoSnapshot);
            ChangeCameraRecordMode(e.CameraRecording);
        }


        /// <summary>
        /// Chooses the handler by runtime type. Objects of any other type, and null, are ignored.
        /// </summary>
        public void Update(Object notificationObject)
        {
            if (notificationObject != null)
            {
                if (notificationObject is WsCommand wsCommand)
                {
                    ExecuteUAVCommand(wsCommand);
                }
                else if (notificationObject is WsCameraCommand wsCameraCommand)
                {
                    ExecuteCameraCommand(wsCameraCommand);
                }
            }
        }

        /// <summary>
        /// Does nothing while the vehicle link is closed. After the named action, the sensor
        /// channel and the zoom are always applied, even for an unrecognised name.
        /// </summary>
        private void ExecuteCameraCommand(WsCameraCommand cameraCommand)
        {
            if (gdGCS.MainView.MavInterface.BaseStream.IsOpen)
            {
                switch (cameraCommand.cameraCommandName)
                {
                    case "POI":
                        // POI needs a position with at least one coordinate. The camera marker is
                        // moved to the target's latitude and longitude.
                        if (cameraCommand.cameraPosition != null && cameraCommand.cameraPosition.coordinates.Length != 0)
                        {
                            PointLatLngAlt cameraCenter = cameraCommand.cameraPosition.GetTargetPoint();
                            gdGCS.MainView._dockMap.pointCameraAction(cameraCenter,true);
                            gdGCS.MainView._dockMap.pointCameraAction(cameraCenter, true);
                            CameraMarker = new PointLatLng(cameraCenter.Lat, cameraCenter.Lng);
                        }
                        break;
                    case "STOW":
                        // Each retry loop sends the command up to five times and stops as soon as
                        // the read-back state matches. It sleeps 50 ms after every failed try, so
                        // a command that never confirms costs five sends and 250 ms.
                        for (int attempt = 5; attempt > 0; attempt--)
                        {
                            gdGCS.MainView.MavInterface.doCommandFast(MAVLink.MAV_CMD.DO_DIGICAM_CONTROL, 0, 0, 0, 0, 0, 0, 0);
                            if (gdGCS.MainView.MavInterface.MAV.cs.NV_Mode == 0)
                            {
                                break;
                            }
                            Thread.Sleep(50);
                        }
                        // The ROI is cleared whether or not the stow was confirmed.
                        gdGCS.MainView.MavInterface.doCommandFast(MAVLink.MAV_CMD.DO_SET_ROI_NONE, 0, 0, 0, 0, 0, 0, 0);
                        break;
                    case "LOOK_TO_GROUND":
                        for (int attempt = 5; attempt > 0; attempt--)
                        {
                            gdGCS.MainView.MavInterface.doCommandFast(MAVLink.MAV_CMD.DO_DIGICAM_CONTROL, 26, -89, 0, 0, 0, 0, 0);
                            if (gdGCS.MainView.MavInterface.MAV.cs.NV_Mode == 8)
                            {
                                break;
                            }
                            Thread.Sleep(50);
                        }
                        gdGCS.MainView.MavInterface.doCommandFast(MAVLink.MAV_CMD.DO_SET_ROI_NONE, 0, 0, 0, 0, 0, 0, 0);
                        break;
                    default:
                        break;
                }
                // Any mode other than "INFRARED" selects channel 0. The result is confirmed by
                // NV_SensorState reading the same channel number.
                float sensorChannel = cameraCommand.cameraImageMode.Equals("INFRARED") ? 1 : 0;
                for (int attempt = 5; attempt > 0; attempt--)
                {
                    gdGCS.MainView.MavInterface.doCommandFast(MAVLink.MAV_CMD.DO_DIGICAM_CONTROL, 3, sensorChannel, 0, 0, 0, 0, 0);
                    if (gdGCS.MainView.MavInterface.MAV.cs.NV_SensorState == (int)sensorChannel)
                    {
                        break;
                    }
                    Thread.Sleep(50);
                }
                // Runs after the sensor switch because ChangeCameraZoom reads NV_SensorState to
                // choose its range.
                ChangeCameraZoom((int)cameraCommand.zoomLevel);
            }
        }

        /// <summary>
        /// RETURN and LAND only queue a confirmation task. FLY_TO_POI also places the command
        /// marker and queues a reposition. ALARM places only the red alarm marker. Any other name
        /// with a non-Zero position places the command marker and logs it. A missing position, or
        /// one resolving to Zero, is ignored.
        /// </summary>
        private void ExecuteUAVCommand(WsCommand uavCommand)
        {
            switch (uavCommand.commandName)
            {
                case "RETURN":
                    InsertTask("RETURN",TASK_TYPE.RETURN,PointLatLngAlt.Zero);
                    UpdateMessageState("RETURN");
                    break;
                case "LAND":
                    InsertTask("LAND",TASK_TYPE.LAND,PointLatLngAlt.Zero);
                    UpdateMessageState("LAND");
                    break;
                case "FLY_TO_POI":
                    if (uavCommand.uavPosition != null && uavCommand.uavPosition.coordinates.Length != 0)
                    {
                        PointLatLngAlt uavPosition = uavCommand.uavPosition.GetTargetPoint();
                        if (uavPosition != PointLatLngAlt.Zero)
                        {
                            commandMarkerTooltip = uavCommand.commandName;
                            CommandMarker = new PointLatLng(uavPosition.Lat, uavPosition.Lng);
                            // The task text shows altitude to two decimals. The log line shows
                            // latitude and longitude to four, so 45.123456 is shown as 45.1235.
                            InsertTask($"MOVE to ALT-> {uavPosition.Alt.ToString("0.00")}",TASK_TYPE.REPOSITION,uavPosition);
                            UpdateMessageState("MOVE: " + uavPosition.Lat.ToString("0.0000") + " " + uavPosition.Lng.ToString("0.0000") + " ALT-> " + uavPosition.Alt.ToString("0.00"));
                        }
                    }
                    break;
                case "ALARM":
                    if (uavCommand.uavPosition != null && uavCommand.uavPosition.coordinates.Length != 0) {
                        PointLatLngAlt uavPosition = uavCommand.uavPosition.GetTargetPoint();
                        if (uavPosition != PointLatLngAlt.Zero)
                        {
                            alarmMarkerTooltip = uavCommand.commandName;
                            AlarmMarker = new PointLatLng(uavPosition.Lat, uavPosition.Lng);
                            UpdateMessageState("ALARM! Start mission!");
                        }
                    }
                    break;
                default:
                    if (uavCommand.uavPosition != null && uavCommand.uavPosition.coordinates.Length != 0)
                    {
                        PointLatLngAlt uavPosition = uavCommand.uavPosition.GetTargetPoint();
                        if (uavPosition != PointLatLngAlt.Zero)
                        {
                            commandMarkerTooltip = uavCommand.commandName;
                            CommandMarker = new PointLatLng(uavPosition.Lat, uavPosition.Lng);
                            UpdateMessageState(uavCommand.commandName + ":" + uavPosition.Lat.ToString("0.0000") + " " + uavPosition.Lng.ToString("0.0000"));
                        }
                    }
                    break;

            }

        }

        /// <summary>
        /// When true, sends a capture command if the link is open, then uploads and reports on a
        /// background worker. A false value does nothing.
        /// </summary>
        private void ExecuteDoSnapshot(bool state)
        {
            if (state)
            {
                if (gdGCS.MainView.MavInterface.BaseStream.IsOpen) {
                    gdGCS.MainView.MavInterface.doCommandFast(MAVLink.MAV_CMD.DO_DIGICAM_CONTROL, 1, 0, 0, 0, 0, 0, 0, false, true);
                }

                DateTime dtval = DateTime.Now;
                StringBuilder filename = new StringBuilder();
                // The name is taken from local time when the request arrives, before the worker
                // starts, as snap_ followed by year and two-digit month, day, hour, minute and
                // second, plus .png.
                filename.AppendFormat("snap_{0}_{1:D2}_{2:D2}_{3:D2}-{4:D2}-{5:D2}.png", dtval.Year, dtval.Month, dtval.Day, dtval.Hour, dtval.Minute, dtval.Second);
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += (object s, DoWorkEventArgs e) =>
                {

                    // The upload runs only if snapshot.bmp exists in the working directory. Result
                    // blocks this worker thread, not the UI, until the upload finishes. Media
                    // status is posted only for a non-empty result, while snapshot status is
                    // posted every time.
                    if (File.Exists("snapshot.bmp"))
                    {
                        Task<string> uploadTask = BucketUploader.GetInstance().UploadFileAsync("snapshot.bmp", filename.ToString());
                        if (!string.IsNullOrEmpty(uploadTask.Result))
                        {
                            InspireHubState.Instance.PostMediaStatusSnapshot(uploadTask.Result);
                        }
                    }
                    InspireHubState.Instance.PostSnapshotStatus();
                };
                bw.RunWorkerAsync();

            }
        }

        /// <summary>
        /// Only the exact strings "ON" and "OFF" send a command. Other values are ignored, and
        /// state must not be null. Both use the five-try loop, confirmed by NV_RecState being 1 or
        /// not 1.
        /// </summary>
        private void ChangeCameraRecordMode(string state)
        {
            if (gdGCS.MainView.MavInterface.BaseStream.IsOpen)
            {
                if (state.Equals("ON"))
                {
                    for (int attempt = 5; attempt > 0; attempt--)
                    {
                        gdGCS.MainView.MavInterface.doCommandFast(MAVLink.MAV_CMD.DO_DIGICAM_CONTROL, 2, 1, 0, 0, 0, 0, 0);
                        if (gdGCS.MainView.MavInterface.MAV.cs.NV_RecState == 1)
                        {
                            break;
                        }
                        Thread.Sleep(50);
                    }
                }
                if (state.Equals("OFF"))
                {
                    for (int attempt = 5; attempt > 0; attempt--)
                    {
                        gdGCS.MainView.MavInterface.doCommandFast(MAVLink.MAV_CMD.DO_DIGICAM_CONTROL, 2, 0, 0, 0, 0, 0, 0);
                        if (gdGCS.MainView.MavInterface.MAV.cs.NV_RecState != 1)
                        {
                            break;
                        }
                        Thread.Sleep(50);
                    }
                }
            }
        }

        /// <summary>
        /// Maps x linearly from the input range to the output range. The input bounds may be
        /// reversed, but they must differ or the float division yields infinity or NaN.
        /// </summary>
        private float map(float x, float in_min, float in_max, float out_min, float out_max)
        {
            return (x - in_min) * (out_max - out_min) / (in_max - in_min) + out_min;
        }

        /// <summary>
        /// Maps the 0–100 zoomLevel inversely onto the active sensor's range. For visible, 100
        /// gives 1.5, 0 gives 60 and 50 gives 30.75. For infrared, 50 gives 8 + 24 × 0.5 = 20.
        /// Values outside 0–100 go beyond the range.
        /// </summary>
        private void ChangeCameraZoom(int zoomLevel)
        {
            const float ZOOM_IN_VISIBLE = 1.5f;
            const float ZOOM_OUT_VISIBLE = 60.0f;
            const float ZOOM_IN_INFRARED = 8.0f;
            const float ZOOM_OUT_INFRARED = 32.0f;

            float in_min = ZOOM_IN_VISIBLE;
            float in_max = ZOOM_OUT_VISIBLE;
            if (gdGCS.MainView.MavInterface.MAV.cs.NV_SensorState == 1)
            {
                in_min = ZOOM_IN_INFRARED;
                in_max = ZOOM_OUT_INFRARED;
            }

            float zoomOutLevel = map(zoomLevel, 100, 0, in_min, in_max);

            gdGCS.MainView.MavInterface.doCommandFast(MAVLink.MAV_CMD.DO_DIGICAM_CONTROL, 4, zoomOutLevel, 0, 0, 0, 0, 0);

        }

        /// <summary>
        /// Each marker setter redraws only when the value changes, so assigning the same point
        /// twice causes no redraw.
        /// </summary>
        private PointLatLng CameraMarker
        {
            get
            {
                return cameraMarker;
            }
            set
            {
                if (cameraMarker != value)
                {
                    cameraMarker = value;
                    UpdateMapMarkers();
                }
            }
        }

        private PointLatLng CommandMarker
        {
            get
            {
                return commandMarker;
            }
            set
            {
                if (commandMarker != value)
                {
                    commandMarker = value;
                    UpdateMapMarkers();
                }
            }
        }

        private PointLatLng AlarmMarker
        {
            get
            {
                return alarmMarker;
            }
            set
            {
                if (alarmMarker != value)
                {
                    alarmMarker = value;
                    UpdateMapMarkers();
                }
            }
        }

        /// <summary>
        /// Rebuilds the overlay from scratch on the UI thread, adding only markers that are not
        /// Empty. The command marker is "L" in blue, the alarm marker "A" in red and the camera
        /// marker "C" in white. The overlay is attached to the map on first use.
        /// </summary>
        private void UpdateMapMarkers()
        {
            Invoke((MethodInvoker)(() =>
            {
                InspireOverlay.Clear();
                if (!gdGCS.MainView._dockMap.GDMap.MapControl.Overlays.Contains(InspireOverlay))
                {
                    gdGCS.MainView._dockMap.GDMap.MapControl.Overlays.Add(InspireOverlay);
                }
                if (commandMarker != PointLatLng.Empty)
                {
                    InspireOverlay.Markers.Add(new GMapMarkerInspireInfo(commandMarker, "L", commandMarkerTooltip, Color.Blue));
                }
                if (alarmMarker != PointLatLng.Empty)
                {
                    InspireOverlay.Markers.Add(new GMapMarkerInspireInfo(alarmMarker, "A", alarmMarkerTooltip, Color.Red));
                }
                if (cameraMarker != PointLatLng.Empty)
                {
                    InspireOverlay.Markers.Add(new GMapMarkerInspireInfo(cameraMarker, "C", string.Empty, Color.White));
                }
            }));
        }
    }
}
