/*
 * Opens the main window and the about box with no database behind them and checks the controls
 * they start with, then checks that the license menu item and the about box's project link each
 * pass a URL to the system's browser opener. The link test puts a fake xdg-open script first on
 * PATH. The script appends every URL it receives to a file, and the test waits until both URLs are
 * there. PATH is shared by the whole process, so the assembly runs its tests one at a time, and
 * the test puts PATH back in its finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Fenteto.GeneratorStudio.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fenteto.GeneratorStudio.Tests
{
    /// <summary>
    /// The windows as the program opens them, with no database behind them.
    /// </summary>
    public class WindowTests
    {
        [Fact]
        public void MainWindowOpensWithItsProjectTreeEmptyAndDisabled()
        {
            MainForm form = new MainForm(string.Empty);
            try
            {
                form.Show();
                // Handles pending window messages after Show, so the form has finished opening
                // before its controls are read.
                Application.DoEvents();

                TreeView tree = TestDatabase.Field<TreeView>(form, "projectTreeView");
                Assert.False(tree.Enabled);
                Assert.Equal("Project", tree.Nodes[0].Text);
                Assert.Empty(tree.Nodes[0].Nodes);
                // Compares the four top-level menu captions in order; the ampersand marks the
                // access key of the caption that follows it.
                Assert.Equal(new[] { "&File", "Refresh", "Generate", "&Help" },
                    new[] { form.MainMenuStrip.Items[0].Text, form.MainMenuStrip.Items[1].Text, form.MainMenuStrip.Items[2].Text, form.MainMenuStrip.Items[3].Text });
                Assert.Equal("Ready.", TestDatabase.Field<ToolStripStatusLabel>(form, "statusToolStripLabel").Text);
                Assert.True(form.Saved);
            }
            finally
            {
                TestDatabase.Dispose(form);
            }
        }

        [Fact]
        public void AboutBoxOpensWithItsTwoPictures()
        {
            using (AboutForm form = new AboutForm())
            {
                form.Show();
                Application.DoEvents();

                Assert.NotNull(TestDatabase.Field<PictureBox>(form, "pictureBox1").Image);
                Assert.NotNull(TestDatabase.Field<PictureBox>(form, "pictureBox2").Image);
            }
        }
    
        [Fact]
        public void HelpLicenseAndTheAboutLinksHandTheirUrlToTheBrowser()
        {
            string folder = TestDatabase.NewFolder();
            string opened = Path.Combine(folder, "opened.txt");
            // The script writes its first argument, the URL, as one new line of opened.txt.
            File.WriteAllText(Path.Combine(folder, "xdg-open"), "#!/bin/sh\necho \"$1\" >> '" + opened + "'\n");
            Process.Start("chmod", "+x " + Path.Combine(folder, "xdg-open")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // With the folder first on PATH, this script is found before any real xdg-open.
            Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
            MainForm form = new MainForm(string.Empty);
            try
            {
                TestDatabase.Field<ToolStripMenuItem>(form, "mnuHelpLicense").PerformClick();
                using (AboutForm about = new AboutForm())
                {
                    // Calls the private link handler directly and passes null for both the sender
                    // and the event arguments.
                    typeof(AboutForm).GetMethod("llblProjectLink_LinkClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(about, new object[] { null, null });
                }

                // Each of the two clicks adds one line, so the check can run once there are two
                // lines; the asserts do not depend on their order.
                TestDatabase.Pump(() => File.Exists(opened) && File.ReadAllLines(opened).Length == 2);
                Assert.Contains("http://www.codeplex.com/generatorstudio/license", File.ReadAllLines(opened));
                Assert.Contains("http://www.codeplex.com/generatorstudio/", File.ReadAllLines(opened));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                TestDatabase.Dispose(form);
            }
        }
    }
}
