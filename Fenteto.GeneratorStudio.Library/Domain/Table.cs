/*
 * Maps the tables and views listed in sysobjects and builds, on demand, the per-table metadata the
 * generator reads. Columns loads this table's Column rows once, then two constraint queries set
 * primary, composite and foreign key flags on those same objects. ParentTables and ChildTables
 * walk ForeignKey records plus a sysforeignkeys and syscolumns join. They describe each
 * relationship as a ReferencedTableInfo whose third argument is a column of this table and whose
 * fourth is a column of the other table. Every raw query borrows a session from the ActiveRecord
 * session factory holder, uses its connection and releases it in finally.
 */
using System;
using System.Collections.Generic;
using Castle.ActiveRecord;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Collections;
using NHibernate;
using NHibernate.Criterion;
using System.Xml.Serialization;
using log4net;

namespace Fenteto.GeneratorStudio.Library.Domain
{
    /// <summary>
    /// Rows are limited to xtype u or v, and two objects are excluded by name, so only user tables
    /// and views load.
    /// </summary>
    [Serializable]
    [ActiveRecord("sysobjects", Where = "xtype IN ('u','v') AND [name] != 'sysdiagrams' AND [name] != 'dtproperties'")]
    public class Table : ActiveRecordBase<Table>
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(Table));

        /// <summary>
        /// Null until Columns is first read; after that the same list, with key flags set, is
        /// returned every time.
        /// </summary>
        private IList<Column> _Columns = null;

        /// <summary>
        /// Both relationship lists are null until first read and are kept afterwards; nothing in
        /// this class resets them.
        /// </summary>
        private IList<ReferencedTableInfo> _ChildTables = null;
        private IList<ReferencedTableInfo> _ParentTables = null;

        /// <summary>
        /// The sysobjects id; the foreign-key lookups compare it with ForeignKeyId and
        /// ReferenceKeyId.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Assigned, "id")]
        public int Id { get; set; }

        [Property("name")]
        public string Name { get; set; }

        [Property("xtype")]
        public string XType { get; set; }

        [Property("uid")]
        public int UserId { get; set; }

        [Property("info")]
        public int Info { get; set; }

        [Property("status")]
        public int Status { get; set; }

        [Property("base_schema_ver")]
        public int BaseSchemaVersion { get; set; }

        [Property("replinfo")]
        public int ReplInfo { get; set; }

        [Property("parent_obj")]
        public int ParentObj { get; set; }

        [Property("crdate")]
        public DateTime CreatedDate { get; set; }

        [Property("ftcatid")]
        public byte FtCatId { get; set; }

        [Property("schema_ver")]
        public int SchemaVersion { get; set; }

        [Property("stats_schema_ver")]
        public int StatisticsSchemaVersion { get; set; }

        [Property("type")]
        public string Type { get; set; }

        [Property("userstat")]
        public byte UserStat { get; set; }

        [Property("sysstat")]
        public byte SysStat { get; set; }

        [Property("indexdel")]
        public byte IndexDel { get; set; }

        [Property("refdate")]
        public DateTime RefDate { get; set; }
        
        [Property("version")]
        public int Version { get; set; }

        [Property("deltrig")]
        public int DeleteTrigger { get; set; }

        [Property("instrig")]
        public int InsertTrigger { get; set; }
 
        [Property("updtrig")]
        public int UpdateTrigger { get; set; }

        [Property("seltrig")]
        public int SelectTrigger { get; set; }

        [Property("category")]
        public int Category { get; set; }

        [Property("cache")]
        public byte Cache { get; set; }
    
        /// <summary>
        /// Created with the instance and never replaced; it has no mapped column.
        /// </summary>
        private readonly TableSettings _Settings = new TableSettings();

        public IList<Column> Columns
        {
            get
            {
                // The scope wraps the whole getter, so a scope is opened and disposed even when
                // the list is already cached.
                using (new SessionScope(FlushAction.Auto))
                {
                    if (_Columns == null)
                    {
                        // We need to cache these as they are expensive to get.
                        _Columns = Column.FindAllByTable(this);

                        // Both key passes iterate Columns. This works only because _Columns is
                        // already assigned; run before that, the getter would recurse into itself.
                        SetPrimaryAndCompositeKeys();
                        SetForeignAndCompositeKeys();
                    }
                }

                return _Columns;
            }
        }

        public IList<ReferencedTableInfo> ChildTables
        {
            get
            {
                if (_ChildTables == null)
                {
                    // The empty list must exist before FetchChildTables runs, because that method
                    // reads ChildTables. With the field still null, the getter would call it again
                    // without end.
                    _ChildTables = new List<ReferencedTableInfo>();

                    FetchChildTables();
                }

                return _ChildTables;
            }
        }

        public IList<ReferencedTableInfo> ParentTables
        {
            get
            {
                if (_ParentTables == null)
                {
                    // Same ordering need as ChildTables: the list is created before the fetch
                    // reads ParentTables.
                    _ParentTables = new List<ReferencedTableInfo>();

                    FetchParentTables();
                }

                return _ParentTables;
            }
        }

        public TableSettings Settings
        {
            get { return _Settings;  }
        }

        public bool IsView
        {
            // Trim and ToUpper let padded or lower-case codes match, so "v " counts as a view; a
            // null XType throws.
            get { return XType.Trim().ToUpper() == "V"; }
        }

        /// <summary>
        /// Finds the columns of this table's PRIMARY KEY constraint by table name and flags the
        /// matching Column objects. Example: rows for OrderId and LineNo mark both as primary key
        /// and composite member, while a single row marks its column primary key only. Columns
        /// without a row keep false.
        /// </summary>
        private void SetPrimaryAndCompositeKeys()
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
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = @"
                            SELECT 
                                tc.CONSTRAINT_NAME, tc.TABLE_NAME, ccu.COLUMN_NAME
    		                FROM 
                                INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc
    		                JOIN 
                                INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE ccu ON
    			                ccu.CONSTRAINT_CATALOG = tc.CONSTRAINT_CATALOG
    			                AND ccu.TABLE_NAME = tc.TABLE_NAME
    			                AND ccu.CONSTRAINT_NAME = tc.CONSTRAINT_NAME
    		                WHERE 
                                tc.CONSTRAINT_TYPE = 'PRIMARY KEY'
    		                    AND tc.TABLE_NAME = @Table
                        ";


                    command.CommandType = CommandType.Text;

                    // PARAM: Table
                    IDbDataParameter param1 = command.CreateParameter();
                    param1.ParameterName = "@Table";
                    param1.Value = Name;
                    command.Parameters.Add(param1);

                    command.Connection = connection;

                    DataTable dt = new DataTable("PRIMARYKEYS");
                    // Loading into a DataTable reads every row before Columns is walked.
                    dt.Load(command.ExecuteReader());

                    // If there are multiple rows then its composite.
                    bool composite = dt.Rows.Count > 1;

                    foreach (DataRow row in dt.Rows)
                    {
                        string columnName = row["COLUMN_NAME"].ToString();

                        foreach(Column thisCol in Columns)
                        {
                            // Names match exactly and case-sensitively, and the first match ends
                            // the inner loop.
                            if (thisCol.Name.Equals(columnName))
                            {
                                thisCol.IsPrimaryKey = true;
                                thisCol.IsCompositePrimaryKeyMember = composite;
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                holder.ReleaseSession(session);
            }
        }

        /// <summary>
        /// Flags every column of this table that takes part in any FOREIGN KEY constraint, found by
        /// table name. Only IsForeignKey is set here; a column listed in several keys simply gets
        /// the same flag again.
        /// </summary>
        private void SetForeignAndCompositeKeys()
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
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = @"
                            SELECT 
                                tc.CONSTRAINT_NAME, ccu.COLUMN_NAME
    		                FROM 
                                INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc
    		                JOIN 
                                INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE ccu ON
    			                ccu.CONSTRAINT_CATALOG = tc.CONSTRAINT_CATALOG
    			                AND ccu.TABLE_NAME = tc.TABLE_NAME
    			                AND ccu.CONSTRAINT_NAME = tc.CONSTRAINT_NAME
    		                WHERE 
                                tc.CONSTRAINT_TYPE = 'FOREIGN KEY'
    		                    AND tc.TABLE_NAME = @Table
                    ";

                    command.CommandType = CommandType.Text;

                    // PARAM: Table
                    IDbDataParameter param1 = command.CreateParameter();
                    param1.ParameterName = "@Table";
                    param1.Value = Name;
                    command.Parameters.Add(param1);

                    command.Connection = connection;

                    DataTable dt = new DataTable("FOREIGNKEYS");
                    dt.Load(command.ExecuteReader());

                    foreach (DataRow row in dt.Rows)
                    {
                        string foreignName = row["COLUMN_NAME"].ToString();

                        foreach (Column thisCol in Columns)
                        {
                            if (thisCol.Name.Equals(foreignName))
                            {
                                thisCol.IsForeignKey = true;
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                holder.ReleaseSession(session);
            }
        }

        /// <summary>
        /// Collects the tables this table refers to. For each ForeignKey whose ForeignKeyId is this
        /// Id, the referenced Table is loaded by ReferenceKeyId. A join for this object and the
        /// key's ForeignKeyOrdinal then yields the local column name and the referenced column
        /// name, excluding constraints with the status value in the WHERE clause.
        /// </summary>
        private void FetchParentTables()
        {
            ISessionFactoryHolder holder = ActiveRecordMediator.GetSessionFactoryHolder();
            ISession session = holder.CreateSession(typeof(ActiveRecordBase));
            IDbConnection connection = session.Connection;

            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            // ParentTables here is the empty list the getter has just created, because the field
            // is set before this method runs.
            ParentTables.Clear();

            try
            {
                IList<ForeignKey> fKeys = ForeignKey.FindAll(Restrictions.Eq("ForeignKeyId", Id));

                foreach (ForeignKey f  in fKeys)
                {
                    // Loaded before the column query so the ReferencedTableInfo can hold the
                    // referenced Table.
                    Table t = Find(f.ReferenceKeyId);

                    using (IDbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = @"
                            SELECT     
                                sc1.name, sc1.colid, sc2.name AS ReferenceName, sc2.colid AS ReferenceColID 
                            FROM         
                                sysforeignkeys 
                                    INNER JOIN
    						            syscolumns AS sc1 ON sysforeignkeys.fkeyid = sc1.id AND sysforeignkeys.fkey = sc1.colid 
                                    INNER JOIN
    								    syscolumns AS sc2 ON sysforeignkeys.rkeyid = sc2.id AND sysforeignkeys.rkey = sc2.colid 
                                    INNER JOIN 
                                        sysconstraints on sysconstraints.constid = sysforeignkeys.constid 
                            WHERE  
                                sc1.id = @objectid AND sc1.colid = @key AND sysconstraints.status <> 2115603";

                            
                        command.CommandType = CommandType.Text;

                        // PARAM: objectId
                        IDbDataParameter param1 = command.CreateParameter();
                        param1.ParameterName = "@objectid";
                        param1.Value = f.ForeignKeyId;
                        command.Parameters.Add(param1);

                        // PARAM: key
                        IDbDataParameter param2 = command.CreateParameter();
                        param2.ParameterName = "@key";
                        param2.Value = f.ForeignKeyOrdinal;
                        command.Parameters.Add(param2);

                        command.Connection = connection;

                        DataTable dt = new DataTable("REFERENCECOLS");
                        dt.Load(command.ExecuteReader());

                        // Only the first row is used; with no row, this key adds no entry.
                        if (dt.Rows.Count != 0)
                        {
                            // name is this table's column, and ReferenceName is the referenced
                            // table's column.
                            ReferencedTableInfo rti = new ReferencedTableInfo(this, t, dt.Rows[0]["name"].ToString(), dt.Rows[0]["ReferenceName"].ToString());
                            ParentTables.Add(rti);
                        }
                    }
                }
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

        /// <summary>
        /// Collects the tables that refer to this one. For each ForeignKey whose ReferenceKeyId is
        /// this Id, its Constraint is checked and the referencing Table is loaded by ForeignKeyId.
        /// A DISTINCT join filtered by referenced object, ForeignKeyOrdinal and referencing object
        /// then yields the column pair.
        /// </summary>
        private void FetchChildTables()
        {
            ISessionFactoryHolder holder = ActiveRecordMediator.GetSessionFactoryHolder();
            ISession session = holder.CreateSession(typeof(ActiveRecordBase));
            IDbConnection connection = session.Connection;

            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            ChildTables.Clear();

            try
            {
                IList<ForeignKey> fKeys = ForeignKey.FindAll(Restrictions.Eq("ReferenceKeyId", Id));

                foreach (ForeignKey f  in fKeys)
                {
                    Constraint c = Constraint.Find(f.ConstraintId);

                    // A key must pass two status filters: this check on the Constraint row and a
                    // different exclusion inside the SQL below.
                    if (c.Status != 2115603)
                    {
                        Table t = Find(f.ForeignKeyId);

                        using (IDbCommand command = connection.CreateCommand())
                        {
                            command.CommandText = @"
                            SELECT 
                                DISTINCT sc1.name, sc1.colid, sc2.name AS ReferenceName, sc2.colid AS ReferenceColID
                            FROM 
                                sysforeignkeys 
                                    INNER JOIN
                                        syscolumns AS sc1 ON sysforeignkeys.fkeyid = sc1.id AND sysforeignkeys.fkey = sc1.colid 
                                    INNER JOIN
                                        syscolumns AS sc2 ON sysforeignkeys.rkeyid = sc2.id AND sysforeignkeys.rkey = sc2.colid 
    								INNER JOIN 
                                        sysconstraints on sysconstraints.constid = sysforeignkeys.constid 
                            WHERE
                                sc2.id = @objectid AND sc1.colid = @key AND sysconstraints.status <> 2069
                            AND 
                                sysforeignkeys.fkeyid=@fkeyid";


                            command.CommandType = CommandType.Text;

                            // PARAM: objectId
                            IDbDataParameter param1 = command.CreateParameter();
                            param1.ParameterName = "@objectid";
                            param1.Value = f.ReferenceKeyId;
                            command.Parameters.Add(param1);

                            // PARAM: key
                            IDbDataParameter param2 = command.CreateParameter();
                            param2.ParameterName = "@key";
                            param2.Value = f.ForeignKeyOrdinal;
                            command.Parameters.Add(param2);

                            // PARAM: Foreign Key Id
                            IDbDataParameter param3 = command.CreateParameter();
                            param3.ParameterName = "@fkeyid";
                            // Restricting to the referencing object keeps out rows from other
                            // tables that reference this one at the same ordinal.
                            param3.Value = f.ForeignKeyId;
                            command.Parameters.Add(param3);

                            command.Connection = connection;

                            DataTable dt = new DataTable("REFERENCECOLS");
                            dt.Load(command.ExecuteReader());

                            if (dt.Rows.Count != 0)
                            {
                                // The arguments are swapped relative to FetchParentTables. Here
                                // ReferenceName is this table's column and name is the child's, so
                                // the third argument is again this table's side.
                                ReferencedTableInfo rti = new ReferencedTableInfo(this, t, dt.Rows[0]["ReferenceName"].ToString(), dt.Rows[0]["name"].ToString());
                                ChildTables.Add(rti);
                            }
                        }
                    }
                }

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
