/*
 * Checks how Project, Table and Column expose the shared test schema: its tables and views, column
 * types, keys, identity, descriptions and foreign-key links. Each test builds a fresh Project with
 * TestDatabase.NewProject. Every project reads the same database, which is started once per
 * process, so tests share the schema but never share project objects.
 */
using System.Collections.Generic;
using System.Linq;
using Fenteto.GeneratorStudio.Library.Domain;
using Xunit;

namespace Fenteto.GeneratorStudio.Tests
{
    /// <summary>
    /// What the domain classes read from the database's catalog.
    /// </summary>
    public class CatalogTests
    {
        /// <summary>
        /// Single fails the test if the name is missing or appears twice, so a wrong catalog read
        /// shows up here.
        /// </summary>
        private static Table GetTable(string name)
        {
            return TestDatabase.NewProject().Tables.Single(t => t.Name == name);
        }

        [Fact]
        public void ProjectListsTablesAndViewsByNameWithoutTheDiagramTable()
        {
            IList<Table> tables = TestDatabase.NewProject().Tables;

            // The Where keeps only the schema's own names, because other tests add tables such as
            // LateArrivals to the shared database. The project must still list the remaining names
            // in the alphabetical order of Tables.
            Assert.Equal(TestDatabase.Tables, tables.Select(t => t.Name).Where(TestDatabase.Tables.Contains).ToArray());
            // sysdiagrams exists in the schema with a primary key, so leaving it out is a rule of
            // the catalog read and not a missing table.
            Assert.DoesNotContain(tables, t => t.Name == "sysdiagrams");
            // BigOrders is created with CREATE VIEW over Orders, so it is the only entry expected
            // to have IsView set.
            Assert.True(tables.Single(t => t.Name == "BigOrders").IsView);
            Assert.False(tables.Single(t => t.Name == "Orders").IsView);
        }

        [Fact]
        public void ColumnsCarryTheirTypesKeysIdentityAndDescription()
        {
            IList<Column> customers = GetTable("Customers").Columns;
            IList<Column> lines = GetTable("OrderLines").Columns;
            IList<Column> orders = GetTable("Orders").Columns;

            Assert.Equal(new[] { "Id", "Name", "Email" }, customers.Select(c => c.Name).ToArray());
            // Lengths come from the schema (nvarchar(40), varchar(80)); int carries none, so no
            // parentheses are written.
            Assert.Equal(new[] { "int", "nvarchar(40)", "varchar(80)" }, customers.Select(c => c.SqlTypeString).ToArray());
            // Email is nullable but still maps to "string", so nullability adds "?" only to value
            // types.
            Assert.Equal(new[] { "int", "string", "string" }, customers.Select(c => c.NetTypeString).ToArray());
            // Customers.Id is IDENTITY(1,1) and the only key column, so it is a primary key but
            // not a composite member.
            Assert.True(customers[0].IsPrimaryKey && customers[0].IsIdentity && !customers[0].IsCompositePrimaryKeyMember);
            Assert.False(customers[1].IsIdentity || customers[1].IsNullable);
            Assert.True(customers[2].IsNullable);
            Assert.Equal("Where the invoice goes", customers[2].Description);
            // Name has no MS_Description property, and the expected value is an empty string
            // rather than null.
            Assert.Equal(string.Empty, customers[1].Description);

            // OrderLines' key is (OrderId, Line), and OrderId also references Orders, so one
            // column can carry all three flags.
            Assert.True(lines[0].IsPrimaryKey && lines[0].IsCompositePrimaryKeyMember && lines[0].IsForeignKey);
            Assert.True(lines[1].IsCompositePrimaryKeyMember && !lines[1].IsForeignKey);
            Assert.Equal("decimal(10,2)", lines[2].SqlTypeString);
            // A nullable decimal is expected as "System.Decimal?", unlike the short "int" for a
            // non-null int column.
            Assert.Equal("System.Decimal?", lines[2].NetTypeString);
            // Orders.Id is a plain primary key with no IDENTITY, and nothing references it from
            // within Orders.
            Assert.False(orders[0].IsIdentity || orders[0].IsForeignKey);
            Assert.True(orders[1].IsForeignKey && !orders[1].IsPrimaryKey);
        }

        [Fact]
        public void DescriptionsAndIdentityReadMoreOftenThanTheConnectionPoolHoldsKeepAnswering()
        {
            Column email = GetTable("Customers").Columns[2];

            // A thousand reads, more than the pool holds as the test name says, so each read has
            // to hand its connection back or later reads stop answering.
            for (int i = 0; i < 1000; i++)
            {
                Assert.Equal("Where the invoice goes", email.Description);
                // A Column that has only Name and TableName set still answers IsIdentity, so the
                // lookup goes by those two names.
                Assert.True(new Column { Name = "Id", TableName = "Customers" }.IsIdentity);
            }
        }

        [Fact]
        public void ParentAndChildTablesFollowTheForeignKeys()
        {
            Table orders = GetTable("Orders");

            // DescriptiveName is "Orders - [child.column = parent.column]" from Orders' side in
            // both lists. For the child link, that gives "Orders.Id = OrderLines.OrderId".
            Assert.Equal(new[] { "Orders - [Orders.CustomerId = Customers.Id]" }, orders.ParentTables.Select(r => r.DescriptiveName).ToArray());
            Assert.Equal(new[] { "Orders - [Orders.Id = OrderLines.OrderId]" }, orders.ChildTables.Select(r => r.DescriptiveName).ToArray());
            Assert.Equal("Customers", orders.ParentTables[0].ReferencedTable.Name);
            // Customers references no table, and OrderLines is referenced by none, so both lists
            // are empty.
            Assert.Empty(GetTable("Customers").ParentTables);
            Assert.Empty(GetTable("OrderLines").ChildTables);
        }
    }
}
