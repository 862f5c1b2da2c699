// Stand-in for the Commons.Collections property set of NVelocity, which no registry here serves.
using System.Collections.Generic;

namespace Commons.Collections
{
    /// <summary>
    /// Engine settings by name; a name added twice keeps its last value.
    /// </summary>
    public class ExtendedProperties
    {
        private readonly Dictionary<string, object> _Properties = new Dictionary<string, object>();

        public void AddProperty(string key, object value)
        {
            _Properties[key] = value;
        }

        public object GetProperty(string key)
        {
            object value;
            return _Properties.TryGetValue(key, out value) ? value : null;
        }
    }
}
