namespace InspireClientPlugin.InspireAPI.Model
{
    /// <summary>
    /// The video session and the last snapshot's address. The hub merges the one that is posted.
    /// </summary>
    internal sealed class MediaStatus : DataEntity<MediaStatus>
    {
        public PropertyValue name { get; set; }
        public PropertyValue videoSession { get; set; }
        public PropertyValue snapshotUrl { get; set; }

        public MediaStatus(string Name)
        {
            name = new PropertyValue() { value = Name };
        }
    }

    /// <summary>
    /// Posted with doSnapshot false once a snapshot request has been handled.
    /// </summary>
    internal sealed class SnapshotStatus : DataEntity<SnapshotStatus>
    {
        public PropertyValue name { get; set; }
        public PropertyValue doSnapshot { get; set; }

        public SnapshotStatus(string Name)
        {
            name = new PropertyValue() { value = Name };
            doSnapshot = new PropertyValue() { value = false };
        }
    }

    /// <summary>
    /// The point of interest that the operator pointed the camera at.
    /// </summary>
    internal sealed class POIStatus : DataEntity<POIStatus>
    {
        public PropertyValue name { get; set; }
        public PropertyStructured location { get; set; }

        public POIStatus(string Name)
        {
            name = new PropertyValue() { value = Name };
            location = new PropertyStructured();
        }
    }
}
