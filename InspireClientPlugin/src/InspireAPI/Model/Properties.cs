using Utilities;

namespace InspireClientPlugin.InspireAPI.Model
{
    public class PropertyValue
    {
        public string type => "Property";
        public object value { get; set; }
    }

    /// <summary>
    /// A location property of an entity.
    /// </summary>
    public class PropertyStructured
    {
        public string type => "GeoProperty";
        public GeoPoint value { get; set; }
    }

    /// <summary>
    /// A GeoJSON point: coordinates are longitude, latitude and, when present, altitude.
    /// </summary>
    public class GeoPoint
    {
        public string type { get; set; } = "Point";
        public double[] coordinates { get; set; }

        public static GeoPoint From(PointLatLngAlt point) => new GeoPoint { coordinates = new[] { point.Lng, point.Lat, point.Alt } };

        public PointLatLngAlt GetTargetPoint() => new PointLatLngAlt(coordinates[1], coordinates[0], coordinates.Length > 2 ? coordinates[2] : 0);
    }
}
