/*
 * End-to-end tests of ModelGenerator, saving and loading project files, and running the UI
 * executable with a "generate" argument. All tests use projects from TestDatabase.NewProject, each
 * writing into its own new folder. The first test adds a template of its own beside the shipped
 * Entity template. It then checks that the ##FILENAME header names each output file, that $table,
 * $columns, $parenttables and $projectnamespace are bound, and that one status event comes for
 * each table and template pair. The other tests round-trip a project file and run the built
 * program under mono on it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Fenteto.GeneratorStudio.Library.Domain;
using Fenteto.GeneratorStudio.Library.Events;
using Fenteto.GeneratorStudio.Library.Generator;
using Xunit;

namespace Fenteto.GeneratorStudio.Tests
{
    /// <summary>
    /// Generating, saving and loading projects, and the command line.
    /// </summary>
    public class GeneratorTests
    {
        [Fact]
        public void GeneratorWritesOneFilePerActiveTableAndTemplateNamedByItsHeader()
        {
            Project project = TestDatabase.NewProject();
            string templateFolder = TestDatabase.NewFolder();
            // In a .dgt template the leading ##FILENAME line gives each output file name from the
            // table, and the rest is the body.
            string summary = Path.Combine(templateFolder, "Summary.dgt");
            // For Orders the body traces as: "Orders in Shop.Model"; "1 Id key" (primary key and
            // not nullable); "2 CustomerId link" (foreign key); then "parent Customers".
            // $!column.Description prints nothing when there is no description, which leaves the
            // trailing space after "key" and "link".
            File.WriteAllText(summary, "##FILENAME:${table.Name}.txt\n" +
                "$table.Name#if($table.IsView) (view)#end in $projectnamespace\n" +
                "#foreach($column in $columns)\n$velocityCount $column.Name#if($column.IsPrimaryKey && !$column.IsNullable) key#elseif($column.IsForeignKey) link#else plain#end $!column.Description\n#end\n" +
                "#foreach($parent in $parenttables)parent $parent.ReferencedTable.Name#end\n");
            project.TemplateFiles.Add(new TemplateFile { Title = "Summary", Path = summary });
            // Only active tables are generated, so OrderLines and BigOrders must produce no files.
            project.Tables.Single(t => t.Name == "Customers").Settings.Active = true;
            project.Tables.Single(t => t.Name == "Orders").Settings.Active = true;
            List<string> messages = new List<string>();
            // GlobalEvents is static, so the handler is removed in finally; otherwise it would
            // keep collecting events from later tests.
            System.EventHandler<StatusEventArgs> onStatus = (sender, e) => messages.Add(e.CurrentTask + "/" + e.TotalTasks + " " + e.Message);

            GlobalEvents.StatusEvent += onStatus;
            try
            {
                new ModelGenerator(project).GenerateClasses();
            }
            finally
            {
                GlobalEvents.StatusEvent -= onStatus;
            }

            // Each template writes into a subfolder named after its Title. GetFiles gives no set
            // order, so the names are sorted.
            Assert.Equal(new[] { "Customers.cs", "Orders.cs" }, Directory.GetFiles(Path.Combine(project.OutputPath, "Entity")).Select(Path.GetFileName).OrderBy(n => n).ToArray());
            Assert.Equal(new[] { "Customers.txt", "Orders.txt" }, Directory.GetFiles(Path.Combine(project.OutputPath, "Summary")).Select(Path.GetFileName).OrderBy(n => n).ToArray());
            // Two active tables times two templates gives four status messages.
            Assert.Equal(4, messages.Count);
            Assert.Contains(messages, m => m.EndsWith("Transforming template [Summary] for object [Orders]"));

            string entity = File.ReadAllText(Path.Combine(project.OutputPath, "Entity", "Customers.cs"));
            Assert.Contains("namespace Shop.Model", entity);
            Assert.Contains("public int Id { get; set; }", entity);
            Assert.Contains("Where the invoice goes", entity);
            // The ##FILENAME header must not be copied into the generated file.
            Assert.DoesNotContain("##", entity);
            // Carriage returns are removed so the comparison does not depend on the platform's
            // line endings.
            Assert.Equal("Orders in Shop.Model\n1 Id key \n2 CustomerId link \nparent Customers\n\n",
                File.ReadAllText(Path.Combine(project.OutputPath, "Summary", "Orders.txt")).Replace("\r", ""));
        }

        [Fact]
        public void SavedProjectLoadsWithItsSettingsAndTemplates()
        {
            Project project = TestDatabase.NewProject();
            // These values are set before saving so that the loaded copy can show they round-trip.
            project.ProjectGenerateVersion = 7;
            project.AllSelected = true;
            string fileName = Path.Combine(project.OutputPath, "shop.dgs");

            Project.SaveProject(project, fileName);
            Project loaded = Project.LoadProject(fileName);

            Assert.Equal("Shop", loaded.SolutionNameSpace);
            Assert.Equal("Shop.Model", loaded.ProjectNameSpace);
            Assert.Equal(7, loaded.ProjectGenerateVersion);
            Assert.True(loaded.AllSelected);
            Assert.Equal(project.ConnectionString, loaded.ConnectionString);
            Assert.Equal(project.OutputPath, loaded.OutputPath);
            Assert.Equal("Entity", loaded.TemplateFiles.Single().Title);
            Assert.Equal(project.TemplateFiles[0].Path, loaded.TemplateFiles[0].Path);
            Assert.Contains(loaded.Tables, t => t.Name == "Customers");
        }

        [Fact]
        public void CommandLineGenerateWritesEveryTableOfAnAllSelectedProject()
        {
            Project project = TestDatabase.NewProject();
            project.AllSelected = true;
            string fileName = Path.Combine(project.OutputPath, "shop.dgs");
            Project.SaveProject(project, fileName);

            // Runs the built UI executable from the test output folder under mono, with the
            // project file and "generate" as arguments. The quotes keep paths containing spaces
            // intact.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(TestDatabase.TestFolder, "Fenteto.GeneratorStudio.UI.exe") + "\" \"" + fileName + "\" generate");
            start.UseShellExecute = false;
            using (Process process = Process.Start(start))
            {
                // WaitForExit returns false after two minutes, so a hung process fails the test
                // instead of blocking it.
                Assert.True(process.WaitForExit(120000));
                Assert.Equal(0, process.ExitCode);
            }

            string[] written = Directory.GetFiles(Path.Combine(project.OutputPath, "Entity")).Select(Path.GetFileNameWithoutExtension).ToArray();
            // No table was marked active, so AllSelected alone must make every table generate. The
            // Where drops tables that other tests add, and OrderBy removes any dependence on
            // GetFiles ordering.
            Assert.Equal(TestDatabase.Tables, written.Where(TestDatabase.Tables.Contains).OrderBy(n => n).ToArray());
        }
    }
}
