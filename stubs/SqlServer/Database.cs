// Part of the SQL Server stand-in: the database side. It hands the SQL to one SQLite database
// (Mono.Data.Sqlite), translating only what SQLite cannot take: top n, N'' strings, (max), the dbo schema,
// IDENTITY, CLUSTERED, EXEC sp_addextendedproperty and ::fn_listextendedproperty. After every
// change of the schema it builds SQL Server's catalog (sysobjects, syscolumns, sysforeignkeys,
// sysconstraints and INFORMATION_SCHEMA) from SQLite's own tables, views and keys.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// Result column types; the integer ones carry their byte length.
    /// </summary>
    public enum SqlType
    {
        TinyInt = 1,
        SmallInt = 2,
        Int = 4,
        BigInt = 8,
        Bit = 100,
        Float,
        DateTime,
        NVarChar,
        NVarCharMax
    }

    public class Database
    {
        public class Column
        {
            public string Name;
            public SqlType Type;
        }

        /// <summary>
        /// One statement's outcome: a result set (Columns not null) or a count of rows changed.
        /// </summary>
        public class Result
        {
            public List<Column> Columns;
            public List<object[]> Rows;
            public long Count;
        }

        private const string _Catalog = @"
            CREATE TEMP TABLE sysobjects (id INT, name NVARCHAR(128) COLLATE NOCASE, xtype NCHAR(2) COLLATE NOCASE,
                uid SMALLINT, info SMALLINT, status INT, base_schema_ver INT, replinfo INT, parent_obj INT, crdate DATETIME,
                ftcatid TINYINT, schema_ver INT, stats_schema_ver INT, type NCHAR(2) COLLATE NOCASE, userstat TINYINT,
                sysstat TINYINT, indexdel TINYINT, refdate DATETIME, version INT, deltrig INT, instrig INT, updtrig INT,
                seltrig INT, category INT, cache TINYINT);
            CREATE TEMP TABLE syscolumns (id INT, colid SMALLINT, name NVARCHAR(128) COLLATE NOCASE);
            CREATE TEMP TABLE sysforeignkeys (constid INT, fkeyid INT, rkeyid INT, fkey SMALLINT, rkey SMALLINT, keyno SMALLINT);
            CREATE TEMP TABLE sysconstraints (constid INT, id INT, colid SMALLINT, spare1 TINYINT, status INT, actions INT, error INT);
            CREATE TEMP TABLE extended_properties (name NVARCHAR(128) COLLATE NOCASE, value NVARCHAR(7500),
                level0type NVARCHAR(128) COLLATE NOCASE, level0name NVARCHAR(128) COLLATE NOCASE,
                level1type NVARCHAR(128) COLLATE NOCASE, level1name NVARCHAR(128) COLLATE NOCASE,
                level2type NVARCHAR(128) COLLATE NOCASE, level2name NVARCHAR(128) COLLATE NOCASE);
            CREATE TABLE INFORMATION_SCHEMA.COLUMNS (TABLE_CATALOG NVARCHAR(128) COLLATE NOCASE, TABLE_SCHEMA NVARCHAR(128) COLLATE NOCASE,
                TABLE_NAME NVARCHAR(128) COLLATE NOCASE, COLUMN_NAME NVARCHAR(128) COLLATE NOCASE, ORDINAL_POSITION INT,
                COLUMN_DEFAULT NVARCHAR(4000), IS_NULLABLE NVARCHAR(3) COLLATE NOCASE, DATA_TYPE NVARCHAR(128) COLLATE NOCASE,
                CHARACTER_MAXIMUM_LENGTH INT, NUMERIC_PRECISION TINYINT, NUMERIC_SCALE INT);
            CREATE TABLE INFORMATION_SCHEMA.TABLE_CONSTRAINTS (CONSTRAINT_CATALOG NVARCHAR(128) COLLATE NOCASE,
                CONSTRAINT_SCHEMA NVARCHAR(128) COLLATE NOCASE, CONSTRAINT_NAME NVARCHAR(128) COLLATE NOCASE,
                TABLE_CATALOG NVARCHAR(128) COLLATE NOCASE, TABLE_SCHEMA NVARCHAR(128) COLLATE NOCASE,
                TABLE_NAME NVARCHAR(128) COLLATE NOCASE, CONSTRAINT_TYPE NVARCHAR(11) COLLATE NOCASE);
            CREATE TABLE INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE (TABLE_CATALOG NVARCHAR(128) COLLATE NOCASE,
                TABLE_SCHEMA NVARCHAR(128) COLLATE NOCASE, TABLE_NAME NVARCHAR(128) COLLATE NOCASE,
                COLUMN_NAME NVARCHAR(128) COLLATE NOCASE, CONSTRAINT_CATALOG NVARCHAR(128) COLLATE NOCASE,
                CONSTRAINT_SCHEMA NVARCHAR(128) COLLATE NOCASE, CONSTRAINT_NAME NVARCHAR(128) COLLATE NOCASE);";

        private const string _CatalogName = "master";

        /// <summary>
        /// Object ids by name and identity columns ("table.column"), for object_id() and
        /// COLUMNPROPERTY(); one database a process.
        /// </summary>
        private static readonly Dictionary<string, int> _ObjectIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> _IdentityColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private readonly SqliteConnection _Connection;
        private readonly object _Lock = new object();
        private long _SchemaVersion = -1;

        public Database()
        {
            SqliteFunction.RegisterFunction(typeof(ObjectIdFunction));
            SqliteFunction.RegisterFunction(typeof(ColumnPropertyFunction));

            _Connection = new SqliteConnection("Data Source=:memory:");
            _Connection.Open();
            Run("ATTACH ':memory:' AS INFORMATION_SCHEMA", null);
            Run(_Catalog, null);
            RebuildCatalog();
        }

        /// <summary>
        /// Runs a T-SQL script, batch by batch as its GO lines split it.
        /// </summary>
        public void RunScript(string script)
        {
            foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                Execute(batch, new Dictionary<string, object>());
            }
        }

        public List<Result> Execute(string sql, IDictionary<string, object> parameters)
        {
            List<Result> results = new List<Result>();

            lock (_Lock)
            {
                foreach (string statement in SplitStatements(sql))
                {
                    results.Add(ExecuteStatement(statement, parameters));

                    // The catalog tables are a copy that is refilled only when SQLite's main
                    // schema_version has moved after a statement. SQL Server's catalog, by
                    // contrast, always reflects the current schema.
                    long version = Convert.ToInt64(Scalar("PRAGMA main.schema_version"));
                    if (version != _SchemaVersion)
                    {
                        RebuildCatalog();
                    }
                }
            }

            return results;
        }

        #region Translation

        private Result ExecuteStatement(string statement, IDictionary<string, object> parameters)
        {
            Match exec = Regex.Match(statement, @"^\s*EXEC(UTE)?\s+(\[?sys\]?\.)?sp_addextendedproperty\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            if (exec.Success)
            {
                return AddExtendedProperty(exec.Groups[3].Value, parameters);
            }

            string sql = Regex.Replace(statement, @"\[dbo\]\.|\bdbo\.", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"(?<![\w'])N'", "'");
            sql = Regex.Replace(sql, @"\b(NON)?CLUSTERED\b", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\(\s*max\s*\)", "(-1)", RegexOptions.IgnoreCase);
            // IDENTITY is removed along with its seed and increment, so key values come only from
            // whatever SQLite does for that column. SQL Server would generate them from the seed
            // and step. Here the column is only remembered, so that COLUMNPROPERTY can report it.
            sql = TranslateIdentity(sql);
            sql = TranslateListExtendedProperty(sql);

            // Only a TOP that follows the statement's leading SELECT or SELECT DISTINCT becomes a
            // trailing LIMIT. TOP inside a subquery, in UPDATE or DELETE, or with PERCENT reaches
            // SQLite unchanged, whereas SQL Server accepts all of these.
            Match top = Regex.Match(sql, @"^(\s*select\s+(distinct\s+)?)top\s*\(?\s*(\d+|@\w+)\s*\)?", RegexOptions.IgnoreCase);
            if (top.Success)
            {
                sql = top.Groups[1].Value + sql.Substring(top.Length) + " LIMIT " + top.Groups[3].Value;
            }

            Dictionary<string, object> named = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> parameter in parameters)
            {
                if (sql.IndexOf(parameter.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    named[parameter.Key] = parameter.Value;
                }
            }

            using (SqliteCommand command = Command(sql, named))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                Result result = new Result();

                if (reader.FieldCount == 0)
                {
                    result.Count = Math.Max(0, reader.RecordsAffected);
                    return result;
                }

                result.Rows = ReadRows(reader);
                result.Columns = new List<Column>();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // A column's type comes from its declared SQLite type. Where there is none, as
                    // for an expression, it comes from the first non-null value. NVarCharMax is
                    // chosen only if some value in the rows is longer than 4000 characters. SQL
                    // Server instead derives result types from the query, not from the data
                    // returned.
                    result.Columns.Add(new Column { Name = reader.GetName(i), Type = GetType(reader.GetDataTypeName(i), result.Rows, i) });
                }

                result.Count = result.Rows.Count;
                return result;
            }
        }

        /// <summary>
        /// IDENTITY(seed, increment) after a column's type is dropped, and the column is noted.
        /// </summary>
        private static string TranslateIdentity(string sql)
        {
            Match create = Regex.Match(sql, @"^\s*CREATE\s+TABLE\s+\[?(\w+)\]?", RegexOptions.IgnoreCase);

            if (!create.Success)
            {
                return sql;
            }

            Regex identity = new Regex(@"\[?(\w+)\]?(\s+\w+(\s*\([\d\s,]+\))?[^,(]*?)\s+IDENTITY(\s*\(\s*\d+\s*,\s*\d+\s*\))?", RegexOptions.IgnoreCase);

            return identity.Replace(sql, match =>
            {
                _IdentityColumns.Add(create.Groups[1].Value + "." + match.Groups[1].Value);
                return "[" + match.Groups[1].Value + "]" + match.Groups[2].Value;
            });
        }

        /// <summary>
        /// ::fn_listextendedproperty(name, level0 type and name, level1..., level2...) becomes a
        /// subquery of the properties table; a NULL or default argument matches everything.
        /// </summary>
        private static string TranslateListExtendedProperty(string sql)
        {
            return Regex.Replace(sql, @"::\s*fn_listextendedproperty\s*\(([^)]*)\)", match =>
            {
                string[] columns = { "name", "level0type", "level0name", "level1type", "level1name", "level2type", "level2name" };
                List<string> arguments = SplitArguments(match.Groups[1].Value);
                StringBuilder where = new StringBuilder("1 = 1");

                for (int i = 0; i < columns.Length && i < arguments.Count; i++)
                {
                    string argument = Regex.Replace(arguments[i].Trim(), @"^default$", "NULL", RegexOptions.IgnoreCase);
                    where.AppendFormat(" AND ({0} IS NULL OR {1} = {0})", argument, columns[i]);
                }

                return "(SELECT coalesce(level2type, level1type, level0type) AS objtype, coalesce(level2name, level1name, level0name) AS objname, " +
                    "name, value FROM temp.extended_properties WHERE " + where + ")";
            }, RegexOptions.IgnoreCase);
        }

        private Result AddExtendedProperty(string argumentText, IDictionary<string, object> parameters)
        {
            string[] names = { "@name", "@value", "@level0type", "@level0name", "@level1type", "@level1name", "@level2type", "@level2name" };
            Dictionary<string, object> values = new Dictionary<string, object>();
            List<string> arguments = SplitArguments(argumentText);

            foreach (string name in names)
            {
                values[name] = null;
            }

            for (int i = 0; i < arguments.Count; i++)
            {
                string argument = arguments[i].Trim().TrimEnd(';').Trim();
                Match named = Regex.Match(argument, @"^(@\w+)\s*=\s*(.*)$", RegexOptions.Singleline);
                string name = named.Success ? named.Groups[1].Value.ToLowerInvariant() : names[i];
                string value = named.Success ? named.Groups[2].Value.Trim() : argument;
                object parameter;

                if (!values.ContainsKey(name))
                {
                    continue;
                }

                if (value.StartsWith("@") && parameters.TryGetValue(value, out parameter))
                {
                    values[name] = parameter;
                }
                else if (Regex.IsMatch(value, @"^N?'"))
                {
                    value = value.Substring(value.IndexOf('\'') + 1);
                    values[name] = value.Substring(0, value.Length - 1).Replace("''", "'");
                }
            }

            // A second property with the same name on the same object is simply inserted again
            // here. SQL Server raises an error when the property already exists.
            using (SqliteCommand command = Command("INSERT INTO temp.extended_properties VALUES (" + string.Join(", ", names) + ")", values))
            {
                return new Result { Count = command.ExecuteNonQuery() };
            }
        }

        #endregion

        #region Catalog

        /// <summary>
        /// Fills the catalog tables anew from sqlite_master and the table_info and foreign_key_list
        /// pragmas of every table and view.
        /// </summary>
        private void RebuildCatalog()
        {
            foreach (string table in new[] { "temp.sysobjects", "temp.syscolumns", "temp.sysforeignkeys", "temp.sysconstraints", "INFORMATION_SCHEMA.COLUMNS", "INFORMATION_SCHEMA.TABLE_CONSTRAINTS", "INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE" })
            {
                Run("DELETE FROM " + table, null);
            }

            _ObjectIds.Clear();
            List<object[]> objects = Rows("SELECT rowid, name, type FROM main.sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%'", null);
            // crdate and refdate get the time of the latest rebuild. Every object therefore shows
            // the same date, and that date changes after any schema change. SQL Server keeps each
            // object's own creation time.
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

            foreach (object[] o in objects)
            {
                _ObjectIds[(string) o[1]] = Convert.ToInt32(o[0]);
                string xtype = (string) o[2] == "table" ? "U" : "V";
                Run("INSERT INTO temp.sysobjects VALUES (@id, @name, @xtype, 1, 0, 0, 0, 0, 0, @now, 0, 0, 0, @xtype, 0, 0, 0, @now, 0, 0, 0, 0, 0, 0, 0)",
                    Parameters("@id", o[0], "@name", o[1], "@xtype", xtype, "@now", now));
            }

            foreach (object[] o in objects)
            {
                AddColumns(Convert.ToInt32(o[0]), (string) o[1]);
            }

            foreach (object[] o in objects)
            {
                AddForeignKeys(Convert.ToInt32(o[0]), (string) o[1]);
            }

            _SchemaVersion = Convert.ToInt64(Scalar("PRAGMA main.schema_version"));
        }

        private void AddColumns(int id, string table)
        {
            List<string> primaryKey = new List<string>();

            foreach (object[] c in Rows("SELECT cid, name, type, \"notnull\", dflt_value, pk FROM pragma_table_info(@table) ORDER BY cid", Parameters("@table", table)))
            {
                string name = (string) c[1];
                Match type = Regex.Match(Convert.ToString(c[2]).Trim().ToLowerInvariant(), @"^(\w+)\s*(\(\s*(-?\d+)\s*(,\s*(\d+)\s*)?\))?");
                string dataType = type.Success ? type.Groups[1].Value : "sql_variant";
                object length = null, precision = null, scale = null;

                if (Regex.IsMatch(dataType, "char|binary"))
                {
                    length = type.Groups[3].Success ? int.Parse(type.Groups[3].Value) : 1;
                }
                else if (dataType == "decimal" || dataType == "numeric")
                {
                    precision = type.Groups[3].Success ? int.Parse(type.Groups[3].Value) : 18;
                    scale = type.Groups[5].Success ? int.Parse(type.Groups[5].Value) : 0;
                }
                else if (dataType.EndsWith("int"))
                {
                    precision = dataType == "bigint" ? 19 : dataType == "int" ? 10 : dataType == "smallint" ? 5 : 3;
                    scale = 0;
                }

                bool isKey = Convert.ToInt32(c[5]) > 0;
                if (isKey)
                {
                    primaryKey.Add(name);
                }

                Run("INSERT INTO temp.syscolumns VALUES (@id, @colid, @name)", Parameters("@id", id, "@colid", Convert.ToInt32(c[0]) + 1, "@name", name));
                Run("INSERT INTO INFORMATION_SCHEMA.COLUMNS VALUES (@catalog, 'dbo', @table, @name, @colid, @default, @nullable, @type, @length, @precision, @scale)",
                    Parameters("@catalog", _CatalogName, "@table", table, "@name", name, "@colid", Convert.ToInt32(c[0]) + 1, "@default", c[4],
                        "@nullable", Convert.ToInt32(c[3]) != 0 || isKey ? "NO" : "YES", "@type", dataType, "@length", length, "@precision", precision, "@scale", scale));
            }

            if (primaryKey.Count > 0)
            {
                // The primary key is always named PK_ plus the table name, for example PK_Orders,
                // whatever name the DDL gave it. SQL Server keeps a declared constraint name.
                string constraint = "PK_" + table;
                AddConstraint(id * 1000, id, primaryKey.Count == 1 ? ColumnId(id, primaryKey[0]) : 0, 1, primaryKey.Count, table, constraint, "PRIMARY KEY", primaryKey);
            }
        }

        private void AddForeignKeys(int id, string table)
        {
            Dictionary<int, List<string>> keys = new Dictionary<int, List<string>>();

            foreach (object[] f in Rows("SELECT id, seq, \"table\", \"from\", \"to\" FROM pragma_foreign_key_list(@table) ORDER BY id, seq", Parameters("@table", table)))
            {
                int key = Convert.ToInt32(f[0]);
                int seq = Convert.ToInt32(f[1]);
                int referenced;

                if (!_ObjectIds.TryGetValue((string) f[2], out referenced))
                {
                    continue;
                }

                object rkey = f[4] is string
                    ? ColumnId(referenced, (string) f[4])
                    : Scalar("SELECT cid + 1 FROM pragma_table_info(@table) WHERE pk = @seq", Parameters("@table", f[2], "@seq", seq + 1));

                Run("INSERT INTO temp.sysforeignkeys VALUES (@constid, @fkeyid, @rkeyid, @fkey, @rkey, @keyno)",
                    Parameters("@constid", id * 1000 + key + 1, "@fkeyid", id, "@rkeyid", referenced, "@fkey", ColumnId(id, (string) f[3]), "@rkey", rkey, "@keyno", seq + 1));

                if (!keys.ContainsKey(key))
                {
                    keys[key] = new List<string>();
                }
                keys[key].Add((string) f[3]);
            }

            foreach (KeyValuePair<int, List<string>> key in keys)
            {
                // Foreign keys are named FK_, the table, and SQLite's key id plus one, for example
                // FK_Orders_1 for key id 0. Any name the DDL declared is not used, although SQL
                // Server would keep it.
                AddConstraint(id * 1000 + key.Key + 1, id, key.Value.Count == 1 ? ColumnId(id, key.Value[0]) : 0, 3, key.Value.Count, table,
                    "FK_" + table + "_" + (key.Key + 1), "FOREIGN KEY", key.Value);
            }
        }

        /// <summary>
        /// sysconstraints status: the kind (1 primary key, 3 foreign key) plus 16 for a column
        /// constraint or 32 for a table constraint.
        /// </summary>
        private void AddConstraint(int constid, int id, int colid, int kind, int count, string table, string name, string type, List<string> columns)
        {
            Run("INSERT INTO temp.sysconstraints VALUES (@constid, @id, @colid, 0, @status, 0, 0)",
                Parameters("@constid", constid, "@id", id, "@colid", colid, "@status", kind | (count == 1 ? 16 : 32)));
            Run("INSERT INTO INFORMATION_SCHEMA.TABLE_CONSTRAINTS VALUES (@catalog, 'dbo', @name, @catalog, 'dbo', @table, @type)",
                Parameters("@catalog", _CatalogName, "@name", name, "@table", table, "@type", type));

            foreach (string column in columns)
            {
                Run("INSERT INTO INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE VALUES (@catalog, 'dbo', @table, @column, @catalog, 'dbo', @name)",
                    Parameters("@catalog", _CatalogName, "@table", table, "@column", column, "@name", name));
            }
        }

        private int ColumnId(int id, string column)
        {
            return Convert.ToInt32(Scalar("SELECT colid FROM temp.syscolumns WHERE id = @id AND name = @name", Parameters("@id", id, "@name", column)));
        }

        #endregion

        #region SQLite helpers

        /// <summary>
        /// The declared type where SQLite has one, else the type of the values themselves.
        /// </summary>
        private static SqlType GetType(string declared, List<object[]> rows, int index)
        {
            string type = (declared ?? "").ToLowerInvariant();

            if (type == "")
            {
                foreach (object[] row in rows)
                {
                    if (!(row[index] is DBNull))
                    {
                        type = row[index] is long || row[index] is int ? "bigint" : row[index] is double ? "float" : row[index] is DateTime ? "datetime" : "nvarchar";
                        break;
                    }
                }
            }

            if (type.StartsWith("tinyint")) return SqlType.TinyInt;
            if (type.StartsWith("smallint")) return SqlType.SmallInt;
            if (type.StartsWith("bigint")) return SqlType.BigInt;
            if (type.Contains("int")) return SqlType.Int;
            if (type.StartsWith("bit") || type.StartsWith("bool")) return SqlType.Bit;
            if (type.Contains("date") || type.Contains("time")) return SqlType.DateTime;
            if (Regex.IsMatch(type, "real|floa|doub|dec|num|money")) return SqlType.Float;

            foreach (object[] row in rows)
            {
                if (Convert.ToString(row[index]).Length > 4000)
                {
                    return SqlType.NVarCharMax;
                }
            }

            return SqlType.NVarChar;
        }

        private static Dictionary<string, object> Parameters(params object[] namesAndValues)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                parameters[(string) namesAndValues[i]] = namesAndValues[i + 1];
            }

            return parameters;
        }

        private SqliteCommand Command(string sql, Dictionary<string, object> parameters)
        {
            SqliteCommand command = new SqliteCommand(sql, _Connection);

            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                }
            }

            return command;
        }

        private void Run(string sql, Dictionary<string, object> parameters)
        {
            using (SqliteCommand command = Command(sql, parameters))
            {
                command.ExecuteNonQuery();
            }
        }

        private object Scalar(string sql, Dictionary<string, object> parameters = null)
        {
            using (SqliteCommand command = Command(sql, parameters))
            {
                return command.ExecuteScalar();
            }
        }

        private List<object[]> Rows(string sql, Dictionary<string, object> parameters)
        {
            using (SqliteCommand command = Command(sql, parameters))
            using (IDataReader reader = command.ExecuteReader())
            {
                return ReadRows(reader);
            }
        }

        private static List<object[]> ReadRows(IDataReader reader)
        {
            List<object[]> rows = new List<object[]>();

            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }

            return rows;
        }

        /// <summary>
        /// Splits at the separators that stand outside quotes, brackets and parentheses.
        /// </summary>
        private static List<string> Split(string text, char separator, bool nested)
        {
            List<string> parts = new List<string>();
            StringBuilder part = new StringBuilder();
            char quote = '\0';
            int depth = 0;

            foreach (char c in text)
            {
                if (quote != '\0')
                {
                    if (c == quote)
                    {
                        quote = '\0';
                    }
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == '[')
                {
                    quote = ']';
                }
                else if (nested && c == '(')
                {
                    depth++;
                }
                else if (nested && c == ')')
                {
                    depth--;
                }
                else if (c == separator && depth == 0)
                {
                    parts.Add(part.ToString());
                    part.Length = 0;
                    continue;
                }

                part.Append(c);
            }

            parts.Add(part.ToString());
            return parts;
        }

        private static List<string> SplitStatements(string sql)
        {
            List<string> statements = new List<string>();

            foreach (string statement in Split(Regex.Replace(sql, @"--[^\n]*", ""), ';', false))
            {
                if (statement.Trim().Length > 0)
                {
                    statements.Add(statement);
                }
            }

            return statements;
        }

        private static List<string> SplitArguments(string text)
        {
            return Split(text, ',', true);
        }

        #endregion

        /// <summary>
        /// object_id(name): the id of a table or view, or NULL.
        /// </summary>
        [SqliteFunction(Name = "object_id", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class ObjectIdFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                int id;
                // Only tables and views of the main database are known, looked up after brackets
                // and dbo. are removed. A constraint, a procedure or a name in another schema
                // gives NULL here, while SQL Server's object_id resolves those too.
                string name = Regex.Replace(Convert.ToString(args[0]), @"\[dbo\]\.|\bdbo\.|[\[\]]", "", RegexOptions.IgnoreCase);
                return _ObjectIds.TryGetValue(name, out id) ? (object) id : DBNull.Value;
            }
        }

        /// <summary>
        /// COLUMNPROPERTY(id, column, 'IsIdentity'): 1 or 0, NULL for an unknown object or property.
        /// </summary>
        [SqliteFunction(Name = "COLUMNPROPERTY", Arguments = 3, FuncType = FunctionType.Scalar)]
        private class ColumnPropertyFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                // Any property other than IsIdentity gives NULL here. SQL Server also answers
                // other properties, such as AllowsNull.
                if (args[0] is DBNull || !"IsIdentity".Equals(Convert.ToString(args[2]), StringComparison.OrdinalIgnoreCase))
                {
                    return DBNull.Value;
                }

                foreach (KeyValuePair<string, int> o in _ObjectIds)
                {
                    if (o.Value == Convert.ToInt32(args[0]))
                    {
                        return _IdentityColumns.Contains(o.Key + "." + args[1]) ? 1 : 0;
                    }
                }

                return DBNull.Value;
            }
        }
    }
}
