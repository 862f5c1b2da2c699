// Stand-in for the SQL Server connection control of the data connection dialog library
// (Microsoft.Data.ConnectionUI), which no registry here serves: server name, SQL Server
// authentication with user name and password, and database name.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.Data.ConnectionUI
{
    /// <summary>
    /// Edits a SqlConnectionProperties; every change of a box is written into it at once.
    /// </summary>
    public class SqlConnectionUIControl : UserControl
    {
        private SqlConnectionProperties _Properties;

        private readonly TextBox _ServerTextBox = new TextBox();
        private readonly TextBox _UserTextBox = new TextBox();
        private readonly TextBox _PasswordTextBox = new TextBox();
        private readonly TextBox _DatabaseTextBox = new TextBox();

        public SqlConnectionUIControl()
        {
            _PasswordTextBox.UseSystemPasswordChar = true;
            AddField("Server name:", _ServerTextBox, 0);
            AddField("User name:", _UserTextBox, 1);
            AddField("Password:", _PasswordTextBox, 2);
            AddField("Database name:", _DatabaseTextBox, 3);
            Size = new Size(340, 120);
        }

        public void Initialize(SqlConnectionProperties properties)
        {
            _Properties = properties;
        }

        /// <summary>
        /// Fills the boxes from the properties given to Initialize.
        /// </summary>
        public void LoadProperties()
        {
            _ServerTextBox.Text = _Properties.ConnectionStringBuilder.DataSource;
            _UserTextBox.Text = _Properties.ConnectionStringBuilder.UserID;
            _PasswordTextBox.Text = _Properties.ConnectionStringBuilder.Password;
            _DatabaseTextBox.Text = _Properties.ConnectionStringBuilder.InitialCatalog;
        }

        private void AddField(string caption, TextBox textBox, int row)
        {
            Controls.Add(new Label { Text = caption, Location = new Point(0, 6 + row * 28), Size = new Size(110, 20) });
            textBox.Name = caption.Replace(" ", "").Replace(":", "") + "TextBox";
            textBox.Location = new Point(115, 3 + row * 28);
            textBox.Size = new Size(220, 20);
            textBox.TextChanged += OnTextChanged;
            Controls.Add(textBox);
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            if (_Properties == null)
            {
                return;
            }

            Set("Data Source", _ServerTextBox.Text);
            Set("User ID", _UserTextBox.Text);
            Set("Password", _PasswordTextBox.Text);
            Set("Initial Catalog", _DatabaseTextBox.Text);
        }

        /// <summary>
        /// An empty box leaves its keyword out of the connection string.
        /// </summary>
        private void Set(string keyword, string value)
        {
            if (value.Length == 0)
            {
                _Properties.ConnectionStringBuilder.Remove(keyword);
            }
            else
            {
                _Properties.ConnectionStringBuilder[keyword] = value;
            }
        }
    }
}
