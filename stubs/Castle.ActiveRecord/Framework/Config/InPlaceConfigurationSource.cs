// Stand-in for Castle ActiveRecord's in-place configuration source, which no registry here serves.
using System;
using System.Collections.Generic;

namespace Castle.ActiveRecord.Framework
{
    /// <summary>
    /// Gives the NHibernate properties of the database that a root type names.
    /// </summary>
    public interface IConfigurationSource
    {
        IDictionary<string, string> GetProperties(Type rootType);
    }
}

namespace Castle.ActiveRecord.Framework.Config
{
    /// <summary>
    /// Holds the NHibernate properties of each database, keyed by the root type that names it.
    /// </summary>
    public class InPlaceConfigurationSource : IConfigurationSource
    {
        private readonly Dictionary<Type, IDictionary<string, string>> _Properties = new Dictionary<Type, IDictionary<string, string>>();

        public void Add(Type rootType, IDictionary<string, string> properties)
        {
            _Properties[rootType] = properties;
        }

        public IDictionary<string, string> GetProperties(Type rootType)
        {
            return _Properties[rootType];
        }
    }
}
