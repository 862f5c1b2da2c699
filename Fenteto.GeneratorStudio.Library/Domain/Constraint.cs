/*
 * Maps rows of the sysconstraints system table to ActiveRecord entities keyed by the assigned
 * constid value. Table.FetchChildTables finds one by a foreign key's ConstraintId and reads its
 * Status to decide whether to keep that key.
 */
using Castle.ActiveRecord;
using NHibernate.Criterion;

namespace Fenteto.GeneratorStudio.Library.Domain
{
    [ActiveRecord("sysconstraints")]
    public class Constraint : ActiveRecordBase<Constraint>
    {
        [PrimaryKey(PrimaryKeyType.Assigned,"constid")]
        public int ConstraintId { get; set; }

        [Property("id")]
        public int Id { get; set; }

        [Property("colid")]
        public int ColumnId { get; set; }

        [Property("spare1")]
        public int Spare1 { get; set; }

        [Property("status")]
        public int Status { get; set; }

        [Property("actions")]
        public int Actions { get; set; }

        [Property("error")]
        public int Error { get; set; }
    }
}
