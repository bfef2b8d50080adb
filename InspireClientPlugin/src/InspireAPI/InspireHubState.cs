/*
 * Keeps the UAV's last known state in one shared instance and sends it to the hub as typed
 * entities, along with media, snapshot and point-of-interest updates. PostUavStatus copies every
 * state property into a UAVStatus at the moment of the call. The other posts build a small status
 * that holds only the UAV name and the one property that changed. Every post goes through Post,
 * which serializes the entity and sends it to the configured endpoint's /entities path with the
 * configured bearer token.
 */
using System;
using System.Net;
using InspireClientPlugin.InspireAPI.Config;
using InspireClientPlugin.InspireAPI.Model;
using Newtonsoft.Json;
using Utilities;

namespace InspireClientPlugin.InspireAPI
{
    /// <summary>
    /// The UAV's last known state and the posts of its statuses to the hub. Each post blocks its
    /// caller until the hub answers; a failed post is only logged.
    /// </summary>
    public sealed class InspireHubState
    {
        /// <summary>
        /// One shared instance; the private constructor keeps callers from making others.
        /// </summary>
        public static InspireHubState Instance { get; } = new InspireHubState();

        /// <summary>
        /// Null properties are left out of the JSON. A MediaStatus that sets only videoSession
        /// therefore sends no snapshotUrl key, and the hub's merge keeps the value it already
        /// stored.
        /// </summary>
        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        private InspireHubState() { }

        /// <summary>
        /// Until they are set, both points are posted as longitude 0, latitude 0, altitude 0.
        /// </summary>
        public PointLatLngAlt Location { get; set; } = PointLatLngAlt.Zero;
        public PointLatLngAlt HomePosition { get; set; } = PointLatLngAlt.Zero;
        public float Heading { get; set; }
        public float GroundSpeed { get; set; }
        public float VerticalSpeed { get; set; }
        public string FlightStatus { get; set; }
        public bool IsRecording { get; set; }
        public bool IsArmed { get; set; }
        public float Fuel { get; set; }

        public void PostUavStatus()
        {
            // The name goes with the entity type to pick the hub record that this post merges
            // into.
            UAVStatus status = new UAVStatus(InspireHubConfig.GetUavName());
            status.location.value = GeoPoint.From(Location);
            status.homePosition.value = GeoPoint.From(HomePosition);
            status.heading.value = Heading;
            status.groundSpeed.value = GroundSpeed;
            status.verticalSpeed.value = VerticalSpeed;
            status.flightStatus.value = FlightStatus;
            status.isRecordingVideo.value = IsRecording;
            status.isArmed.value = IsArmed;
            status.fuel.value = Fuel;
            Post(status);
        }

        public void PostMediaStatusVideo(string session)
        {
            Post(new MediaStatus(InspireHubConfig.GetUavName()) { videoSession = new PropertyValue() { value = session } });
        }

        public void PostMediaStatusSnapshot(string url)
        {
            Post(new MediaStatus(InspireHubConfig.GetUavName()) { snapshotUrl = new PropertyValue() { value = url } });
        }

        public void PostSnapshotStatus()
        {
            Post(new SnapshotStatus(InspireHubConfig.GetUavName()));
        }

        public void PostPOIStatus(float lat, float lon)
        {
            POIStatus status = new POIStatus(InspireHubConfig.GetUavName());
            // Altitude is fixed at 0, so lat 45.5 and lon 7.5 give the coordinates [7.5, 45.5, 0].
            status.location.value = GeoPoint.From(new PointLatLngAlt(lat, lon, 0));
            Post(status);
        }

        private void Post(object entity)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.Authorization] = "Bearer " + InspireHubConfig.GetToken();
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // UploadString sends a POST and waits for the reply; an error status or a
                    // failed connection raises WebException.
                    client.UploadString(InspireHubConfig.GetEndpoint() + "/entities", JsonConvert.SerializeObject(entity, jsonSettings));
                }
            }
            catch (WebException e)
            {
                // Any other exception is not caught here and reaches the caller.
                Console.WriteLine("Inspire hub post failed: " + e.Message);
            }
        }
    }
}
