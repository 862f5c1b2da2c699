/*
 * Maps one row of INFORMATION_SCHEMA.COLUMNS and turns its SQL type into the strings a code
 * generator needs: a SQL declaration, a C# type name and an NHibernate type name. The key flags
 * are not mapped; Table sets them after it loads its columns. IsIdentity and Description each run
 * a raw query. Each borrows a session from the ActiveRecord session factory holder, uses its
 * connection and releases the session in finally. IsIdentity caches its answer, while Description
 * queries on every read. ActiveRecord must be initialised before any of these members run.
 */
using System;
using System.Collections.Generic;
using Castle.ActiveRecord;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using NHibernate;
using NHibernate.Criterion;
using log4net;

namespace Fenteto.GeneratorStudio.Library.Domain
{
    /// <summary>
    /// The key is Column_Name alone, with values assigned from the view row, so TableName is what
    /// FindAllByTable filters on.
    /// </summary>
    [ActiveRecord("INFORMATION_SCHEMA.COLUMNS")]
    public class Column : ActiveRecordBase<Column>
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(Column));

        [PrimaryKey(PrimaryKeyType.Assigned, "Column_Name")]
        public string Name { get; set; }

        [Property("Column_Default")]
        public string ColumnDefault { get; set; }

        [Property("Table_Name")]
        public string TableName { get; set; }

        [Property("Data_Type")]
        public string DataType { get; set; }

        /// <summary>
        /// Null for types without a length; SqlTypeString puts it in the parentheses for char and
        /// binary types.
        /// </summary>
        [Property("Character_Maximum_Length")]
        public int? CharacterMaximumLength { get; set; }

        /// <summary>
        /// Precision and scale are used only for decimal and numeric in SqlTypeString.
        /// </summary>
        [Property("Numeric_Precision")]
        public int? NumericPrecision { get; set; }

        [Property("Numeric_Scale")]
        public int? NumericScale { get; set; }

        /// <summary>
        /// Raw text from the view, mapped to a field because only the derived bool is exposed.
        /// </summary>
        [Field("Is_Nullable")]
        protected string m_IsNullable;

        public bool IsNullable
        {
            // Exact, case-sensitive match: only "YES" gives true, and null or any other text gives
            // false.
            get { return m_IsNullable == "YES"; }
        }

        public static IList<Column> FindAllByTable(Table table)
        {
            // The criterion names the mapped property TableName, not the view column, and matches
            // on table name only.
            return FindAll(Restrictions.Eq("TableName", table.Name));
        }

        /// <summary>
        /// These three flags are not mapped. They stay false until Table.Columns first loads and
        /// marks them from the constraint queries.
        /// </summary>
        public bool IsPrimaryKey { get; set; }
        public bool IsCompositePrimaryKeyMember { get; set; }
        public bool IsForeignKey { get; set; }

        #region Cached Properties

        /// <summary>
        /// Null means the identity query hasn't run yet; after the first read the answer is kept
        /// for the life of this instance.
        /// </summary>
        private bool? _IsIdentity;

        /// <summary>
        /// Need to get the information from the table itself and not the columns
        /// records as identity is not available in hte INFORMATION_SCHEMA.COLUMNS view.
        /// </summary>
        public bool IsIdentity
        {
            get
            {
                if (!_IsIdentity.HasValue)
                {
                    _IsIdentity = GetIsIdentity();
                }

                return _IsIdentity.Value;
            }
        }

        #endregion 

        /// <summary>
        /// Builds the type as written in a SQL declaration. Fixed-size types return the bare name,
        /// length types append the length, and exact numerics append precision and scale. Example:
        /// varchar with length 50 gives "varchar(50)", and decimal with precision 18 and scale 2
        /// gives "decimal(18,2)". Names are compared case-sensitively, and any unlisted type
        /// throws.
        /// </summary>
        public string SqlTypeString
        {
            get
            {
                if (
                    DataType.Equals("bigint") ||
                    DataType.Equals("int") ||
                    DataType.Equals("smallint") ||
                    DataType.Equals("tinyint") ||
                    DataType.Equals("bit") ||
                    DataType.Equals("datetime") ||
                    DataType.Equals("smalldatetime") ||
                    DataType.Equals("money") ||
                    DataType.Equals("smallmoney") ||
                    DataType.Equals("float") ||
                    DataType.Equals("real") ||
                    DataType.Equals("ntext") ||
                    DataType.Equals("text") ||
                    DataType.Equals("image") ||
                    DataType.Equals("uniqueidentifier") ||
                    DataType.Equals("timestamp") ||
                     DataType.Equals("xml")
                    )
                {
                    return DataType;
                }

                if (
                    DataType.Equals("char") ||
                    DataType.Equals("varchar") ||
                    DataType.Equals("nchar") ||
                    DataType.Equals("nvarchar") ||
                    DataType.Equals("binary") ||
                    DataType.Equals("varbinary")
                    )
                {
                    return String.Format("{0}({1})", DataType, CharacterMaximumLength);
                }

                if (
                    DataType.Equals("decimal") ||
                    DataType.Equals("numeric")
                    )
                {
                    return String.Format("{0}({1},{2})", DataType, NumericPrecision, NumericScale);
                }

                throw new Exception("Unexpected data type: " + DataType);
            }
        }

        /// <summary>
        /// Maps the SQL type to a C# type name and adds "?" for nullable columns only on value
        /// types. Example: a nullable int gives "int?", a nullable nvarchar gives "string", and a
        /// non-nullable datetime gives "DateTime". Unlisted types throw.
        /// </summary>
        public string NetTypeString
        {
            get
            {
                string type = DataType;
                string gen = (IsNullable) ? "?" : "";

                if (type.Equals("bigint")) return "long" + gen;
                if (type.Equals("int")) return "int" + gen;
                if (type.Equals("smallint")) return "short" + gen;
                if (type.Equals("tinyint")) return "byte" + gen;
                if (type.Equals("bit")) return "bool" + gen;
                if (type.Equals("decimal")) return "System.Decimal" + gen;
                if (type.Equals("numeric")) return "System.Decimal" + gen;
                if (type.Equals("money")) return "System.Decimal" + gen;
                if (type.Equals("smallmoney")) return "System.Decimal" + gen;
                if (type.Equals("float")) return "double" + gen;
                if (type.Equals("real")) return "float" + gen;
                if (type.Equals("datetime")) return "DateTime" + gen;
                if (type.Equals("smalldatetime")) return "DateTime" + gen;
                // Strings and byte arrays are reference types, so gen is not appended.
                if (type.Equals("varchar")) return "string";
                if (type.Equals("nchar")) return "string";
                if (type.Equals("char")) return "string";
                if (type.Equals("text")) return "string";
                if (type.Equals("nvarchar")) return "string";
                if (type.Equals("ntext")) return "string";
                if (type.Equals("binary")) return "byte[]";
                if (type.Equals("varbinary")) return "byte[]";
                if (type.Equals("image")) return "byte[]";
                // timestamp maps to a 64-bit integer here and in NHibernateTypeString.
                if (type.Equals("timestamp")) return "long" + gen;
                if (type.Equals("uniqueidentifier")) return "Guid" + gen;
                if (type.Equals("xml")) return "string";

                throw new Exception("Unexpected data type: " + DataType);
            }
        }

        /// <summary>
        /// Gives the NHibernate type name for the same set of SQL types; nullability does not
        /// change the result.
        /// </summary>
        public string NHibernateTypeString
        {
            get
            {
                string type = DataType;

                if (type.Equals("bigint")) return "Int64";
                if (type.Equals("int")) return "Int32";
                if (type.Equals("smallint")) return "Int16";
                if (type.Equals("tinyint")) return "Byte";
                if (type.Equals("bit")) return "Boolean";
                if (type.Equals("decimal")) return "Decimal";
                if (type.Equals("numeric")) return "Decimal";
                if (type.Equals("money")) return "Decimal";
                if (type.Equals("smallmoney")) return "Decimal";
                if (type.Equals("float")) return "Double";
                if (type.Equals("real")) return "Single";
                if (type.Equals("datetime")) return "DateTime";
                if (type.Equals("smalldatetime")) return "DateTime";
                if (type.Equals("char")) return "String";
                if (type.Equals("varchar")) return "String";
                if (type.Equals("text")) return "String";
                if (type.Equals("nchar")) return "String";
                if (type.Equals("nvarchar")) return "String";
                if (type.Equals("ntext")) return "String";
                if (type.Equals("binary")) return "Binary";
                if (type.Equals("varbinary")) return "Binary";
                if (type.Equals("image")) return "Binary";
                if (type.Equals("timestamp")) return "Int64";
                if (type.Equals("uniqueidentifier")) return "Guid";
                if (type.Equals("xml")) return "String";

                throw new Exception("Unexpected data type: " + DataType);
            }
        }

        /// <summary>
        /// Returns C# source text for a test against an incoming value named value and the member
        /// named by Name. Example: a non-key int column Age gives "value != Age". A foreign key
        /// CustomerId gives "(CustomerId == null) || (value == null)", which never compares the two
        /// values. NetTypeString is read here, so unlisted types throw from this property too.
        /// </summary>
        public string InequalityTest
        {
            get
            {
                // Foreign keys
                if (IsForeignKey)
                {
                    return "(" + Name + " == null) || (value == null)";
                }

                // Built-in types. Others are likely FK.
                if (NetTypeString.Equals("string") || NetTypeString.Equals("datetime"))
                {
                    return "(" + Name + " == null) || (value == null) || (!value.Equals(" + Name + "))";
                }

                return "value != " + Name;
            }
        }

        /// <summary>
        /// Reads the column's MS_Description extended property under dbo on every access, with no
        /// caching. ExecuteScalar returns null when no property exists, and Convert.ToString turns
        /// that into an empty string.
        /// </summary>
        public string Description
        {
            get
            {
                ISessionFactoryHolder holder = ActiveRecordMediator.GetSessionFactoryHolder();
                ISession session = holder.CreateSession(typeof(ActiveRecordBase));
                IDbConnection connection = session.Connection;

                // The session's connection may come back closed, so it is opened before the
                // command is built.
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                try
                {
                    IDbCommand command = connection.CreateCommand();
                    command.CommandText = "SELECT VALUE FROM ::fn_listextendedproperty ('MS_Description','user','dbo','table',@table,'column',@column)";
                    command.CommandType = CommandType.Text;

                    // PARAM: Table
                    IDbDataParameter param1 = command.CreateParameter();
                    param1.ParameterName = "@table";
                    param1.Value = TableName;
                    command.Parameters.Add(param1);

                    // PARAM: Column
                    IDbDataParameter param2 = command.CreateParameter();
                    param2.ParameterName = "@column";
                    param2.Value = Name;
                    command.Parameters.Add(param2);

                    return Convert.ToString(command.ExecuteScalar());
                }
                catch (SqlException ex)
                {
                    // SQL errors are logged and rethrown; the finally block still releases the
                    // session.
                    _Log.Error(ex.Message, ex);
                    throw;
                }
                finally
                {
                    // Every exit from the try, with a result or an exception, hands the borrowed
                    // session back to the holder.
                    holder.ReleaseSession(session);
                }
            }
        }


        /// <summary>
        /// Asks the server through COLUMNPROPERTY whether TableName.Name is an identity column,
        /// because the view does not expose that. Only a result of 1 counts as true. IsIdentity
        /// calls this once per instance.
        /// </summary>
        private bool GetIsIdentity()
        {
            ISessionFactoryHolder holder = ActiveRecordMediator.GetSessionFactoryHolder();
            ISession session = holder.CreateSession(typeof(ActiveRecordBase));
            IDbConnection connection = session.Connection;

            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            try
            {
                IDbCommand command = connection.CreateCommand();
                command.CommandText = "SELECT COLUMNPROPERTY(object_id(@table), @column, 'IsIdentity')";
                command.CommandType = CommandType.Text;

                // PARAM: Table
                IDbDataParameter param1 = command.CreateParameter();
                param1.ParameterName = "@table";
                param1.Value = TableName;
                command.Parameters.Add(param1);

                // PARAM: Column
                IDbDataParameter param2 = command.CreateParameter();
                param2.ParameterName = "@column";
                param2.Value = Name;
                command.Parameters.Add(param2);

                int ret = Convert.ToInt32(command.ExecuteScalar());

                return ret == 1;
            }
            catch (SqlException ex)
            {
                _Log.Error(ex.Message, ex);
                throw;
            }
            finally
            {
                holder.ReleaseSession(session);
            }
        }
    }
}
