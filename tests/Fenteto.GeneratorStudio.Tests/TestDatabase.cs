using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Fenteto.GeneratorStudio.Library;
using Fenteto.GeneratorStudio.Library.Domain;
using Fenteto.GeneratorStudio.Library.Events;
using SqlServer;
using Xunit;

namespace Fenteto.GeneratorStudio.Tests
{
    /// <summary>
    /// The SQL Server stand-in on a free loopback port with the tests' own schema. ActiveRecord is
    /// set up once a process, so every test shares it.
    /// </summary>
    internal static class TestDatabase
    {
        private const string _Schema = @"
            CREATE TABLE [dbo].[Customers] ([Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY, [Name] nvarchar(40) NOT NULL, [Email] varchar(80) NULL);
            CREATE TABLE [dbo].[Orders] ([Id] int NOT NULL PRIMARY KEY, [CustomerId] int NOT NULL,
                CONSTRAINT [FK_Orders_Customers] FOREIGN KEY ([CustomerId]) REFERENCES [dbo].[Customers] ([Id]));
            CREATE TABLE [dbo].[OrderLines] ([OrderId] int NOT NULL REFERENCES [Orders] ([Id]), [Line] smallint NOT NULL, [Amount] decimal(10,2) NULL,
                CONSTRAINT [PK_OrderLines] PRIMARY KEY CLUSTERED ([OrderId], [Line]));
            CREATE TABLE [dbo].[sysdiagrams] ([diagram_id] int NOT NULL PRIMARY KEY, [name] nvarchar(128) NOT NULL);
            GO
            CREATE VIEW [dbo].[BigOrders] AS SELECT [Id], [CustomerId] FROM [Orders];
            GO
            EXEC sp_addextendedproperty N'MS_Description', N'Where the invoice goes', 'user', 'dbo', 'table', 'Customers', 'column', 'Email';";

        private static readonly object _Lock = new object();
        private static string _ConnectionString;

        public static readonly string[] Tables = { "BigOrders", "Customers", "OrderLines", "Orders" };

        public static string ConnectionString
        {
            get
            {
                lock (_Lock)
                {
                    if (_ConnectionString == null)
                    {
                        Database database = new Database();
                        database.RunScript(_Schema);
                        TdsServer server = new TdsServer(database, 0);
                        server.Start();
                        _ConnectionString = "Data Source=127.0.0.1," + server.Port + ";User ID=tester;Password=secret";
                        Assert.True(ActiveRecordInitialiser.Initialise(_ConnectionString));
                    }

                    return _ConnectionString;
                }
            }
        }

        public static string TestFolder
        {
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        /// <summary>
        /// A project as File > New makes it, writing into a new empty folder, with the shipped
        /// Entity template checked.
        /// </summary>
        public static Project NewProject()
        {
            Project project = new Project();
            project.SolutionNameSpace = "Shop";
            project.ProjectNameSpace = "Shop.Model";
            project.ConnectionString = ConnectionString;
            project.OutputPath = NewFolder();
            project.TemplateFiles.Add(new TemplateFile { Title = "Entity", Path = Path.Combine(TestFolder, "Templates", "Entity.dgt") });
            project.Initialise();
            return project;
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "gs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void Execute(string sql)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Disposes a main window and detaches it from the static status event, which the program
        /// itself never needs since it has one window for its life.
        /// </summary>
        public static void Dispose(Fenteto.GeneratorStudio.UI.MainForm form)
        {
            GlobalEvents.StatusEvent -= (EventHandler<StatusEventArgs>) Delegate.CreateDelegate(typeof(EventHandler<StatusEventArgs>), form, "GlobalEvents_StatusEvent");
            form.Saved = true;
            form.Dispose();
        }

        public static T Field<T>(object owner, string name)
        {
            return (T) owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// Runs the message loop until the condition holds, 30 seconds at the most.
        /// </summary>
        public static void Pump(Func<bool> until)
        {
            DateTime end = DateTime.Now.AddSeconds(30);

            while (!until() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }

            Assert.True(until());
        }

        /// <summary>
        /// Runs the action while a timer answers each dialog it opens: answer gets the dialog and
        /// the text of a message box (or its title), closes it and says it did. Gives the texts seen.
        /// </summary>
        public static List<string> AnswerDialogs(Form owner, Action action, Func<Form, string, bool> answer)
        {
            List<string> seen = new List<string>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form != owner && form.Visible)
                    {
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        string message = text != null ? (string) text.GetValue(form) : form.Text;

                        if (answer(form, message))
                        {
                            seen.Add(message);
                        }
                    }
                }
            };

            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
            }

            return seen;
        }

        /// <summary>
        /// Clicks the dialog's button with that caption (ignoring the mnemonic).
        /// </summary>
        public static bool Click(Form dialog, string caption)
        {
            foreach (Control control in dialog.Controls)
            {
                if (control is Button && control.Text.Replace("&", "") == caption)
                {
                    ((Button) control).PerformClick();
                    return true;
                }
            }

            return false;
        }
    }
}
