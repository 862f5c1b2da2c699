/*
 * Drives MainForm in-process on a project file saved by SaveNewProject. It reaches private
 * controls by field name through TestDatabase.Field and pumps the message loop so background work
 * and dialogs can finish. Every test runs inside WithWindow, which opens the window, waits for the
 * tree to become enabled, and disposes it even when an assertion fails. Panel edits are expected
 * to reach the Project or Table once the tree selection moves or a menu command runs, so tests
 * move the selection before checking the model. Modal dialogs are answered by
 * TestDatabase.AnswerDialogs, whose timer clicks buttons while the call that opened them is
 * blocked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Fenteto.GeneratorStudio.Library.Domain;
using Fenteto.GeneratorStudio.UI;
using Fenteto.GeneratorStudio.UI.Forms;
using Fenteto.GeneratorStudio.UI.UserControls;
using Xunit;

namespace Fenteto.GeneratorStudio.Tests
{
    /// <summary>
    /// The main window on a project, driven through its tree, panels and menus.
    /// </summary>
    public class MainWindowTests
    {
        /// <summary>
        /// Show is needed so the form's load code and message handling run. Pump then waits up to
        /// 30 seconds for the tree to become enabled, and fails the test if it never does.
        /// </summary>
        private static MainForm Open(string fileName)
        {
            MainForm form = new MainForm(fileName);
            form.Show();
            TestDatabase.Pump(() => Tree(form).Enabled);
            return form;
        }

        /// <summary>
        /// Runs the test on the window opened on that project file, then disposes the window.
        /// </summary>
        private static void WithWindow(string fileName, Action<MainForm> test)
        {
            MainForm form = Open(fileName);
            try
            {
                test(form);
            }
            finally
            {
                // Dispose marks the form saved, so it closes without the unsaved-changes prompt,
                // and it detaches the form's handler from the static status event.
                TestDatabase.Dispose(form);
            }
        }

        /// <summary>
        /// Every call saves a fresh project as shop.dgs inside its own new output folder, so tests
        /// never share a file.
        /// </summary>
        private static string SaveNewProject()
        {
            Project project = TestDatabase.NewProject();
            string fileName = Path.Combine(project.OutputPath, "shop.dgs");
            Project.SaveProject(project, fileName);
            return fileName;
        }

        /// <summary>
        /// These names must match MainForm's private field names. Because they are found by
        /// reflection, a renamed field breaks only at run time, with a null reference.
        /// </summary>
        private static TreeView Tree(MainForm form)
        {
            return TestDatabase.Field<TreeView>(form, "projectTreeView");
        }

        private static TreeNode Node(MainForm form, string name)
        {
            // Tables are the children of the single root node, which stands for the project, and
            // are found by their displayed text.
            return Tree(form).Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == name);
        }

        private static T Panel<T>(MainForm form) where T : Control
        {
            // The information panel holds one control, the panel for the current selection. The
            // cast fails if a different kind of panel is showing.
            return (T) TestDatabase.Field<Panel>(form, "informationPanel").Controls[0];
        }

        private static ToolStripMenuItem Menu(MainForm form, string name)
        {
            return TestDatabase.Field<ToolStripMenuItem>(form, name);
        }

        [Fact]
        public void OpeningAProjectFileFillsTheTreeAndShowsTheProjectPanel()
        {
            string fileName = SaveNewProject();
            WithWindow(fileName, form =>
            {
                TreeNode root = Tree(form).Nodes[0];
                Assert.Equal("Shop", root.Text);
                Assert.Equal(TestDatabase.Tables, root.Nodes.Cast<TreeNode>().Select(n => n.Text).Where(TestDatabase.Tables.Contains).ToArray());
                // Image index 2 is expected for BigOrders, the schema's one view.
                Assert.Equal(2, Node(form, "BigOrders").ImageIndex);
                Assert.Equal("Fenteto Generator Studio - " + fileName, form.Text);

                CheckedListBox templates = TestDatabase.Field<CheckedListBox>(Panel<ProjectInfoControl>(form), "templateListBox");
                // The project's only template, Entity, is listed checked.
                Assert.Equal(new[] { "Entity" }, templates.CheckedItems.Cast<object>().Select(t => t.ToString()).ToArray());
            });
        }

        [Fact]
        public void ProjectPanelEditsGoBackIntoTheProjectWhenTheSelectionMoves()
        {
            WithWindow(SaveNewProject(), form =>
            {
                ProjectInfoControl panel = Panel<ProjectInfoControl>(form);
                TestDatabase.Field<TextBox>(panel, "solutionNamespaceTextBox").Text = "Store";
                TestDatabase.Field<CheckBox>(panel, "allSelectedCheckBox").Checked = true;
                TestDatabase.Field<CheckedListBox>(panel, "templateListBox").SetItemChecked(0, false);

                // Moving the selection away from the project node is what writes the three panel
                // edits back into the Project.
                Tree(form).SelectedNode = Node(form, "Orders");

                Project project = (Project) Tree(form).Nodes[0].Tag;
                Assert.Equal("Store", project.SolutionNameSpace);
                // The root node's text follows SolutionNameSpace, and its check box follows
                // AllSelected.
                Assert.Equal("Store", Tree(form).Nodes[0].Text);
                Assert.True(project.AllSelected && Tree(form).Nodes[0].Checked);
                // Unchecking the only template in the list removes it from TemplateFiles entirely.
                Assert.Empty(project.TemplateFiles);

                // Populate followed by UpdateItemObject must give back the version that was
                // populated, here 250.
                project.ProjectGenerateVersion = 250;
                panel.Populate(project);
                Assert.Equal(250, panel.UpdateItemObject().ProjectGenerateVersion);
            });
        }

        [Fact]
        public void TablePanelShowsTheTableAndItsParentAndChildTables()
        {
            WithWindow(SaveNewProject(), form =>
            {
                Tree(form).SelectedNode = Node(form, "Orders");

                TableInfoControl panel = Panel<TableInfoControl>(form);
                CheckedListBox parents = TestDatabase.Field<CheckedListBox>(panel, "lstParentTables");
                CheckedListBox children = TestDatabase.Field<CheckedListBox>(panel, "lstChildTables");
                Assert.Equal("Orders", TestDatabase.Field<TextBox>(panel, "lblTableName").Text);
                Assert.Equal("False", TestDatabase.Field<TextBox>(panel, "txtIsView").Text);
                // "Never" is shown for a table that has not been generated.
                Assert.Equal("Never", TestDatabase.Field<TextBox>(panel, "txtGenDate").Text);
                Assert.Equal(new[] { "Orders - [Orders.CustomerId = Customers.Id]" }, parents.Items.Cast<object>().Select(i => i.ToString()).ToArray());
                Assert.Equal(new[] { "Orders - [Orders.Id = OrderLines.OrderId]" }, children.Items.Cast<object>().Select(i => i.ToString()).ToArray());

                // Check-all marks every parent and child relation active, and chkActive marks the
                // table itself. Both take effect when the selection moves to Customers.
                TestDatabase.Field<CheckBox>(panel, "chkCheckAll").Checked = true;
                TestDatabase.Field<CheckBox>(panel, "chkActive").Checked = true;
                Tree(form).SelectedNode = Node(form, "Customers");

                Table orders = (Table) Node(form, "Orders").Tag;
                Assert.True(orders.Settings.Active && Node(form, "Orders").Checked);
                Assert.True(orders.ParentTables[0].IsActive && orders.ChildTables[0].IsActive);
            });
        }

        [Fact]
        public void CheckingTablesMarksThemActiveAndTheProjectNodeChecksThemAll()
        {
            WithWindow(SaveNewProject(), form =>
            {
                Tree(form).SelectedNode = Node(form, "BigOrders");
                // Checking a tree node is expected to activate that table and mark the form
                // unsaved, while BigOrders, the panel shown at the time, stays untouched.
                Node(form, "Orders").Checked = true;
                Tree(form).SelectedNode = Node(form, "Orders");
                Assert.True(((Table) Node(form, "Orders").Tag).Settings.Active);
                Assert.False(form.Saved);
                Table bigOrders = (Table) Node(form, "BigOrders").Tag;
                Assert.Equal("BigOrders", bigOrders.Name);
                Assert.False(Node(form, "BigOrders").Checked || bigOrders.Settings.Active);

                // Checking the root sets AllSelected and checks and activates every table node.
                Tree(form).Nodes[0].Checked = true;
                Assert.True(((Project) Tree(form).Nodes[0].Tag).AllSelected);
                Assert.All(Tree(form).Nodes[0].Nodes.Cast<TreeNode>(), n => Assert.True(n.Checked && ((Table) n.Tag).Settings.Active));

                // After BigOrders is unchecked and AllSelected is cleared in the panel, saving
                // leaves the root unchecked. Orders, checked earlier, keeps its check and stays
                // active.
                Node(form, "BigOrders").Checked = false;
                Tree(form).SelectedNode = Tree(form).Nodes[0];
                TestDatabase.Field<CheckBox>(Panel<ProjectInfoControl>(form), "allSelectedCheckBox").Checked = false;
                Menu(form, "saveToolStripMenuItem").PerformClick();
                Assert.False(Tree(form).Nodes[0].Checked || Node(form, "BigOrders").Checked);
                Assert.True(Node(form, "Orders").Checked && ((Table) Node(form, "Orders").Tag).Settings.Active);
            });
        }

        [Fact]
        public void SaveWritesTheProjectFile()
        {
            string fileName = SaveNewProject();
            WithWindow(fileName, form =>
            {
                TestDatabase.Field<TextBox>(Panel<ProjectInfoControl>(form), "projectNamespaceTextBox").Text = "Store.Domain";
                // Checking a node makes a change, so Save has something to write.
                Node(form, "Orders").Checked = true;

                Menu(form, "saveToolStripMenuItem").PerformClick();

                Assert.True(form.Saved);
                // Once saved, the title is back to the plain file name.
                Assert.Equal("Fenteto Generator Studio - " + fileName, form.Text);
                // Reloading from disk shows the panel's namespace edit reached the file.
                Assert.Equal("Store.Domain", Project.LoadProject(fileName).ProjectNameSpace);
            });
        }

        [Fact]
        public void RefreshShowsATableCreatedAfterTheProjectWasOpened()
        {
            WithWindow(SaveNewProject(), form =>
            {
                // The table is created in the shared database and stays there for later tests in
                // this process, which is why other tests filter against Tables.
                TestDatabase.Execute("CREATE TABLE [dbo].[LateArrivals] ([Id] int NOT NULL PRIMARY KEY)");
                Assert.DoesNotContain(Tree(form).Nodes[0].Nodes.Cast<TreeNode>(), n => n.Text == "LateArrivals");

                // The root is checked before Refresh, so the reloaded tables, including the new
                // one, are expected back checked and active.
                Tree(form).Nodes[0].Checked = true;
                Menu(form, "refreshToolStripMenuItem").PerformClick();

                Assert.Contains(Tree(form).Nodes[0].Nodes.Cast<TreeNode>(), n => n.Text == "LateArrivals");
                Assert.All(Tree(form).Nodes[0].Nodes.Cast<TreeNode>(), n => Assert.True(n.Checked && ((Table) n.Tag).Settings.Active));
            });
        }

        [Fact]
        public void GenerateChecksTheOutputPathThenWritesTheCheckedTables()
        {
            WithWindow(SaveNewProject(), form =>
            {
                TextBox outputPath = TestDatabase.Field<TextBox>(Panel<ProjectInfoControl>(form), "outputPathTextBox");
                string folder = outputPath.Text;
                ToolStripMenuItem generate = Menu(form, "generateToolStripMenuItem");

                // An empty path and a folder that does not exist each give their own message box,
                // and neither run generates anything.
                outputPath.Text = "";
                Assert.Equal(new[] { "Please enter an output path for the generated code." },
                    TestDatabase.AnswerDialogs(form, generate.PerformClick, (dialog, text) => TestDatabase.Click(dialog, "OK")));
                outputPath.Text = Path.Combine(folder, "missing");
                Assert.Equal(new[] { "Please ensure that the output directory exists." },
                    TestDatabase.AnswerDialogs(form, generate.PerformClick, (dialog, text) => TestDatabase.Click(dialog, "OK")));

                outputPath.Text = folder;
                // Only Customers is checked, so only Customers.cs may appear in the Entity folder.
                Node(form, "Customers").Checked = true;
                bool completed = false;
                // The second click comes straight after the first. Only the "Completed
                // generating." box is clicked, so any other dialog stays open and Pump fails after
                // 30 seconds.
                TestDatabase.AnswerDialogs(form, () =>
                {
                    generate.PerformClick();
                    generate.PerformClick();
                    TestDatabase.Pump(() => completed);
                }, (dialog, text) => completed = text == "Completed generating." && TestDatabase.Click(dialog, "OK"));

                Assert.Equal(new[] { "Customers.cs" }, Directory.GetFiles(Path.Combine(folder, "Entity")).Select(Path.GetFileName).ToArray());
                // The status label returns to "Ready." once generation ends.
                Assert.Equal("Ready.", TestDatabase.Field<ToolStripStatusLabel>(form, "statusToolStripLabel").Text);

                Project project = (Project) Tree(form).Nodes[0].Tag;
                // The added template file does not exist. Populate puts it into the panel so
                // Generate reads it back, and exactly one message naming the file is expected.
                project.TemplateFiles.Add(new TemplateFile { Title = "Moved", Path = Path.Combine(folder, "Moved.dgt") });
                Panel<ProjectInfoControl>(form).Populate(project);
                completed = false;
                List<string> shown = TestDatabase.AnswerDialogs(form, () =>
                {
                    generate.PerformClick();
                    TestDatabase.Pump(() => completed);
                }, (dialog, text) => completed = TestDatabase.Click(dialog, "OK"));
                Assert.Single(shown);
                Assert.Contains("Moved.dgt", shown[0]);
            });
        }

        [Fact]
        public void NewAsksForAConnectionAndListsItsTables()
        {
            WithWindow(SaveNewProject(), form =>
            {
                // Cancelling the new-project dialog must leave the open project and its panels as
                // they were.
                TestDatabase.AnswerDialogs(form, Menu(form, "newToolStripMenuItem").PerformClick, (dialog, text) => TestDatabase.Click(dialog, "Cancel"));
                Tree(form).SelectedNode = Node(form, "Orders");
                Tree(form).SelectedNode = Tree(form).Nodes[0];
                Assert.Equal("Shop", TestDatabase.Field<TextBox>(Panel<ProjectInfoControl>(form), "solutionNamespaceTextBox").Text);

                string port = TestDatabase.ConnectionString.Split(',', ';')[1];
                TestDatabase.AnswerDialogs(form, Menu(form, "newToolStripMenuItem").PerformClick, (dialog, text) =>
                {
                    // The connection dialog is filled in and confirmed, and every other prompt on
                    // the way is answered Yes.
                    if (dialog is SQLConnectionDialog)
                    {
                        dialog.Controls.Find("ServernameTextBox", true)[0].Text = "127.0.0.1," + port;
                        dialog.Controls.Find("UsernameTextBox", true)[0].Text = "tester";
                        dialog.Controls.Find("PasswordTextBox", true)[0].Text = "secret";
                        return TestDatabase.Click(dialog, "OK");
                    }

                    return TestDatabase.Click(dialog, "Yes");
                });

                Assert.EndsWith("New Tempate *", form.Text);
                Assert.Equal("Namespace", Tree(form).Nodes[0].Text);
                // The connection string is built from the dialog's server, user and password
                // fields in that order.
                Assert.Equal("Data Source=127.0.0.1," + port + ";User ID=tester;Password=secret", ((Project) Tree(form).Nodes[0].Tag).ConnectionString);
                Assert.Equal(TestDatabase.Tables, Tree(form).Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).Where(TestDatabase.Tables.Contains).ToArray());
            });
        }

        [Fact]
        public void ClosingWithUnsavedChangesAsksFirst()
        {
            WithWindow(SaveNewProject(), form =>
            {
                // Checking a node makes the window unsaved, which is what triggers the prompt on
                // closing.
                Node(form, "Orders").Checked = true;

                Assert.Equal(new[] { "You have unsaved changes. Are you sure you want to exit Generator Studio?" },
                    TestDatabase.AnswerDialogs(form, form.Close, (dialog, text) => TestDatabase.Click(dialog, "No")));
                Assert.True(form.Visible);

                TestDatabase.AnswerDialogs(form, form.Close, (dialog, text) => TestDatabase.Click(dialog, "Yes"));
                Assert.False(form.Visible);
            });
        }
    }
}
