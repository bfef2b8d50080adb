/*
 * Runs the host window on its own STA thread and adds a started dock for the tests to share. Ui
 * marshals reads and clicks onto that thread with Control.Invoke, and Field reads private fields
 * by reflection. Notify posts notifications to the hub, and Eventually polls a condition until it
 * holds. The static constructor redirects the process console into one buffer, so the stubs'
 * printed actions can be read back through Output.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using gdGCS;
using InspireClientPlugin;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    /// <summary>
    /// The stand-in host window on its own UI thread, with a dock whose client is started, the
    /// settings pointed at the stand-ins that tests/run.sh starts, and the console captured.
    /// </summary>
    public sealed class InspireHost
    {
        /// <summary>
        /// Notify posts to Hub/notifications/test-uav with Token as a bearer token.
        /// </summary>
        public const string Hub = "http://127.0.0.1:5080", Token = "inspire-dev-token", UavId = "test-uav";
        private static readonly StringBuilder output = new StringBuilder();
        /// <summary>
        /// The synchronized writer locks on itself, so Output reads the buffer under the same lock
        /// that writers on other threads take.
        /// </summary>
        private static readonly TextWriter console = TextWriter.Synchronized(new StringWriter(output));

        public MainView Host;
        public InspireClientDock Dock;

        static InspireHost()
        {
            Console.SetOut(console);
        }

        public InspireHost()
        {
            ManualResetEventSlim shown = new ManualResetEventSlim();
            Thread ui = new Thread(() =>
            {
                Host = new MainView();
                MainView.MavInterface.BaseStream.IsOpen = true;
                VehicleState vehicle = MainView.MavInterface.MAV.cs;
                vehicle.VehicleLatitude = 45.5;
                vehicle.VehicleLongitude = 9.2;
                vehicle.VehicleAltitude = 120;
                vehicle.IsVehicleArmed = true;
                Host.Shown += (s, e) => shown.Set();
                Application.Run(Host);
            });
            // WinForms needs an STA thread, and a background thread does not keep the test process
            // alive after the run.
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            // Invoke needs the window's handle, so nothing is marshalled before Shown fires.
            shown.Wait();
            Dock = AddDock();
            Click(Dock, "BTN_StartInspireClient");
            Eventually(() => Messages(Dock).Contains("Inspire connection opened."));
        }

        public static string Output
        {
            get { lock (console) return output.ToString(); }
        }

        public static string HubLog => ReadShared(Environment.GetEnvironmentVariable("HUB_LOG"));

        public InspireClientDock AddDock() => Ui(() =>
        {
            InspireClientDock dock = new InspireClientDock { Dock = DockStyle.Right };
            Host.Controls.Add(dock);
            return dock;
        });

        public T Ui<T>(Func<T> read) => (T)Host.Invoke(read);

        public void Click(Control owner, string buttonField) => Ui(() => { Field<Button>(owner, buttonField).PerformClick(); return 0; });

        public string Messages(InspireClientDock dock) => Ui(() => Field<TextBox>(dock, "TB_Messages").Text);

        public static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        public static void Notify(string notification)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.Authorization] = "Bearer " + Token;
                client.UploadString(Hub + "/notifications/" + UavId, notification);
            }
        }

        /// <summary>
        /// FileShare.ReadWrite lets the log be read while the hub still has it open for writing.
        /// </summary>
        public static string ReadShared(string path)
        {
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Splitting on the part gives one piece more than its non-overlapping occurrences. For
        /// example, "abab" split on "ab" gives three pieces, so the count is 2.
        /// </summary>
        public static int Count(string text, string part) => text.Split(new[] { part }, StringSplitOptions.None).Length - 1;

        public static void Eventually(Func<bool> condition, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(100);
            }
            // Checks once more after the deadline, so a condition that turns true at the last
            // moment passes and one that never does fails the test.
            Assert.True(condition());
        }
    }
}
