// Stand-in for NVelocity's context, which no registry here serves.
using System;
using System.Collections.Generic;
using NVelocity.Context;

namespace NVelocity
{
    /// <summary>
    /// Names are matched ignoring case; Put returns the value the name held before.
    /// </summary>
    public class VelocityContext : IContext
    {
        private readonly Dictionary<string, object> _Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object Put(string key, object value)
        {
            object old = Get(key);
            _Values[key] = value;
            return old;
        }

        public object Get(string key)
        {
            object value;
            return _Values.TryGetValue(key, out value) ? value : null;
        }
    }
}
