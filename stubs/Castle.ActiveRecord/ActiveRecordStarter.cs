// Stand-in for Castle ActiveRecord's starter and mediator, which no registry here serves.
// Initialize writes an NHibernate mapping for every [ActiveRecord] class from its attributes and
// builds the session factory from the properties given for typeof(ActiveRecordBase).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security;
using System.Text;
using Castle.ActiveRecord.Framework;
using NHibernate;
using NHibernate.Cfg;

namespace Castle.ActiveRecord
{
    public static class ActiveRecordStarter
    {
        private static ISessionFactory _SessionFactory;

        public static bool IsInitialized
        {
            get { return _SessionFactory != null; }
        }

        internal static ISessionFactory SessionFactory
        {
            get
            {
                if (_SessionFactory == null)
                {
                    throw new InvalidOperationException("ActiveRecord has not been initialized.");
                }

                return _SessionFactory;
            }
        }

        public static void Initialize(Assembly assembly, IConfigurationSource source)
        {
            Configuration configuration = new Configuration();

            // The mappings quote nothing, so NHibernate need not ask the database for its reserved
            // words while the factory is built.
            configuration.SetProperty("hbm2ddl.keywords", "none");

            foreach (KeyValuePair<string, string> property in source.GetProperties(typeof(ActiveRecordBase)))
            {
                configuration.SetProperty(property.Key, property.Value);
            }

            foreach (Type type in assembly.GetTypes())
            {
                ActiveRecordAttribute record = (ActiveRecordAttribute) Attribute.GetCustomAttribute(type, typeof(ActiveRecordAttribute));

                if (record != null)
                {
                    configuration.AddXml(GetMapping(type, record));
                }
            }

            _SessionFactory = configuration.BuildSessionFactory();
        }

        /// <summary>
        /// One class element: the assigned key, then each mapped property and field.
        /// </summary>
        private static string GetMapping(Type type, ActiveRecordAttribute record)
        {
            StringBuilder xml = new StringBuilder();
            xml.Append("<hibernate-mapping xmlns=\"urn:nhibernate-mapping-2.2\">");
            xml.AppendFormat("<class name=\"{0}\" table=\"{1}\" lazy=\"false\"", Escape(type.AssemblyQualifiedName), Escape(record.Table));

            if (!string.IsNullOrEmpty(record.Where))
            {
                xml.AppendFormat(" where=\"{0}\"", Escape(record.Where));
            }

            xml.Append(">");

            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            foreach (PropertyInfo property in type.GetProperties(flags))
            {
                PrimaryKeyAttribute key = (PrimaryKeyAttribute) Attribute.GetCustomAttribute(property, typeof(PrimaryKeyAttribute));

                if (key != null)
                {
                    // The attribute's Generator is never read, so every key gets the assigned
                    // generator, whereas Castle ActiveRecord maps the generator the attribute
                    // names.
                    xml.AppendFormat("<id name=\"{0}\" column=\"{1}\"><generator class=\"assigned\"/></id>", property.Name, Escape(key.Column ?? property.Name));
                }
            }

            foreach (PropertyInfo property in type.GetProperties(flags))
            {
                PropertyAttribute mapped = (PropertyAttribute) Attribute.GetCustomAttribute(property, typeof(PropertyAttribute));

                if (mapped != null)
                {
                    AppendProperty(xml, property.Name, mapped.Column ?? property.Name, "property");
                }
            }

            foreach (FieldInfo field in type.GetFields(flags))
            {
                FieldAttribute mapped = (FieldAttribute) Attribute.GetCustomAttribute(field, typeof(FieldAttribute));

                if (mapped != null)
                {
                    AppendProperty(xml, field.Name, mapped.Column, "field");
                }
            }

            xml.Append("</class></hibernate-mapping>");
            return xml.ToString();
        }

        private static void AppendProperty(StringBuilder xml, string name, string column, string access)
        {
            xml.AppendFormat("<property name=\"{0}\" column=\"{1}\" access=\"{2}\"/>", name, Escape(column), access);
        }

        private static string Escape(string text)
        {
            return SecurityElement.Escape(text);
        }
    }

    public interface ISessionFactoryHolder
    {
        ISession CreateSession(Type type);

        void ReleaseSession(ISession session);
    }

    public static class ActiveRecordMediator
    {
        /// <summary>
        /// Hands out a new session each time; the caller gives it back through ReleaseSession,
        /// which closes it and its connection.
        /// </summary>
        private class SessionFactoryHolder : ISessionFactoryHolder
        {
            public ISession CreateSession(Type type)
            {
                // The type is ignored and each call opens a new session, even inside a
                // SessionScope; Castle ActiveRecord's holder picks the factory by type and hands
                // out the scope's session while a scope is active.
                return ActiveRecordStarter.SessionFactory.OpenSession();
            }

            public void ReleaseSession(ISession session)
            {
                session.Dispose();
            }
        }

        private static readonly ISessionFactoryHolder _Holder = new SessionFactoryHolder();

        public static ISessionFactoryHolder GetSessionFactoryHolder()
        {
            return _Holder;
        }
    }
}
