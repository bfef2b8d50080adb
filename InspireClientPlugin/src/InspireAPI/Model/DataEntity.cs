namespace InspireClientPlugin.InspireAPI.Model
{
    /// <summary>
    /// An entity posted to the hub. Its type is the class name, which the hub keys on with the name.
    /// </summary>
    public abstract class DataEntity<T>
    {
        public string type => typeof(T).Name;
    }
}
