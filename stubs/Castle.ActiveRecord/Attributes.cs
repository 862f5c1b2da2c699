// Stand-in for the mapping attributes of Castle ActiveRecord, which no registry here serves.
// Only the members that the Library sets are here; ActiveRecordStarter reads them.
using System;

namespace Castle.ActiveRecord
{
    /// <summary>
    /// Marks a class as mapped onto a table (or view); Where is added to every query of it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ActiveRecordAttribute : Attribute
    {
        public ActiveRecordAttribute(string table)
        {
            Table = table;
        }

        public string Table { get; private set; }

        public string Where { get; set; }
    }

    public enum PrimaryKeyType
    {
        Assigned
    }

    /// <summary>
    /// Marks the identifier property; only assigned keys are known here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
        public PrimaryKeyAttribute(PrimaryKeyType generator)
        {
            Generator = generator;
        }

        public PrimaryKeyAttribute(PrimaryKeyType generator, string column) : this(generator)
        {
            Column = column;
        }

        public PrimaryKeyType Generator { get; private set; }

        public string Column { get; set; }
    }

    /// <summary>
    /// Maps a property onto a column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyAttribute : Attribute
    {
        public PropertyAttribute()
        {
        }

        public PropertyAttribute(string column)
        {
            Column = column;
        }

        public string Column { get; set; }
    }

    /// <summary>
    /// Maps a field onto a column; it is read and written directly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class FieldAttribute : Attribute
    {
        public FieldAttribute(string column)
        {
            Column = column;
        }

        public string Column { get; private set; }
    }
}
