/*
 * Maps rows of the sysforeignkeys catalog table as ActiveRecord objects, exposing the constraint
 * id, the ids of the referencing and referenced tables, their column ordinals and the key
 * position.
 */
using
    Castle.ActiveRecord;

namespace Fenteto.GeneratorStudio.Library.Domain
{
    [ActiveRecord("sysforeignkeys")]
    public class ForeignKey : ActiveRecordBase<ForeignKey>
    {
        /// <summary>
        /// Assigned means NHibernate never generates this id and takes the value stored in the
        /// constid column.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Assigned, Column = "constid")]
        public int ConstraintId { get; set; }

        [Property(Column = "fkeyid")]
        public int ForeignKeyId { get; set; }

        [Property(Column = "rkeyid")]
        public int ReferenceKeyId { get; set; }

        [Property(Column = "fkey")]
        public int ForeignKeyOrdinal { get; set; }

        [Property(Column = "rkey")]
        public int ReferenceKeyOrdinal { get; set; }

        [Property(Column = "keyno")]
        public int KeyNumber { get; set; }

    }
}
