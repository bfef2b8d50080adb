namespace InspireClientPlugin.InspireAPI.Model
{
    /// <summary>
    /// A UAV command from the hub, such as RETURN, LAND, FLY_TO_POI or ALARM.
    /// </summary>
    public class WsCommand
    {
        public string commandName { get; set; }
        public GeoPoint uavPosition { get; set; }
    }

    /// <summary>
    /// A camera command from the hub, such as POI, STOW or LOOK_TO_GROUND, with the sensor
    /// (VISIBLE or INFRARED) and the zoom level 0..100.
    /// </summary>
    public class WsCameraCommand
    {
        public string cameraCommandName { get; set; }
        public GeoPoint cameraPosition { get; set; }
        public string cameraImageMode { get; set; }
        public float zoomLevel { get; set; }
    }
}
