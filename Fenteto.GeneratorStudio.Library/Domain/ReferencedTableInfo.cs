/*
 * Pairs a column of one table with the column it references in another table. The constructor
 * looks up both Column records by column name and owning table name. DescriptiveName then renders
 * the pair as a readable label, which ToString also returns.
 */
using
    Castle.ActiveRecord;

namespace Fenteto.GeneratorStudio.Library.Domain
{
    public class ReferencedTableInfo
    {
        private readonly Table _Table;
        private readonly Column _Column;
        private readonly Table _ReferencedTable;
        private readonly Column _ReferencedColumn;

        /// <summary>
        /// Leaves every field null, so the properties return null and DescriptiveName cannot be
        /// read on such an instance.
        /// </summary>
        protected ReferencedTableInfo()
        {
            
        }

        public ReferencedTableInfo(Table table, Table referencedTable, string columnName, string referencedColumnName)
        {
            _Table = table;
            _ReferencedTable = referencedTable;

            // Runs both lookups inside one NHibernate session scope, which is disposed before the
            // constructor returns.
            using (new SessionScope())
            {
                _Column = Column.FindFirst(NHibernate.Criterion.Restrictions.Eq("Name", columnName), NHibernate.Criterion.Restrictions.Eq("TableName", table.Name));
                _ReferencedColumn = Column.FindFirst(NHibernate.Criterion.Restrictions.Eq("Name", referencedColumnName), NHibernate.Criterion.Restrictions.Eq("TableName", referencedTable.Name));
            }
        }

        public Table Table { get { return _Table; } }
        public Column Column { get { return _Column; } }
        public Table ReferencedTable { get { return _ReferencedTable; } }
        public Column ReferencedColumn { get { return _ReferencedColumn; } }

        public string DescriptiveName
        {
            get
            {

                // Needs both column lookups to have found a row; for example, Orders.CustomerId
                // referencing Customers.Id gives "Orders - [Orders.CustomerId = Customers.Id]".
                return Table.Name
                       + " - [" + Table.Name + "." + Column.Name + " = " +
                       ReferencedTable.Name + "." + ReferencedColumn.Name + "]";

            }
        }

        public override string ToString()
        {
            return DescriptiveName;
        }

        /// <summary>
        /// A plain flag that nothing in this class reads or sets.
        /// </summary>
        public bool IsActive
        {
            get; set;
        }
    }
}
