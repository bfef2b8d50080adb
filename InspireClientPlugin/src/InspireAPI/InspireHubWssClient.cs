using System;
using System.Collections.Generic;
using InspireClientPlugin.InspireAPI.Config;
using InspireClientPlugin.InspireAPI.Model;
using Newtonsoft.Json.Linq;
using WebSocket4Net;

namespace InspireClientPlugin.InspireAPI
{
    /// <summary>
    /// The hub's notification socket. Events are raised on the socket's thread. A socket that
    /// closes without CloseConnection raises OnAborted instead of OnClose.
    /// </summary>
    public class InspireHubWssClient
    {
        public class HubNotificationEventArgs : EventArgs
        {
            /// <summary>
            /// A WsCommand, a WsCameraCommand, or null when the notification has no command.
            /// </summary>
            public object Command { get; set; }
            public bool DoSnapshot { get; set; }
            /// <summary>
            /// "ON", "OFF", or empty when the notification does not say.
            /// </summary>
            public string CameraRecording { get; set; }
        }

        private WebSocket webSocket;
        private bool closing;

        public event EventHandler OnOpen;
        public event EventHandler OnClose;
        public event EventHandler OnAborted;
        public event EventHandler<HubNotificationEventArgs> OnMessage;

        public void OpenConnection(string uri)
        {
            closing = false;
            webSocket = new WebSocket(uri, customHeaderItems: new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Authorization", "Bearer " + InspireHubConfig.GetToken())
            });
            webSocket.Opened += (s, e) => OnOpen?.Invoke(this, EventArgs.Empty);
            webSocket.Closed += (s, e) => (closing ? OnClose : OnAborted)?.Invoke(this, EventArgs.Empty);
            webSocket.MessageReceived += (s, e) => OnMessage?.Invoke(this, ParseNotification(e.Message));
            webSocket.Open();
        }

        public void CloseConnection()
        {
            closing = true;
            webSocket?.Close();
        }

        /// <summary>
        /// A command that holds cameraCommandName is a camera command, any other a UAV command.
        /// </summary>
        private static HubNotificationEventArgs ParseNotification(string message)
        {
            JObject notification = JObject.Parse(message);
            JObject command = notification["command"] as JObject;
            return new HubNotificationEventArgs
            {
                Command = command == null ? null : command["cameraCommandName"] != null ? command.ToObject<WsCameraCommand>() : (object)command.ToObject<WsCommand>(),
                DoSnapshot = (bool?)notification["doSnapshot"] ?? false,
                CameraRecording = (string)notification["cameraRecording"] ?? string.Empty
            };
        }
    }
}
