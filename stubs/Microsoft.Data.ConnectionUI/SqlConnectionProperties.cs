// Stand-in for the SQL Server connection properties of the data connection dialog library
// (Microsoft.Data.ConnectionUI), which no registry here serves. The connection string is built by
// SqlConnectionStringBuilder.
using System.Data.SqlClient;

namespace Microsoft.Data.ConnectionUI
{
    /// <summary>
    /// The settings of one SQL Server connection, as SqlConnectionUIControl edits them.
    /// </summary>
    public class SqlConnectionProperties
    {
        private readonly SqlConnectionStringBuilder _Builder = new SqlConnectionStringBuilder();

        public SqlConnectionStringBuilder ConnectionStringBuilder
        {
            get { return _Builder; }
        }

        public string ToFullString()
        {
            return _Builder.ConnectionString;
        }
    }
}
