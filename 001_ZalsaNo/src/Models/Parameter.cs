namespace FlurryWP8SDK.Models
{
    /// <summary>
    /// A name and value pair sent with an event.
    /// </summary>
    public class Parameter
    {
        public Parameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
