/*
 * Tests Column's SQL, .NET and NHibernate type strings and its generated inequality expression on
 * columns whose catalog fields are set by hand. LoadedColumn writes those fields, including
 * m_IsNullable, directly. Each theory row therefore varies only the data type and nullability,
 * while length, precision and scale stay fixed.
 */
using System;
using Fenteto.GeneratorStudio.Library.Domain;
using Xunit;

namespace Fenteto.GeneratorStudio.Tests
{
    /// <summary>
    /// The type rules of Column, which need no database: one case of each branch kind.
    /// </summary>
    public class ColumnTypeTests
    {
        /// <summary>
        /// The fixed length 50, precision 18 and scale 2 let the expected strings show which types
        /// append them, for example "nvarchar(50)" and "decimal(18,2)".
        /// </summary>
        private class LoadedColumn : Column
        {
            public LoadedColumn(string name, string dataType, bool nullable)
            {
                Name = name;
                DataType = dataType;
                CharacterMaximumLength = 50;
                NumericPrecision = 18;
                NumericScale = 2;
                // Nullability is held as the text "YES" or "NO", not as a bool.
                m_IsNullable = nullable ? "YES" : "NO";
            }
        }

        /// <summary>
        /// int takes no suffix, nvarchar takes the length, and decimal takes precision and scale.
        /// </summary>
        [Theory]
        [InlineData("int", "int")]
        [InlineData("nvarchar", "nvarchar(50)")]
        [InlineData("decimal", "decimal(18,2)")]
        public void SqlTypeStringWritesLengthAndPrecisionWhereTheTypeHasThem(string dataType, string expected)
        {
            Assert.Equal(expected, new LoadedColumn("Id", dataType, false).SqlTypeString);
        }

        /// <summary>
        /// Value types gain "?" when nullable (int to int?, real to float?, uniqueidentifier to
        /// Guid?), while string and byte[] never do. NHibernate names ignore nullability. Note that
        /// float maps to double and real maps to float.
        /// </summary>
        [Theory]
        [InlineData("int", false, "int", "Int32")]
        [InlineData("int", true, "int?", "Int32")]
        [InlineData("nvarchar", true, "string", "String")]
        [InlineData("image", true, "byte[]", "Binary")]
        [InlineData("nchar", false, "string", "String")]
        [InlineData("char", false, "string", "String")]
        [InlineData("float", false, "double", "Double")]
        [InlineData("real", true, "float?", "Single")]
        [InlineData("uniqueidentifier", true, "Guid?", "Guid")]
        public void NetAndNHibernateTypesFollowTheDataTypeAndNullability(string dataType, bool nullable, string netType, string nhibernateType)
        {
            LoadedColumn column = new LoadedColumn("Id", dataType, nullable);

            Assert.Equal(netType, column.NetTypeString);
            Assert.Equal(nhibernateType, column.NHibernateTypeString);
        }

        [Fact]
        public void AnUnknownDataTypeThrowsInEveryMapping()
        {
            LoadedColumn column = new LoadedColumn("Shape", "geography", true);

            // Assert.Throws matches the exact type, so each mapping must throw System.Exception
            // itself and not a subclass.
            Assert.Throws<Exception>(() => column.SqlTypeString);
            Assert.Throws<Exception>(() => column.NetTypeString);
            Assert.Throws<Exception>(() => column.NHibernateTypeString);
        }

        [Fact]
        public void InequalityTestPutsForeignKeysFirstThenStringsThenValues()
        {
            // Being a foreign key decides the form whatever the data type: CustomerId is an int,
            // yet it gets null checks instead of "!=".
            LoadedColumn foreignKey = new LoadedColumn("CustomerId", "int", false) { IsForeignKey = true };
            LoadedColumn text = new LoadedColumn("Name", "nvarchar", true);
            LoadedColumn number = new LoadedColumn("Total", "int", false);

            // Foreign keys get only the two null checks, strings add an Equals comparison, and
            // other value types use a plain "!=".
            Assert.Equal("(CustomerId == null) || (value == null)", foreignKey.InequalityTest);
            Assert.Equal("(Name == null) || (value == null) || (!value.Equals(Name))", text.InequalityTest);
            Assert.Equal("value != Total", number.InequalityTest);
        }
    }
}
