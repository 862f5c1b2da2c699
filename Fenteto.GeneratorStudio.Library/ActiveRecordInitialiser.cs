/*
 * Starts Castle ActiveRecord once per process against SQL Server. It builds the NHibernate
 * settings in code from the given connection string and registers the ActiveRecord types found in
 * this assembly.
 */
using System.Collections.Generic;
using Castle.ActiveRecord;
using Castle.ActiveRecord.Framework.Config;
using System.Reflection;

namespace Fenteto.GeneratorStudio.Library
{
    public static class ActiveRecordInitialiser
    {
        public static bool Initialise(string connectionString)
        {
            // Repeat calls return true at once, so the connection string from the first successful
            // call stays in effect.
            if (ActiveRecordStarter.IsInitialized)
            {
                return true;
            }

            try
            {
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties.Add("connection.driver_class", "NHibernate.Driver.SqlClientDriver");
                properties.Add("dialect", "NHibernate.Dialect.MsSql2000Dialect");
                properties.Add("connection.provider", "NHibernate.Connection.DriverConnectionProvider");
                properties.Add("connection.connection_string", connectionString);

                InPlaceConfigurationSource source = new InPlaceConfigurationSource();
                source.Add(typeof(ActiveRecordBase), properties);

                ActiveRecordStarter.Initialize(Assembly.GetExecutingAssembly(), source);

                return true;
            }
            catch
            {
                // Any exception from configuration or startup becomes false, and the caller gets
                // no other signal.
                return false;
            }
        }
    }
}
