/*
 * Holds one named UAV's telemetry as property wrappers, one per reported field, under the
 * DataEntity base.
 */
namespace InspireClientPlugin.InspireAPI.Model
{
    internal sealed class UAVStatus : DataEntity<UAVStatus>
    {
        public PropertyValue name { get; set; }
        /// <summary>
        /// Location and home position use the structured wrapper, while the scalar readings use the
        /// plain value wrapper.
        /// </summary>
        public PropertyStructured location { get; set; }
        public PropertyStructured homePosition { get; set; }
        public PropertyValue heading { get; set; }
        public PropertyValue groundSpeed { get; set; }
        public PropertyValue verticalSpeed { get; set; }
        public PropertyValue flightStatus { get; set; }
        public PropertyValue isRecordingVideo { get; set; }
        public PropertyValue isArmed { get; set; }
        public PropertyValue fuel { get; set; }

        /// <summary>
        /// Only the name receives a value; every other property starts as an empty wrapper, so
        /// callers can set its fields without a null check.
        /// </summary>
        public UAVStatus(string Name)
        {
            name = new PropertyValue() 
            { 
                value = Name
            };

            location = new PropertyStructured();
            homePosition = new PropertyStructured();
            heading = new PropertyValue();
            groundSpeed = new PropertyValue();
            verticalSpeed = new PropertyValue();
            flightStatus = new PropertyValue();
            isRecordingVideo = new PropertyValue();
            isArmed = new PropertyValue();
            fuel = new PropertyValue();
        }
    }
}
